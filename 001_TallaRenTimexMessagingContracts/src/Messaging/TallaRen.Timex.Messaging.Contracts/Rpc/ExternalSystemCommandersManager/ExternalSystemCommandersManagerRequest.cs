/*
 * Carries an action, a list of per-plugin create infos that is null until assigned, and a single
 * PluginOid.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemCommandersManager
{
    public sealed class ExternalSystemCommandersManagerRequest
    {
        public ExternalSystemCommandersManagerAction Action { get; set; }

        public List<ExternalSystemCommanderCreateInfoDto> SystemsInfo { get; set; }

        public int PluginOid { get; set; }
    }
}
