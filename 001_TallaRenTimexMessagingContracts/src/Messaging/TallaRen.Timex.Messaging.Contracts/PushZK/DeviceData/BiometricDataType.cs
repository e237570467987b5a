/*
 * Lists the kinds of biometric data. Every member has an explicit number, so reordering the
 * members keeps their values.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public enum BiometricDataType
    {
        General = 0,
        Fingerprint = 1,
        Face = 2,
        Voiceprint = 3,
        Iris = 4,
        Retina = 5,
        Palmprint = 6,
        FingerVein = 7,
        Palm = 8,
        VisibleLightFace = 9
    }
}
