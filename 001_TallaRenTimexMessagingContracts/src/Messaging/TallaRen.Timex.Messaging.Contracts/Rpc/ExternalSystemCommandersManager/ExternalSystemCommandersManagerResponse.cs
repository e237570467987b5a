/*
 * Reports overall success, an error message, and the plugin oids that succeeded and failed; both
 * oid lists start empty, not null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemCommandersManager
{
    public sealed class ExternalSystemCommandersManagerResponse
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public List<int> SucceededPluginOids { get; set; } = new List<int>();

        public List<int> FailedPluginOids { get; set; } = new List<int>();
    }
}
