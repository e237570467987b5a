/*
 * Tests for the ambient diagnostic context: incoming scopes built from a W3C traceparent and an
 * operation id, nested scopes and their restore order, and the traceparent parse and build rules.
 * The constants form a valid version-00 traceparent with flags 01 that the tests vary.
 */
using System;
using TallaRen.Timex.TimexSharedStandard.Log;
using Xunit;

namespace TallaRen.Timex.Tests
{
    public class TimexDiagnosticContextTests
    {
        private const string TraceId = "4bf92f3577b34da6a3ce929d0e0e4736";
        private const string SpanId = "00f067aa0ba902b7";
        private const string TraceParent = "00-" + TraceId + "-" + SpanId + "-01";

        [Fact]
        public void IncomingScopeKeepsTraceIdWithNewSpanAndRestores()
        {
            TimexDiagnosticSnapshot? before = TimexDiagnosticContext.Current;
            var operationId = Guid.NewGuid();

            // An upper-case traceparent is accepted, its trace id kept in lower case with a newly
            // generated span id, and the operation id given in D format is stored in N format.
            using (TimexDiagnosticContext.BeginIncomingScope(TraceParent.ToUpperInvariant(), operationId.ToString("D")))
            {
                TimexDiagnosticSnapshot current = TimexDiagnosticContext.Current.Value;
                Assert.Equal(operationId.ToString("N"), current.OperationId);
                Assert.Equal(TraceId, current.TraceId);
                Assert.NotEqual(SpanId, current.SpanId);
                Assert.Equal(TimexDiagnosticContext.BuildTraceParent(TraceId, current.SpanId), current.TraceParent);

                // A child traceparent keeps the trace id but gets a span id of its own.
                string child = TimexDiagnosticContext.CreateChildTraceParent();
                Assert.True(TimexDiagnosticContext.TryParseTraceParent(child, out string childTraceId, out string childSpanId));
                Assert.Equal(TraceId, childTraceId);
                Assert.NotEqual(current.SpanId, childSpanId);
            }

            // Disposing the scope restores whatever was current before, including no snapshot at
            // all.
            Assert.Equal(before, TimexDiagnosticContext.Current);
        }

        [Fact]
        public void IncomingScopeWithInvalidTraceParentStartsNewTrace()
        {
            var correlationId = Guid.NewGuid();

            // An unparsable traceparent starts a new trace whose stored traceparent parses back to
            // its own ids, and the operation id is trimmed.
            using (TimexDiagnosticContext.BeginIncomingScope("not-a-traceparent", "  order-7 "))
            {
                TimexDiagnosticSnapshot current = TimexDiagnosticContext.Current.Value;
                Assert.Equal("order-7", current.OperationId);
                Assert.True(TimexDiagnosticContext.TryParseTraceParent(current.TraceParent, out string traceId, out string spanId));
                Assert.Equal(current.TraceId, traceId);
                Assert.Equal(current.SpanId, spanId);
            }

            // A blank operation id falls back to the correlation id in N format; when that is
            // Guid.Empty too, a new non-empty GUID is used.
            using (TimexDiagnosticContext.BeginIncomingScope(null, " ", correlationId))
            {
                Assert.Equal(correlationId.ToString("N"), TimexDiagnosticContext.Current.Value.OperationId);
            }

            using (TimexDiagnosticContext.BeginIncomingScope(null, null, Guid.Empty))
            {
                string operationId = TimexDiagnosticContext.Current.Value.OperationId;
                Assert.True(Guid.TryParseExact(operationId, "N", out Guid parsed) && parsed != Guid.Empty);
            }
        }

        [Fact]
        public void BeginScopeSetsSnapshotAndNestedScopesRestoreInOrder()
        {
            var outer = new TimexDiagnosticSnapshot("outer", TraceId, SpanId, TraceParent);
            var inner = new TimexDiagnosticSnapshot("inner", TraceId, "1111111111111111", null);

            using (TimexDiagnosticContext.BeginScope(outer))
            {
                // Disposing the inner scope twice must not pop the outer snapshot, and
                // EnsureCurrent returns the existing snapshot rather than replacing it.
                IDisposable innerScope = TimexDiagnosticContext.BeginScope(inner);
                Assert.Equal("inner", TimexDiagnosticContext.Current.Value.OperationId);
                innerScope.Dispose();
                innerScope.Dispose();
                Assert.Equal(outer, TimexDiagnosticContext.Current);
                Assert.Equal(outer, TimexDiagnosticContext.EnsureCurrent());
            }
        }

        [Fact]
        public void TraceParentRules()
        {
            // Surrounding spaces are trimmed and upper-case hex is lowered before the ids are
            // returned.
            Assert.True(TimexDiagnosticContext.TryParseTraceParent(" " + TraceParent.ToUpperInvariant() + " ", out string traceId, out string spanId));
            Assert.Equal(TraceId, traceId);
            Assert.Equal(SpanId, spanId);

            // Rejected cases: null, an extra character, a wrong separator in each of the three
            // places, version 01, a non-hex character, an all-zero trace id, an all-zero span id
            // and non-hex flags; each failure also leaves traceId null.
            string[] invalid =
            {
                null,
                TraceParent + "0",
                "00_" + TraceId + "-" + SpanId + "-01",
                "00-" + TraceId + "_" + SpanId + "-01",
                "00-" + TraceId + "-" + SpanId + "_01",
                "01-" + TraceId + "-" + SpanId + "-01",
                "00-" + TraceId.Replace('4', 'g') + "-" + SpanId + "-01",
                "00-" + new string('0', 32) + "-" + SpanId + "-01",
                "00-" + TraceId + "-" + new string('0', 16) + "-01",
                "00-" + TraceId + "-" + SpanId + "-0x"
            };
            foreach (string value in invalid)
            {
                Assert.False(TimexDiagnosticContext.TryParseTraceParent(value, out traceId, out spanId), value);
                Assert.Null(traceId);
            }

            // Building lowers the trace id and appends flags 01, while an all-zero trace id or the
            // three-character span id abc throws ArgumentException of that exact type.
            Assert.Equal(TraceParent, TimexDiagnosticContext.BuildTraceParent(TraceId.ToUpperInvariant(), SpanId));
            Assert.Throws<ArgumentException>(() => TimexDiagnosticContext.BuildTraceParent(new string('0', 32), SpanId));
            Assert.Throws<ArgumentException>(() => TimexDiagnosticContext.BuildTraceParent(TraceId, "abc"));
        }
    }
}
