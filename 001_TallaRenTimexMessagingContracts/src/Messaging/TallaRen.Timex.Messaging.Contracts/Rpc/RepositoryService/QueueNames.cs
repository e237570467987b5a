/*
 * Appends the computer name after an underscore to a fixed prefix, e.g. PC1 gives
 * "RPC_RepositoryService_InstallationFiles_PC1".
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService
{
    public static class QueueNames
    {
        private const string QueuePrefix = "RPC_RepositoryService_InstallationFiles";

        public static string GetQueueName(string computerName)
        {
            return QueuePrefix + "_" + computerName;
        }
    }
}
