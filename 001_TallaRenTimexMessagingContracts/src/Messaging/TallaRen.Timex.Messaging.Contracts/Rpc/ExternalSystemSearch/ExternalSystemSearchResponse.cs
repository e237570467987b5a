/*
 * Reports a success flag, a search result string and an error message.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemSearch
{
    public sealed class ExternalSystemSearchResponse
    {
        public bool Success { get; set; }

        public string SearchResult { get; set; }

        public string ErrorMessage { get; set; }
    }
}
