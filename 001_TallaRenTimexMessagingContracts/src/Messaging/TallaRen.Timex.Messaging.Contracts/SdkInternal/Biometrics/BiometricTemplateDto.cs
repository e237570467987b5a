/*
 * Describes one biometric template for a pin: No and Index numbers, validity, duress flag, type,
 * major and minor version, format and the Tmp string.
 */
namespace TallaRen.Timex.Messaging.Contracts.SdkInternal.Biometrics
{
    public sealed class BiometricTemplateDto
    {
        public int Pin { get; set; }
        public int No { get; set; }
        public int Index { get; set; }
        public BiometricTemplateValidity Valid { get; set; }
        public bool Duress { get; set; }
        public BiometricTemplateType Type { get; set; }
        public int MajorVer { get; set; }
        public int MinorVer { get; set; }
        public BiometricTemplateFormat Format { get; set; }
        public string Tmp { get; set; }
    }
}
