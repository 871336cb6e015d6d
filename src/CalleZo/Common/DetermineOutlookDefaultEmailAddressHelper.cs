using System;
using System.Text;

using CalleZo.Common.RegularExpressions;
using CalleZo.Common.Utilities;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace CalleZo.Common
{
    /// <summary>
    /// Finds the SMTP address of the Outlook profile's default user. It runs before logging is set
    /// up, so it logs nothing itself and reports through processingMessages instead.
    /// </summary>
    public static class DetermineOutlookDefaultEmailAddressHelper
    {
        /// <summary>
        /// Tries the session's current user first and then its accounts, and returns the first
        /// valid SMTP address, or an empty string when no way gives one.
        /// </summary>
        /// <param name="session">The Outlook session (NameSpace).</param>
        /// <param name="processingMessages">Which ways failed and why, and which way succeeded.</param>
        public static string GetOutlookDefaultEmailAddress(Outlook.NameSpace session, out string processingMessages)
        {
            StringBuilder messages = new StringBuilder();
            string address = string.Empty;

            if (session == null)
            {
                messages.AppendLine("The Outlook session is null, so the default email address cannot be determined.");
            }
            else if (!TryWay("Session.CurrentUser.AddressEntry", () => GetAddressFromCurrentUser(session), messages, out address))
            {
                TryWay("Session.Accounts", () => GetAddressFromAccounts(session), messages, out address);
            }

            processingMessages = messages.ToString();
            return address;
        }

        #region Private methods

        /// <summary>
        /// Runs one way and accepts its result only when it is a valid SMTP address; the outcome
        /// is added to messages and exceptions are caught.
        /// </summary>
        private static bool TryWay(string way, Func<string> getAddress, StringBuilder messages, out string address)
        {
            address = string.Empty;
            try
            {
                string candidate = getAddress();
                if (string.IsNullOrEmpty(candidate) || !ReporterRegEx.IsDataValid<EmailRegEx>(candidate))
                {
                    messages.AppendLine($"{way}: gave no valid SMTP address.");
                    return false;
                }

                address = candidate;
                messages.AppendLine($"{way}: the default email address was determined.");
                return true;
            }
            catch (Exception exception)
            {
                messages.AppendLine($"{way}: failed with {exception.GetType().Name}: {exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// An SMTP address entry holds the address itself; an Exchange entry is asked for its
        /// Exchange user's primary SMTP address.
        /// </summary>
        private static string GetAddressFromCurrentUser(Outlook.NameSpace session)
        {
            Outlook.Recipient currentUser = null;
            Outlook.AddressEntry addressEntry = null;
            Outlook.ExchangeUser exchangeUser = null;
            try
            {
                currentUser = session.CurrentUser;
                addressEntry = currentUser?.AddressEntry;
                if (addressEntry == null)
                {
                    throw new Exception("the current user has no AddressEntry.");
                }

                switch (addressEntry.Type)
                {
                    case "SMTP":
                        return addressEntry.Address;
                    case "EX":
                        exchangeUser = addressEntry.GetExchangeUser();
                        if (exchangeUser == null)
                        {
                            throw new Exception("GetExchangeUser() returned null.");
                        }
                        return exchangeUser.PrimarySmtpAddress;
                    default:
                        throw new Exception($"AddressEntry.Type '{addressEntry.Type}' is neither 'SMTP' nor 'EX'.");
                }
            }
            finally
            {
                ComUtilities.ReleaseComObject(exchangeUser);
                ComUtilities.ReleaseComObject(addressEntry);
                ComUtilities.ReleaseComObject(currentUser);
            }
        }

        /// <summary>
        /// The first account (1-based collection) with a valid SMTP address.
        /// </summary>
        private static string GetAddressFromAccounts(Outlook.NameSpace session)
        {
            Outlook.Accounts accounts = null;
            try
            {
                accounts = session.Accounts;
                int count = accounts == null ? 0 : accounts.Count;
                for (int i = 1; i <= count; i++)
                {
                    Outlook.Account account = accounts[i];
                    try
                    {
                        string smtpAddress = account.SmtpAddress;
                        if (!string.IsNullOrEmpty(smtpAddress) && ReporterRegEx.IsDataValid<EmailRegEx>(smtpAddress))
                        {
                            return smtpAddress;
                        }
                    }
                    finally
                    {
                        ComUtilities.ReleaseComObject(account);
                    }
                }

                throw new Exception($"none of the {count} accounts has a valid SmtpAddress.");
            }
            finally
            {
                ComUtilities.ReleaseComObject(accounts);
            }
        }

        #endregion
    }
}
