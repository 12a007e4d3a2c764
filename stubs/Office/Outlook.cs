// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): only the types, members,
// events and enum values that the add-in calls, as interfaces. OfficeStandIn (Model*.cs) implements
// them in memory; there is no COM behind them.
using System;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentReadEventHandler(Attachment Attachment, ref bool Cancel);

    /// <summary>
    /// Only a handful of the real _Application members are here; any other member the add-in uses
    /// will not compile against this stub.
    /// </summary>
    public interface _Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        object CreateItem(OlItemType ItemType);
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        LanguageSettings LanguageSettings { get; }
        NameSpace Session { get; }
        string Version { get; }
    }

    public interface Application : _Application
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public interface _NameSpace
    {
        Recipient CreateRecipient(string RecipientName);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore);
        Accounts Accounts { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        object MAPIOBJECT { get; }
        bool Offline { get; }
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface Account
    {
        OlAccountType AccountType { get; }
        Recipient CurrentUser { get; }
        Store DeliveryStore { get; }
        string DisplayName { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        string SmtpAddress { get; }
    }

    public interface Accounts : IEnumerable
    {
        Account this[object Index] { get; }
        int Count { get; }
    }

    public interface Store
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        string StoreID { get; }
    }

    public interface MAPIFolder
    {
        Items Items { get; }
        string Name { get; }
        string StoreID { get; }
    }

    public interface Items : IEnumerable
    {
        object this[object Index] { get; }
        object Find(string Filter);
        Items Restrict(string Filter);
        int Count { get; }
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    /// <summary>
    /// This is a small part of Outlook's MailItem: members such as Reply, Forward or ReceivedTime,
    /// and most item events, are absent.
    /// </summary>
    public interface MailItem
    {
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        object Copy();
        void Delete();
        void Display(object Modal);
        object Move(MAPIFolder DestFldr);
        void Save();
        void Send();
        Application Application { get; }
        Attachments Attachments { get; }
        string BCC { get; }
        string Body { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string CC { get; }
        DateTime DeferredDeliveryTime { get; set; }
        bool DeleteAfterSubmit { get; set; }
        string EntryID { get; }
        Inspector GetInspector { get; }
        string HTMLBody { get; set; }
        object Parent { get; }
        OlPermission Permission { get; set; }
        string PermissionTemplateGuid { get; set; }
        PropertyAccessor PropertyAccessor { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; set; }
        NameSpace Session { get; }
        int Size { get; }
        string Subject { get; set; }
        string To { get; }
        UserProperties UserProperties { get; }
    }

    public interface Attachment
    {
        void Delete();
        void SaveAsFile(string Path);
        OlAttachmentBlockLevel BlockLevel { get; }
        string DisplayName { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface Attachments : IEnumerable
    {
        Attachment this[object Index] { get; }
        Attachment Add(object Source, object Type, object Position, object DisplayName);
        int Count { get; }
    }

    public interface Recipient
    {
        void Delete();
        bool Resolve();
        AddressEntry AddressEntry { get; }
        string Name { get; }
        PropertyAccessor PropertyAccessor { get; }
        int Type { get; set; }
    }

    public interface Recipients : IEnumerable
    {
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        int Count { get; }
    }

    public interface AddressEntry
    {
        ExchangeUser GetExchangeUser();
        string Address { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        OlDisplayType DisplayType { get; }
        string ID { get; }
        AddressEntries Members { get; }
        string Name { get; }
        object Parent { get; }
    }

    public interface AddressEntries : IEnumerable
    {
        int Count { get; }
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface _PropertyAccessor
    {
        void DeleteProperty(string SchemaName);
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public interface UserProperties
    {
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
        UserProperty Find(string Name, object Custom);
    }

    public interface UserProperty
    {
        void Delete();
        object Value { get; set; }
    }

    public interface Explorer
    {
        string Caption { get; }
        CommandBars CommandBars { get; }
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface Explorers : IEnumerable
    {
        int Count { get; }
    }

    public interface _Inspector
    {
        bool IsWordMail();
        string Caption { get; }
        CommandBars CommandBars { get; }
        object CurrentItem { get; }
        OlEditorType EditorType { get; }
        object WordEditor { get; }
    }

    public interface Inspector : _Inspector
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspectors : IEnumerable
    {
        int Count { get; }
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    /// <summary>
    /// Only olExchange and olPop3 are listed; Outlook's enum also has olImap = 1 and further
    /// account kinds.
    /// </summary>
    public enum OlAccountType { olExchange = 0, olPop3 = 2 }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    public enum OlAttachmentBlockLevel { olAttachmentBlockLevelNone = 0, olAttachmentBlockLevelOpen = 1 }

    /// <summary>
    /// Only olByValue is defined; Outlook also has olByReference, olEmbeddeditem and olOLE.
    /// </summary>
    public enum OlAttachmentType { olByValue = 1 }

    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16
    }

    /// <summary>
    /// Outlook's other display types, such as olForum = 2 and olRemoteUser = 6, are omitted.
    /// </summary>
    public enum OlDisplayType { olUser = 0, olDistList = 1, olPrivateDistList = 5 }

    /// <summary>
    /// Outlook also defines olEditorText = 1 and olEditorRTF = 3, which are not here.
    /// </summary>
    public enum OlEditorType { olEditorHTML = 2, olEditorWord = 4 }

    public enum OlExchangeConnectionMode
    {
        olNoExchange = 0,
        olCachedConnectedHeaders = 500,
        olCachedConnectedDrizzle = 600,
        olCachedConnectedFull = 700,
        olOnline = 800
    }

    /// <summary>
    /// Only mail items can be named; Outlook's enum also covers appointments, contacts, tasks and
    /// other item types.
    /// </summary>
    public enum OlItemType { olMailItem = 0 }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlPermission { olUnrestricted = 0, olDoNotForward = 1, olPermissionTemplate = 2 }

    /// <summary>
    /// Only olText is defined, whereas Outlook has many property types such as numbers, dates and
    /// yes/no.
    /// </summary>
    public enum OlUserPropertyType { olText = 1 }
}

namespace Microsoft.Office.Interop.Outlook.Exception
{
    // A namespace, not a type: the add-in's alias "Exception = ...Outlook.Exception" binds to it,
    // and files importing both System and Outlook keep System.Exception.
    internal static class Placeholder
    {
    }
}
