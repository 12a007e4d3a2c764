/*
 * Forwards inspector and explorer ribbon invalidation requests, with their context object
 * unchanged, to the add-in's Ribbon, reached through Globals.ThisAddIn.
 */
namespace MailExpressOutlook2010Addin.GUI
{
    class RibbonInvalidator : SharedAddin.GUI.IRibbonInvalidator
    {
        #region IRibbonInvalidator Members

        public void InvalidateInspectorRibbonControls(object pContext)
        {
            Globals.ThisAddIn.Ribbon.InvalidateInspectorControls(pContext);
        }

        public void InvalidateExplorerRibbonControls(object pContext)
        {
            Globals.ThisAddIn.Ribbon.InvalidateExplorerControls(pContext);
        }

        #endregion IRibbonInvalidator Members
    }
}
