/*
 * Carries a single 64-bit heartbeat id and nothing else.
 */
namespace TallaRen.Timex.Messaging.Contracts.Notifications.ServerHeartbeat
{
    public sealed class ServerServiceHeartbeatMessage
    {
        public long HeartbeatId { get; set; }
    }
}
