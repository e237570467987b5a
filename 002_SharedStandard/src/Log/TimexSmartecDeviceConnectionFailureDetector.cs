/*
 * Recognizes device-connection failures in an exception and logs them with operation and
 * controller-endpoint context. The detector checks each exception yielded by
 * TimexDatabaseConnectivityFailureDetector.EnumerateExceptions, stops at the first match, and
 * pulls an endpoint from that exception's message. The logger class uses this result to decide
 * whether to log at all. When it logs, it attaches an event name, a code and properties before
 * writing an error or a rate-limited warning. When the exception is not such a failure, nothing is
 * logged and false is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    internal static class TimexSmartecDeviceConnectionFailureDetector
    {
        private const string DeviceConnectionFailedMarker = "DeviceConnectionFailed";
        private const string SmartecSdkExceptionTypeName = "SmartecSdkException";
        private const string SmartecSdkEventExceptionTypeName = "SmartecSdkEventException";

        private static readonly Regex ControllerEndpointRegex = new Regex(
            @"attempt to connect to\s+(?<endpoint>[^\s\r\n]+)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public static bool IsDeviceConnectionFailure(Exception exception)
        {
            return TryGetControllerEndpoint(exception, out _);
        }

        public static bool TryGetControllerEndpoint(Exception exception, out string controllerEndpoint)
        {
            // Only the first matching exception is used. The method still returns true with a null
            // endpoint, because a match needs only the marker, not an endpoint in the message.
            foreach (var sdkException in TimexDatabaseConnectivityFailureDetector.EnumerateExceptions(exception).Where(IsDeviceConnectionFailureCandidate))
            {
                controllerEndpoint = ExtractControllerEndpoint(sdkException.Message);
                return true;
            }

            controllerEndpoint = null;
            return false;
        }

        private static bool IsDeviceConnectionFailureCandidate(Exception exception)
        {
            // A match is either the Error property check or the marker text anywhere in the
            // message, ignoring case.
            var message = exception.Message ?? string.Empty;
            return HasDeviceConnectionFailedErrorProperty(exception)
                   || message.IndexOf(DeviceConnectionFailedMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool HasDeviceConnectionFailedErrorProperty(Exception exception)
        {
            const string errorPropertyName = "Error";
            // Types are matched by simple name and the property is read through reflection, so no
            // compile-time reference to those exception types is needed; any other type fails this
            // check.
            if (!string.Equals(exception.GetType().Name, SmartecSdkExceptionTypeName, StringComparison.Ordinal)
                && !string.Equals(exception.GetType().Name, SmartecSdkEventExceptionTypeName, StringComparison.Ordinal))
            {
                return false;
            }

            var property = exception.GetType().GetProperty(errorPropertyName);
            // A missing property or a null value gives null, which never equals the marker. This
            // comparison is case-sensitive, unlike the message check.
            var value = property?.GetValue(exception)?.ToString();
            return string.Equals(value, DeviceConnectionFailedMarker, StringComparison.Ordinal);
        }

        private static string ExtractControllerEndpoint(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return null;
            }

            var match = ControllerEndpointRegex.Match(message);
            // Takes the first non-whitespace run after "attempt to connect to" and trims trailing
            // periods, commas and semicolons, so "... attempt to connect to ctrl-1:4000." yields
            // "ctrl-1:4000".
            return match.Success ? match.Groups["endpoint"].Value.TrimEnd('.', ',', ';') : null;
        }
    }

    public static class TimexSmartecDeviceConnectionFailureLogger
    {
        private const string UnknownOperation = "unknown";
        private const string UnknownControllerEndpoint = "unknown";

        public static bool TryError(TimexLogger logger, Exception exception, string operationName,
            string messageTemplate = "Обработанное исключение")
        {
            // Returns false without logging when the exception is not a device-connection failure.
            if (!TryCreateContextLogger(logger, exception, operationName, out var contextLogger, out _, out _))
            {
                return false;
            }

            contextLogger.Error(exception, messageTemplate);
            return true;
        }

        public static bool TryWarningRateLimited(TimexLogger logger, Exception exception, string operationName,
            TimeSpan rateLimitWindow, string messageTemplate)
        {
            if (!TryCreateContextLogger(logger, exception, operationName, out var contextLogger, out var effectiveOperationName, out var effectiveControllerEndpoint))
            {
                return false;
            }

            // The key joins the operation and the endpoint, so each operation and controller pair
            // gets its own rate-limit key. With operation sync and no endpoint found, the key is
            // SmartecDeviceConnectionFailed.sync.unknown.
            contextLogger.WarningRateLimited(
                $"SmartecDeviceConnectionFailed.{effectiveOperationName}.{effectiveControllerEndpoint}",
                rateLimitWindow,
                exception,
                messageTemplate);
            return true;
        }

        private static bool TryCreateContextLogger(TimexLogger logger, Exception exception, string operationName,
            out TimexLogger contextLogger, out string effectiveOperationName, out string effectiveControllerEndpoint)
        {
            // The null check runs before detection, so a null logger throws even for exceptions
            // that would not match.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (!TimexSmartecDeviceConnectionFailureDetector.TryGetControllerEndpoint(exception, out var controllerEndpoint))
            {
                contextLogger = null;
                effectiveOperationName = null;
                effectiveControllerEndpoint = null;
                return false;
            }

            // Blank operation names and missing endpoints both become unknown, which keeps the
            // properties and rate-limit keys non-empty.
            effectiveOperationName = string.IsNullOrWhiteSpace(operationName) ? UnknownOperation : operationName;
            effectiveControllerEndpoint = string.IsNullOrWhiteSpace(controllerEndpoint)
                ? UnknownControllerEndpoint
                : controllerEndpoint;
            contextLogger = logger.WithEvent("SmartecDeviceConnectionFailed", "SMARTEC_DEVICE_CONNECTION_FAILED")
                .WithProperties(new Dictionary<string, object>
                {
                    ["operation"] = effectiveOperationName,
                    ["controllerEndpoint"] = effectiveControllerEndpoint,
                });
            return true;
        }
    }
}
