/*
 * Appends the root id after an underscore to a fixed prefix, e.g. "r1" gives
 * "RPC_LenelPlugin_AccessLevels_r1".
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lenel.AccessLevels
{
    public static class QueueNames
    {
        private const string QueuePrefix = "RPC_LenelPlugin_AccessLevels";

        public static string GetQueueName(string rootId)
        {
            return QueuePrefix + "_" + rootId;
        }
    }
}
