/*
 * Holds the current diagnostic identity in an AsyncLocal so that it follows the async flow: the
 * operation id, W3C trace id, span id and matching traceparent header. Incoming requests open a
 * scope from their traceparent and operation-id headers, while internal code opens one from an
 * existing snapshot. Disposing the returned scope restores whatever was current before it.
 * EnsureCurrent generates and stores a random identity when none exists, and
 * CreateChildTraceParent builds an outgoing header that keeps the current trace id with a new span
 * id. Generated hex ids come from RandomNumberGenerator and are lowercase.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    /// <summary>
    /// Единый контекст диагностики для incoming HTTP-запросов и внутренних операций Timex-кода.
    /// Не использует ActivityId: идентификаторы строятся из operationId и W3C traceparent.
    /// </summary>
    public static class TimexDiagnosticContext
    {
        /// <summary>
        /// The value flows into child tasks and awaited continuations. A change made inside an
        /// async method is not seen by its caller after the method returns.
        /// </summary>
        private static readonly AsyncLocal<TimexDiagnosticSnapshot?> CurrentSnapshotHolder = new AsyncLocal<TimexDiagnosticSnapshot?>();

        public const string TraceParentHeaderName = "traceparent";

        public const string OperationIdHeaderName = "x-operation-id";

        public static TimexDiagnosticSnapshot? Current => CurrentSnapshotHolder.Value;

        /// <summary>
        /// Lazily creates a random snapshot and stores it: a new GUID operation id, a 16-byte trace
        /// id and an 8-byte span id. Later calls in the same flow return the same ids.
        /// </summary>
        public static TimexDiagnosticSnapshot EnsureCurrent()
        {
            if (CurrentSnapshotHolder.Value.HasValue)
            {
                return CurrentSnapshotHolder.Value.Value;
            }

            TimexDiagnosticSnapshot generatedSnapshot = CreateSnapshot(null, null, null);
            CurrentSnapshotHolder.Value = generatedSnapshot;
            return generatedSnapshot;
        }

        /// <summary>
        /// The caller must dispose the returned scope. An invalid or missing traceparent still
        /// yields a scope, but with a fresh trace id.
        /// </summary>
        public static IDisposable BeginIncomingScope(string traceparent, string operationId, Guid? correlationId = null)
        {
            TimexDiagnosticSnapshot? previousSnapshot = CurrentSnapshotHolder.Value;
            CurrentSnapshotHolder.Value = CreateIncomingSnapshot(operationId, traceparent, correlationId);
            return new RestoreScope(previousSnapshot);
        }

        public static IDisposable BeginScope(TimexDiagnosticSnapshot snapshot)
        {
            TimexDiagnosticSnapshot? previousSnapshot = CurrentSnapshotHolder.Value;
            CurrentSnapshotHolder.Value = snapshot;
            return new RestoreScope(previousSnapshot);
        }

        /// <summary>
        /// Accepts only version 00 in the layout 2+1+32+1+16+1+2 = 55 characters after trimming.
        /// Dashes must sit at 2, 35 and 52, digits may be hex of either case, and the trace and
        /// span ids must not be all zeros. The flags pair may be any hex and is not returned.
        /// Outputs are lowercased, and both stay null on failure.
        /// </summary>
        public static bool TryParseTraceParent(string traceparent, out string traceId, out string spanId)
        {
            traceId = null;
            spanId = null;
            if (string.IsNullOrWhiteSpace(traceparent))
            {
                return false;
            }

            string normalizedTraceParent = traceparent.Trim();
            if (normalizedTraceParent.Length != 55)
            {
                return false;
            }

            if (normalizedTraceParent[2] != '-' || normalizedTraceParent[35] != '-' || normalizedTraceParent[52] != '-')
            {
                return false;
            }

            if (!IsValidHex(normalizedTraceParent, 0, 2) || !normalizedTraceParent.StartsWith("00", StringComparison.Ordinal))
            {
                return false;
            }

            if (!IsValidHex(normalizedTraceParent, 3, 32) || IsAllZeroHex(normalizedTraceParent, 3, 32))
            {
                return false;
            }

            if (!IsValidHex(normalizedTraceParent, 36, 16) || IsAllZeroHex(normalizedTraceParent, 36, 16))
            {
                return false;
            }

            if (!IsValidHex(normalizedTraceParent, 53, 2))
            {
                return false;
            }

            traceId = normalizedTraceParent.Substring(3, 32).ToLowerInvariant();
            spanId = normalizedTraceParent.Substring(36, 16).ToLowerInvariant();
            return true;
        }

        /// <summary>
        /// Throws ArgumentException unless traceId is 32 hex characters, spanId is 16, and neither
        /// is all zeros. IsHexString rejects null first, so IsAllZeroHex never sees null. Always
        /// emits version 00 and flags 01.
        /// </summary>
        public static string BuildTraceParent(string traceId, string spanId)
        {
            if (!IsHexString(traceId, 32) || IsAllZeroHex(traceId, 0, traceId.Length))
            {
                throw new ArgumentException("Неверный traceId для traceparent.", nameof(traceId));
            }

            if (!IsHexString(spanId, 16) || IsAllZeroHex(spanId, 0, spanId.Length))
            {
                throw new ArgumentException("Неверный spanId для traceparent.", nameof(spanId));
            }

            return $"00-{traceId.ToLowerInvariant()}-{spanId.ToLowerInvariant()}-01";
        }

        /// <summary>
        /// With current trace id t and a random span s, the result is "00-t-s-01". The current
        /// snapshot's own span id is left unchanged.
        /// </summary>
        public static string CreateChildTraceParent()
        {
            TimexDiagnosticSnapshot currentSnapshot = EnsureCurrent();
            string spanId = GenerateHex(8);
            return BuildTraceParent(currentSnapshot.TraceId, spanId);
        }

        /// <summary>
        /// Keeps the caller's trace id but always gives this side a new span id. A traceparent that
        /// fails parsing starts a new trace.
        /// </summary>
        private static TimexDiagnosticSnapshot CreateIncomingSnapshot(string operationId, string traceparent, Guid? correlationId)
        {
            string resolvedOperationId = ResolveOperationId(operationId, correlationId);
            if (!TryParseTraceParent(traceparent, out string traceId, out _))
            {
                return CreateSnapshot(resolvedOperationId);
            }

            string spanId = GenerateHex(8);
            return new TimexDiagnosticSnapshot(resolvedOperationId, traceId, spanId, BuildTraceParent(traceId, spanId));
        }

        /// <summary>
        /// Unlike the incoming variant, this reuses the parsed span id instead of generating one.
        /// </summary>
        private static TimexDiagnosticSnapshot CreateSnapshot(string operationId, string traceparent, Guid? correlationId)
        {
            string resolvedOperationId = ResolveOperationId(operationId, correlationId);
            if (!TryParseTraceParent(traceparent, out string traceId, out string spanId))
            {
                return CreateSnapshot(resolvedOperationId);
            }

            return new TimexDiagnosticSnapshot(resolvedOperationId, traceId, spanId, BuildTraceParent(traceId, spanId));
        }

        private static TimexDiagnosticSnapshot CreateSnapshot(string resolvedOperationId)
        {
            string traceId = GenerateHex(16);
            string spanId = GenerateHex(8);
            return new TimexDiagnosticSnapshot(resolvedOperationId, traceId, spanId, BuildTraceParent(traceId, spanId));
        }

        /// <summary>
        /// Priority is the trimmed operationId, then a non-empty correlationId, then a new GUID.
        /// GUID text is normalized to 32 lowercase hex digits, so braced, dashed or upper-case
        /// forms of one GUID give the same id. Other strings are kept as trimmed.
        /// </summary>
        private static string ResolveOperationId(string operationId, Guid? correlationId)
        {
            if (!string.IsNullOrWhiteSpace(operationId))
            {
                string normalizedOperationId = operationId.Trim();
                if (Guid.TryParse(normalizedOperationId, out Guid parsedGuid))
                {
                    return parsedGuid.ToString("N");
                }

                return normalizedOperationId;
            }

            if (correlationId.HasValue && correlationId.Value != Guid.Empty)
            {
                return correlationId.Value.ToString("N");
            }

            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Returns 2 × byteCount lowercase hex characters, so 16 bytes give a 32-character trace id
        /// and 8 bytes a 16-character span id.
        /// </summary>
        private static string GenerateHex(int byteCount)
        {
            byte[] bytes = new byte[byteCount];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
                StringBuilder builder = new StringBuilder(byteCount * 2);
                foreach (byte value in bytes)
                {
                    builder.Append(value.ToString("x2"));
                }

                return builder.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsHexString(string value, int expectedLength)
        {
            return !string.IsNullOrWhiteSpace(value)
                && value.Length == expectedLength
                && IsValidHex(value, 0, expectedLength);
        }

        /// <summary>
        /// The caller must keep startIndex + count within the value's length.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsValidHex(string value, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                char current = value[i];
                bool isDigit = current >= '0' && current <= '9';
                bool isLowerHex = current >= 'a' && current <= 'f';
                bool isUpperHex = current >= 'A' && current <= 'F';
                if (!isDigit && !isLowerHex && !isUpperHex)
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsAllZeroHex(string value, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (value[i] != '0')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Dispose puts back the snapshot captured at creation and ignores repeat calls. Nested
        /// scopes must be disposed innermost first. Disposing an outer scope first restores its
        /// older snapshot while the inner scope is still open, and the inner scope's later Dispose
        /// then reinstates the value it captured.
        /// </summary>
        private sealed class RestoreScope : IDisposable
        {
            private bool isDisposed;
            private TimexDiagnosticSnapshot? previousSnapshot;

            public RestoreScope(TimexDiagnosticSnapshot? previousSnapshot)
            {
                this.previousSnapshot = previousSnapshot;
            }

            public void Dispose()
            {
                if (isDisposed)
                {
                    return;
                }

                CurrentSnapshotHolder.Value = previousSnapshot;
                isDisposed = true;
                previousSnapshot = null;
            }
        }
    }

    /// <summary>
    /// Immutable set of ids. The constructor does not check that TraceParent matches TraceId and
    /// SpanId.
    /// </summary>
    public readonly struct TimexDiagnosticSnapshot
    {
        public TimexDiagnosticSnapshot(string operationId, string traceId, string spanId, string traceparent)
        {
            OperationId = operationId;
            TraceId = traceId;
            SpanId = spanId;
            TraceParent = traceparent;
        }

        public string OperationId { get; }

        public string TraceId { get; }

        public string SpanId { get; }

        public string TraceParent { get; }
    }
}
