/*
 * Two kinds of device information message. The values are implicit, so Info is 0 and Options is 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public enum DeviceInformationMessageType
    {
        Info,
        Options
    }
}
