/*
 * Turns the add-in's state flags and its unauthorized reason into one status text for the UI, and
 * can also fill in a link for the UI to show beside it. GetDisplayStatus tests the flags in a
 * fixed order and uses the first that matches. Only in the disconnected case does it ask
 * GetDisconnectReason for a suffix, and that method calls GetCredentialsExpiredLinkInfo when
 * credentials have expired. The caller's ref arguments are written only on that path, and only for
 * manual login. A static Map separately turns package-state, service-result and server
 * result-status names into localized display text.
 */
using SharedAddin.Entity;
using SharedAddin.Resources.GUI;
using SharedAddin.Settings;
using SharedAddin.Util;
using System.Collections.Generic;
using SharedAddin.Services;
using Uri = SharedAddin.Util.Uri;

namespace SharedAddin.GUI
{
    internal sealed class DisplayStatus
    {
        /// <summary>
        /// Keys are the ToString names of members from three enums, and the collection initializer
        /// calls Add, so a member name shared by two of these enums would throw on the duplicate
        /// key when the type initializes. Several keys map to the same text: all three PENDING_*
        /// package states show the pending message, and OBJECT_DISPOSED_EXCEPTION shows the
        /// communication-error text.
        /// </summary>
        public static readonly Dictionary<string, string> Map = new Dictionary<string, string>()
                                                                    {                                                                    
                                                                        {PACKAGE_STATE.PACKAGE_UNRECOVERABLE.ToString(), Resources.GUI.DisplayStatus.DisplayStatusUnrecoverableError},
                                                                        {PACKAGE_STATE.PENDING_EMAIL_DELIVERY.ToString(), Resources.GUI.DisplayStatus.DisplayStatusPending},
                                                                        {PACKAGE_STATE.PENDING_PACKAGE_CREATION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusPending},
                                                                        {PACKAGE_STATE.PENDING_PACKAGE_UPLOAD.ToString(), Resources.GUI.DisplayStatus.DisplayStatusPending},
                                                                        {PACKAGE_STATE.TRANSFERRING_PACKAGE.ToString(), Resources.GUI.DisplayStatus.DisplayStatusTransferring},
                                                                        {PACKAGE_STATE.VERIFYING_FILE_DIGEST.ToString(), Resources.GUI.DisplayStatus.DisplayStatusVerifyingFileDigest},        
                                                                        {PACKAGE_STATE.CALCULATING_FILE_DIGEST.ToString(), Resources.GUI.DisplayStatus.DisplayStatusCalculatingDigest},
                                                                        {PACKAGE_STATE.PENDING_FILE_PERSISTENCE.ToString(), Resources.GUI.DisplayStatus.DisplayStatusFilePersistence},
                                                                        {SERVICE_RESULT.VERSION_MISMATCH.ToString(), Resources.GUI.DisplayStatus.DisplayStatusVersionMismatch},
                                                                        {SERVICE_RESULT.COMMUNICATION_EXCEPTION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusCommunicationError},        
                                                                        {SERVICE_RESULT.FAULT_EXCEPTION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusFaultException},
                                                                        {SERVICE_RESULT.UPLOAD_EXCEPTION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusUploadException},
                                                                        {SERVICE_RESULT.OBJECT_DISPOSED_EXCEPTION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusCommunicationError},
                                                                        {SERVICE_RESULT.TIMEOUT_EXCEPTION.ToString(), Resources.GUI.DisplayStatus.DisplayStatusConnectionTimeout},
                                                                        {SERVICE_RESULT.ABORTED_UPLOAD.ToString(), Resources.GUI.DisplayStatus.DisplayStatusAbortedUpload},
                                                                        {MailExpressService.resultStatus.OK.ToString(), Resources.GUI.DisplayStatus.DisplayStatusOK},
                                                                        {MailExpressService.resultStatus.Complete.ToString(), Resources.GUI.DisplayStatus.DisplayStatusComplete},
                                                                        {MailExpressService.resultStatus.IOError.ToString(), Resources.GUI.DisplayStatus.DisplayStatusIOError},
                                                                        {MailExpressService.resultStatus.FileSystemError.ToString(), Resources.GUI.DisplayStatus.DisplayStatusFileSystemError},   
                                                                        {MailExpressService.resultStatus.InvalidDigest.ToString(), Resources.GUI.DisplayStatus.DisplayStatusInvalidDigest},
                                                                        {MailExpressService.resultStatus.InvalidIndex.ToString(), Resources.GUI.DisplayStatus.DisplayStatusInvalidIndex},
                                                                        {MailExpressService.resultStatus.InvalidReference.ToString(), Resources.GUI.DisplayStatus.DisplayStatusInvalidReference},
                                                                        {MailExpressService.resultStatus.InvalidRequest.ToString(), Resources.GUI.DisplayStatus.DisplayStatusInvalidRequest},
                                                                        {MailExpressService.resultStatus.LicenseUnavailable.ToString(), Resources.GUI.DisplayStatus.DisplayStatusLicenseUnavailable},
                                                                        {MailExpressService.resultStatus.PolicyFailure.ToString(), Resources.GUI.DisplayStatus.DisplayStatusPolicyFailure},                                                                    
                                                                        {MailExpressService.resultStatus.TerminalState.ToString(), Resources.GUI.DisplayStatus.DisplayStatusTerminalState},
                                                                        {MailExpressService.resultStatus.ICAPViolation.ToString(), Resources.GUI.DisplayStatus.DisplayStatusICAPViolation}                        
                                                                    };
        
