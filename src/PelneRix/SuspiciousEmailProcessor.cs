/*
 * Reports a suspicious Outlook item. The constructor checks that a mail or meeting item and the
 * default user's address are set in Globals. ProcessSuspiciousEmail reads localized dialog strings
 * with English fallbacks and shows SuspiciousDialog. On OK it collects the comments and checkbox
 * states, then hands them to ReportEmail. ReportEmail passes them to EmailReporter and, on
 * success, runs the configured post-reporting action; after that the caller increments the c2 user
 * setting. An object built with the internal constructor sets IsUnitTest, so
 * ProcessSuspiciousEmail skips the dialog and reporting and only does that increment.
 */
#region using statements

using CalleZo.ConfigurationManagement;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.ConfirmationDialogs;
using CalleZo.PostReportingProcessing;
using CalleZo.ReportSuspiciousEmail;
using System;
using System.Collections.Generic;
using System.Windows;

#endregion using statements


namespace PelneRix
{
    /// <summary>
    /// Class,encapsulating the processing of a <b>suspicious email</b>.
    /// </summary>
    public class SuspiciousEmailProcessor : CalleZo.ReportSuspiciousEmail.ProcessingManager.ISuspiciousEmailProcessor
    {
        #region private fields

        /// <summary>
        /// Set only by the internal unit-test constructor.
        /// </summary>
        private List<Boolean> _unitTestUserSelections = null;
        private string _unitTestUserComments = string.Empty;

        #endregion
        #region Public Constructors

        /// <summary>
        /// Class constructor for SuspiciousEmailProcessor
        /// </summary>
        public SuspiciousEmailProcessor()
        {
            // Validation runs on construction, so a processor can't be created while the Outlook
            // globals are missing.
            Initialize();
        }

        #endregion

        #region intializers

        /// <summary>
        /// Do all initialization work needed for the class.
        /// </summary>
        private void Initialize()
        {
            #region Validate Outlook Details

            // Either a mail item or a meeting item is enough; only both being null fails.
            if (Globals.OutlookMailItem == null && Globals.OutlookMeetingItem == null)
            {
                throw new ArgumentNullException("Globals.OutlookEmailItem && Globals.OutlookMeetingItem ");
            }
            // An empty address fails as well as a null one.
            if (string.IsNullOrEmpty(Globals.OutlookDefaultUsersEmailAddress))
            {
                throw new ArgumentNullException("Globals.OutlookDefaultUsersEmailAddress");
            }

            #endregion Validate Outlook Details
        }

        #endregion intializers

        #region public methods

        /// <summary>
        /// Take the action to that must be done when a <b>suspicious</b> email is processed.
        /// </summary>
        public void ProcessSuspiciousEmail()
        {
            LoggingUtil.LogDebug("Email is not a scenario email. Sending a report...");

            //Are we running a unit test?
            if (IsUnitTest)
            {
                // The test path shows no dialog and sends nothing; it does only the counter update
                // that a successful report would do.
                ProcessSuspiciousEmailForUnitTest();
                return;
            }

            // A null default means an unset key comes back null; any blank title or button text is
            // then replaced by an English default. reportedMessage gets no fallback and goes to
            // SetText as returned.
            string suspiciousTitle = (ConfigurationManager.Instance.Language.GetSetting("DialogTitles", null));
            if (string.IsNullOrWhiteSpace(suspiciousTitle))
            {
                suspiciousTitle = "Talvivio Reporter";
            }
            string reportedMessage = ConfigurationManager.Instance.Language.GetSetting("txtReportedMessage", null);
            string btnOkText = ConfigurationManager.Instance.Language.GetSetting("btnOK", null);
            if (string.IsNullOrWhiteSpace(btnOkText))
            {
                btnOkText = "OK";
            }
            string btnCancelText = ConfigurationManager.Instance.Language.GetSetting("btnCancel", null);
            if (string.IsNullOrWhiteSpace(btnCancelText))
            {
                btnCancelText = "Cancel";
            }

            // An empty label here also means, further down, that comments are not read from the
            // dialog.
            string commentsLabelText = ConfigurationManager.Instance.Language.GetSetting("CommentsLabel", string.Empty);
            
            #region Get custom checkbox text values

            // Blank checkbox texts later decide whether any selections are gathered at all.
            string checkboxOneLabelText = ConfigurationManager.Instance.Language.GetCheckboxText(1);
            string checkboxTwoLabelText = ConfigurationManager.Instance.Language.GetCheckboxText(2);
            string checkboxThreeLabelText = ConfigurationManager.Instance.Language.GetCheckboxText(3);
            string checkboxFourLabelText = ConfigurationManager.Instance.Language.GetCheckboxText(4);

            #endregion Get custom checkbox text values

            #region Accessibility strings
            var accessSuspiciousOkButton = ConfigurationManager.Instance.Language.GetSetting("AccSuspiciousOKButton", string.Empty);
            var accessSuspiciousCancelButton = ConfigurationManager.Instance.Language.GetSetting("AccSuspiciousCancelButton", string.Empty);
            var accessSuspiciousCommentTextBox = ConfigurationManager.Instance.Language.GetSetting("AccUserInputCommentTextBox", string.Empty);
            if (string.IsNullOrWhiteSpace(accessSuspiciousCommentTextBox))
            {
                accessSuspiciousCommentTextBox = "User input comments";
            }
            #endregion Accessibility strings

            // Always false here, so the dialog is never forced to right-to-left.
            var mockFlowDirectionIsRightToLeft = false;
            // Both sides are lowercased, so "EN-US" also matches, while "en-GB" gives false.
            var isEnglish = ConfigurationManager.Instance.Language.LanguageToUse.ToLower() == "en-US".ToLower();
            //get user comments and confidence level
            var suspiciousDialog = new SuspiciousDialog(mockFlowDirectionIsRightToLeft, isEnglish);
            suspiciousDialog.SetText(suspiciousTitle, reportedMessage, btnOkText, accessSuspiciousOkButton, btnCancelText, accessSuspiciousCancelButton, commentsLabelText, accessSuspiciousCommentTextBox, checkboxOneLabelText, checkboxTwoLabelText, checkboxThreeLabelText, checkboxFourLabelText);
            // ShowDialog blocks until the dialog closes, so OkButtonClicked and the inputs are
            // read only after the user is done.
            suspiciousDialog.ShowDialog();

            if (suspiciousDialog.OkButtonClicked)
            {
                //user wishes to do the action
                StatusResult sr = null;
                // Stays null when no comments label is configured, so EmailReporter then gets null
                // rather than empty text.
                string userComments = null;
                List<Boolean> userSelections = null;

                //get user comments
                if (!string.IsNullOrWhiteSpace(commentsLabelText))
                {
                    userComments = suspiciousDialog.UserComments;
                }

                //get user selections
                if (!string.IsNullOrWhiteSpace(checkboxOneLabelText)
                    || !string.IsNullOrWhiteSpace(checkboxTwoLabelText)
                    || !string.IsNullOrWhiteSpace(checkboxThreeLabelText)
                    || !string.IsNullOrWhiteSpace(checkboxFourLabelText))
                {
                    // If any one label is non-blank, all four states are added in checkbox order.
                    // For example, with only label 3 set, the list still has four entries and
                    // index 2 is checkbox 3. With all labels blank the list stays null.
                    userSelections = new List<Boolean>();
                    userSelections.Add(suspiciousDialog.Checkbox1Checked);
                    userSelections.Add(suspiciousDialog.Checkbox2Checked);
                    userSelections.Add(suspiciousDialog.Checkbox3Checked);
                    userSelections.Add(suspiciousDialog.Checkbox4Checked);
                }


                //report the email
                sr = ReportEmail(userComments, userSelections);
                // ReportEmail never throws for reporting errors; it turns them into a non-success
                // status, which is logged here.
                if (sr.StatusCode == StatusCode.Success)
                {
                    LoggingUtil.LogDebug("Successfully reported suspicious email.");
                    // The counter changes only after a successful report, never on cancel or
                    // failure.
                    ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c2, true);
                }
                else
                {
                    sr.LogErrorAndOrExceptionMessage("Trying to report a suspicious email", "");
                }
            }
            else
            {
                //user canceled the reporting
                LoggingUtil.LogDebug("Reporting was canceled. No further action will be taken on this item.");
            }
        }

