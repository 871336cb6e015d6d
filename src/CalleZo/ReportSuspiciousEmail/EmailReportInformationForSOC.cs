/*
 * Builds the recipient, sender identity, subject and body for a suspicious-email report from one
 * SuspiciousEmailInformation plus the user's comments and checkbox selections. The constructor
 * fills every public property once, in a fixed order, and each setter reads ConfigurationManager
 * settings or language text as it goes. The destination and user-address setters throw when
 * configuration or the Outlook profile holds an unusable address, so a constructed instance always
 * carries validated addresses. The body is assembled from optional report sections, and each
 * section is switched on by default unless its setting turns it off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.RegularExpressions;
using CalleZo.ConfigurationManagement;
using CalleZo.Redemption;

namespace CalleZo.ReportSuspiciousEmail
{
    /// <summary>
    /// The class to hold the information about the email to be reported.
    /// </summary>
    public class EmailReportInformationForSOC
    {
        /// <summary>
        /// The setters are internal, so values are fixed by the constructor unless code in this
        /// assembly changes them afterwards.
        /// </summary>
        public string DestinationEmailAddress { get; internal set; }
        public EmailAddress ReportingUsersEmailAddress { get; internal set; }
        public string Subject { get; internal set; }
        public string Body { get; internal set; }
        private SuspiciousEmailInformation SuspiciousEmailInformation { get; set; }

        public EmailReportInformationForSOC(
            SuspiciousEmailInformation suspiciousEmailInformation,
            string userComments,
            List<bool> userSelections)
        {
            // The null check has to run first, because SetSubject and SetBody read from this
            // property.
            SuspiciousEmailInformation = suspiciousEmailInformation ??
                                         throw new ArgumentNullException(
                                             "suspiciousEmailInformation");

            // Any exception thrown by these setters escapes the constructor, so a caller never
            // receives a half-filled report.
            SetDestinationEmailAddress();
            SetReportingUsersEmailAddress();
            SetSubject();
            SetBody(userComments, userSelections);
        }

        private void SetDestinationEmailAddress()
        {
            LoggingUtil.LogDebug($"Entering {nameof(EmailReportInformationForSOC)}.{nameof(SetDestinationEmailAddress)}.");

            // Get and validate the email address to email.
            if (string.IsNullOrWhiteSpace(
                ConfigurationManager.Instance.Settings.
                GetSetting("ReportingEmailAddress", null)))
            {
                // A missing setting yields null from GetSetting, which is rejected here together
                // with blank values before the regex check runs.
                throw new Exception("Reporting email address must not be empty to send the report. " +
                    "Please check the settings and try again.");
            }

            // The setting is read separately for the blank check, the regex check and the
            // assignment, so all three reads must agree for validation to protect the stored
            // value.
            if (!ReporterRegEx.IsDataValid<EmailRegEx>(
                ConfigurationManager.Instance.Settings.
                GetSetting("ReportingEmailAddress", null)))
            {
                throw new Exception($"The reporting email address is not a valid SMTP address.");
            }

            DestinationEmailAddress = ConfigurationManager.Instance.Settings.
                    GetSetting("ReportingEmailAddress", null);
        }

        /// <summary>
        /// This setter is validated against the Outlook default user's address, not against
        /// configuration, and it throws before any property is assigned.
        /// </summary>
        private void SetReportingUsersEmailAddress()
        {
            // Validate the reporting user's email address.
            if (!ReporterRegEx.IsDataValid<EmailRegEx>(Globals.OutlookDefaultUsersEmailAddress))
            {
                throw new Exception("The Reporting User's information contains an invalid SMTP address.");
            }

            // Get the reporting user's email and display name.
            ReportingUsersEmailAddress = new EmailAddress();
            // Only the address is checked by the regex; the display name is copied as is.
            ReportingUsersEmailAddress.Address = Globals.OutlookDefaultUsersEmailAddress;
            ReportingUsersEmailAddress.DisplayName = Globals.OutlookDefaultUsersDisplayName;

        }

        /// <summary>
        /// The prefix comes from the language settings, not the general settings, so it can differ
        /// per configured language.
        /// </summary>
        private void SetSubject()
        {
            LoggingUtil.LogDebug($"Entering {nameof(EmailReportInformationForSOC)}.{nameof(SetSubject)}.");

            //
            // Get the subject prefix we should use.
            //
            string subjectPrefix = ConfigurationManager.Instance.Language.
                                        GetSetting(
                                            "txtReportingEmailSubject", null);
            var outputSubject = string.Empty;
            LoggingUtil.LogDebug("Subject Prefix: " + subjectPrefix + ".");

            //
            // Determine if we should include the original email subject.
            //

            bool includeOriginalSubject = false;
            // A missing or empty IncludeOriginalSubject falls through to the else branch, where it
            // defaults to true. A present but unparseable value goes to GetSettingAsBool and falls
            // back to false.
            if (ConfigurationManager.Instance.Settings.
                SettingExists(
                    "IncludeOriginalSubject") &&
                !string.IsNullOrEmpty(
                    ConfigurationManager.Instance.Settings.
                        GetSetting(
                            "IncludeOriginalSubject", null)))
            {
                includeOriginalSubject = ConfigurationManager.Instance.Settings.
                                          GetSettingAsBool(
                                              "IncludeOriginalSubject",
                                              false);
            }
            else
            {
                includeOriginalSubject = true;
            }
            LoggingUtil.LogDebug($"IncludeOriginalSubject: {includeOriginalSubject}.");

            //
            // Build the subject string.
            //
            if (!string.IsNullOrWhiteSpace(subjectPrefix))
            {
                // For example, prefix "Report" with includeOriginalSubject true gives "Report "
                // followed by the original subject, joined by one space.
                if (includeOriginalSubject)
                {
                    outputSubject = subjectPrefix + " " + SuspiciousEmailInformation.Subject;
                }
                else
                {
                    // If the prefix is blank and the original subject is excluded, neither branch
                    // assigns a value and the subject stays the empty string.
                    outputSubject = subjectPrefix;
                }
            }
            else if (includeOriginalSubject)
            {
                outputSubject = SuspiciousEmailInformation.Subject;
            }

            Subject = outputSubject;
            LoggingUtil.LogDebug("Report subject: " + outputSubject + ".");
        }

        /// <summary>
        /// Sections are appended in the order they appear below, and each AppendLine ends a section
        /// with a newline. Every section defaults to enabled when its EmailSections setting is
        /// absent.
        /// </summary>
        private void SetBody(string userComments, List<bool> userSelections)
        {
            LoggingUtil.LogDebug($"Entering {nameof(EmailReportInformationForSOC)}.{nameof(SetBody)}.");

            //******** Add report sections as necessary. ********//

            var bodyStringBuilder = new StringBuilder();

            // Add the Reporter Agent Section.
            if (ConfigurationManager.Instance.Settings.
                        GetSettingAsBool("EmailSections/ReporterAgent", true))
            {
                var reporterAgentSection = new EmailReportSections.ReporterAgent();
                string reporterAgentSectionAsString = string.Empty;

                // When there is no Outlook application object, a fixed version string is passed so
                // the section can still be rendered.
                if (Globals.OutlookApplication == null)
                {
                    reporterAgentSectionAsString = reporterAgentSection.GetSection(
                        "100.99.8");
                }
                else
                {
                    reporterAgentSectionAsString = reporterAgentSection.GetSection(
                        Globals.OutlookApplication.Version);
                }

                bodyStringBuilder.AppendLine(reporterAgentSectionAsString);
            }

            // Add the user input to the report if there's something to add.
            if (((userSelections != null) && (userSelections.Count > 0)) || !string.IsNullOrEmpty(userComments))
            {
                // The user input section is built if there is at least one selection or a
                // non-empty comment, and it is appended only if it produces text.
                var userInputSection = new EmailReportSections.UserInput();
                string userInputSectionAsString = userInputSection.GetSection(
                    userComments,
                    userSelections);
                if (!string.IsNullOrEmpty(userInputSectionAsString))
                { 
                    bodyStringBuilder.AppendLine(userInputSectionAsString);
                }
                
            }

            // Add the Headers section.
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("EmailSections/Headers", true))
            {
                // The headers, report counts and parent folder sections are appended even when
                // their text is empty, which adds a blank line to the body.
                var headersSection = new EmailReportSections.Headers();
                string headersSectionAsString = headersSection.GetSection(
                    SuspiciousEmailInformation.HeadersString);
                bodyStringBuilder.AppendLine(headersSectionAsString);
            }

            // Add the report counts.
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("EmailSections/ReportCounts", true))
            {
                var reporterCountsSection = new EmailReportSections.ReporterCounts();
                string reporterCountsSectionAsString = reporterCountsSection.GetSection();
                bodyStringBuilder.AppendLine(reporterCountsSectionAsString);
            }

            // Add the Parent Folder section.
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("EmailSections/ParentFolder", true))
            {
                var parentFolderSection = new EmailReportSections.ParentFolder();
                string parentFolderSectionAsString = parentFolderSection.GetSection(
                    SuspiciousEmailInformation.ParentFolder);
                bodyStringBuilder.AppendLine(parentFolderSectionAsString);
            }

            // Add the URL Summary Section.
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("EmailSections/URLSummary", true))
            {
                // The URL summary scans the HTML body, the plain text body and the subject
                // together, and an empty result is skipped.
                var urlSummarySection = new EmailReportSections.URLSummary();
                string urlSummarySectionAsString = urlSummarySection.GetSection(
                    SuspiciousEmailInformation.HTMLBody,
                    SuspiciousEmailInformation.PlainTextBody,
                    SuspiciousEmailInformation.Subject);
                if (!string.IsNullOrEmpty(urlSummarySectionAsString))
                {
                    bodyStringBuilder.AppendLine(urlSummarySectionAsString);
                }
            }

            //
            // See if there were any attachments and add an attachment section if there were.
            //
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("EmailSections/Attachments", true))
            {
                // An empty result, such as for an email with no attachments, adds nothing to the
                // body.
                var attachmentsSection = new EmailReportSections.Attachments();
                string attachmentsSectionAsString = attachmentsSection.GetSection(
                    SuspiciousEmailInformation.Attachments);
                if (!string.IsNullOrEmpty(attachmentsSectionAsString))
                {
                    bodyStringBuilder.AppendLine(attachmentsSectionAsString);
                }
            }

            //
            // Return the email body contents.
            //
            Body = bodyStringBuilder.ToString();
        }
    }
}
