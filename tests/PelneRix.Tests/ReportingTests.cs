/*
 * Tests how a report of a suspicious email is built and sent. EmailReportInformationForSOC forms
 * the subject and the sectioned body from a SuspiciousEmailInformation, the user's comment and the
 * checkbox ticks. EmailForSOC turns that into an Outlook mail item for the configured reporting
 * address, with the reported item attached. The main test also sends the report and runs
 * PostReportingProcessor, then checks the written .eml file and the folders. Dispose resets the
 * Globals that hold the reported item and the user address, since some tests change them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalleZo.Common;
using CalleZo.PostReportingProcessing;
using CalleZo.Redemption;
using CalleZo.ReportSuspiciousEmail;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace PelneRix.Tests
{
    /// <summary>
    /// Reporting a suspicious email from the point after the dialog. The add-in's first step, mapping
    /// the item through Redemption, cannot run here, so the SuspiciousEmailInformation it would give
    /// is built by hand from the item.
    /// </summary>
    public class ReportingTests : IDisposable
    {
        /// <summary>
        /// An HTML body with two links: one double-quoted with &amp;amp; entities, one
        /// single-quoted. The URL Summary must list both, decoded and in this order.
        /// </summary>
        private const string Phish =
            "From: \"Billing\" <billing@phish.example>\r\nTo: user@example.com\r\nSubject: Invoice overdue\r\n" +
            "Message-ID: <1@phish.example>\r\nContent-Type: text/html\r\n\r\n" +
            "<p>Pay at <a href=\"http://pay.phish.example/now?a=1&amp;b=2\">http://pay.phish.example/now?a=1&amp;b=2</a>" +
            " or <a href='https://login.phish.example/'>log in</a>.</p>";

        /// <summary>
        /// Body section headings in the order the report must show them; the tests also use this
        /// list to check which sections exist.
        /// </summary>
        private static readonly string[] Headings =
            { "Reporter Agent", "User Input", "Headers", "Reporter Counts", "Parent Folder", "URL Summary", "Attachments" };

        public void Dispose()
        {
            Globals.OutlookMailItem = null;
            Globals.OutlookMeetingItem = null;
            Globals.OutlookDefaultUsersEmailAddress = TestEnvironment.UserAddress;
        }

        /// <summary>
        /// Two attachments: one of three ASCII bytes, and one with no content, which is reported as
        /// 0 bytes.
        /// </summary>
        private static SuspiciousEmailInformation Information(OutlookStandIn.Item item) => new SuspiciousEmailInformation
        {
            Subject = item.Subject,
            HeadersString = item.Headers,
            ParentFolder = "Inbox",
            HTMLBody = item.HTMLBody,
            PlainTextBody = item.Body,
            Attachments =
            {
                new CalleZo.Common.Attachment { Name = "invoice.pdf", MimeContent = Encoding.ASCII.GetBytes("abc") },
                new CalleZo.Common.Attachment { Name = "empty.txt" },
            },
        };

        /// <summary>
        /// Ticks for the four checkboxes, in order; a tick shows as [X] and no tick as [ ].
        /// </summary>
        private static readonly List<bool> Ticked = new List<bool> { true, false, true, false };

        [Fact]
        public void AReportedEmailIsSentToTheSocWithItsSectionsAndTheItemAttachedThenThePostReportingActionRuns()
        {
            // Action 1 moves the reported item to Deleted Items, and the c1 and c2 user settings
            // appear as counts in the body.
            TestEnvironment.Configure(settings: new { ReportingEmailAddress = "soc@example.org", PostReportingAction = "1" },
                userSettings: new { c1 = 3, c2 = 5 });
            var outlook = TestEnvironment.NewOutlook();
            var item = TestEnvironment.AddMail(outlook, Phish);
            Globals.OutlookMailItem = (_MailItem)item;

            _MailItem report = new EmailForSOC(Information(item), "It asked me to pay now", Ticked).CreateOutlookMailItemForSOC();
            // As EmailReporter.SendOutlookMailItemToSOC sends it.
            if (report.Recipients.ResolveAll())
            {
                report.Send();
            }
            new PostReportingProcessor().DoConfiguredAction();

            // Exactly one .eml file is expected in the sent-files folder.
            string eml = File.ReadAllText(Directory.GetFiles(outlook.SentFilesFolder).Single());
            Assert.Contains("To: <soc@example.org>\r\n", eml);
            Assert.Contains("Subject: [Suspicious Email] Invoice overdue\r\n", eml);
            // The body from the first heading on, with CRLF folded to LF so the multi-line
            // expectations can use \n.
            string body = eml.Substring(eml.IndexOf("===== Reporter Agent =====")).Replace("\r\n", "\n");
            // Sorting the headings by their position in the body and comparing the result with
            // Headings proves they appear in this order.
            Assert.Equal(Headings, Headings.OrderBy(h => body.IndexOf("===== " + h + " =====")).ToArray());
            // The three digests expected are those of the three bytes given for invoice.pdf.
            foreach (string line in new[] {
                "Outlook Version: 16.0.0.0", "Comments: It asked me to pay now",
                "[X] I did not expect this email.", "[ ] It asks for my password or personal details.",
                "[X] It has a suspicious link or attachment.", "[ ] The sender looks unfamiliar or forged.",
                "Message-ID: <1@phish.example>", "c1: 3", "c2: 5", "===== Parent Folder =====\nInbox\n",
                "===== URL Summary =====\nhttp://pay.phish.example/now?a=1&b=2\nhttps://login.phish.example/\n\n=====",
                "Name: invoice.pdf\nSize: 3 bytes\nMD5: 900150983cd24fb0d6963f7d28e17f72\n" +
                "SHA-1: a9993e364706816aba3e25717850c26c9cd0d89d\n" +
                "SHA-256: ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",
                "Name: empty.txt\nSize: 0 bytes" })
            {
                Assert.Contains(line, body);
            }
            Assert.Contains("Content-Type: message/rfc822; name=\"Invoice overdue.eml\"", eml);
            // The reported item's raw text is attached whole, as message/rfc822 named after its
            // subject.
            Assert.Contains(Phish, eml);
            // The report is the only item in Sent Items, and the reported item the only one in
            // Deleted Items.
            Assert.Same(report, Assert.Single(TestEnvironment.Folder(outlook, TestEnvironment.SentItems).Items.Cast<object>()));
            Assert.Same(item, Assert.Single(TestEnvironment.Folder(outlook, TestEnvironment.DeletedItems).Items.Cast<object>()));
        }

        [Theory]
        [InlineData("ReporterAgent", "Reporter Agent")]
        [InlineData("Headers", "Headers")]
        [InlineData("ReportCounts", "Reporter Counts")]
        [InlineData("ParentFolder", "Parent Folder")]
        [InlineData("URLSummary", "URL Summary")]
        [InlineData("Attachments", "Attachments")]
        public void EachEmailSectionsSettingLeavesOutItsOwnSectionOnly(string setting, string heading)
        {
            TestEnvironment.Configure();
            // Turning one EmailSections setting off must remove its own heading and no other. User
            // Input has no case here and stays, because of the comment and the ticks.
            CalleZo.ConfigurationManagement.ConfigurationManager.Instance.Settings.UpdateSetting("EmailSections/" + setting, "false", false);
            var outlook = TestEnvironment.NewOutlook();
            var item = TestEnvironment.AddMail(outlook, Phish);

            string body = new EmailReportInformationForSOC(Information(item), "Odd", Ticked).Body;

            foreach (string other in Headings)
            {
                Assert.Equal(other != heading, body.Contains("===== " + other + " ====="));
            }
        }

        [Theory]
        [InlineData("false", "[Suspicious Email]", "[Suspicious Email]")]
        [InlineData(null, "[Suspicious Email]", "[Suspicious Email] Invoice overdue")]
        [InlineData("", "[Suspicious Email]", "[Suspicious Email] Invoice overdue")]
        [InlineData("true", null, "Invoice overdue")]
        [InlineData("false", null, "")]
        public void TheSubjectIsThePrefixWithTheOriginalSubjectUnlessThatIsSwitchedOff(string includeOriginalSubject, string prefix, string expected)
        {
            TestEnvironment.Configure(settings: new { IncludeOriginalSubject = includeOriginalSubject },
                language: new { txtReportingEmailSubject = prefix });
            var item = TestEnvironment.AddMail(TestEnvironment.NewOutlook(), Phish);

            Assert.Equal(expected, new EmailReportInformationForSOC(Information(item), null, null).Subject);
        }

        [Theory]
        [InlineData(null, TestEnvironment.UserAddress, "must not be empty")]
        [InlineData("soc at example.org", TestEnvironment.UserAddress, "not a valid SMTP address")]
        [InlineData("soc@example.org", "user", "Reporting User's information")]
        public void AnEmptyOrInvalidReportingAddressOrAnInvalidUserAddressStopsTheReport(string reportingAddress, string userAddress, string message)
        {
            TestEnvironment.Configure(settings: new { ReportingEmailAddress = reportingAddress });
            var outlook = TestEnvironment.NewOutlook();
            var item = TestEnvironment.AddMail(outlook, Phish);
            Globals.OutlookMailItem = (_MailItem)item;
            Globals.OutlookDefaultUsersEmailAddress = userAddress;

            var exception = Assert.ThrowsAny<System.Exception>(() => new EmailForSOC(Information(item), null, null).CreateOutlookMailItemForSOC());

            Assert.Contains(message, exception.Message);
        }

        [Theory]
        [InlineData(false, "a/b", "ab.eml")]
        [InlineData(false, "", "unnamed_email.eml")]
        [InlineData(false, "//", "invalid_subject.eml")]
        [InlineData(true, "Sync", "Sync.eml")]
        public void TheReportedItemIsAttachedUnderAFileNameMadeFromItsSubject(bool meeting, string subject, string fileName)
        {
            TestEnvironment.Configure();
            var outlook = TestEnvironment.NewOutlook();
            var item = TestEnvironment.AddMail(outlook, Phish.Replace("Subject: Invoice overdue", "Subject: " + subject) +
                (meeting ? "\r\nContent-Type: text/calendar" : string.Empty));
            if (meeting)
            {
                Globals.OutlookMeetingItem = (_MeetingItem)item;
            }
            else
            {
                Globals.OutlookMailItem = (_MailItem)item;
            }

            _MailItem report = new EmailForSOC(Information(item), null, null).CreateOutlookMailItemForSOC();

            var attachment = ((OutlookStandIn.Attachments)report.Attachments).List.Single();
            Assert.Equal(fileName, attachment.FileName);
            // The attachment holds the item's formatted mail text, compared as UTF-8.
            Assert.Equal(OutlookStandIn.MailFile.Format(item), Encoding.UTF8.GetString(attachment.Content));
        }

        [Fact]
        public void UserInputListsOnlyLabelledCheckboxesAndIsLeftOutWhenThereIsNothingToSay()
        {
            // The labels for checkboxes 2 and 4 are null and empty, so no line is written for
            // either.
            TestEnvironment.Configure(language: new { Checkbox2 = (string)null, Checkbox4 = "" });
            var item = TestEnvironment.AddMail(TestEnvironment.NewOutlook(), Phish);

            string body = new EmailReportInformationForSOC(Information(item), " ", Ticked).Body.Replace("\r\n", "\n");
            // A blank comment with no ticks leaves nothing to say, so the whole User Input section
            // is left out.
            string empty = new EmailReportInformationForSOC(Information(item), " ", new List<bool>()).Body;

            Assert.Contains("===== User Input =====\n[X] I did not expect this email.\n[X] It has a suspicious link or attachment.\n\n", body);
            Assert.DoesNotContain("User Input", empty);
        }
    }
}
