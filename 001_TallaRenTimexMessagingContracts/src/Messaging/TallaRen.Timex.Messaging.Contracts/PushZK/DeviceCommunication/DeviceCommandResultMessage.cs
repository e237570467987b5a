/*
 * Adds no members; it reuses the base serial number and message as a distinct type.
 */
namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceCommunication
{
    public sealed class DeviceCommandResultMessage : DeviceCommandMessageBase
    {
    }
}
