/*
 * Holds four stamp strings, AttLogStamp, OpLogStamp, AttPhotoStamp and BiodataStamp, each set
 * independently and null by default.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceStampResponse
    {
        public string AttLogStamp { get; set; }

        public string OpLogStamp { get; set; }

        public string AttPhotoStamp { get; set; }

        public string BiodataStamp { get; set; }
    }
}
