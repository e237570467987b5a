/*
 * Carries only a string id.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchDuplicatesRequest
    {
        public string Id { get; set; }
    }
}
