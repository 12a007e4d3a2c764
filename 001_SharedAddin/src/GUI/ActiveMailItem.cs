/*
 * Finds which Outlook window or mail item the user is working in from an Explorer or Inspector
 * context object. For an Explorer in Outlook major version 15 or later, the item is the explorer's
 * inline response, read by name through reflection. For an Inspector, it is the inspector's
 * current item, and any other context yields null. GetActiveWindow wraps the same two kinds of
 * context in an OutlookWin32Window owner.
 */
using System;
using System.Reflection;
using SharedAddin.Extensions;
using SharedAddin.Log;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace SharedAddin.GUI
{
    public static class ActiveMailItem
    {
        public static Outlook.MailItem GetActiveMailItem(object pContext)
        {
            var item = (Outlook.MailItem)null;

            // A null context falls back to the application's active window, which can be either an
            // Explorer or an Inspector.
            object context = pContext ?? ((Outlook._Application)Addin.Application).ActiveWindow();
            if (context is Outlook.Explorer && Addin.OutlookMajorVersion >= 15)
            {
                // Outlook.Selection is NOT reliable when we are composing inline response reply in Outlook 2013
                // we must read the ActiveInlineResponse property to get MailItem being composed inline.
                item = GetActiveInlineResponseMailItem();
            }
            if (context is Outlook.Inspector)
            {
                // The as cast gives null when the inspector shows something other than a mail
                // item, such as an appointment.
                item = ((Outlook._Inspector)(Outlook.Inspector)context).CurrentItem as Outlook.MailItem;
            }
            return (item);
        }

        public static OutlookWin32Window GetActiveWindow(object pContext)
        {
            var pExplorer = (Outlook.Explorer)null;
            var pInspector = (Outlook.Inspector)null;
            OutlookWin32Window owner = null;

            if (pContext is Outlook.Explorer)
            {
                pExplorer = pContext as Outlook.Explorer;
                owner = new OutlookWin32Window(pExplorer);
            }
            else if (pContext is Outlook.Inspector)
            {
                pInspector = pContext as Outlook.Inspector;
                owner = new OutlookWin32Window(pInspector);
            }
            return (owner);
        }

        private static Outlook.MailItem GetActiveInlineResponseMailItem()
        {
            Outlook.MailItem activeInlineResponseMailItem = null;
            try
            {
                using (var activeExplorer = ((Outlook._Application)Addin.Application).ActiveExplorer().WithComCleanup())
                {
                    // ActiveInlineResponse is read by name with InvokeMember, and any failure is
                    // logged below with null returned. The explorer's COM reference is released
                    // when the using block ends, but the returned item is kept.
                    activeInlineResponseMailItem = activeExplorer.Resource.GetType().InvokeMember(@"ActiveInlineResponse", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, activeExplorer.Resource, null) as Outlook.MailItem;
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(@"Getting active inline response mail item", e);
            }
            return activeInlineResponseMailItem;
        }
    }
}
