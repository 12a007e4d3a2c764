// Stand-in for Outlook itself: an in-memory Outlook.Application with one account, one store and its
// default folders, the explorer and inspector windows with their events, ItemSend on Send, and a
// transport that keeps submitted items in the Outbox until their deferred delivery time and then
// moves them to Sent Items. Like Outlook, it keeps its mailbox between runs: what Exit leaves in the
// data folder, the next start there reads back. Nothing here is COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using Control = System.Windows.Forms.Control;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

// The host program shows the model's insides (folders, properties, stored files) to its user.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OutlookHost")]

namespace OfficeStandIn
{
    public class OutlookApplication : Application
    {
        /// <summary>
        /// The Outlook running in this process (Redemption's SafeCurrentUser reads its user).
        /// </summary>
        public static OutlookApplication Current { get; private set; }

        internal readonly object Sync = new object();
        private readonly Control _uiThread;
        private readonly List<InspectorWindow> _openInspectors = new List<InspectorWindow>();
        private readonly WindowList _explorers = new WindowList();
        private readonly InspectorList _inspectors;
        private readonly Session _session;
        private readonly Languages _languages = new Languages();
        private InspectorWindow _activeInspector;

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        public event ApplicationEvents_11_QuitEventHandler Quit;

        /// <summary>
        /// One line for each thing that happened (item sent, item added to a folder, an error in an
        /// add-in's event handler), for the host to show.
        /// </summary>
        public event Action<string> Note;

        /// <summary>
        /// Must be called on the UI thread: events are raised there, as Outlook does.
        /// </summary>
        public OutlookApplication(int pMajorVersion, OlAccountType pAccountType, string pUserName, string pSmtpAddress, string pDataFolder)
        {
            MajorVersion = pMajorVersion;
            Version = string.Format("{0}.0.0.{1}", pMajorVersion, pMajorVersion == 11 ? 8312 : 7000);
            DataFolder = pDataFolder;
            _uiThread = new Control();
            _uiThread.CreateControl();
            _inspectors = new InspectorList(this);
            SavedStore saved = null;
            if (File.Exists(StorePath))
            {
                using (var stream = File.OpenRead(StorePath))
                {
                    saved = (SavedStore)new BinaryFormatter().Deserialize(stream);
                }
            }
            var store = new MailStore(this, saved == null ? null : saved.StoreID);
            Account = new MailAccount(this, pAccountType, pUserName, pSmtpAddress, store);
            _session = new Session(this);
            Explorer = new ExplorerWindow(this);
            _explorers.Add(Explorer);
            Current = this;
            if (saved != null)
            {
                foreach (var item in saved.Items)
                {
                    store.Folder(item.Folder).Add(Mail.FromSaved(this, item));
                }
            }
        }

        /// <summary>
        /// The mailbox Exit leaves in the data folder.
        /// </summary>
        private string StorePath { get { return Path.Combine(DataFolder, "store.dat"); } }

        public int MajorVersion { get; private set; }
        public string Version { get; private set; }
        public string DataFolder { get; private set; }
        public MailAccount Account { get; private set; }
        public ExplorerWindow Explorer { get; private set; }
        public MailStore Store { get { return Account.Store; } }
        public NameSpace Session { get { return _session; } }
        public Explorers Explorers { get { return _explorers; } }
        public Inspectors Inspectors { get { return _inspectors; } }
        public LanguageSettings LanguageSettings { get { return _languages; } }

        /// <summary>
        /// Office's user interface (and help) language, an LCID; 1033 (English, US) unless set.
        /// </summary>
        public int LanguageID
        {
            get { return _languages.UI; }
            set { _languages.UI = value; }
        }

        public Explorer ActiveExplorer()
        {
            return _explorers.Count > 0 ? Explorer : null;
        }

        public Inspector ActiveInspector()
        {
            return _activeInspector;
        }

        public object ActiveWindow()
        {
            return (object)ActiveInspector() ?? ActiveExplorer();
        }

        public object CreateItem(OlItemType pItemType)
        {
            // The item type is not looked at: every call gives a new mail item, whereas Outlook
            // creates the kind asked for, such as an appointment or a contact.
            return new Mail(this);
        }

        #region Windows

        internal void OpenInspector(InspectorWindow pInspector)
        {
            if (!_openInspectors.Contains(pInspector))
            {
                _openInspectors.Add(pInspector);
                _inspectors.RaiseNewInspector(pInspector);
            }
            _activeInspector = pInspector;
            pInspector.RaiseActivate();
        }

