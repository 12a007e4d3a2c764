/*
 * Reads the recipients of an Outlook mail item into Recipient entities, expanding distribution
 * lists member by member, and adds or deletes recipients on the item. Every expanded member keeps
 * the recipient type (To, CC, BCC) of the top-level entry it came from, and nested lists are
 * expanded recursively. Address and display name lookups go through an IRecipientInfo obtained
 * from EntityFactory.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using System;
using System.Collections.Generic;
using Exception = System.Exception;

namespace SharedAddin.Entity
{
    public class Recipients
    {
        private readonly IRecipientInfo _recipientInfo;
        private readonly MailItem _mailItem;
        private readonly Email _email;

        public Recipients(MailItem pMailItem, Email pEmail)
        {
            _recipientInfo = EntityFactory.RecipientInfo();
            _mailItem = pMailItem;
            _email = pEmail;
        }

        /// <summary>
        /// Any failure reading one top-level recipient is rethrown as MemberAccessException, so one
        /// unreadable recipient fails the whole call rather than being skipped.
        /// </summary>
        public Recipient[] GetEnumeratedAddresses()
        {
            var recipientsList = new List<Recipient>();
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in _mailItem.Recipients.ComLinq<Microsoft.Office.Interop.Outlook.Recipient>())
            {
                using (var wrappedAddressEntry = recipient.AddressEntry.WithComCleanup())
                {
                    GetEnumeratedAddressesHelper(wrappedAddressEntry.Resource, recipient, recipientsList);
                }
            }
            return recipientsList.ToArray();
        }

        /// <summary>
        /// Deletes from the last recipient to the first so the 1-based indexes still to be visited
        /// do not shift.
        /// </summary>
        public void Remove()
        {
            using(var wrappedRecipientsList = _mailItem.Recipients.WithComCleanup())
            {
                for (int j = wrappedRecipientsList.Resource.Count; j > 0; j--)
                {
                    wrappedRecipientsList.Resource[j].Delete();
                }
            }
        }
        /// <summary>
        /// The address string is added as given; it is not resolved here.
        /// </summary>
        public void Add(string pRecipient)
        {
            using (var wrappedRecipientList = _mailItem.Recipients.WithComCleanup())
            {
                wrappedRecipientList.Resource.Add(pRecipient);
            }
        }

        /// <summary>
        /// The new recipient's Type is set from the stored recipient type cast to int.
        /// </summary>
        public void Add(Recipient pRecipient)
        {
            string To = pRecipient.DisplayName;

            using(var wrappedRecipientsList = _mailItem.Recipients.WithComCleanup())
            {
                // The stored RFC 822 address is added whenever there is one, or when the display name
                // does not resolve in the address book, so the new recipient is the stored entry.
                if (!string.IsNullOrEmpty(pRecipient.Rfc822Address) || !this.Resolves(pRecipient.DisplayName))
                {
                    To = pRecipient.Rfc822Address;
                }
            
                using(var wrappedRecipient = wrappedRecipientsList.Resource.Add(To).WithComCleanup())
                {
                    wrappedRecipient.Resource.Type = (int)pRecipient.Type;
                }
            }
           
        }
        
        /// <summary>
        /// Recurses together with GetDistributionListMembers, so lists nested inside lists are
        /// expanded to any depth. Only MemberAccessException from a single member is logged and
        /// skipped; any other exception propagates.
        /// </summary>
        private void GetMemberAddresses(AddressEntry pAddressEntry, OlMailRecipientType pRecipientType, List<Recipient> pRecipientsList)
        {
            if (IsDistributionList(pAddressEntry))
            {
                GetDistributionListMembers(pAddressEntry, pRecipientType, pRecipientsList);
            }
            else
            {
                try
                {
                    pRecipientsList.Add(new Recipient(pRecipientType, GetEmailAddress(pAddressEntry), GetDisplayName(pAddressEntry)));
                }
                catch (System.MemberAccessException e) // on some distribution types Outlook does not support these properties, encountered with distribution list of type olExchangePublicFolder
                {
                    Logger.Log.Info("Could not get email address of distribution list member, email will still be sent", e);
                }
            }
        }

        /// <summary>
        /// A list whose Members collection is null adds nothing.
        /// </summary>
        private void GetDistributionListMembers(AddressEntry pAddressEntry, OlMailRecipientType pRecipientType, List<Recipient> pRecipientsList)
        {
            using(var wrappedAddressEntries = pAddressEntry.Members.WithComCleanup())
            {
                if (wrappedAddressEntries.Resource != null)
                {
                    foreach (AddressEntry distributionListMember in wrappedAddressEntries.Resource.ComLinq<AddressEntry>())
                    {
                        GetMemberAddresses(distributionListMember, pRecipientType, pRecipientsList);
                    }
                }
            }
        }

        /// <summary>
        /// The name used for logging is read before the try block, so a failure there is not
        /// wrapped. Inside the block, the original exception is logged and replaced by a
        /// MemberAccessException that carries only the recipient's name.
        /// </summary>
        private void GetEnumeratedAddressesHelper(AddressEntry pAddressEntry, Microsoft.Office.Interop.Outlook.Recipient pRecipient, List<Recipient> pRecipients)
        {
            string recipientNameForLogging = GetDisplayName(pAddressEntry);
            try
            {
                if (IsDistributionList(pAddressEntry))
                {
                    GetMemberAddresses(pAddressEntry, (OlMailRecipientType)pRecipient.Type, pRecipients);
                }
                else
                {
                    pRecipients.Add(new Recipient((OlMailRecipientType)pRecipient.Type, GetEmailAddress(pAddressEntry), GetDisplayName(pAddressEntry)));
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(string.Format("Getting email for recipient \"{0}\" while enumerating recipients", recipientNameForLogging), e);
                throw new System.MemberAccessException(string.Format(SharedAddin.Resources.Entity.Recipients.ExceptionAccessingProperty, recipientNameForLogging));
            }
        }

        /// <summary>
        /// Both Exchange distribution lists and private contact groups count as lists.
        /// </summary>
        private bool IsDistributionList(AddressEntry pAddressEntry)
        {
            return pAddressEntry.DisplayType == OlDisplayType.olDistList || pAddressEntry.DisplayType == OlDisplayType.olPrivateDistList;
        }

        private string GetEmailAddress(AddressEntry pAddressEntry)
        {
            return _recipientInfo.GetEmailAddress(pAddressEntry);
        }

        private string GetDisplayName(AddressEntry pAddressEntry)
        {
            return _recipientInfo.GetDisplayName(pAddressEntry);
        }

        /// <summary>
        /// Creates a throwaway recipient from the session only to test resolution; it is never
        /// added to the mail item.
        /// </summary>
        private bool Resolves(string pRecipientName)
        {
            using (var wrappedRecipient = _mailItem.Session.CreateRecipient(pRecipientName).WithComCleanup())
            {
                return wrappedRecipient.Resource.Resolve();
            }
        }
    }
}
