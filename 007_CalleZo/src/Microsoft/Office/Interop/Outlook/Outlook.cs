namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only the two members this program reads are declared; the DispIds tie them to the real
    /// Outlook folder interface.
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface MAPIFolder
    {
        [DispId(61470)]
        string EntryID { [return: MarshalAs(UnmanagedType.BStr)] [DispId(61470)] get; }
        [DispId(12544)]
        Items Items { [return: MarshalAs(UnmanagedType.Interface)] [DispId(12544)] get; }
    }

    /// <summary>
    /// The values must stay equal to Outlook's own constants, as GetDefaultFolder receives them
    /// unchanged; 3 is Deleted Items and 0x17 is Junk.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlDefaultFolders")]
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderConflicts = 0x13,
        olFolderContacts = 10,
        olFolderDeletedItems = 3,
        olFolderDrafts = 0x10,
        olFolderInbox = 6,
        olFolderJournal = 11,
        olFolderJunk = 0x17,
        olFolderLocalFailures = 0x15,
        olFolderManagedEmail = 0x1d,
        olFolderNotes = 12,
        olFolderOutbox = 4,
        olFolderRssFeeds = 0x19,
        olFolderSentMail = 5,
        olFolderServerFailures = 0x16,
        olFolderSuggestedContacts = 30,
        olFolderSyncIssues = 20,
        olFolderTasks = 13,
        olFolderToDo = 0x1c,
        olPublicFoldersAllPublicFolders = 0x12
    }
}
