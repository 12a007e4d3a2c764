// Stand-in for Outlook's mail items: recipients that resolve to SMTP addresses, subject, plain and
// HTML body, attachments kept as files in the stand-in's data folder, user properties and a
// property accessor over one set of named properties, and Move/Copy/Save/Delete/Send on the
// in-memory folders of OfficeStandIn.OutlookApplication.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public class Mail : MailItem
    {
        /// <summary>
        /// Outlook's "no deferred delivery" date.
        /// </summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly OutlookApplication _application;
        private readonly List<MailAttachment> _attachments = new List<MailAttachment>();
        private readonly List<MailRecipient> _recipients = new List<MailRecipient>();
        private string _subject = string.Empty;
        private string _body = string.Empty;
        private string _htmlBody;
        private OlBodyFormat _bodyFormat = OlBodyFormat.olFormatHTML;
        private InspectorWindow _inspector;

        internal Mail(OutlookApplication pApplication)
        {
            _application = pApplication;
            NamedProperties = new PropertyBag();
            DeferredDeliveryTime = NoDate;
            PermissionTemplateGuid = string.Empty;
        }

        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;

        /// <summary>
        /// Outlook raises it when the user opens an attachment, before it reads it.
        /// </summary>
        public event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;

        internal PropertyBag NamedProperties { get; private set; }
        internal List<MailAttachment> AttachmentList { get { return _attachments; } }
        internal List<MailRecipient> RecipientList { get { return _recipients; } }
        internal MailFolder Folder { get; set; }
        internal bool Submitted { get; set; }
        public bool Sent { get; internal set; }

        public string EntryID { get; internal set; }
        public DateTime DeferredDeliveryTime { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public OlPermission Permission { get; set; }
        public string PermissionTemplateGuid { get; set; }
        public Account SendUsingAccount { get; set; }
        public Application Application { get { return _application; } }
        public NameSpace Session { get { return _application.Session; } }

        /// <summary>
        /// An unsaved item belongs to Drafts, as in Outlook.
        /// </summary>
        public object Parent { get { return (object)Folder ?? _application.Store.Folder(OlDefaultFolders.olFolderDrafts); } }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value ?? string.Empty; }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                _body = value ?? string.Empty;
                _htmlBody = null;
            }
        }

        public string HTMLBody
        {
            get { return _htmlBody ?? "<html><body>" + WebUtility.HtmlEncode(_body).Replace("\n", "<br>\n") + "</body></html>"; }
            set
            {
                _htmlBody = value ?? string.Empty;
                _bodyFormat = OlBodyFormat.olFormatHTML;
                var text = Regex.Replace(_htmlBody, @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<head.*?</head>|<[^>]*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                _body = WebUtility.HtmlDecode(text).Trim();
            }
        }

        public OlBodyFormat BodyFormat
        {
            get { return _bodyFormat; }
            // Only the stored flag changes here. Outlook converts the body itself when the format
            // changes; switching to olFormatPlain, for example, drops the HTML formatting.
            set { _bodyFormat = value; }
        }

        public string To { get { return RecipientNames(OlMailRecipientType.olTo); } }
        public string CC { get { return RecipientNames(OlMailRecipientType.olCC); } }
        public string BCC { get { return RecipientNames(OlMailRecipientType.olBCC); } }

        public Recipients Recipients { get { return new RecipientList(this); } }
        public Attachments Attachments { get { return new AttachmentList(this); } }
        public UserProperties UserProperties { get { return new NamedUserProperties(NamedProperties); } }
        public PropertyAccessor PropertyAccessor { get { return new NamedPropertyAccessor(NamedProperties, null); } }

        public int Size
        {
            get
            {
                // The size here is only an estimate: 1024 plus the subject and body lengths plus
                // the attachment file sizes. Outlook reports the size of the message as stored.
                // For example, a 10-character subject, a 90-character body and one 2000-byte
                // attachment give 3124.
                long size = 1024 + _subject.Length + _body.Length;
                foreach (var attachment in _attachments)
                {
                    size += new FileInfo(attachment.StoredPath).Length;
                }
                return (int)Math.Min(size, int.MaxValue);
            }
        }

        public Inspector GetInspector
        {
            get { return Window; }
        }

        public InspectorWindow Window
        {
            get { return _inspector ?? (_inspector = new InspectorWindow(_application, this)); }
        }

        public void Display(object pModal)
        {
            // pModal is ignored, so the window always opens modeless, whereas Outlook shows a
            // modal inspector when pModal is true.
            Window.Show();
        }

        public void Save()
        {
            if (Folder == null)
            {
                _application.Store.Folder(OlDefaultFolders.olFolderDrafts).Add(this);
            }
        }

        public object Move(MAPIFolder pDestFldr)
        {
            var destination = (MailFolder)pDestFldr;
            if (Folder != destination)
            {
                if (Folder != null)
                {
                    Folder.Remove(this);
                }
                Submitted = false;
                destination.Add(this);
            }
            return this;
        }

        public object Copy()
        {
            var copy = new Mail(_application)
            {
                _subject = _subject,
                _body = _body,
                _htmlBody = _htmlBody,
                _bodyFormat = _bodyFormat,
                DeferredDeliveryTime = DeferredDeliveryTime,
                DeleteAfterSubmit = DeleteAfterSubmit,
                Permission = Permission,
                PermissionTemplateGuid = PermissionTemplateGuid,
                SendUsingAccount = SendUsingAccount
            };
            copy.NamedProperties.CopyFrom(NamedProperties);
            foreach (var recipient in _recipients)
            {
                copy._recipients.Add(new MailRecipient(_application, copy, recipient.Name) { Type = recipient.Type });
            }
            foreach (var attachment in _attachments)
            {
                var copied = MailAttachment.Store(_application, copy, attachment.StoredPath, attachment.DisplayName);
                copied.Properties.CopyFrom(attachment.Properties);
                copy._attachments.Add(copied);
            }
            if (Folder != null)
            {
                Folder.Add(copy);
            }
            return copy;
        }

        /// <summary>
        /// Outlook moves a deleted item to Deleted Items; deleting it there removes it for good.
        /// </summary>
        public void Delete()
        {
            var deletedItems = _application.Store.Folder(OlDefaultFolders.olFolderDeletedItems);
            if (Folder == deletedItems)
            {
                deletedItems.Remove(this);
            }
            else if (Folder != null)
            {
                Move(deletedItems);
            }
        }

        public void Send()
        {
            if (Sent)
            {
                throw new COMException("The item has been moved or deleted.", unchecked((int)0x8004010A));
            }
            if (_recipients.Count == 0)
            {
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", unchecked((int)0x80004005));
            }
            foreach (var recipient in _recipients)
            {
                if (!recipient.Resolve())
                {
                    throw new COMException(string.Format("Outlook does not recognize one or more names ({0}).", recipient.Name), unchecked((int)0x80004005));
                }
            }
            if (!_application.Submit(this))
            {
                return;
            }
            var outbox = _application.Store.Folder(OlDefaultFolders.olFolderOutbox);
            if (Folder != outbox)
            {
                if (Folder != null)
                {
                    Folder.Remove(this);
                }
                Submitted = true;
                outbox.Add(this);
            }
            Submitted = true;
            if (_inspector != null)
            {
                _inspector.CloseWindow();
            }
        }

        /// <summary>
        /// The item as the store file keeps it (see OutlookApplication.Exit), and back.
        /// </summary>
        internal SavedItem ToSaved(OlDefaultFolders pFolder)
        {
            return new SavedItem
            {
                Folder = pFolder,
                EntryID = EntryID,
                Subject = _subject,
                Body = _body,
                HtmlBody = _htmlBody,
                BodyFormat = _bodyFormat,
                DeferredDeliveryTime = DeferredDeliveryTime,
                DeleteAfterSubmit = DeleteAfterSubmit,
                Submitted = Submitted,
                Sent = Sent,
                Properties = NamedProperties.Copy(),
                Recipients = _recipients.ConvertAll(pRecipient => new KeyValuePair<string, int>(pRecipient.Name, pRecipient.Type)),
                Attachments = _attachments.ConvertAll(pAttachment => new SavedAttachment
                {
                    Path = pAttachment.StoredPath,
                    DisplayName = pAttachment.DisplayName,
                    Properties = pAttachment.Properties.Copy()
                })
            };
        }

        internal static Mail FromSaved(OutlookApplication pApplication, SavedItem pItem)
        {
            var mail = new Mail(pApplication)
            {
                EntryID = pItem.EntryID,
                _subject = pItem.Subject,
                _body = pItem.Body,
                _htmlBody = pItem.HtmlBody,
                _bodyFormat = pItem.BodyFormat,
                DeferredDeliveryTime = pItem.DeferredDeliveryTime,
                DeleteAfterSubmit = pItem.DeleteAfterSubmit,
                Submitted = pItem.Submitted,
                Sent = pItem.Sent
            };
            mail.NamedProperties.CopyFrom(pItem.Properties);
            foreach (var recipient in pItem.Recipients)
            {
                mail._recipients.Add(new MailRecipient(pApplication, mail, recipient.Key) { Type = recipient.Value });
            }
            foreach (var saved in pItem.Attachments)
            {
                var attachment = new MailAttachment(mail, saved.Path, saved.DisplayName);
                attachment.Properties.CopyFrom(saved.Properties);
                mail._attachments.Add(attachment);
            }
            return mail;
        }

        internal void RaiseAttachmentAdd(MailAttachment pAttachment)
        {
            _application.Raise("AttachmentAdd", AttachmentAdd, pAttachment);
        }

        /// <summary>
        /// The user opens an attachment: false when a BeforeAttachmentRead handler cancels the read.
        /// </summary>
        internal bool ReadAttachment(MailAttachment pAttachment)
        {
            var args = new object[] { pAttachment, false };
            _application.Raise("BeforeAttachmentRead", BeforeAttachmentRead, args);
            return !(bool)args[1];
        }

        internal string AllRecipients()
        {
            var addresses = new List<string>();
            foreach (var recipient in _recipients)
            {
                addresses.Add(recipient.SmtpAddress ?? recipient.Name);
            }
            return string.Join(", ", addresses);
        }

        private string RecipientNames(OlMailRecipientType pType)
        {
            var names = new List<string>();
            foreach (var recipient in _recipients)
            {
                if (recipient.Type == (int)pType)
                {
                    names.Add(recipient.Name);
                }
            }
            return string.Join("; ", names);
        }
    }

    public class MailRecipient : Recipient
    {
        private readonly OutlookApplication _application;
        private readonly Mail _mail;
        private readonly string _address;

        /// <summary>
        /// pName is an SMTP address, "Display Name &lt;address&gt;" (the name quoted or not), or the
        /// account's user name.
        /// </summary>
        internal MailRecipient(OutlookApplication pApplication, Mail pMail, string pName)
        {
            _application = pApplication;
            _mail = pMail;
            Type = (int)OlMailRecipientType.olTo;
            Properties = new PropertyBag();
            var match = Regex.Match(pName ?? string.Empty, @"^\s*""?(.*?)""?\s*<([^<>@\s]+@[^<>@\s]+)>\s*$");
            if (match.Success)
            {
                Name = match.Groups[1].Value.Length > 0 ? match.Groups[1].Value : match.Groups[2].Value;
                _address = match.Groups[2].Value;
            }
            else
            {
                Name = (pName ?? string.Empty).Trim();
                _address = Name;
            }
        }

        internal PropertyBag Properties { get; private set; }
        public string Name { get; private set; }
        public int Type { get; set; }

        /// <summary>
        /// The SMTP address the recipient resolves to, or null.
        /// </summary>
        public string SmtpAddress { get; private set; }

        public bool Resolve()
        {
            var account = _application.Account;
            // Resolution here only checks the address's shape or compares it with the account's
            // user name. Outlook resolves names against its address books, so a display name or a
            // contact that Outlook would find does not resolve in this stub.
            if (Regex.IsMatch(_address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                SmtpAddress = _address;
            }
            else if (_address.Equals(account.UserName, StringComparison.OrdinalIgnoreCase))
            {
                SmtpAddress = account.SmtpAddress;
            }
            return SmtpAddress != null;
        }

        public AddressEntry AddressEntry
        {
            get { return Resolve() ? new MailAddressEntry(_application, this) : null; }
        }

        /// <summary>
        /// PR_SMTP_ADDRESS is the resolved address; other properties are stored.
        /// </summary>
        public PropertyAccessor PropertyAccessor
        {
            get
            {
                return new NamedPropertyAccessor(Properties, pKey => pKey.StartsWith("0x39FE", StringComparison.OrdinalIgnoreCase) && Resolve() ? SmtpAddress : null);
            }
        }

        public void Delete()
        {
            if (_mail != null)
            {
                _mail.RecipientList.Remove(this);
            }
        }
    }

    public class MailAddressEntry : AddressEntry
    {
        private readonly OutlookApplication _application;
        private readonly MailRecipient _recipient;
        private readonly string _smtpAddress;

        internal MailAddressEntry(OutlookApplication pApplication, MailRecipient pRecipient)
        {
            _application = pApplication;
            _recipient = pRecipient;
            _smtpAddress = pRecipient.SmtpAddress;
        }

        private bool IsExchangeUser { get { return _application.Account.IsExchangeUser(_smtpAddress); } }

        public string Name { get { return _recipient.Name; } }
        public object Parent { get { return _recipient; } }
        public OlDisplayType DisplayType { get { return OlDisplayType.olUser; } }
        public AddressEntries Members { get { return null; } }

        public string Address
        {
            get { return IsExchangeUser ? MailAccount.ExchangeAddress(_smtpAddress) : _smtpAddress; }
        }

        public OlAddressEntryUserType AddressEntryUserType
        {
            get { return IsExchangeUser ? OlAddressEntryUserType.olExchangeUserAddressEntry : OlAddressEntryUserType.olSmtpAddressEntry; }
        }

        /// <summary>
        /// The entry ID carries the address, so that a Redemption session can look it up.
        /// </summary>
        public string ID { get { return (IsExchangeUser ? "EX:" : "SMTP:") + _smtpAddress; } }

        public ExchangeUser GetExchangeUser()
        {
            return IsExchangeUser ? new MailExchangeUser(_smtpAddress) : null;
        }

        /// <summary>
        /// This reads back only the "EX:" or "SMTP:" prefixed IDs that MailAddressEntry.ID builds.
        /// A real Outlook entry ID is a hex string of binary data with no colon, and here it throws
        /// as not found.
        /// </summary>
        internal static string SmtpAddressFromID(string pEntryID)
        {
            var separator = pEntryID == null ? -1 : pEntryID.IndexOf(':');
            if (separator < 0)
            {
                throw OutlookApplication.NotFound("address entry " + pEntryID);
            }
            return pEntryID.Substring(separator + 1);
        }
    }

    internal class MailExchangeUser : ExchangeUser
    {
        internal MailExchangeUser(string pSmtpAddress)
        {
            PrimarySmtpAddress = pSmtpAddress;
        }

        public string PrimarySmtpAddress { get; private set; }
    }

    public class RecipientList : Recipients
    {
        private readonly Mail _mail;

        internal RecipientList(Mail pMail)
        {
            _mail = pMail;
        }

        public int Count { get { return _mail.RecipientList.Count; } }
        public Recipient this[object pIndex] { get { return _mail.RecipientList[Convert.ToInt32(pIndex) - 1]; } }

        public Recipient Add(string pName)
        {
            var recipient = new MailRecipient((OutlookApplication)_mail.Application, _mail, pName);
            _mail.RecipientList.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<MailRecipient>(_mail.RecipientList).GetEnumerator();
        }
    }

    public class MailAttachment : Attachment
    {
        /// <summary>
        /// File types Outlook blocks from being opened (level 1).
        /// </summary>
        private static readonly string[] BlockedExtensions =
        {
            ".ade", ".adp", ".app", ".bas", ".bat", ".chm", ".cmd", ".com", ".cpl", ".exe", ".hta", ".inf", ".ins",
            ".isp", ".js", ".jse", ".lnk", ".mdb", ".msc", ".msi", ".msp", ".pif", ".reg", ".scr", ".sct", ".shs",
            ".url", ".vb", ".vbe", ".vbs", ".wsc", ".wsf", ".wsh"
        };

        private Mail _mail;

        internal MailAttachment(Mail pMail, string pStoredPath, string pDisplayName)
        {
            _mail = pMail;
            StoredPath = pStoredPath;
            DisplayName = pDisplayName;
            Properties = new PropertyBag();
        }

        /// <summary>
        /// Copies the file into the stand-in's data folder, where the attachment keeps it.
        /// </summary>
        internal static MailAttachment Store(OutlookApplication pApplication, Mail pMail, string pSourcePath, string pDisplayName)
        {
            var folder = Path.Combine(pApplication.DataFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var storedPath = Path.Combine(folder, Path.GetFileName(pSourcePath));
            File.Copy(pSourcePath, storedPath);
            return new MailAttachment(pMail, storedPath, pDisplayName);
        }

        internal string StoredPath { get; private set; }
        internal PropertyBag Properties { get; private set; }
        public string DisplayName { get; private set; }

        public OlAttachmentBlockLevel BlockLevel
        {
            get
            {
                return Array.IndexOf(BlockedExtensions, Path.GetExtension(DisplayName).ToLowerInvariant()) >= 0
                    ? OlAttachmentBlockLevel.olAttachmentBlockLevelOpen
                    : OlAttachmentBlockLevel.olAttachmentBlockLevelNone;
            }
        }

        public PropertyAccessor PropertyAccessor { get { return new NamedPropertyAccessor(Properties, null); } }

        public void SaveAsFile(string pPath)
        {
            File.Copy(StoredPath, pPath, true);
        }

        public void Delete()
        {
            if (_mail != null)
            {
                _mail.AttachmentList.Remove(this);
                _mail = null;
            }
        }
    }

    public class AttachmentList : Attachments
    {
        private readonly Mail _mail;

        internal AttachmentList(Mail pMail)
        {
            _mail = pMail;
        }

        public int Count { get { return Listed().Count; } }
        public Attachment this[object pIndex] { get { return Listed()[Convert.ToInt32(pIndex) - 1]; } }

        /// <summary>
        /// Outlook 2003 blocks the attachments it deems unsafe (level 1) of an item in Deleted Items:
        /// they are no longer in its collection.
        /// </summary>
        private List<MailAttachment> Listed()
        {
            var application = (OutlookApplication)_mail.Application;
            if (application.MajorVersion == 11 && _mail.Folder == application.Store.Folder(OlDefaultFolders.olFolderDeletedItems))
            {
                return _mail.AttachmentList.FindAll(a => a.BlockLevel != OlAttachmentBlockLevel.olAttachmentBlockLevelOpen);
            }
            return new List<MailAttachment>(_mail.AttachmentList);
        }

        public Attachment Add(object pSource, object pType, object pPosition, object pDisplayName)
        {
            // Only a file path is accepted, and pType and pPosition are ignored. Outlook also
            // takes an Outlook item as the source, attaching it as an embedded item or a link
            // depending on pType.
            var path = pSource as string;
            if (path == null || !File.Exists(path))
            {
                throw new COMException(string.Format("Cannot find this file. Verify the path and file name are correct ({0}).", pSource), unchecked((int)0x80070002));
            }
            var displayName = pDisplayName as string;
            var attachment = MailAttachment.Store((OutlookApplication)_mail.Application, _mail, path,
                string.IsNullOrEmpty(displayName) ? Path.GetFileName(path) : displayName);
            _mail.AttachmentList.Add(attachment);
            _mail.RaiseAttachmentAdd(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return Listed().GetEnumerator();
        }
    }

    /// <summary>
    /// Named properties of an item, keyed by name: a user property "X", a property accessor's
    /// "http://schemas.microsoft.com/mapi/string/{guid}/X" and a filter's ".../X/0x0000001f" are
    /// one property; proptags are keyed "0x" and eight hex digits.
    /// </summary>
    internal class PropertyBag
    {
        private const string STRING_NAMESPACE = "http://schemas.microsoft.com/mapi/string/";
        private const string PROPTAG_NAMESPACE = "http://schemas.microsoft.com/mapi/proptag/";
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The GUID of a string-namespace name is dropped, so the same name under two different
        /// property sets maps to one key here. In Outlook the GUID is part of a named property's
        /// identity, so those would be two separate properties.
        /// </summary>
        internal static string Key(object pNameOrTag)
        {
            if (pNameOrTag is int)
            {
                return "0x" + ((int)pNameOrTag).ToString("X8");
            }
            var name = (string)pNameOrTag;
            if (name.StartsWith(PROPTAG_NAMESPACE, StringComparison.OrdinalIgnoreCase))
            {
                return "0x" + name.Substring(PROPTAG_NAMESPACE.Length + 2).ToUpperInvariant();
            }
            if (name.StartsWith(STRING_NAMESPACE, StringComparison.OrdinalIgnoreCase))
            {
                var parts = name.Substring(STRING_NAMESPACE.Length).Split('/');
                return parts.Length > 1 ? parts[1] : parts[0];
            }
            return name;
        }

        internal bool TryGet(object pNameOrTag, out object pValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(Key(pNameOrTag), out pValue);
            }
        }

        internal void Set(object pNameOrTag, object pValue)
        {
            lock (_values)
            {
                _values[Key(pNameOrTag)] = pValue;
            }
        }

        internal void Remove(object pNameOrTag)
        {
            lock (_values)
            {
                _values.Remove(Key(pNameOrTag));
            }
        }

        internal void CopyFrom(PropertyBag pOther)
        {
            lock (pOther._values)
            {
                CopyFrom(pOther._values);
            }
        }

        internal void CopyFrom(Dictionary<string, object> pValues)
        {
            foreach (var pair in pValues)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        internal Dictionary<string, object> Copy()
        {
            lock (_values)
            {
                return new Dictionary<string, object>(_values);
            }
        }
    }

    internal class NamedPropertyAccessor : PropertyAccessor
    {
        private readonly PropertyBag _properties;
        private readonly Func<string, object> _computed;

        internal NamedPropertyAccessor(PropertyBag pProperties, Func<string, object> pComputed)
        {
            _properties = pProperties;
            _computed = pComputed;
        }

        /// <summary>
        /// A property that was never set throws, as in Outlook.
        /// </summary>
        public object GetProperty(string pSchemaName)
        {
            var computed = _computed == null ? null : _computed(PropertyBag.Key(pSchemaName));
            object value;
            if (computed != null)
            {
                return computed;
            }
            if (_properties.TryGet(pSchemaName, out value))
            {
                return value;
            }
            throw new COMException(string.Format("The property \"{0}\" is unknown or cannot be found.", pSchemaName), unchecked((int)0x8004010F));
        }

        public void SetProperty(string pSchemaName, object pValue)
        {
            _properties.Set(pSchemaName, pValue);
        }

        public void DeleteProperty(string pSchemaName)
        {
            _properties.Remove(pSchemaName);
        }
    }

    internal class NamedUserProperties : UserProperties
    {
        private readonly PropertyBag _properties;

        internal NamedUserProperties(PropertyBag pProperties)
        {
            _properties = pProperties;
        }

        /// <summary>
        /// pType, pAddToFolderFields and pDisplayFormat are ignored, and a new property always
        /// starts as an empty string. In Outlook the new property has the given type, and its
        /// starting value follows that type, for example 0 for a number or false for yes/no.
        /// </summary>
        public UserProperty Add(string pName, OlUserPropertyType pType, object pAddToFolderFields, object pDisplayFormat)
        {
            object value;
            if (!_properties.TryGet(pName, out value))
            {
                _properties.Set(pName, string.Empty);
            }
            return new NamedUserProperty(_properties, pName);
        }

        public UserProperty Find(string pName, object pCustom)
        {
            object value;
            return _properties.TryGet(pName, out value) ? new NamedUserProperty(_properties, pName) : null;
        }
    }

    internal class NamedUserProperty : UserProperty
    {
        private readonly PropertyBag _properties;
        private readonly string _name;

        internal NamedUserProperty(PropertyBag pProperties, string pName)
        {
            _properties = pProperties;
            _name = pName;
        }

        public object Value
        {
            get
            {
                object value;
                _properties.TryGet(_name, out value);
                return value;
            }
            set { _properties.Set(_name, value); }
        }

        public void Delete()
        {
            _properties.Remove(_name);
        }
    }

    /// <summary>
    /// The DASL filters the add-in gives Items.Find and Items.Restrict: a named property being set,
    /// or equal to a string.
    /// </summary>
    internal static class MailFilter
    {
        private static readonly Regex IsSet = new Regex(@"^@SQL=NOT\(""(?<p>[^""]+)"" IS NULL\)$");
        private static readonly Regex IsEqual = new Regex(@"^@SQL=""(?<p>[^""]+)"" = '(?<v>(?:[^']|'')*)'$");

        internal static Predicate<Mail> Parse(string pFilter)
        {
            var match = IsSet.Match(pFilter);
            if (match.Success)
            {
                var property = match.Groups["p"].Value;
                return pMail =>
                {
                    object value;
                    return pMail.NamedProperties.TryGet(property, out value) && value != null;
                };
            }
            match = IsEqual.Match(pFilter);
            if (match.Success)
            {
                var property = match.Groups["p"].Value;
                var expected = match.Groups["v"].Value.Replace("''", "'");
                return pMail =>
                {
                    object value;
                    return pMail.NamedProperties.TryGet(property, out value) && value != null && expected.Equals(value.ToString());
                };
            }
            throw new COMException(string.Format("Cannot parse condition. Error at \"{0}\".", pFilter), unchecked((int)0x80020009));
        }
    }

    /// <summary>
    /// An item as the store file keeps it (see OutlookApplication.Exit).
    /// </summary>
    [Serializable]
    internal class SavedItem
    {
        public OlDefaultFolders Folder;
        public string EntryID, Subject, Body, HtmlBody;
        public OlBodyFormat BodyFormat;
        public DateTime DeferredDeliveryTime;
        public bool DeleteAfterSubmit, Submitted, Sent;
        public Dictionary<string, object> Properties;
        public List<KeyValuePair<string, int>> Recipients;
        public List<SavedAttachment> Attachments;
    }

    [Serializable]
    internal class SavedAttachment
    {
        public string Path, DisplayName;
        public Dictionary<string, object> Properties;
    }

    [Serializable]
    internal class SavedStore
    {
        public string StoreID;
        public List<SavedItem> Items = new List<SavedItem>();
    }
}
