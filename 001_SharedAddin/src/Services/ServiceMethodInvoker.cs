/*
 * Runs calls to two WCF clients, a primary mail service and a version-compatibility service, and
 * turns the outcome into a ServiceResult plus flags in the shared AddinState singleton. Callers
 * pass one of the exposed delegates to InvokeMethod, which calls MethodInvoker and repeats the
 * call while it ends in a timeout. MethodInvoker makes sure both clients exist, calls the
 * delegate's method on the shared ServiceMethods object by reflection, and on success clears the
 * failure flags. Any exception is unwrapped, mapped to a SERVICE_RESULT code and, for web errors,
 * inspected for HTTP status and Warning headers. Unless state changes are suppressed, the results
 * update the DISCONNECTED, SERVICES_UNAVAILABLE, LICENSE_UNAVAILABLE, VERSION_MISMATCH and
 * unauthorized state.
 */
using System;
using System.Net;
using System.IO;
using System.ServiceModel;
using System.Reflection;

using Entity = SharedAddin.Entity;
using Settings = SharedAddin.Settings;
using Log = SharedAddin.Log;
using GUI = SharedAddin.GUI;

namespace SharedAddin.Services
{
    internal sealed class ServiceMethodInvoker : IDisposable
    {
        #region Service Delgate Methods

        /// <summary>
        /// MethodInvoker uses only a delegate's MethodInfo and invokes it on _serviceMethods. Each
        /// signature here must match the ServiceMethods method it is bound to in Initialize, and
        /// the method name also decides the developer-tools test and the Connect and CheckVersion
        /// state rules.
        /// </summary>
        public delegate ServiceResult DelegateNoParams();

        public delegate ServiceResult DelgateGetPolicy(Settings.PolicySettings pPolicySettings);

        public delegate ServiceResult DelegateCreatePackage(Entity.Package pPackage);

        public delegate ServiceResult DelegateUploadSegment(Entity.PackageSegment pSegment);

        /// <summary>
        /// MethodInfo.Invoke writes the out value back into the parameters array, so a caller of
        /// InvokeMethod reads the segment ID from its own array at index 1 after the call.
        /// </summary>
        public delegate ServiceResult DelegateUploadFileStatus(String pFileID, out long pSegmentID);

        public delegate ServiceResult DelegateAbortPackage(String pPackageID);

        public delegate ServiceResult DelegateUploadPackageComplete(Entity.Package pPackage);

        public delegate ServiceResult DelegateUploadFileComplete(String pFileID, String pDigest);

        #endregion Service Delgate Methods

        /// <summary>
        /// The path includes ServiceMethods.ClientVersion, so the primary endpoint changes with the
        /// client version, while the version service URL does not; the {0} slot is passed to
        /// ServiceClient unfilled.
        /// </summary>
        private static readonly String PRIMARY_SERVICE_URL_TEMPLATE = 
            "https://{0}/svc/mailexpress/" + ServiceMethods.ClientVersion;
        private static readonly String VERSION_SERVICE_URL_TEMPLATE = 
            "https://{0}/svc/version";

        /// <summary>
        /// These must equal the ServiceMethods method names exactly, because they are compared with
        /// pDelegate.Method.Name to decide which calls may change the licence and version flags.
        /// </summary>
        public const String CheckVersionMethodName = "CheckVersion";
        public const String ConnectMethodName = "Connect";

        /// <summary>
        /// These are matched exactly against the lowercased Warning header of a 401 response, so
        /// they must stay in lowercase.
        /// </summary>
        private const String CREDENTIALS_NOT_PROVIDED = 
            "authenticationcredentialsnotfoundexception";
        private const String CREDENTIALS_EXPIRED_TOKEN = "credentialsexpiredexception";
        private const String BAD_CREDENTIALS_TOKEN = "badcredentialsexception";
        private const String ACCOUNT_DISABLED_TOKEN = "disabledexception";
        private const String ACCOUNT_LOCKED_TOKEN = "lockedexception";

