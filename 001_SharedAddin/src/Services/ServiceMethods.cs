using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.MailExpressService;
using SharedAddin.Settings;
using SharedAddin.Util;
using SharedAddin.VersionCompatibilityService;
namespace SharedAddin.Services
{
    /// <summary>
    /// This class encapsulates calls to the web services. Its methods are a one-to-one relationship with the
    /// <see cref="MailExpressServiceClient"/>'s methods.
    /// </summary>
    internal sealed class ServiceMethods
    {
        public static readonly String ClientVersion = "8.0";
        private MailExpressServiceClient _primaryClient;
        private VersionCompatibilityServiceClient _versionClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pPrimaryClient">An instance of the primary web service client.</param>
        /// <param name="pVersionClient">An instance of the version compatibility web service client.</param>
        public ServiceMethods(MailExpressServiceClient pPrimaryClient, VersionCompatibilityServiceClient pVersionClient)
        {
            _primaryClient = pPrimaryClient;
            _versionClient = pVersionClient;
        }

        /// <summary>
        /// Updates the service clients.
        /// </summary>
        /// <param name="pPrimaryClient">An instance of the primary web service client.</param>
        /// <param name="pVersionClient">An instance of the version compatibility web service client.</param>
        public void UpdateClients(MailExpressServiceClient pPrimaryClient, VersionCompatibilityServiceClient pVersionClient)
        {
            _primaryClient = pPrimaryClient;
            _versionClient = pVersionClient;
        }

        /// <summary>
        /// Version: 7.0.1
        /// 
        /// This method checks the version of the current MailExpress client against the list of compatible
        /// client versions returned by the server. If there is a match, an OK result is returned; otherwise, 
        /// a version mismatch error is returned.
        /// </summary>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult CheckVersion()
        {
            // create the response object
            var result = new ServiceResult();


            // The assembly version is sent to the server, so the server can answer with the client
            // versions it accepts.
            var currentClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var compatibleClientVersions = _versionClient.checkVersion(currentClientVersion.ToString());

            // check to see if the current plug-in version number is in the list
            if (compatibleClientVersions != null && compatibleClientVersions.Contains(ClientVersion))
            {
                // On success only WebServiceResult is set, and Result keeps its default. On a
                // mismatch only Result is set.
                result.WebServiceResult = resultStatus.OK;
            }
            else
            {
                // Otherwise, signal a version mismatch.
                result.Result = SERVICE_RESULT.VERSION_MISMATCH;
            }

            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method initiates the connection process and returns the result reported by the server.
        /// </summary>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult Connect()
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects used to send the request and recieved the response
            var soapRequest = new connect();
            var soapResponse = _primaryClient.connect(soapRequest);

            // check response
            result.WebServiceResult = soapResponse.@return;

            // return the response object
            return result;
        }

        /// <summary>
        /// This method ends the connection and returns the result reported by the server.
        /// </summary>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult Disconnect()
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects used to send the request and receive the response
            var soapRequest = new disconnect();
            var soapResponse = _primaryClient.disconnect(soapRequest);

            // check response
            result.WebServiceResult = soapResponse.@return;

            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method requests the policies valid for the user. If the server reports success, the policies
        /// are copied into the given policy settings.
        /// </summary>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult GetPolicy(PolicySettings pPolicySettings)
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects to send request and receive response
            var soapRequest = new getPolicy();
            var soapResponse = _primaryClient.getPolicy(soapRequest);

            // extract actual soap response
            var policy = soapResponse.@return;
            // The result status is read from the policy object, so the server must always return
            // one, even when it reports failure.
            result.WebServiceResult = policy.result;

