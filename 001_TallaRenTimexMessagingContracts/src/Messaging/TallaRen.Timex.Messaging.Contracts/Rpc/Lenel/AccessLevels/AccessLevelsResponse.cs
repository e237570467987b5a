/*
 * Lists access level names; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.Lenel.AccessLevels
{
    public sealed class AccessLevelsResponse
    {
        public List<string> AccessLevels { get; set; }
    }
}
