/*
 * Tests what PostReportingProcessor.DoConfiguredAction does to the reported item after a report,
 * and when the Outbox background processor starts and how it treats Outbox items. Each action test
 * configures settings, builds an Outlook session, adds the item to a folder and stores it in
 * Globals, where the processor finds it. Dispose clears those globals so no later test sees the
 * item. The Outbox tests read only the trace text written after a recorded byte offset, because
 * earlier output shares the same trace file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using AddinExpress.MSO;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.Logging.Constants;
using CalleZo.PostReportingProcessing;
using CalleZo.PostReportingProcessing.OutboxBackgroundProcessor;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace PelneRix.Tests
{
    /// <summary>
    /// What happens to a reported item afterwards, and the Outbox processor for Outlook 2007 and older.
    /// </summary>
    public class PostReportingTests : IDisposable
    {
        /// <summary>
        /// Shares its sender and subject with Meeting; the subject contains apostrophes.
        /// </summary>
        private const string Mail = "From: <billing@phish.example>\r\nTo: user@example.com\r\nSubject: O'Neil's invoice\r\n\r\nPay now.";

        /// <summary>
        /// Differs from Mail only by a text/calendar Content-Type, which gives an item that
        /// Reported can cast to _MeetingItem.
        /// </summary>
        private const string Meeting = "From: <billing@phish.example>\r\nTo: user@example.com\r\nSubject: O'Neil's invoice\r\n" +
            "Content-Type: text/calendar\r\n\r\nBEGIN:VCALENDAR";

        /// <summary>
        /// The expected folder when the item must be in none of Inbox, Deleted Items and Junk, as
        /// AssertOnlyIn checks them.
        /// </summary>
        private const int Gone = 0;

        public void Dispose()
        {
            Globals.OutlookMailItem = null;
            Globals.OutlookMeetingItem = null;
        }

        /// <summary>The reported item, as the add-in holds it, in the given folder.</summary>
        private static OutlookStandIn.Item Reported(OutlookStandIn.Application outlook, int folder, bool meeting = false)
        {
            var item = TestEnvironment.AddMail(outlook, meeting ? Meeting : Mail, TestEnvironment.Folder(outlook, folder));
            if (meeting)
            {
                // Only the global matching the item's kind is set; the other stays null from
                // Dispose.
                Globals.OutlookMeetingItem = (_MeetingItem)item;
            }
            else
            {
                Globals.OutlookMailItem = (_MailItem)item;
            }
            return item;
        }

        private static void AssertOnlyIn(OutlookStandIn.Application outlook, object item, int expectedFolder)
        {
            // All three folders are checked, so the assertion proves presence in expectedFolder
            // and absence from the other two.
            foreach (int folder in new[] { TestEnvironment.Inbox, TestEnvironment.DeletedItems, TestEnvironment.Junk })
            {
                Assert.Equal(folder == expectedFolder, TestEnvironment.Folder(outlook, folder).Items.Cast<object>().Contains(item));
            }
        }

        [Fact]
        public void AfterAReportTheJunkActionMovesTheReportedItemToJunk()
        {
            TestEnvironment.Configure(settings: new { PostReportingAction = "MoveCurrentMailItemToJunkMailFolder" });
            var outlook = TestEnvironment.NewOutlook();
            var item = Reported(outlook, TestEnvironment.Inbox);

            new PostReportingProcessor().DoConfiguredAction();

            AssertOnlyIn(outlook, item, TestEnvironment.Junk);
        }

        /// <summary>
        /// Numbers and names both select the action, and names match regardless of case. None
        /// leaves the item in Inbox, 1 or DeleteCurrentMailItem moves it to Deleted Items, 2 moves
        /// it to Junk, and 3 or PermanentlyDeleteMailItem removes it from every folder.
        /// </summary>
        [Theory]
        [InlineData("None", TestEnvironment.Inbox, false)]
        [InlineData("1", TestEnvironment.DeletedItems, false)]
        [InlineData("deletecurrentmailitem", TestEnvironment.DeletedItems, true)]
        [InlineData("2", TestEnvironment.Junk, true)]
        [InlineData("3", Gone, false)]
        [InlineData("PermanentlyDeleteMailItem", Gone, true)]
        public void TheActionIsReadByNumberOrNameAndDoneToTheMailOrMeetingItemAlone(string action, int expectedFolder, bool meeting)
        {
            TestEnvironment.Configure(settings: new { PostReportingAction = action });
            var outlook = TestEnvironment.NewOutlook();
            // An earlier item with the same subject, already deleted, which a permanent delete must leave alone.
            var earlier = TestEnvironment.AddMail(outlook, Mail, TestEnvironment.Folder(outlook, TestEnvironment.DeletedItems));
            var item = Reported(outlook, TestEnvironment.Inbox, meeting);

            new PostReportingProcessor().DoConfiguredAction();

            AssertOnlyIn(outlook, item, expectedFolder);
            // The earlier item with the same subject must still be in Deleted Items, so a
            // permanent delete removes only the reported item.
            AssertOnlyIn(outlook, earlier, TestEnvironment.DeletedItems);
        }

        /// <summary>
        /// The delete and junk actions leave an item that is already in their destination where it
        /// is, while a permanent delete takes it out of Deleted Items.
        /// </summary>
        [Theory]
        [InlineData("DeleteCurrentMailItem", TestEnvironment.DeletedItems, TestEnvironment.DeletedItems)]
        [InlineData("MoveCurrentMailItemToJunkMailFolder", TestEnvironment.Junk, TestEnvironment.Junk)]
        [InlineData("PermanentlyDeleteMailItem", TestEnvironment.DeletedItems, Gone)]
        public void AnItemAlreadyInTheDestinationStaysThereButPermanentDeleteRemovesItFromDeletedItems(string action, int folder, int expectedFolder)
        {
            TestEnvironment.Configure(settings: new { PostReportingAction = action });
            var outlook = TestEnvironment.NewOutlook();
            var item = Reported(outlook, folder);

            new PostReportingProcessor().DoConfiguredAction();

            AssertOnlyIn(outlook, item, expectedFolder);
            // The action does not change the message class.
            Assert.Equal("IPM.Note", item.MessageClass);
        }

        [Fact]
        public void AnActionNumberWithNoActionThrowsNamingItAndLeavesTheItem()
        {
            TestEnvironment.Configure(settings: new { PostReportingAction = "7" });
            var outlook = TestEnvironment.NewOutlook();
            var item = Reported(outlook, TestEnvironment.Inbox);

            // Number 7 matches no action: the exception message quotes the setting value, and the
            // item stays in Inbox.
            var exception = Assert.ThrowsAny<System.Exception>(() => new PostReportingProcessor().DoConfiguredAction());

            Assert.Contains("PostReportingAction = '7'", exception.Message);
            AssertOnlyIn(outlook, item, TestEnvironment.Inbox);
        }

        [Theory]
        [InlineData(PostReportingProcessor.HResultForMoveFailureWhenUsingGSSMO, "The messaging Service Provider does not support this.", true)]
        [InlineData(PostReportingProcessor.HResultForMoveFailureWhenUsingGSSMO, "The operation failed.", false)]
        [InlineData(-2147467259, "The service provider does not support this.", false)]
        public void AMoveIsTakenAsRefusedByAGSuiteSyncAccountOnlyForItsErrorCodeAndMessage(int hResult, string message, bool expected)
        {
            Assert.Equal(expected, new PostReportingProcessor().IsGSSMOException(new COMException(message, hResult)));
        }

        #region Outbox processor

        /// <summary>
        /// The location of the trace file after StartTrace's set-up: the AppData path, the
        /// configured sub-folder and the trace file name.
        /// </summary>
        private static string TracePath =>
            Path.Combine(ProductConstants.AppDataFullDirectoryPath, LoggingUtil.ProductAppDataSubDirectoryPath, LoggingUtil.TRACE_FILE_NAME);

        /// <summary>Turns on the trace log and returns where new messages will start.</summary>
        private static long StartTrace()
        {
            // Level 10 also logs debug messages, and int.MaxValue as the size limit keeps set-up
            // from rotating the file mid-test.
            LoggingUtil.SetUpLogging(CustomerConfiguredLogType.Trace, 10, int.MaxValue);
            LoggingUtil.WriteCachedDebugLogsToTraceFile(null);
            // The file length after flushing is a byte offset; anything logged later starts there.
            return new FileInfo(TracePath).Length;
        }

        private static string TraceSince(long start)
        {
            LoggingUtil.WriteCachedDebugLogsToTraceFile(null);
            byte[] bytes = File.ReadAllBytes(TracePath);
            // Decodes bytes from the offset because FileInfo.Length counts bytes, not characters.
            return Encoding.UTF8.GetString(bytes, (int)start, bytes.Length - (int)start);
        }

        private static bool StartsOutboxProcessor(int hostMajorVersion)
        {
            long start = StartTrace();
            using (var module = new AddinModule(TestEnvironment.NewOutlook(hostMajorVersion), TestEnvironment.UserAddress))
            {
                // HostMajorVersion is set through reflection on ADXAddinModule so the start check
                // sees the requested version.
                typeof(ADXAddinModule).GetProperty(nameof(ADXAddinModule.HostMajorVersion)).SetValue(module, hostMajorVersion);
                module.StartOutboxBackgroundProcessorIfNeeded();
            }
            // Whether the processor started is judged only from the "will run" message logged
            // since start.
            return TraceSince(start).Contains("The OutboxBackgroundProcessor will run");
        }

        [Fact]
        public void OnOutlook2007TheOutboxProcessorStartsAndTriesToSendEveryOutboxItemCarryingOnPastFailures()
        {
            TestEnvironment.Configure();
            Assert.True(StartsOutboxProcessor(12));

            var outlook = TestEnvironment.NewOutlook(12);
            var outbox = TestEnvironment.Folder(outlook, TestEnvironment.Outbox);
            TestEnvironment.AddMail(outlook, Mail, outbox);
            TestEnvironment.AddMail(outlook, Meeting, outbox);
            long start = StartTrace();

            // ProcessOutbox returns the number of items it sent.
            int sent = new OutboxBackgroundProcessor(outlook.Session).ProcessOutbox();

            // Redemption's loader cannot run here, so each Send fails, is logged, and the next item is tried.
            string trace = TraceSince(start);
            Assert.Equal(0, sent);
            // The items are tried as 2 then 1, so the processor walks the Outbox from the last
            // index down, and the failure on item 2 does not stop item 1.
            Assert.Equal(new[] { "2", "1" }, Regex.Matches(trace, @"could not send Outbox item (\d)").Cast<Match>().Select(m => m.Groups[1].Value));
            // Each of the two failures carries the type-initializer error in the trace.
            Assert.Equal(2, Regex.Matches(trace, @"type initializer for 'CalleZo\.Redemption\.RedemptionSafeItem'").Count);
            // Both items are still in the Outbox.
            Assert.Equal(2, outbox.Items.Count);
        }

        [Theory]
        [InlineData(12, null, true)]
        [InlineData(14, "true", false)]
        [InlineData(12, "false", false)]
        public void TheOutboxProcessorRunsOnlyOnOutlook2007AndOlderUnlessSwitchedOff(int hostMajorVersion, string enabled, bool expected)
        {
            TestEnvironment.Configure(settings: new { LegacyOutlookBackgroundProcessorEnabled = enabled });

            Assert.Equal(expected, StartsOutboxProcessor(hostMajorVersion));
        }

        #endregion Outbox processor
    }
}
