/*
 * Carries an element id, a message string and a TimeSpan live time.
 */
using System;

namespace TallaRen.Timex.Messaging.Contracts.Realtime.Smartec
{
    public sealed class SmartecSecondChannelStatusMessage
    {
        public string ElementId { get; set; }

        public TimeSpan LiveTime { get; set; }

        public string Message { get; set; }
    }
}
