/*
 * Wires Outlook's Startup and Shutdown events to handlers that bring the shared add-in up and
 * down. On startup it first sets the resource language, then creates the Addin, runs its startup
 * and builds the status window, but only when Outlook has an explorer open and passes the version
 * check. Shutdown is forwarded to the Addin only if that whole sequence finished. Every failure is
 * written to the event log rather than thrown back to Outlook.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using SharedAddin;
using SharedAddin.Extensions;
using SharedAddin.GUI;
using SharedAddin.Log;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using MailExpressOutlook2003Addin.GUI;

namespace MailExpressOutlook2003Addin
{

    [System.Runtime.InteropServices.ComVisible(false)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddIn, IStartup
    {
        # region Constant values

        private const int SUPPORTED_OUTLOOK_DISPLAY_VERSION = 2003;
        private const int SUPPORTED_OUTLOOK_MAJOR_VERSION = 11;

        #endregion

        #region Local Class Variables

        private StatusForm _statusForm;
        /// <summary>
        /// Set to true only as the last startup step, so a partly failed or skipped startup never
        /// reaches AddIn_Shutdown.
        /// </summary>
        private bool _addinLoaded = false;
        private Addin _addin;
        #endregion

        private void ThisAddIn_Startup(object pSender, EventArgs pEventArgs)
        {
            try
            {
                SetAssembliesResourcesLanguage();
                // With no explorer window open, or an Outlook other than major version 11 (2003),
                // nothing is created and the add-in stays inactive.
                if (Application.Explorers.Count > 0 && Addin.OutlookVersionSupported(SUPPORTED_OUTLOOK_MAJOR_VERSION, SUPPORTED_OUTLOOK_DISPLAY_VERSION, Application))
                {
                    _addin = new Addin(Application);
                     _addin.AddIn_Startup(); 
                    // The status window hooks the buttons of the Addin's command bar, so it is
                    // built after AddIn_Startup has run.
                    _statusForm = new StatusForm(_addin.PrimaryCommandBar);
                     _addinLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // An exception here leaves _addinLoaded false, so shutdown does nothing.
                EventLogger.WriteEntry("An exception occurred while starting the Mail Express Outlook 2003 Add-in", ex);
            }
            
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            try
            {
                if (_addinLoaded)
                {
                    _addin.AddIn_Shutdown(sender, e);
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry("An exception occurred while shutting down the Mail Express Outlook 2003 Add-in", ex);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// This method changes the language of this add-in to the Outlook language if one is available among supported languages.
        /// </summary>
        private void SetAssembliesResourcesLanguage()
        {
            string[] assemblyFileNames =
                                       {
                                           "MailExpressOutlook2003Addin.dll",
                                           "SharedAddin.dll"
                                       };

            // A failure is only logged, so startup goes on to the version check.
            try
            {
                SharedAddin.Addin.SetAssembliesResourcesLanguage(assemblyFileNames, Globals.ThisAddIn.Application);
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry("An exception occurred while setting the resource language for the Mail Express Outlook 2003 Add-in", ex);
            }
        }

        private void InternalStartup()
        {
            // Called from FinishInitialization just before OnStartup, so both handlers are
            // attached before startup runs.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(this.ThisAddIn_Shutdown);
        }

        #endregion
    }
}
