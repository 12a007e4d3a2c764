// Stand-in for Office's ribbon: reads an add-in's ribbon XML (GetCustomUI) for each window type,
// calls its onLoad with an IRibbonUI, and calls the callbacks the XML names (getLabel, getVisible,
// getEnabled, getPressed, onAction) by name, with an IRibbonControl of the control's id and the
// window as its context. As in Office, a toggle keeps its pressed state in each window: getPressed
// is asked when the toggle first shows and again once the add-in invalidates it, and a click flips
// the state and hands the new one to onAction. A built-in command the XML repurposes runs the
// add-in's callback instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace OutlookHost
{
    internal class RibbonHost
    {
        private readonly IRibbonExtensibility _extensibility;
        private readonly Action<string> _note;
        private readonly Dictionary<string, XmlDocument> _ribbonXml = new Dictionary<string, XmlDocument>();
        private readonly Dictionary<string, RibbonUI> _ribbonUIs = new Dictionary<string, RibbonUI>();
        private readonly Dictionary<Tuple<string, object, string>, bool> _pressed = new Dictionary<Tuple<string, object, string>, bool>();

        internal RibbonHost(IRibbonExtensibility pExtensibility, Action<string> pNote)
        {
            _extensibility = pExtensibility;
            _note = pNote;
        }

        /// <summary>
        /// Loads the add-in's ribbon for a window type the first time such a window opens.
        /// </summary>
        internal void Load(string pRibbonId)
        {
            if (_ribbonXml.ContainsKey(pRibbonId))
            {
                return;
            }
            _ribbonXml[pRibbonId] = null;
            var xml = _extensibility.GetCustomUI(pRibbonId);
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            _ribbonXml[pRibbonId] = document;
            var ribbonUI = new RibbonUI(pRibbonId);
            ribbonUI.Invalidated += pId => Forget(pRibbonId, pId);
            _ribbonUIs[pRibbonId] = ribbonUI;
            var onLoad = document.DocumentElement.GetAttribute("onLoad");
            if (onLoad.Length > 0)
            {
                Invoke(onLoad, ribbonUI);
            }
            _note(string.Format("ribbon {0} loaded", pRibbonId));
        }

        internal RibbonUI RibbonUI(string pRibbonId)
        {
            RibbonUI ribbonUI;
            return _ribbonUIs.TryGetValue(pRibbonId, out ribbonUI) ? ribbonUI : null;
        }

        /// <summary>
        /// The controls with an id in the ribbon of pRibbonId, as shown in pWindow.
        /// </summary>
        internal List<WindowControl> Controls(string pRibbonId, object pWindow)
        {
            var controls = new List<WindowControl>();
            XmlDocument document;
            if (_ribbonXml.TryGetValue(pRibbonId, out document) && document != null)
            {
                AddControls(pRibbonId, document.DocumentElement, pWindow, true, true, controls);
            }
            return controls;
        }

        /// <summary>
        /// Presses the built-in command pIdMso in pWindow, where the ribbon of pRibbonId repurposes
        /// it: its callback gets the command with cancelDefault true (the callback replaces the
        /// command). False when no add-in repurposes it.
        /// </summary>
        internal bool RunCommand(string pRibbonId, string pIdMso, object pWindow)
        {
            XmlDocument document;
            if (!_ribbonXml.TryGetValue(pRibbonId, out document) || document == null)
            {
                return false;
            }
            var command = document.GetElementsByTagName("command").OfType<XmlElement>()
                .FirstOrDefault(c => c.GetAttribute("idMso") == pIdMso && c.GetAttribute("onAction").Length > 0);
            if (command == null)
            {
                return false;
            }
            Invoke(command.GetAttribute("onAction"), new RibbonControl(pIdMso, string.Empty, pWindow), true);
            return true;
        }

        private void Forget(string pRibbonId, string pControlId)
        {
            lock (_pressed)
            {
                foreach (var key in _pressed.Keys.Where(k => k.Item1 == pRibbonId && (pControlId == "*" || k.Item3 == pControlId)).ToList())
                {
                    _pressed.Remove(key);
                }
            }
        }

        /// <summary>
        /// A control is hidden or disabled with the control that holds it.
        /// </summary>
        private void AddControls(string pRibbonId, XmlElement pElement, object pWindow, bool pParentVisible, bool pParentEnabled, List<WindowControl> pControls)
        {
            var visible = pParentVisible;
            var enabled = pParentEnabled;
            var id = pElement.GetAttribute("id");
            if (id.Length > 0)
            {
                var control = new RibbonControl(id, pElement.GetAttribute("tag"), pWindow);
                visible &= Flag(pElement, "visible", control);
                enabled &= Flag(pElement, "enabled", control);
                var windowControl = new WindowControl
                {
                    Id = id,
                    Type = pElement.LocalName,
                    Visible = visible,
                    Enabled = enabled,
                    Label = Text(pElement, "label", control)
                };
                var isToggle = pElement.LocalName == "toggleButton" || pElement.LocalName == "checkBox";
                var key = Tuple.Create(pRibbonId, pWindow, id);
                if (isToggle)
                {
                    bool pressed;
                    lock (_pressed)
                    {
                        if (!_pressed.TryGetValue(key, out pressed))
                        {
                            _pressed[key] = pressed = Flag(pElement, "pressed", control, false);
                        }
                    }
                    windowControl.Pressed = pressed;
                }
                var onAction = pElement.GetAttribute("onAction");
                if (onAction.Length > 0)
                {
                    // A toggle's action gets its new state, which it keeps; a button's gets
                    // "cancel default" false.
                    windowControl.Click = () =>
                    {
                        if (isToggle)
                        {
                            lock (_pressed)
                            {
                                _pressed[key] = !windowControl.Pressed.Value;
                            }
                        }
                        Invoke(onAction, control, isToggle ? !windowControl.Pressed.Value : false);
                    };
                }
                pControls.Add(windowControl);
            }
            foreach (var child in pElement.ChildNodes.OfType<XmlElement>())
            {
                AddControls(pRibbonId, child, pWindow, visible, enabled, pControls);
            }
        }

        private bool Flag(XmlElement pElement, string pName, RibbonControl pControl, bool pDefault = true)
        {
            var callback = pElement.GetAttribute("get" + char.ToUpperInvariant(pName[0]) + pName.Substring(1));
            if (callback.Length > 0)
            {
                var value = Call(callback, pControl);
                return value is bool ? (bool)value : pDefault;
            }
            var attribute = pElement.GetAttribute(pName);
            return attribute.Length > 0 ? XmlConvert.ToBoolean(attribute) : pDefault;
        }

        private string Text(XmlElement pElement, string pName, RibbonControl pControl)
        {
            var callback = pElement.GetAttribute("get" + char.ToUpperInvariant(pName[0]) + pName.Substring(1));
            return callback.Length > 0 ? Call(callback, pControl) as string ?? string.Empty : pElement.GetAttribute(pName);
        }

        /// <summary>
        /// A getter callback; an exception in it is reported and reads as no value.
        /// </summary>
        private object Call(string pCallback, RibbonControl pControl)
        {
            try
            {
                return Invoke(pCallback, pControl);
            }
            catch (TargetInvocationException e)
            {
                _note(string.Format("callback-error {0}({1}): {2}: {3}", pCallback, pControl.Id, e.InnerException.GetType().FullName, e.InnerException.Message));
                return null;
            }
        }

        /// <summary>
        /// Calls the add-in's public method of that name with the first arguments it takes.
        /// </summary>
        private object Invoke(string pCallback, params object[] pArgs)
        {
            var methods = _extensibility.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == pCallback).ToList();
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == pArgs.Length) ?? methods.FirstOrDefault();
            if (method == null)
            {
                throw new MissingMethodException(_extensibility.GetType().FullName, pCallback);
            }
            var args = new object[method.GetParameters().Length];
            Array.Copy(pArgs, args, Math.Min(pArgs.Length, args.Length));
            return method.Invoke(_extensibility, args);
        }
    }
}
