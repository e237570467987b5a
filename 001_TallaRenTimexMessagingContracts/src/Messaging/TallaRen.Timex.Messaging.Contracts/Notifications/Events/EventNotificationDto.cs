/*
 * Describes one event with a 64-bit id, change time, type code and optional source and person ids.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.Events
{
    public sealed class EventNotificationDto
    {
        public long Oid { get; set; }

        public DateTime ChangingTime { get; set; }

        public int? SourceOid { get; set; }

        public int? PersonOid { get; set; }

        public int Type { get; set; }
    }
}
