/*
 * Shared by the three subscription commands: topic name, RootId and the IsSubscribe flag.
 */
namespace TallaRen.Timex.Messaging.Contracts.Realtime.Smartec
{
    public class SmartecRealtimeSubscriptionCommandBase
    {
        public string TopicName { get; set; }

        public string RootId { get; set; }

        public bool IsSubscribe { get; set; }
    }
}