            // check request result
            if (ServiceResult.WebServiceResultOk(result))
            {
                // Settings are copied only when the server reports success. On failure
                // pPolicySettings is left as it was.
                GetPolicySettings(policy, pPolicySettings);
            }

            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method prepares a package for upload. If the server was successful in creating a package
        /// each file upload in the package and the package itself are authorized for uploading.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult CreatePackage(Entity.Package pPackage)
        {
            // create the response object
            var result = new ServiceResult();


            var request = PrepareCreatePackageRequest(pPackage);


            // create instances of proxy objects to send requests and receive responses
            var soapRequest = new uploadCreatePackage(request);
            createPackageResponse response = _primaryClient.uploadCreatePackage(soapRequest).@return;

            // check response
            result.WebServiceResult = response.result;
            if (ServiceResult.WebServiceResultOk(result))
            {
                // process the reponse
                ProcessCreatePackageResponse(response, pPackage);
            }

            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method accepts a file segment and the client ID and sends it to the server using SOAP, 
        /// returning the response from the server when it is complete.
        /// </summary>
        /// <param name="pSegment"><see cref="PackageSegment"/></param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult UploadSegment(PackageSegment pSegment)
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects to send requests and receive responses
            var segmentRequest = new uploadFileSegmentRequest
            {
                fileID = pSegment.File.ID,
                segmentID = pSegment.ID,
                segmentData = pSegment.Data
            };

            var soapRequest = new uploadFileSegment(segmentRequest);
            uploadFileSegmentResponse soapResponse = _primaryClient.uploadFileSegment(soapRequest);

            // check response
            result.WebServiceResult = soapResponse.@return;


            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method gets the status of an upload. The only thing that is returned is the ID of the next
        /// segment that should be uploaded.
        /// </summary>
        /// <param name="pFileID">File ID</param>
        /// <param name="pSegmentID">The next segment ID that needs to be uploaded</param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult UploadFileStatus(string pFileID, out long pSegmentID)
        {
            // create the response object
            var result = new ServiceResult();
            // The out value is always assigned, so it reads 0 when the server reports failure.
            pSegmentID = 0;


            // create instances of proxy objects to send requests and receive responses
            var soapRequest = new uploadFileStatus(pFileID);
            fileStatusResponse soapResponse = _primaryClient.uploadFileStatus(soapRequest).@return;

            // check response
            result.WebServiceResult = soapResponse.result;
            if (ServiceResult.WebServiceResultOk(result))
            {
                // This is the ID of the next segment to upload, so the upload can resume from
                // there.
                pSegmentID = soapResponse.segmentID;
            }


            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method accepts an uploaded file ID and a SHA hash and builds a SOAP request to send to
        /// the server.
        /// </summary>
        /// <param name="pFileID">File ID</param>
        /// <param name="pDigest">File SHA digest</param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult UploadFileComplete(string pFileID, string pDigest)
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects to send requests and receive responses
            var soapRequest = new fileCompleteRequest
            {
                fileID = pFileID,
                digest = pDigest
            };
            // Despite its name, this variable holds the outgoing request wrapper.
            var soapResponse = new uploadFileComplete(soapRequest);

            // check response
            result.WebServiceResult = _primaryClient.uploadFileComplete(soapResponse).@return;

            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method accepts a package object and sends a request to the server to indicate that uploading
        /// is completed. This method returns when the server finally sends the email.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult UploadPackageComplete(Entity.Package pPackage)
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects to send requests and receive responses
            var soapRequest = new packageCompleteRequest
            {
                packageID = pPackage.ID,
            };

            // Only HTML and plain text set a template type. Any other body format, such as rich
            // text, leaves the request fields at their defaults.
            switch (pPackage.EmailFormat)
            {
                case OlBodyFormat.olFormatHTML:
                    soapRequest.templateType = templateFlavor.HTML;
                    soapRequest.templateTypeString = templateFlavor.HTML.ToString();
                    break;
                case OlBodyFormat.olFormatPlain:
                    soapRequest.templateType = templateFlavor.TEXT;
                    soapRequest.templateTypeString = templateFlavor.TEXT.ToString();
                    break;

            }

            // The pickup-link-only flag travels beside the request object, not inside it.
            var packageCompleteRequest = new uploadPackageComplete(soapRequest, pPackage.Settings.SendPickupPageLinkOnly);
            packageCompleteResponse response = _primaryClient.uploadPackageComplete(packageCompleteRequest).@return;


            // check response
            result.WebServiceResult = response.result;
            // The template, attachment template and invite messages are copied only when the
            // server reports success.
            if (ServiceResult.WebServiceResultOk(result))
            {
                pPackage.Template = response.template;
                pPackage.LinksAttachmentTemplate = response.attachment;

                GetRecipientAccountInviteMessageFromResponse(response, pPackage);
            }


            // return the response object
            return result;
        }

        /// <summary>
        /// Version: 4.0
        /// 
        /// This method accepts a PackageID and sends a request to the server to abort an ongoing upload.
        /// </summary>
        /// <param name="pPackageID">Package ID.</param>
        /// <returns><see cref="ServiceResult"/></returns>
        public ServiceResult AbortPackage(string pPackageID)
        {
            // create the response object
            var result = new ServiceResult();


            // create instances of proxy objects to send requests and receive responses
            var soapRequest = new uploadAbortPackage(pPackageID);
            uploadAbortPackageResponse soapResponse = _primaryClient.uploadAbortPackage(soapRequest);

            // check response
            result.WebServiceResult = soapResponse.@return;


            // return the response object
            return result;
        }

        /// <summary>
        /// Prepares a create package request request.
        /// </summary>
        /// <param name="pPackage">The <see cref="Package"/> to use to populate the request.</param>
        /// <returns>A populated <see cref="createPackageRequest"/> instance.</returns>
        private createPackageRequest PrepareCreatePackageRequest(Package pPackage)
        {
            var request = new createPackageRequest();

            // Each helper fills its own part of the same request object, so the order of these
            // calls does not change the result.
            PrepareCreatePackageFilesRequest(pPackage, request);
            PrepareCreatePackageRecipientRequest(pPackage, request);
            PrepareCreatePackageRequestPassphrase(pPackage, request);
            PrepareCreatePackageRequestLinkExpiration(pPackage, request);
            PrepareCreatePackageExpireLinkOnFirstVisit(pPackage, request);

            // A null subject is replaced with an empty string because the request field must not
            // be null.
            request.subject = pPackage.Subject ?? string.Empty; // subject can not be null for the request
            request.pickupAuthenticationRequired = pPackage.Settings.PickupAuthentication;
            request.notifyOnDownload = pPackage.Settings.ReceiveDownloadNotifications;
            request.accountInvitation = pPackage.Settings.AccountInvitation;
            request.replyInvitation = pPackage.Settings.ReplyInvitation;
            request.secureBody = pPackage.secureBody;
            request.secureBodyText = pPackage.secureBodyText;
            // Sender must not be null here. The recipient helper above also reads
            // Sender.Rfc822Address.
            request.sender = pPackage.Sender.Rfc822Address;
            request.locale = pPackage.Settings.Language;
            request.segmentSize = pPackage.SegmentSize;

            return request;
        }

        /// <summary>
        /// Processes a create package response.
        /// </summary>
        /// <param name="pResponse">The <see cref="createPackageResponse"/> instance to process.</param>
        /// <param name="pPackage">The <see cref="Package"/> instance to populate with the response's contents.</param>
        private void ProcessCreatePackageResponse(createPackageResponse pResponse, Package pPackage)
        {
            // extract results
            var fileResponses = pResponse.files;
            var recipientResponses = pResponse.recipients;

            pPackage.ID = pResponse.packageID;
            pPackage.AnonymousURL = pResponse.downloadUrl;

            // A package ID and anonymous URL are stored even when the recipient or file lists are
            // missing. Each list is processed only when it is present.
            if (recipientResponses != null)
            {
                GetPackageDetailsFromRecipientResponse(recipientResponses, pPackage);
            }

            if (fileResponses != null)
            {
                GetPackageDetailsFromFileResponse(fileResponses, pPackage);
            }
        }

        /// <summary>
        /// Gets both private and group reply URLs from the recipent response
        /// </summary>
        /// <param name="pRecipientResponses">An array of recipient responses.</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetReplyUrlsFromRecipientResponse(recipientResponse[] pRecipientResponses, Package pPackage)
        {
            var replyAllURLs = new List<string>();
            var replyUrls = new List<string>();

            for (var i = 0; i < pRecipientResponses.Length; i++)
            {
                if (!string.IsNullOrEmpty(pRecipientResponses[i].replyAllUrl))
                    replyAllURLs.Add(pRecipientResponses[i].replyAllUrl);

                if (!string.IsNullOrEmpty(pRecipientResponses[i].replyUrl))
                    replyUrls.Add(pRecipientResponses[i].replyUrl);
            }

            // The package arrays are only replaced when at least one URL was found. Otherwise they
            // keep whatever they already held and are not set to an empty array.
            if (replyAllURLs.Count > 0)
                pPackage.ReplyAllURLs = replyAllURLs.ToArray();

            if (replyUrls.Count > 0)
                pPackage.ReplyURLs = replyUrls.ToArray();
        }

        /// <summary>
        /// Extracts the account invite URLs from the package details in the recipient response.
        /// </summary>
        /// <param name="pRecipientResponses">An array of recipient responses.</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetAccountInviteUrlsFromRecipientResponse(recipientResponse[] pRecipientResponses, Package pPackage)
        {
            var inviteURLs = new List<string>();
            for (var i = 0; i < pRecipientResponses.Length; i++)
            {
                if (!string.IsNullOrEmpty(pRecipientResponses[i].accountUrl))
                    inviteURLs.Add(pRecipientResponses[i].accountUrl);
            }

            // As with the reply URLs, an empty result leaves AccountInviteUrls unchanged.
            if (inviteURLs.Count > 0)
                pPackage.AccountInviteUrls = inviteURLs.ToArray();
        }

        /// <summary>
        /// Extracts the downoad URLs from the package details in the recipient response
        /// </summary>
        /// <param name="pRecipientResponses">Recipient responses</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetFileDetailsFromRecipientResponse(recipientResponse[] pRecipientResponses, Entity.Package pPackage)
        {
            // The matrix is indexed [file, recipient], while the response is read recipient by
            // recipient, so each recipient's file list is written down a column. It assumes every
            // recipient's files array has no more entries than pPackage.Files; a longer list would
            // index past the first dimension.
            var downloadUrls = new string[pPackage.Files.Length, pRecipientResponses.Length];
            var fileIDs = new string[pPackage.Files.Length];
            var privateUrls = new List<string>();
            for (var i = 0; i < pRecipientResponses.Length; i++)
            {
                if (!string.IsNullOrEmpty(pRecipientResponses[i].downloadUrl))
                {
                    privateUrls.Add(pRecipientResponses[i].downloadUrl);
                }

                for (var j = 0; j < pRecipientResponses[i].files.Length; j++)
                {
                    downloadUrls[j, i] = pRecipientResponses[i].files[j].downloadUrl;
                    // File IDs are taken by position and overwritten by every recipient, so the
                    // last recipient's list decides each ID. This relies on the server returning
                    // files in the same order as they were sent in the request.
                    fileIDs[j] = pRecipientResponses[i].files[j].fileID;
                }
            }

            // PrivateURLs only holds recipients with a non-empty download URL, so its indexes need
            // not line up with the per-file PrivateDownloadURLs arrays, which keep one slot per
            // recipient.
            pPackage.PrivateURLs = privateUrls.ToArray();
            // With 2 files and 3 recipients, Files[0].PrivateDownloadURLs becomes {url[0,0],
            // url[0,1], url[0,2]}, one entry per recipient in response order. Slots a recipient
            // did not fill stay null.
            for (var i = 0; i < pPackage.Files.Length; i++)
            {
                // Make a new download urls matrix
                pPackage.Files[i].PrivateDownloadURLs = new string[pRecipientResponses.Length];
                for (var j = 0; j < pRecipientResponses.Length; j++)
                {
                    pPackage.Files[i].PrivateDownloadURLs[j] = downloadUrls[i, j];
                }

                pPackage.Files[i].ID = fileIDs[i];
            }
        }

        /// <summary>
        /// Reads the recipient responses and gets package details from it.
        /// </summary>
        /// <param name="pRecipientResponses">The recipient responses.</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetPackageDetailsFromRecipientResponse(recipientResponse[] pRecipientResponses, Entity.Package pPackage)
        {
            GetReplyUrlsFromRecipientResponse(pRecipientResponses, pPackage);
            GetAccountInviteUrlsFromRecipientResponse(pRecipientResponses, pPackage);

            // Per-file recipient details are skipped when the package has no files, because the
            // matrix is sized by the file count.
            if (pPackage.Files != null && pPackage.Files.Length > 0)
            {
                GetFileDetailsFromRecipientResponse(pRecipientResponses, pPackage);
            }
        }

        /// <summary>
        /// Reads the file responses and gets package details from it.
        /// </summary>
        /// <param name="pResponseFiles">The file responses.</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetPackageDetailsFromFileResponse(fileResponse[] pResponseFiles, Entity.Package pPackage)
        {
            // Files are matched by position, so the server's file list must follow the request
            // order and must not be longer than pPackage.Files.
            for (var i = 0; i < pResponseFiles.Length; i++)
            {
                pPackage.Files[i].AnonymousDownloadURL = pResponseFiles[i].downloadUrl;
                // These IDs overwrite the ones set from the recipient responses, because the file
                // responses are processed after the recipients in ProcessCreatePackageResponse.
                pPackage.Files[i].ID = pResponseFiles[i].fileID;
            }
        }

        /// <summary>
        /// Reads the package complete response and gets the invite email from it.
        /// </summary>
        /// <param name="pResponse">The package complete response.</param>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        private void GetRecipientAccountInviteMessageFromResponse(packageCompleteResponse pResponse, Entity.Package pPackage)
        {
            if (pResponse.headers != null && pResponse.headers.Length > 0)
            {
                // Dictionary.Add throws on a duplicate key, so the server must return each
                // recipient only once per list. The sender's message is matched with a
                // case-sensitive Equals against Sender.EmailAddress.
                pPackage.AccountHeaderMessages = new Dictionary<string, string>();
                foreach (recipientContent recipientHeaderMessage in pResponse.headers)
                {
                    pPackage.AccountHeaderMessages.Add(recipientHeaderMessage.recipient, recipientHeaderMessage.message);
                    if (recipientHeaderMessage.recipient.Equals(pPackage.Sender.EmailAddress))
                    {
                        pPackage.SendersHeaderMessage = recipientHeaderMessage.message;
                    }
                }
            }

            if (pResponse.invitations != null && pResponse.invitations.Length > 0)
            {
                // Invitations follow the same rules as headers: unique recipients, and a
                // case-sensitive match for the sender.
                pPackage.AccountInviteMessages = new Dictionary<string, string>();
                foreach (recipientContent recipientInvite in pResponse.invitations)
                {
                    pPackage.AccountInviteMessages.Add(recipientInvite.recipient, recipientInvite.message);
                    if (recipientInvite.recipient.Equals(pPackage.Sender.EmailAddress))
                    {
                        pPackage.SendersInviteMessage = recipientInvite.message;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the policy settings to play the plug-in with, based on the latest policies from the PolicyResponse.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            // Each helper sets its own group of settings, so the order does not matter. Any
            // exception stops the remaining helpers, and the settings already written stay in
            // place.
            GetUsageRequiredPolicySettings(pPolicyResponse, pPolicySettings);
            GetReplyInvitePolicySettings(pPolicyResponse, pPolicySettings);
            GetAccountInvitesPolicySettings(pPolicyResponse, pPolicySettings);
            GetFileSizePolicySettings(pPolicyResponse, pPolicySettings);
            GetFileTypesPolicySettings(pPolicyResponse, pPolicySettings);
            GetNumberOfAttachmentsPolicySettings(pPolicyResponse, pPolicySettings);
            GetLinkExpirationPolicySettings(pPolicyResponse, pPolicySettings);
            GetManageEmbeddedAttachmentsPolicySettings(pPolicyResponse, pPolicySettings);
            GetPickupAuthenticationPolicySettings(pPolicyResponse, pPolicySettings);
            GetBehaviorWhenServerUnavailablePolicySettings(pPolicyResponse, pPolicySettings);
            GetDigestValidationPolicySettings(pPolicyResponse, pPolicySettings);
            GetRichTextPolicySettings(pPolicyResponse, pPolicySettings);
            GetLinksAttachmentPolicySettings(pPolicyResponse, pPolicySettings);
            GetSupportedLanguages(pPolicyResponse, pPolicySettings);
            GetMaxMessageSize(pPolicyResponse, pPolicySettings);
            GetMaxPackageSize(pPolicyResponse, pPolicySettings);
        }

        private void GetMaxMessageSize(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.MaxMessageSize = pPolicyResponse.messageSizeThreshold;
            pPolicySettings.MaxMessageSizeEnabled = pPolicyResponse.messageSizeEnabled;
        }

        private void GetMaxPackageSize(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            // decimal.Parse uses the current culture and throws if maxSize is null or not numeric,
            // which aborts GetPolicy partway through.
            pPolicySettings.MaxPackageSize = decimal.Parse(pPolicyResponse.maxSize);
            pPolicySettings.MaxPackageSizeEnabled = pPolicyResponse.limitMaxSize;
        }

        private void GetSupportedLanguages(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.Languages = pPolicyResponse.activeLocales;
            pPolicySettings.DefaultLanguage = pPolicyResponse.defaultLocale;
        }

        private void GetLinksAttachmentPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.LinksAttachmentPattern = pPolicyResponse.attachmentNamePattern;
        }

        /// <summary>
        /// Gets the reply invite policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetReplyInvitePolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            // An unlisted reply-invite value leaves all three reply-link settings unchanged.
            switch (pPolicyResponse.replyInviteEnabled)
            {
                case replyInviteBehavior.AlwaysInclude:
                    pPolicySettings.ReplyLinkEnabled = true;
                    pPolicySettings.ReplyLinkEnforced = true;
                    pPolicySettings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.ALWAYS;
                    break;

                case replyInviteBehavior.NeverInclude:
                    pPolicySettings.ReplyLinkEnabled = false;
                    pPolicySettings.ReplyLinkEnforced = true;
                    pPolicySettings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
                    break;

                case replyInviteBehavior.UserChoice:
                    pPolicySettings.ReplyLinkEnabled = true;
                    // Under user choice, the default for whether the link is included comes from a
                    // second policy field.
                    pPolicySettings.ReplyLinkEnforced = false;

                    GetReplyInviteUserChoiceDefaultPolicySettings(pPolicyResponse, pPolicySettings);
                    break;
            }
        }

        /// <summary>
        /// Gets the reply invite user choice default policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetReplyInviteUserChoiceDefaultPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            switch (pPolicyResponse.alwaysIncludeReplyInvite)
            {
                case replyInviteUserChoiceDefaultBehavior.Always:
                    pPolicySettings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.ALWAYS;
                    break;

                case replyInviteUserChoiceDefaultBehavior.Managed:
                    pPolicySettings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.WHEN_MANAGED;
                    break;

                case replyInviteUserChoiceDefaultBehavior.Never:
                    pPolicySettings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
                    break;
            }
        }

        /// <summary>
        /// Gets the sample account invite policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetAccountInvitesPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            var accountinvites = new List<SampleInvitation>();

            // This throws if the server sends no sample invitations array.
            foreach (sampleInviteResponse sampleInviteResponse in pPolicyResponse.sampleInviteResponses)
            {
                accountinvites.Add(new SampleInvitation(sampleInviteResponse.HTML,
                                                        sampleInviteResponse.text,
                                                        sampleInviteResponse.subject,
                                                        sampleInviteResponse.locale));
            }

            pPolicySettings.SampleInvitations = accountinvites.ToArray();
            pPolicySettings.AccountInvitesEnabled = pPolicyResponse.accountInviteEnabled;
        }

