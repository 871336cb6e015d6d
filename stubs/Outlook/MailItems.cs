// Stand-in for Microsoft Outlook's items: mail items and meeting requests with their recipients,
// address entries and attachments, and MailFile, which reads and writes them as RFC 822 text files
// (header lines, a blank line, the body). An item's MAPIOBJECT, handed to Redemption, gives the two
// MAPI properties the code reads by tag: the subject and the internet headers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Ol = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>
    /// What mail items and meeting requests share. Save puts an item that is in no folder into
    /// Drafts; Delete moves it to Deleted Items, or removes it for good when it is there already;
    /// Move returns the item, now in the destination folder; Send writes it into
    /// Application.SentFilesFolder and puts it into Sent Items (nowhere when DeleteAfterSubmit).
    /// </summary>
    public abstract class Item
    {
        protected Item(Ol.OlObjectClass objectClass, string messageClass)
        {
            Class = objectClass;
            MessageClass = messageClass;
            RecipientList = new Recipients();
            AttachmentList = new Attachments();
            PropertyAccessor = new PropertyAccessor(GetProperty);
        }

        internal NameSpace Mailbox { get; set; }

        /// <summary>The message as read from its file; null for an item created here.</summary>
        internal string Original { get; set; }

        public Ol.OlObjectClass Class { get; }

        public dynamic Parent { get; internal set; }

        public string MessageClass { get; set; }

        public string Subject { get; set; } = string.Empty;

        public string Body { get; set; } = string.Empty;

        public string HTMLBody { get; set; } = string.Empty;

        /// <summary>The names of the To recipients; setting it replaces them.</summary>
        public string To
        {
            get => string.Join("; ", RecipientList.List.Where(r => r.Type == 1).Select(r => r.Name));
            set
            {
                RecipientList.List.RemoveAll(r => r.Type == 1);
                foreach (string name in (value ?? string.Empty).Split(';').Where(n => n.Trim().Length > 0))
                {
                    RecipientList.Add(name.Trim());
                }
            }
        }

        public AddressEntry Sender { get; set; }

        /// <summary>The internet headers the item arrived with; null for an item created here.</summary>
        public string Headers { get; set; }

        public DateTime LastModificationTime { get; private set; } = DateTime.Now;

        public bool UnRead { get; set; }

        public bool DeleteAfterSubmit { get; set; }

        public Ol.Recipients Recipients => RecipientList;

        public Ol.Attachments Attachments => AttachmentList;

        internal Recipients RecipientList { get; }

        internal Attachments AttachmentList { get; }

        public PropertyAccessor PropertyAccessor { get; }

        public object MAPIOBJECT => PropertyAccessor;

        public void Save()
        {
            if (Parent == null)
            {
                Mailbox.DefaultFolder(Ol.OlDefaultFolders.olFolderDrafts).Add(this);
            }
            LastModificationTime = DateTime.Now;
        }

        public void Delete()
        {
            Folder deletedItems = Mailbox?.DefaultFolder(Ol.OlDefaultFolders.olFolderDeletedItems);
            if (Parent == null || Parent == deletedItems)
            {
                (Parent as Folder)?.Remove(this);
            }
            else
            {
                deletedItems.Add(this);
            }
        }

        public dynamic Move(Ol.MAPIFolder DestFldr) => ((Folder)DestFldr).Add(this);

        public void Send()
        {
            if (RecipientList.List.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", unchecked((int)0x80004005));
            }
            if (!Recipients.ResolveAll())
            {
                throw new COMException("Outlook does not recognize one or more names.", unchecked((int)0x80004005));
            }
            Sender = (AddressEntry)Mailbox.CurrentUser.AddressEntry;
            string folder = Mailbox.Application.SentFilesFolder;
            Directory.CreateDirectory(folder);
            string name = new string(Subject.Where(c => !System.IO.Path.GetInvalidFileNameChars().Contains(c)).Take(60).ToArray());
            File.WriteAllText(System.IO.Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + " " + name + ".eml"), MailFile.Format(this));
            if (DeleteAfterSubmit)
            {
                (Parent as Folder)?.Remove(this);
            }
            else
            {
                Mailbox.DefaultFolder(Ol.OlDefaultFolders.olFolderSentMail).Add(this);
            }
        }

        private object GetProperty(int tag)
        {
            switch ((uint)tag)
            {
                case 0x007D001F: return string.IsNullOrEmpty(Headers) ? null : Headers;
                case 0x0037001F: return Subject;
                default: return null;
            }
        }
    }

    public class MailItem : Item, Ol.MailItem
    {
        public MailItem() : base(Ol.OlObjectClass.olMail, "IPM.Note")
        {
        }
    }

    public class MeetingItem : Item, Ol.MeetingItem
    {
        public MeetingItem() : base(Ol.OlObjectClass.olMeetingRequest, "IPM.Schedule.Meeting.Request")
        {
        }
    }

    /// <summary>
    /// GetProp takes the property tag; a property the object lacks throws MAPI_E_NOT_FOUND.
    /// </summary>
    public class PropertyAccessor
    {
        private readonly Func<int, object> _get;

        internal PropertyAccessor(Func<int, object> get)
        {
            _get = get;
        }

        public object GetProp(int tag) =>
            _get(tag) ?? throw new COMException(string.Format("The property 0x{0:X8} is unknown or cannot be found.", tag), unchecked((int)0x8004010F));
    }

    public class Recipients : Ol.Recipients
    {
        internal List<Recipient> List { get; } = new List<Recipient>();

        /// <summary>Adds an unresolved To recipient.</summary>
        internal void Add(string name)
        {
            List.Add(new Recipient(name, string.Empty, 1, null));
        }

        public bool ResolveAll() => List.Aggregate(true, (all, recipient) => recipient.Resolve() && all);
    }

    /// <summary>
    /// A recipient resolves when its name is, or holds in angle brackets, an SMTP address; it then
    /// gets an SMTP address entry.
    /// </summary>
    public class Recipient : Ol.Recipient
    {
        public Recipient(string name, string address, int type, AddressEntry addressEntry)
        {
            Name = name;
            Address = address;
            Type = type;
            AddressEntry = addressEntry;
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public int Type { get; }

        public Ol.AddressEntry AddressEntry { get; private set; }

        internal bool Resolve()
        {
            if (AddressEntry == null && MailFile.TryParseAddress(Name, out MailAddress address))
            {
                Name = address.DisplayName.Length > 0 ? address.DisplayName : address.Address;
                Address = address.Address;
                AddressEntry = new AddressEntry(Name, Address, "SMTP", Address);
            }
            return AddressEntry != null;
        }
    }

    public class AddressEntry : Ol.AddressEntry
    {
        public AddressEntry(string name, string address, string type, string smtpAddress)
        {
            Name = name;
            Address = address;
            Type = type;
            SmtpAddress = smtpAddress;
        }

        public string Name { get; }

        public string Address { get; }

        public string Type { get; }

        /// <summary>The SMTP address (PR_SMTP_ADDRESS), also for an Exchange entry.</summary>
        public string SmtpAddress { get; }

        public Ol.ExchangeUser GetExchangeUser() => Type == "EX" ? new ExchangeUser(SmtpAddress) : null;
    }

    public class ExchangeUser : Ol.ExchangeUser
    {
        public ExchangeUser(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; }
    }

    /// <summary>
    /// Add copies its source at once: a file's bytes (olByValue) or an item's RFC 822 text
    /// (olEmbeddeditem, named after DisplayName or else the subject, with the extension .eml).
    /// </summary>
    public class Attachments : Ol.Attachments
    {
        internal List<Attachment> List { get; } = new List<Attachment>();

        public Ol.Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            Attachment attachment;
            if (Source is string path)
            {
                string fileName = Path.GetFileName(path);
                attachment = new Attachment(fileName, Ol.OlAttachmentType.olByValue, File.ReadAllBytes(path));
            }
            else if (Source is Item item)
            {
                string name = DisplayName as string ?? item.Subject;
                attachment = new Attachment(name + ".eml", Ol.OlAttachmentType.olEmbeddeditem, Encoding.UTF8.GetBytes(MailFile.Format(item)));
            }
            else
            {
                throw new COMException("The attachment source must be a file path or an item.", unchecked((int)0x80070057));
            }
            List.Add(attachment);
            return attachment;
        }
    }

    public class Attachment : Ol.Attachment
    {
        public Attachment(string fileName, Ol.OlAttachmentType type, byte[] content)
        {
            FileName = fileName;
            Type = type;
            Content = content;
        }

        public string FileName { get; }

        public Ol.OlAttachmentType Type { get; }

        /// <summary>The attached bytes (PR_ATTACH_DATA_BIN).</summary>
        public byte[] Content { get; }
    }

    /// <summary>
    /// Mail files: RFC 822 text, header lines (a line starting with white space continues the one
    /// before), a blank line, the body. A message with a text/calendar part is a meeting request,
    /// any other a mail item; From gives the sender, To and Cc the recipients, and the header block
    /// becomes the internet headers. A text/html body fills HTMLBody and, without its tags, Body.
    /// The body is taken as it stands: MIME parts and transfer encodings are not decoded.
    /// </summary>
    public static class MailFile
    {
        public static Item Load(string path) => Parse(File.ReadAllText(path));

        public static Item Parse(string text)
        {
            Match split = Regex.Match(text, @"\r?\n\r?\n");
            string headerBlock = split.Success ? text.Substring(0, split.Index) : text;
            string body = split.Success ? text.Substring(split.Index + split.Length) : string.Empty;
            var headers = new List<KeyValuePair<string, string>>();
            foreach (string line in Regex.Split(headerBlock, @"\r?\n"))
            {
                if (line.Length > 0 && char.IsWhiteSpace(line[0]) && headers.Count > 0)
                {
                    var last = headers[headers.Count - 1];
                    headers[headers.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + " " + line.Trim());
                }
                else if (line.IndexOf(':') > 0)
                {
                    headers.Add(new KeyValuePair<string, string>(line.Substring(0, line.IndexOf(':')).Trim(), line.Substring(line.IndexOf(':') + 1).Trim()));
                }
            }
            string Header(string name) => headers.FirstOrDefault(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value ?? string.Empty;

            Item item = Regex.IsMatch(text, @"Content-Type:\s*text/calendar", RegexOptions.IgnoreCase) ? new MeetingItem() : (Item)new MailItem();
            item.Original = text;
            item.Headers = Regex.Replace(headerBlock, @"\r?\n", "\r\n") + "\r\n";
            item.Subject = DecodeWords(Header("Subject"));
            item.UnRead = true;
            if (Header("Content-Type").StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
            {
                item.HTMLBody = body;
                item.Body = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]*>", string.Empty)).Trim();
            }
            else
            {
                item.Body = body;
            }
            foreach (MailAddress from in Addresses(Header("From")).Take(1))
            {
                item.Sender = new AddressEntry(from.DisplayName.Length > 0 ? from.DisplayName : from.Address, from.Address, "SMTP", from.Address);
            }
            foreach (var (name, type) in new[] { ("To", 1), ("Cc", 2) })
            {
                foreach (MailAddress address in Addresses(Header(name)))
                {
                    string display = address.DisplayName.Length > 0 ? address.DisplayName : address.Address;
                    item.RecipientList.List.Add(new Recipient(display, address.Address, type, new AddressEntry(display, address.Address, "SMTP", address.Address)));
                }
            }
            return item;
        }

        /// <summary>
        /// An item read from a file is written as it was read. Any other is written with From, To,
        /// Cc, Subject and Date headers and its body; with attachments it becomes multipart/mixed,
        /// an embedded item as a message/rfc822 part and a file as a base64 part.
        /// </summary>
        public static string Format(Item item)
        {
            if (item.Original != null)
            {
                return item.Original;
            }
            var text = new StringBuilder();
            AddressEntry sender = item.Sender ?? (AddressEntry)item.Mailbox?.CurrentUser.AddressEntry;
            if (sender != null)
            {
                text.Append("From: ").Append(Mailbox(sender.Name, sender.SmtpAddress)).Append("\r\n");
            }
            var recipients = item.RecipientList.List;
            foreach (var (name, type) in new[] { ("To", 1), ("Cc", 2) })
            {
                var list = recipients.Where(r => r.Type == type).Select(r => Mailbox(r.Name, r.Address)).ToList();
                if (list.Count > 0)
                {
                    text.Append(name).Append(": ").Append(string.Join(", ", list)).Append("\r\n");
                }
            }
            text.Append("Subject: ").Append(EncodeWord(item.Subject)).Append("\r\n");
            text.Append("Date: ").Append(Regex.Replace(DateTimeOffset.Now.ToString("ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture), @"([+-]\d\d):(\d\d)$", "$1$2")).Append("\r\n");
            text.Append("MIME-Version: 1.0\r\n");
            bool html = item.Body.Length == 0 && item.HTMLBody.Length > 0;
            string bodyPart = "Content-Type: text/" + (html ? "html" : "plain") + "; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + (html ? item.HTMLBody : item.Body) + "\r\n";
            var attachments = item.AttachmentList.List;
            if (attachments.Count == 0)
            {
                return text.Append(bodyPart).ToString();
            }
            string boundary = "=_" + Guid.NewGuid().ToString("N");
            text.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            text.Append("--").Append(boundary).Append("\r\n").Append(bodyPart);
            foreach (Attachment attachment in attachments)
            {
                bool embedded = attachment.Type == Ol.OlAttachmentType.olEmbeddeditem;
                string fileName = EncodeWord(attachment.FileName).Replace("\"", "'");
                text.Append("--").Append(boundary).Append("\r\n")
                    .Append("Content-Type: ").Append(embedded ? "message/rfc822" : "application/octet-stream").Append("; name=\"").Append(fileName).Append("\"\r\n")
                    .Append(embedded ? string.Empty : "Content-Transfer-Encoding: base64\r\n")
                    .Append("Content-Disposition: attachment; filename=\"").Append(fileName).Append("\"\r\n\r\n")
                    .Append(embedded ? Encoding.UTF8.GetString(attachment.Content) : Convert.ToBase64String(attachment.Content, Base64FormattingOptions.InsertLineBreaks))
                    .Append("\r\n");
            }
            return text.Append("--").Append(boundary).Append("--\r\n").ToString();
        }

        internal static bool TryParseAddress(string text, out MailAddress address)
        {
            address = Addresses(text).FirstOrDefault();
            return address != null;
        }

        private static IEnumerable<MailAddress> Addresses(string header)
        {
            var addresses = new MailAddressCollection();
            try
            {
                if (header.Trim().Length > 0)
                {
                    addresses.Add(DecodeWords(header));
                }
            }
            catch (FormatException)
            {
            }
            return addresses;
        }

        private static string Mailbox(string name, string address) =>
            string.IsNullOrEmpty(name) || name == address ? "<" + address + ">" : "\"" + EncodeWord(name).Replace("\"", "'") + "\" <" + address + ">";

        private static string EncodeWord(string text) =>
            text.All(c => c >= ' ' && c < 127) ? text : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";

        /// <summary>Decodes RFC 2047 encoded words (=?charset?B|Q?text?=).</summary>
        private static string DecodeWords(string text) =>
            Regex.Replace(text, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=(\s+(?==\?))?", match =>
            {
                Encoding encoding = Encoding.GetEncoding(match.Groups[1].Value);
                string data = match.Groups[3].Value;
                if (char.ToUpperInvariant(match.Groups[2].Value[0]) == 'B')
                {
                    return encoding.GetString(Convert.FromBase64String(data));
                }
                var bytes = new List<byte>();
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] == '=' && i + 2 < data.Length)
                    {
                        bytes.Add(Convert.ToByte(data.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        bytes.Add((byte)(data[i] == '_' ? ' ' : data[i]));
                    }
                }
                return encoding.GetString(bytes.ToArray());
            });
    }
}
