/*
 * Holds interval bounds in an array that starts as Array.Empty, not null.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.VideoArchive
{
    [Serializable]
    public sealed class VideoArchiveIntervalsResponseMessage
    {
        public VideoArchiveIntervalDto[] Intervals { get; set; } = Array.Empty<VideoArchiveIntervalDto>();
    }
}
