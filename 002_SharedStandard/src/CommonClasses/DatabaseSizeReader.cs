/*
 * Reports a SQL Server database's data-file size in whole megabytes through a scalar executor the
 * caller supplies. It has sync and async forms, and both send the same query and share one
 * conversion of the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TallaRen.Timex.TimexSharedStandard.CommonClasses
{
    public static class DatabaseSizeReader
    {
        /// <summary>
        /// size counts 8 KB pages, so 12800 pages give 12800 * 8 / 1024 = 100 MB. Rows with type 1
        /// (the transaction log in SQL Server's catalog) are left out of the sum.
        /// </summary>
        private const string Query = "SELECT SUM(size * 8.0 / 1024) FROM sys.database_files WHERE type != 1";

        public static int GetDbSizeMb(Func<string, object> executeScalar)
        {
            if (executeScalar == null)
            {
                throw new ArgumentNullException(nameof(executeScalar));
            }

            return ToMegabytes(executeScalar(Query));
        }

        public static async Task<int> GetDbSizeMbAsync(
            Func<string, CancellationToken, Task<object>> executeScalarAsync,
            CancellationToken cancellationToken)
        {
            if (executeScalarAsync == null)
            {
                throw new ArgumentNullException(nameof(executeScalarAsync));
            }

            // Throws before the query runs if cancellation was already requested.
            cancellationToken.ThrowIfCancellationRequested();
            return ToMegabytes(await executeScalarAsync(Query, cancellationToken).ConfigureAwait(false));
        }

        private static int ToMegabytes(object result)
        {
            // SUM over no rows yields NULL, which becomes 0. Convert.ToInt32 rounds a fractional
            // total to the nearest integer, so 100.6 becomes 101.
            return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
        }
    }
}
