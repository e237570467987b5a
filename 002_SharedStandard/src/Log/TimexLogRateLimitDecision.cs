/*
 * Immutable outcome of one rate-limiter call: whether to emit, how many events the previous window
 * suppressed, and the event's 1-based position in the current window.
 */
namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal readonly struct TimexLogRateLimitDecision
    {
        public TimexLogRateLimitDecision(bool shouldLog, int suppressedCountFromPreviousWindow, int currentEventIndexInWindow)
        {
            ShouldLog = shouldLog;
            SuppressedCountFromPreviousWindow = suppressedCountFromPreviousWindow;
            CurrentEventIndexInWindow = currentEventIndexInWindow;
        }

        public bool ShouldLog { get; }
        public int SuppressedCountFromPreviousWindow { get; }
        public int CurrentEventIndexInWindow { get; }
    }
}
