/*
 * Carries a database scope key and device service id, the two inputs
 * ExternalSystemCommandersManagerQueueNames.GetQueueName takes.
 */
namespace TallaRen.Timex.Messaging.Contracts.Notifications.ExternalSystemCommandersManager
{
    public sealed class ExternalSystemCommandersManagerReadyMessage
    {
        public string DatabaseScopeKey { get; set; }

        public int DeviceServiceOid { get; set; }
    }
}
