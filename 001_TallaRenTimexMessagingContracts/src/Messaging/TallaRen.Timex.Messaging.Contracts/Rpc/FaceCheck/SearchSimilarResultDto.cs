/*
 * One match: an integer id, photo bytes with the face selected, its face rectangle and a double
 * distance.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class SearchSimilarResultDto
    {
        public int Id { get; set; }

        public byte[] PhotoWithSelectedFace { get; set; }

        public FaceRectangleDto FaceRectangle { get; set; }

        public double Distance { get; set; }
    }
}