        private readonly ServiceClient<
            MailExpressService.MailExpressServiceClient, 
            MailExpressService.MailExpressService> _primaryClient;

        private readonly ServiceClient<
            VersionCompatibilityService.VersionCompatibilityServiceClient,
            VersionCompatibilityService.VersionCompatibilityService> _versionClient;

        /// <summary>
        /// When true, every Update* helper returns without touching AddinState. It is false for the
        /// default constructor, optional for the timeout constructor and always true for the
        /// explicit-credentials constructor.
        /// </summary>
        private readonly Boolean _suppressStateChange;

        /// <summary>
        /// These four are set only in Initialize, which every constructor calls after creating both
        /// clients.
        /// </summary>
        private GUI.Forms.DeveloperToolsHook _devToolsHook;
        private ServiceMethods _serviceMethods;
        private Settings.AddinSettings _addinSettings;
        private Entity.AddinState _addinState;

        #region Service Delegates

        /// <summary>
        /// Each property holds a delegate that InvokeMethod accepts; the delegate names are used as
        /// they stand, because MethodInvoker reads only the bound method.
        /// </summary>
        public DelegateUploadFileStatus UploadFileStatusDelegate { get; private set; }
        public DelegateUploadFileComplete UploadFileCompleteDelegate { get; private set; }
        public DelgateGetPolicy GetPolicyDelegate { get; private set; }
        public DelegateUploadPackageComplete UploadPackageCompleteDelegate { get; private set; }
        public DelegateUploadSegment UploadSegmentDelegate { get; private set; }
        public DelegateAbortPackage AbortPackageDelegate { get; private set; }
        public DelegateCreatePackage CreatePackageDelegate { get; private set; }
        public DelegateNoParams DisonnectDelegate { get; private set; }
        public DelegateNoParams ConnectDelegate { get; private set; }
        public DelegateNoParams CheckVersionDelegate { get; private set; }

        #endregion Service Delegates

        /// <summary>
        /// A null timeout is passed to both clients, and state changes are left on, so the results
        /// of this instance update the shared add-in state.
        /// </summary>
        public ServiceMethodInvoker()
        {
            _primaryClient = new ServiceClient<
                MailExpressService.MailExpressServiceClient, 
                MailExpressService.MailExpressService>(
                    null, PRIMARY_SERVICE_URL_TEMPLATE);

            _versionClient = new ServiceClient<
                VersionCompatibilityService.VersionCompatibilityServiceClient,
                VersionCompatibilityService.VersionCompatibilityService>(
                    null, VERSION_SERVICE_URL_TEMPLATE);

            _suppressStateChange = false;

            Initialize();
        }

        public ServiceMethodInvoker(
            TimeSpan? pCommunicationTimeout, bool pSuppressStateChange)
        {
            _primaryClient = new ServiceClient<
                MailExpressService.MailExpressServiceClient, 
                MailExpressService.MailExpressService>(
                    pCommunicationTimeout, PRIMARY_SERVICE_URL_TEMPLATE);

            _versionClient = new ServiceClient<
                VersionCompatibilityService.VersionCompatibilityServiceClient,
                VersionCompatibilityService.VersionCompatibilityService>(
                    pCommunicationTimeout, VERSION_SERVICE_URL_TEMPLATE);

            _suppressStateChange = pSuppressStateChange;

            Initialize();
        }

