/*
 * Connects the shared add-in core to Outlook's VSTO lifecycle. The constructor registers the
 * Startup and Shutdown handlers. Office asks for the ribbon before Startup runs. Startup sets the
 * resource language, and only when Outlook has an explorer window and a supported version does it
 * create and start the core and then initialize the ribbon with it. Shutdown stops the core only
 * if that whole sequence finished. Failures in start-up and shutdown are caught and written to the
 * event log.
 */
using System;
using Microsoft.Office.Core;
using SharedAddin;
using SharedAddin.Log;

namespace MailExpressOutlook2010Addin
{
    public partial class ThisAddIn
    {
        #region Constant values

        private const int SUPPORTED_OUTLOOK_DISPLAY_VERSION = 2010;
        private const int SUPPORTED_OUTLOOK_MAJOR_VERSION = 14;

        #endregion

        #region Local Class Variables

        /// <summary>
        /// Stays false if Outlook opened without an explorer, the version check failed, or any
        /// start-up step threw, so Shutdown never touches a missing or half-started core.
        /// </summary>
        private bool _addinLoaded = false;
        private Addin _addin;

        #endregion

        /// <summary>
        /// The ribbon handed to Office, which asks for it before Startup; RibbonInvalidator
        /// refreshes its controls.
        /// </summary>
        internal RibbonExtensibility Ribbon { get; private set; }

        public ThisAddIn()
        {
            // The handlers must be attached here, before VSTO raises Startup.
            InternalStartup();
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            Ribbon = new RibbonExtensibility();
            return Ribbon;
        }

        private void ThisAddIn_Startup(object pSender, EventArgs pEventArgs)
        {
            try
            {
                // This runs before the core starts so that forms created during start-up load
                // resources in Outlook's language.
                SetAssembliesResourcesLanguage();
                // Major version 14 accepts Outlook 2010 and every later version.
                if (Application.Explorers.Count > 0 && Addin.OutlookVersionSupported(SUPPORTED_OUTLOOK_MAJOR_VERSION, SUPPORTED_OUTLOOK_DISPLAY_VERSION, Application))
                {
                    _addin = new Addin(Application);
                    _addin.AddIn_Startup();
                    // The ribbon's callbacks read the core's settings, state and task pane, so
                    // it is initialised after the core's start-up.
                    Ribbon.Initialize(_addin, CustomTaskPanes);
                    // Set last, so an exception in any earlier step leaves it false.
                    _addinLoaded = true;
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry("An exception occurred while starting the Outlook 2010 Add-in", ex);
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
                EventLogger.WriteEntry("An exception occurred while shutting down the Outlook 2010 Add-in", ex);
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
                                           "MailExpressOutlook2010Addin.dll",
                                           "SharedAddin.dll",
                                           "SharedRibbonInterface.dll"
                                       };

            try
            {
                // The separate catch logs a language failure and lets start-up continue in the
                // thread's own culture.
                Addin.SetAssembliesResourcesLanguage(assemblyFileNames, Globals.ThisAddIn.Application);
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry("An exception occurred while setting the resource language for the Outlook 2010 Add-in", ex);
            }
        }

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(this.ThisAddIn_Shutdown);
        }

        #endregion
    }
}
