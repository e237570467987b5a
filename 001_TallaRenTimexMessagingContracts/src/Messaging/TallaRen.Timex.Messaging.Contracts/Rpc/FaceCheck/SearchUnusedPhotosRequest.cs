/*
 * Sends a string id and a list of picture ids, null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchUnusedPhotosRequest
    {
        public string Id { get; set; }

        public List<int> PicturesId { get; set; }
    }
}
