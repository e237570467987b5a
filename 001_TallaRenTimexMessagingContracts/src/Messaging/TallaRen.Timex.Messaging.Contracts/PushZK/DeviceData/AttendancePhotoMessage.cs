/*
 * Carries one attendance photo as raw bytes with its name, Pin and Sn strings and a declared size.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class AttendancePhotoMessage
    {
        public string PhotoName { get; set; }

        public string Pin { get; set; }

        public string Sn { get; set; }

        public int Size { get; set; }

        public byte[] Photo { get; set; }
    }
}
