/*
 * Base for the command request and result: a device serial number plus message text.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public class DeviceCommandMessageBase
    {
        public string SerialNumber { get; set; }

        public string Message { get; set; }
    }
}
