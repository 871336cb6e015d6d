/*
 * Builds a PossibleScenarioEmailInformation from the current Outlook item in Globals, preferring
 * the mail item over the meeting item. The item is wrapped in a Redemption safe item, and subject,
 * sender and recipients are read only when their header-validation settings are on. Each header is
 * read in its own try block, and a failure is stored on the result as an exception property
 * instead of being thrown, so callers inspect those properties rather than catch. When no sender
 * address results, a second pass reads the sender straight from the mail or meeting wrapper. The
 * headers string is always read, and the wrapper is released in a finally block on every path.
 */
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.Utilities;
using CalleZo.ConfigurationManagement;
using CalleZo.FenvaVioScenarioEmailProcessing;
using Redemption;
using System;
using System.Collections.Generic;

namespace CalleZo.Redemption
{
    public static class Map_OutlookEmailItem_To_PossibleScenarioEmailInformation
    {
        /// <summary>
        /// MAPI property tag for the subject as a Unicode string, read through the safe item's
        /// indexer instead of a named property.
        /// </summary>
        private const int PR_SUBJECT_W = 0x0037001F;

        /// <summary>
        /// Returns a new information object on each call. It logs and rethrows when mapping fails,
        /// and throws when Globals holds neither a mail nor a meeting item.
        /// </summary>
        public static PossibleScenarioEmailInformation Map()
        {
            LoggingUtil.LogDebug("Entering Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.Map()");

            if (Globals.OutlookMailItem != null)
            {
                SafeMailItem redemptionSafeMailItem = RedemptionSafeItem.GetSafeMailItem();
                // The wrapper is pointed at the current Outlook item here, and every property the
                // mapping reads goes through it.
                redemptionSafeMailItem.Item = Globals.OutlookMailItem;

                try
                {
                    PossibleScenarioEmailInformation psei = Map_RedemptionISafeItem(redemptionSafeMailItem);

                    // The fallback runs when the first pass threw or found neither an SMTP nor a
                    // plain address. The settings are checked again, so with sender validation off
                    // the sender stays as mapped.
                    if (psei.Sender == null || string.IsNullOrEmpty(psei.Sender.Address))
                    {
                        bool validateAllHeaders = ConfigurationManager.Instance.Settings.GetSettingAsBool("ValidateAllHeaders", false);
                        bool validateSenderHeader = ConfigurationManager.Instance.Settings.GetSettingAsBool("HeaderValidations/Sender", false);

                        if (validateAllHeaders || validateSenderHeader)
                        {
                            // For mail items the fallback uses SenderEmailAddress and SenderName.
                            SetSenderFromRedemptionSafeMailItem(redemptionSafeMailItem, psei);
                        }
                    }

                    return psei;
                }
                catch (Exception exc)
                {
                    LoggingUtil.LogFatal("An exception was encountered while attempting map a redemptionSafeMailItem to a PossibleScenarioEmailInformation object.", exc);
                    // Rethrowing keeps the original stack trace, and the finally block still
                    // releases the wrapper before the exception leaves.
                    throw;
                }
                finally
                {
                    // The returned information holds copies only, so the wrapper is released.
                    ComUtilities.ReleaseComObject(redemptionSafeMailItem);
                }
            }
            else if (Globals.OutlookMeetingItem != null)
            {
                SafeMeetingItem redemptionSafeMeetingItem = RedemptionSafeItem.GetSafeMeetingItem();
                redemptionSafeMeetingItem.Item = Globals.OutlookMeetingItem;

                try
                {
                    PossibleScenarioEmailInformation psei = Map_RedemptionISafeItem(redemptionSafeMeetingItem);

                    if (psei.Sender == null || string.IsNullOrEmpty(psei.Sender.Address))
                    {
                        bool validateAllHeaders = ConfigurationManager.Instance.Settings.GetSettingAsBool("ValidateAllHeaders", false);
                        bool validateSenderHeader = ConfigurationManager.Instance.Settings.GetSettingAsBool("HeaderValidations/Sender", false);

                        if (validateAllHeaders || validateSenderHeader)
                        {
                            // Meeting items fall back to the sender name only, so the result can
                            // carry a display name with an empty address.
                            SetSenderDisplayNameFromRedemptionSafeMeetingItem(redemptionSafeMeetingItem, psei);
                        }
                    }

                    return psei;
                }
                catch (Exception exc)
                {
                    LoggingUtil.LogFatal("An exception was encountered while attempting map a redemptionSafeMeetingItem to a PossibleScenarioEmailInformation object.", exc);
                    throw;
                }
                finally
                {
                    // The returned information holds copies only, so the wrapper is released.
                    ComUtilities.ReleaseComObject(redemptionSafeMeetingItem);
                }
            }
            else
            {
                // Reached when Globals holds neither item; nothing has been allocated at this
                // point.
                throw new Exception("Both Globals.OutlookMailItem and Globals.OutlookMeetingItem are null in call to Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.Map().");
            }
        }

