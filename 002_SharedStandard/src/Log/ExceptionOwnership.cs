/*
 * Decides which logging call owns an exception, so that its root cause is logged once. The first
 * Resolve on an exception graph stamps the owner event id, root cause, operation id, trace id,
 * timestamp and level into the Data of every exception in the graph. Later calls find that stamp
 * and get a non-owner decision that carries the first owner's details. The graph is walked
 * breadth-first over InnerException and AggregateException.InnerExceptions, and each instance is
 * visited once. This class never lowers a stored level, and IsLoggedAtOrAbove reads it back.
 * Failures while touching Data are swallowed, so marking is best-effort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Serilog.Events;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    /// <summary>
    /// Определяет, кто является владельцем конкретного исключения и должен залогировать его корневую причину.
    /// </summary>
    internal static class ExceptionOwnership
    {
        /// <summary>
        /// Keys in Exception.Data that hold the owner stamp. A non-blank string under the owner
        /// event id key is what marks an exception as already owned.
        /// </summary>
        private const string OwnerEventIdDataKey = "timex.log.ownerEventId";
        private const string RootCauseDataKey = "timex.log.rootCause";
        private const string OwnerOperationIdDataKey = "timex.log.ownerOperationId";
        private const string OwnerTraceIdDataKey = "timex.log.ownerTraceId";
        private const string OwnerTimestampDataKey = "timex.log.ownerTimestamp";
        private const string OwnerLogLevelDataKey = "timex.log.ownerLogLevel";

        /// <summary>
        /// Throws on a null exception, and a blank ownerEventId becomes "General". If any exception
        /// in the graph already carries a stamp, nothing is written and the stored owner is
        /// returned with IsOwner false; its level is left as is, so raising it goes through
        /// UpdateOwnerLogLevel. Otherwise every node gets the same values and IsOwner is true.
        /// </summary>
        public static ExceptionOwnershipDecision Resolve(Exception exception, string ownerEventId, LogEventLevel logLevel)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            string normalizedOwnerEventId = string.IsNullOrWhiteSpace(ownerEventId)
                ? "General"
                : ownerEventId;
            // Computed before the ownership check, so that a stamp lacking a root cause can still
            // report one.
            string calculatedRootCause = CalculateRootCause(exception);

            ExistingOwnerInfo? existingOwner = TryGetExistingOwnerInfo(exception);
            if (existingOwner.HasValue)
            {
                return new ExceptionOwnershipDecision(
                    isOwner: false,
                    ownerEventId: existingOwner.Value.OwnerEventId,
                    rootCause: existingOwner.Value.RootCause ?? calculatedRootCause,
                    ownerOperationId: existingOwner.Value.OwnerOperationId,
                    ownerTraceId: existingOwner.Value.OwnerTraceId,
                    ownerTimestamp: existingOwner.Value.OwnerTimestamp,
                    ownerLogLevel: existingOwner.Value.OwnerLogLevel);
            }

            // Creates and stores a diagnostic snapshot if the current async flow has none, so the
            // stamp gets that flow's operation id and trace id.
            TimexDiagnosticSnapshot diagnosticSnapshot = TimexDiagnosticContext.EnsureCurrent();
            // Round-trip ISO 8601 text with offset, computed once so that all nodes carry an
            // identical timestamp.
            string ownerTimestamp = DateTimeOffset.Now.ToString("O");
            foreach (Exception current in EnumerateExceptionGraph(exception))
            {
                TrySetExceptionMarker(current, normalizedOwnerEventId, calculatedRootCause, diagnosticSnapshot.OperationId, diagnosticSnapshot.TraceId, ownerTimestamp, logLevel);
            }

            return new ExceptionOwnershipDecision(
                isOwner: true,
                ownerEventId: normalizedOwnerEventId,
                rootCause: calculatedRootCause,
                ownerOperationId: diagnosticSnapshot.OperationId,
                ownerTraceId: diagnosticSnapshot.TraceId,
                ownerTimestamp: ownerTimestamp,
                ownerLogLevel: logLevel);
        }

        /// <summary>
        /// Describes the innermost exception as "TypeName: trimmed message", or as just the type
        /// name when the message is null or blank; null input gives null. Example: an
        /// AggregateException wrapping an InvalidOperationException, whose InnerException is an
        /// IOException(" disk full "), gives "IOException: disk full".
        /// </summary>
        public static string CalculateRootCause(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            Exception innermostException = GetInnermostException(exception);
            if (innermostException == null)
            {
                return null;
            }

            string normalizedMessage = innermostException.Message?.Trim();
            if (!string.IsNullOrEmpty(normalizedMessage))
            {
                return $"{innermostException.GetType().Name}: {normalizedMessage}";
            }

            return innermostException.GetType().Name;
        }

        /// <summary>
        /// True only when a stamped level exists and is at least logLevel in Serilog order. For
        /// example, a stored Error queried with Warning gives true, and a stored Warning queried
        /// with Error gives false. Null or unstamped exceptions give false.
        /// </summary>
        public static bool IsLoggedAtOrAbove(Exception exception, LogEventLevel logLevel)
        {
            if (exception == null)
            {
                return false;
            }

            ExistingOwnerInfo? ownerInfo = TryGetExistingOwnerInfo(exception);
            LogEventLevel? loggedLevel = ownerInfo?.OwnerLogLevel;
            return loggedLevel.HasValue && loggedLevel.Value >= logLevel;
        }

        /// <summary>
        /// Returns the stamp of the first exception, in breadth-first order, that has a non-blank
        /// owner event id. The other fields are optional and may come back null. Returns null when
        /// nothing in the graph is stamped.
        /// </summary>
        private static ExistingOwnerInfo? TryGetExistingOwnerInfo(Exception exception)
        {
            foreach (Exception current in EnumerateExceptionGraph(exception))
            {
                try
                {
                    IDictionary data = current.Data;
                    if (!TryReadRequiredString(data, OwnerEventIdDataKey, out string ownerEventId))
                    {
                        continue;
                    }

                    return new ExistingOwnerInfo(
                        ownerEventId,
                        TryReadOptionalString(data, RootCauseDataKey),
                        TryReadOptionalString(data, OwnerOperationIdDataKey),
                        TryReadOptionalString(data, OwnerTraceIdDataKey),
                        TryReadOptionalString(data, OwnerTimestampDataKey),
                        TryReadOwnerLogLevel(data));
                }
                catch
                {
                    // Исключения могут не поддерживать Data-запись, поэтому enrichment просто пропускаем.
                }
            }

            return null;
        }

        /// <summary>
        /// Fails when the key is absent, holds a non-string, or holds a null or whitespace string.
        /// </summary>
        private static bool TryReadRequiredString(IDictionary data, string key, out string value)
        {
            value = null;
            if (!data.Contains(key))
            {
                return false;
            }

            value = data[key] as string;
            return !string.IsNullOrWhiteSpace(value);
        }

        private static string TryReadOptionalString(IDictionary data, string key)
        {
            if (!data.Contains(key))
            {
                return null;
            }

            return data[key] as string;
        }

        /// <summary>
        /// Overwrites the owner fields unconditionally, but the level goes through
        /// TrySetOwnerLogLevel, so it never drops below a level already stored.
        /// </summary>
        private static void TrySetExceptionMarker(Exception exception, string ownerEventId, string rootCause, string ownerOperationId, string ownerTraceId, string ownerTimestamp, LogEventLevel ownerLogLevel)
        {
            try
            {
                exception.Data[OwnerEventIdDataKey] = ownerEventId;
                exception.Data[RootCauseDataKey] = rootCause;
                exception.Data[OwnerOperationIdDataKey] = ownerOperationId;
                exception.Data[OwnerTraceIdDataKey] = ownerTraceId;
                exception.Data[OwnerTimestampDataKey] = ownerTimestamp;
                TrySetOwnerLogLevel(exception, ownerLogLevel);
            }
            catch
            {
                // Исключения могут не поддерживать Data-запись: попытка помечать их считается best-effort.
            }
        }

        /// <summary>
        /// For an AggregateException, takes the first inner exception of the flattened list
        /// (Flatten expands nested aggregates), then follows the InnerException chain to its end.
        /// An aggregate with no inner exceptions is itself the result.
        /// </summary>
        private static Exception GetInnermostException(Exception exception)
        {
            Exception currentException = exception;

            if (currentException is AggregateException aggregateException)
            {
                AggregateException flattenedException = aggregateException.Flatten();
                currentException = flattenedException.InnerExceptions.Count > 0
                    ? flattenedException.InnerExceptions[0]
                    : currentException;
            }

            while (currentException.InnerException != null)
            {
                currentException = currentException.InnerException;
            }

            return currentException;
        }

        /// <summary>
        /// Проходит по всему дереву исключения (включая все элементы <see cref="AggregateException.InnerExceptions"/>),
        /// чтобы пометить все исключения одним визитом.
        /// </summary>
        private static IEnumerable<Exception> EnumerateExceptionGraph(Exception exception)
        {
            // Compares by identity, so an exception type that overrides Equals or GetHashCode
            // cannot merge distinct nodes. A node reachable twice, or through a cycle, is yielded
            // once.
            HashSet<Exception> visited = new HashSet<Exception>(ReferenceEqualityComparer.Instance);
            Queue<Exception> queue = new Queue<Exception>();
            queue.Enqueue(exception);

            while (queue.Count > 0)
            {
                Exception current = queue.Dequeue();
                // Null entries from an aggregate's list are skipped here rather than when they are
                // enqueued.
                if (current == null || !visited.Add(current))
                {
                    continue;
                }

                // Each node is yielded before its children are enqueued, so the root comes first
                // and the order is breadth-first.
                yield return current;

                if (current.InnerException != null)
                {
                    queue.Enqueue(current.InnerException);
                }

                if (current is AggregateException aggregateException)
                {
                    foreach (Exception innerException in aggregateException.InnerExceptions)
                    {
                        queue.Enqueue(innerException);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the stored level on every node of the graph. Null input is ignored, and nodes
        /// already at or above logLevel keep their level.
        /// </summary>
        public static void UpdateOwnerLogLevel(Exception exception, LogEventLevel logLevel)
        {
            if (exception == null)
            {
                return;
            }

            foreach (Exception current in EnumerateExceptionGraph(exception))
            {
                TrySetOwnerLogLevel(current, logLevel);
            }
        }

        private static void TrySetOwnerLogLevel(Exception exception, LogEventLevel logLevel)
        {
            try
            {
                IDictionary data = exception.Data;
                LogEventLevel? currentLevel = TryReadOwnerLogLevel(data);
                // Keeps the higher level: a stored Error with a new Warning stays Error, while a
                // stored Warning with a new Fatal becomes Fatal.
                if (currentLevel.HasValue && currentLevel.Value >= logLevel)
                {
                    return;
                }

                data[OwnerLogLevelDataKey] = logLevel;
            }
            catch
            {
                // Исключения могут не поддерживать Data-запись, поэтому попытка помечать их считается best-effort.
            }
        }

        /// <summary>
        /// Accepts a boxed LogEventLevel, or an int that is a defined member (for example, 4 reads
        /// as Error). Anything else, or a missing key, gives null.
        /// </summary>
        private static LogEventLevel? TryReadOwnerLogLevel(IDictionary data)
        {
            if (!data.Contains(OwnerLogLevelDataKey))
            {
                return null;
            }

            object rawLevel = data[OwnerLogLevelDataKey];
            if (rawLevel is LogEventLevel logLevel)
            {
                return logLevel;
            }

            if (rawLevel is int intLevel && Enum.IsDefined(typeof(LogEventLevel), intLevel))
            {
                return (LogEventLevel)intLevel;
            }

            return null;
        }

        /// <summary>
        /// Values read back from a stamp; every field except OwnerEventId may be null.
        /// </summary>
        private readonly struct ExistingOwnerInfo
        {
            public ExistingOwnerInfo(string ownerEventId, string rootCause, string ownerOperationId, string ownerTraceId, string ownerTimestamp, LogEventLevel? ownerLogLevel)
            {
                OwnerEventId = ownerEventId;
                RootCause = rootCause;
                OwnerOperationId = ownerOperationId;
                OwnerTraceId = ownerTraceId;
                OwnerTimestamp = ownerTimestamp;
                OwnerLogLevel = ownerLogLevel;
            }

            public string OwnerEventId { get; }

            public string RootCause { get; }

            public string OwnerOperationId { get; }

            public string OwnerTraceId { get; }

            public string OwnerTimestamp { get; }

            public LogEventLevel? OwnerLogLevel { get; }
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<Exception>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public bool Equals(Exception x, Exception y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Exception obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    /// <summary>
    /// Result of Resolve. When IsOwner is false, the owner fields describe the first resolver's
    /// stamp, not the current call.
    /// </summary>
    internal readonly struct ExceptionOwnershipDecision
    {
        public ExceptionOwnershipDecision(bool isOwner, string ownerEventId, string rootCause, string ownerOperationId, string ownerTraceId, string ownerTimestamp, LogEventLevel? ownerLogLevel)
        {
            IsOwner = isOwner;
            OwnerEventId = ownerEventId;
            RootCause = rootCause;
            OwnerOperationId = ownerOperationId;
            OwnerTraceId = ownerTraceId;
            OwnerTimestamp = ownerTimestamp;
            OwnerLogLevel = ownerLogLevel;
        }

        public bool IsOwner { get; }

        public string OwnerEventId { get; }

        public string RootCause { get; }

        public string OwnerOperationId { get; }

        public string OwnerTraceId { get; }

        public string OwnerTimestamp { get; }

        public LogEventLevel? OwnerLogLevel { get; }
    }
}
