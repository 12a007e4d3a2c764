/*
 * Shows a standard message box on the add-in's synchronization context, with an Outlook window as
 * parent when one can be found. The first overload looks for the active inspector first, then the
 * active explorer, and wraps the window found in OutlookWin32Window; the second takes a ready
 * parent. Both skip the box once the application exit signal is set, log failures, and return
 * Cancel when no box was shown.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;

namespace SharedAddin.GUI
{
    /// <summary>
    /// MessageBox constructor provides support only for Win32 parent windows.
    /// This enhancement wraps the standard MessageBox class and provides support 
    /// for Outlook windows to serve as a parent.
    /// </summary>
    internal sealed class OutlookMessageBox
    {
        public static DialogResult ShowModal(
            string pMessage,
            string pCaption,
            MessageBoxButtons pButtons,
            MessageBoxIcon pIcon)
        {
            // Defaults: no parent, and Cancel as the result if the box never appears.
            OutlookWin32Window parentWindow = null;
            DialogResult result = DialogResult.Cancel;

            try
            {
                using (ComObjectWrapper<Inspector> inspectorWrapper = Addin.Application.ActiveInspector().WithComCleanup())
                {
                    if (inspectorWrapper.Resource != null)
                    {
                        parentWindow = new OutlookWin32Window(inspectorWrapper.Resource);
                    }
                }

                using (ComObjectWrapper<Explorer> explorerWrapper = Addin.Application.ActiveExplorer().WithComCleanup())
                {
                    // The explorer is used only when no inspector window was found, so an open
                    // compose window takes priority.
                    if (parentWindow == null && explorerWrapper.Resource != null)
                    {
                        parentWindow = new OutlookWin32Window(explorerWrapper.Resource);
                    }
                }

                // Timeout zero polls the exit signal without blocking.
                if (!Addin.ApplicationExiting.WaitOne(0, false))
                {
                    // Send waits for the delegate to run, so result is assigned before the method
                    // returns.
                    Addin.SyncContext.Send(delegate
                    {
                        // A window not found (Handle zero) means no parent, which Mono's box needs.
                        IWin32Window owner = parentWindow != null && parentWindow.Handle != IntPtr.Zero ? parentWindow : null;
                        result = MessageBox.Show(owner, pMessage, pCaption, pButtons, pIcon);
                    }, null);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log.Warn(string.Format("Displaying modal dialog with message \"{0}\"", pMessage), ex);
            }

            return result;
        }

        // This overload is here to maintain syntax compatility with
        // the standard MessageBox::Show(..) method
        public static DialogResult ShowModal(
            IWin32Window pParentWindow,
            string pMessage,
            string pCaption,
            MessageBoxButtons pButtons,
            MessageBoxIcon pIcon)
        {
            DialogResult result = DialogResult.Cancel;

            try
            {
                // Same exit check and marshalling as the first overload, but with the caller's
                // window as parent and no zero-handle check.
                if (!Addin.ApplicationExiting.WaitOne(0, false))
                {
                    Addin.SyncContext.Send(delegate
                    {
                        result = MessageBox.Show(pParentWindow, pMessage, pCaption, pButtons, pIcon);
                    }, null);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log.Warn(string.Format("Displaying modal dialog with message \"{0}\"", pMessage), ex);
            }

            return result;
        }
    }
}
