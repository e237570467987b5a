/*
 * Carries a batch of event notifications; the list starts empty, not null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.Events
{
    public sealed class EventNotificationsMessage
    {
        public List<EventNotificationDto> Events { get; set; } = new List<EventNotificationDto>();
    }
}
