/*
 * Builds the search RPC queue name per device service and database scope, with the same checks and
 * character replacement as the commanders manager queue names; only the prefix differs.
 */
using System;
using System.Text.RegularExpressions;

namespace TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemSearch
{
    public static class ExternalSystemSearchQueueNames
    {
        private const string QueuePrefix = "RPC_DeviceService_Search";

        public static string GetQueueName(int deviceServiceOid, string databaseScopeKey)
        {
            // A zero or negative id throws ArgumentOutOfRangeException before the key is looked
            // at; a null, empty or whitespace key then throws ArgumentException.
            if (deviceServiceOid <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceServiceOid), deviceServiceOid, "Идентификатор DeviceService должен быть положительным.");
            }

            if (string.IsNullOrWhiteSpace(databaseScopeKey))
            {
                throw new ArgumentException("Ключ базы Timex не задан.", nameof(databaseScopeKey));
            }

            string sanitizedDatabaseScopeKey = Regex.Replace(databaseScopeKey, "[^A-Za-z0-9\\-_.:]", "_");
            return $"{QueuePrefix}_{sanitizedDatabaseScopeKey}_{deviceServiceOid}";
        }
    }
}
