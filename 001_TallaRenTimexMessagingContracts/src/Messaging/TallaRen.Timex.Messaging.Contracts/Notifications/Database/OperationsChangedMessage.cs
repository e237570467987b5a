/*
 * Carries a list of operation snapshots, null until assigned rather than empty.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.Database
{
    public sealed class OperationsChangedMessage
    {
        public List<OperationChangeSnapshotDto> Operations { get; set; }
    }
}
