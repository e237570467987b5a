/*
 * Carries a single string payload with no other fields.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceDataRequestMessage
    {
        public string Payload { get; set; }
    }
}
