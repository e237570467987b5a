/*
 * Decides per string key whether a log event may be written. It allows a set number of events per
 * time window and counts the rest until the next window opens. Each key's state lives in a shared
 * concurrent dictionary and is changed only under that state's own lock, so concurrent calls for
 * one key are serialized. Every 512th call across all keys also sweeps out states untouched for
 * more than 12 hours.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal static class TimexLogRateLimiter
    {
        private const int CleanupCheckInterval = 512;
        private static readonly TimeSpan RateLimiterStateTtl = TimeSpan.FromHours(12);
        private static int registerCount;
        private static int cleanupInProgress;

        private static readonly ConcurrentDictionary<string, RateLimitState> States =
            new ConcurrentDictionary<string, RateLimitState>(StringComparer.Ordinal);

        public static TimexLogRateLimitDecision Register(string key, TimeSpan window, int maxEmitsPerWindow)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Ключ rate-limit не задан.", nameof(key));
            }

            if (window <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(window), "Окно rate-limit должно быть больше нуля.");
            }

            if (maxEmitsPerWindow <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxEmitsPerWindow), "Количество логов в окне должно быть больше нуля.");
            }

            var now = DateTime.UtcNow;
            // Cleanup runs before the lookup, so a state removed here is recreated below with
            // fresh counters.
            TryCleanupStaleStates(now);
            // A new state starts with WindowEventCount 0 and a window start at or just after now.
            // The first call therefore falls through to the increment and gets index 1.
            var state = States.GetOrAdd(key, _ => new RateLimitState(DateTime.UtcNow));

            lock (state.SyncRoot)
            {
                state.LastAccessUtc = now;

                // The window and limit come from each call, not from the stored state. Example
                // with a 10 s window and a limit of 3: calls 1–3 emit with indexes 1–3, calls 4
                // and 5 are suppressed, and a call 10 s after the window start emits with index 1
                // and reports 2 suppressed.
                if (now - state.WindowStartUtc >= window)
                {
                    var suppressedCount = state.SuppressedCount;
                    state.WindowStartUtc = now;
                    state.WindowEventCount = 1;
                    state.SuppressedCount = 0;
                    return new TimexLogRateLimitDecision(true, suppressedCount, 1);
                }

                state.WindowEventCount++;
                if (state.WindowEventCount <= maxEmitsPerWindow)
                {
                    return new TimexLogRateLimitDecision(true, 0, state.WindowEventCount);
                }

                // Suppressed events report 0 here; their total appears only on the first event of
                // the next window.
                state.SuppressedCount++;
                return new TimexLogRateLimitDecision(false, 0, state.WindowEventCount);
            }
        }

        private static void TryCleanupStaleStates(DateTime now)
        {
            // The counter is shared by all keys; only every 512th call goes on to sweep.
            if (Interlocked.Increment(ref registerCount) % CleanupCheckInterval != 0)
            {
                return;
            }

            // Only one thread sweeps at a time; the others skip instead of waiting.
            if (Interlocked.CompareExchange(ref cleanupInProgress, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Enumerating a ConcurrentDictionary while other threads add or remove entries
                // does not throw.
                foreach (var state in States)
                {
                    bool isStale;
                    lock (state.Value.SyncRoot)
                    {
                        // A state is stale when its last access was more than 12 hours before this
                        // call's time.
                        isStale = now - state.Value.LastAccessUtc > RateLimiterStateTtl;
                    }

                    if (isStale)
                    {
                        States.TryRemove(state.Key, out _);
                    }
                }
            }
            finally
            {
                // Reset in finally so that a sweep which throws does not block all later sweeps.
                Volatile.Write(ref cleanupInProgress, 0);
            }
        }

        private sealed class RateLimitState
        {
            public RateLimitState(DateTime windowStartUtc)
            {
                SyncRoot = new object();
                WindowStartUtc = windowStartUtc;
                LastAccessUtc = windowStartUtc;
            }

            public object SyncRoot { get; }
            public DateTime WindowStartUtc { get; set; }
            public DateTime LastAccessUtc { get; set; }
            public int WindowEventCount { get; set; }
            public int SuppressedCount { get; set; }
        }
    }
}
