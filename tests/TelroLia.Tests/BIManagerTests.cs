/*
 * Checks BIManager's usage events against the file at BIManager.BIDB_FILE_PATH. An event sent
 * before Init is not in the file. After Init and DequeueWaitingItems it appears there, and after
 * UtilFunctions.DoSendBI it is gone again. A second test checks UtilFunctions.IsFileLocked against
 * a handle opened elsewhere.
 */
using BusinessIntelligenceCollection.Collection;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TelroLia.Managers;
using TelroLia.Utils;
using Xunit;

namespace TelroLia.Tests
{
    /// <summary>
    /// Usage events: recorded through BIManager, stored by the BI client, sent on close.
    /// </summary>
    public class BIManagerTests
    {
        [Fact]
        public void EventBeforeInitIsQueuedThenStoredAndHandedOverOnSend()
        {
            // The GUID makes the marker unique to this run, so an entry left in the shared file by
            // an earlier run cannot satisfy the checks.
            string marker = "installer_check-" + Guid.NewGuid();

            BIManager.BISendEventNoWaitCombo_Async((BI_SUBJECTS)64006, marker, BI_BEHAVIOR.InfoLog, (BI_PAGES)6400600, 1, 20);
            Assert.False(BIFileHolds(marker));

            BIManager.Init();
            BIManager.DequeueWaitingItems();
            Stopwatch waited = Stopwatch.StartNew();
            // The write may land after DequeueWaitingItems returns, so the file is polled every 50
            // ms for up to ten seconds before asserting.
            while (!BIFileHolds(marker) && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }
            Assert.True(BIFileHolds(marker));

            // The assertion follows with no wait, so DoSendBI must have removed the event by the
            // time it returns.
            UtilFunctions.DoSendBI();
            Assert.False(BIFileHolds(marker));
        }

        [Fact]
        public void FileCountsAsLockedOnlyWhileAnotherHandleHoldsIt()
        {
            string path = Path.GetTempFileName();
            try
            {
                // FileShare.None makes any other open of the file fail until this handle is
                // disposed.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(UtilFunctions.IsFileLocked(path));
                }
                Assert.False(UtilFunctions.IsFileLocked(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static bool BIFileHolds(string marker)
        {
            try
            {
                // An IOException, such as while the file is held open, counts as not found, so the
                // polling loop retries instead of failing.
                return File.Exists(BIManager.BIDB_FILE_PATH) && File.ReadAllText(BIManager.BIDB_FILE_PATH).Contains(marker);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