        /// <summary>
        /// Builds both clients from an explicit host, port, login type and credentials. State
        /// changes are always suppressed, so calls made with these settings never alter the shared
        /// add-in state.
        /// </summary>
        public ServiceMethodInvoker(
            String pHost, int pPort, Settings.LOGIN_TYPE pLoginType, 
            String pUserName, String pPassword)
        {
            _primaryClient = new ServiceClient<
                MailExpressService.MailExpressServiceClient, 
                MailExpressService.MailExpressService>(
                    pHost, pPort, pLoginType, pUserName, pPassword, 
                    null, PRIMARY_SERVICE_URL_TEMPLATE);

            _versionClient = new ServiceClient<
                VersionCompatibilityService.VersionCompatibilityServiceClient,
                VersionCompatibilityService.VersionCompatibilityService>(
                    pHost, pPort, pLoginType, pUserName, pPassword, 
                    null, VERSION_SERVICE_URL_TEMPLATE);

            _suppressStateChange = true;

            Initialize();
        }

        public void Dispose()
        {
            _primaryClient.Dispose();
            _versionClient.Dispose();
        }

        /// <summary>
        /// Only the primary URL template is checked, so the version service endpoint is not probed.
        /// </summary>
        public static bool TestServerHost(String pHost, Int32 pPort)
        {
            return ServiceClient<
                MailExpressService.MailExpressServiceClient,
                MailExpressService.MailExpressService>.TestServerHost(
                    PRIMARY_SERVICE_URL_TEMPLATE, pHost, pPort);
        }

        /// <summary>
        /// The retry loop has no count limit. For example, if the first call times out, the second
        /// call gets true for pTimeoutOccurred so that both clients adjust their timeout. The loop
        /// ends at the first result that is not a timeout, or when ApplicationExiting is signalled;
        /// WaitOne(0) only polls the event and does not block.
        /// </summary>
        public ServiceResult InvokeMethod(Delegate pDelegate, params Object[] parameters)
        {
            ServiceResult result = new ServiceResult();

            do
            {
                result = MethodInvoker(pDelegate, parameters, result.IsTimeoutException());
            }
            while (result.IsTimeoutException() && (!Addin.ApplicationExiting.WaitOne(0, false)));

            return result;
        }

        #region Helper Methods

        /// <summary>
        /// ServiceMethods is built from the clients' current Client objects; a client that is not
        /// of the cast type is passed as null.
        /// </summary>
        private void Initialize()
        {
            _serviceMethods = new ServiceMethods(
                _primaryClient.Client as MailExpressService.MailExpressServiceClient, 
                _versionClient.Client as VersionCompatibilityService.VersionCompatibilityServiceClient);

            _devToolsHook = new GUI.Forms.DeveloperToolsHook();

            // Each delegate is bound to the one _serviceMethods instance, which MethodInvoker also
            // uses as the reflection target.
            CreatePackageDelegate = new DelegateCreatePackage(_serviceMethods.CreatePackage);
            CheckVersionDelegate = new DelegateNoParams(_serviceMethods.CheckVersion);
            DisonnectDelegate = new DelegateNoParams(_serviceMethods.Disconnect);
            GetPolicyDelegate = new DelgateGetPolicy(_serviceMethods.GetPolicy);
            ConnectDelegate = new DelegateNoParams(_serviceMethods.Connect);
            UploadPackageCompleteDelegate = new DelegateUploadPackageComplete(_serviceMethods.UploadPackageComplete);
            UploadFileCompleteDelegate = new DelegateUploadFileComplete(_serviceMethods.UploadFileComplete);
            UploadSegmentDelegate = new DelegateUploadSegment(_serviceMethods.UploadSegment);
            UploadFileStatusDelegate = new DelegateUploadFileStatus(_serviceMethods.UploadFileStatus);
            AbortPackageDelegate = new DelegateAbortPackage(_serviceMethods.AbortPackage);

            // The singletons are cached here, and the Update* helpers write to this same shared
            // state.
            _addinState = Entity.AddinState.Instance;
            _addinSettings = Settings.AddinSettings.Instance;
        }

