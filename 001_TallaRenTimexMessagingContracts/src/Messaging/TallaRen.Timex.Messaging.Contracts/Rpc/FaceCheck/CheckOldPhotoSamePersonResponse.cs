/*
 * Returns a result type, a double score and a description string.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class CheckOldPhotoSamePersonResponse
    {
        public CheckOldPhotoSamePersonResponseType Type { get; set; }

        public double Result { get; set; }

        public string Description { get; set; }
    }
}
