/*
 * Decides whether the reported mail or meeting item is a training-simulation email and, if it is,
 * handles it in place of the normal suspicious-mail report. The constructor checks that the shared
 * Globals hold an item and the user's address. ProcessAsPossibleScenarioEmail maps the item, asks
 * a ScenarioProcessor to recognise and validate it, and checks the report in to a URI taken from
 * the headers. When that check-in fails offline on a legacy-headers-only email, it runs an offline
 * path that can forward the email as suspicious. Otherwise it shows the scenario dialog and runs
 * the configured post-reporting action. The returned bool tells the caller whether normal
 * suspicious-email reporting is still needed, and counters are kept in
 * ConfigurationManager.Instance user settings.
 */
using System;
using System.Linq;

using System.Net;


using CalleZo.Redemption;
using CalleZo.IxteTro.Scenario;
using CalleZo.FenvaVioScenarioEmailProcessing;
using CalleZo.PostReportingProcessing;
using CalleZo.ReportSuspiciousEmail;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.ConfigurationManagement;
using CalleZo.ConfirmationDialogs;


namespace PelneRix
{
    /// <summary>
    /// Class processes an email that the Add-in has identified as a possible scenario email.
    /// </summary>
    public class ScenarioEmailProcessor : CalleZo.FenvaVioScenarioEmailProcessing.Interfaces.IScenarioEmailProcessor
    {
        #region Declarations
        /// <summary>
        /// Passed to DoCheckIn; it is always true here because every check-in from this class
        /// follows a recognised and validated scenario.
        /// </summary>
        private const bool PROCESSED_AS_A_SCENARIO = true;
        #endregion Declarations

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ScenarioEmailProcessor class.
        /// </summary>
        public ScenarioEmailProcessor()
        {
            // Initialize throws before any processing can start, and this happens outside the
            // try/catch of ProcessAsPossibleScenarioEmail, so the exception reaches whoever
            // constructs the object.
            Initialize();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Method simply initializes variables and checks for (potential) null values to prevent runtime exceptions
        /// that might occur otherwise.
        /// </summary>
        private void  Initialize()
        {
            // Check Globals - to prevent eventual null exceptions due to calling of COM objects to retrieve Outlook email data.
            if ((Globals.OutlookMailItem == null) && (Globals.OutlookMeetingItem == null))
            {
                // Thrown only when both items are null; either a mail item or a meeting item alone
                // is enough to continue.
                throw new ArgumentNullException("Globals.OutlookMailItem and Globals.OutlookMeetingItem");
            }
            // Also checking the 'Globals.OutlookDefaultUsersEmailAddress' - there is a chance
            //   the add-in cannot get the default user's SMTP address from the LAN (if machine is offline), and therefore will attempt to get it from COMfor each  
            //   different object (Recipients, Sender, Mail/Meeting, etc.)
            if (String.IsNullOrEmpty(Globals.OutlookDefaultUsersEmailAddress))
            {
                // An empty string is rejected the same way as null.
                throw new ArgumentNullException("Globals.OutlookDefaultUsersEmailAddress");
            }
        }

        /// <summary>
        /// Method attempts to determine if the email is a FenvaVio scenario email in disguise, and if it is confirmed to be such
        /// then the email is processed as such.
        /// If the email is NOT a scenario email, then return 'false', which will tell the calling process that the
        /// email needs to processed as a suspicious email (normal behavior).
        /// </summary>
        /// <returns></returns>
        public bool ProcessAsPossibleScenarioEmail()
        {
            // Any exception thrown below ends in the catch and returns false. This includes one
            // thrown after the dialog or post-reporting action has already run, so the caller may
            // then also do the normal suspicious report.
            try
            {
                LoggingUtil.LogDebug("Attempting to determine if the email is FenvaVioLiaison scenario message.");
                // Builds the subject, sender, recipients and header data from the current item
                // held in Globals.
                PossibleScenarioEmailInformation emailInfo = Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.Map();

                // The same instance must be kept for the later steps, because IsScenarioEmail must
                // run before ValidateScenarioEmail, LegacyFenvaVioHeaderUri and SimulatorURL are
                // used.
                ScenarioProcessor scenarioProcessor =
                    new ScenarioProcessor(emailInfo.Subject,
                                          emailInfo.Sender,
                                          emailInfo.RecipientEmailAddresses,
                                          emailInfo.HeadersString,
                                          emailInfo.EmailHeaderSubjectException,
                                          emailInfo.EmailHeaderSenderException,
                                          emailInfo.EmailHeaderRecipientsException);

                IsScenarioEmailResult isScenarioResult = scenarioProcessor.IsScenarioEmail();

                // There are three outcomes. A failed status is logged and returns false. Success
                // without a scenario returns false. Success with a scenario continues, so only the
                // last outcome stops normal reporting.
                if (isScenarioResult.StatusCode == StatusCode.Success)
                {
                    if (isScenarioResult.IsScenarioEmail)
                    {
                        // Email was CONFIRMED to be a scenario email disguised as a suspicious email - so we need to process as such.
                        // *** REMEMBER *** IsScenarioEmail() sets the properties in the returned value to help guide the next steps the add-in must take.

                        if (isScenarioResult.IsScenarioEmail)
                        {
                            // Validation can fail in two separate ways, by a Failure status or by
                            // IsValidScenario being false. Both fall back to suspicious-email
                            // handling by returning false.
                            ScenarioValidationResult validationResult = scenarioProcessor.ValidateScenarioEmail();

                            if (validationResult.StatusCode == StatusCode.Failure)
                            {
                                // The second argument is the logged consequence, matching the
                                // false returned just below.
                                validationResult.LogErrorAndOrExceptionMessage("Validation of a email that was identified as a scenario email",
                                                                                "The email will be treated as a suspicious email");
                                return false;
                            }
                            if (!validationResult.IsValidScenario)
                            {
                                LoggingUtil.LogWarning("Although the email was recognized as a scenario email, it scenario validation failed. It will be treated as a suspicious email. Validation failure message - '" + validationResult.ErrorMessage + "'");
                                return false;
                            }

                            // Legacy-only emails check in to the URI read from the legacy header.
                            // All others use SimulatorURL with "/email" appended. The Uri
                            // constructor throws on a null or relative string, and that exception
                            // ends in the catch, so the method returns false.
                            Uri checkInUri = null;
                            if (isScenarioResult.ContainsOnlyLegacyHeaders)
                            {
                                // Although *technically* the email check-in report is same report as with "check in" process, it is different 
                                //    mostly due to the difference in header structure
                                checkInUri = new Uri(scenarioProcessor.LegacyFenvaVioHeaderUri);
                            }
                            else
                            {
                                checkInUri = new Uri(scenarioProcessor.SimulatorURL + "/email");
                            }

                            ScenarioCheckIn scenarioCheckIn = new ScenarioCheckIn(checkInUri);
                            // A failed check-in does not stop scenario handling by itself. A
                            // failure on an email with new headers, or a non-offline failure on a
                            // legacy-only email, still falls through to
                            // DoRemainingScenarioEmailProcessing and returns true.
                            StatusResult checkInReportResult = scenarioCheckIn.DoCheckIn(PROCESSED_AS_A_SCENARIO);

                            if ((checkInReportResult.StatusCode != StatusCode.Success) &&
                                isScenarioResult.ContainsOnlyLegacyHeaders)
                            {
                                // If the only reason for the scenario processing failure was that the machine is probably offline, the add-in will need 
                                //  to do some special processing for offline scenario emails that contain ONLY legacy headers. 
                                bool wasOfflineError = ResultIndicatesOfflineFailure(checkInReportResult);
                                // The offline path returns at once and skips
                                // DoRemainingScenarioEmailProcessing, because it shows the dialog
                                // and runs the post-reporting action itself.
                                if (wasOfflineError)
                                {
                                    DoLegacyHeadersOnlyOfflineProcessing();
                                    return true;
                                }
                            }
                        }

                        // If method gets this far, then the scenario processing succeeded and the email will be treated as a scenario email.
                        //   or the email contained new scenario headers and therefore doesn't need logging processing (NewFenvaVioHeaderUri doesn't exist).
                        //   So the next step is setting up the data for the moment that the notification email is sent (or the previously
                        //     failed scenario report is sent when the machine is back on line).
                        DoRemainingScenarioEmailProcessing(); 

                        // Finally return true to tell the calling process that it processed at scenario email, so that it doesn't proceed with 'normally'
                        //   processing the email as a suspicious email (send to the PostReportingProcessor and notify users of it.)
                        return true;
                    }
                    else
                    {
                        // Email is not a confirmed scenario email - so no need to do anything else in this method.
                        //   Return false to tell the calling process that it needs to process the email as a suspicious email (normal behavior)
                        return false;
                    }

                }
                else
                {
                    // Only the failed-status branch logs here; the not-a-scenario branch above
                    // returns false without logging.
                    isScenarioResult.LogErrorAndOrExceptionMessage("Determining if the email is a scenario email.", "");
                    return false;
                }

            }
            catch (Exception exc)
            {
                // Returning false here sends the email down the normal suspicious-email route.
                LoggingUtil.LogException(exc, "There was an exception encountered while trying to determine if the email is a FenvaVio scenario message.");
                return false;
            }
        }

        /// <summary>
        /// Method determines if the StatusResult returned by the attempted scenario report indicates that
        /// the failure was likely caused by the machine being "off line" (i.e. the machine cannot connect
        /// to a network to do the necessary data checks referenced in the 'go to live mode' TR page.
        /// </summary>
        /// <param name="result">The StatusResult from the scenario check-in process.</param>
        /// <returns></returns>
        private bool ResultIndicatesOfflineFailure(StatusResult result)
        {
            // A failure with no exception counts as not offline, so a failed status alone never
            // triggers the offline path.
            if (result.Exception == null) { return false; }
            // The "as" cast also matches subclasses of WebException. Any other exception type,
            // including a wrapper around a WebException, is treated as not offline.
            if ((result.Exception as WebException) != null) { return true; }
            return false;
        }

        /// <summary>
        /// Method does the necessary scenario processing for a scenario email that contains
        /// ONLY legacy email headers, and the machine is likely off line.
        /// </summary>
        private void DoLegacyHeadersOnlyOfflineProcessing()
        {
            // Logged at error level so the offline case stands out in logs even when debug logging
            // is not written.
            LoggingUtil.LogError("Email was identified as a scenario email with ONLY legacy headers - BUT - the machine is off line.");
            ShowScenarioDialog();
            // With forwarding enabled, SendScenarioEmailAsSuspiciousEmail increments c1 again. For
            // example, c1 at 3 ends at 5 when forwarding is on and at 4 when it is off.
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);

            LoggingUtil.LogDebug("Checking for the existence and value of setting OfflineScenarioForward.");
            // The default is "0" when the setting is absent. Only the exact string "1" enables
            // forwarding, so values such as "true" or " 1" leave it off.
            string offlineScenarioForwardSetting = ConfigurationManager.Instance.Settings.GetSetting("OfflineScenarioForward", "0");

            if (offlineScenarioForwardSetting == "1")
            {
                LoggingUtil.LogDebug("The OfflineScenarioForward setting is 1/true. Therefore, the email will treated as a suspicious email that will be send to the SOC when the machine is back on line.");
                StatusResult reportResult = SendScenarioEmailAsSuspiciousEmail();
                // A failed forward is only logged; the post-reporting action below still runs, and
                // the caller still gets true.
                if (reportResult.StatusCode == StatusCode.Success)
                {
                    LoggingUtil.LogDebug("Successfully reported scenario email as a suspicious email.");
                    // This writes the cached debug entries to the trace file only on success; the
                    // failure branch relies on LogErrorAndOrExceptionMessage.
                    LoggingUtil.WriteCachedDebugLogsToTraceFile("ScenarioEmailProcessor - reported scenario email as suspicious email.");
                }
                else
                {
                    reportResult.LogErrorAndOrExceptionMessage("Trying to report a scenario email as a suspicious email", "");
                }
            }

            LoggingUtil.LogDebug("Do PostReportingAction, regardless of OfflineScenarioForward setting.");
            // A fresh PostReportingProcessor is created for each call, so no state carries over
            // from a previous report.
            PostReportingProcessor offlineScenarioPostReporter = new PostReportingProcessor();
            offlineScenarioPostReporter.DoConfiguredAction();
        }

