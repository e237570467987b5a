/*
 * Builds TimexLogSettings from appSettings, an environment variable and the process name. It falls
 * back to defaults wherever a value is missing, unreadable or unparsable. Numbers are clamped to
 * fixed ranges rather than rejected, so the limits Read passes always satisfy the TimexLogSettings
 * constructor. Any configuration read error is traced and treated as an absent setting.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using TallaRen.Timex.TimexSharedStandard.CommonClasses;
using Serilog.Events;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal static class TimexLogSettingsReader
    {
        private const int DefaultRetainedFileCountLimit = 2;
        private const int DefaultFileSizeMb = 50;
        private const int MinFileSizeMb = 1;
        private const int MaxFileSizeMb = 500;
        private const int MinRetainedFileCountLimit = 1;
        private const int MaxRetainedFileCountLimit = 20;
        private const string EnvironmentAppSetting = "TimexEnvironment";
        private const string EnvironmentVariableName = "TIMEX_ENVIRONMENT";
        private const string DefaultEnvironmentName = "production";
        private const string MinimumLevelAppSetting = "serilog:minimum-level";
        private const string QuartzMinimumLevelAppSetting = "serilog:minimum-level:override:Quartz";
        private const string AspNetCoreMinimumLevelAppSetting = "serilog:minimum-level:override:Microsoft.AspNetCore";
        private const LogEventLevel DefaultMinimumLevel = LogEventLevel.Information;
        private const LogEventLevel DefaultQuartzMinimumLevel = LogEventLevel.Warning;
        private const LogEventLevel DefaultAspNetCoreMinimumLevel = LogEventLevel.Warning;

        public static TimexLogSettings Read(string processNameOverride = null)
        {
            // Both log files go into this one directory and are named after the process, as
            // <name>.log and <name>.error.log.
            var logDirectory = TimexLogPaths.GetUserLogDirectory();
            var processName = ResolveProcessName(processNameOverride);
            // Parses, then clamps to 1..20: a missing or non-numeric value gives 2, 0 becomes 1
            // and 50 becomes 20.
            var retainedFileCountLimit = NormalizeRetainedFileCountLimit(ParseIntAppSetting("SerilogRetainedFileCountLimit", DefaultRetainedFileCountLimit));
            // Clamps to 1..500 MB, then converts to bytes in long arithmetic: 0 becomes 1 MB =
            // 1,048,576 bytes, and 1000 becomes 500 MB = 524,288,000 bytes.
            var fileSizeLimitBytes = NormalizeFileSizeMb(ParseIntAppSetting("SerilogFileSizeMb", DefaultFileSizeMb)) * 1024L * 1024L;
            var environmentName = ResolveEnvironmentName();
            // The global level defaults to Information and the two overrides default to Warning.
            var minimumLevel = ParseMinimumLevelAppSetting();
            var quartzMinimumLevel = ParseMinimumLevelAppSetting(QuartzMinimumLevelAppSetting, DefaultQuartzMinimumLevel);
            var aspNetCoreMinimumLevel = ParseMinimumLevelAppSetting(AspNetCoreMinimumLevelAppSetting, DefaultAspNetCoreMinimumLevel);
            return new TimexLogSettings(
                Path.Combine(logDirectory, processName + ".log"),
                Path.Combine(logDirectory, processName + ".error.log"),
                fileSizeLimitBytes,
                retainedFileCountLimit,
                environmentName,
                minimumLevel,
                quartzMinimumLevel,
                aspNetCoreMinimumLevel);
        }

        /// <summary>
        /// Parses an enum name after trimming and ignoring case, so " warning " gives Warning;
        /// blank or unknown text returns defaultLevel. Enum.TryParse also accepts numeric text,
        /// including numbers that match no defined level.
        /// </summary>
        internal static LogEventLevel ParseMinimumLevel(string configuredValue, LogEventLevel defaultLevel = DefaultMinimumLevel)
        {
            if (string.IsNullOrWhiteSpace(configuredValue))
            {
                return defaultLevel;
            }

            return Enum.TryParse(configuredValue.Trim(), ignoreCase: true, out LogEventLevel parsedLevel)
                ? parsedLevel
                : defaultLevel;
        }

        private static string ResolveProcessName(string processNameOverride)
        {
            // A non-blank override wins after trimming; otherwise the name comes from
            // TimexProcessNameHelper.
            return string.IsNullOrWhiteSpace(processNameOverride)
                ? TimexProcessNameHelper.GetTimexAppName()
                : processNameOverride.Trim();
        }

        private static int ParseIntAppSetting(string settingName, int defaultValue)
        {
            // Invariant culture with Integer style allows a leading sign and surrounding
            // whitespace but not thousands separators, so "1,000" falls back to the default.
            return int.TryParse(GetAppSetting(settingName), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? value
                : defaultValue;
        }

        private static LogEventLevel ParseMinimumLevelAppSetting()
        {
            return ParseMinimumLevel(GetAppSetting(MinimumLevelAppSetting));
        }

        private static LogEventLevel ParseMinimumLevelAppSetting(string settingName, LogEventLevel defaultLevel)
        {
            return ParseMinimumLevel(GetAppSetting(settingName), defaultLevel);
        }

        private static string GetAppSetting(string settingName)
        {
            try
            {
                // A missing key returns null, which every caller in this class treats as an unset
                // value.
                return ConfigurationManager.AppSettings[settingName];
            }
            catch (ConfigurationErrorsException exception)
            {
                // A malformed configuration file is reported to trace listeners and read as unset,
                // so logging setup continues with defaults.
                Trace.TraceError($"Не удалось прочитать appSettings[{settingName}]: {exception.Message}");
                return null;
            }
        }

        private static int NormalizeFileSizeMb(int fileSizeMb)
        {
            return fileSizeMb < MinFileSizeMb
                ? MinFileSizeMb
                : fileSizeMb > MaxFileSizeMb ? MaxFileSizeMb : fileSizeMb;
        }

        private static int NormalizeRetainedFileCountLimit(int retainedFileCountLimit)
        {
            return retainedFileCountLimit < MinRetainedFileCountLimit
                ? MinRetainedFileCountLimit
                : retainedFileCountLimit > MaxRetainedFileCountLimit ? MaxRetainedFileCountLimit : retainedFileCountLimit;
        }

        private static string ResolveEnvironmentName()
        {
            // Precedence is the TimexEnvironment app setting, then the TIMEX_ENVIRONMENT variable,
            // then production. Whitespace-only values count as unset, and kept values are trimmed.
            var appSettingValue = GetAppSetting(EnvironmentAppSetting);
            if (!string.IsNullOrWhiteSpace(appSettingValue))
            {
                return appSettingValue.Trim();
            }

            var environmentValue = Environment.GetEnvironmentVariable(EnvironmentVariableName);
            return string.IsNullOrWhiteSpace(environmentValue)
                ? DefaultEnvironmentName
                : environmentValue.Trim();
        }
    }
}
