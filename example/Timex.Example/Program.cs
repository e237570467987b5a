/*
 * Initializes logging under a name and writes events at several levels, including one exception
 * logged twice and a rate-limited warning. It then prints a computed queue name with a
 * JSON-serialized message. Last, it prints a log file path built from the user log directory and
 * the name given to Init, then reads that file back.
 */
using System;
using System.IO;
using System.Text.Json;
using TallaRen.Timex.Messaging.Contracts.Notifications.AccessZones;
using TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemSearch;
using TallaRen.Timex.TimexSharedStandard.Log;

namespace TallaRen.Timex.Example
{
    public class Program
    {
        public static void Main()
        {
            TimexLog.Init("Timex.Example");
            TimexLogger logger = TimexLog.ForContext<Program>();

            logger.Debug("Debug event {Step}", 1);
            logger.Information("Information event {Step}", 2);

            var exception = new InvalidOperationException("Bus is not ready");
            logger.Warning(exception, "First seen as a warning");
            logger.Error(exception, "Seen again as an error");
            // The string key and the one-minute window come before the message template and its
            // Device argument.
            logger.WarningRateLimited("example.device.offline", TimeSpan.FromMinutes(1), "Device {Device} offline", "ZK-01");

            var message = new AccessZoneResetMessage("operator", null);
            Console.WriteLine(ExternalSystemSearchQueueNames.GetQueueName(7, "db/main") + ": " + JsonSerializer.Serialize(message));

            string logPath = Path.Combine(TimexLogPaths.GetUserLogDirectory(), "Timex.Example.log");
            Console.WriteLine(logPath);
            // FileShare.ReadWrite lets the file open while another handle still writes to it.
            // FileMode.Open throws if the file is missing.
            using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Console.WriteLine(reader.ReadToEnd());
            }
        }
    }
}