        /// <summary>
        /// Gets the usage required policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetUsageRequiredPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            switch (pPolicyResponse.pluginUsageRequired)
            {
                case pluginUsageRequired.Always:
                    pPolicySettings.UsageRequired = USAGE_REQUIRED.AlWAYS;
                    break;

                case pluginUsageRequired.BasedOnPolicy:
                    pPolicySettings.UsageRequired = USAGE_REQUIRED.BASED_ON_POLICY;
                    break;

                case pluginUsageRequired.DontRequire:
                    pPolicySettings.UsageRequired = USAGE_REQUIRED.DONT_REQUIRE;
                    break;
            }
        }

        /// <summary>
        /// Gets the link expiration policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetLinkExpirationPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.LinkExpirationEnabled = pPolicyResponse.linkExpirationEnabled;
            // linkExpiration must be present. Its number is copied even when expiration is
            // disabled.
            pPolicySettings.LinkExpiration = pPolicyResponse.linkExpiration.number;

            // For an unlisted time unit, LinkExpirationUnit keeps its previous value.
            switch (pPolicyResponse.linkExpiration.timeUnit)
            {
                case unitOfTime.DAYS:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.DAYS;
                    break;

                case unitOfTime.HOURS:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.HOURS;
                    break;

                case unitOfTime.MINUTES:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.MINUTES;
                    break;

                case unitOfTime.MONTHS:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.MONTHS;
                    break;

                case unitOfTime.WEEKS:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.WEEKS;
                    break;

                case unitOfTime.YEARS:
                    pPolicySettings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.YEARS;
                    break;
            }
        }

        /// <summary>
        /// Gets the behavior policy settings when the server is unavailable.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetBehaviorWhenServerUnavailablePolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            switch (pPolicyResponse.whenDisconnected)
            {
                case disconnectBehavior.Queue:
                    pPolicySettings.ServerUnavailableBehavior = SERVER_UNAVAILABLE.QUEUE;
                    break;

                case disconnectBehavior.Send:
                    pPolicySettings.ServerUnavailableBehavior = SERVER_UNAVAILABLE.SEND;
                    break;

                // Unset is mapped to PROMPT, so the user is asked what to do.
                case disconnectBehavior.Unset:
                    pPolicySettings.ServerUnavailableBehavior = SERVER_UNAVAILABLE.PROMPT;
                    break;
            }
        }

        /// <summary>
        /// Gets the file size policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetFileSizePolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            var destinationFileSizeUnit = FILE_SIZE_UNIT.KB;
            long destinationFileSize = 0;

            // save the enabled policy
            pPolicySettings.TotalFileSizeEnabled = pPolicyResponse.fileSizeEnabled;

            // convert the number of bytes
            var formattedFileSize = IOUtils.FormatFileSize((decimal)pPolicyResponse.fileSizeThreshold, false, false);

            // parse the file size
            if (IOUtils.GetFormattedFileSizeParts(formattedFileSize, ref destinationFileSize, ref destinationFileSizeUnit))
            {
                pPolicySettings.TotalFileSize = destinationFileSize;
                pPolicySettings.TotalFileSizeUnit = destinationFileSizeUnit;
            }
        }

        /// <summary>
        /// Gets the file type policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetFileTypesPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.FileTypeEnabled = pPolicyResponse.fileExtensionEnabled; // the policy response enabled
            pPolicySettings.FileTypes = pPolicyResponse.fileExtensions; // file types
            pPolicySettings.ExcludedFileTypeEnabled = pPolicyResponse.limitExtensions; // the policy enabled value
            pPolicySettings.ExcludedFileTypes = pPolicyResponse.extensionsExcluded; // the excluded file types
        }

        /// <summary>
        /// Gets the number of attachments file policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetNumberOfAttachmentsPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.NumberOfAttachmentsEnabled = pPolicyResponse.attachmentCountEnabled;
            pPolicySettings.NumberOfAttachments = pPolicyResponse.attachmentCount;
        }

        /// <summary>
        /// Gets the manage embedded policy setting.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetManageEmbeddedAttachmentsPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.ManageEmbeddedAttachments = pPolicyResponse.embeddedEnabled;
        }

        /// <summary>
        /// Gets the pickup authentication policy setting.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetPickupAuthenticationPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.PickupAuthentication = pPolicyResponse.pickupAuthenticationRequired;
        }

        /// <summary>
        /// Gets the digest validation policy setting.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetDigestValidationPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            // The server reports whether the integrity check is on, so the setting is stored as
            // its inverse.
            pPolicySettings.IgnoreDigestValidation = !pPolicyResponse.integrityCheckEnabled;
        }

        /// <summary>
        /// Gets the rich text policy settings.
        /// </summary>
        /// <param name="pPolicyResponse"><see cref="PolicyResponse"/></param>
        /// <param name="pPolicySettings"><see cref="PolicySettings"/></param>
        private void GetRichTextPolicySettings(PolicyResponse pPolicyResponse, PolicySettings pPolicySettings)
        {
            pPolicySettings.EnforceRichTextConversion = pPolicyResponse.enforceRtfConversion;
        }

        /// <summary>
        /// Prepare the createPackageRequest recipient request from the package.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <param name="pRequest"><see cref="createPackageRequest"/></param>
        private void PrepareCreatePackageRecipientRequest(Entity.Package pPackage, createPackageRequest pRequest)
        {
            // One extra slot is reserved at the end for the sender, sent as the Originator. After
            // the loop, i equals ExpandedRecipients.Length, which is exactly that last slot.
            var recipients = new recipientRequest[pPackage.ExpandedRecipients.Length + 1];
            var i = 0;
            for (; i < pPackage.ExpandedRecipients.Length; i++)
            {
                recipients[i] = new recipientRequest();
                recipients[i].emailAddress = pPackage.ExpandedRecipients[i].Rfc822Address;

                switch (pPackage.ExpandedRecipients[i].Type)
                {
                    case OlMailRecipientType.olTo:
                        recipients[i].type = recipientType.To;
                        recipients[i].typeString = recipientType.To.ToString();
                        break;

                    case OlMailRecipientType.olCC:
                        recipients[i].type = recipientType.Cc;
                        recipients[i].typeString = recipientType.Cc.ToString();
                        break;

                    case OlMailRecipientType.olBCC:
                        recipients[i].type = recipientType.Bcc;
                        recipients[i].typeString = recipientType.Bcc.ToString();
                        break;

                    // Any recipient type other than To, Cc or Bcc is sent as To, so the server
                    // always receives one of these three types.
                    default: // treat it as a To field
                        recipients[i].type = recipientType.To;
                        recipients[i].typeString = recipientType.To.ToString();
                        break;
                }
            }
            // This write depends on i still holding the loop's final value, so i is declared
            // outside the loop.
            recipients[i] = new recipientRequest();
            recipients[i].type = recipientType.Originator;
            recipients[i].emailAddress = pPackage.Sender.Rfc822Address;
            recipients[i].typeString = recipientType.Originator.ToString();
            pRequest.recipients = recipients;
        }

        /// <summary>
        /// Prepare the createPackageRequest file request from the package.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <param name="pRequest"><see cref="createPackageRequest"/></param>
        private void PrepareCreatePackageFilesRequest(Entity.Package pPackage, createPackageRequest pRequest)
        {
            // When the package has no files, the request carries null instead of an empty array.
            fileRequest[] files = null;

            if (pPackage.Files != null && pPackage.Files.Length > 0) // create the files
            {
                files = new fileRequest[pPackage.Files.Length];
                fileRequest file;

                for (var i = 0; i < pPackage.Files.Length; i++)
                {
                    file = new fileRequest
                    {
                        fileName = pPackage.Files[i].Name,
                        fileSize = pPackage.Files[i].Size
                    };
                    files[i] = file;
                }
            }
            pRequest.files = files;
        }

        /// <summary>
        /// Prepare the createPackageRequest link expiration request from the package.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <param name="pRequest"><see cref="createPackageRequest"/></param>
        private void PrepareCreatePackageRequestLinkExpiration(Entity.Package pPackage, createPackageRequest pRequest)
        {
            unitOfTime timeUnit;
            switch (pPackage.Settings.LinkExpirationUnit)
            {
                case LINK_EXPIRATION_UNIT.DAYS:
                    timeUnit = unitOfTime.DAYS;
                    break;
                case LINK_EXPIRATION_UNIT.HOURS:
                    timeUnit = unitOfTime.HOURS;
                    break;
                case LINK_EXPIRATION_UNIT.MINUTES:
                    timeUnit = unitOfTime.MINUTES;
                    break;
                case LINK_EXPIRATION_UNIT.MONTHS:
                    timeUnit = unitOfTime.MONTHS;
                    break;
                case LINK_EXPIRATION_UNIT.WEEKS:
                    timeUnit = unitOfTime.WEEKS;
                    break;
                case LINK_EXPIRATION_UNIT.YEARS:
                    timeUnit = unitOfTime.YEARS;
                    break;
                // Any unit not listed here falls back to days.
                default:
                    timeUnit = unitOfTime.DAYS;
                    break;
            }

            pRequest.expireAfterTimeUnit = timeUnit;
            // The unit is sent both as an enum value and as its name.
            pRequest.expireAfterTimeUnitString = timeUnit.ToString();
            pRequest.linkExpirationEnabled = pPackage.Settings.LinkExpirationEnabled;
            pRequest.expireAfterAmount = pPackage.Settings.LinkExpiration;
        }

        /// <summary>
        ///  Prepare the createPackageRequest expire on first view request from the package.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <param name="pRequest"><see cref="createPackageRequest"/></param>
        private void PrepareCreatePackageExpireLinkOnFirstVisit(Entity.Package pPackage, createPackageRequest pRequest)
        {
            pRequest.linkExpiredOnFirstVisit = pPackage.Settings.ExpireLinkOnFirstVisit;
        }

        /// <summary>
        ///  Prepare the createPackageRequest passphrase request from the package.
        /// </summary>
        /// <param name="pPackage"><see cref="Entity.Package"/></param>
        /// <param name="pRequest"><see cref="createPackageRequest"/></param>
        private void PrepareCreatePackageRequestPassphrase(Entity.Package pPackage, createPackageRequest pRequest)
        {
            // The stored download password is unprotected just before it is sent. When no password
            // is required, passphrase keeps its default.
            if (pPackage.Settings.RequirePasswordForDownload)
                pRequest.passphrase = Encryption.Unprotect(pPackage.Settings.PasswordForDownload);
        }
    }
}
