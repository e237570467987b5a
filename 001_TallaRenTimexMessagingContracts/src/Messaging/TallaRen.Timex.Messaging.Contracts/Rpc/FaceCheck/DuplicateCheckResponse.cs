/*
 * Returns a result type, a description and candidates with distances; the candidate list starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class DuplicateCheckResponse
    {
        public DuplicateCheckResponseType Type { get; set; }

        public string Description { get; set; }

        public List<DuplicateCandidateDto> Ids { get; set; } = new List<DuplicateCandidateDto>();
    }
}
