/*
 * Returns a result type, a description and similar-photo results; the results list starts empty
 * rather than null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchSimilarResponse
    {
        public SearchSimilarResponseType Type { get; set; }

        public string Description { get; set; }

        public List<SearchSimilarResultDto> Results { get; set; } = new List<SearchSimilarResultDto>();
    }
}
