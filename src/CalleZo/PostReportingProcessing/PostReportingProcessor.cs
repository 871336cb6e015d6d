/*
 * Carries out the configured follow-up on the Outlook item held in Globals after it has been
 * reported: nothing, a move to Deleted Items, a move to Junk E-Mail, or a permanent delete.
 * DoConfiguredAction reads the action from ConfigurationManager and sends it to MoveMailItem or
 * PermanentlyDeleteMailItem. Both act on Globals.OutlookMailItem when it is set and on
 * Globals.OutlookMeetingItem otherwise. A move refused with the GSSMO error is passed to
 * HandleGSSMOAccountPRAMoveException. Permanent deletion takes two steps: tag the item and delete
 * it so it lands in Deleted Items, then find it there by that tag and delete it again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using CalleZo.ConfigurationManagement;
using CalleZo.Common;
using CalleZo.Common.Utilities;
using CalleZo.Common.Logging;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace CalleZo.PostReportingProcessing
{
  public class PostReportingProcessor
  {
    /// <summary>
    /// IsGSSMOException requires both this HResult and the message fragment below before a failed
    /// move is treated as the GSSMO case.
    /// </summary>
    internal const int HResultForMoveFailureWhenUsingGSSMO = -2147221246;
    internal const string PartialExceptionMessageForMoveFailureWhenUsingGSSMO = "service provider does not support";

    #region Private properties
    /// <summary>
    /// Read from configuration on every access, so DoConfiguredAction and
    /// HandleGSSMOAccountPRAMoveException each see the setting as it stands when they run.
    /// </summary>
    private PostReportingAction ConfiguredPostReportingAction
    {
      get
      {
        return ConfigurationManager.Instance.Settings.PostReportingAction;
      }
    }

    /// <summary>
    /// Parent is late-bound, so EntryID is looked up by name at run time. The mail item is used
    /// when both globals are set, and at least one of them must be non-null.
    /// </summary>
    private string MailItemParentFolderEntryID
    {
      get
      {
        if(Globals.OutlookMailItem != null)
          return Globals.OutlookMailItem.Parent.EntryID;
        else
          return Globals.OutlookMeetingItem.Parent.EntryID;
      }
    }
    #endregion

    #region Public methods
    public void DoConfiguredAction()
    {
      // None is handled before the switch because the switch has no None case, and it would
      // otherwise reach default and throw.
      if(ConfiguredPostReportingAction == PostReportingAction.None)
        return;

      switch(ConfiguredPostReportingAction)
      {
        case PostReportingAction.DeleteCurrentMailItem:
          // The context string only labels log messages; the enum value alone chooses the
          // destination folder.
          MoveMailItem("Deleted", Outlook.OlDefaultFolders.olFolderDeletedItems);
          break;
        case PostReportingAction.MoveCurrentMailItemToJunkMailFolder:
          MoveMailItem("Junk E-Mail", Outlook.OlDefaultFolders.olFolderJunk);
          break;
        case PostReportingAction.PermanentlyDeleteMailItem:
          PermanentlyDeleteMailItem();
          break;
        default:
          throw new Exception(string.Format("Unrecognized ConfiguredPostReportingAction in " +
            "PostReportingProcessor.DoConfiguredAction(). PostReportingAction = '{0}'",
            ConfigurationManager.Instance.Settings.PostReportingAction));
      }
    }
    #endregion

    #region Private methods
    private void MoveMailItem(string context, Outlook.OlDefaultFolders destinationFolder)
    {
      Outlook.MAPIFolder toFolder = null;

      LoggingUtil.LogDebug($"PostReportingProcessor.MoveMailItem() invoked. context = '{context}'");

      try
      {
        toFolder = Globals.OutlookApplication.Session.GetDefaultFolder(destinationFolder);

        if(toFolder == null)
        {
          LoggingUtil.LogError($"The attempt to get the {context} items folder returned null. Move of " +
            $"email item to {context} mail folder cannot proceed.");
          return;
        }

        // CompareEntryIDs asks the store whether the two IDs name the same folder, rather than
        // comparing the strings. A match ends the method with nothing moved.
        if(Globals.OutlookApplication.Session.CompareEntryIDs(MailItemParentFolderEntryID, toFolder.EntryID))
        {
          LoggingUtil.LogDebug($"Skipping post reporting action to move email to {context} folder because it " +
            $"is already in the {context} folder.");
          return;
        }

        // Move failures have their own handlers, so a GSSMO refusal can be redirected while any
        // other error is logged and the item stays where it is.
        try
        {
          if(Globals.OutlookMailItem != null)
            Globals.OutlookMailItem.Move(toFolder);
          else
            Globals.OutlookMeetingItem.Move(toFolder);

          LoggingUtil.LogDebug($"Successfully moved the mail item to {context} folder.");
        }
        catch(COMException comException)
        {
          if(IsGSSMOException(comException))
          {
            HandleGSSMOAccountPRAMoveException();
            // Returning here skips the generic COMException log, because the GSSMO handler writes
            // its own message.
            return;
          }

          LoggingUtil.LogException(comException, $"A COMException occurred trying to move the Outlook item to the " +
            $"{context} items folder");
        }
        catch(Exception ex)
        {
          LoggingUtil.LogException(ex, $"An exception occurred trying to move the Outlook item to the " +
            $"{context} items folder");
        }
      }
      catch(Exception ex)
      {
        // Catches failures from GetDefaultFolder, the parent-folder lookup and CompareEntryIDs,
        // which happen outside the inner move handler.
        LoggingUtil.LogException(ex, $"An exception occurred in PostReportingProcessor." +
          $"MoveMailItem() with context = '{context}'.");
      }
      finally
      {
        toFolder.ReleaseComObject();
      }
    }

    internal bool IsGSSMOException(COMException comException)
    {
      // The message test is case-insensitive. For example, "Service Provider Does Not Support"
      // with the matching HResult gives true, and the same text with any other HResult gives
      // false.
      if(comException.HResult == HResultForMoveFailureWhenUsingGSSMO &&
         comException.Message.ToLower().Contains(PartialExceptionMessageForMoveFailureWhenUsingGSSMO.ToLower()))
        return true;

      return false;
    }

    private void HandleGSSMOAccountPRAMoveException()
    {
      // MoveMailItem is called only for the Delete and Junk actions, so the else branch stands for
      // Junk. For Delete, the item is deleted directly instead of moved, which places it in
      // Deleted Items. For Junk, only an error is logged.
      if(ConfiguredPostReportingAction == PostReportingAction.DeleteCurrentMailItem)
      {
        try
        {
          LoggingUtil.LogDebug("The account has been identified as a G-Suite Sync for Microsoft Outlook account. The Delete" +
            " Post Reporting Action will be processed accordingly.");

          if(Globals.OutlookMailItem != null)
            Globals.OutlookMailItem.Delete();
          else
            Globals.OutlookMeetingItem.Delete();
        }
        catch(Exception ex)
        {
          LoggingUtil.LogException(ex, "After is was determined this email account is a G-Suite Sync for Microsoft " +
            "Outlook account, an exception occurred trying to delete the Outlook item " +
            "per the configured Post Reporting Action of 1 - " +
            "Move to Delete Items. " +
            "The mail item will not be deleted.");
        }
      }
      else
        LoggingUtil.LogError("PostReportingProcessor " +
          "The currently configured Post Reporting Action is " +
          "2 -" +
          " Move to Junk Mail. However, the email account is a" +
          " G Suite Sync for Microsoft Outlook, which does not support moving mail items to the Junk e-mail folder. The" +
          " mail item will not be moved.");
    }

    private void PermanentlyDeleteMailItem()
    {
      LoggingUtil.LogDebug($"PostReportingProcessor.PermanentlyDeleteMailItem() invoked.");

      Outlook.MAPIFolder deletedItemsFolder = null;

      try
      {
        deletedItemsFolder = Globals.OutlookApplication.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems);

        if(deletedItemsFolder == null)
        {
          LoggingUtil.LogError($"The attempt to get the Delete items folder returned null. Cannot permanently delete " +
            $"the Outlook item.");
          return;
        }

        // The item is already in Deleted Items, so a single Delete removes it permanently and no
        // search is needed.
        if(Globals.OutlookApplication.Session.CompareEntryIDs(MailItemParentFolderEntryID, deletedItemsFolder.EntryID))
        {
          if(Globals.OutlookMailItem != null)
            Globals.OutlookMailItem.Delete();
          else
            Globals.OutlookMeetingItem.Delete();

          return;
        }

        string subject = string.Empty;
        string lastModificationTime = string.Empty;
        // A fresh GUID in "N" form (32 hex digits, no hyphens) plus the suffix gives a
        // MessageClass that lets the second step find this particular item once it has moved.
        var movedItemMessageClassValue = Guid.NewGuid().ToString("N") + "PERMADELETE";

        if(Globals.OutlookMailItem != null)
        {
          subject = Globals.OutlookMailItem.Subject;
          Globals.OutlookMailItem.MessageClass = movedItemMessageClassValue;
          // Save comes before the timestamp read and Delete, so the new MessageClass is stored and
          // LastModificationTime reflects that save.
          Globals.OutlookMailItem.Save();
          // Format "g" is short date and time without seconds, so a save at 10:15:42 is written
          // with 10:15. That makes the >= test in the filter still match the item.
          lastModificationTime = Globals.OutlookMailItem.LastModificationTime.ToString("g");
          // Delete on an item outside Deleted Items moves it there, which is where
          // DeleteOutlookItemFromDeletedItemsFolder searches.
          Globals.OutlookMailItem.Delete();
        }
        else
        {
          subject = Globals.OutlookMeetingItem.Subject;
          Globals.OutlookMeetingItem.MessageClass = movedItemMessageClassValue;
          Globals.OutlookMeetingItem.Save();
          lastModificationTime = Globals.OutlookMeetingItem.LastModificationTime.ToString("g");
          Globals.OutlookMeetingItem.Delete();
        }

        DeleteOutlookItemFromDeletedItemsFolder(subject, lastModificationTime,
          movedItemMessageClassValue, deletedItemsFolder);
      }
      catch(Exception ex)
      {
        LoggingUtil.LogException(ex, "An exception occurred in PostReportingProcessor." +
          "PermanentlyDeleteMailItem().");
      }
      finally
      {
        deletedItemsFolder.ReleaseComObject();
      }
    }

    /// <summary>
    /// Second step of permanent deletion: locates the tagged item in Deleted Items with Items.Find
    /// and deletes it from there. Every failure is logged and ends the attempt, leaving the item in
    /// Deleted Items.
    /// </summary>
    private void DeleteOutlookItemFromDeletedItemsFolder(string subject, string lastModificationTime,
      string movedItemMessageClassValue, Outlook.MAPIFolder deletedItemsFolder)
    {
      dynamic deletedOutlookItem = null;

      try
      {
        var sb = new StringBuilder();
        // The filter joins three bracketed property tests with AND. The unique MessageClass does
        // most of the matching, and Subject and LastModificationTime narrow it further.
        sb.Append("[MessageClass] = '" + movedItemMessageClassValue + "'");
        sb.Append(" AND ");
        // Single quotes are doubled so the subject cannot end the quoted value early; "Bob's"
        // becomes 'Bob''s'. A null subject becomes an empty string.
        sb.Append("[Subject] = '" + (subject ?? string.Empty).Replace("'", "''") + "'");
        sb.Append(" AND ");
        sb.Append("[LastModificationTime] >= '" + lastModificationTime + "'");

        try
        {
          // Find returns the first matching item, or null when none matches.
          deletedOutlookItem = deletedItemsFolder.Items.Find(sb.ToString());

          if(deletedOutlookItem == null)
          {
            LoggingUtil.LogError($"Failed to find the deletedOutlookItem in Deleted items for permanent deletion " +
              $"using search criteria '{sb.ToString()}'. There is nothing more we can do with this item - it cannot be " +
              $"permanently deleted. For reference, its subject is '{subject}'.");
            return;
          }
        }
        catch(Exception ex)
        {
          LoggingUtil.LogException(ex, $"An exception occurred trying to find the email/meeting item in Deleted items " +
            $"for permanent deletion using search criteria '{sb.ToString()}'. There is nothing more we can do with " +
            $"this item - it cannot be permanently deleted. For reference, its subject is '{subject}'.");
          return;
        }

        try
        {
          // Deleting an item that is already in Deleted Items removes it permanently.
          deletedOutlookItem.Delete();
          LoggingUtil.LogDebug($"Successfully permanently deleted Outlook item with subject = '{subject}'");
        }
        catch(Exception ex)
        {
          LoggingUtil.LogException(ex, $"An exception occurred trying to permanently delete the moved outlook item. For" +
            $" reference, its subject is '{subject}'.");
        }
      }
      finally
      {
        // This finally runs on every path, including the early returns after a failed or empty
        // Find.
        ComUtilities.ReleaseComObject(deletedOutlookItem);
      }
    }
    #endregion
  }
}
