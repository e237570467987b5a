/*
 * Reports whether the connection test succeeded, with an error message string.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemConnectionTest
{
    public sealed class ExternalSystemConnectionTestResponse
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
