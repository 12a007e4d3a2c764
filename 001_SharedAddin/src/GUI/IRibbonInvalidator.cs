/*
 * Contract for refreshing ribbon controls in inspector or explorer windows for a context object.
 */
namespace SharedAddin.GUI
{
    public interface IRibbonInvalidator
    {
        void InvalidateInspectorRibbonControls(object pContext);
        void InvalidateExplorerRibbonControls(object pContext);
    }
}
