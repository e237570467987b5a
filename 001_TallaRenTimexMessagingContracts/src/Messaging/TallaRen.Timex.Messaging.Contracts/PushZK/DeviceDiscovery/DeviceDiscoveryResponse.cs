/*
 * Lists discovered devices; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceDiscovery
{
    public sealed class DeviceDiscoveryResponse
    {
        public List<DiscoveredDeviceDto> Devices { get; set; }
    }
}
