/*
 * Carries attendance log entries; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class AttendanceLogEventsMessage
    {
        public List<AttendanceLogEventDto> Events { get; set; }
    }
}
