/*
 * Identifies a plugin type by Guid and passes its connection settings as one string.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemConnectionTest
{
    public sealed class ExternalSystemConnectionTestRequest
    {
        public Guid PluginTypeIdentifier { get; set; }

        public string ConnectionSettings { get; set; }
    }
}
