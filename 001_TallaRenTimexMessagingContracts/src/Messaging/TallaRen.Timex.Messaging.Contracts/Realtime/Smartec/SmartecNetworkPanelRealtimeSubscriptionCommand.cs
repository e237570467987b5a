/*
 * Extends the base subscription command with address, port, status live time, panel IP and a uint
 * panel id, but no key.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Realtime.Smartec
{
    public sealed class SmartecNetworkPanelRealtimeSubscriptionCommand : SmartecRealtimeSubscriptionCommandBase
    {
        public string Address { get; set; }

        public ushort Port { get; set; }

        public TimeSpan StatusLiveTime { get; set; }

        public string PanelIp { get; set; }

        public uint PanelId { get; set; }
    }
}
