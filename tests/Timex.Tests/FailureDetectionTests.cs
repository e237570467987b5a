/*
 * Tests for log redaction, database connectivity failure detection and Smartec connection failure
 * logging. Local exception classes are declared under the DevExpress.Xpo and
 * Microsoft.Data.SqlClient namespaces with only the members the tests fill in, and
 * SmartecSdkException carries an Error string beside its message; the detector and logger are fed
 * these, and logged events are read back through LogCapture.
 */
using System;
using System.Collections.Generic;
using Serilog.Events;
using TallaRen.Timex.TimexSharedStandard.Log;
using Xunit;

namespace DevExpress.Xpo.DB.Exceptions
{
    public class UnableToOpenDatabaseException : Exception
    {
    }
}

namespace Microsoft.Data.SqlClient
{
    public class SqlException : Exception
    {
        /// <summary>
        /// The first number sets the top-level Number, and each extra number becomes one SqlError
        /// in Errors, in the order given.
        /// </summary>
        public SqlException(string message, int number, params int[] errorNumbers) : base(message)
        {
            Number = number;
            foreach (int errorNumber in errorNumbers)
            {
                Errors.Add(new SqlError { Number = errorNumber });
            }
        }

        public int Number { get; }

        public List<SqlError> Errors { get; } = new List<SqlError>();
    }

    public class SqlError
    {
        public int Number { get; set; }
    }
}

namespace TallaRen.Timex.Tests
{
    public class SmartecSdkException : Exception
    {
        public SmartecSdkException(string error, string message) : base(message)
        {
            Error = error;
        }

        public string Error { get; }
    }

    public class FailureDetectionTests
    {
        [Fact]
        public void SanitizerRedactsSecrets()
        {
            // Key-value secrets are replaced up to the next ';' or '&', while other pairs such as
            // User Id and x=1 stay untouched.
            Assert.Equal(
                "Server=db;User Id=sa;Password=[REDACTED];api_key=[REDACTED]&x=1",
                TimexLogSanitizer.RemovePassword("Server=db;User Id=sa;Password=p@ss;api_key=abc&x=1"));
            // Command-line secrets are rewritten as name=[REDACTED] whether the value follows a
            // space or a colon, and a quoted value with spaces is replaced as a whole.
            Assert.Equal(
                "svc.exe --db-password=[REDACTED] /token=[REDACTED] --user bob",
                TimexLogSanitizer.RemovePassword("svc.exe --db-password \"two words\" /token:xyz --user bob"));
            // The credentials before '@' in a URI are replaced together, while host and port stay.
            Assert.Equal("connect amqp://[REDACTED]@mq:5672/ failed", TimexLogSanitizer.RemovePassword("connect amqp://timex:guest@mq:5672/ failed"));
            // A run of digits, a colon and a long token before /send is redacted as one piece.
            Assert.Equal("bot [REDACTED]/send", TimexLogSanitizer.RemovePassword("bot 123456789:AAHdqTcvCH1vGWJxfSeofSAs0K5PALDsaw1/send"));
            // The exception overload redacts the message; a null exception gives null, and text
            // with no secret name, even with a colon in a time, comes back unchanged.
            Assert.Contains("secret=[REDACTED]", TimexLogSanitizer.RemovePassword(new InvalidOperationException("failed with secret=42")));
            Assert.Equal("user=bob; at 12:34 keyboard=us", TimexLogSanitizer.RemovePassword("user=bob; at 12:34 keyboard=us"));
            Assert.Null(TimexLogSanitizer.RemovePassword((Exception)null));
        }

