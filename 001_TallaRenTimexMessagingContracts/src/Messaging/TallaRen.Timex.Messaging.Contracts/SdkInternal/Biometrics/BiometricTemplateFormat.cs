/*
 * Template encodings with explicit numbers: Zk is 0, Iso is 1 and Ansi is 2.
 */
namespace TallaRen.Timex.Messaging.Contracts.SdkInternal.Biometrics
{
    public enum BiometricTemplateFormat
    {
        Zk = 0,
        Iso = 1,
        Ansi = 2
    }
}
