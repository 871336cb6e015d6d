using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.RegularExpressions;
using CalleZo.Common.Utilities;
using CalleZo.ConfigurationManagement;
using CalleZo.Redemption;

namespace CalleZo.ReportSuspiciousEmail
{
    /// <summary>
    /// Orchestrate the Suspicious Email Reporting Process.
    /// </summary>
    public class EmailReporter
    {
        /// <summary>
        /// Any additional users comments will be appended to the email body.
        /// </summary>
        private string UserComments { get; set; }
        /// <summary>
        /// A list of a user's selections
        /// </summary>
        private List<bool> UserSelections { get; set; }
        /// <summary>
        /// The suspicous email informatiomn.
        /// </summary>
        private SuspiciousEmailInformation SuspiciousEmailInformation { get; set; }

        /// <summary>
        /// The constructor initializes any necessary parameters.
        /// </summary>
        public EmailReporter(string userComments = null, List<bool> userSelections = null)
        {
            LoggingUtil.LogDebug("Entering EmailReporter Constructor.");

            UserComments = userComments;
            UserSelections = userSelections;
            // The mapping runs here, so any failure reading the selected item surfaces from the
            // constructor, before ReportEmail is ever called.
            SuspiciousEmailInformation = Map_OutlookEmailItem_To_SuspiciousEmailInformation.Map();
        }


        /// <summary>
        /// Reports an email to the Security Team for investigation.
        /// </summary>
        ///
        /// <returns>
        /// A status result indicating whether the email is reported.
        /// </returns>
        public StatusResult ReportEmail()
        {
            // Building and sending are wrapped separately so the fatal log names the stage that
            // failed; both rethrow, so the caller sees the original exception.
            _MailItem outlookMailItemForSOC = null;

            try
            {
                outlookMailItemForSOC = GetOutlookMailItemForSOC();
            }
            catch (System.Exception e)
            {
                LoggingUtil.LogFatal(
                    "An exception occurred in call to GetOutlookMailItemForSOC().",
                    e);

                throw;
            }

            try
            {
                return SendOutlookMailItemToSOC(outlookMailItemForSOC);
            }
            catch (System.Exception e)
            {
                LoggingUtil.LogFatal(
                    "An exception occurred in call to SendOutlookMailItemToSOC().",
                    e);

                throw;
            }
        }

        /// <summary>
        /// Create the outlook email to be emailed to the SOC.
        /// </summary>
        /// <returns>An Outlook email to send to the SOC as an attachment.</returns>
        private _MailItem GetOutlookMailItemForSOC()
        {
            return new EmailForSOC(SuspiciousEmailInformation, UserComments, UserSelections).CreateOutlookMailItemForSOC();
        }

        /// <summary>
        /// Send an outlook email to the SOC specified in the settings file.
        /// </summary>
        /// <param name="outlookMailItemForSOC">The outlook email to be sent.</param>
        /// <returns>A status result indicating whether the email was successfully sent.</returns>
        private StatusResult SendOutlookMailItemToSOC(_MailItem outlookMailItemForSOC)
        {
            var result = new StatusResult();

            try
            {
                try
                {
                    // When the setting is absent, DeleteAfterSubmit is left untouched and
                    // Outlook's own default applies.
                    if (ConfigurationManager.Instance.Settings.
                        SettingExists("DeleteReportAfterReporting"))
                    {
                        if (ConfigurationManager.Instance.Settings.
                            GetSettingAsBool(
                                "DeleteReportAfterReporting",
                                false))
                        {
                            outlookMailItemForSOC.DeleteAfterSubmit = true;
                        }
                        else
                        {
                            outlookMailItemForSOC.DeleteAfterSubmit = false;
                        }
                    }
                }
                catch
                {
                    // Any failure reading the setting falls back to keeping the sent report in
                    // Sent Items.
                    outlookMailItemForSOC.DeleteAfterSubmit = false;
                }

                // If any recipient fails to resolve, nothing is sent, yet the result below still
                // reports Success.
                if (outlookMailItemForSOC.Recipients.ResolveAll())
                {
                    outlookMailItemForSOC.Send();
                }

                result.StatusCode = StatusCode.Success;
            }
            catch (System.Exception e)
            {
                LoggingUtil.LogException(
                    e,
                    $"Error encountered while calling {nameof(EmailReporter)}.{nameof(SendOutlookMailItemToSOC)}.");

                // Send failures are returned in the result rather than thrown, unlike failures
                // while building the message.
                result.StatusCode = StatusCode.Error;
                result.ErrorMessage = e.Message;
                result.Exception = e;
            }
            finally
            {
                // Runs on success and failure alike, so the COM reference to the report item is
                // always released here and must not be used afterwards.
                ComUtilities.ReleaseComObject(outlookMailItemForSOC);
            }

            return result;
        }
    }
}
