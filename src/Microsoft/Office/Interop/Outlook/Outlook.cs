/*
 * Declares the Outlook COM interfaces and enums the add-in calls through, each cut down to the
 * members it uses. ComImport and Guid bind an interface to an Outlook IID, and DispId records each
 * member's dispatch ID. Results marked IDispatch come back as dynamic and are bound by name at run
 * time. In a ComImport interface, the declaration order of members sets their vtable slots, so
 * reordering or inserting members changes which slot an early-bound call reaches. Enum values
 * cross to Outlook unchanged and must keep Outlook's numbering.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only the members this program reads are declared; the DispIds tie them to the real
    /// Outlook folder interface.
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface MAPIFolder
    {
        /// <summary>
        /// The post-reporting code passes this, together with an item's parent EntryID, to
        /// NameSpace.CompareEntryIDs to tell whether the item already sits in this folder.
        /// </summary>
        [DispId(61470)]
        string EntryID { [return: MarshalAs(UnmanagedType.BStr)] [DispId(61470)] get; }
        /// <summary>
        /// The post-reporting code calls Find on this collection to locate a tagged item in Deleted
        /// Items.
        /// </summary>
        [DispId(12544)]
        Items Items { [return: MarshalAs(UnmanagedType.Interface)] [DispId(12544)] get; }
        [DispId(12289)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(12289)] get; }
        /// <summary>
        /// FolderPath and WebViewOn carry no DispId, unlike the other members of this interface.
        /// </summary>
        string FolderPath { [return: MarshalAs(UnmanagedType.BStr)] get; }
        bool WebViewOn { get; }
        [DispId(13827)]
        int UnReadItemCount { [DispId(13827)] get; }
        [DispId(61441)]
        dynamic Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
    }

    /// <summary>
    /// The scope GUID and full type name let the runtime treat this enum as equivalent to any other
    /// enum declared with the same pair, so values pass between assemblies that embed it.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlDefaultFolders")]
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderConflicts = 0x13,
        olFolderContacts = 10,
        /// <summary>
        /// Requested by both the move-to-Deleted action and the permanent-delete action.
        /// </summary>
        olFolderDeletedItems = 3,
        olFolderDrafts = 0x10,
        olFolderInbox = 6,
        olFolderJournal = 11,
        /// <summary>
        /// Destination of the move-to-Junk action.
        /// </summary>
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

    /// <summary>
    /// Folder is the coclass interface over MAPIFolder, so it shares MAPIFolder's IID; the add-in
    /// tests a switched-to folder against it.
    /// </summary>
    [ComImport()]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface Folder : MAPIFolder
    {
    }

    /// <summary>
    /// Members returning a variant are declared dynamic, as an embedded interop type presents them,
    /// so that callers can use the result without a cast.
    /// </summary>
    [ComImport()]
    [Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application
    {
        /// <summary>
        /// The NameSpace that gives access to default folders, entry-ID comparison, the current
        /// user and accounts.
        /// </summary>
        [DispId(61451)]
        NameSpace Session { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61451)] get; }
        [DispId(278)]
        string Version { [return: MarshalAs(UnmanagedType.BStr)] [DispId(278)] get; }
        [DispId(273)]
        [return: MarshalAs(UnmanagedType.Interface)]
        _Explorer ActiveExplorer();
        /// <summary>
        /// Takes an OlItemType value, of which only olMailItem is declared here. The result is
        /// dynamic, so its members are bound by name when the caller uses them.
        /// </summary>
        [DispId(266)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic CreateItem([In] OlItemType ItemType);
        [DispId(272)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NameSpace GetNamespace([In] [MarshalAs(UnmanagedType.BStr)] string Type);
    }

    [ComImport()]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace
    {
        [DispId(8449)]
        Recipient CurrentUser { [return: MarshalAs(UnmanagedType.Interface)] [DispId(8449)] get; }
        /// <summary>
        /// The post-reporting code checks the returned folder for null before using it.
        /// </summary>
        [DispId(8459)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
        /// <summary>
        /// Asks Outlook whether the two entry IDs name the same object, instead of comparing the
        /// strings directly. Like NameSpace's last member, it has no DispId.
        /// </summary>
        bool CompareEntryIDs([In] [MarshalAs(UnmanagedType.BStr)] string FirstEntryID, [In] [MarshalAs(UnmanagedType.BStr)] string SecondEntryID);
        Accounts Accounts { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport()]
    [Guid("00063003-0000-0000-C000-000000000046")]
    public interface _Explorer
    {
        /// <summary>
        /// Holds the items currently selected in the explorer window.
        /// </summary>
        [DispId(8801)]
        Selection Selection { [return: MarshalAs(UnmanagedType.Interface)] [DispId(8801)] get; }
    }

    [ComImport()]
    [Guid("00063005-0000-0000-C000-000000000046")]
    public interface _Inspector
    {
        /// <summary>
        /// Typed dynamic, so the open item is used late-bound whatever its kind.
        /// </summary>
        [DispId(8450)]
        dynamic CurrentItem { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(8450)] get; }
    }

    /// <summary>
    /// Indexes start at 1, as in every Outlook collection.
    /// </summary>
    [ComImport()]
    [Guid("00063087-0000-0000-C000-000000000046")]
    public interface Selection
    {
        [DispId(80)]
        int Count { [DispId(80)] get; }
        [DispId(81)]
        dynamic this[[In] object Index] { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(81)] get; }
    }

    /// <summary>
    /// Extending IEnumerable lets callers walk the collection with foreach.
    /// </summary>
    [ComImport()]
    [Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items : System.Collections.IEnumerable
    {
        [DispId(80)]
        int Count { [DispId(80)] get; }
        [DispId(81)]
        dynamic this[[In] object Index] { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(81)] get; }
        /// <summary>
        /// Takes a filter of bracketed property names compared with quoted values and joined by
        /// AND. It returns the first match, or null when nothing matches.
        /// </summary>
        [DispId(98)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Find([In] [MarshalAs(UnmanagedType.BStr)] string Filter);
    }

    [ComImport()]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface _MailItem
    {
        /// <summary>
        /// _MailItem and _MeetingItem share the same DispIds for Parent, MessageClass, Subject,
        /// LastModificationTime, Save, Delete and Move.
        /// </summary>
        [DispId(61441)]
        dynamic Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
        /// <summary>
        /// Settable. The permanent-delete step writes a unique value here and then calls Save, so
        /// it can find the item again after the item moves.
        /// </summary>
        [DispId(26)]
        string MessageClass { [return: MarshalAs(UnmanagedType.BStr)] [DispId(26)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(26)] set; }
        [DispId(55)]
        string Subject { [return: MarshalAs(UnmanagedType.BStr)] [DispId(55)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(55)] set; }
        [DispId(37120)]
        string Body { [return: MarshalAs(UnmanagedType.BStr)] [DispId(37120)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(37120)] set; }
        [DispId(3588)]
        string To { [return: MarshalAs(UnmanagedType.BStr)] [DispId(3588)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(3588)] set; }
        /// <summary>
        /// Read-only. It changes when the item is saved, which is why the post-reporting code reads
        /// it after Save.
        /// </summary>
        [DispId(12296)]
        System.DateTime LastModificationTime { [DispId(12296)] get; }
        /// <summary>
        /// When true, no copy of the item is kept after it is sent.
        /// </summary>
        [DispId(3585)]
        bool DeleteAfterSubmit { [DispId(3585)] get; [param: In] [DispId(3585)] set; }
        [DispId(63508)]
        Recipients Recipients { [return: MarshalAs(UnmanagedType.Interface)] [DispId(63508)] get; }
        [DispId(63509)]
        Attachments Attachments { [return: MarshalAs(UnmanagedType.Interface)] [DispId(63509)] get; }
        [DispId(61512)]
        void Save();
        [DispId(61514)]
        void Delete();
        /// <summary>
        /// Returns the moved item; the post-reporting code discards this result.
        /// </summary>
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Move([In] [MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [DispId(61557)]
        void Send();
    }

    /// <summary>
    /// The coclass interface; the Redemption wrapper checks an item against it before sending.
    /// </summary>
    [ComImport()]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// Declares only the meeting-item members that match the mail-item ones used by the
    /// post-reporting code.
    /// </summary>
    [ComImport()]
    [Guid("00063062-0000-0000-C000-000000000046")]
    public interface _MeetingItem
    {
        [DispId(61441)]
        dynamic Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
        [DispId(26)]
        string MessageClass { [return: MarshalAs(UnmanagedType.BStr)] [DispId(26)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(26)] set; }
        [DispId(55)]
        string Subject { [return: MarshalAs(UnmanagedType.BStr)] [DispId(55)] get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] [DispId(55)] set; }
        [DispId(12296)]
        System.DateTime LastModificationTime { [DispId(12296)] get; }
        [DispId(61512)]
        void Save();
        [DispId(61514)]
        void Delete();
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Move([In] [MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
    }

    [ComImport()]
    [Guid("00063062-0000-0000-C000-000000000046")]
    public interface MeetingItem : _MeetingItem
    {
    }

    [ComImport()]
    [Guid("0006303B-0000-0000-C000-000000000046")]
    public interface Recipients
    {
        /// <summary>
        /// Returns true only when every recipient in the collection resolved to an address entry.
        /// </summary>
        [DispId(126)]
        bool ResolveAll();
    }

    [ComImport()]
    [Guid("00063045-0000-0000-C000-000000000046")]
    public interface Recipient
    {
        [DispId(12289)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(12289)] get; }
        /// <summary>
        /// The address record behind this recipient, giving its address, address type and possible
        /// Exchange user.
        /// </summary>
        [DispId(121)]
        AddressEntry AddressEntry { [return: MarshalAs(UnmanagedType.Interface)] [DispId(121)] get; }
    }

    /// <summary>
    /// Type is the address type: "EX" for an Exchange user, "SMTP" for an internet address.
    /// </summary>
    [ComImport()]
    [Guid("0006304B-0000-0000-C000-000000000046")]
    public interface AddressEntry
    {
        [DispId(12291)]
        string Address { [return: MarshalAs(UnmanagedType.BStr)] [DispId(12291)] get; }
        [DispId(12290)]
        string Type { [return: MarshalAs(UnmanagedType.BStr)] [DispId(12290)] get; }
        /// <summary>
        /// Null when the entry is not an Exchange user.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeUser GetExchangeUser();
    }

    /// <summary>
    /// ExchangeUser, Accounts and Account carry no IID here: only the stand-in implements them in
    /// this build. Against real Outlook they need the IIDs from Outlook's type library.
    /// </summary>
    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Accounts
    {
        /// <summary>
        /// Count and the object-typed indexer follow the same pattern as Items and Selection.
        /// </summary>
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Account
    {
        /// <summary>
        /// The account's SMTP address as a plain string.
        /// </summary>
        string SmtpAddress { get; }
    }

    [ComImport()]
    [Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments
    {
        /// <summary>
        /// Source is a file path (olByValue) or an Outlook item (olEmbeddeditem).
        /// </summary>
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In] object Source, [In] [Optional] object Type, [In] [Optional] object Position, [In] [Optional] object DisplayName);
    }

    /// <summary>
    /// No members are declared, so an Attachment returned by Attachments.Add can only be held or
    /// released.
    /// </summary>
    [ComImport()]
    [Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
    }

    /// <summary>
    /// Only a part of Outlook's object classes; the add-in accepts olMail and olMeetingRequest.
    /// </summary>
    public enum OlObjectClass
    {
        /// <summary>
        /// These values must equal what Outlook reports as an item's Class for a mail item and for
        /// a meeting request.
        /// </summary>
        olMail = 43,
        olMeetingRequest = 53
    }

    public enum OlItemType
    {
        /// <summary>
        /// The only item type declared, and the value passed to Application.CreateItem.
        /// </summary>
        olMailItem = 0
    }

    public enum OlAttachmentType
    {
        /// <summary>
        /// Passed as the Type argument of Attachments.Add; the numbers must keep Outlook's values.
        /// </summary>
        olByValue = 1,
        olEmbeddeditem = 5
    }
}
