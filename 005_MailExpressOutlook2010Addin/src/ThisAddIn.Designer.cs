namespace MailExpressOutlook2010Addin
{
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Office = Microsoft.Office.Core;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VSTO.Core.CodeGenerator", "9.0.0.0")]
    [global::System.Security.Permissions.PermissionSetAttribute(global::System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
    public partial class ThisAddIn : Microsoft.VisualStudio.Tools.Applications.Runtime.AddInBase {
    }
}

partial class Globals
{
	
    internal static global::MailExpressOutlook2010Addin.ThisAddIn ThisAddIn
    {
        get
        {
            return global::Microsoft.VisualStudio.Tools.Applications.Runtime.AddInRegistry.GetMatchingAddInBase<global::MailExpressOutlook2010Addin.ThisAddIn>();
        }
    }
}
