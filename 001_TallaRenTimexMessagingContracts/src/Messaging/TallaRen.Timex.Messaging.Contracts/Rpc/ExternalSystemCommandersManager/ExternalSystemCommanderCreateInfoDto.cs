/*
 * Names a plugin by its oid and flags whether its firmware needs updating.
 */
namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemCommandersManager
{
    public sealed class ExternalSystemCommanderCreateInfoDto
    {
        public int PluginOid { get; set; }

        public bool NeedUpdateFirmware { get; set; }
    }
}
