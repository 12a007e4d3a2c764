/*
 * Works on one web service call outcome using the shared DeveloperToolSettings and AddinState.
 * RunTest checks whether the named method was ticked in the developer form and, if so, picks one
 * ticked result or exception name at random and writes it into the given ServiceResult.
 * UpdateInternalState turns a ServiceResult into the add-in's state flags.
 */
using System;
using System.Collections.Generic;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.MailExpressService;
using SharedAddin.Services;
using Exception = System.Exception;

namespace SharedAddin.GUI.Forms
{
    internal sealed class DeveloperToolsHook
    {
        #region Variables, Properties, Constructor, Destructor

        /// <summary>
        /// Both fields hold the shared instances, so every hook reads the same settings and writes
        /// the same flags.
        /// </summary>
        private readonly AddinState _addinState;
        private readonly DeveloperToolSettings _devToolSettings;

        public DeveloperToolsHook()
        {
            _addinState = AddinState.Instance;
            _devToolSettings = DeveloperToolSettings.Instance;
        }

        #endregion

        #region Controller Calls

        /// <summary>
        /// The mismatch and disconnected flags are set or cleared from this result alone, so one
        /// good response clears them; the licence flag is only ever set here.
        /// </summary>
        public void UpdateInternalState(ServiceResult pResult)
        {
            // The |= operator sets only this flag, and &= ~ clears only it. The other flags are
            // left as they are.
            if (pResult.IsVersionMismatch())
            {
                _addinState.State |= ADDIN_STATE.VERSION_MISMATCH;
            }
            else
            {
                _addinState.State &= ~ADDIN_STATE.VERSION_MISMATCH;
            }

            // An injected result can report the licence unavailable but never hands one out:
            // only the server's own answer to Connect clears the flag.
            if (pResult.IsLicenseUnavailable())
            {
                _addinState.State |= ADDIN_STATE.LICENSE_UNAVAILABLE;
            }

            // The disconnected flag follows the same pattern as the version mismatch flag: it is
            // set or cleared by this result alone.
            if (pResult.IsConnectivityIssue())
            {
                _addinState.State |= ADDIN_STATE.DISCONNECTED;
            }
            else
            {
                _addinState.State &= ~ADDIN_STATE.DISCONNECTED;
            }
        }

        #endregion

        /// <summary>
        /// Returns true only when an injected value was written into result. A false return leaves
        /// result as it was.
        /// </summary>
        public bool RunTest(string pMethodName, ServiceResult result)
        {
            List<string> selectedWebMethods = _devToolSettings.SelectedWebServiceMethods;
            List<string> selectedWebServiceResults = _devToolSettings.SelectedWebServiceResults;
            List<string> selectedWebServiceExceptions = _devToolSettings.SelectedWebServiceExceptions;

            int numberOfSelectedWebMethods = DeveloperToolSettings.GetListMemberCount(selectedWebMethods);
            int numberOfSelectedWebServicesResults = DeveloperToolSettings.GetListMemberCount(selectedWebServiceResults);
            int numberOfSelectedWebServiceExceptions = DeveloperToolSettings.GetListMemberCount(selectedWebServiceExceptions);
            var rand = new Random();

            // The method must be listed in the settings. Null or empty settings, or an unlisted
            // name, go straight to false.
            if (numberOfSelectedWebMethods > 0 && selectedWebMethods.Contains(pMethodName))
            {
                if (numberOfSelectedWebServicesResults > 0 &&
                    numberOfSelectedWebServiceExceptions > 0)
                {
                    // When both lists have entries, a coin flip chooses which list the random pick
                    // comes from.
                    if (rand.Next(2) == 0)
                    {
                        int index = rand.Next(numberOfSelectedWebServicesResults);
                        if (ConvertStringToEnum(selectedWebServiceResults[index], ref result, true))
                            return true;
                    }
                    else
                    {
                        int index = rand.Next(numberOfSelectedWebServiceExceptions);
                        if (ConvertStringToEnum(selectedWebServiceExceptions[index], ref result, false))
                            return true;
                    }
                }

                // This is reached when only results are selected, or when the coin-flip pick did
                // not parse. For example, with one result name and no exception names, that name
                // is written here.
                if (numberOfSelectedWebServicesResults > 0)
                {
                    int index = rand.Next(numberOfSelectedWebServicesResults);
                    if (ConvertStringToEnum(selectedWebServiceResults[index], ref result, true))
                        return true;
                }

                // This is the last fallback. It also covers the case where only exception names
                // are selected.
                if (numberOfSelectedWebServiceExceptions > 0)
                {
                    int index = rand.Next(numberOfSelectedWebServiceExceptions);
                    if (ConvertStringToEnum(selectedWebServiceExceptions[index], ref result, false))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enum.IsDefined with a string needs an exact, case-sensitive name, so Parse cannot throw
        /// here. The ignoreCase argument accepts nothing extra. An unknown name returns false and
        /// leaves pResult unchanged.
        /// </summary>
        private bool ConvertStringToEnum(string pString, ref ServiceResult pResult, bool pWebServiceResponse)
        {
            if (pWebServiceResponse)
            {
                var statusIsValid = Enum.IsDefined(typeof(resultStatus), pString);
                if (statusIsValid)
                {
                    // Only WebServiceResult is set here; Result keeps its earlier value. The
                    // exception branch does the reverse.
                    pResult.WebServiceResult = (resultStatus)Enum.Parse(typeof(resultStatus), pString, true);
                    return true;
                }
            }
            else
            {
                var exceptionIsValid = Enum.IsDefined(typeof(SERVICE_RESULT), pString);
                if (exceptionIsValid)
                {
                    pResult.Result = (SERVICE_RESULT)Enum.Parse(typeof(SERVICE_RESULT), pString, true);
                    return true;
                }
            }

            return false;
        }
    }
}
