/*
 * Describes a workstation by name, version, application list and adapter-name-to-MAC map; the list
 * starts empty while the map starts null.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Notifications.ApplicationStatus
{
    public sealed class WorkstationInfoBodyDto
    {
        public string ComputerName { get; set; }

        public string Version { get; set; }

        public List<ApplicationInfoDto> ApplicationsInfo { get; set; } = new List<ApplicationInfoDto>();

        public Dictionary<string, string> AdapterNamesAndMacAdresses { get; set; }
    }
}
