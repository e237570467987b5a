/*
 * Identifies a device by its serial number and holds nothing else.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceStampRequest
    {
        public string SerialNumber { get; set; }
    }
}
