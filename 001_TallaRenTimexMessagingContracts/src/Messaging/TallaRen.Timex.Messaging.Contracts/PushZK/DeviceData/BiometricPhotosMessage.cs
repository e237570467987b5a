/*
 * Carries biometric photos; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData
{
    public sealed class BiometricPhotosMessage
    {
        public List<BiometricPhotoDto> BioPhotos { get; set; }
    }
}
