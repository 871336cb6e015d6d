// Stand-in for Microsoft Outlook, the host application: the Application, its MAPI session with one
// mailbox (the current user and the default folders), the explorer window with its selection and an
// inspector. It implements the interfaces declared in Microsoft/Office/Interop/Outlook/Outlook.cs
// with public members, so calls through the interfaces and through dynamic both reach them.
// A host program builds the world: new Application(name, address, majorVersion), then puts mail
// read by MailFile.Load into folders (Folder.Add) and selects it (Explorer.Select).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Ol = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class Application : Ol.Application
    {
        /// <param name="majorVersion">The Outlook major version reported by Version, e.g. 16.</param>
        /// <param name="exchange">Whether the mailbox is on Exchange: the current user's address
        /// entry is then of type "EX" with a legacy DN and an ExchangeUser.</param>
        public Application(string userName, string smtpAddress, int majorVersion, bool exchange = false)
        {
            Version = majorVersion + ".0.0.0";
            Mailbox = new NameSpace(this, userName, smtpAddress, exchange);
            Explorer = new Explorer(Mailbox.DefaultFolder(Ol.OlDefaultFolders.olFolderInbox));
        }

        public string Version { get; set; }

        /// <summary>The session as the stand-in's own type.</summary>
        public NameSpace Mailbox { get; }

        public Ol.NameSpace Session => Mailbox;

        public Explorer Explorer { get; }

        /// <summary>
        /// Where Send writes each sent item as an RFC 822 file (created on first send).
        /// </summary>
        public string SentFilesFolder { get; set; } = Path.Combine(Path.GetTempPath(), "OutlookStandIn", "Sent");

        public Ol._Explorer ActiveExplorer() => Explorer;

        /// <summary>Only mail items can be created; any other type throws.</summary>
        public dynamic CreateItem(Ol.OlItemType ItemType)
        {
            if (ItemType != Ol.OlItemType.olMailItem)
            {
                throw new COMException("The stand-in creates mail items only.", unchecked((int)0x80004001));
            }
            return new MailItem { Mailbox = Mailbox };
        }

        public Ol.NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new COMException("Only the MAPI namespace exists.", unchecked((int)0x80070057));
            }
            return Mailbox;
        }
    }

    /// <summary>
    /// The session with its single mailbox. The mailbox root (Name and FolderPath from the SMTP
    /// address, web view on, parent the session) is what Outlook shows as Outlook Today; the
    /// default folders sit below it.
    /// </summary>
    public class NameSpace : Ol.NameSpace
    {
        private readonly Dictionary<Ol.OlDefaultFolders, Folder> _folders = new Dictionary<Ol.OlDefaultFolders, Folder>();

        internal NameSpace(Application application, string userName, string smtpAddress, bool exchange)
        {
            Application = application;
            string address = exchange ? "/o=StandIn/ou=Exchange Administrative Group/cn=Recipients/cn=" + smtpAddress.Split('@')[0] : smtpAddress;
            CurrentUser = new Recipient(userName, address, 0, new AddressEntry(userName, address, exchange ? "EX" : "SMTP", smtpAddress));
            Accounts = new Accounts(new Account(smtpAddress));
            Root = new Folder(smtpAddress, this, @"\\" + smtpAddress) { WebViewOn = true };
            foreach (var (folderType, name) in new[] {
                (Ol.OlDefaultFolders.olFolderInbox, "Inbox"), (Ol.OlDefaultFolders.olFolderDeletedItems, "Deleted Items"),
                (Ol.OlDefaultFolders.olFolderJunk, "Junk Email"), (Ol.OlDefaultFolders.olFolderOutbox, "Outbox"),
                (Ol.OlDefaultFolders.olFolderSentMail, "Sent Items"), (Ol.OlDefaultFolders.olFolderDrafts, "Drafts") })
            {
                _folders[folderType] = new Folder(name, Root, Root.FolderPath + @"\" + name);
            }
        }

        public Application Application { get; }

        public Folder Root { get; }

        public Ol.Recipient CurrentUser { get; }

        public Ol.Accounts Accounts { get; }

        /// <summary>The default folder as the stand-in's own type; throws for one the mailbox lacks.</summary>
        public Folder DefaultFolder(Ol.OlDefaultFolders folderType)
        {
            if (!_folders.TryGetValue(folderType, out Folder folder))
            {
                throw new COMException("The mailbox has no folder " + folderType + ".", unchecked((int)0x8004010F));
            }
            return folder;
        }

        public Ol.MAPIFolder GetDefaultFolder(Ol.OlDefaultFolders FolderType) => DefaultFolder(FolderType);

        public bool CompareEntryIDs(string FirstEntryID, string SecondEntryID) =>
            string.Equals(FirstEntryID, SecondEntryID, StringComparison.OrdinalIgnoreCase);
    }

    public class Folder : Ol.Folder
    {
        private readonly Items _items = new Items();

        internal Folder(string name, object parent, string folderPath)
        {
            Name = name;
            Parent = parent;
            FolderPath = folderPath;
            Mailbox = parent as NameSpace ?? ((Folder)parent).Mailbox;
        }

        internal NameSpace Mailbox { get; }

        public string EntryID { get; } = NewEntryID();

        public string Name { get; }

        public string FolderPath { get; }

        public bool WebViewOn { get; set; }

        public int UnReadItemCount => _items.List.Count(item => item.UnRead);

        public dynamic Parent { get; }

        public Ol.Items Items => _items;

        /// <summary>
        /// Puts the item into this folder, taking it out of the folder it was in; returns it.
        /// </summary>
        public Item Add(Item item)
        {
            (item.Parent as Folder)?.Remove(item);
            _items.List.Add(item);
            item.Parent = this;
            item.Mailbox = Mailbox;
            return item;
        }

        internal void Remove(Item item)
        {
            _items.List.Remove(item);
            item.Parent = null;
        }

        internal static string NewEntryID() => "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
    }

    /// <summary>
    /// A folder's items, indexed from 1. Find takes conditions of the form [Property] op 'value'
    /// joined by AND (op = or &gt;=; '' stands for a quote in a value),
    /// compares strings without case and dates as the value parses in the current culture, and
    /// returns the first match or null.
    /// </summary>
    public class Items : Ol.Items
    {
        internal List<Item> List { get; } = new List<Item>();

        public int Count => List.Count;

        public dynamic this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1 || index > List.Count)
                {
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                }
                return List[index - 1];
            }
        }

        public dynamic Find(string Filter)
        {
            var conditions = Regex.Split(Filter, @"\s+AND\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase)
                .Select(ParseCondition).ToList();
            return List.FirstOrDefault(item => conditions.All(condition => condition(item)));
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        private static Func<Item, bool> ParseCondition(string text)
        {
            Match match = Regex.Match(text, @"^\s*\[(\w+)\]\s*(=|>=)\s*'((?:[^']|'')*)'\s*$");
            var property = match.Success ? typeof(Item).GetProperty(match.Groups[1].Value) : null;
            if (property == null)
            {
                throw new COMException("Cannot parse condition. Error at \"" + text + "\".", unchecked((int)0x80020009));
            }
            string op = match.Groups[2].Value;
            string value = match.Groups[3].Value.Replace("''", "'");
            return item =>
            {
                object actual = property.GetValue(item);
                int comparison = actual is DateTime time
                    ? time.CompareTo(DateTime.Parse(value, CultureInfo.CurrentCulture))
                    : string.Compare(Convert.ToString(actual, CultureInfo.CurrentCulture), value, StringComparison.CurrentCultureIgnoreCase);
                return op == "=" ? comparison == 0 : comparison >= 0;
            };
        }
    }

    /// <summary>
    /// The explorer window. Select and SwitchFolder do what a user does; the host reports the
    /// resulting events to the add-in itself.
    /// </summary>
    public class Explorer : Ol._Explorer
    {
        private List<object> _selected = new List<object>();

        internal Explorer(Folder folder)
        {
            CurrentFolder = folder;
        }

        public Ol.MAPIFolder CurrentFolder { get; private set; }

        /// <summary>A new Selection of what is selected now, on every read.</summary>
        public Ol.Selection Selection => new Selection(_selected);

        public string Caption => CurrentFolder.Parent is NameSpace
            ? "Outlook Today - " + CurrentFolder.Name
            : CurrentFolder.Name + " - " + ((Folder)CurrentFolder).Mailbox.Root.Name;

        public void Select(params object[] items)
        {
            _selected = items.ToList();
        }

        /// <summary>Shows the folder and clears the selection.</summary>
        public void SwitchFolder(Folder folder)
        {
            CurrentFolder = folder;
            _selected = new List<object>();
        }
    }

    /// <summary>An item opened in its own window.</summary>
    public class Inspector : Ol._Inspector
    {
        public Inspector(object currentItem)
        {
            CurrentItem = currentItem;
        }

        public dynamic CurrentItem { get; }
    }

    /// <summary>Selected items, indexed from 1; the host may build one for a context menu.</summary>
    public class Selection : Ol.Selection
    {
        private readonly List<object> _items;

        public Selection(IEnumerable<object> items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;

        public dynamic this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1 || index > _items.Count)
                {
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                }
                return _items[index - 1];
            }
        }
    }

    public class Accounts : Ol.Accounts
    {
        private readonly List<Account> _accounts;

        public Accounts(params Account[] accounts)
        {
            _accounts = accounts.ToList();
        }

        public int Count => _accounts.Count;

        public Ol.Account this[object Index] => _accounts[Convert.ToInt32(Index) - 1];
    }

    public class Account : Ol.Account
    {
        public Account(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; }
    }
}
