/*
 * Carries operation log entries; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class OperationLogEventsMessage
    {
        public List<OperationLogEventDto> Events { get; set; }
    }
}
