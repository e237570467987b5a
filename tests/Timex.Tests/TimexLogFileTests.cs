/*
 * Runs the process-wide log setup and reads its output files back: each line of the main .log file
 * is parsed as one compact JSON event, and the error file is checked to hold only the error event.
 * The static constructor sets the environment variable, deletes old files, creates two loggers and
 * calls Init twice before any test runs, so every test reads files from one shared setup; GUID
 * markers keep one test's lines from matching another's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using TallaRen.Timex.TimexSharedStandard.Log;
using Xunit;

namespace TallaRen.Timex.Tests
{
    /// <summary>
    /// TimexLog.Init runs once per process: these tests share it and read the files it writes.
    /// </summary>
    public class TimexLogFileTests
    {
        private const string LogName = "Timex.Tests";
        /// <summary>
        /// Created before Init runs, to show that loggers handed out early still write through the
        /// pipeline Init configures.
        /// </summary>
        private static readonly TimexLogger EarlyTypedLogger;
        private static readonly TimexLogger EarlyNamedLogger;

        static TimexLogFileTests()
        {
            // Set before Init so the environment field on every line reads test-environment.
            Environment.SetEnvironmentVariable("TIMEX_ENVIRONMENT", "test-environment");
            // Deleting earlier files means every line read afterwards comes from this run.
            foreach (string path in new[] { LogPath(".log"), LogPath(".error.log"), SecondLogPath })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }

            EarlyTypedLogger = TimexLog.ForContext<TimexLogFileTests>();
            EarlyNamedLogger = TimexLog.ForContext("Timex.Tests.Named");
            TimexLog.Init(LogName);
            // The second Init call is expected to have no effect: no Timex.Tests.Second.log file
            // may appear.
            TimexLog.Init("Timex.Tests.Second");
        }

        private static string SecondLogPath => Path.Combine(TimexLogPaths.GetUserLogDirectory(), "Timex.Tests.Second.log");

        private static string LogPath(string suffix)
        {
            return Path.Combine(TimexLogPaths.GetUserLogDirectory(), LogName + suffix);
        }

        private static List<JsonElement> ReadLines(string suffix)
        {
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing; each non-empty line is parsed as its own JSON document.
            using (var reader = new StreamReader(new FileStream(LogPath(suffix), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd()
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => JsonDocument.Parse(line).RootElement)
                    .ToList();
            }
        }

        private static string Text(JsonElement line, string name)
        {
            return line.TryGetProperty(name, out JsonElement value) ? value.ToString() : null;
        }

        private static JsonElement LineWithTemplate(string suffix, string template)
        {
            // Single throws when the template appears zero or several times, which is why messages
            // that could repeat carry a fresh marker.
            return ReadLines(suffix).Single(line => Text(line, "@mt") == template);
        }

        [Fact]
        public void InitWritesJsonLinesWithStaticFieldsAndStartupBanner()
        {
            string marker = Guid.NewGuid().ToString("N");
            // The written template gets the calling method's name and a colon in front, as the
            // expected template below shows, and Debug events reach the main file.
            TimexLog.ForContext(typeof(TimexLogFileTests)).Debug("debug " + marker);
            TimexLog.ForContext(typeof(TimexLogFileTests)).Error("error " + marker);

            List<JsonElement> lines = ReadLines(".log");
            Assert.All(lines, line =>
            {
                Assert.Equal("test-environment", Text(line, "environment"));
                Assert.Equal(Environment.MachineName, Text(line, "machine"));
                foreach (string name in new[] { "service", "pid", "thread", "buildVersion", "operationId", "traceId", "spanId", "traceparent" })
                {
                    Assert.False(string.IsNullOrEmpty(Text(line, name)), name);
                }
            });
            JsonElement debugLine = LineWithTemplate(".log", "InitWritesJsonLinesWithStaticFieldsAndStartupBanner: debug " + marker);
            Assert.Equal("General", Text(debugLine, "eventId"));
            Assert.Equal("None", Text(debugLine, "errorCode"));
            // The appSettings dictionary logged at startup has BrokerPassword replaced and the
            // credentials inside BrokerUri redacted.
            JsonElement settings = LineWithTemplate(".log", "{Name}: {Dictionary}");
            Assert.Equal("appSettings", Text(settings, "Name"));
            JsonElement dictionary = settings.GetProperty("Dictionary");
            Assert.Equal("[REDACTED]", Text(dictionary, "BrokerPassword"));
            Assert.Equal("amqp://[REDACTED]@localhost/", Text(dictionary, "BrokerUri"));
            // The startup banner line, with template Стартую, must be present.
            Assert.Contains(lines, line => Text(line, "@mt") == "Стартую");
            List<JsonElement> errorLines = ReadLines(".error.log");
            // Only this test logs at Error, so the error file holds exactly one line, at level
            // Error.
            Assert.Equal("Error", Text(Assert.Single(errorLines), "@l"));
            Assert.Equal("error " + marker, Text(errorLines[0], "@mt"));
            Assert.False(File.Exists(SecondLogPath));
        }

        [Fact]
        public void LoggersMadeBeforeInitWriteThroughIt()
        {
            EarlyTypedLogger.Information("typed {Marker}", 1);
            EarlyNamedLogger.WithProperty("extra", "x").Information("named {Marker}", 2);

            // The typed logger's SourceContext is the type's full name, while the named logger
            // keeps its given name and the extra property.
            Assert.Equal(typeof(TimexLogFileTests).FullName, Text(LineWithTemplate(".log", "typed {Marker}"), "SourceContext"));
            JsonElement named = LineWithTemplate(".log", "named {Marker}");
            Assert.Equal("Timex.Tests.Named", Text(named, "SourceContext"));
            Assert.Equal("x", Text(named, "extra"));
        }

        [Fact]
        public void EventsCarryTheIncomingTraceContext()
        {
            const string traceId = "4bf92f3577b34da6a3ce929d0e0e4736";
            // Inside the incoming scope, lines carry the scope's operation id and trace id, with a
            // traceparent rebuilt from the new span id and flags 01.
            using (TimexDiagnosticContext.BeginIncomingScope("00-" + traceId + "-00f067aa0ba902b7-01", "request-42"))
            {
                EarlyTypedLogger.Information("traced");
            }

            JsonElement line = LineWithTemplate(".log", "traced");
            Assert.Equal("request-42", Text(line, "operationId"));
            Assert.Equal(traceId, Text(line, "traceId"));
            Assert.Equal("00-" + traceId + "-" + Text(line, "spanId") + "-01", Text(line, "traceparent"));
        }

        [Fact]
        public void EnvironmentInfoLoggerWritesBannerAndOperatingSystemInfo()
        {
            // Init already wrote a banner, so the count is taken first to check that
            // LogStartupBanner adds exactly one more.
            int bannersBefore = ReadLines(".log").Count(line => Text(line, "@mt") == "Стартую");

            TimexEnvironmentInfoLogger.LogStartupBanner();
            TimexEnvironmentInfoLogger.LogEnvironmentInfo();

            Assert.Equal(bannersBefore + 1, ReadLines(".log").Count(line => Text(line, "@mt") == "Стартую"));
            Dictionary<string, string> info = TimexEnvironmentInfoLogger.GetOperationSystemInfo();
            Assert.Equal(Environment.ProcessorCount.ToString(), info["ProcessorCount"]);
            Assert.Equal(Environment.Is64BitProcess.ToString(), info["Is64BitProcess"]);
            // The OSInfo line may appear after the call returns, so the file is polled up to 50
            // times at 100 ms, about five seconds in all.
            for (int attempt = 0; attempt < 50 && !ReadLines(".log").Any(line => Text(line, "Name") == "OSInfo"); attempt++)
            {
                Thread.Sleep(100);
            }

            JsonElement osInfo = ReadLines(".log").First(line => Text(line, "Name") == "OSInfo");
            // The logged OSVersion must match what GetOperationSystemInfo returns.
            Assert.Equal(info["OSVersion"], Text(osInfo.GetProperty("Dictionary"), "OSVersion"));
        }
    }
}
