/*
 * Describes an installation file by internal name, version and a derived file name; the
 * parameterless constructor leaves all three null.
 */
using System.Diagnostics;
using System.IO;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService
{
    public sealed class InstallationFileInfoDto
    {
        public InstallationFileInfoDto(FileVersionInfo fileInfo)
        {
            InternalName = fileInfo.InternalName;
            FileVersion = fileInfo.FileVersion;
            // Example: internal name Tool, version 3.1 and original name Tool.dll give
            // "Tool_3.1.dll"; an original name without an extension adds no suffix.
            FileName = fileInfo.InternalName
                       + "_"
                       + fileInfo.FileVersion
                       + Path.GetExtension(fileInfo.OriginalFilename);
        }

        public InstallationFileInfoDto()
        {
        }

        public string FileVersion { get; set; }

        public string InternalName { get; set; }

        public string FileName { get; set; }
    }
}
