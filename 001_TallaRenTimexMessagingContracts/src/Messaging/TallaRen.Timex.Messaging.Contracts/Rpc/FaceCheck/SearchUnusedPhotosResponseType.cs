/*
 * Outcome of an unused photos search. Members are numbered implicitly: Success is 0, Error is 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public enum SearchUnusedPhotosResponseType
    {
        Success,
        Error
    }
}
