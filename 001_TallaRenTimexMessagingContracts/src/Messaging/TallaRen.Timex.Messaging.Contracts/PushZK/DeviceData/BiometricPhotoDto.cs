/*
 * Describes one biometric photo for a numeric pin, with file name, data type, size and string
 * content.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class BiometricPhotoDto
    {
        public int Pin { get; set; }

        public string FileName { get; set; }

        public BiometricDataType Type { get; set; }

        public int Size { get; set; }

        public string Content { get; set; }
    }
}
