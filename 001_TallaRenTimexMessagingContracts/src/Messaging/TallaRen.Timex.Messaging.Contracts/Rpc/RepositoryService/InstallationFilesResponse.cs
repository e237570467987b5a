/*
 * Returns a success flag and the full file list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService
{
    public sealed class InstallationFilesResponse
    {
        public bool IsSuccessful { get; set; }

        public List<InstallationFileInfoDto> AllFiles { get; set; }
    }
}