        /// <summary>
        /// Do the actual reporting of this email and take follow-up action if it was successfully reported.
        /// </summary>
        /// <returns>StatusResult object indicating success or failure.</returns>
        StatusResult ReportEmail(string userComments = null, List<Boolean> userSelections = null)
        {
            // Exceptions from building or running EmailReporter become an ExceptionOccurred
            // status, so callers get a StatusResult instead of an exception.
            LoggingUtil.LogDebug("Entering SuspiciousEmailProcessor.ReportEmail()");
            StatusResult sr = new StatusResult();
            try
            {
                //call the backend routines to do the actual reporting
                EmailReporter er = new EmailReporter(userComments, userSelections);
                // The reporter's own StatusResult replaces the empty one created above.
                sr = er.ReportEmail();
            }
            catch (System.Exception ex)
            {
                //something very bad happened
                string msg = "An exception was encountered in SuspiciousEmailProcessor.ReportEmail() while reporting the email.";
                LoggingUtil.LogException(ex, msg);
                sr.ErrorMessage = msg;
                sr.Exception = ex;
                sr.StatusCode = StatusCode.ExceptionOccurred;
                // Returning early here skips the post-reporting action for a report that threw.
                return sr;
            }

            // The post-reporting action runs only when the report succeeded.
            if (sr.StatusCode == StatusCode.Success)
            {
                // perform the post-reporting action if one is configured
                LoggingUtil.LogDebug("Email was successfully reported. Attempting to perform the post reporting action.");
                // The cached debug entries are written to the trace file before the post-reporting
                // action runs.
                LoggingUtil.WriteCachedDebugLogsToTraceFile("Suspicious email reported successfully.");
                PostReportingProcessor ppa = new PostReportingProcessor();
                // Exceptions thrown by the post-reporting action are not caught in this method and
                // reach the caller.
                ppa.DoConfiguredAction();
                LoggingUtil.LogDebug("Outlook Post reporting action is complete.");
            }
            else
            {
                // The failure reason from ErrorMessage is put into the warning text.
                LoggingUtil.LogWarning("The Report was not completed successfully, therefore the post reporting action will not be invoked."
                    + Environment.NewLine + "Report failed for reason: " + sr.ErrorMessage + ".");
            }
            return sr;
        }


        #endregion public methods

        #region Unit test internal methods

        /// <summary>
        /// Is this reporting a unit test?
        /// </summary>
        bool IsUnitTest { get; set; }

        /// <summary>
        /// Construct an object for unit testing.
        /// </summary>
        internal SuspiciousEmailProcessor(string userComments, List<Boolean> userSelections)
        {
            // IsUnitTest is set before Initialize, which still checks Globals, so tests must set
            // the Outlook globals first.
            IsUnitTest = true;
            _unitTestUserComments = userComments;
            _unitTestUserSelections = userSelections;
            Initialize();
        }

        /// <summary>
        /// Count a reporting of the indicated email for a suspicious email unit test.
        /// </summary>
        private void ProcessSuspiciousEmailForUnitTest()
        {
            // This is the same increment the real path makes after a successful report.
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c2, true);
        }
        #endregion Unit test internal methods

    }
}
