/*
 * Wraps an Outlook mail item and exposes its parts (sender, delivery date, attachments,
 * properties, recipients, language, body) as objects that are each built from the same item and
 * handed this wrapper. Move, Send and Save pass straight through to the item, and Dispose releases
 * its COM object. CreateMailItem makes a new item and applies the factory's send-using account
 * before wrapping it. IsSupportedAccountType checks the send-using account against rules that
 * differ by Outlook major version.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Log;

namespace SharedAddin.Entity
{
    public class Email : IDisposable
    {
        public MailItem MailItem { get; private set; }
        public DeliveryDate DeliveryDate { get; private set; }
        public Attachments Attachments { get; private set; }
        /// <summary>
        /// Strips every character in Path.GetInvalidFileNameChars from the subject, so "Q1:
        /// report?" becomes "Q1 report" on Windows. If the subject is null or nothing is left after
        /// stripping, a new GUID string is returned instead, which differs on each read.
        /// </summary>
        public string FilesystemSafeSubjectText
        {
            get
            {
                string tempString = Guid.NewGuid().ToString();
                string subject = CleanFilesystemIllegalCharactersFromString(MailItem.Subject);
                return !string.IsNullOrEmpty(subject)
                    ? subject
                    : tempString;
            }
        }
        public Properties Properties { get; private set; }
        public Recipients Recipients { get; private set; }
        public Language Language { get; private set; }
        public Sender Sender { get; private set; }
        public Body Body { get; private set; }

        /// <summary>
        /// Each part is given the raw item and this wrapper, so the parts are built in the order
        /// listed here.
        /// </summary>
        public Email(MailItem pMailItem)
        {
            MailItem = pMailItem;
            Sender = EntityFactory.Sender(pMailItem, this);
            DeliveryDate = new DeliveryDate(pMailItem, this);
            Attachments = new Attachments(pMailItem, this);
            Properties = EntityFactory.Properties(pMailItem, this);
            Recipients = new Recipients(pMailItem, this);
            Language = new Language(pMailItem, this);
            Body = new Body(pMailItem, this);
        }

        /// <summary>
        /// Returns the moved item from the destination folder, or null if Outlook's result is not a
        /// MailItem.
        /// </summary>
        public MailItem Move(MAPIFolder pDestinationFolder)
        {
            return MailItem.Move(pDestinationFolder) as MailItem;
        }

        public void Send()
        {
            MailItem.Send();
        }

        public void Save()
        {
            MailItem.Save();
        }

        /// <summary>
        /// Releases the COM reference only when an item is held; the property is not cleared
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (MailItem != null)
                Extensions.ComCleanupExtensions.ReleaseComObject(MailItem);
        }

        /// <summary>
        /// The factory may return no account helper, in which case the new item keeps whatever
        /// account Outlook assigns by default.
        /// </summary>
        public static Email CreateMailItem()
        {
            var mailItem = Addin.Application.CreateItem(OlItemType.olMailItem) as MailItem;
            var sendUsingAccount = EntityFactory.SendUsingAccount(mailItem);
            if (sendUsingAccount != null) sendUsingAccount.SetAccount();

            return new Email(mailItem);
        }

        /// <summary>
        /// pAccountType is filled whenever the account type is known, even when the result is
        /// false, so callers can report which type was refused.
        /// </summary>
        public bool IsSupportedAccountType(out string pAccountType)
        {
            string senderAccount = string.Empty;
            pAccountType = string.Empty;
            
            var sendUsingAccount = EntityFactory.SendUsingAccount(MailItem);
            if(sendUsingAccount != null)
                senderAccount = sendUsingAccount.GetAccountType();

            // The "ol" prefix is matched without regard to case and dropped, so "olExchange" gives
            // "EXCHANGE".
            if (!string.IsNullOrEmpty(senderAccount) && senderAccount.StartsWith("ol", StringComparison.OrdinalIgnoreCase))
            {
                pAccountType = senderAccount.Substring(2).ToUpper();
            }

            if (Addin.OutlookMajorVersion == 11)  // send using account feature did not exist in outlook before 2007 
                return true;
            // An unknown account type is let through rather than refused.
            if (string.IsNullOrEmpty(senderAccount))
            {
                Logger.Log.Info("Sender account type is null or empty");
                return true;                
            }
            
            Logger.Log.Info(string.Format("Sender account type {0}",senderAccount));
            // On version 14 and later, Exchange and POP3 are accepted without regard to how many
            // accounts exist.
            if (Addin.OutlookMajorVersion >= 14)
            {
                if (senderAccount.Equals("olExchange") || senderAccount.Equals("olPop3") /*IMAP not working in Outlook 2010 due to lack of Outlook API*/)
                {
                    Logger.Log.Info("Sender account type supported");
                    return true;
                }
            }
            // This point is reached only when senderAccount is non-empty, which happens only when
            // sendUsingAccount was non-null, so the call here has an object to use.
            int numberOfAccounts = sendUsingAccount.GetNumberOfAccounts();
            // On version 12, POP3 is accepted only when there is exactly one account; any other
            // version or type ends in false.
            if (Addin.OutlookMajorVersion == 12)
            {
                if (senderAccount.Equals("olExchange") || (senderAccount.Equals("olPop3") && numberOfAccounts == 1))
                {
                    Logger.Log.Info("Sender account type supported");
                    return true;
                }
            }
            Logger.Log.Info("Sender account type not supported"); 
            return false;
        }

        /// <summary>
        /// Returns null for null input, which the subject property then replaces with a GUID.
        /// </summary>
        private string CleanFilesystemIllegalCharactersFromString(string stringToBeCleaned)
        {
            if (stringToBeCleaned == null)
                return null;
            var stringBuilder = new StringBuilder(stringToBeCleaned);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                stringBuilder.Replace(c.ToString(), string.Empty);
            }
            return stringBuilder.ToString();
        }
    }
}
