/*
 * Bounds one archive interval by BeginUTC and EndUTC; the type is marked Serializable.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.VideoArchive
{
    [Serializable]
    public sealed class VideoArchiveIntervalDto
    {
        public DateTime BeginUTC { get; set; }
        public DateTime EndUTC { get; set; }
    }
}
