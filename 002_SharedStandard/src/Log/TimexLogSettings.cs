/*
 * Immutable, validated bundle of what the root logger needs: main and error log paths, rolling
 * size and file-count limits, an environment name, and a global minimum level with separate levels
 * for Quartz and ASP.NET Core sources. The constructor throws on the first invalid argument. An
 * instance therefore always holds non-blank paths and environment and positive limits.
 */
using System;
using Serilog.Events;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal sealed class TimexLogSettings
    {
        public TimexLogSettings(
            string mainLogPath,
            string errorLogPath,
            long fileSizeLimitBytes,
            int retainedFileCountLimit,
            string environmentName,
            LogEventLevel minimumLevel,
            LogEventLevel quartzMinimumLevel = LogEventLevel.Warning,
            LogEventLevel aspNetCoreMinimumLevel = LogEventLevel.Warning)
        {
            // Checks run in parameter order; blank means null, empty or whitespace only.
            MainLogPath = !string.IsNullOrWhiteSpace(mainLogPath)
                ? mainLogPath
                : throw new ArgumentException("Путь к основному логу не задан.", nameof(mainLogPath));
            ErrorLogPath = !string.IsNullOrWhiteSpace(errorLogPath)
                ? errorLogPath
                : throw new ArgumentException("Путь к error-логу не задан.", nameof(errorLogPath));
            if (fileSizeLimitBytes <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(fileSizeLimitBytes));
            }

            FileSizeLimitBytes = fileSizeLimitBytes;
            if (retainedFileCountLimit <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retainedFileCountLimit));
            }

            RetainedFileCountLimit = retainedFileCountLimit;
            EnvironmentName = !string.IsNullOrWhiteSpace(environmentName)
                ? environmentName
                : throw new ArgumentException("Значение окружения для логов не задано.", nameof(environmentName));
            // Levels are stored as given. TimexRootLoggerFactory raises the two overrides to at
            // least MinimumLevel when it builds the logger.
            MinimumLevel = minimumLevel;
            // Quartz and ASP.NET Core default to Warning, which keeps those sources quieter than
            // an Information global level.
            QuartzMinimumLevel = quartzMinimumLevel;
            AspNetCoreMinimumLevel = aspNetCoreMinimumLevel;
        }

        public string MainLogPath { get; }
        public string ErrorLogPath { get; }
        public long FileSizeLimitBytes { get; }
        public int RetainedFileCountLimit { get; }
        public string EnvironmentName { get; }
        public LogEventLevel MinimumLevel { get; }
        public LogEventLevel QuartzMinimumLevel { get; }
        public LogEventLevel AspNetCoreMinimumLevel { get; }
    }
}
