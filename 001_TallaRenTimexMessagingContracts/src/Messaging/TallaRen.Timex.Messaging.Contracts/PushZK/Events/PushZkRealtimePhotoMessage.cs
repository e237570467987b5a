/*
 * Carries the same photo fields as AttendancePhotoMessage, PhotoName, Pin, Sn, Size and Photo
 * bytes, plus a RootId string.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.Events
{
    public sealed class PushZkRealtimePhotoMessage
    {
        public string RootId { get; set; }

        public string PhotoName { get; set; }

        public string Pin { get; set; }

        public string Sn { get; set; }

        public int Size { get; set; }

        public byte[] Photo { get; set; }
    }
}
