/*
 * Same shape as DuplicateCheckRequest: a string id, data bytes and a double tolerance.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchSimilarRequest
    {
        public string Id { get; set; }

        public byte[] Data { get; set; }

        public double Tolerance { get; set; }
    }
}
