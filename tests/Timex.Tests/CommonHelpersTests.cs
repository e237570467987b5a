/*
 * Unit tests for shared helpers: the upload summary log event, friendly type names, XML building,
 * the database size query and the log directory layout. The summary tests read their event back
 * from LogCapture, and the database tests pass lambdas as the query executor, so no real database
 * is needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TallaRen.Timex.TimexSharedStandard.CommonClasses;
using TallaRen.Timex.TimexSharedStandard.Log;
using Xunit;

namespace TallaRen.Timex.Tests
{
    public class CommonHelpersTests
    {
        /// <summary>
        /// A nested generic type lets the formatter be checked on a constructed type, its array and
        /// the open definition; the expected names carry no outer-class prefix and keep the
        /// parameter name TKey when open.
        /// </summary>
        private class Outer<TKey>
        {
        }

        /// <summary>
        /// Worked numbers: batches of 5, 0 and 3 give count 8 but batchCount 2, so the zero-sized
        /// batch is left out of batchCount, and RecordFailure() followed by RecordFailure(-2) ends
        /// at failedCount 1; Complete inside the using block makes the single event completed.
        /// </summary>
        [Fact]
        public void UploadSummaryLogsCompletedOnce()
        {
            var capture = new LogCapture();

            using (var summary = new TimexUploadOperationSummary(capture.Logger, "UploadCards", "panel-7:4001"))
            {
                summary.RecordBatch(5);
                summary.RecordBatch(0);
                summary.RecordBatch(3);
                summary.RecordFailure();
                summary.RecordFailure(-2);
                summary.Complete();
            }

            Assert.Equal("ExternalSystemUploadSummary", LogCapture.Value(capture.Single, "eventId"));
            Assert.Equal("completed", LogCapture.Value(capture.Single, "result"));
            Assert.Equal(8, LogCapture.Value(capture.Single, "count"));
            Assert.Equal(2, LogCapture.Value(capture.Single, "batchCount"));
            Assert.Equal(1, LogCapture.Value(capture.Single, "failedCount"));
            Assert.Equal("panel-7:4001", LogCapture.Value(capture.Single, "controllerEndpoint"));
        }

        [Fact]
        public void UploadSummaryDisposedWithoutCompleteIsFailed()
        {
            var capture = new LogCapture();

            // Disposing without Complete logs the summary as failed with failedCount 1 although no
            // failure was recorded, the whitespace operation name is logged as unknown, and with
            // no endpoint the controllerEndpoint property is left out entirely.
            using (var summary = new TimexUploadOperationSummary(capture.Logger, " "))
            {
                summary.RecordBatch(4);
            }

            Assert.Equal("failed", LogCapture.Value(capture.Single, "result"));
            Assert.Equal(1, LogCapture.Value(capture.Single, "failedCount"));
            Assert.Equal("unknown", LogCapture.Value(capture.Single, "operation"));
            Assert.False(capture.Single.Properties.ContainsKey("controllerEndpoint"));
        }

        [Fact]
        public void FriendlyTypeNames()
        {
            Assert.Equal("Dictionary<String, List<Int32>>", TimexTypeNameFormatter.GetFriendlyTypeName(typeof(Dictionary<string, List<int>>)));
            Assert.Equal("Outer<Int32>[]", TimexTypeNameFormatter.GetFriendlyTypeName(typeof(Outer<int>[])));
            Assert.Equal("Outer<TKey>", TimexTypeNameFormatter.GetFriendlyTypeName(typeof(Outer<>)));
            Assert.Equal("String", TimexTypeNameFormatter.GetFriendlyTypeName(typeof(string)));
            // A null type throws ArgumentNullException rather than returning an empty name.
            Assert.Throws<ArgumentNullException>(() => TimexTypeNameFormatter.GetFriendlyTypeName(null));
        }

        [Fact]
        public void XmlDocumentIsBuiltAndSerialisedWithTabs()
        {
            var document = Convertor.CreateXmlDocument("Settings");
            Convertor.CreateXmlNode(document, "Host", "db & co");
            Convertor.CreateXmlNode(document, "Empty");

            // The expected text has a utf-8 declaration, tab indentation, the ampersand escaped
            // and the valueless node self-closed; CRLF is swapped for Environment.NewLine so the
            // comparison holds on any platform.
            Assert.Equal(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Settings>\r\n\t<Host>db &amp; co</Host>\r\n\t<Empty />\r\n</Settings>".Replace("\r\n", Environment.NewLine),
                Convertor.SerializeDocument(document));
        }

        [Fact]
        public void DatabaseSizeRunsQueryThroughCallersExecutor()
        {
            var queries = new List<string>();

            // 12.75 comes back as 13, so the size is rounded to a whole number; only this call
            // records its query, which is why Assert.Single below sees exactly one.
            Assert.Equal(13, DatabaseSizeReader.GetDbSizeMb(query =>
            {
                queries.Add(query);
                return 12.75m;
            }));
            // A null or DBNull result from the executor reads as a size of 0 rather than throwing.
            Assert.Equal(0, DatabaseSizeReader.GetDbSizeMb(query => null));
            Assert.Equal(0, DatabaseSizeReader.GetDbSizeMb(query => DBNull.Value));
            Assert.Contains("sys.database_files", Assert.Single(queries));
            Assert.Throws<ArgumentNullException>(() => DatabaseSizeReader.GetDbSizeMb(null));
        }

        [Fact]
        public async Task DatabaseSizeAsyncPassesTokenAndHonoursCancellation()
        {
            // The executor must receive the caller's token unchanged; once the source is cancelled
            // the call throws before invoking the executor, and ThrowsAnyAsync also accepts
            // derived types such as TaskCanceledException.
            using (var source = new CancellationTokenSource())
            {
                CancellationToken seen = default;
                Assert.Equal(512, await DatabaseSizeReader.GetDbSizeMbAsync((query, token) =>
                {
                    seen = token;
                    return Task.FromResult<object>(512.0m);
                }, source.Token));
                Assert.Equal(source.Token, seen);

                source.Cancel();
                bool called = false;
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => DatabaseSizeReader.GetDbSizeMbAsync((query, token) =>
                {
                    called = true;
                    return Task.FromResult<object>(1);
                }, source.Token));
                Assert.False(called);
                await Assert.ThrowsAsync<ArgumentNullException>(() => DatabaseSizeReader.GetDbSizeMbAsync(null, CancellationToken.None));
            }
        }

        [Fact]
        public void LogPathsSitUnderCommonApplicationData()
        {
            // Logs live under CommonApplicationData in TallaRen\Timex\Log, and each user's logs
            // sit one level below in a folder named after Environment.UserName.
            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TallaRen", "Timex", "Log");

            Assert.Equal(expected, TimexLogPaths.LogDirectory);
            Assert.Equal(Path.Combine(expected, Environment.UserName), TimexLogPaths.GetUserLogDirectory());
            Assert.Equal(new[] { "TallaRen", "Timex", "Log" }, TimexLogPaths.LogDirectory.Split(Path.DirectorySeparatorChar).Reverse().Take(3).Reverse());
        }
    }
}
