/*
 * Outcome of a duplicate check. By declaration order, Success is 0 and Error is 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public enum DuplicateCheckResponseType
    {
        Success,
        Error
    }
}
