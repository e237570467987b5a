/*
 * Keyed by EmpId and FingerIndex, the pair ZkScannerRealtimeRoutingKeys joins into a routing key;
 * also carries type, Index, Length, Message, Num and Result.
 */
namespace TallaRen.Timex.Messaging.Contracts.Realtime.ZkScanner
{
    public sealed class ZkScannerRealtimeMessage
    {
        public int EmpId { get; set; }

        public int FingerIndex { get; set; }

        public ZkScannerRealtimeMessageType MessageType { get; set; }

        public int Index { get; set; }

        public int Length { get; set; }

        public string Message { get; set; }

        public int Num { get; set; }

        public int Result { get; set; }
    }
}