        internal void CloseInspector(InspectorWindow pInspector)
        {
            if (!_openInspectors.Contains(pInspector))
            {
                return;
            }
            pInspector.RaiseClose();
            _openInspectors.Remove(pInspector);
            if (_activeInspector == pInspector)
            {
                _activeInspector = _openInspectors.Count > 0 ? _openInspectors[_openInspectors.Count - 1] : null;
                if (_activeInspector != null)
                {
                    _activeInspector.RaiseActivate();
                }
            }
        }

        internal IList<InspectorWindow> OpenInspectors { get { return _openInspectors; } }

        /// <summary>
        /// What Outlook does on exit: every window closes, then Quit is raised.
        /// </summary>
        public void Exit()
        {
            while (_openInspectors.Count > 0)
            {
                CloseInspector(_openInspectors[_openInspectors.Count - 1]);
            }
            if (_explorers.Count > 0)
            {
                Explorer.RaiseClose();
                _explorers.Remove(Explorer);
            }
            Raise("Quit", Quit);
            var saved = new SavedStore { StoreID = Store.StoreID };
            foreach (var folder in new[] { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail,
                                           OlDefaultFolders.olFolderDrafts, OlDefaultFolders.olFolderDeletedItems })
            {
                saved.Items.AddRange(Store.Folder(folder).Snapshot().ConvertAll(pMail => pMail.ToSaved(folder)));
            }
            using (var stream = File.Create(StorePath))
            {
                new BinaryFormatter().Serialize(stream, saved);
            }
        }

        #endregion

        #region Transport

        /// <summary>
        /// Submits a mail: ItemSend first (a handler may cancel), then the Outbox.
        /// </summary>
        internal bool Submit(Mail pMail)
        {
            var args = new object[] { pMail, false };
            Raise("ItemSend", ItemSend, args);
            var cancel = (bool)args[1];
            Tell(string.Format("ItemSend{0}: {1}", cancel ? " cancelled" : string.Empty, pMail.Subject));
            return !cancel;
        }

