/*
 * Collects Serilog events in memory so tests can read back what the wrapped logger wrote and pick
 * out single property values.
 */
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using TallaRen.Timex.TimexSharedStandard.Log;

namespace TallaRen.Timex.Tests
{
    /// <summary>
    /// A Serilog sink that keeps the events, wrapped by TimexLog.Wrap as a caller would.
    /// </summary>
    internal sealed class LogCapture : ILogEventSink
    {
        /// <summary>
        /// Verbose by default, so every level reaches Events unless a test passes a higher minimum.
        /// </summary>
        public LogCapture(LogEventLevel minimumLevel = LogEventLevel.Verbose)
        {
            Logger = TimexLog.Wrap(new LoggerConfiguration().MinimumLevel.Is(minimumLevel).WriteTo.Sink(this).CreateLogger());
        }

        public TimexLogger Logger { get; }

        public List<LogEvent> Events { get; } = new List<LogEvent>();

        public LogEvent Single => Events.Single();

        public void Emit(LogEvent logEvent)
        {
            Events.Add(logEvent);
        }

        /// <summary>
        /// Returns the raw value of a scalar property, or null when the name is missing or the
        /// value is structured.
        /// </summary>
        public static object Value(LogEvent logEvent, string name)
        {
            return logEvent.Properties.TryGetValue(name, out LogEventPropertyValue value) && value is ScalarValue scalar
                ? scalar.Value
                : null;
        }
    }
}
