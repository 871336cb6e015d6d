/*
 * Builds a SuspiciousEmailInformation from the current Outlook item in Globals by wrapping it in a
 * Redemption safe item, using the mail item when set and the meeting item otherwise. The shared
 * mapper reads attachments, plain body, headers, parent folder name and subject, and the
 * type-specific mapper then adds the HTML body. No settings gate any of these reads. Both bodies
 * are best-effort, while failures elsewhere are logged as fatal and rethrown. The wrapper is
 * released in a finally block whether mapping succeeds or throws.
 */
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.Utilities;
using Redemption;
using System;
using System.Collections.Generic;

namespace CalleZo.Redemption
{
    public static class Map_OutlookEmailItem_To_SuspiciousEmailInformation
    {
        private const int PR_SUBJECT_W = 0x0037001F;

        public static SuspiciousEmailInformation Map()
        {
            if (Globals.OutlookMailItem != null)
            {
                SafeMailItem redemptionSafeMailItem = RedemptionSafeItem.GetSafeMailItem();
                redemptionSafeMailItem.Item = Globals.OutlookMailItem;

                try
                {
                    return Map_RedemptionSafeMailItem(redemptionSafeMailItem);
                }
                catch (Exception exc)
                {
                    LoggingUtil.LogFatal("An exception occurred in call to Map_RedemptionSafeMailItem().", exc);
                    throw;
                }
                finally
                {
                    // The returned information holds copies only, so the wrapper is released.
                    ComUtilities.ReleaseComObject(redemptionSafeMailItem);
                }
            }
            else
            {
                // This branch runs whenever OutlookMailItem is null, without a separate check of
                // OutlookMeetingItem.
                SafeMeetingItem redemptionSafeMeetingItem = RedemptionSafeItem.GetSafeMeetingItem();
                redemptionSafeMeetingItem.Item = Globals.OutlookMeetingItem;

                try
                {
                    return Map_RedemptionSafeMeetingItem(redemptionSafeMeetingItem);
                }
                catch (Exception exc)
                {
                    LoggingUtil.LogFatal("An exception occurred in call to Map_RedemptionSafeMeetingItem().", exc);
                    throw;
                }
                finally
                {
                    // The returned information holds copies only, so the wrapper is released.
                    ComUtilities.ReleaseComObject(redemptionSafeMeetingItem);
                }
            }
        }

        private static SuspiciousEmailInformation Map_RedemptionSafeMailItem(SafeMailItem redemptionSafeMailItem)
        {
            LoggingUtil.LogDebug("Entering Map_OutlookEmailItem_To_SuspiciousEmailInformation.Map_RedemptionSafeMailItem().");

            SuspiciousEmailInformation suspiciousEmailInformation = null;

            try
            {
                suspiciousEmailInformation = Map_RedemptionISafeItem(redemptionSafeMailItem);
                
                // A failing HTMLBody read is ignored, leaving HTMLBody unset while the rest of the
                // mapping is kept.
                try
                {
                    suspiciousEmailInformation.HTMLBody = redemptionSafeMailItem.HTMLBody;
                }
                catch { }
            }
            catch (Exception exc)
            {
                LoggingUtil.LogFatal("An exception was encountered while attempting map a redemptionSafeMailItem to a SuspiciousEmailInformation object.", exc);
                throw;
            }
            
            return suspiciousEmailInformation;
        }

        private static SuspiciousEmailInformation Map_RedemptionSafeMeetingItem(SafeMeetingItem redemptionSafeMeetingItem)
        {
            LoggingUtil.LogDebug("Entering Map_OutlookEmailItem_To_SuspiciousEmailInformation.Map_RedemptionSafeMeetingItem().");

            SuspiciousEmailInformation suspiciousEmailInformation = null;

            try
            {
                suspiciousEmailInformation = Map_RedemptionISafeItem(redemptionSafeMeetingItem);
                
                try
                {
                    suspiciousEmailInformation.HTMLBody = redemptionSafeMeetingItem.HTMLBody;
                }
                catch { }
            }
            catch (Exception exc)
            {
                LoggingUtil.LogFatal("An exception was encountered while attempting map a redemptionSafeMeetingItem to a SuspiciousEmailInformation object.", exc);
                throw;
            }

            return suspiciousEmailInformation;
        }

        private static SuspiciousEmailInformation Map_RedemptionISafeItem(_ISafeItem redemptionISafeItem)
        {
            LoggingUtil.LogDebug("Entering Map_OutlookEmailItem_To_SuspiciousEmailInformation.Map_RedemptionISafeItem()");

            SuspiciousEmailInformation suspiciousEmailInformation = new SuspiciousEmailInformation();

            #region map attachments

            // Attachments are mapped outside any try block, so an error reading one aborts the
            // whole mapping.
            if (redemptionISafeItem.Attachments != null && redemptionISafeItem.Attachments.Count > 0)
            {
                AddAttachments(suspiciousEmailInformation.Attachments, redemptionISafeItem.Attachments);
            }

            #endregion

            #region plain text body mapping

            // Body errors are swallowed so the headers, folder and subject reads below still run.
            try
            {
                suspiciousEmailInformation.PlainTextBody = redemptionISafeItem.Body;
            }
            catch {}

            #endregion

            suspiciousEmailInformation.HeadersString = RedemptionSafeItem.GetSafeItemHeadersString(redemptionISafeItem);

            suspiciousEmailInformation.ParentFolder = GetEmailParentFolderName(redemptionISafeItem);

            // Read without a guard, so a failure here is logged and rethrown by the calling mapper
            // rather than stored on the result.
            suspiciousEmailInformation.Subject = redemptionISafeItem[PR_SUBJECT_W];

            return suspiciousEmailInformation;
        }

        /// <summary>
        ///     Add Attachments to the list of attachment objects.
        /// </summary>
        /// <param name="attachments"></param>
        /// <param name="redemptionISafeItemAttachments"></param>
        private static void AddAttachments(List<Common.Attachment> attachments, global::Redemption.Attachments redemptionISafeItemAttachments)
        {
            if (attachments == null)
            {
                attachments = new List<Common.Attachment>();
            }

            // Each attachment's content from AsArray is copied along with its file name, in
            // collection order.
            foreach (global::Redemption.Attachment redemptionAttachment in redemptionISafeItemAttachments)
            {
                Common.Attachment commonAttachment = new Common.Attachment
                {
                    MimeContent = redemptionAttachment.AsArray,
                    Name = redemptionAttachment.FileName
                };
                attachments.Add(commonAttachment);
            }
        }

        private static string GetEmailParentFolderName(_ISafeItem redemptionISafeItem)
        {
            LoggingUtil.LogDebug("Entering Map_OutlookEmailItem_To_SuspiciousEmailInformation.GetEmailParentFolderName()");

            try
            {
                // The as-cast yields null when Parent is not a MAPIFolder. Reading Name then
                // throws NullReferenceException, which is logged and rethrown like any other
                // failure here.
                return (redemptionISafeItem.Item.Parent as Microsoft.Office.Interop.Outlook.MAPIFolder).Name;
            }
            catch (Exception exc)
            {
                LoggingUtil.LogFatal("An exception was encountered in Map_OutlookEmailItem_To_SuspiciousEmailInformation.GetEmailParentFolderName() while attempting to map an Email folder from an _ISafeItem instance.", exc);
                throw;
            }
        }
    }
}
