/*
 * Keeps the state of one outgoing email package. The constructor takes a snapshot of an Outlook
 * email: subject, body, format, recipients and store ID. For secure messages it also moves the
 * body into a surrogate attachment. The package is saved as XML in its workspace folder and loaded
 * again by Deserialize. Saving works on a deep copy whose text fields are Base64-encoded, and
 * loading decodes the same fields and reattaches the runtime view and workspace. Per-recipient URL
 * getters index arrays by recipient position. Clean hides the view, removes the local folder and
 * asks the server to abort the package in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.GUI;
using SharedAddin.GUI.UserControls;
using SharedAddin.Log;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Util;
using Exception = System.Exception;

namespace SharedAddin.Entity
{
    /// <summary>
    /// The view and workspace fields are runtime-only, and XmlSerializer writes only public members
    /// anyway. After loading from XML they stay null until DeserializeHelper assigns them.
    /// </summary>
    [Serializable]
    public sealed class Package
    {
        private const int SERIALIZATION_BUFFER_SIZE = 1024;
        /// <summary>
        /// Stamped on every package built by the email constructor. A deserialized package keeps
        /// whatever version string was stored in its XML.
        /// </summary>
        private const string SERIALIZATION_VERSION = "1.0";
        private static readonly string SERIALIZED_PACKAGE_FILENAME = "Package.xml";
        public static readonly decimal MaxPackageSizeInBytesAllowed = 1180591620717411303424m;
        /// <summary>
        /// Lets Clean start DeleteServerMetadata with BeginInvoke, so the server call runs off the
        /// caller's thread.
        /// </summary>
        private delegate void DeleteServerMetadataDelegate(string pPackageId, string pGuid);

        [NonSerialized]
        private PackageView _packageView;
        [NonSerialized]
        private Workspace _workspace;

        public PackageSettings Settings { get; set; }
        public decimal Size { get; set; }
        public int SegmentSize { get; set; }
        public int UploadAttempts { get; set; }
        public int FaultCount { get; set; }
        public bool TransmissionError { get; set; }
        public bool Recoverable { get; set; }
        public bool Queued { get; set; }
        public bool secureBody { get; set; }
        public string secureBodyText { get; set; }
        public string secureTempDirectory { get; set; }
        public string LinksAttachmentTemplate { get; set; }
        public string SendersInviteMessage { get; set; }
        public string SendersHeaderMessage { get; set; }
        public string DisplayStatus { get; set; }
        public string AnonymousURL { get; set; }
        public string Version { get; set; }
        public string ID { get; set; }
        public string GUID { get; set; }
        public string Path { get; set; }
        public string Subject { get; set; }
        public string Template { get; set; }
        public string EmailBody { get; set; }
        public string To { get; set; }
        public string CarbonCopy { get; set; }
        public string BlindCarbonCopy { get; set; }
        public string StoredID { get; set; }
        public string[] PrivateURLs { get; set; }
        public string[] ReplyURLs { get; set; }
        public string[] ReplyAllURLs { get; set; }
        public string[] AccountInviteUrls { get; set; }
        public PackageFile[] Files { get; set; }
        public ServiceResult Result { get; set; }
        /// <summary>
        /// Nullable so UpdateDisplayStatus can tell "no state yet" apart from a real state. Null
        /// leaves the mapped part of the status text empty.
        /// </summary>
        public PACKAGE_STATE? State { get; set; }
        public OlBodyFormat EmailFormat { get; set; }
        public int[] EmbeddedAttachmentIndexes { get; set; }
        public Recipient[] ExpandedRecipients { get; set; }
        public Recipient Sender { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize Dictionary types, so these maps are excluded from
        /// Package.xml. After Deserialize they are null unless set again.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> AccountInviteMessages { get; set; }
        [XmlIgnore]
        public Dictionary<string, string> AccountHeaderMessages { get; set; }

        [XmlIgnore]
        public PackageView View
        {
            get { return _packageView; }
        }

        /// <summary>
        /// Needed by XmlSerializer. The view and workspace fields stay null here, which is why
        /// DeserializeHelper fills them in afterwards.
        /// </summary>
        public Package()
        {
        }

        public Package(Email pEmail, DirectoryInfo pPackageFolder, PackageSettings pSettings, int pSegmentSize)
        {
            // Saving first commits pending edits on the item, so the subject, body and recipients
            // read below match the current draft.
            pEmail.Save();

            Version = SERIALIZATION_VERSION;
            Settings = pSettings;
            SegmentSize = pSegmentSize;
            Path = pPackageFolder.FullName;
            // The folder name is the package GUID. GetFolder later finds this same folder in the
            // workspace by that value.
            GUID = pPackageFolder.Name;
            Subject = pEmail.MailItem.Subject;
            // If there are embedded attachments then the body will be replaced when the message is sent.
            // However, the subject may present a 'code' message if there is a warning about an outdated
            // protected email, so here we explicitly want to save the actual body from the email.
            EmailBody = pEmail.Body.GetBody();
            EmailFormat = pEmail.Body.GetFormat();

            // Secure branch: the body text moves to secureBodyText and EmailBody is emptied.
            // Settings and pSettings are the same object, so forcing ManageEmbeddedAttachments
            // below also changes the caller's settings.
            if (pSettings.IsSecureMessage == SEND_SECURE.YES)
            {
                // Extract body first
                secureBody = true;
                secureBodyText = pEmail.Body.GetBody();
                EmailBody = "";

                // Now forcibly set Manage Embedded to YES
                pSettings.ManageEmbeddedAttachments = true;

                // Now serialize the body into a string sutiable for hiding into the email
                using (MemoryStream newStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(secureBodyText)))
                {
                    string bodyFname = pEmail.FilesystemSafeSubjectText;
                    // The body goes in as UTF-8 bytes under the email's filesystem-safe subject.
                    // The temporary directory the surrogate returns is kept in
                    // secureTempDirectory.
                    secureTempDirectory = pEmail.Attachments.AttachSecureSurrogate(bodyFname, newStream);
                }

                Logger.Log.Info(String.Format("Secure Package Created and Body Attached (Package.cs) - GUID: {0}, Temp Directory: {1}", GUID, secureTempDirectory));
            }

            To = pEmail.MailItem.To;
            CarbonCopy = pEmail.MailItem.CC;
            BlindCarbonCopy = pEmail.MailItem.BCC;
            Recoverable = true;
            // The store ID of the item's parent folder is kept so the folder-manager lookups below
            // search the same mail store later.
            StoredID = ((MAPIFolder)pEmail.MailItem.Parent).StoreID;
            // The view is created only after every field above is set. The workspace singleton
            // captured next is needed by GetFolder, Clean and DeleteClientMetadata.
            _packageView = Addin.PackageViewer.CreateView(this);
            _workspace = Workspace.Instance;
        }

        private void DeleteClientMetadata()
        {
            // Access to the package folder is protected so we must explicitly navigate
            // to the guid folder we want to remove from under the outbox.
            DirectoryInfo guidFolder = GetFolder();
            // When the workspace no longer holds a folder for this GUID, nothing is removed and
            // nothing is logged.
            if (guidFolder != null)
            {
                _workspace.RemovePackageFolder(this);
            }
        }

        private void DeleteServerMetadata(string pPackageId, string pGuid)
        {
            // Skipped entirely on a version mismatch: no server call is made and nothing is
            // logged.
            if (!AddinState.Instance.VersionMismatch())
            {
                ServiceMethodInvoker invoker = new ServiceMethodInvoker();
                // Asks the server to abort the package by its server-side ID. The result only
                // decides which log message is written; nothing is returned to Clean.
                var result = invoker.InvokeMethod(invoker.AbortPackageDelegate, pPackageId);
                invoker.Dispose();
                if (ServiceResult.WebServiceResultOk(result))
                {
                    Logger.Log.Info(string.Format("Deleted package metadata on server, package ID {0}, GUID {1}", pPackageId, pGuid));
                }
                else
                {
                    Logger.Log.Warn(string.Format("Couldn't delete package metadata on server, package ID {0}, GUID {1}", pPackageId, pGuid));
                }
            }
        }

        public void SetExpandedRecipients(Email pEmail)
        {
            ExpandedRecipients = pEmail.Recipients.GetEnumeratedAddresses();
        }

        public void SetSender(Email pEmail)
        {
            // Sender may not be set when this is called
            Sender = new Recipient(OlMailRecipientType.olOriginator, (pEmail.Sender.GetEmailAddress()), pEmail.Sender.GetDisplayName());
        }

        public bool GetCorrespondingEmailFromOutbox(ref MailItem pMailItem)
        {
            IFolderManager folderManager = EntityFactory.FolderManager();
            // Looks in the Outbox of the store recorded in StoredID for the item tagged with this
            // package's GUID. The match is returned through pMailItem.
            return folderManager.GetCorrespondingEmailFromFolder(ref pMailItem, OlDefaultFolders.olFolderOutbox, StoredID, GUID);
        }

        public bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder)
        {
            IFolderManager folderManager = EntityFactory.FolderManager();
            return folderManager.GetCorrespondingEmailFromFolder(ref pMailItem, pDefaultFolder, StoredID, GUID);
        }

        public MAPIFolder GetFolderFromStore(OlDefaultFolders pDefaultFolder)
        {
            IFolderManager folderManager = EntityFactory.FolderManager();
            return folderManager.GetFolderFromStore(pDefaultFolder, StoredID);
        }

        public DirectoryInfo GetFolder()
        {
            return _workspace.FindPackageFolder(GUID);
        }

        public bool IsInvite()
        {
            // A null Settings counts as "not an invite". Otherwise either an account invitation or
            // a reply invitation flag is enough.
            return (Settings != null && (Settings.AccountInvitation || Settings.ReplyInvitation));
        }

        public void Clean()
        {
            // Order: hide and dispose the view, delete the local folder synchronously, then start
            // server deletion without a callback. Clean returns before the server responds, and
            // the outcome only reaches the log.
            DeleteServerMetadataDelegate deleteServerMetadataFunction = DeleteServerMetadata;
            _packageView.DisplayView(false);
            _packageView.DisposeView();
            Logger.Log.Info(string.Format("Cleaning package metadata, package ID {0}, GUID {1}", ID, GUID));
            DeleteClientMetadata();
            deleteServerMetadataFunction.BeginInvoke(ID, GUID, null, null);
        }

        public void UpdateDisplayStatus()
        {
            string displayStatus = string.Empty;

            if (State != null)
            {
                // The state is looked up in DisplayStatus.Map by its enum name.
                displayStatus = SharedAddin.GUI.DisplayStatus.Map[State.ToString()];
            }

            if (Result != null && !ServiceResult.WebServiceResultOk(Result))
            {
                // A non-OK service result is appended in parentheses, giving "Mapped (Detail)". If
                // State is null the text becomes " (Detail)" with a leading space.
                displayStatus = string.Format("{0} ({1})", displayStatus, Result.GetDisplayStatus());
            }

            DisplayStatus = displayStatus;
        }

        public string GetDownloadUrl(int pRecipientIndex)
        {
            if (PrivateURLs != null)
            {
                // When private URLs exist they are per recipient, indexed like ExpandedRecipients.
                // An index past the end throws IndexOutOfRangeException.
                return PrivateURLs[pRecipientIndex];
            }

            // Without private URLs, every recipient gets the same anonymous URL.
            return AnonymousURL;
        }

        public string GetReplyUrl(int pRecipientIndex)
        {
            if (ReplyURLs != null)
            {
                return ReplyURLs[pRecipientIndex];
            }

            // Null signals that the package has no reply links.
            return null;
        }

        public string GetReplyAllUrl(int pRecipientIndex)
        {
            if (ReplyAllURLs != null)
            {
                return ReplyAllURLs[pRecipientIndex];
            }

            return null;
        }

        public string GetAccountInviteUrl(int pRecipientIndex)
        {
            if (AccountInviteUrls != null)
            {
                return AccountInviteUrls[pRecipientIndex];
            }

            return null;
        }

        public string GetFileDownloadUrl(int pFileIndex, int pRecipientIndex)
        {
            // Delegates to the file at pFileIndex, which resolves the recipient's URL. Files must
            // be non-null and the index in range.
            return Files[pFileIndex].GetFileDownloadUrl(pRecipientIndex);
        }

        public string GetAccountSpecificMessage(int pRecipientIndex, Dictionary<string, string> pList)
        {
            string message = string.Empty;
            string emailAddress = string.Empty;

            try
            {
                // Any failure here is caught below and the empty string is returned. That includes
                // a null ExpandedRecipients, an index out of range, or an address missing from
                // pList. For example, index 2 with only two recipients logs an error and yields
                // "".
                emailAddress = ExpandedRecipients[pRecipientIndex].EmailAddress;
                message = GetRecipientSpecificMessage(emailAddress, pList);
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Could not obtain recipient specific message for recipient with email address \"{0}\", index {1}", emailAddress, pRecipientIndex), exc);
            }

            return message;
        }

        private string GetRecipientSpecificMessage(string pEmailAddress, Dictionary<string, string> pList)
        {
            string recipientSpecificMessage = string.Empty;

            if (string.IsNullOrEmpty(pEmailAddress))
            {
                Logger.Log.Error("Could not obtain recipient specific message since recipient email address was not provided");
            }
            else if (pList == null || pList.Count == 0)
            {
                Logger.Log.Error("Could not obtain recipient specific message since the list was null or empty");
            }
            else
            {
                // The dictionary indexer throws KeyNotFoundException for an unknown address.
                // GetAccountSpecificMessage catches it.
                recipientSpecificMessage = pList[pEmailAddress];
            }

            return recipientSpecificMessage;
        }

        public bool VerifyFilesExist(out string[] pInvalidFileNameList)
        {
            List<string> fileNames = new List<string>();

            // A null Files array counts as "all files exist", so the method returns true with an
            // empty list.
            if (Files != null)
            {
                foreach (PackageFile file in Files)
                {
                    // Each file reports its own validity. Only the names of invalid files are
                    // collected.
                    if (!file.Valid)
                    {
                        fileNames.Add(file.Name);
                    }
                }
            }

            pInvalidFileNameList = fileNames.ToArray();
            return fileNames.Count == 0;
        }

        public bool VerifyFilesUnmodified(Email pEmail, out string[] pChangedFileNameList)
        {
            List<string> fileNames = new List<string>();

            // WithComCleanup releases the Attachments COM collection when the using block ends.
            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                foreach (var attachment in attachments.Resource.ComLinq<Attachment>())
                {
                    // Only surrogate attachments are checked. Ordinary attachments never appear in
                    // the changed list.
                    if (pEmail.Attachments.IsSurrogate(attachment) && FileModified(pEmail, attachment))
                    {
                        fileNames.Add(attachment.DisplayName);
                    }
                }
            }

            pChangedFileNameList = fileNames.ToArray();
            return fileNames.Count == 0;
        }

        /// <summary>
        /// Compares the local file's LastWriteTime with the tick count stored on the attachment's
        /// named property when it was saved. The file counts as modified only if it is strictly
        /// newer. Equal times give a difference of 0, so the result is false.
        /// </summary>
        private bool FileModified(Email pEmail, Attachment pAttachment)
        {
            string path = SurrogateAttachments.GetSurrogatePath(pAttachment);
            var fileInformation = new FileInfo(path);
            DateTime attachmentSaveTime;
            DateTime fileLastWriteTime;
            long ticks;

            IPropertyAccessor propertyAccessor = EntityFactory.PropertyAccessor();
            object lastModifiedTime;
            if (propertyAccessor != null)
            {
                lastModifiedTime = propertyAccessor.GetProperty(pAttachment, "http://schemas.microsoft.com/mapi/string/{09219511-764E-408c-8144-DD7293B9DA13}/MailExpressLastModified");
                // A missing accessor, missing property or non-numeric value all fall through to
                // false, so the file is treated as unmodified.
                if (lastModifiedTime != null && long.TryParse(lastModifiedTime.ToString(), out ticks))
                {
                    attachmentSaveTime = new DateTime(ticks);
                    fileLastWriteTime = fileInformation.LastWriteTime;
                    return fileLastWriteTime.Subtract(attachmentSaveTime).Ticks > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the email format is acceptable.  Currently the only unacceptable type is rich text and then only if
        /// the email meets the criteria for being packaged automatically (which will cause us to process/package it on our own even
        /// though the user may have instructed the email program to send in rich text format).
        /// </summary>
        /// <param name="pMetCriteria">True if the email would (or will) be automatically packaged.</param>
        /// <returns>True if the email by controlled by MailExpress and does not use rich text format, false if the email should
        /// be in RTF format or are not controlled by MailExpress.</returns>
        public bool AcceptableEmailFormat(bool pMetCriteria)
        {
            var clientPolicy = ClientPolicy.Instance;
            var addinState = AddinState.Instance;
            bool policySet = false;
            
            // The policy flag is read under a lock on the shared ClientPolicy instance.
            lock (clientPolicy)
            {
                policySet = clientPolicy.Settings.EnforceRichTextConversion;
            }

            // Decision: a non-RTF email returns true. An RTF account invitation always returns
            // false. RTF with the enforce-conversion policy and pMetCriteria returns false. Every
            // other case returns true. Settings must be non-null on the RTF path.
            if (EmailFormat == OlBodyFormat.olFormatRichText)
            {
                // It is assumed that MailExpress controlled the sending of this email because it is an account or reply invitation.
                if (Settings.AccountInvitation)
                {
                    return false;
                }
                else if (policySet)
                {
                    // It is assumed that MailExpress controlled the sending of this email
                    if (pMetCriteria)
                    {
                        // The email met the criteria to be packaged, and it also had policy to enforce rich text conversion.
                        return false;
                    }
                }
            }

            return true;
        }

        public void Serialize()
        {
            // Prefers the folder the workspace currently knows for this GUID. It falls back to the
            // Path captured at construction.
            DirectoryInfo folder = GetFolder();
            if (folder == null)
            {
                folder = new DirectoryInfo(Path);
            }

            Serialize(folder);
        }

        // Serialization runs on the add-in's synchronization context.
        private void Serialize(DirectoryInfo pPackageFolder)
        {
            // Written as a callback so the file is produced on the add-in context. It runs only if
            // the target directory still exists; otherwise nothing is written and nothing is
            // logged.
            string destinationPath;
            DirectoryInfo packageFolder = GetFolder();

            SendOrPostCallback callback = delegate
            {
                if (pPackageFolder != null && Directory.Exists(pPackageFolder.FullName))
                {
                    try
                    {
                        destinationPath = System.IO.Path.Combine(pPackageFolder.FullName, SERIALIZED_PACKAGE_FILENAME);
                        // FileMode.Create replaces any earlier Package.xml. FileShare.None keeps
                        // other readers out until writing finishes.
                        using (FileStream resourceStream = new FileStream(destinationPath, FileMode.Create,
                                                                          FileAccess.ReadWrite, FileShare.None,
                                                                          SERIALIZATION_BUFFER_SIZE, false))
                        {
                            SerializeHelper(resourceStream);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Log.Error("Package serialization failed", exc);
                    }
                }
            };

            // Send is synchronous, so Serialize returns only after the callback has run. Errors
            // inside it are logged, not thrown.
            Addin.SyncContext.Send(callback, null);
        }

        public static bool Deserialize(DirectoryInfo pPackageFolder, out Package pPackage)
        {
            // Any failure, such as a missing Package.xml or malformed XML, is logged and reported
            // as false. Callers should go by the return value.
            pPackage = null;

            try
            {
                string sourcePath = System.IO.Path.Combine(pPackageFolder.FullName, SERIALIZED_PACKAGE_FILENAME);
                using (FileStream resourceStream = new FileStream(sourcePath, FileMode.Open,
                                                                  FileAccess.Read, FileShare.Read,
                                                                  SERIALIZATION_BUFFER_SIZE, false))
                {
                    DeserializeHelper(resourceStream, out pPackage);
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.Log.Error("Package deserialization failed", exc);
            }

            return false;
        }

        private void SerializeHelper(FileStream pStream)
        {
            // Written as UTF-16 through XmlTextWriter. The copy is what gets encoded and written,
            // so this package's own fields keep their plain text.
            Package duplicateState;
            XmlSerializer serializer = new XmlSerializer(typeof(Package));
            XmlTextWriter writer = new XmlTextWriter(pStream, System.Text.Encoding.Unicode);

            //
            // Deep copy this class so that we don't lose any code done
            // below in other threads while serializing.
            //
            duplicateState = ClassUtils.DeepCopy<Package>(this);

            //
            // Base 64 encode every member we serialize so that by
            // the time they arrive at the serialization stage they
            // are converted to strings.  This way we should be able
            // to serialize on a thread without encountering any
            // threading issues (although none were observed even
            // when performing this on the same thread).
            //
            if (duplicateState.Files != null)
            {
                // Each file's Name and Path, plus the six strings below, are the exact fields
                // DeserializeHelper decodes. A field encoded here must also be decoded there.
                foreach (var file in duplicateState.Files)
                {
                    file.Name = SharedAddin.Util.Encoding.Base64Encode(file.Name);
                    file.Path = SharedAddin.Util.Encoding.Base64Encode(file.Path);
                }
            }
            duplicateState.Subject = SharedAddin.Util.Encoding.Base64Encode(duplicateState.Subject);
            duplicateState.EmailBody = SharedAddin.Util.Encoding.Base64Encode(duplicateState.EmailBody);
            duplicateState.Template = SharedAddin.Util.Encoding.Base64Encode(duplicateState.Template);
            duplicateState.LinksAttachmentTemplate = SharedAddin.Util.Encoding.Base64Encode(duplicateState.LinksAttachmentTemplate);
            duplicateState.SendersInviteMessage = SharedAddin.Util.Encoding.Base64Encode(duplicateState.SendersInviteMessage);
            duplicateState.SendersHeaderMessage = SharedAddin.Util.Encoding.Base64Encode(duplicateState.SendersHeaderMessage);

            serializer.Serialize(writer, duplicateState);
        }

        private static void DeserializeHelper(FileStream pStream, out Package pPackage)
        {
            PackageView packageView;
            XmlSerializer serializer = new XmlSerializer(typeof(Package));
            // DTDs are prohibited and no resolver is set, so the reader does not process a DTD or
            // fetch external resources while loading.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(pStream, readerSettings))
            {
                pPackage = (Package) serializer.Deserialize(reader);
            }

            //
            // Base 64 decode every member we deserialize so that we don't
            // lose any code done below in other threads while deserializing.
            //
            pPackage.Subject = SharedAddin.Util.Encoding.Base64Decode(pPackage.Subject);
            pPackage.EmailBody = SharedAddin.Util.Encoding.Base64Decode(pPackage.EmailBody);
            pPackage.Template = SharedAddin.Util.Encoding.Base64Decode(pPackage.Template);
            pPackage.LinksAttachmentTemplate = SharedAddin.Util.Encoding.Base64Decode(pPackage.LinksAttachmentTemplate);
            pPackage.SendersInviteMessage = SharedAddin.Util.Encoding.Base64Decode(pPackage.SendersInviteMessage);
            pPackage.SendersHeaderMessage = SharedAddin.Util.Encoding.Base64Decode(pPackage.SendersHeaderMessage);
            if (pPackage.Files != null)
            {
                foreach (var file in pPackage.Files)
                {
                    file.Name = SharedAddin.Util.Encoding.Base64Decode(file.Name);
                    file.Path = SharedAddin.Util.Encoding.Base64Decode(file.Path);
                }
            }

            // Reuses a view the viewer already holds for this package, otherwise creates one.
            // Attaching the workspace singleton afterwards is what lets GetFolder and Clean work
            // on a loaded package.
            if ((packageView = Addin.PackageViewer.FindView(pPackage)) == null)
            {
                pPackage._packageView = Addin.PackageViewer.CreateView(pPackage);
            }
            else
            {
                pPackage._packageView = packageView;
            }
            pPackage._workspace = Workspace.Instance;
        }
    }
}
