// Stand-in for the upload server (see Program.cs), its operations. They work on a folder of its own:
// one subfolder per package holding its files as their segments arrive. Packages and files are
// known while the stand-in runs. connect hands out client-access licences on the real server; this
// stand-in has none, so connect always answers LicenseUnavailable and disconnect frees nothing.
namespace UploadServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Serialization;
    using SharedAddin.MailExpressService;

    internal sealed class UploadService
    {
        /// <summary>
        /// The policy file's root element has no namespace, nor have the elements inside it.
        /// </summary>
        private static readonly XmlSerializer PolicySerializer = new XmlSerializer(typeof(PolicyResponse), new XmlRootAttribute("PolicyResponse"));

        private readonly string _folder;
        private readonly string _policyPath;
        private readonly string[] _acceptedVersions;
        private readonly Dictionary<string, StoredPackage> _packages = new Dictionary<string, StoredPackage>();
        private readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>();

        public UploadService(string pFolder, string pPolicyPath, string[] pAcceptedVersions)
        {
            _folder = Directory.CreateDirectory(pFolder).FullName;
            _policyPath = pPolicyPath;
            _acceptedVersions = pAcceptedVersions;
        }

        /// <summary>
        /// The client versions this server works with, whatever version the client gives.
        /// </summary>
        public string[] CheckVersion(string pClientVersion)
        {
            return _acceptedVersions;
        }

        public resultStatus Connect()
        {
            return resultStatus.LicenseUnavailable;
        }

        public resultStatus Disconnect()
        {
            return resultStatus.OK;
        }

        /// <summary>
        /// The policy file that ships with the stand-in, or the one its administrator put in its
        /// folder (read at each call, so a changed policy applies at once): the fields of a
        /// PolicyResponse as XML.
        /// </summary>
        public PolicyResponse GetPolicy()
        {
            string ownPolicyPath = Path.Combine(_folder, Path.GetFileName(_policyPath));

            try
            {
                using (var stream = File.OpenRead(File.Exists(ownPolicyPath) ? ownPolicyPath : _policyPath))
                {
                    var policy = (PolicyResponse)PolicySerializer.Deserialize(stream);
                    policy.result = resultStatus.OK;
                    return policy;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return new PolicyResponse { result = resultStatus.FileSystemError };
            }
        }

        /// <summary>
        /// Makes the package's folder and IDs, and its links under this server's address: one for the
        /// package and each file, and the same again for each recipient (the sender last).
        /// </summary>
        public createPackageResponse CreatePackage(createPackageRequest pRequest, string pBaseUrl)
        {
            if (pRequest == null || pRequest.recipients == null || pRequest.recipients.Length == 0 || pRequest.segmentSize <= 0)
            {
                return new createPackageResponse { result = resultStatus.InvalidRequest };
            }

            PolicyResponse policy = GetPolicy();

            if ((pRequest.accountInvitation && !policy.accountInviteEnabled)
                || (pRequest.replyInvitation && policy.replyInviteEnabled == replyInviteBehavior.NeverInclude))
            {
                return new createPackageResponse { result = resultStatus.PolicyFailure };
            }

            // 40 characters: the add-in finds its links attachment by a name holding a 40-character ID.
            string packageID = NewID() + NewID().Substring(0, 8);
            var package = new StoredPackage
            {
                Request = pRequest,
                Folder = Directory.CreateDirectory(Path.Combine(_folder, packageID)).FullName
            };
            string packageUrl = pBaseUrl + "/download/" + packageID;

            package.Files = (pRequest.files ?? new fileRequest[0]).Select(pFile => new StoredFile
            {
                ID = NewID(),
                Name = pFile.fileName,
                Size = pFile.fileSize,
                SegmentSize = pRequest.segmentSize,
                Package = package
            }).ToArray();

            foreach (StoredFile file in package.Files)
            {
                file.Path = Path.Combine(package.Folder, file.ID);
                file.Received = new bool[(file.Size + file.SegmentSize - 1) / file.SegmentSize];
                File.Create(file.Path).Dispose();
            }

            var response = new createPackageResponse
            {
                result = resultStatus.OK,
                packageID = packageID,
                downloadUrl = packageUrl,
                files = package.Files.Select(pFile => new fileResponse { fileID = pFile.ID, downloadUrl = packageUrl + "/" + pFile.ID }).ToArray(),
                recipients = pRequest.recipients.Select(pRecipient =>
                {
                    string query = "?recipient=" + NewID();
                    return new recipientResponse
                    {
                        downloadUrl = packageUrl + query,
                        replyUrl = pRequest.replyInvitation ? pBaseUrl + "/reply/" + packageID + query : null,
                        replyAllUrl = pRequest.replyInvitation ? pBaseUrl + "/replyall/" + packageID + query : null,
                        accountUrl = pRequest.accountInvitation ? pBaseUrl + "/account" + query : null,
                        files = package.Files.Select(pFile => new fileResponse { fileID = pFile.ID, downloadUrl = packageUrl + "/" + pFile.ID + query }).ToArray()
                    };
                }).ToArray()
            };

            lock (_packages)
            {
                _packages.Add(packageID, package);

                foreach (StoredFile file in package.Files)
                {
                    _files.Add(file.ID, file);
                }
            }

            return response;
        }

        /// <summary>
        /// The first segment not yet stored, from which the client resumes.
        /// </summary>
        public fileStatusResponse FileStatus(string pFileID)
        {
            StoredFile file;
            resultStatus status = FindFile(pFileID, out file);

            if (status != resultStatus.OK)
            {
                return new fileStatusResponse { result = status };
            }

            lock (file)
            {
                return new fileStatusResponse { result = resultStatus.OK, segmentID = file.NextSegment() };
            }
        }

        /// <summary>
        /// Writes the segment at its place in the file. The client sends its whole buffer for the
        /// last segment too, so what lies past the file's size is left out.
        /// </summary>
        public resultStatus FileSegment(uploadFileSegmentRequest pRequest)
        {
            StoredFile file;
            resultStatus status = FindFile(pRequest?.fileID, out file);

            if (status != resultStatus.OK)
            {
                return status;
            }

            if (pRequest.segmentID < 0 || pRequest.segmentID >= file.Received.Length)
            {
                return resultStatus.InvalidIndex;
            }

            long offset = pRequest.segmentID * file.SegmentSize;
            int length = (int)Math.Min(file.SegmentSize, file.Size - offset);

            if (pRequest.segmentData == null || pRequest.segmentData.Length < length)
            {
                return resultStatus.InvalidRequest;
            }

            try
            {
                using (var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    stream.Position = offset;
                    stream.Write(pRequest.segmentData, 0, length);
                }
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e);
                return resultStatus.IOError;
            }

            lock (file)
            {
                file.Received[pRequest.segmentID] = true;
            }

            return resultStatus.OK;
        }

        /// <summary>
        /// Compares the SHA-1 of the stored file with the client's digest (hex, as the add-in writes
        /// it). On a mismatch the file starts over, as the client then sends it again from the start.
        /// </summary>
        public resultStatus FileComplete(fileCompleteRequest pRequest)
        {
            StoredFile file;
            resultStatus status = FindFile(pRequest?.fileID, out file);

            if (status != resultStatus.OK)
            {
                return status;
            }

            lock (file)
            {
                string digest;

                using (var stream = File.OpenRead(file.Path))
                using (var sha = SHA1.Create())
                {
                    digest = string.Concat(sha.ComputeHash(stream).Select(pByte => pByte.ToString("x2")));
                }

                if (file.NextSegment() == file.Received.Length
                    && string.Equals(digest, pRequest.digest, StringComparison.OrdinalIgnoreCase))
                {
                    return resultStatus.OK;
                }

                Array.Clear(file.Received, 0, file.Received.Length);
                return resultStatus.InvalidDigest;
            }
        }

        /// <summary>
        /// Ends the package once all its files are stored, and answers the template the add-in puts
        /// on top of the mail and the links attachment, with the placeholders it fills per recipient.
        /// </summary>
        public packageCompleteResponse PackageComplete(packageCompleteRequest pRequest, bool pPickupPageLinkOnly)
        {
            StoredPackage package;
            resultStatus status = FindPackage(pRequest?.packageID, out package);

            if (status != resultStatus.OK)
            {
                return new packageCompleteResponse { result = status };
            }

            lock (package)
            {
                if (package.Files.Any(pFile => pFile.NextSegment() < pFile.Received.Length))
                {
                    return new packageCompleteResponse { result = resultStatus.InvalidRequest };
                }

                package.Ended = true;
            }

            bool html = pRequest.templateType == templateFlavor.HTML;
            var template = new StringBuilder();
            template.Append(html ? "<p>The attachments of this message: <a href=\"${PickupPageLink}\">${PickupPageLink}</a></p>"
                                 : "The attachments of this message: ${PickupPageLink}\r\n");

            for (int i = 0; i < package.Files.Length && !pPickupPageLinkOnly; i++)
            {
                template.AppendFormat(html ? "<p><a href=\"${{FileLink.{0}}}\">{1}</a></p>" : "{1}: ${{FileLink.{0}}}\r\n",
                    i, html ? WebUtility.HtmlEncode(package.Files[i].Name) : package.Files[i].Name);
            }

            if (package.Request.replyInvitation)
            {
                template.Append(html ? "<p><a href=\"${ReplyPageLink}\">Reply</a> <a href=\"${ReplyAllPageLink}\">Reply to all</a></p>"
                                     : "Reply: ${ReplyPageLink}\r\nReply to all: ${ReplyAllPageLink}\r\n");
            }

            if (package.Request.accountInvitation)
            {
                template.Append(html ? "<p>${InviteMessageTemplate} <a href=\"${InvitePageLink}\">${InvitePageLink}</a></p>"
                                     : "${InviteMessageTemplate} ${InvitePageLink}\r\n");
            }

            var attachment = new StringBuilder("<html><body><p><a href=\"${PickupPageLink}\">All attachments</a></p>");

            for (int i = 0; i < package.Files.Length; i++)
            {
                attachment.AppendFormat("<p><a href=\"${{FileLink.{0}}}\">{1}</a></p>", i, WebUtility.HtmlEncode(package.Files[i].Name));
            }

            attachment.Append("</body></html>");

            return new packageCompleteResponse
            {
                result = resultStatus.OK,
                template = template.ToString(),
                attachment = attachment.ToString(),
                invitations = package.Request.accountInvitation
                    ? package.Request.recipients.Select(pRecipient => pRecipient.emailAddress).Distinct().Select(pAddress => new recipientContent
                    {
                        recipient = pAddress,
                        message = package.Request.sender + " invites you to open an account."
                    }).ToArray()
                    : null
            };
        }

        /// <summary>
        /// Ends the package and deletes what was stored of it.
        /// </summary>
        public resultStatus AbortPackage(string pPackageID)
        {
            StoredPackage package;
            resultStatus status = FindPackage(pPackageID, out package);

            if (status != resultStatus.OK)
            {
                return status;
            }

            lock (package)
            {
                package.Ended = true;
            }

            try
            {
                Directory.Delete(package.Folder, true);
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e);
                return resultStatus.IOError;
            }

            return resultStatus.OK;
        }

        /// <summary>
        /// InvalidReference for an ID this server never gave, TerminalState once its package ended.
        /// </summary>
        private resultStatus FindPackage(string pPackageID, out StoredPackage pPackage)
        {
            lock (_packages)
            {
                if (pPackageID == null || !_packages.TryGetValue(pPackageID, out pPackage))
                {
                    pPackage = null;
                    return resultStatus.InvalidReference;
                }
            }

            return pPackage.Ended ? resultStatus.TerminalState : resultStatus.OK;
        }

        private resultStatus FindFile(string pFileID, out StoredFile pFile)
        {
            lock (_packages)
            {
                if (pFileID == null || !_files.TryGetValue(pFileID, out pFile))
                {
                    pFile = null;
                    return resultStatus.InvalidReference;
                }
            }

            return pFile.Package.Ended ? resultStatus.TerminalState : resultStatus.OK;
        }

        private static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        private sealed class StoredPackage
        {
            public string Folder;
            public createPackageRequest Request;
            public StoredFile[] Files;
            public volatile bool Ended;
        }

        private sealed class StoredFile
        {
            public string ID;
            public string Name;
            public string Path;
            public long Size;
            public int SegmentSize;
            public bool[] Received;
            public StoredPackage Package;

            public long NextSegment()
            {
                int next = Array.IndexOf(Received, false);
                return next < 0 ? Received.Length : next;
            }
        }
    }
}