        #region SetSender

        /// <summary>
        /// Sets a Sender with an empty Address and the meeting's SenderName only when that name is
        /// non-empty; otherwise Sender keeps what the first pass left. A failure is stored in
        /// EmailHeaderSenderException only if the first pass stored none, so the earliest sender
        /// error is kept.
        /// </summary>
        private static void SetSenderDisplayNameFromRedemptionSafeMeetingItem(SafeMeetingItem redemptionSafeMeetingItem, PossibleScenarioEmailInformation possibleScenarioEmailInformation)
        {
            try
            {
                if (!string.IsNullOrEmpty(redemptionSafeMeetingItem.SenderName))
                {
                    possibleScenarioEmailInformation.Sender = new EmailAddress();
                    possibleScenarioEmailInformation.Sender.Address = string.Empty;
                    possibleScenarioEmailInformation.Sender.DisplayName = redemptionSafeMeetingItem.SenderName;
                }
            }
            catch (Exception exc)
            {
                if (possibleScenarioEmailInformation.EmailHeaderSenderException == null)
                {
                    possibleScenarioEmailInformation.EmailHeaderSenderException = exc;
                }
            }
        }

        /// <summary>
        /// Replaces Sender only when SenderEmailAddress is non-empty, taking SenderName as the
        /// display name even if it is empty. Errors are kept the same way as in the meeting
        /// variant: the first error wins.
        /// </summary>
        private static void SetSenderFromRedemptionSafeMailItem(SafeMailItem redemptionSafeMailItem, PossibleScenarioEmailInformation possibleScenarioEmailInformation)
        {
            try
            {
                if (!string.IsNullOrEmpty(redemptionSafeMailItem.SenderEmailAddress))
                {
                    possibleScenarioEmailInformation.Sender = new EmailAddress();
                    possibleScenarioEmailInformation.Sender.Address = redemptionSafeMailItem.SenderEmailAddress;
                    possibleScenarioEmailInformation.Sender.DisplayName = redemptionSafeMailItem.SenderName;
                }
            }
            catch (Exception exc)
            {
                if (possibleScenarioEmailInformation.EmailHeaderSenderException == null)
                {
                    possibleScenarioEmailInformation.EmailHeaderSenderException = exc;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads the four settings once per call, each defaulting to false, so with no settings
        /// only HeadersString is filled. Each section runs when ValidateAllHeaders or its own
        /// setting is true. A failure in one section is stored on the result and the next section
        /// still runs.
        /// </summary>
        private static PossibleScenarioEmailInformation Map_RedemptionISafeItem(_ISafeItem redemptionISafeItem)
        {
            PossibleScenarioEmailInformation possibleScenarioEmailInformation = new PossibleScenarioEmailInformation();
            ConfigurationManager cm = ConfigurationManager.Instance;

            bool validateAllHeaders = cm.Settings.GetSettingAsBool("ValidateAllHeaders", false);
            bool validateSubjectHeader = cm.Settings.GetSettingAsBool("HeaderValidations/Subject", false);
            bool validateSenderHeader = cm.Settings.GetSettingAsBool("HeaderValidations/Sender", false);
            bool validateRecipientHeader = cm.Settings.GetSettingAsBool("HeaderValidations/Recipient", false);

            #region map subject

            if (validateAllHeaders || validateSubjectHeader)
            {
                try
                {
                    // An exception here goes to EmailHeaderSubjectException and leaves Subject
                    // null.
                    possibleScenarioEmailInformation.Subject = redemptionISafeItem[PR_SUBJECT_W];
                }
                catch (Exception exc)
                {
                    possibleScenarioEmailInformation.EmailHeaderSubjectException = exc;
                }
            }

            #endregion

            #region map sender

            if (validateAllHeaders || validateSenderHeader)
            {
                try
                {
                    if (redemptionISafeItem.Sender != null)
                    {
                        string senderEmailAddress = String.Empty;

                        // Prefers the SMTP address over the plain Address. If both are empty, no
                        // Sender is built, and Map's fallback decides whether to fill it.
                        if (!String.IsNullOrEmpty(redemptionISafeItem.Sender.SMTPAddress))
                        {
                            senderEmailAddress = redemptionISafeItem.Sender.SMTPAddress;
                        }
                        else if (!String.IsNullOrEmpty(redemptionISafeItem.Sender.Address))
                        {
                            senderEmailAddress = redemptionISafeItem.Sender.Address;
                        }

                        if (!String.IsNullOrEmpty(senderEmailAddress))
                        {
                            possibleScenarioEmailInformation.Sender = new EmailAddress
                            {
                                Address = senderEmailAddress,
                                DisplayName = redemptionISafeItem.Sender.Name
                            };
                        }
                    }
                }
                catch (Exception exc)
                {
                    possibleScenarioEmailInformation.EmailHeaderSenderException = exc;
                }
            }

            #endregion

            #region map recipients

            if (validateAllHeaders || validateRecipientHeader)
            {
                try
                {
                    // A null or empty collection leaves RecipientEmailAddresses as an empty list.
                    // Any exception from AddRecipients, including its own for unresolvable
                    // recipients, goes to EmailHeaderRecipientsException. Addresses added before
                    // the failing recipient stay in the list.
                    if (redemptionISafeItem.Recipients != null && redemptionISafeItem.Recipients.Count > 0)
                    {
                        AddRecipients(possibleScenarioEmailInformation.RecipientEmailAddresses, redemptionISafeItem.Recipients);
                    }
                }
                catch (Exception exc)
                {
                    possibleScenarioEmailInformation.EmailHeaderRecipientsException = exc;
                }
            }

            #endregion

            // This read is outside any try block, so a failure propagates to Map, where it is
            // logged as fatal and rethrown.
            possibleScenarioEmailInformation.HeadersString = RedemptionSafeItem.GetSafeItemHeadersString(redemptionISafeItem);
            return possibleScenarioEmailInformation;
        }

        /// <summary>
        /// Appends one address per recipient in collection order. It tries the SMTP address from
        /// RedemptionSafeItem first, then an address parsed from AddressEntry.Address, then one
        /// parsed from AddressEntry.Name. It throws when a recipient yields none, which stops the
        /// loop at that recipient.
        /// </summary>
        public static void AddRecipients(List<string> recipientEmailAddresses, SafeRecipients redemptionSafeRecipients)
        {
            if (recipientEmailAddresses == null)
            {
                recipientEmailAddresses = new List<string>();
            }

            foreach (SafeRecipient redemptionSafeRecipient in redemptionSafeRecipients)
            {
                string recipientEmailAddress = RedemptionSafeItem.GetSMTPEmailAddress(redemptionSafeRecipient);

                //  Condition 1: We don't have an SMTP Email Address explicitly.  Look in the AddressEntry.Address property.
                if (string.IsNullOrEmpty(recipientEmailAddress))
                {
                    if (!string.IsNullOrEmpty(redemptionSafeRecipient.AddressEntry.Address))
                    {
                        try
                        {
                            // Parse errors are swallowed here so the display-name attempt below
                            // still runs.
                            recipientEmailAddress = TryFindEmailAddress(redemptionSafeRecipient.AddressEntry.Address);
                        }
                        catch { }
                    }

                    #region Condition 2: AddressEntry.Address did not contain the email address and we couldn't get explicitly. Attempt to find it in the 'Display Name' (aka 'AddressEntry.Name')

                    if (string.IsNullOrEmpty(recipientEmailAddress))
                    {
                        string addressEntryName = string.Empty;

                        try
                        {
                            addressEntryName = redemptionSafeRecipient.AddressEntry.Name;
                        }
                        catch
                        {
                            // Unlike the Address attempt above, any failure from here on ends the
                            // whole recipient loop.
                            throw new Exception("Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.AddRecipients() - attempt to access property redemptionSafeRecipient.AddressEntry.Name resulted in an exception. Cannot determine recipients email address from the email's 'To:' header value.");
                        }

                        if (string.IsNullOrEmpty(addressEntryName))
                        {
                            throw new Exception("Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.AddRecipients() - redemptionSafeRecipient.AddressEntry.Name is blank/null. Cannot determine recipients email address from the email's 'To:' header value.");
                        }

                        try
                        {
                            recipientEmailAddress = TryFindEmailAddress(addressEntryName);
                        }
                        catch
                        {
                            throw new Exception("Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.AddRecipients() - could not determine recipients email address from the email's 'To:' header value.");
                        }

                        //  still didn't find it.
                        if (string.IsNullOrEmpty(recipientEmailAddress))
                        {
                            throw new Exception("Map_OutlookEmailItem_To_PossibleScenarioEmailInformation.AddRecipients(). Failed to find an email address in the email's 'To:' header value.");
                        }
                    }

                    #endregion
                }

                recipientEmailAddresses.Add(recipientEmailAddress);
            }
        }

        #region string helpers

        internal static string TryFindEmailAddress(string value)
        {
            value = value.Replace("\"", "");
            value = value.Trim();

            //  format: we don't surround the string with <> characters.
            if (!value.Contains("<"))
            {
                return CheckForEmailAddress(value);
            }
            else
            {
                if (!value.Contains(">"))
                {
                    return CheckForEmailAddress(value);
                }
                else
                {
                    //  should be true most of the time.
                    if (value.IndexOf("<") < value.IndexOf(">"))
                    {
                        //  beginning of string contains < character:
                        if (value.StartsWith("<"))
                        {
                            //  should be the entire string is an email address.
                            if (value.EndsWith(">"))
                            {
                                value = value.Replace("<", "");
                                value = value.Replace(">", "");
                                value = value.Trim();
                                return CheckForEmailAddress(value);
                            }
                            //  if it doesn't end with > then just split it
                            else
                            {
                                value = value.Split(new char[] { '>' }, StringSplitOptions.RemoveEmptyEntries)[0];
                                value = value.Replace("<", "");
                                value = value.Trim();
                                return CheckForEmailAddress(value);
                            }
                        }
                        else if (value.EndsWith(">"))
                        {
                            string[] splitValues = value.Split(new char[] { '<' }, StringSplitOptions.RemoveEmptyEntries);
                            string displayNameValue = splitValues[0];
                            string emailAddressValue = splitValues[1];

                            emailAddressValue = emailAddressValue.Replace(">", "");
                            emailAddressValue = emailAddressValue.Trim();
                            emailAddressValue = CheckForEmailAddress(emailAddressValue);

                            if (!string.IsNullOrEmpty(emailAddressValue))
                            {
                                return emailAddressValue;
                            }
                            else
                            {
                                // If the bracketed part fails the check, the display-name part is
                                // tried as an address.
                                displayNameValue = displayNameValue.Trim();
                                return CheckForEmailAddress(displayNameValue);
                            }
                        }
                    }
                }
            }

            return CheckForEmailAddress(value);
        }

        /// <summary>
        /// Returns the input unchanged on a match and an empty string otherwise.
        /// </summary>
        private static string CheckForEmailAddress(string value)
        {
            if( EmailRegularExpressionValidator.IsMatch(value) )
            {
                return value;
            }

            return string.Empty;
        }

        #endregion
    }
}
