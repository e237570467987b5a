/*
 * Carries device users; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class DeviceUsersMessage
    {
        public List<DeviceUserDto> Users { get; set; }
    }
}
