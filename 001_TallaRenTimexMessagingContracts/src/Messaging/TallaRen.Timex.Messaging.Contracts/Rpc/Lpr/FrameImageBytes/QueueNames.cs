/*
 * Appends the plugin id after an underscore to a fixed prefix; a null id leaves a trailing
 * underscore.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lpr.FrameImageBytes
{
    public static class QueueNames
    {
        private const string QueuePrefix = "RPC_LPRIntelliVisionPlugin_GetFrameImageBytes";

        public static string GetQueueName(string pluginId)
        {
            return QueuePrefix + "_" + pluginId;
        }
    }
}
