// Stand-in for Redemption's objects: a session that takes over Outlook's MAPI session (the stand-in's
// Session) and reads and writes the same in-memory mails, attachments, stores and users.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Redemption;

namespace OfficeStandIn
{
    internal class RdoSession : RDOSession
    {
        private Session _session;

        public object MAPIOBJECT
        {
            get { return _session; }
            set { _session = (Session)value; }
        }

        private OutlookApplication Application
        {
            get
            {
                if (_session == null)
                {
                    throw new COMException("The session is not logged on (MAPIOBJECT was not set).", unchecked((int)0x80040111));
                }
                return _session.Application;
            }
        }

        public RDOMail GetMessageFromID(string pEntryIDMessage, object pEntryIDStore, object pFlags)
        {
            return new RdoMail((Mail)Application.Session.GetItemFromID(pEntryIDMessage, pEntryIDStore as string));
        }

        public object GetRDOObjectFromOutlookObject(object pOutlookObject, bool pReturnRDOObject)
        {
            // This stub converts only mail items, throwing for anything else, and ignores
            // pReturnRDOObject; Redemption also converts other Outlook objects, such as folders
            // and stores.
            var mail = pOutlookObject as Mail;
            if (mail == null)
            {
                throw new COMException("Only mail items are known to this session.", unchecked((int)0x80070057));
            }
            return new RdoMail(mail);
        }

        public RDOStore GetStoreFromID(string pEntryID)
        {
            var account = Application.Account;
            // Only the one account's store can be found in this stub, whereas Redemption can open
            // any store in the profile by its entry id.
            if (account.Store.StoreID != pEntryID)
            {
                throw OutlookApplication.NotFound("store " + pEntryID);
            }
            return new RdoStore(account);
        }

        public RDOAddressEntry GetAddressEntryFromID(string pEntryID)
        {
            return new RdoAddressEntry(MailAddressEntry.SmtpAddressFromID(pEntryID));
        }
    }

    internal class RdoStore : RDOStore, RDOAccount
    {
        private readonly MailAccount _account;

        internal RdoStore(MailAccount pAccount)
        {
            _account = pAccount;
        }

        public RDOAccount StoreAccount { get { return this; } }
        public string Name { get { return _account.DisplayName; } }
    }

    internal class RdoAddressEntry : RDOAddressEntry
    {
        internal RdoAddressEntry(string pSmtpAddress)
        {
            SMTPAddress = pSmtpAddress;
        }

        public string SMTPAddress { get; private set; }
    }

    internal class RdoCurrentUser : SafeCurrentUser
    {
        private readonly MailAccount _account;

        internal RdoCurrentUser(OutlookApplication pApplication)
        {
            _account = pApplication.Account;
        }

        public string Name { get { return _account.UserName; } }
        public string SMTPAddress { get { return _account.SmtpAddress; } }

        public string Address
        {
            get { return _account.IsExchangeUser(_account.SmtpAddress) ? MailAccount.ExchangeAddress(_account.SmtpAddress) : _account.SmtpAddress; }
        }
    }

    internal class RdoMail : RDOMail, RDOAttachments
    {
        private readonly Mail _mail;

        internal RdoMail(Mail pMail)
        {
            _mail = pMail;
        }

        public RDOAttachments Attachments { get { return this; } }
        public int Count { get { return _mail.AttachmentList.Count; } }
        public RDOAttachment this[object pIndex] { get { return new RdoAttachment(_mail.AttachmentList[System.Convert.ToInt32(pIndex) - 1]); } }

        public void Remove(object pIndex)
        {
            _mail.AttachmentList[System.Convert.ToInt32(pIndex) - 1].Delete();
        }

        public void Save()
        {
            _mail.Save();
        }

        public IEnumerator GetEnumerator()
        {
            var attachments = new List<RDOAttachment>();
            foreach (var attachment in _mail.AttachmentList)
            {
                attachments.Add(new RdoAttachment(attachment));
            }
            return attachments.GetEnumerator();
        }
    }

    /// <summary>
    /// The stand-in's attachments are files, so all are "by value".
    /// </summary>
    internal class RdoAttachment : RDOAttachment, RDOFieldsIndexer
    {
        private readonly MailAttachment _attachment;

        internal RdoAttachment(MailAttachment pAttachment)
        {
            _attachment = pAttachment;
        }

        public string DisplayName { get { return _attachment.DisplayName; } }
        /// <summary>
        /// Redemption reports each attachment's real type, so embedded messages or OLE objects
        /// would give other values there than this fixed one.
        /// </summary>
        public rdoAttachmentType Type { get { return rdoAttachmentType.olByValue; } }
        public RDOFieldsIndexer Fields { get { return this; } }

        public object this[object pPropTag]
        {
            get
            {
                object value;
                return _attachment.Properties.TryGet(pPropTag, out value) ? value : null;
            }
        }

        public void SaveAsFile(string pPath)
        {
            _attachment.SaveAsFile(pPath);
        }
    }
}
