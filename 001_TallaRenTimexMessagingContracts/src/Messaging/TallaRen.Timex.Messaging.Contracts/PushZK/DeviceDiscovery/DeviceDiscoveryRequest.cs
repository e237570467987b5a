/*
 * Carries a computer name and a TimeSpan expiration period.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceDiscovery
{
    public sealed class DeviceDiscoveryRequest
    {
        public TimeSpan ExpirationPeriod { get; set; }

        public string ComputerName { get; set; }
    }
}
