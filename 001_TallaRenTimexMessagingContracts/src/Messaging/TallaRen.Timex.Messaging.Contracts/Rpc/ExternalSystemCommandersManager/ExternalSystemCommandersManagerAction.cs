/*
 * Actions for the commanders manager. By implicit numbering, Create is 0 and Remove is 1.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemCommandersManager
{
    public enum ExternalSystemCommandersManagerAction
    {
        Create,
        Remove
    }
}
