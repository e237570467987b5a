/*
 * Accumulates counts for one upload operation and writes a single ExternalSystemUploadSummary
 * information event with the totals and elapsed time. Call Complete on success; if the object is
 * disposed without it, Dispose records the run as failed. Only the first of Complete or Dispose
 * logs, so a using block ending in Complete logs exactly once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    public sealed class TimexUploadOperationSummary : IDisposable
    {
        private const string UnknownOperation = "unknown";
        private readonly string controllerEndpoint;
        private readonly TimexLogger logger;
        private readonly string operation;
        /// <summary>
        /// Started at construction, so elapsed time runs from construction to the first log call,
        /// not to disposal.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private int batchCount;
        private int count;
        private int failedCount;
        private bool isLogged;

        public TimexUploadOperationSummary(TimexLogger logger, string operation, string controllerEndpoint = null)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.operation = string.IsNullOrWhiteSpace(operation) ? UnknownOperation : operation;
            this.controllerEndpoint = controllerEndpoint;
        }

        public void Dispose()
        {
            if (isLogged)
            {
                return;
            }

            // A run that ends without Complete always reports at least one failure, even if none
            // were recorded.
            if (failedCount == 0)
            {
                failedCount = 1;
            }

            Log("failed");
        }

        public void RecordBatch(int processedCount)
        {
            // Non-positive counts are ignored, so empty batches do not increase batchCount.
            if (processedCount <= 0)
            {
                return;
            }

            count += processedCount;
            batchCount++;
        }

        public void RecordFailure(int failures = 1)
        {
            if (failures <= 0)
            {
                return;
            }

            failedCount += failures;
        }

        /// <summary>
        /// Example: RecordBatch(100), RecordBatch(50), RecordFailure(2) and then Complete() log
        /// count 150, batchCount 2, failedCount 2 and result completed.
        /// </summary>
        public void Complete() => Log("completed");

        private void Log(string result)
        {
            if (isLogged)
            {
                return;
            }

            // Set before writing, so any later Complete or Dispose returns early instead of
            // logging again.
            isLogged = true;
            stopwatch.Stop();
            var properties = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["operation"] = operation,
                ["result"] = result,
                ["count"] = count,
                ["failedCount"] = failedCount,
                ["elapsedMilliseconds"] = stopwatch.ElapsedMilliseconds,
                ["batchCount"] = batchCount,
            };
            // The endpoint property is added only when it is non-blank.
            if (!string.IsNullOrWhiteSpace(controllerEndpoint))
            {
                properties.Add("controllerEndpoint", controllerEndpoint);
            }

            logger.WithEvent("ExternalSystemUploadSummary")
                .WithProperties(properties)
                .Information("Загрузка конфигурации внешней системы завершена.");
        }
    }
}
