/*
 * Joins two ints with a dot, e.g. empId 12 and fingerIndex 3 give "12.3".
 */
namespace TallaRen.Timex.Messaging.Contracts.Realtime.ZkScanner
{
    public static class ZkScannerRealtimeRoutingKeys
    {
        public static string BuildRoutingKey(int empId, int fingerIndex)
        {
            return $"{empId}.{fingerIndex}";
        }
    }
}
