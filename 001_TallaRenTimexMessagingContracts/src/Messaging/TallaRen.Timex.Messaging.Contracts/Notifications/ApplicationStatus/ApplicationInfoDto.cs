/*
 * Carries one application's type code, local identifier and status code as plain settable
 * properties.
 */
namespace TallaRen.Timex.Messaging.Contracts.Notifications.ApplicationStatus
{
    public sealed class ApplicationInfoDto
    {
        public int ApplicationType { get; set; }

        public string LocalID { get; set; }

        public int Status { get; set; }
    }
}
