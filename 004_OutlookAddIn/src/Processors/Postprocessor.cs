/*
 * Finishes a package once its upload is complete. PackageTransferComplete finds the matching email
 * in the Outbox and calls PostProcess. PostProcess removes the package attachments and send
 * settings, tags the email to be ignored, and sends one personalised copy to each recipient other
 * than the sender. It then stores the final state, updates the view and serializes the package. If
 * no email is found, the package is cleaned instead. Any exception goes to
 * HandlePostProcessingFailure, which returns the email to Drafts through the base ResetEmail,
 * shows an error unless the server object limit was hit, and cleans the package.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.Processors;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Recipient = OutlookAddIn.Entity.Recipient;

namespace OutlookAddIn.Processors
{
    /// <summary>
    /// Groups the folder, session, item identifiers, package and email into one object; the
    /// properties are set only through the constructor.
    /// </summary>
    internal class PersistAttachmentsParams
    {
        public DirectoryInfo PackageFolder { get; private set; }
        public object SessionMapiObject { get; private set; }
        public string MailItemEntryId { get; private set; }
        public string MailItemStoreId { get; private set; }
        public IPackage Package { get; private set; }
        public IEmail Email { get; private set; }

        public PersistAttachmentsParams(DirectoryInfo pPackageFolder, Object pSessionMapiObject, string pMailItemEntryId, string pMailItemStoreId, IPackage pPackage, IEmail pEmail)
        {
            PackageFolder = pPackageFolder;
            SessionMapiObject = pSessionMapiObject;
            MailItemEntryId = pMailItemEntryId;
            MailItemStoreId = pMailItemStoreId;
            Package = pPackage;
            Email = pEmail;
        }
    }

    internal sealed class Postprocessor : AbstractProcessor, IPostprocessor
    {
        private readonly IOutlookMessageBox _outlookMessageBox;
        private readonly ISendOptions _sendOptions;

        public Postprocessor(
            Application pApplication,
            IPackageStore pPackageStore, 
            IOutlookMessageBox pOutlookMessageBox, 
            ISendOptions pSendOptions,
            IEntityFactory pEntityFactory
            ) : base (pPackageStore, pEntityFactory, pApplication)
        {
            _outlookMessageBox = pOutlookMessageBox;
            _sendOptions = pSendOptions;
        }

        public void PackageTransferComplete(IPackage pPackage)
        {
            MailItem mailItem = null;

            try
            {
                //Find corresponding email.
                if (pPackage.GetCorrespondingEmailFromOutbox(ref mailItem))
                {
                    PostProcess(pPackage, mailItem);
                    // PostProcess has already set PENDING_EMAIL_DELIVERY; this overwrites it once
                    // sending has succeeded, so only this state is serialized.
                    pPackage.State = PACKAGE_STATE.PENDING_SENT_ITEM_MODIFICATION;
                    pPackage.View.UpdateView();
                    pPackage.Serialize();
                }
                else
                {
                    Logger.Log.Info("Email for uploaded package not found, deleting metadata. " +
                        string.Format("Package ID {0}, GUID {1}", pPackage.ID, pPackage.GUID));

                    pPackage.Clean();
                }
            }
            catch (Exception e)
            {
                HandlePostProcessingFailure(e, mailItem, pPackage);
            }
            finally
            {
                // The Outbox item is released on every path, including after failure handling,
                // which works on its own copy of the reference.
                if(mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        private void HandlePostProcessingFailure(Exception pException, MailItem pMailItem, IPackage pPackage)
        {
            try
            {
                // The object-count check runs before ResetEmail, and its result decides whether
                // the generic error is logged and shown.
                bool limitExceeded = SpecializedExceptionHandler.ServerObjectCountExceeded(pException, _outlookMessageBox);//Start server counting exceptions first.

                ResetEmail(ref pMailItem, pPackage, _application);
                
                if(!limitExceeded)
                {
                    Logger.Log.Error("Upload finished", pException);
                    _outlookMessageBox.ShowModal(PostProcessor.ErrorProcessingMessage, PostProcessor.ErrorProcessingCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                pPackage.Clean();
            }
            catch (Exception e)
            {
                // If the failure handling itself throws, the last-resort handler takes over for
                // the package.
                Logger.Log.Error("Handling post processing failure", e);

                SpecializedExceptionHandler.LastResortExceptionHandler(pPackage, _outlookMessageBox);
            }
        }

        private void PostProcess(IPackage pPackage, MailItem pMailItem)
        {
            IEmail email = _entityFactory.CreateEmail(pMailItem);

            //Mark as done in view
            pPackage.View.ProgressMeter.Finish();
            // The package's attachments are removed according to its embedded-attachment setting
            // before each recipient's links are added.
            email.Attachments.Remove(pPackage.Settings.ManageEmbeddedAttachments, pPackage);
            email.Properties.CreateProperty(Properties.IgnoreEmailTag, "true");
            _sendOptions.RemovePackageSettingsForEmail(email);
            
            //Change state
            pPackage.State = PACKAGE_STATE.PENDING_EMAIL_DELIVERY;

            SendPrivateEmails(pMailItem, pPackage);
        }

        private void SendPrivateEmails(MailItem pMailItem, IPackage pPackage)
        {
            Logger.Log.Info("Sending private email");

            // The sender is dropped with a case-insensitive address match; for example, recipients
            // A, b@x and B@X from sender b@x leave only A.
            List<Recipient> privateRecipients = pPackage.ExpandedRecipients.Where(r => String.Compare(r.EmailAddress, pPackage.Sender.EmailAddress, true) != 0).ToList();
            for (int index = 0; index < privateRecipients.Count; index++)
            {
                Recipient recipient = privateRecipients[index];

                MailItem sendItem = pMailItem;
                // Every recipient but the last gets a copy that is deleted after submit, and the
                // last one uses the original item. With three recipients, indexes 0 and 1 are
                // copies and index 2 sends the original. An empty list sends nothing.
                if (index < privateRecipients.Count - 1)
                {
                    sendItem = pMailItem.Copy() as MailItem;
                    sendItem.DeleteAfterSubmit = true;
                }

                IEmail email = _entityFactory.CreateEmail(sendItem);

                email.Recipients.Remove();
                email.Recipients.Add(recipient.Rfc822Address);
                // The body and links file are tailored to this recipient's address on each item
                // before it is saved and sent.
                email.Body.AlterBody(pPackage, recipient.EmailAddress, false);
                email.Attachments.AttachLinksFile(pPackage, recipient.EmailAddress, false);

                email.Save();

                sendItem.Send();

                // Only copies are released here; the original item stays owned by
                // PackageTransferComplete, which releases it.
                if(sendItem != pMailItem)
                {
                    Marshal.ReleaseComObject(sendItem);
                }
            }
        }
    }
}
