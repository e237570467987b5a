/*
 * Pairs a string payload with a DeviceInformationMessageType tag.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class DeviceInformationMessage
    {
        public string Payload { get; set; }

        public DeviceInformationMessageType MessageType { get; set; }
    }
}
