/*
 * Adds an encoding name to the serial number and message text from the base.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceCommandRequestMessage : DeviceCommandMessageBase
    {
        public string EncodingName { get; set; }
    }
}
