/*
 * Validity flag for a template. Invalid is explicitly 0, so default(BiometricTemplateValidity) is
 * Invalid.
 */
namespace TallaRen.Timex.Messaging.Contracts.SdkInternal.Biometrics
{
    public enum BiometricTemplateValidity
    {
        Invalid = 0,
        Valid = 1
    }
}
