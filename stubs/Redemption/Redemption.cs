// Stand-in for the Redemption COM library's interop interfaces (namespace Redemption). Only the
// members this program calls are declared. Redemption objects come only from RedemptionSafeItem's
// loader (Redemption64.dll through kernel32 and DllGetClassObject), which cannot run under Mono on
// Linux, so nothing here implements them. Members that are VARIANT or IDispatch in Redemption's
// type library are dynamic, as the compiler sees them through embedded interop types.
using System.Collections;

namespace Redemption
{
    /// <summary>The part shared by SafeMailItem and SafeMeetingItem.</summary>
    public interface _ISafeItem
    {
        /// <summary>The Outlook item the safe item wraps; must be set before anything else is read.</summary>
        dynamic Item { get; set; }

        /// <summary>The value of a MAPI property, by property tag (Redemption's default Fields).</summary>
        [System.Runtime.CompilerServices.IndexerName("Fields")]
        dynamic this[int propTag] { get; }

        Attachments Attachments { get; }
        string Body { get; }
        AddressEntry Sender { get; }
        SafeRecipients Recipients { get; }
        void SaveAs(string path, object type);
        void Send();
    }

    public interface SafeMailItem : _ISafeItem
    {
        string HTMLBody { get; }
        string SenderEmailAddress { get; }
        string SenderName { get; }
    }

    public interface SafeMeetingItem : _ISafeItem
    {
        string HTMLBody { get; }
        string SenderName { get; }
    }

    public interface SafeRecipients : IEnumerable
    {
        int Count { get; }
    }

    public interface SafeRecipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Address { get; }
        string Name { get; }
        string SMTPAddress { get; }
        object MAPIOBJECT { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
    }

    public interface Attachment
    {
        /// <summary>The attachment's data as a byte array.</summary>
        dynamic AsArray { get; }
        string FileName { get; }
    }

    public interface MAPIUtils
    {
        /// <summary>Reads one MAPI property of a MAPI object (IMAPIProp) by property tag.</summary>
        object HrGetOneProp(object MAPIProp, int PropTag);
    }
}
