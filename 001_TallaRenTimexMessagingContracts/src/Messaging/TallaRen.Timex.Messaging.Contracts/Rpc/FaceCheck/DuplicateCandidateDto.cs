/*
 * Pairs a candidate's integer id with its double distance.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class DuplicateCandidateDto
    {
        public int Id { get; set; }

        public double Distance { get; set; }
    }
}
