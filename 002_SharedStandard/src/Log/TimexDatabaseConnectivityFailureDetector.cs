/*
 * Decides whether an exception, or anything in its inner-exception chain or aggregate tree,
 * signals a failure to reach the database. A node matches in one of three ways: its full type name
 * equals the XPO unable-to-open-database exception; it is a SqlException from either SqlClient
 * package whose Number, or any Errors entry's Number, is in a fixed set; or its message contains
 * one of the English or Russian marker phrases. SqlException members are read through reflection,
 * so neither client assembly has to be referenced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    public static class TimexDatabaseConnectivityFailureDetector
    {
        /// <summary>
        /// Fixed set of error numbers, matched against the exception's Number and each error
        /// entry's Number.
        /// </summary>
        private static readonly HashSet<int> SqlConnectionErrorNumbers = new HashSet<int>
        {
            2,
            20,
            53,
            64,
            233,
            258,
            4060,
            18456,
            10053,
            10054,
            10060,
            11001
        };

        /// <summary>
        /// Substrings matched case-insensitively anywhere in Message. The list carries English and
        /// Russian forms of each phrase.
        /// </summary>
        private static readonly string[] SqlConnectionErrorMarkers =
        {
            "A network-related or instance-specific error occurred",
            "while establishing a connection to SQL Server",
            "server was not found or was not accessible",
            "Login failed for user",
            "Cannot open database",
            "transport-level error",
            "Ошибка, связанная с сетью",
            "Не удалось установить соединение",
            "Сервер не найден или недоступен",
            "Ошибка входа пользователя",
            "Нельзя открыть базу данных",
            "ошибка транспортного уровня"
        };

        /// <summary>
        /// Returns true as soon as any node matches. Null gives false because the enumeration is
        /// empty.
        /// </summary>
        public static bool IsDatabaseConnectivityFailure(Exception exception)
        {
            return EnumerateExceptions(exception).Any(IsConnectivityFailureCandidate);
        }

        internal static bool IsConnectivityFailureCandidate(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            string exceptionTypeName = exception.GetType().FullName ?? string.Empty;
            if (string.Equals(exceptionTypeName, "DevExpress.Xpo.DB.Exceptions.UnableToOpenDatabaseException", StringComparison.Ordinal))
            {
                return true;
            }

            // SQL exceptions get the error-number check in addition to the marker check, which is
            // the only check other types get.
            if (IsSqlExceptionType(exceptionTypeName))
            {
                return HasKnownSqlConnectionErrorCode(exception)
                    || ContainsAnyMarker(exception.Message, SqlConnectionErrorMarkers);
            }

            return ContainsAnyMarker(exception.Message, SqlConnectionErrorMarkers);
        }

        /// <summary>
        /// Walks the InnerException chain. On reaching an AggregateException it yields the
        /// aggregate, recurses into each flattened inner exception and stops, because the
        /// aggregate's InnerException is its first inner exception and would otherwise be visited
        /// again.
        /// </summary>
        internal static IEnumerable<Exception> EnumerateExceptions(Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            Exception current = exception;
            while (current != null)
            {
                yield return current;

                if (current is AggregateException aggregateException)
                {
                    foreach (Exception innerException in aggregateException.Flatten().InnerExceptions)
                    {
                        foreach (Exception nested in EnumerateExceptions(innerException))
                        {
                            yield return nested;
                        }
                    }

                    yield break;
                }

                current = current.InnerException;
            }
        }

        private static bool IsSqlExceptionType(string fullTypeName)
        {
            return string.Equals(fullTypeName, "System.Data.SqlClient.SqlException", StringComparison.Ordinal)
                || string.Equals(fullTypeName, "Microsoft.Data.SqlClient.SqlException", StringComparison.Ordinal);
        }

        private static bool HasKnownSqlConnectionErrorCode(Exception exception)
        {
            return EnumerateSqlErrorNumbers(exception).Any(errorNumber => SqlConnectionErrorNumbers.Contains(errorNumber));
        }

        private static IEnumerable<int> EnumerateSqlErrorNumbers(Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            // Yields both the exception's own Number and each entry of its Errors collection. A
            // missing property or a non-int value is skipped.
            PropertyInfo numberProperty = exception.GetType().GetProperty("Number");
            if (numberProperty?.GetValue(exception) is int directNumber)
            {
                yield return directNumber;
            }

            PropertyInfo errorsProperty = exception.GetType().GetProperty("Errors");
            if (!(errorsProperty?.GetValue(exception) is System.Collections.IEnumerable errors))
            {
                yield break;
            }

            foreach (object error in errors)
            {
                PropertyInfo errorNumberProperty = error?.GetType().GetProperty("Number");
                if (errorNumberProperty?.GetValue(error) is int errorNumber)
                {
                    yield return errorNumber;
                }
            }
        }

        private static bool ContainsAnyMarker(string message, IEnumerable<string> markers)
        {
            return !string.IsNullOrWhiteSpace(message)
                && markers.Any(marker => message.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
