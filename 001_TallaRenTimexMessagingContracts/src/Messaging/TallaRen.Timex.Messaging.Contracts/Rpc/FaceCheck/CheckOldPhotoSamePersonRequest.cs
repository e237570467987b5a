/*
 * Sends picture bytes with a string id, a stored photo oid and a double tolerance for comparison.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public sealed class CheckOldPhotoSamePersonRequest
    {
        public string Id { get; set; }

        public byte[] Picture { get; set; }

        public int PhotoOid { get; set; }

        public double Tolerance { get; set; }
    }
}
