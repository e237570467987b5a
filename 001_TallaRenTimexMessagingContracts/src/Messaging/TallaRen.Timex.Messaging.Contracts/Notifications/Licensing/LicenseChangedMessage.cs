/*
 * Declares no properties, so the message type itself is the whole signal.
 */
namespace TallaRen.Timex.Messaging.Contracts.Notifications.Licensing
{
    public sealed class LicenseChangedMessage
    {
    }
}
