/*
 * Returns a result type, a description and a list of integer ids that starts empty, not null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchUnusedPhotosResponse
    {
        public SearchUnusedPhotosResponseType Type { get; set; }

        public string Description { get; set; }

        public List<int> Results { get; set; } = new List<int>();
    }
}
