/*
 * Outcome of a similar search. Reordering these members would swap their numeric values.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck
{
    public enum SearchSimilarResponseType
    {
        Success,
        Error
    }
}