        /// <summary>
        /// Moves every submitted Outbox item whose deferred delivery time has come to Sent Items
        /// (or drops it when DeleteAfterSubmit is set).
        /// </summary>
        public void DeliverDueItems()
        {
            var outbox = Store.Folder(OlDefaultFolders.olFolderOutbox);
            foreach (var mail in outbox.Snapshot())
            {
                if (mail.Submitted && (mail.DeferredDeliveryTime == Mail.NoDate || mail.DeferredDeliveryTime <= DateTime.Now))
                {
                    outbox.Remove(mail);
                    mail.Submitted = false;
                    mail.Sent = true;
                    Tell(string.Format("delivered to {0}: {1}", mail.AllRecipients(), mail.Subject));
                    if (!mail.DeleteAfterSubmit)
                    {
                        Store.Folder(OlDefaultFolders.olFolderSentMail).Add(mail);
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises an event on the UI thread, one handler at a time; a handler's exception is
        /// reported and does not reach the caller, as with Outlook's COM events.
        /// </summary>
        internal void Raise(string pName, Delegate pEvent, params object[] pArgs)
        {
            if (pEvent == null)
            {
                return;
            }
            OnUiThread(delegate
            {
                foreach (var handler in pEvent.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(pArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        Tell(string.Format("handler-error {0}: {1}: {2}", pName, e.InnerException.GetType().FullName, e.InnerException.Message));
                        Console.Error.WriteLine(e.InnerException);
                    }
                }
            });
        }

        public void OnUiThread(MethodInvoker pAction)
        {
            if (_uiThread.InvokeRequired)
            {
                _uiThread.Invoke(pAction);
            }
            else
            {
                pAction();
            }
        }

        internal void Tell(string pLine)
        {
            var note = Note;
            if (note != null)
            {
                note(pLine);
            }
        }

        #endregion

        internal static COMException NotFound(string pWhat)
        {
            return new COMException(string.Format("The operation failed. An object could not be found ({0}).", pWhat), unchecked((int)0x8004010F));
        }
    }

    public class Session : NameSpace
    {
        private readonly OutlookApplication _application;
        private readonly AccountList _accounts;

        internal Session(OutlookApplication pApplication)
        {
            _application = pApplication;
            _accounts = new AccountList(pApplication.Account);
        }

        internal OutlookApplication Application { get { return _application; } }
        public Accounts Accounts { get { return _accounts; } }
        public OlExchangeConnectionMode ExchangeConnectionMode { get { return _application.Account.ExchangeConnectionMode; } }
        /// <summary>
        /// Always false in this stub; Outlook gives true while it works offline.
        /// </summary>
        public bool Offline { get { return false; } }

        /// <summary>
        /// The MAPI session that Redemption's RDOSession takes over: this session itself.
        /// </summary>
        public object MAPIOBJECT { get { return this; } }

        public Recipient CreateRecipient(string pRecipientName)
        {
            return new MailRecipient(_application, null, pRecipientName);
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders pFolderType)
        {
            return _application.Store.Folder(pFolderType);
        }

        public object GetItemFromID(string pEntryIDItem, object pEntryIDStore)
        {
            var store = _application.Store;
            if (pEntryIDStore != null && pEntryIDStore != Type.Missing && !store.StoreID.Equals(pEntryIDStore))
            {
                throw OutlookApplication.NotFound("store " + pEntryIDStore);
            }
            var mail = store.FindMail(pEntryIDItem);
            if (mail == null)
            {
                throw OutlookApplication.NotFound("item " + pEntryIDItem);
            }
            return mail;
        }
    }

    public class MailAccount : Account
    {
        private readonly OutlookApplication _application;

        internal MailAccount(OutlookApplication pApplication, OlAccountType pAccountType, string pUserName, string pSmtpAddress, MailStore pStore)
        {
            _application = pApplication;
            AccountType = pAccountType;
            UserName = pUserName;
            SmtpAddress = pSmtpAddress;
            Store = pStore;
        }

        public OlAccountType AccountType { get; private set; }
        public string UserName { get; private set; }
        public string SmtpAddress { get; private set; }
        public string DisplayName { get { return SmtpAddress; } }
        internal MailStore Store { get; private set; }
        public Store DeliveryStore { get { return Store; } }

        public OlExchangeConnectionMode ExchangeConnectionMode
        {
            get
            {
                // A fixed mode: every Exchange account reports cached and connected here, while
                // Outlook reports the mode the profile actually runs in, such as online or
                // offline.
                return AccountType == OlAccountType.olExchange
                    ? OlExchangeConnectionMode.olCachedConnectedFull
                    : OlExchangeConnectionMode.olNoExchange;
            }
        }

        public Recipient CurrentUser
        {
            get
            {
                var user = new MailRecipient(_application, null, UserName + " <" + SmtpAddress + ">");
                user.Resolve();
                return user;
            }
        }

        /// <summary>
        /// On Exchange, the addresses of the account's own domain are Exchange users.
        /// </summary>
        internal bool IsExchangeUser(string pSmtpAddress)
        {
            return AccountType == OlAccountType.olExchange && pSmtpAddress != null &&
                   pSmtpAddress.EndsWith(SmtpAddress.Substring(SmtpAddress.IndexOf('@')), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Exchange distinguished name that Outlook gives as the address of an Exchange user.
        /// </summary>
        internal static string ExchangeAddress(string pSmtpAddress)
        {
            return "/o=StandIn/ou=Exchange Administrative Group/cn=Recipients/cn=" + pSmtpAddress.Substring(0, pSmtpAddress.IndexOf('@'));
        }
    }

    public class MailStore : Store
    {
        private readonly Dictionary<OlDefaultFolders, MailFolder> _folders = new Dictionary<OlDefaultFolders, MailFolder>();

        internal MailStore(OutlookApplication pApplication, string pStoreID)
        {
            StoreID = pStoreID ?? "0000000038A1BB1005E5101AA1BB08002B2A56C20000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            _folders[OlDefaultFolders.olFolderInbox] = new MailFolder(pApplication, this, "Inbox");
            _folders[OlDefaultFolders.olFolderOutbox] = new MailFolder(pApplication, this, "Outbox");
            _folders[OlDefaultFolders.olFolderSentMail] = new MailFolder(pApplication, this, "Sent Items");
            _folders[OlDefaultFolders.olFolderDrafts] = new MailFolder(pApplication, this, "Drafts");
            _folders[OlDefaultFolders.olFolderDeletedItems] = new MailFolder(pApplication, this, "Deleted Items");
        }

        public string StoreID { get; private set; }

        public IEnumerable<MailFolder> Folders { get { return _folders.Values; } }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders pFolderType)
        {
            return Folder(pFolderType);
        }

        internal MailFolder Folder(OlDefaultFolders pFolderType)
        {
            // Only the five folders made in the constructor exist. Any other default folder, such
            // as the Calendar, throws KeyNotFoundException here, where Outlook would return it.
            // Session.GetDefaultFolder and Store.GetDefaultFolder both end here.
            return _folders[pFolderType];
        }

        public MailFolder FolderByName(string pName)
        {
            foreach (var folder in _folders.Values)
            {
                if (folder.Name.Equals(pName, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }

        internal Mail FindMail(string pEntryID)
        {
            foreach (var folder in _folders.Values)
            {
                foreach (var mail in folder.Snapshot())
                {
                    if (mail.EntryID == pEntryID)
                    {
                        return mail;
                    }
                }
            }
            return null;
        }
    }

    public class MailFolder : MAPIFolder
    {
        private readonly OutlookApplication _application;
        private readonly List<Mail> _mails = new List<Mail>();
        private readonly FolderItems _items;

        internal MailFolder(OutlookApplication pApplication, MailStore pStore, string pName)
        {
            _application = pApplication;
            Name = pName;
            StoreID = pStore.StoreID;
            _items = new FolderItems(this);
        }

        public string Name { get; private set; }
        public string StoreID { get; private set; }
        public Items Items { get { return _items; } }

        public List<Mail> Snapshot()
        {
            lock (_application.Sync)
            {
                return new List<Mail>(_mails);
            }
        }

        internal void Add(Mail pMail)
        {
            lock (_application.Sync)
            {
                pMail.Folder = this;
                if (string.IsNullOrEmpty(pMail.EntryID))
                {
                    pMail.EntryID = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                }
                _mails.Add(pMail);
            }
            _application.Tell(string.Format("ItemAdd {0}: {1}", Name, pMail.Subject));
            _items.RaiseItemAdd(pMail);
        }

        internal void Remove(Mail pMail)
        {
            lock (_application.Sync)
            {
                _mails.Remove(pMail);
                if (pMail.Folder == this)
                {
                    pMail.Folder = null;
                }
            }
        }

        internal OutlookApplication Application { get { return _application; } }
    }

    /// <summary>
    /// Items of a folder or of a Restrict result; Outlook numbers them from 1.
    /// </summary>
    public class ItemList : Items
    {
        private readonly Func<List<Mail>> _mails;

        internal ItemList(Func<List<Mail>> pMails)
        {
            _mails = pMails;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count { get { return _mails().Count; } }

        public object this[object pIndex]
        {
            get
            {
                var mails = _mails();
                var index = Convert.ToInt32(pIndex);
                if (index < 1 || index > mails.Count)
                {
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                }
                return mails[index - 1];
            }
        }

        public object Find(string pFilter)
        {
            var filter = MailFilter.Parse(pFilter);
            return _mails().Find(filter);
        }

        public Items Restrict(string pFilter)
        {
            var matches = _mails().FindAll(MailFilter.Parse(pFilter));
            return new ItemList(() => new List<Mail>(matches));
        }

        public IEnumerator GetEnumerator()
        {
            return _mails().GetEnumerator();
        }

        internal void RaiseItemAdd(Mail pMail, OutlookApplication pApplication)
        {
            pApplication.Raise("ItemAdd", ItemAdd, pMail);
        }
    }

    internal class FolderItems : ItemList
    {
        private readonly MailFolder _folder;

        internal FolderItems(MailFolder pFolder)
            : base(pFolder.Snapshot)
        {
            _folder = pFolder;
        }

        internal void RaiseItemAdd(Mail pMail)
        {
            RaiseItemAdd(pMail, _folder.Application);
        }
    }

    public class AccountList : Accounts
    {
        private readonly List<Account> _accounts = new List<Account>();

        internal AccountList(Account pAccount)
        {
            _accounts.Add(pAccount);
        }

        public int Count { get { return _accounts.Count; } }
        /// <summary>
        /// An index outside 1 to Count throws List's ArgumentOutOfRangeException here, not the
        /// COMException that Outlook raises.
        /// </summary>
        public Account this[object pIndex] { get { return _accounts[Convert.ToInt32(pIndex) - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _accounts.GetEnumerator();
        }
    }

    public class WindowList : Explorers
    {
        private readonly List<object> _windows = new List<object>();

        public int Count { get { return _windows.Count; } }

        internal void Add(object pWindow)
        {
            _windows.Add(pWindow);
        }

        internal void Remove(object pWindow)
        {
            _windows.Remove(pWindow);
        }

        public IEnumerator GetEnumerator()
        {
            return _windows.GetEnumerator();
        }
    }

    public class InspectorList : Inspectors
    {
        private readonly OutlookApplication _application;

        internal InspectorList(OutlookApplication pApplication)
        {
            _application = pApplication;
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count { get { return _application.OpenInspectors.Count; } }

        public IEnumerator GetEnumerator()
        {
            return new List<InspectorWindow>(_application.OpenInspectors).GetEnumerator();
        }

        internal void RaiseNewInspector(InspectorWindow pInspector)
        {
            _application.Raise("NewInspector", NewInspector, pInspector);
        }
    }

    public class ExplorerWindow : Explorer
    {
        private readonly OutlookApplication _application;

        internal ExplorerWindow(OutlookApplication pApplication)
        {
            _application = pApplication;
            CommandBars = new CommandBarList(pApplication, "Menu Bar", "Standard");
        }

        public event ExplorerEvents_10_CloseEventHandler Close;

        /// <summary>
        /// Outlook 2013 and later: a reply composed inside the explorer. The stand-in has none,
        /// but the events exist for the add-in to bind by name.
        /// </summary>
#pragma warning disable 67
        public event Action<object> InlineResponse;
        public event Action InlineResponseClose;
#pragma warning restore 67

        public object ActiveInlineResponse { get { return null; } }

        /// <summary>
        /// The caption always names the Inbox; Outlook's caption shows the folder the explorer is
        /// currently displaying.
        /// </summary>
        public string Caption { get { return "Inbox - " + _application.Account.SmtpAddress + " - Microsoft Outlook"; } }
        public CommandBars CommandBars { get; private set; }

        internal void RaiseClose()
        {
            _application.Raise("Explorer.Close", Close);
        }
    }

    public class InspectorWindow : Inspector
    {
        private readonly OutlookApplication _application;
        private readonly Mail _mail;

        internal InspectorWindow(OutlookApplication pApplication, Mail pMail)
        {
            _application = pApplication;
            _mail = pMail;
            CommandBars = new CommandBarList(pApplication, "Menu Bar", "Standard");
        }

        public event InspectorEvents_10_ActivateEventHandler Activate;
        public event InspectorEvents_10_CloseEventHandler Close;

        public Mail Mail { get { return _mail; } }
        public object CurrentItem { get { return _mail; } }
        public CommandBars CommandBars { get; private set; }
        public string Caption { get { return (string.IsNullOrEmpty(_mail.Subject) ? "Untitled" : _mail.Subject) + " - Message"; } }

        /// <summary>
        /// Word is the mail editor from Outlook 2007 on.
        /// </summary>
        public OlEditorType EditorType
        {
            get { return _application.MajorVersion >= 12 ? OlEditorType.olEditorWord : OlEditorType.olEditorHTML; }
        }

        public bool IsWordMail()
        {
            return EditorType == OlEditorType.olEditorWord;
        }

        public object WordEditor
        {
            get { return IsWordMail() ? new WordDocument(_mail.Body) : null; }
        }

        /// <summary>
        /// The ribbon Outlook shows in this window: compose for an unsent item, read otherwise.
        /// </summary>
        public string RibbonId
        {
            get { return _mail.Sent ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose"; }
        }

        public void Show()
        {
            _application.OpenInspector(this);
        }

        public void CloseWindow()
        {
            _application.CloseInspector(this);
        }

        internal void RaiseActivate()
        {
            _application.Raise("Inspector.Activate", Activate);
        }

        internal void RaiseClose()
        {
            _application.Raise("Inspector.Close", Close);
        }
    }

    internal class Languages : LanguageSettings
    {
        internal int UI = 1033;

        /// <summary>
        /// pId is not looked at, so the help and UI languages give the same value. Office answers
        /// each kind on its own, so a help language that differs from the UI cannot be shown.
        /// </summary>
        public int get_LanguageID(MsoAppLanguageID pId)
        {
            return UI;
        }
    }
}
