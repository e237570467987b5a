/*
 * Identifies a plugin type by Guid and carries search settings as one string.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemSearch
{
    public sealed class ExternalSystemSearchRequest
    {
        public Guid PluginTypeIdentifier { get; set; }

        public string SearchSettings { get; set; }
    }
}