        /// <summary>
        /// Method does any further scenario email processing not previously done - including notifying user of scenario email.
        /// </summary>
        private void DoRemainingScenarioEmailProcessing()
        {
            // The dialog comes first, so the post-reporting action starts only after
            // ShowScenarioDialog returns. If the language text is missing, no dialog appears but
            // the action still runs.
            ShowScenarioDialog();
            // *** IMPORTANT - At this point, the scenario headers (if any) of the email will have been already configured with appropriate
            //  valule through the use of the CalleZo.FenvaVioScenarioEmailProcessing.ScenarioProcessor class. See method 'ProcessAsPossibleScenarioEmail()' at
            //  the very top of this class.

            PostReportingProcessor postReporter = new PostReportingProcessor();
            postReporter.DoConfiguredAction();
        }

        /// <summary>
        /// Method handles the situation where the email simulation processing indicates that the email cannot be processed as a 
        /// simulation, but instead must be processed as a suspicious email per the user's intentions.
        /// </summary>
        internal StatusResult SendScenarioEmailAsSuspiciousEmail()
        {
            // In unit-test mode no EmailReporter is built, and only the c1 counter changes.
            if (IsUnitTest)
            {
                return SendScenarioEmailAsSuspiciousEmailForUnitTest();
            }

            // By sending 'null' values for the constructor, 2 things happen:
            //   1. EmailReporter uses the Outlook email/meeting request objects already in the GLOBALS object   - it doesn't need to create another duplicate.
            //   2. This alone prevents the cache logging feature of the add-in from doing its job (which is good in this situation)
            EmailReporter reporter = new EmailReporter(null, null);

            // For the case of EmailReporter() constructor presence, these counters are normally incremented
            //   by the call to 'ReportSuspiciuousEmail.Instance.SendEmail()' in EmailReporter.ReportEmail()
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);

