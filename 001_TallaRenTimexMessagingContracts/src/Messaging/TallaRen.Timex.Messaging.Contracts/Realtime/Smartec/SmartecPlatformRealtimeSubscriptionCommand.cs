/*
 * Extends the base subscription command with serial, address, port, status live time and
 * CypherKey; it lacks the device command's ControllerIp.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Realtime.Smartec
{
    public sealed class SmartecPlatformRealtimeSubscriptionCommand : SmartecRealtimeSubscriptionCommandBase
    {
        public uint Serial { get; set; }

        public string Address { get; set; }

        public ushort Port { get; set; }

        public TimeSpan StatusLiveTime { get; set; }

        public byte[] CypherKey { get; set; }
    }
}
