/*
 * Outcome of the old-photo same-person check. Success is 0 and Error is 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public enum CheckOldPhotoSamePersonResponseType
    {
        Success,
        Error
    }
}
