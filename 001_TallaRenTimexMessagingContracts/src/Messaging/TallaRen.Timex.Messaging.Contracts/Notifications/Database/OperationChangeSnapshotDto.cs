/*
 * Flat snapshot of one operation record: id, change and creation times, type and status codes,
 * running details, settings XML, a progress byte and several nullable integer references.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.Database
{
    public sealed class OperationChangeSnapshotDto
    {
        public int OID { get; set; }

        public DateTime ChangingTime { get; set; }

        public DateTime CreationTime { get; set; }

        public int? ExternalSystemObject { get; set; }

        public int OperationType { get; set; }

        public string RunningDetails { get; set; }

        public string SettingsXML { get; set; }

        public int? Status { get; set; }

        public int OperationStatus { get; set; }

        /// <summary>
        /// A byte, so progress values are limited to 0 through 255.
        /// </summary>
        public byte Progress { get; set; }

        public int? TimexOperator2 { get; set; }

        public int OptimisticLockField { get; set; }

        public int? GCRecord { get; set; }
    }
}
