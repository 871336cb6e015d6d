using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using Microsoft.Office.Interop.Outlook;
using CalleZo.Common.Logging;
using CalleZo.Common.Utilities;
using CalleZo.Redemption;

namespace CalleZo.ReportSuspiciousEmail
{
    /// <summary>
    /// Class to build the Outlook email to send to the S.O.C.
    /// </summary>
    public class EmailForSOC
    {
        // Data
        internal SuspiciousEmailInformation _suspiciousEmailInformation;
        internal string _userComments;
        internal List<bool> _userSelections;

        public EmailForSOC(
            SuspiciousEmailInformation suspiciousEmailInformation,
            string userComments,
            List<bool> userSelections)
        {
            _suspiciousEmailInformation = suspiciousEmailInformation;
            _userComments = userComments;
            _userSelections = userSelections;
        }

        /// <summary>
        /// Building the report information validates the settings and addresses first, so an
        /// invalid configuration throws before any Outlook item is created.
        /// </summary>
        public _MailItem CreateOutlookMailItemForSOC()
        {
            var emailReportInformationForSOC = new EmailReportInformationForSOC(
                _suspiciousEmailInformation,
                _userComments,
                _userSelections);

            return GetOutlookMailItem(emailReportInformationForSOC);
        }

        private _MailItem GetOutlookMailItem(EmailReportInformationForSOC suspiciousEmailReportInformationForSOC)
        {
            _MailItem outlookMailItemForSOC = null;

            try
            {
                // Create a new MailItem to send to the SOC.
                outlookMailItemForSOC = Globals.OutlookApplication.CreateItem(OlItemType.olMailItem);

                // Initialize the new MailItem object.
                outlookMailItemForSOC.To = suspiciousEmailReportInformationForSOC.DestinationEmailAddress;
                // The original is attached before the body and subject are set; if attaching
                // throws, the created item is neither returned nor released.
                AddSuspiciousOutlookEmailItemAsAttachment(outlookMailItemForSOC);
                outlookMailItemForSOC.Body = suspiciousEmailReportInformationForSOC.Body;
                outlookMailItemForSOC.Subject = suspiciousEmailReportInformationForSOC.Subject;
            }
            catch (System.Exception e)
            {
                LoggingUtil.LogFatal(
                    "An System.Exception was creating an Microsoft.Office.Interop.Outlook._MailItem object from " +
                    "an " + nameof(EmailReportInformationForSOC) + " object.",
                    e);

                throw;
            }

            return outlookMailItemForSOC;
        }

