/*
 * Outcome of a duplicates search. Implicit numbering makes Success 0 and Error 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public enum SearchDuplicatesResponseType
    {
        Success,
        Error
    }
}
