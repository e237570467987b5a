/*
 * Carries a single remote field name string.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lenel.AccessLevels
{
    public sealed class AccessLevelsRequest
    {
        public string RemoteFieldName { get; set; }
    }
}
