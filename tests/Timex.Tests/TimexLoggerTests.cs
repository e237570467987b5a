/*
 * Tests for TimexLogger and TimexLog covering levelled writing, member-name prefixes on debug
 * messages, level filtering, exception ownership, exception classification, rate limiting and
 * context loggers. Every test writes through a fresh LogCapture and asserts on its captured
 * events, reading structured properties with LogCapture.Value. Exception ownership and rate-limit
 * windows persist between log calls, so tests use new exception objects or Guid-suffixed keys to
 * keep that state apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serilog.Events;
using TallaRen.Timex.TimexSharedStandard.Log;
using Xunit;

namespace System.ServiceModel
{
    /// <summary>
    /// Declared under System.ServiceModel so the classifier test has an exception of this namespace
    /// and type name, which it expects to map to EndpointNotFound.
    /// </summary>
    public class EndpointNotFoundException : Exception
    {
        public EndpointNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace TallaRen.Timex.Tests
{
    public class TimexLoggerTests
    {
        /// <summary>
        /// Its constructor logs at Debug, so the caller member name is ".ctor"; the expected prefix
        /// "ctor" shows how that name is normalised.
        /// </summary>
        private sealed class ConstructedComponent
        {
            public ConstructedComponent(TimexLogger logger)
            {
                logger.Debug("created");
            }
        }

        [Fact]
        public void LevelledWritingRendersTemplateValues()
        {
            var capture = new LogCapture();

            // Debug messages are prefixed with the calling method name, here the test name. String
            // arguments render quoted, as in User "bob", and numbers render plain.
            capture.Logger.Debug("Step {Step} of {Total}", 1, 3);
            capture.Logger.Debug("User {Name}", "bob");
            // The exception overload of Debug still gets the prefix.
            capture.Logger.Debug(new Exception("x"), "Device {Device}", "ZK-01");
            // Information, Warning and Error carry no member-name prefix, as the expected "Info 2"
            // shows.
            capture.Logger.Information("Info {Value}", 2);
            capture.Logger.Warning("Warn {Value}", 3);
            capture.Logger.Error("Error {Value}", 4);

            Assert.Equal(
                new[] { LogEventLevel.Debug, LogEventLevel.Debug, LogEventLevel.Debug, LogEventLevel.Information, LogEventLevel.Warning, LogEventLevel.Error },
                capture.Events.Select(item => item.Level));
            Assert.Equal(
                new[] { "LevelledWritingRendersTemplateValues: Step 1 of 3", "LevelledWritingRendersTemplateValues: User \"bob\"",
                    "LevelledWritingRendersTemplateValues: Device \"ZK-01\"", "Info 2", "Warn 3", "Error 4" },
                capture.Events.Select(item => item.RenderMessage()));
        }

        [Fact]
        public void DebugPrefixNormalisesMemberNames()
        {
            var capture = new LogCapture();

            new ConstructedComponent(capture.Logger);
            // The accessor prefixes get_, set_, add_ and remove_ are stripped, so a property or
            // event name is left.
            capture.Logger.Debug("m", memberName: "get_Value");
            capture.Logger.Debug("m", memberName: "set_Value");
            capture.Logger.Debug("m", memberName: "add_Changed");
            capture.Logger.Debug("m", memberName: "remove_Changed");
            // A compiler-generated lambda name reduces to its enclosing method, giving "Run".
            capture.Logger.Debug("m", memberName: "<Run>b__0_0");
            capture.Logger.Debug("m", memberName: ".cctor");
            // With an empty message only the member name is written, with no colon.
            capture.Logger.Debug("", memberName: "Load");

            Assert.Equal(
                new[] { "ctor: created", "Value: m", "Value: m", "Changed: m", "Changed: m", "Run: m", "cctor: m", "Load" },
                capture.Events.Select(item => item.RenderMessage()));
        }

        [Fact]
        public void DisabledLevelWritesNothing()
        {
            // The minimum level is Information, so both Debug overloads, including the one with an
            // exception, produce no events.
            var capture = new LogCapture(LogEventLevel.Information);

            capture.Logger.Debug("hidden");
            capture.Logger.Debug(new Exception("hidden"), "hidden");

            Assert.False(capture.Logger.IsEnabled(LogEventLevel.Debug));
            Assert.True(capture.Logger.IsEnabled(LogEventLevel.Information));
            Assert.Empty(capture.Events);
        }

        [Fact]
        public void FirstLogOwnsExceptionAndLaterLogsReferenceIt()
        {
            var capture = new LogCapture();
            // rootCause is read from the inner exception, giving "InvalidCastException: inner
            // cause".
            var exception = new Exception("outer", new InvalidCastException("inner cause"));

            // The first log of an exception owns it: the exception is attached and classified,
            // here as General with error code None. Repeating it at Warning attaches nothing more.
            capture.Logger.Warning(exception, "first");
            capture.Logger.Warning(exception, "again");
            // Warning-level ownership does not count as logged at Error or higher.
            Assert.False(TimexLog.IsExceptionLoggedAtErrorOrHigher(exception));
            // The first Error for an exception already owned at Warning becomes an
            // ExceptionReference event. It names the owner through ownerEventId and ownerTraceId
            // and attaches the exception again. The next Error carries no exception.
            capture.Logger.Error(exception, "second");
            capture.Logger.Error(exception, "third");

            LogEvent owner = capture.Events[0];
            Assert.Same(exception, owner.Exception);
            Assert.Equal("General", LogCapture.Value(owner, "eventId"));
            Assert.Equal("None", LogCapture.Value(owner, "errorCode"));
            Assert.Equal("InvalidCastException: inner cause", LogCapture.Value(owner, "rootCause"));
            Assert.Equal("Exception", LogCapture.Value(owner, "exceptionType"));

            Assert.Null(capture.Events[1].Exception);
            LogEvent firstReference = capture.Events[2];
            Assert.Equal("ExceptionReference", LogCapture.Value(firstReference, "eventId"));
            Assert.Equal("General", LogCapture.Value(firstReference, "ownerEventId"));
            Assert.Equal("InvalidCastException: inner cause", LogCapture.Value(firstReference, "rootCause"));
            Assert.NotNull(LogCapture.Value(firstReference, "ownerTraceId"));
            Assert.Same(exception, firstReference.Exception);
            Assert.Null(capture.Events[3].Exception);
            Assert.True(TimexLog.IsExceptionLoggedAtErrorOrHigher(exception));
            Assert.False(TimexLog.IsExceptionLoggedAtErrorOrHigher(new Exception("never logged")));
        }

        [Fact]
        public void ClassifierSetsEventIdAndErrorCode()
        {
            // Classification checks inner exceptions as well, as the wrapped and
            // AggregateException cases show. It depends on the wording as well as the type: a
            // plain Exception saying "Bus is not ready" and "scanner timeout" stay General.
            var cases = new List<(Exception Exception, string EventId, string ErrorCode)>
            {
                (new InvalidOperationException("Bus is not ready yet"), "BusNotReady", "BUS_NOT_READY"),
                (new Exception("wrapped", new InvalidOperationException("Шина сообщений RabbitMQ ещё не готова")), "BusNotReady", "BUS_NOT_READY"),
                (new Exception("Bus is not ready"), "General", "None"),
                (new System.ServiceModel.EndpointNotFoundException("no endpoint"), "EndpointNotFound", "ENDPOINT_NOT_FOUND"),
                (new UriFormatException("bad uri"), "InvalidUri", "INVALID_URI"),
                (new Exception("Scanner initialization failed"), "ScannerInitFailed", "SCANNER_INIT_FAILED"),
                (new Exception("scanner timeout"), "General", "None"),
                (new AggregateException(new Exception("Login failed for user 'sa'")), "DatabaseConnectionFailed", "DATABASE_CONNECTION_FAILED"),
                (new Exception("DeviceConnectionFailed: attempt to connect to panel-1:4001"), "SmartecDeviceConnectionFailed", "SMARTEC_DEVICE_CONNECTION_FAILED")
            };

            foreach ((Exception exception, string eventId, string errorCode) in cases)
            {
                // A fresh capture per case keeps Single pointing at that case's only event.
                var capture = new LogCapture();
                capture.Logger.Error(exception, "failed");
                Assert.Equal(eventId, LogCapture.Value(capture.Single, "eventId"));
                Assert.Equal(errorCode, LogCapture.Value(capture.Single, "errorCode"));
            }
        }

        [Fact]
        public void ErrorOwnerUsesFallbackIdsAndErrorReferenceNamesTheOwner()
        {
            var capture = new LogCapture();

            // ErrorOwner uses the supplied event id and error code, and a null code becomes None.
            // A recognised exception such as UriFormatException overrides the fallback ids with
            // InvalidUri and INVALID_URI.
            capture.Logger.ErrorOwner(new Exception("a"), "ImportFailed", "IMPORT_FAILED");
            capture.Logger.ErrorOwner(new Exception("b"), "ImportFailed", null);
            capture.Logger.ErrorOwner(new UriFormatException("c"), "ImportFailed", null);
            // ErrorReference sets both eventId and errorCode to ExceptionReference. It takes
            // ownerEventId from its argument and rootCause from the inner TimeoutException, and
            // attaches no exception.
            capture.Logger.ErrorReference(new Exception("d", new TimeoutException("slow")), "ImportFailed");

            Assert.Equal(new object[] { "ImportFailed", "ImportFailed", "InvalidUri", "ExceptionReference" }, capture.Events.Select(item => LogCapture.Value(item, "eventId")));
            Assert.Equal(new object[] { "IMPORT_FAILED", "None", "INVALID_URI", "ExceptionReference" }, capture.Events.Select(item => LogCapture.Value(item, "errorCode")));
            Assert.All(capture.Events.Take(3), item => Assert.Equal(LogEventLevel.Error, item.Level));
            LogEvent reference = capture.Events[3];
            Assert.Equal("ImportFailed", LogCapture.Value(reference, "ownerEventId"));
            Assert.Equal("TimeoutException: slow", LogCapture.Value(reference, "rootCause"));
            Assert.Null(reference.Exception);
        }

        [Fact]
        public void RateLimitedWarningWritesOncePerWindowAndReportsSuppressed()
        {
            var capture = new LogCapture();
            string key = "device-offline-" + Guid.NewGuid();
            TimeSpan window = TimeSpan.FromSeconds(1);

            // Within one window the first call is written with retryAttempt 1 and
            // rateLimitWindowMs 1000. The other two calls are only counted.
            for (int i = 0; i < 3; i++)
            {
                capture.Logger.WarningRateLimited(key, window, "Device {Device} offline", "ZK-1");
            }

            // Sleeping past the one-second window makes the next call first write an Information
            // summary with suppressedCount 2 and the key, then the warning itself, for three
            // events in all.
            Thread.Sleep(1500);
            capture.Logger.WarningRateLimited(key, window, "Device {Device} offline", "ZK-1");

            Assert.Equal(3, capture.Events.Count);
            Assert.Equal(LogEventLevel.Warning, capture.Events[0].Level);
            Assert.Equal("Device \"ZK-1\" offline", capture.Events[0].RenderMessage());
            Assert.Equal(1, LogCapture.Value(capture.Events[0], "retryAttempt"));
            Assert.Equal(1000, LogCapture.Value(capture.Events[0], "rateLimitWindowMs"));
            LogEvent summary = capture.Events[1];
            Assert.Equal(LogEventLevel.Information, summary.Level);
            Assert.Equal(2, LogCapture.Value(summary, "suppressedCount"));
            Assert.Equal(key, LogCapture.Value(summary, "RateLimitKey"));
            Assert.Equal(LogEventLevel.Warning, capture.Events[2].Level);
        }

        [Fact]
        public void RateLimitedInformationWritesItsOwnLevelAndRefusesBadArguments()
        {
            var capture = new LogCapture();
            string key = "sync-" + Guid.NewGuid();

            // Information rate limiting writes at Information with the exception attached. The
            // second call inside the one-minute window is suppressed, leaving a single event.
            capture.Logger.InformationRateLimited(key, TimeSpan.FromMinutes(1), new Exception("sync"), "Sync retried");
            capture.Logger.InformationRateLimited(key, TimeSpan.FromMinutes(1), new Exception("sync"), "Sync retried");

            Assert.Equal(LogEventLevel.Information, capture.Single.Level);
            Assert.NotNull(capture.Single.Exception);
            // A whitespace-only key and a zero window are rejected with argument exceptions rather
            // than being ignored.
            Assert.Throws<ArgumentException>(() => capture.Logger.WarningRateLimited(" ", TimeSpan.FromSeconds(1), "x"));
            Assert.Throws<ArgumentOutOfRangeException>(() => capture.Logger.InformationRateLimited("key", TimeSpan.Zero, "x"));
        }

        [Fact]
        public void ContextLoggersAddEventAndProperties()
        {
            var capture = new LogCapture();

            // WithEvent supplies eventId and errorCode, WithProperty stores an array as a sequence
            // rendered "[1, 2]", and WithProperties drops entries whose key is whitespace.
            capture.Logger
                .WithEvent("Sync", "SYNC_FAILED")
                .WithProperty("device", new[] { 1, 2 })
                .WithProperties(new Dictionary<string, object> { ["batch"] = 5, [" "] = "skipped" })
                .Information("synced");

            LogEvent logEvent = capture.Single;
            Assert.Equal("Sync", LogCapture.Value(logEvent, "eventId"));
            Assert.Equal("SYNC_FAILED", LogCapture.Value(logEvent, "errorCode"));
            Assert.Equal("[1, 2]", logEvent.Properties["device"].ToString());
            Assert.Equal(5, LogCapture.Value(logEvent, "batch"));
            Assert.False(logEvent.Properties.ContainsKey(" "));
            // An empty property name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => capture.Logger.WithProperty("", 1));
        }
    }
}
