/*
 * Writes startup and environment information to the log. At startup it logs a start message and
 * every appSettings entry sorted by key. Values under sensitive-looking keys are replaced by a
 * marker, and the rest pass through TimexLogSanitizer.RemovePassword. Separately, a background
 * task logs a dictionary of OS, runtime, architecture, culture, time zone and application version
 * values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using TallaRen.Timex.TimexSharedStandard.CommonClasses;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    /// <summary>
    /// Класс помощник для Log, отслеживает состояние приложения (ПК и Рабочая среда)
    /// </summary>
    public static class TimexEnvironmentInfoLogger
    {
        private static readonly TimexLogger TimexLogger = TimexLog.ForContext(typeof(TimexEnvironmentInfoLogger));

        /// <summary>
        /// Matched as case-insensitive substrings of the key, so "DbPassword", "ApiToken" and even
        /// "Monkey" count as sensitive.
        /// </summary>
        private static readonly string[] SensitiveAppSettingKeyKeywords =
        {
            "password",
            "pwd",
            "secret",
            "token",
            "key",
            "credential"
        };

        public static void LogStartupBanner()
        {
            LogStartupBanner(TimexLogger);
        }

        /// <summary>
        /// Throws on a null logger. If reading appSettings fails, the error is logged and an empty
        /// dictionary is written instead.
        /// </summary>
        internal static void LogStartupBanner(TimexLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            logger.Information("Стартую");
            logger.Information("{Name}: {Dictionary}", "appSettings", GetSanitizedAppSettingsSnapshot());
        }

        /// <summary>
        /// Returns immediately without waiting. A failure while gathering or logging is reported by
        /// the OnlyOnFaulted continuation with the task's AggregateException.
        /// </summary>
        public static void LogEnvironmentInfo()
        {
            Task.Run(() =>
            {
                TimexLogger.Information("{Name}: {Dictionary}", "OSInfo", GetOperationSystemInfo());
            }).ContinueWith(faultedTask => TimexLogger.Error(faultedTask.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private static IReadOnlyDictionary<string, string> GetSanitizedAppSettingsSnapshot()
        {
            try
            {
                return ConfigurationManager.AppSettings.AllKeys
                    .OrderBy(item => item)
                    .ToDictionary(item => item, item => SanitizeAppSettingValue(item, ConfigurationManager.AppSettings[item]));
            }
            catch (Exception exception)
            {
                TimexLogger.Error(exception, "{Title}", "Не удалось получить appSettings");
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call. ProcessorCount is formatted with the invariant
        /// culture so it does not vary by locale.
        /// </summary>
        public static Dictionary<string, string> GetOperationSystemInfo()
        {
            return new Dictionary<string, string>
            {
                { "OSVersion", RuntimeInformation.OSDescription },
                { "OSArchitecture", RuntimeInformation.OSArchitecture.ToString() },
                { "ProcessArchitecture", RuntimeInformation.ProcessArchitecture.ToString() },
                { "Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString() },
                { "Is64BitProcess", Environment.Is64BitProcess.ToString() },
                { "FrameworkDescription", RuntimeInformation.FrameworkDescription },
                { "ApplicationVersion", VersionHelper.FullVersion },
                { "ProcessorCount", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture) },
                { "CurrentCulture", CultureInfo.CurrentCulture.Name },
                { "CurrentUICulture", CultureInfo.CurrentUICulture.Name },
                { "TimeZone", TimeZoneInfo.Local.Id }
            };
        }

        /// <summary>
        /// Null or empty values are returned unchanged, even under sensitive keys. Otherwise the
        /// key check comes first, so RemovePassword only sees values from non-sensitive keys.
        /// </summary>
        private static string SanitizeAppSettingValue(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (IsSensitiveAppSettingKey(key))
            {
                return "[REDACTED]";
            }

            return TimexLogSanitizer.RemovePassword(value);
        }

        private static bool IsSensitiveAppSettingKey(string key)
        {
            return !string.IsNullOrWhiteSpace(key)
                && SensitiveAppSettingKeyKeywords.Any(keyword => key.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
