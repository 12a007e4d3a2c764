/*
 * Keeps one OutlookInspector wrapper for each open Outlook inspector window. The constructor
 * subscribes to the application's Inspectors collection. Each NewInspector event is wrapped
 * through EntityFactory and added to a list, unless that window is already tracked. Each wrapper's
 * Close event removes it again. UpdateInspectors forwards an update call to every tracked wrapper.
 * Every read and write of the list happens under a lock on the list itself.
 */
using log4net;
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Entity
{

    internal class InspectorManager
    {
        #region Fields (2)

        private readonly List<OutlookInspector> _inspectorWindows;
        /// <summary>
        /// Holding the COM Inspectors collection in a field keeps its event subscription reachable
        /// for as long as the manager lives.
        /// </summary>
        private readonly Outlook.Inspectors _inspectors;

        #endregion Fields

        /// <summary>
        /// Wraps every compose window that Outlook opens from now on.
        /// </summary>
        public InspectorManager()
        {
            _inspectorWindows = new List<OutlookInspector>();
            _inspectors = Addin.Application.Inspectors;
            _inspectors.NewInspector += Inspectors_NewInspector;
        }

        #region Methods (5)

        // Public methods (1) 
        public void UpdateInspectors()
        {
            // UpdateInspector runs on each wrapper while the lock is held, so adds and removes
            // wait until every wrapper has been updated.
            lock (_inspectorWindows)
            {
                foreach (OutlookInspector inspector in _inspectorWindows)
                {
                    inspector.UpdateInspector();
                }
            }
        }
        // Private methods (4) 

        private void Inspectors_NewInspector(Outlook.Inspector pInspector)
        {
            // Skips windows already wrapped, so a repeated event for the same window does not
            // create a second entry.
            OutlookInspector inspector = FindOutlookInspector(pInspector);

            if (inspector == null)
            {
                AddInspector(pInspector);
            }
        }

        private void AddInspector(Outlook.Inspector pInspector)
        {
            OutlookInspector inspector = EntityFactory.OutlookInspector(pInspector);
            // The handler is attached before the wrapper is listed, so any wrapper in the list can
            // also remove itself.
            inspector.Close += WrappedInspectorWindow_Close;

            lock (_inspectorWindows)
            {
                _inspectorWindows.Add(inspector);
            }
        }

        private void WrappedInspectorWindow_Close(object sender, EventArgs e)
        {
            OutlookInspector inspector = (OutlookInspector)sender;
            // Detaching the handler drops the wrapper's reference back to this manager once the
            // window is gone.
            inspector.Close -= WrappedInspectorWindow_Close;

            lock (_inspectorWindows)
            {
                _inspectorWindows.Remove(inspector);
            }
        }

        private OutlookInspector FindOutlookInspector(object pWindow)
        {
            lock (_inspectorWindows)
            {
                foreach (OutlookInspector inspector in _inspectorWindows)
                {
                    // Matches by object identity between the wrapper's Window and the raw
                    // inspector, not by value equality.
                    if (object.ReferenceEquals(inspector.Window, pWindow))
                    {
                        return inspector;
                    }
                }
            }

            return null;
        }
        #endregion Methods

    }
}
