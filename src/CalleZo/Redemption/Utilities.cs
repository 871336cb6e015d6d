using CalleZo.Common;
using CalleZo.Common.Logging;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Runtime.InteropServices;

namespace CalleZo.Redemption
{
    public static class Utilities
    {
        /// <summary>
        /// Saves the suspicious email as an MSG file using Redemption to the specificed location.
        /// </summary>
        /// <param name="fullFilePathNameToTempMSGFile">The location to save the MSG.</param>
        public static void SaveOutlookEmailItemAsMSGFile(string fullFilePathNameToTempMSGFile)
        {
            global::Redemption._ISafeItem safeItem = null;
            try
            {
                // Using Redemption to save as an MSG file instead of native Outlook AsSaveAs to prevent
                // a Microsoft Outlook modal dialog box from appearing that asks the end user if they want
                // to save an email.
                if (Globals.OutlookMailItem != null)
                {
                    LoggingUtil.LogDebug($"The OutlookEmailItem is a MailItem - creating a Redemption SafeMailItem.");
                    safeItem = RedemptionSafeItem.GetSafeMailItem();
                    safeItem.Item = Globals.OutlookMailItem;
                }
                else
                {
                    LoggingUtil.LogDebug($"The OutlookEmailItem is a MeetingItem - creating a Redemption SafeMeetingItem.");
                    safeItem = RedemptionSafeItem.GetSafeMeetingItem();
                    safeItem.Item = Globals.OutlookMeetingItem;
                }

                // System.Type.Missing leaves the file format to Redemption's default, which is
                // MSG. An existing file at the path may be overwritten, and an invalid path throws
                // after a successful log.
                safeItem.SaveAs(fullFilePathNameToTempMSGFile, System.Type.Missing);
                LoggingUtil.LogDebug($"Successfully saved the OutlookEmailItem as an MSG file to location '{fullFilePathNameToTempMSGFile}'.");
            }
            finally
            {
                if (safeItem != null)
                {
                    // Only the Redemption wrapper is released. The Outlook item stays in Globals
                    // for later use.
                    Marshal.ReleaseComObject(safeItem);
                    safeItem = null;
                }
            }
        }
    }
}
