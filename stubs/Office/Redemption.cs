// Stand-in for the Redemption library (namespace Redemption): the session, mail, attachment, store
// and current-user objects that the add-in calls, and RedemptionLoader, which makes them. They
// read and write the same in-memory items as the Outlook stand-in (OfficeStandIn.Rdo*). The
// project defines Redemption.RedemptionException itself, so it is not here.
using System.Collections;
using OfficeStandIn;

namespace Redemption
{
    public interface RDOSession
    {
        RDOAddressEntry GetAddressEntryFromID(string EntryID);
        RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore, object Flags);
        object GetRDOObjectFromOutlookObject(object OutlookObject, bool ReturnRDOObject);
        RDOStore GetStoreFromID(string EntryID);
        object MAPIOBJECT { get; set; }
    }

    public interface RDOStore
    {
        RDOAccount StoreAccount { get; }
    }

    public interface RDOAccount
    {
        string Name { get; }
    }

    public interface RDOAddressEntry
    {
        string SMTPAddress { get; }
    }

    public interface RDOMail
    {
        void Save();
        RDOAttachments Attachments { get; }
    }

    public interface RDOAttachments : IEnumerable
    {
        RDOAttachment this[object Index] { get; }
        void Remove(object Index);
        int Count { get; }
    }

    public interface RDOAttachment
    {
        void SaveAsFile(string Path);
        string DisplayName { get; }
        RDOFieldsIndexer Fields { get; }
        rdoAttachmentType Type { get; }
    }

    /// <summary>
    /// C# form of the parameterised property RDOAttachment.Fields(PropTag).
    /// </summary>
    public interface RDOFieldsIndexer
    {
        object this[object PropTag] { get; }
    }

    public interface SafeCurrentUser
    {
        string Address { get; }
        string Name { get; }
        string SMTPAddress { get; }
    }

    public enum rdoAttachmentType { olByValue = 1, olEmbeddeditem = 5, olOLE = 6 }

    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new RdoSession();
        }

        /// <summary>
        /// The current user of the Outlook that runs in this process.
        /// </summary>
        public static SafeCurrentUser new_SafeCurrentUser()
        {
            return new RdoCurrentUser(OutlookApplication.Current);
        }
    }
}
