// Stand-in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Outlook,
// Microsoft.VisualStudio.Tools.Applications.Runtime): the add-in base classes, the start-up
// interfaces through which a host hands an add-in its Application, and custom task panes, as far
// as the add-in and the Outlook stand-in host (stubs/OutlookHost) call them.
//
// How a host loads an add-in with these types:
// - Outlook 2003 style (AddIn + IStartup): new T(IRuntimeServiceProvider), whose GetService gives
//   an IHostItemProvider that returns the Application for "Application"; then Initialize(),
//   InitializeDataBindings(), FinishInitialization() (which raises Startup through OnStartup);
//   OnShutdown() at quit raises Shutdown.
// - Outlook 2010 style (AddInBase): new T(); Load(Application, CustomTaskPaneCollection) hands over
//   the Application and the task panes; RequestRibbonExtensibility() asks the subclass's
//   CreateRibbonExtensibilityObject() for its ribbon; OnStartup() raises Startup; OnShutdown() at
//   quit raises Shutdown.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class AddIn
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public AddIn(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider pHostItemProvider,
            Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider pRuntimeServiceProvider,
            string pPrimaryCookie, object pContainer, string pIdentifier)
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface CustomTaskPane
    {
        UserControl Control { get; }
        MsoCTPDockPosition DockPosition { get; set; }
        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        int Height { get; set; }
        string Title { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        event EventHandler VisibleChanged;
    }

    public interface CustomTaskPaneCollection
    {
        CustomTaskPane Add(UserControl Control, string Title, object Window);
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    // Only the namespace is used (by "using" in the 2003 add-in).
    internal static class Placeholder
    {
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    public interface IRuntimeServiceProvider
    {
        object GetService(Type serviceType);
    }

    public interface IHostItemProvider
    {
        void GetHostObject(string primaryType, string primaryCookie, out object hostObject);
    }

    public interface ICachedDataProvider
    {
        void FillCachedData(object pHostItem);
        bool IsCached(object pHostItem, string pMemberName);
        bool NeedsFill(object pHostItem, string pMemberName);
        void StartCaching(object pHostItem, string pMemberName);
        void StopCaching(object pHostItem, string pMemberName);
        bool IsCacheInitialized { get; }
    }

    public interface IStartup
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int pIndex)
        {
            Index = pIndex;
        }

        public int Index { get; private set; }
    }

    public class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public AddInBase()
        {
            AddInRegistry.Register(this);
        }

        public Microsoft.Office.Interop.Outlook.Application Application { get; private set; }

        public Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        public void Load(Microsoft.Office.Interop.Outlook.Application pApplication, Microsoft.Office.Tools.CustomTaskPaneCollection pCustomTaskPanes)
        {
            Application = pApplication;
            CustomTaskPanes = pCustomTaskPanes;
        }

        public IRibbonExtensibility RequestRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        public virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class AddInRegistry
    {
        private static readonly List<AddInBase> _addIns = new List<AddInBase>();

        internal static void Register(AddInBase pAddIn)
        {
            lock (_addIns)
            {
                _addIns.Add(pAddIn);
            }
        }

        public static T GetMatchingAddInBase<T>() where T : AddInBase
        {
            lock (_addIns)
            {
                foreach (var addIn in _addIns)
                {
                    if (addIn is T)
                    {
                        return (T)addIn;
                    }
                }
            }
            return null;
        }
    }
}
