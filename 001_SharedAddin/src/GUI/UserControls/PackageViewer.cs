/*
 * Shows package views in a flow panel beneath two status strips docked at the top, and finds each
 * view by its package's GUID. Each public view method checks InvokeRequired first. When it is
 * called from a worker thread, it re-posts itself to the panel's UI thread through a cached
 * delegate, so transfer code can call it from any thread. CreateView builds views, DisplayView
 * adds or removes them, FindView locates them and DisposeView tears them down.
 */
#region

using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using SharedAddin.Entity;
using SharedAddin.Log;
using SharedAddin.Resources.GUI;
using SharedAddin.Upload;
using SharedAddin.Util;

#endregion

namespace SharedAddin.GUI.UserControls
{
    public class PackageViewer : UserControl
    {
        /// <summary>
        /// Limit checked before adding a view. Because the test is Count &lt;= 50, a view is still
        /// added when 50 controls are present, so the panel holds at most 51.
        /// </summary>
        private const int MAX_PACKAGE_VIEW_COUNT = 50;

        private readonly PackageTransferManager _packageTransferManager;

        /// <summary>
        /// Cached delegates that point back at the same methods. They are passed to BeginInvoke or
        /// Invoke so that a cross-thread call re-enters the method on the UI thread.
        /// </summary>
        private readonly DisplayViewDelegate _displayViewDelegate;
        private readonly DisposeViewDelegate _disposeViewDelegate;
        private readonly CreateViewDelegate _createViewDelegate;

        private readonly TransferStatus _transferStatus;
        private readonly GeneralStatus _generalStatus;

        private readonly Workspace _workspace;

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowLayoutPanel;

        public AbstractTheme OfficeTheme { get; private set; }

        public PackageViewer(PackageTransferManager pPackageTransferManager)
        {
            // Builds the designer controls, including flowLayoutPanel, under the UI culture that
            // UIUtils sets so that resources load localized. This must run before any other member
            // touches flowLayoutPanel.
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());

            _displayViewDelegate = DisplayView;
            _disposeViewDelegate = DisposeView;
            _createViewDelegate = CreateView;

            _transferStatus = new TransferStatus
                             {
                                 Dock = DockStyle.Top
                             };
            Controls.Add(_transferStatus);

            _generalStatus = new GeneralStatus
                             {
                                 Dock = DockStyle.Top
                             };
            Controls.Add(_generalStatus);

            OfficeTheme = EntityFactory.Theme(this);
            _workspace = Workspace.Instance;

            _packageTransferManager = pPackageTransferManager;

            // Fills the general status strip once at construction; after that it changes only when
            // UpdateGeneralStatus is called again.
            UpdateGeneralStatus();
        }

        /// <summary>
        /// Because this uses new rather than override, it runs only when called through a
        /// PackageViewer reference. It disposes the control tree first and then the theme obtained
        /// from EntityFactory.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            OfficeTheme.Dispose();
        }

        public void UpdateGeneralStatus()
        {
            _generalStatus.UpdateGeneralStatus();
        }

        public void RemoveAllViews()
        {
            // From another thread the call is queued to the UI thread and returns at once, so
            // views may still be present when the caller continues.
            if (flowLayoutPanel.InvokeRequired)
            {
                flowLayoutPanel.BeginInvoke(new MethodInvoker(RemoveAllViews));
                return;
            }

            // Walks backwards so that removing an item does not shift the indices still to be
            // visited. Controls that are not PackageView are left in place, and removed views are
            // not disposed here.
            for (int i = flowLayoutPanel.Controls.Count - 1; i >= 0; i--)
            {
                Control control = flowLayoutPanel.Controls[i];
                if (control is PackageView)
                {
                    PackageView packageView = control as PackageView;
                    flowLayoutPanel.Controls.Remove(packageView);
                }
            }
        }

        public void DisplayView(Package pPackage, bool pAdd)
        {
            try
            {
                if (flowLayoutPanel.InvokeRequired)
                {
                    // Queued asynchronously, so an exception on the UI thread is caught by this
                    // same try block when the method runs there, not in the calling thread.
                    flowLayoutPanel.BeginInvoke(_displayViewDelegate,
                                                new object[] { pPackage, pAdd });
                    return;
                }

                // Find matches on control Name through all nesting levels, so a package counts as
                // shown only if its view's Name equals its GUID.
                Control[] controlArray = flowLayoutPanel.Controls.Find(pPackage.GUID, true);
                // Adds only when no view for the GUID exists yet, which prevents duplicates.
                if (pAdd && controlArray.Length == 0 && flowLayoutPanel.Controls.Count <= MAX_PACKAGE_VIEW_COUNT)
                {
                    flowLayoutPanel.Controls.Add(pPackage.View);
                }

                // Removes only the first match and leaves it undisposed; disposal goes through
                // DisposeView.
                if (!pAdd && controlArray.Length > 0)
                {
                    flowLayoutPanel.Controls.Remove(controlArray[0]);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and swallowed, so display errors do not
                // propagate to the caller.
                Logger.Log.Warn("Displaying package view", ex);
            }
        }

        public void DisposeView(PackageView pPackageView)
        {
            if (flowLayoutPanel.InvokeRequired)
            {
                flowLayoutPanel.BeginInvoke(_disposeViewDelegate,
                                            new object[] { pPackageView });
                return;
            }

            pPackageView.DisposeControl();
        }

        public PackageView CreateView(Package pPackage)
        {
            PackageView packageView;

            // Unlike the other methods, this uses synchronous Invoke, because the caller needs the
            // PackageView built on the UI thread returned to it.
            if (flowLayoutPanel.InvokeRequired)
            {
                packageView =
                    flowLayoutPanel.Invoke(_createViewDelegate, new object[] { pPackage })
                        as PackageView;
            }
            else
            {
                packageView = new PackageView(pPackage, _packageTransferManager);
            }

            return packageView;
        }

        public PackageView FindView(Package pPackage)
        {
            PackageView packageView = null;

            // Returns null when no control is named after the GUID or when the match is not a
            // PackageView.
            Control[] controlArray = flowLayoutPanel.Controls.Find(pPackage.GUID, true);

            if (controlArray.Length > 0)
            {
                packageView = controlArray[0] as PackageView;
            }

            return packageView;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(PackageViewer));
            flowLayoutPanel = new FlowLayoutPanel();
            SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            resources.ApplyResources(flowLayoutPanel, "flowLayoutPanel");
            flowLayoutPanel.BackColor = Color.Transparent;
            flowLayoutPanel.Name = "flowLayoutPanel";
            // 
            // PackageViewer
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(flowLayoutPanel);
            Name = "PackageViewer";
            ResumeLayout(false);
        }

        private delegate void DisplayViewDelegate(Package pPackage, bool pAdd);

        private delegate void DisposeViewDelegate(PackageView pPackageView);

        private delegate PackageView CreateViewDelegate(Package pPackage);
    }
}
