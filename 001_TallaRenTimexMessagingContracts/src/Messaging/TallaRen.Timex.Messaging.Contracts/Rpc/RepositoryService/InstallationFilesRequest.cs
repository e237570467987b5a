/*
 * Pairs an Action with one CheckFile; Action defaults to GetInstallationFiles, the enum's first
 * and zero value.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService
{
    public sealed class InstallationFilesRequest
    {
        public enum InstallationFileAction
        {
            GetInstallationFiles,
            CheckUploadedFile,
            CheckDeletedFile
        }

        public InstallationFileInfoDto CheckFile { get; set; }

        public InstallationFileAction Action { get; set; }
    }
}
