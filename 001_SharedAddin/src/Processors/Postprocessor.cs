using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.GUI;
using SharedAddin.Log;
using SharedAddin.Resources.Processors;
using SharedAddin.Upload;
using SharedAddin.Entity;
using SharedAddin.GUI.Forms;
using System.IO;

namespace SharedAddin.Processors
{
	/// <summary>
	/// Asynchronous exception-handling.
	/// Guaranteed to never fail to handle post-processing exceptions.
	/// </summary>
	internal sealed class Postprocessor : AbstractProcessor
	{
		#region members

		private readonly PackageTransferManager _packageTransferManager;
		private readonly Workspace _workspace;

		#endregion

		#region constructors

		public Postprocessor(
			PackageTransferManager pPackageTransferManager)
		{
			_workspace = Workspace.Instance;
			_packageTransferManager = pPackageTransferManager;
		}

		#endregion

		#region methods

		/// <summary>
		/// Called asynchronously when a package transfer finishes.
		///
		/// Any exception caught here will be assumed to have occurred in the
		/// Outlook environment space and it will attempt to notify the user of
		/// the problem but provide all reasonable hooks to allow the user to
		/// retry their Send operation when appropriate.
		///
		/// This is where third-party exceptions are handled and presented to
		/// the user.
		/// </summary>
		/// <param name="pUploadSuccessful"></param>
		public void UploadFinished(bool pUploadSuccessful, Package pPackage)
		{
			// Kept outside the try block so the failure handler and the finally block see the same
			// COM reference.
			MailItem mailItem = null;

			try
			{
				// Cache the mail item into mailItem if is exists
				if (pPackage.GetCorrespondingEmailFromOutbox(ref mailItem))
				{
					PostProcess(pPackage, mailItem, pUploadSuccessful);
					pPackage.View.UpdateView();
					// Serialization runs after the view update so the saved state includes the new
					// package state set in PostProcess.
					pPackage.Serialize();
				}
				else 
				{
					// Package email can't be found in outbox
					Logger.Log.Info(
						string.Format(
							"Email for uploaded package not found, deleting metadata.  Package ID {0}, GUID {1}",
							pPackage.ID,
							pPackage.GUID));

					// A missing email counts as success for the error tally, so a vanished message
					// does not push the package towards unrecoverable.
					_packageTransferManager.UpdateTransmissionErrorCount(pPackage, false);

					pPackage.Clean();
				}
			}
			catch (System.Exception e)
			{
				// The mail item may still be null here when the outbox lookup itself threw.
				HandlePostProcessingFailure(e, mailItem, pPackage);
			}
			finally
			{
				if (mailItem != null)
				{
					Extensions.ComCleanupExtensions.ReleaseComObject(mailItem);
				}
			}
		}