        [Fact]
        public void DatabaseConnectivityFailuresAreDetectedOverTheChain()
        {
            // The detector looks down InnerException chains and into the inner exceptions of an
            // AggregateException beyond the first: a nested XPO open failure, top-level Number 53,
            // an Errors list holding 4060 behind 1205, a transport-level message and a localised
            // login-failure message all count.
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new Exception("load failed", new DevExpress.Xpo.DB.Exceptions.UnableToOpenDatabaseException())));
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new Microsoft.Data.SqlClient.SqlException("error", 53)));
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new Microsoft.Data.SqlClient.SqlException("error", 0, 1205, 4060)));
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new Microsoft.Data.SqlClient.SqlException("A transport-level error has occurred", 0)));
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new AggregateException(new Exception("save", new Exception("Ошибка входа пользователя \"sa\"")))));
            Assert.True(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new AggregateException(new Exception("first"), new Exception("second", new Microsoft.Data.SqlClient.SqlException("error", 53)))));
            // A lone 1205 in both Number and Errors, a plain timeout message and null are not
            // connectivity failures.
            Assert.False(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(
                new Microsoft.Data.SqlClient.SqlException("Deadlock", 1205, 1205)));
            Assert.False(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(new Exception("Timeout expired")));
            Assert.False(TimexDatabaseConnectivityFailureDetector.IsDatabaseConnectivityFailure(null));
        }

        /// <summary>
        /// TryError recognises the SDK error under the outer exception, cuts panel-7:4001 from its
        /// message without the trailing full stop, and logs at Error with the outer exception
        /// itself attached.
        /// </summary>
        [Fact]
        public void SmartecConnectionFailureIsLoggedWithOperationAndEndpoint()
        {
            var capture = new LogCapture();
            var exception = new Exception("sync", new SmartecSdkException("DeviceConnectionFailed", "Failed on attempt to connect to panel-7:4001."));

            Assert.True(TimexSmartecDeviceConnectionFailureLogger.TryError(capture.Logger, exception, "UploadCards"));

            LogEvent logEvent = capture.Single;
            Assert.Equal(LogEventLevel.Error, logEvent.Level);
            Assert.Same(exception, logEvent.Exception);
            Assert.Equal("SmartecDeviceConnectionFailed", LogCapture.Value(logEvent, "eventId"));
            Assert.Equal("SMARTEC_DEVICE_CONNECTION_FAILED", LogCapture.Value(logEvent, "errorCode"));
            Assert.Equal("UploadCards", LogCapture.Value(logEvent, "operation"));
            Assert.Equal("panel-7:4001", LogCapture.Value(logEvent, "controllerEndpoint"));
        }

        [Fact]
        public void SmartecLoggerRulesForMarkersRateLimitAndOtherExceptions()
        {
            var capture = new LogCapture();
            var markerOnly = new Exception("DeviceConnectionFailed");
            // A new GUID makes the operation name unique per run, keeping these rate-limited calls
            // apart from any made under other names.
            string operation = "Poll" + Guid.NewGuid().ToString("N");

            // An SDK error other than DeviceConnectionFailed and an unrelated exception both
            // return false and log nothing.
            Assert.False(TimexSmartecDeviceConnectionFailureLogger.TryError(capture.Logger, new SmartecSdkException("Timeout", "attempt to connect to panel-7"), "Poll"));
            Assert.False(TimexSmartecDeviceConnectionFailureLogger.TryWarningRateLimited(capture.Logger, new Exception("other"), "Poll", TimeSpan.FromMinutes(1), "x"));
            Assert.Empty(capture.Events);

            // A message holding only the marker also counts; the second call inside the one-minute
            // interval still returns true but writes no event, so the two events are this warning
            // and the error below, whose blank operation is logged as unknown.
            Assert.True(TimexSmartecDeviceConnectionFailureLogger.TryWarningRateLimited(capture.Logger, markerOnly, operation, TimeSpan.FromMinutes(1), "Offline"));
            Assert.True(TimexSmartecDeviceConnectionFailureLogger.TryWarningRateLimited(capture.Logger, markerOnly, operation, TimeSpan.FromMinutes(1), "Offline"));
            Assert.True(TimexSmartecDeviceConnectionFailureLogger.TryError(capture.Logger, new Exception("DeviceConnectionFailed"), " "));

            LogEvent warning = capture.Events[0];
            Assert.Equal(2, capture.Events.Count);
            Assert.Equal(LogEventLevel.Warning, warning.Level);
            // The first warning carries retryAttempt 1 and, with no endpoint in the message,
            // controllerEndpoint unknown.
            Assert.Equal(1, LogCapture.Value(warning, "retryAttempt"));
            Assert.Equal("unknown", LogCapture.Value(warning, "controllerEndpoint"));
            Assert.Equal("SmartecDeviceConnectionFailed", LogCapture.Value(warning, "eventId"));
            Assert.Equal("unknown", LogCapture.Value(capture.Events[1], "operation"));
        }
    }
}