        private void AddSuspiciousOutlookEmailItemAsAttachment(_MailItem outlookMailItemForSOC)
        {
            //
            // If the setting is true, create a zip archive and attach it to the email.
            //
            if (ConfigurationManager.Instance.Settings.
                GetSettingAsBool("ZipEnabled", false) ||
                ConfigurationManager.Instance.Settings.
                GetSettingAsBool("ZipPasswordProtect", false))
            {
                // Either zip setting routes through the zipping path, because password protection
                // needs an archive even when plain zipping is off.
                var zippingHelper = new ZippingHelper(outlookMailItemForSOC);
                zippingHelper.AddZippedSuspiciousOutlookEmailItemAsAttachment();
                return;
            }

            //
            // Is this a Mail Item or a Meeting Item?
            //
            var emailType = Globals.OutlookMailItem != null ? "Mail" : "Meeting";

            //
            // Get the original email's subject line or the meeting's subject line we're going to use
            //  for the name of the email attached to the report.
            //
            var emailSubject = Globals.OutlookMailItem != null ?
                Globals.OutlookMailItem.Subject :
                Globals.OutlookMeetingItem.Subject;


            //
            // Outlook enforces a maximum file name length. As last as Outlook version 15.0.5389.1000,
            //  32 character filenames were chopped down to 31 characters and an unsightly, possibly unusable name like
            //  'Suspicious_EmailEmai1 (3)[.msg]' was used rather than the, possibly intelligible, filename
            //  'Suspicious_EmailEmail (3)[.msg]'. To avoid this problem, CalleZo will create its own 
            //  display name for the attachment. If CreateValidFileDisplayName can't create an ideal display name,
            //  it will return the email's subject. Having the expanded logic below helps keep the logic related
            //  to file name creation open to expansion in one place.
            //
            var fileDisplayName = CreateValidFileDisplayName(emailSubject);
            // CreateValidFileDisplayName returns the subject unchanged when it needs no cleaning,
            // so equality means no custom name is needed and Outlook picks the name itself.
            if (fileDisplayName == emailSubject)
            {
                //
                // Attempt to add to acquire a file name from attaching to Outlook.
                //
                if (emailType == "Mail")
                {
                    outlookMailItemForSOC.Attachments.Add(
                        Globals.OutlookMailItem,
                        OlAttachmentType.olEmbeddeditem,
                        Type.Missing,
                        Type.Missing);
                }
                else
                {
                    outlookMailItemForSOC.Attachments.Add(
                        Globals.OutlookMeetingItem,
                        OlAttachmentType.olEmbeddeditem,
                        Type.Missing,
                        Type.Missing);
                }
            }
            else
            {
                //
                // If we can create a fileDisplayName then use the Add overload
                //  that explicitly specifies the file name to use.
                //
                try
                {
                    // Passing the cleaned name as the display name keeps Outlook from shortening
                    // the name on its own.
                    if (emailType == "Mail")
                    {
                        outlookMailItemForSOC.Attachments.Add(
                            Globals.OutlookMailItem,
                            OlAttachmentType.olEmbeddeditem,
                            Type.Missing,
                            fileDisplayName);
                    }
                    else
                    {
                        outlookMailItemForSOC.Attachments.Add(
                            Globals.OutlookMeetingItem,
                            OlAttachmentType.olEmbeddeditem,
                            Type.Missing,
                            fileDisplayName);
                    }
                }
                catch (System.Exception e)
                {
                    var logMsg =
                        "Failed to attach Outlook" + emailType + "Item to outlookMailItemForSOC Attachments " +
                        "using Interop Add overload that explicitly specificies the file display name " +
                        "after creating file display name '" + fileDisplayName + "' from the " + emailType +
                        " subject.";

                    logMsg += Environment.NewLine +
                        "We will now attempt to attach the Outlook" + emailType + "Item " +
                        "without explicitly specifying the file display name.";

                    LoggingUtil.LogException(e, logMsg);

                    // Fallback without a display name; if this also throws, the exception
                    // propagates to GetOutlookMailItem.
                    if (emailType == "Mail")
                    {
                        outlookMailItemForSOC.Attachments.Add(
                            Globals.OutlookMailItem,
                            OlAttachmentType.olEmbeddeditem,
                            Type.Missing,
                            Type.Missing);
                    }
                    else
                    {
                        outlookMailItemForSOC.Attachments.Add(
                            Globals.OutlookMeetingItem,
                            OlAttachmentType.olEmbeddeditem,
                            Type.Missing,
                            Type.Missing);
                    }
                }
            }
        }

        /// <summary>
        /// Blank subjects and subjects made only of invalid characters get fixed placeholder names,
        /// so the result is never empty.
        /// </summary>
        private string CreateValidFileDisplayName(string subject)
        {
            //
            // Confirm we have an item subject.
            //
            if (string.IsNullOrWhiteSpace(subject))
            {
                // Set before cleaning because RemoveInvalidCharactersFromFileName throws on a
                // blank argument.
                subject = "unnamed_email";
            }

            //
            // Ensure we don't have invalid chars in the file name.
            //
            subject = RemoveInvalidCharactersFromFileName(subject);

            if (string.IsNullOrWhiteSpace(subject))
            {
                // Example: a subject of "???" loses every character and becomes "invalid_subject".
                subject = "invalid_subject";
            }

            return subject;
        }

        /// <summary>
        /// Gets a string that has all invalid file name characters removed.
        /// </summary>
        /// <param name="fileName">The string to process for invalid characters.</param>
        /// <returns>
        /// The processed string (where a file path may instead be returned with all invalid
        ///  characters removed).
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Is thrown in the event the provided file path is empty.
        /// </exception>
        private string RemoveInvalidCharactersFromFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("File name must have a value.", nameof(fileName));
            }

            // Get file path chars that are invalid according to core .net functionality.
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            // Using LINQ return the file path without the invalid chars.
            return new string(
                fileName.
                    ToCharArray().
                    Where(c => !invalidFileNameChars.Contains(c)).
                    ToArray());
        }
    }
}
