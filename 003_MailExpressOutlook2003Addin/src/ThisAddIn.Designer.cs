using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;

namespace MailExpressOutlook2003Addin {
    
    
    /// <summary>
    ///   ThisAddIn is called by the infrastructure to expose AddIn class instances
    ///   as managed COM AddIns.
    /// </summary>
    public sealed partial class ThisAddIn { 
        
        /// <summary>
        /// Required object for C# script support.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private IRuntimeServiceProvider RuntimeCallback;
		
		/// <summary>
        /// Component to access host item objects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private IHostItemProvider HostItemHost;
		
		/// <summary>
        /// Component to access DataCahce.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private ICachedDataProvider DataHost;

        /// <summary>
        /// Outlook application object corresponding to this ThisAddIn instance.
        /// </summary>
        internal Outlook.Application Application;

        private object missing = System.Type.Missing;
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ThisAddIn(IRuntimeServiceProvider RuntimeCallback) :
            base(
                ((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)))),
                RuntimeCallback,
                "AddIn",
                null,
                "ThisAddIn")
        {
            this.RuntimeCallback = RuntimeCallback;
        }
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void Initialize()
        {
			this.HostItemHost = ((IHostItemProvider)(this.RuntimeCallback.GetService(typeof(IHostItemProvider))));
			this.DataHost = ((ICachedDataProvider)(this.RuntimeCallback.GetService(typeof(ICachedDataProvider))));
			object hostobject = null;
			this.HostItemHost.GetHostObject("Microsoft.Office.Interop.Outlook.Application","Application", out hostobject);
			
            this.Application = ((Microsoft.Office.Interop.Outlook.Application)(hostobject));
			
			Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
			this.InitializeCachedData();
			this.InitializeControls();
			this.InitializeComponents();
			this.InitializeData();
			this.BeginInitialization();
			
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }
        
		[EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void InitializeDataBindings()
        {
            this.BindToData();
            this.EndInitialization();
        }
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void OnShutdown()
        {
            base.OnShutdown();
        }
		
		[EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if ((this.DataHost.IsCacheInitialized == true))
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }
		
		[DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }
		
		[DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.EndInit();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeControls()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }
		
		[DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }
    }
    
    /// <summary>
    /// Represents the collection of global variables
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class Globals
    {
        
        /// <summary>
        /// ThisAddIn instance corresponding to this AddIn.
        /// </summary>
        private static ThisAddIn _ThisAddIn;
        
        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                if ((_ThisAddIn == null))
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
