/*
 * Returns a result type, a description and per-id results; the results list starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchDuplicatesResponse
    {
        public SearchDuplicatesResponseType Type { get; set; }

        public string Description { get; set; }

        public List<SearchDuplicatesResultDto> Results { get; set; } = new List<SearchDuplicatesResultDto>();
    }
}