        private ServiceResult MethodInvoker(
            Delegate pDelegate, Object[] parameters, Boolean pTimeoutOccurred)
        {
            ServiceResult result = new ServiceResult();
            Boolean serviceChanged = false;

            // When the developer-tools hook handles the method by name, the hook fills the result
            // and the network is never touched; no AddinState flags are changed on this path.
            if (_devToolsHook.RunTest(pDelegate.Method.Name, result))
            {
                _devToolsHook.UpdateInternalState(result);
                return result;
            }

            String logMessage;

            try
            {
                try
                {
                    // The timeout is adjusted before Ensure, so any client rebuilt on this pass
                    // uses the new setting.
                    AdjustCommunicationTimeout(pTimeoutOccurred);

                    // The non-short-circuit |= makes sure that Ensure also runs on the version
                    // client when the primary client already reports a change.
                    serviceChanged = _primaryClient.Ensure();
                    serviceChanged |= _versionClient.Ensure();

                    // If either client is still missing, the call fails as a communication error
                    // without aborting the clients and without changing any state flag.
                    if ((_primaryClient.Client == null) || (_versionClient.Client == null))
                    {
                        result.Result = SERVICE_RESULT.COMMUNICATION_EXCEPTION;
                        return result;
                    }

                    // When either client was replaced, ServiceMethods must be re-pointed, or it
                    // would keep calling the old client objects.
                    if (serviceChanged)
                    {
                        _serviceMethods.UpdateClients(
                            _primaryClient.Client as MailExpressService.MailExpressServiceClient,
                            _versionClient.Client as VersionCompatibilityService.VersionCompatibilityServiceClient);
                    }

                    // The array must match the method's parameter list in count and order. The
                    // "as" cast gives null for any return value that is not a ServiceResult.
                    // Exceptions thrown by the method arrive wrapped by reflection, which is why
                    // the catch below unwraps them.
                    result = pDelegate.Method.Invoke(_serviceMethods, parameters) as ServiceResult;

                    // A call that reaches this point counts as server contact: the disconnected
                    // and unavailable flags are cleared and the unauthorized state is reset to
                    // null, before the method-specific licence and version rules are applied.
                    UpdateServerAliveStatus(true);
                    UpdateServicesUnavailableStatus(false);
                    UpdateUnauthorizedState(null);
                    UpdateLicenseAvailabilityStatus(pDelegate, result);
                    UpdateServiceMismatchStatus(pDelegate, result);
                }
                catch (Exception ex)
                {
                    // Reflection wraps the service's exception in InnerException. A web exception
                    // is turned into a communication exception, so that the CommunicationException
                    // handler below analyses it.
                    if (ex.InnerException is WebException)
                    {
                        // Mono's client throws the web exception (a refused sign-in) itself, where
                        // .NET's wraps it in a CommunicationException; it is wrapped the same way.
                        throw new CommunicationException(ex.InnerException.Message, ex.InnerException);
                    }
                    else if (ex.InnerException != null)
                    {
                        // Rethrowing the inner exception lets the typed handlers below see the
                        // service's real exception type, such as a timeout or a fault.
                        throw ex.InnerException;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            catch (TimeoutException ex)
            {
                logMessage = String.Format("Timeout exception, method {0}", pDelegate.Method.Name);
                result.Result = SERVICE_RESULT.TIMEOUT_EXCEPTION;
                Abort();

                Log.Logger.Log.Error(logMessage, ex);
            }
            catch (ObjectDisposedException ex)
            {
                logMessage = String.Format("Object disposed exception, method {0}", pDelegate.Method.Name);
                result.Result = SERVICE_RESULT.OBJECT_DISPOSED_EXCEPTION;
                Abort();

                Log.Logger.Log.Error(logMessage, ex);
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above that one, or faults would be treated as connection failures.
                logMessage = String.Format("Fault exception, method {0}", pDelegate.Method.Name);
                result.Result = SERVICE_RESULT.FAULT_EXCEPTION;
                result.ExceptionMessage = ex.Message;
                Abort();

                Log.Logger.Log.Error(logMessage, ex);
            }
            catch (CommunicationException ex)
            {
                // The COMMUNICATION_EXCEPTION code is set before the exception is analysed; the
                // analysis only adds the message and state changes.
                result.Result = SERVICE_RESULT.COMMUNICATION_EXCEPTION;
                Abort();

                DissectCommunicationException(ex, result, pDelegate.Method.Name);
            }
            catch (Exception ex)
            {
                // Unexpected errors share the fault code but do not abort the clients, so the same
                // channels are used on the next call.
                logMessage = String.Format("General exception, method {0}", pDelegate.Method.Name);
                result.Result = SERVICE_RESULT.FAULT_EXCEPTION;
                result.ExceptionMessage = ex.Message;

                Log.Logger.Log.Error(logMessage, ex);
            }

            return result;
        }

        private void AdjustCommunicationTimeout(bool pTimeoutOccurred)
        {
            _primaryClient.AdjustCommunicationTimeout(pTimeoutOccurred);
            _versionClient.AdjustCommunicationTimeout(pTimeoutOccurred);
        }

        /// <summary>
        /// The outer message is stored first; for web errors with an HTTP status,
        /// UpdateStateBasedOnHttpStatusCode overwrites it with the web exception's message.
        /// </summary>
        private void DissectCommunicationException(
            CommunicationException pException, ServiceResult pResult, string pMethodName)
        {
            WebException webException = GetWebException(pException);
            
            pResult.ExceptionMessage = pException.Message;

            if (webException == null)
            {
                HandleNonWebException(pException, pMethodName);
            }
            else
            {
                HandleWebException(webException, pResult, pMethodName);
            }
        }

        /// <summary>
        /// The server is marked disconnected even when it sent an HTTP error such as 401. Only
        /// failures that carry an HTTP status change the other flags, and they are logged as
        /// warnings; those without a status are logged at debug level.
        /// </summary>
        private void HandleWebException(WebException pWebException, ServiceResult pResult, string pMethodName)
        {
            HttpStatusCode httpStatusCode;

            UpdateServerAliveStatus(false);

            if (GetHttpStatusCode(pWebException, out httpStatusCode))
            {
                UpdateStateBasedOnHttpStatusCode(httpStatusCode, pWebException, pResult);

                Log.Logger.Log.Warn(
                   String.Format("Communication exception, method {0}", pMethodName), 
                   pWebException);
            }
            else
            {
                Log.Logger.Log.Debug(
                    String.Format("Communication exception, method {0}", pMethodName), 
                    pWebException);
            }
        }

        /// <summary>
        /// A message quota overflow raises the maximum message size on both clients and leaves the
        /// server marked as alive. Because the result is not a timeout, InvokeMethod does not
        /// repeat the call, so the caller has to send again. Every other non-web failure marks the
        /// server disconnected.
        /// </summary>
        private void HandleNonWebException(CommunicationException pException, string pMethodName)
        {
            Log.Logger.Log.Warn(
                String.Format("Communication exception, method {0}", pMethodName), 
                pException);

            if ((pException.InnerException != null) && 
                (pException.InnerException is QuotaExceededException))
            {
                Log.Logger.Log.Warn(
                    "SOAP message size quota exceeded.  The message size is being increased and the package will be resent",
                    pException.InnerException);

                _primaryClient.IncreaseMaxMessageSize();
                _versionClient.IncreaseMaxMessageSize();
            }
            else
            {
                UpdateServerAliveStatus(false);
            }
        }

        /// <summary>
        /// Only the inner chain is searched, not pException itself, and the first WebException
        /// found is returned. For example, in the chain CommunicationException, then
        /// ProtocolException, then WebException, the WebException is returned; a chain without one
        /// gives null.
        /// </summary>
        private WebException GetWebException(CommunicationException pException)
        {
            WebException webException = null;

            try
            {
                Exception ex = pException.InnerException;

                while (ex != null)
                {
                    webException = ex as WebException;

                    if (webException != null)
                    {
                        break;
                    }
                    
                    ex = ex.InnerException;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("Getting web exception", ex);
            }

            return webException;
        }

        /// <summary>
        /// A 404 sets SERVICES_UNAVAILABLE and any other status clears it; only a 401 goes on to
        /// read the credential state from the response.
        /// </summary>
        private void UpdateStateBasedOnHttpStatusCode(
            HttpStatusCode pHttpStatusCode, WebException pWebException, ServiceResult pResult)
        {
            pResult.ExceptionMessage = pWebException.Message;

            UpdateServicesUnavailableStatus(pHttpStatusCode == HttpStatusCode.NotFound);

            if (pHttpStatusCode == HttpStatusCode.Unauthorized)
            {
                pResult.UnauthorizedState = InspectUnauthorizedResponse(pWebException);
                UpdateUnauthorizedState(pResult.UnauthorizedState);
            }
        }

        /// <summary>
        /// The method returns false, leaving the out value at OK, when there is no response or the
        /// response is not HTTP. A connection that never got a reply, for example, falls into the
        /// debug-log branch of HandleWebException.
        /// </summary>
        private Boolean GetHttpStatusCode(WebException pWebException, out HttpStatusCode pHttpStatusCode)
        {
            pHttpStatusCode = HttpStatusCode.OK;

            try
            {
                if (pWebException.Response != null)
                {
                    HttpWebResponse httpResponse = pWebException.Response as HttpWebResponse;

                    if (httpResponse != null)
                    {
                        pHttpStatusCode = httpResponse.StatusCode;

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("Getting HTTP status code", ex);
            }

            return false;
        }

        /// <summary>
        /// The body is read only for the debug log. The state comes from the Warning header alone,
        /// so a 401 without that header, or with an unknown value, gives null. Errors while reading
        /// are logged, and whatever state was found before the error is still returned.
        /// </summary>
        private Entity.UNAUTHORIZED_STATE? InspectUnauthorizedResponse(WebException pWebException)
        {
            Entity.UNAUTHORIZED_STATE? unauthorizedState = null;
            String webResponse = String.Empty;
            String warning = String.Empty;

            try
            {
                if (pWebException.Response != null)
                {
                    Stream responseStream = pWebException.Response.GetResponseStream();                   
                    StreamReader responseReader = new StreamReader(responseStream);
                    webResponse = responseReader.ReadToEnd();
                }

                if (pWebException.Response != null)
                {
                    warning = pWebException.Response.Headers[HttpResponseHeader.Warning];

                    if (warning != null)
                    {
                        unauthorizedState = GetUnauthorizedState(warning);
                        Log.Logger.Log.Warn(String.Format("Unauthorized response warning {0}", warning));
                    }
                }

                Log.Logger.Log.Debug(
                    String.Format("Unauthorized response from server {0}", webResponse));
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("Checking for unauthorized response", ex);
            }

            return unauthorizedState;
        }

        /// <summary>
        /// Lowercasing makes the match case-insensitive, but only for the whole header value. For
        /// example, "BadCredentialsException" becomes "badcredentialsexception" and maps to
        /// BAD_CREDENTIALS, while a value with any extra text maps to nothing.
        /// </summary>
        private Entity.UNAUTHORIZED_STATE? GetUnauthorizedState(String pWarning)
        {
            Entity.UNAUTHORIZED_STATE? unauthorizedState = null;

            pWarning = pWarning.ToLower();

            if (pWarning.Equals(BAD_CREDENTIALS_TOKEN))
            {
                unauthorizedState = Entity.UNAUTHORIZED_STATE.BAD_CREDENTIALS;
            }
            else if (pWarning.Equals(CREDENTIALS_EXPIRED_TOKEN))
            {
                unauthorizedState = Entity.UNAUTHORIZED_STATE.CREDENTIALS_EXPIRED;
            }
            else if (pWarning.Equals(ACCOUNT_DISABLED_TOKEN))
            {
                unauthorizedState = Entity.UNAUTHORIZED_STATE.ACCOUNT_DISABLED;
            }
            else if (pWarning.Equals(ACCOUNT_LOCKED_TOKEN))
            {
                unauthorizedState = Entity.UNAUTHORIZED_STATE.ACCOUNT_LOCKED;
            }
            else if (pWarning.Equals(CREDENTIALS_NOT_PROVIDED))
            {
                unauthorizedState = Entity.UNAUTHORIZED_STATE.CREDENTIALS_NOT_PROVIDED;
            }

            return unauthorizedState;
        }

        /// <summary>
        /// Both clients are aborted together, even if only one call failed, so that the next Ensure
        /// sees both in the same state.
        /// </summary>
        private void Abort()
        {
            _primaryClient.Abort();
            _versionClient.Abort();
        }

        /// <summary>
        /// Passing null clears any earlier unauthorized state; MethodInvoker does this after each
        /// successful call.
        /// </summary>
        private void UpdateUnauthorizedState(Entity.UNAUTHORIZED_STATE? pUnauthorizedState)
        {
            if (!_suppressStateChange)
            {
                _addinState.UnauthorizedState = pUnauthorizedState;
            }
        }

        /// <summary>
        /// Only the SERVICES_UNAVAILABLE bit is set or cleared; the other State flags are kept.
        /// </summary>
        private void UpdateServicesUnavailableStatus(Boolean pDisabled)
        {
            if (!_suppressStateChange)
            {
                if (pDisabled)
                {
                    _addinState.State |= Entity.ADDIN_STATE.SERVICES_UNAVAILABLE;
                }
                else
                {
                    _addinState.State &= ~Entity.ADDIN_STATE.SERVICES_UNAVAILABLE;
                }
            }
        }

        /// <summary>
        /// Only the DISCONNECTED bit changes: true clears it and false sets it.
        /// </summary>
        private void UpdateServerAliveStatus(Boolean pServerAlive)
        {
            if (!_suppressStateChange)
            {
                if (pServerAlive)
                {
                    _addinState.State &= ~Entity.ADDIN_STATE.DISCONNECTED;
                }
                else
                {
                    _addinState.State |= Entity.ADDIN_STATE.DISCONNECTED;
                }
            }
        }

        /// <summary>
        /// Update the license availability addin state based on the returned service result
        /// </summary>
        /// <param name="pResult">The service result.</param>
        private void UpdateLicenseAvailabilityStatus(Delegate pDelegate, ServiceResult pResult)
        {
            // MethodInvoker calls this only after a call returns without an exception, so failed
            // calls leave the licence flag as it was.
            if (!_suppressStateChange)
            {
                // Any call may report the licence unavailable, but only Connect, which hands out
                // the client-access licence, can report it available again.
                if (pResult.IsLicenseUnavailable())
                {
                    _addinState.State |= Entity.ADDIN_STATE.LICENSE_UNAVAILABLE;
                }
                else if (pDelegate.Method.Name.Equals(ConnectMethodName))
                {
                    _addinState.State &= ~Entity.ADDIN_STATE.LICENSE_UNAVAILABLE;
                }
            }
        }

        /// <summary>
        /// Update the service/client version mismatch status
        /// </summary>
        private void UpdateServiceMismatchStatus(Delegate pDelegate, ServiceResult pResult)
        {
            // Only CheckVersion results set or clear the flag, and only after a successful call;
            // every other method leaves VERSION_MISMATCH unchanged.
            if (!_suppressStateChange && pDelegate.Method.Name.Equals(CheckVersionMethodName))
            {
                if (pResult.IsVersionMismatch())
                {
                    _addinState.State |= Entity.ADDIN_STATE.VERSION_MISMATCH;
                }
                else
                {
                    _addinState.State &= ~Entity.ADDIN_STATE.VERSION_MISMATCH;
                }
            }
        }

        #endregion Helper Methods
    }
}
