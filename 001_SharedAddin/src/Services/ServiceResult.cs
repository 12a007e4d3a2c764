/*
 * Carries the outcome of a service call in two independent nullable codes: a local SERVICE_RESULT
 * and the web service's resultStatus. It also holds an unauthorized state and an exception
 * message. Predicate methods classify the outcome for callers. GetDisplayStatus and IsRecoverable
 * give the web service code precedence, so the local code only counts when no web result was
 * recorded. The other predicates read just one of the two codes. The class is marked Serializable,
 * so all four properties are plain data.
 */
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.MailExpressService;
using System;

namespace SharedAddin.Services
{
    [Serializable]
    public sealed class ServiceResult
    {
        #region Properties (4)
        public string ExceptionMessage { get; set; }

        public SERVICE_RESULT? Result { get; set; }

        public resultStatus? WebServiceResult { get; set; }

        public UNAUTHORIZED_STATE? UnauthorizedState { get; set; }
        #endregion Properties

        public ServiceResult()
        {
            // Only this constructor runs Initialize, which sets ExceptionMessage to an empty
            // string; the SERVICE_RESULT constructor leaves it null.
            Initialize();
        }

        public ServiceResult(SERVICE_RESULT pResult)
        {
            Result = pResult;
        }

        /// <summary>
        /// The copy takes all four properties, so the new instance reports the same status as the
        /// source.
        /// </summary>
        public ServiceResult(ServiceResult pServiceResult)
        {
            Result = pServiceResult.Result;
            WebServiceResult = pServiceResult.WebServiceResult;
            UnauthorizedState = pServiceResult.UnauthorizedState;
            ExceptionMessage = pServiceResult.ExceptionMessage;
        }

        #region Methods (11)
        /// <summary>
        /// Static so that it can take a null result: a null result or an unset web code yields
        /// false, and only an explicit OK yields true.
        /// </summary>
        public static bool WebServiceResultOk(ServiceResult result)
        {
            if (result != null)
            {
                if (result.WebServiceResult != null)
                {
                    return result.WebServiceResult == resultStatus.OK;
                }
            }

            return false;
        }

        public string GetDisplayStatus()
        {
            var message = string.Empty;

            // The enum name is the lookup key: a web result of OK looks up "OK". When neither code
            // is set, the message stays empty.
            if (WebServiceResult != null)
            {
                 message = DisplayStatus.Map[WebServiceResult.Value.ToString()];
            }
            else if (Result != null)
            {
                 message = DisplayStatus.Map[Result.Value.ToString()];
            }

            return message;
        }

        public bool IsRecoverable()
        {
            // A set web code decides alone: a web result of PolicyFailure together with Result
            // TIMEOUT_EXCEPTION returns false, because the timeout is never examined.
            if (WebServiceResult != null)
            {
                if (WebServiceResult == resultStatus.InvalidDigest ||
                    WebServiceResult == resultStatus.LicenseUnavailable ||
                    WebServiceResult == resultStatus.TerminalState)
                    return true;
            }
            else if (Result != null)
            {
                if (Result == SERVICE_RESULT.TIMEOUT_EXCEPTION ||
                    Result == SERVICE_RESULT.OBJECT_DISPOSED_EXCEPTION ||
                    Result == SERVICE_RESULT.COMMUNICATION_EXCEPTION ||
                    Result == SERVICE_RESULT.ABORTED_UPLOAD)
                    return true;
            }

            return false;
        }

        public bool IsConnectivityIssue()
        {
            // Reads only the local code, so a timeout is reported here even when a web code is
            // also set, unlike in IsRecoverable.
            if (Result != null)
            {
                if (Result == SERVICE_RESULT.TIMEOUT_EXCEPTION ||
                    Result == SERVICE_RESULT.COMMUNICATION_EXCEPTION)
                    return true;
            }

            return false;
        }

        public bool IsLicenseUnavailable()
        {
            if (WebServiceResult != null)
                return WebServiceResult == resultStatus.LicenseUnavailable;

            return false;
        }

        public bool IsVersionMismatch()
        {
            if (Result != null)
                return Result == SERVICE_RESULT.VERSION_MISMATCH;

            return false;
        }

        public bool IsInvalidDigest()
        {
            if (WebServiceResult != null)
                return WebServiceResult == resultStatus.InvalidDigest;

            return false;
        }

        public bool IsPolicyFailure()
        {
            if (WebServiceResult != null)
                return WebServiceResult == resultStatus.PolicyFailure;

            return false;
        }

        public bool IsTerminalState()
        {
            if (WebServiceResult != null)
                return WebServiceResult == resultStatus.TerminalState;

            return false;
        }

        public bool IsICAPViolation()
        {
            if (WebServiceResult != null)
                return WebServiceResult == resultStatus.ICAPViolation;

            return false;
        }

        public bool IsTimeoutException()
        {
            if (Result != null)
                return Result == SERVICE_RESULT.TIMEOUT_EXCEPTION;

            return false;
        }

        public void SetWebServiceResultOk()
        {
            // Only the web code changes, and it now takes precedence over any local Result in
            // GetDisplayStatus and IsRecoverable.
            WebServiceResult = resultStatus.OK;
        }

        public void Initialize()
        {
            // Returns the instance to the unset state, in which every predicate returns false and
            // GetDisplayStatus returns an empty string.
            Result = null;
            WebServiceResult = null;
            UnauthorizedState = null;
            ExceptionMessage = String.Empty;
        }
        #endregion Methods
    }
}