            /// <summary>
            /// Puts an https scheme in front of the host-and-port string from Uri.Combine to build
            /// the change-password link.
            /// </summary>
            private const string CHANGE_PASSWORD_FORMAT_STRING = "https://{0}";
        private readonly AddinSettings _addinSettings;
        private readonly AddinState _addinState;

        /// <summary>
        /// Both singletons are fetched once and read again on every call, so later changes to
        /// settings or state show up in the next status text.
        /// </summary>
        public DisplayStatus()
        {
            _addinSettings = AddinSettings.Instance;
            _addinState = AddinState.Instance;
        }

        /// <summary>
        /// The three ref arguments act as in/out values: they keep whatever the caller passed
        /// unless the expired-credentials path with manual login overwrites all three.
        /// </summary>
        public string GetDisplayStatus(ref string pStatusLinkName, ref string pStatusLinkReference, ref bool pDisplayStatusLink)
        {
            string retVal = Resources.GUI.DisplayStatus.DisconnectedFromServer;

            // Order sets priority: a state with both VERSION_MISMATCH and NO_POLICY shows the
            // version-mismatch text, and DISCONNECTED is looked at only when none of the five
            // earlier flags is set.
            if ((_addinState.State & ADDIN_STATE.IMPROPER_INITIALIZATION) == ADDIN_STATE.IMPROPER_INITIALIZATION)
                retVal = Resources.GUI.DisplayStatus.ImproperInitialization;
            else if ((_addinState.State & ADDIN_STATE.VERSION_MISMATCH) == ADDIN_STATE.VERSION_MISMATCH)
                retVal = Resources.GUI.DisplayStatus.VersionMismatch;
            else if ((_addinState.State & ADDIN_STATE.SERVICES_UNAVAILABLE) == ADDIN_STATE.SERVICES_UNAVAILABLE)
                retVal = Resources.GUI.DisplayStatus.AddinDisabledServicesUnavailable;
            else if ((_addinState.State & ADDIN_STATE.NO_POLICY) == ADDIN_STATE.NO_POLICY)
                retVal = Resources.GUI.DisplayStatus.AddinDisabledNoPolicy;
            else if ((_addinState.State & ADDIN_STATE.LICENSE_UNAVAILABLE) == ADDIN_STATE.LICENSE_UNAVAILABLE)
                retVal = Resources.GUI.DisplayStatus.LicenseUnavailable;
            else if ((_addinState.State & ADDIN_STATE.DISCONNECTED) != ADDIN_STATE.DISCONNECTED)
                retVal = Resources.GUI.DisplayStatus.ConnectedToServer;
            else if ((_addinState.State & ADDIN_STATE.DISCONNECTED) == ADDIN_STATE.DISCONNECTED)
            {
                // The reason is joined with one space; when no unauthorized reason applies it is
                // empty, and the result is the disconnected text followed by a trailing space.
                string disconnectReason = GetDisconnectReason(ref pStatusLinkName, ref pStatusLinkReference, ref pDisplayStatusLink);
                retVal = string.Format("{0} {1}", Resources.GUI.DisplayStatus.DisconnectedFromServer, disconnectReason);
            }

            return retVal;
        }

        private string GetDisconnectReason(ref string pStatusLinkName, ref string pStatusLinkReference, ref bool pDisplayStatusLink)
        {
            string host;
            int port;
            LOGIN_TYPE loginType;
            string disconnectReason = string.Empty;

            // Host, port and login type are read together under the settings lock so they form one
            // consistent set; the lock is released before the link is built.
            lock (_addinSettings)
            {
                host = _addinSettings.Host;
                port = _addinSettings.Port;
                loginType = _addinSettings.LoginType;
            }

            // UnauthorizedState is nullable; null, or a value not listed below, leaves the reason
            // empty.
            if (_addinState.UnauthorizedState != null)
            {
                if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_EXPIRED)
                {
                    disconnectReason = Resources.GUI.DisplayStatus.CredentialsExpired;
                    // Only the expired-credentials reason can produce a link; every other reason
                    // gives text alone.
                    GetCredentialsExpiredLinkInfo(loginType, host, port, ref pStatusLinkName, ref pStatusLinkReference, ref pDisplayStatusLink);
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.BAD_CREDENTIALS)
                {
                    disconnectReason = Resources.GUI.DisplayStatus.BadCredentials;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_DISABLED)
                {
                    disconnectReason = Resources.GUI.DisplayStatus.AccountDisabled;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_LOCKED)
                {
                    disconnectReason = Resources.GUI.DisplayStatus.AccountLocked;
                }
                else if (_addinState.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_NOT_PROVIDED)
                {
                    disconnectReason = Resources.GUI.DisplayStatus.CredentialsNotProvided;
                }
            }
            return disconnectReason;
        }

        private void GetCredentialsExpiredLinkInfo(LOGIN_TYPE pLoginType, string pHost, int pPort, ref string pStatusLinkName, ref string pStatusLinkReference, ref bool pDisplayStatusLink)
        {
            // For any other login type nothing is written, so the caller's link name, reference
            // and flag stay as they were passed in.
            if (pLoginType == LOGIN_TYPE.MANUAL)
            {
                pStatusLinkName = Resources.GUI.DisplayStatus.ClickHereToChangePassword;
                string combinedHost = Uri.Combine(pHost, pPort);
                pStatusLinkReference = string.Format(CHANGE_PASSWORD_FORMAT_STRING, combinedHost);
                pDisplayStatusLink = true;
            }
        }
    }
}
