/*
 * Pairs a device serial number with its last synchronisation date.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceDiscovery
{
    public sealed class DiscoveredDeviceDto
    {
        public string SerialNumber { get; set; }

        public DateTime LastSyncDate { get; set; }
    }
}
