/*
 * Describes one operation log entry: RootId, event type, Item1, time, a TimeSpan relevance time
 * and four integer parameters, Param1 to Param4.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class OperationLogEventDto
    {
        public string RootId { get; set; }

        public int EventType { get; set; }

        public int Item1 { get; set; }

        public DateTime Time { get; set; }

        public TimeSpan RelevanceTime { get; set; }

        public int Param1 { get; set; }

        public int Param2 { get; set; }

        public int Param3 { get; set; }

        public int Param4 { get; set; }
    }
}