		/// <summary>
		/// Handles all post processing failures in a standard way:
		/// 1) Cleans package metadata.
		/// 2) Deletes temporary files.
		/// 3) Resets email body and deletes attachments.
		///
		/// If there is a cataclysmic exception thrown inside this function we
		/// enter an exception chain-reaction with the last resort exception handler,
		/// and simply hope the cleanup routine will catch the problem appropriately.
		/// </summary>
		/// <param name="pException"></param>
		/// <param name="pMailItem"></param>
		/// <param name="pPackage"></param>
		private void HandlePostProcessingFailure(
			System.Exception pException,
			MailItem pMailItem,
			Package pPackage)
		{
			try
			{
				// Every branch resets the email; they differ only in what the user is told, and a
				// server object count error shows nothing.
				if (SpecializedExceptionHandler.ServerObjectCountExceeded(pException))
				{
					ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
				}
				else if (pPackage.Result.IsICAPViolation())
				{
					ResetEmail(ref pMailItem, pPackage, _packageTransferManager);

					OutlookMessageBox.ShowModal(
						String.Format(PostProcessor.ICAPErrorMessage, pPackage.Subject),
						PostProcessor.ICAPErrorCaption,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
					HandleGeneralPostProcessingFailure(pException);
				}

				//general case home stretch
				pPackage.Clean();
			}
			catch (System.Exception e)
			{
				Logger.Log.Error("Handling post processing failure", e);
				// If cleanup itself throws, the package is handed to the last resort handler
				// instead of letting the exception escape the asynchronous callback.
				SpecializedExceptionHandler.LastResortExceptionHandler(pPackage);
			}
		}

		private void HandleGeneralPostProcessingFailure(System.Exception pException)
		{
			//general notification ramblings
			Logger.Log.Error("Upload finished", pException);
			OutlookMessageBox.ShowModal(
				PostProcessor.ErrorProcessingMessage,
				PostProcessor.ErrorProcessingCaption,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Performs all post-processing for successful & unsuccessful uploads.
		///
		/// We check the upload flag to determine what action needs taken depending
		/// on whether or not an upload was successful.
		/// </summary>
		/// <param name="pMailItem"></param>
		/// <param name="pUploadSuccessful"></param>
		private void PostProcess(Package pPackage, MailItem pMailItem, bool pUploadSuccessful)
		{
			var email = new Email(pMailItem);

			if (pUploadSuccessful)
			{
				_packageTransferManager.UpdateTransmissionErrorCount(pPackage, false);
				pPackage.View.ProgressMeter.Finish();

                // Attachments are removed before the links are added, so only the links file
                // travels with the message.
                email.Attachments.Remove(pPackage.Settings.ManageEmbeddedAttachments, pPackage);

				// This tag marks the email so that the add-in ignores it when it is sent again.
				email.Properties.CreateProperty(Properties.IgnoreEmailTag, "true");

				SendOptions.RemovePackageSettingsForEmail(email);

                if (pPackage.secureBody)
                {
                    Directory.Delete(pPackage.secureTempDirectory, true);
                    Logger.Log.Info("Secure Package Send Clean Up (Postprocessor.cs) - Temp Directory Deleted: " + pPackage.secureTempDirectory);
                }

				// The state is set before sending, so a failure during send leaves the package
				// marked as awaiting email delivery.
				pPackage.State = PACKAGE_STATE.PENDING_EMAIL_DELIVERY;

				// Download notifications and invites need a link per recipient, so each recipient
				// gets a separate message.
				if (pPackage.Settings.ReceiveDownloadNotifications || pPackage.IsInvite())
				{
					SendPrivateEmails(pMailItem, pPackage);
				}
				else
				{
					SendSharedEmail(pMailItem, pPackage);
				}
			}
			else
			{
				_packageTransferManager.UpdateTransmissionErrorCount(pPackage, true);
				//If there have been too many errors attempting this transmission, mark as unrecoverable
				if (IsPackageUnrecoverable(pPackage))
				{
					pPackage.State = PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
				}
				else
				{
					pPackage.State = PACKAGE_STATE.PENDING_PACKAGE_UPLOAD;
				}
			}
		}

		private void SendSharedEmail(MailItem pMailItem, Package pPackage)
		{
			Logger.Log.Info("Sending shared email");

			Email email = new Email(pMailItem);

			email.Body.AlterBody(pPackage, 0, false);
			email.Attachments.AttachLinksFile(pPackage, 0, false);

			// Packages that require a password keep their GUID tag and folder so they can still be
			// tracked afterwards.
			if (pPackage.Settings.RequirePasswordForDownload == false)
			{
				email.Properties.RemoveProperty(Properties.PackageGuidTag);

				_workspace.RemovePackageFolder(pPackage);
				pPackage.View.DisplayView(false);
				pPackage.View.DisposeView();
			}

			email.Save();
			pMailItem.Send();
		}

		private void SendPrivateEmails(MailItem pMailItem, Package pPackage)
		{
			Logger.Log.Info("Sending private email");

			// Index i selects the matching per-recipient URL in AlterBody and AttachLinksFile, so
			// ExpandedRecipients must line up with PrivateDownloadURLs.
			for (int i = 0; i < pPackage.ExpandedRecipients.Length; i++)
			{
				Entity.Recipient recipient = pPackage.ExpandedRecipients[i];
				MailItem currentMailItem = pMailItem;

				// The original item is sent last, so every copy is taken before the original is
				// sent.
				if (i < pPackage.ExpandedRecipients.Length - 1)
				{
					// copy the email as we will be adding to a different recipient
					currentMailItem = pMailItem.Copy() as MailItem;

					// don't want the copies to be sent immediately
					currentMailItem.DeleteAfterSubmit = true;
				}

				Email email = new Email(currentMailItem);

				email.Recipients.Remove();
				email.Recipients.Add(recipient.Rfc822Address);
				email.Body.AlterBody(pPackage, i, false);
				email.Attachments.AttachLinksFile(pPackage, i, false);

				email.Save();
				currentMailItem.Send();

				// The original is released by the caller's finally block, so only copies are
				// released here.
				if (ReferenceEquals(currentMailItem, pMailItem) == false)
				{
					Extensions.ComCleanupExtensions.ReleaseComObject(currentMailItem);
				}
			}
		}

		#endregion
	}
}
