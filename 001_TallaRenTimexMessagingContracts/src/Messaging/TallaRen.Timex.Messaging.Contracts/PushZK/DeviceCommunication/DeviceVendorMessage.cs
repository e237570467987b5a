/*
 * Carries a single vendor name string.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceVendorMessage
    {
        public string Vendor { get; set; }
    }
}
