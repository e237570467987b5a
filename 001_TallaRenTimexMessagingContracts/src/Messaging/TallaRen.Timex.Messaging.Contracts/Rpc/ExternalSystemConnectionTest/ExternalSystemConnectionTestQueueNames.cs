/*
 * Appends the device service id to a fixed prefix, e.g. 7 gives
 * "RPC_DeviceService_TestConnectAsync_7"; zero or negative ids pass through unchanged.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemConnectionTest
{
    public static class ExternalSystemConnectionTestQueueNames
    {
        private const string QueuePrefix = "RPC_DeviceService_TestConnectAsync";

        public static string GetQueueName(int deviceServiceOid)
        {
            return $"{QueuePrefix}_{deviceServiceOid}";
        }
    }
}
