/*
 * Wraps an Outlook inspector window and keeps its add-in controls current. On version 11 it uses a
 * custom command bar: the first wrapper removes leftover bars, and the bar itself is made the
 * first time the window is activated. On other versions, each activation asks the ribbon
 * invalidator to refresh the window's controls. When the window closes, the wrapper unhooks
 * itself, disposes the bar and the mail editor, and then raises Close.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using SharedAddin.Log;
using SharedAddin.GUI.CommandBars;
using SharedAddin.Extensions;
using SharedAddin.GUI;

namespace SharedAddin.Entity
{
    public class OutlookInspector
    {
        public Microsoft.Office.Interop.Outlook.Inspector Window { get; private set; }
        private readonly IRibbonInvalidator _ribbonInvalidator;
        private readonly EmailEditor _emailEditor;
        /// <summary>
        /// Static, so the cleanup of leftover bars runs once for all wrappers in the process, not
        /// once per window.
        /// </summary>
        private static bool _removedAllCommandBars;
        private InspectorCommandBar _commandBar;
        protected MailItem _mailItem;
        public event EventHandler Close;

        /// <summary>
        /// Wraps the window and follows its activation and closing. On version 11, the bars left
        /// behind by an earlier session are removed once, before the first wrapper builds its own.
        /// </summary>
        public OutlookInspector(Inspector pInspector)
        {
            Window = pInspector;
            // Null when the window shows something other than a mail item; in that case no editor
            // is created.
            _mailItem = pInspector.CurrentItem as MailItem;
            _ribbonInvalidator = EntityFactory.RibbonInvalidator();

            if (_mailItem != null)
                _emailEditor = new EmailEditor(_mailItem, false);

            if (11 == Addin.OutlookMajorVersion && !_removedAllCommandBars)
            {
                RemoveAllCommandBars();
                _removedAllCommandBars = true;
            }

            Window.Activate += Inspector_Activate;
            Window.Close += Inspector_Close;
        }

        /// <summary>
        /// Updates the inspector's command bar
        /// </summary>
        public void UpdateInspector()
        {
            // The lock guards _commandBar against Inspector_Activate and Inspector_Close, which
            // create it and clear it.
            lock (this)
            {
                if (null != _commandBar)
                    _commandBar.UpdateCommandBar();
            }
        }

        private void Inspector_Activate()
        {
            try
            {
                // Version 11 returns right after showing the bar, so ribbon invalidation runs only
                // on other versions; any failure is logged and not rethrown.
                if (11 == Addin.OutlookMajorVersion)
                {
                    lock (this)
                    {
                        if (_commandBar == null)
                            _commandBar = new InspectorCommandBar(Window);
                        _commandBar.DisplayCommandBarExclusively();
                        return;
                    }
                }                
                if (null != _ribbonInvalidator)
                    _ribbonInvalidator.InvalidateInspectorRibbonControls(Window);
            }
            catch (System.Exception e)
            {
                Logger.Log.Warn("Inspector activate", e);
            }
        }

        /// <summary>
        /// Drops the window's command bar and editor, then tells the inspector manager.
        /// </summary>
        private void Inspector_Close()
        {
            // The handlers are removed first so that no event reaches this wrapper while it is
            // being torn down.
            Window.Activate -= Inspector_Activate;
            Window.Close -= Inspector_Close;

            lock (this)
            {
                if (null != _commandBar)
                    _commandBar.Dispose();
                // Cleared so that a later UpdateInspector does nothing.
                _commandBar = null;
            }

            if (null != _emailEditor)
                _emailEditor.Dispose();

            if (Close != null)
                Close(this, EventArgs.Empty);
        }

        private void RemoveAllCommandBars()
        {
            // Only custom bars that carry the inspector bar's name are deleted; built-in bars are
            // left alone.
            foreach (CommandBar commandBar in Window.CommandBars.ComLinq<CommandBar>())
            {
                if (!commandBar.BuiltIn && commandBar.Name.Equals(InspectorCommandBar.Name))
                {
                    Logger.Log.Debug("Removed instance of the inspector command bar");
                    commandBar.Delete();
                }
            }
        }
    }
}
