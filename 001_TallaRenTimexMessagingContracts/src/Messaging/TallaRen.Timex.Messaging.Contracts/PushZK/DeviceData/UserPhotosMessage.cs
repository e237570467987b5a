/*
 * Carries user photos; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class UserPhotosMessage
    {
        public List<UserPhotoDto> Photos { get; set; }
    }
}
