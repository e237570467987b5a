/*
 * Describes one realtime event: RootId, time and relevance span, identification mode, optional
 * pin, comment, button, photo bytes, event type, 64-bit card number and identifier.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.Events
{
    public sealed class PushZkRealtimeEventMessage
    {
        public string RootId { get; set; }

        public DateTime Time { get; set; }

        public TimeSpan RelevanceTime { get; set; }

        public int IdentificationMode { get; set; }

        public int? Pin { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Unlike AttendanceLogEventDto, mask and temperature here are typed as bool? and float?
        /// rather than strings.
        /// </summary>
        public bool? HasMask { get; set; }

        public float? Temp { get; set; }

        public int Button { get; set; }

        public bool EmptyCheckButton { get; set; }

        public byte[] Photo { get; set; }

        public int EventType { get; set; }

        public ulong CardNumber { get; set; }

        public string Identifier { get; set; }
    }
}
