/*
 * Turns TimexLogSettings into a Serilog logger that writes compact JSON to two rolling, shared
 * files. The main file gets every event that passes the level filters, and the error file gets
 * only Error and above. Missing log directories are created first. The Quartz and ASP.NET Core
 * overrides are raised to at least the global level.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal static class TimexRootLoggerFactory
    {
        private const string QuartzSourceContextPrefix = "Quartz";
        private const string AspNetCoreSourceContextPrefix = "Microsoft.AspNetCore";

        public static ILogger Create(TimexLogSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Creates any missing folders before the file sinks are configured, so both sinks open
            // into existing directories.
            EnsureDirectoryExists(settings.MainLogPath);
            EnsureDirectoryExists(settings.ErrorLogPath);

            var formatter = new CompactJsonFormatter();
            // A Serilog override can let a source log below the global level; taking the higher of
            // the two keeps these sources from being noisier. Example: a global level of Error
            // with Quartz at Warning gives a Quartz override of Error.
            var quartzMinimumLevel = settings.QuartzMinimumLevel < settings.MinimumLevel
                ? settings.MinimumLevel
                : settings.QuartzMinimumLevel;
            var aspNetCoreMinimumLevel = settings.AspNetCoreMinimumLevel < settings.MinimumLevel
                ? settings.MinimumLevel
                : settings.AspNetCoreMinimumLevel;

            return new LoggerConfiguration()
                .MinimumLevel.Is(settings.MinimumLevel)
                .MinimumLevel.Override(QuartzSourceContextPrefix, quartzMinimumLevel)
                .MinimumLevel.Override(AspNetCoreSourceContextPrefix, aspNetCoreMinimumLevel)
                .Enrich.With(new TimexStaticLogFieldsEnricher(settings.EnvironmentName))
                .Enrich.With(new TimexDiagnosticContextEnricher())
                .WriteTo.File(
                    formatter,
                    settings.MainLogPath,
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    fileSizeLimitBytes: settings.FileSizeLimitBytes,
                    rollOnFileSizeLimit: true,
                    shared: true,
                    retainedFileCountLimit: settings.RetainedFileCountLimit)
                .WriteTo.File(
                    formatter,
                    settings.ErrorLogPath,
                    restrictedToMinimumLevel: LogEventLevel.Error,
                    fileSizeLimitBytes: settings.FileSizeLimitBytes,
                    rollOnFileSizeLimit: true,
                    shared: true,
                    retainedFileCountLimit: settings.RetainedFileCountLimit)
                .CreateLogger();
        }

        private static void EnsureDirectoryExists(string logFilePath)
        {
            // A bare file name gives an empty directory and a root path gives null; both skip
            // creation.
            var directoryPath = Path.GetDirectoryName(logFilePath);
            if (!string.IsNullOrWhiteSpace(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
    }
}
