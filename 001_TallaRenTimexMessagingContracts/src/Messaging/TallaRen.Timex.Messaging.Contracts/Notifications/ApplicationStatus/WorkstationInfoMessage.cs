/*
 * Pairs a creation timestamp with a workstation body that starts as an empty instance.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.ApplicationStatus
{
    public sealed class WorkstationInfoMessage
    {
        public DateTime CreationTime { get; set; }

        public WorkstationInfoBodyDto Body { get; set; } = new WorkstationInfoBodyDto();
    }
}
