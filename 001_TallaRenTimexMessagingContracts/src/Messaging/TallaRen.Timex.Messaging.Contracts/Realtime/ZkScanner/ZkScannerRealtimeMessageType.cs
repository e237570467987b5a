/*
 * Kinds of realtime scanner message. Declaration order makes Progress 0 and Result 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Realtime.ZkScanner
{
    public enum ZkScannerRealtimeMessageType
    {
        Progress,
        Result
    }
}
