/*
 * Maps other integer ids to double scores for one id; the map starts empty.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchDuplicatesResultDto
    {
        public int Id { get; set; }

        public Dictionary<int, double> Similares { get; set; } = new Dictionary<int, double>();
    }
}