            // Decrement c2 counter (EmailReporter.ReportEmail() increments it)
            int currentC2Count = ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c2, 0);
            // c2 is lowered before ReportEmail and written back afterwards. For example, with c2
            // at 5, the value 4 is stored, ReportEmail runs, and then 5 is stored again.
            currentC2Count--;
            // The trailing true is passed to every settings update and increment in this class.
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.c2, currentC2Count.ToString(), true);

                                    
            // This report covers the item already held in Globals, since the reporter was built
            // with null arguments.
            StatusResult reportResult = reporter.ReportEmail();

            // currentC2Count still holds the lowered local value, so incrementing it yields the
            // value read before the call. Writing it overwrites whatever ReportEmail left in c2.
            currentC2Count++;   // Set counter back to what it was
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.c2, currentC2Count.ToString(), true);

            // The report status is returned unchanged; the counter handling above never alters it.
            return reportResult;
        }

        /// <summary>
        /// Method displays scenario message in a dialog box to the user.
        /// </summary>
        private void ShowScenarioDialog()
        {
            // A missing or blank message skips the dialog entirely and returns silently. Callers
            // carry on with their counters and post-reporting action either way.
            string message = ConfigurationManager.Instance.Language.GetSetting("txtScenarioMessage", null);
            if (String.IsNullOrWhiteSpace(message))
            {
                LoggingUtil.LogDebug("The txtScenarioMessage value in the language file is either missing or blank. Cannot show the Scenario Dialog confirmation dialog.");
                return;
            }

            // Always false here, so the dialog is never forced to right-to-left.
            bool mockFlowDirectionIsRightToLeft = false;
            // This is a case-insensitive match against the full tag only. For example, "EN-us"
            // gives true, while "en" or "en-GB" gives false.
            bool isLanguageEnglish = (ConfigurationManager.Instance.Language.LanguageToUse.ToLower() == "en-US".ToLower());

            ScenarioDialog userNotificationDialog = new ScenarioDialog(mockFlowDirectionIsRightToLeft, isLanguageEnglish);

            // Title, button text and accessibility text are all read from the language settings.
            // The first two fall back to fixed values when blank.
            string title = ConfigurationManager.Instance.Language.GetSetting("DialogTitles", null);
            if (String.IsNullOrWhiteSpace(title))
            {
                title = "Talvivio Reporter";
            }

            string okayButtonText = ConfigurationManager.Instance.Language.GetSetting("btnOK", null);
            if (String.IsNullOrWhiteSpace(okayButtonText))
            {
                okayButtonText = "OK";
            }
            // Unlike the title and button text, this has no fallback, so an empty string is passed
            // when the key is absent.
            string okayButtonAccessibilityInfo = ConfigurationManager.Instance.Language.GetSetting("AccScenarioOKButton", String.Empty);

            userNotificationDialog.SetText(title, message, okayButtonText, okayButtonAccessibilityInfo);
            // The dialog's text must be set before ShowDialog is called, because SetText is
            // applied to the same instance.
            userNotificationDialog.ShowDialog();
        }
        #endregion Methods

        #region Unit Test Support

        /// <summary>
        /// The property stays false for instances made with the public constructor, so the real
        /// reporting path runs.
        /// </summary>
        private bool IsUnitTest { get; set; }

        /// <summary>
        /// Initialize still runs in test mode, so tests must populate Globals with an item and the
        /// default user's address first.
        /// </summary>
        internal ScenarioEmailProcessor(bool isUnitTest)
        {
            IsUnitTest = isUnitTest;
            Initialize();
        }

        /// <summary>
        /// Method simulates submitting a scenario email as a suspicious email - didn't do it this way initially because
        ///   (1) Too much rework
        ///   (2) Didn't want unit testing alone to expose an important method/behavior to general use. Breach of consistency,
        ///        but can't maintaining dependable results in best interest.
        /// </summary>
        /// <returns></returns>
        private StatusResult SendScenarioEmailAsSuspiciousEmailForUnitTest()
        {
            // Matches only the c1 increment of the real path; c2 is left alone and nothing is
            // reported.
            ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);

            StatusResult result = new StatusResult();
            // A new StatusResult always reports success, so callers take their success branch in
            // tests.
            result.StatusCode = StatusCode.Success;
            return result;
        }

        #endregion Unit Test Support

    }
}
