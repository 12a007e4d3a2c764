/*
 * Drives the custom ribbon group in Outlook's mail compose window. Outlook calls GetCustomUI for
 * the XML, then InspectorRibbon_Load for the IRibbonUI handle, then the named get and click
 * callbacks. Initialize must run first to fill the singletons and helpers and to hook the
 * inline-response events; until then the get callbacks fall back to defaults. Click callbacks keep
 * the reply-link and send-secure choices in fields and hand them to InspectorButtons. They then
 * invalidate controls, so Outlook calls the getters again to redraw pressed state, labels and
 * tips.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.Log;
using SharedAddin.Settings;

namespace SharedRibbonInterface
{
  [ComVisible(true)]
  public class InspectorRibbon : IRibbonExtensibility
  {
    private const string CHECKBOX_INCLUDE_REPLY_LINK_WHEN_MANAGED_ID = "chbIncludeReplyLinkWhenManaged";
    private const string CHECKBOX_INCLUDE_REPLY_LINK_ALWAYS_ID = "chbIncludeReplyLinkAlways";
    private const string SPLIT_BUTTON_INCLUDE_REPLY_LINK_ID = "splitButtonIncludeReplyLink";
    private const string TOGGLE_BUTTON_INCLUDE_REPLY_LINK_ID = "toggleBtnIncludeReplyLink";
    private const string SEND_OPTIONS_BUTTON_ID = "btnSendOptions";
    private const string TOGGLE_BUTTON_SEND_SECURE_ID = "toggleBtnSendSecure";
    private const string ATTACH_FILE_BUTTON_ID = "btnAttachFile";
    private const string INSPECTOR_RIBBON_GROUP_ID = "inspectorGroup";
    private const string RIBBON_XML_RESOURCE_NAME = "SharedRibbonInterface.InspectorRibbon.xml";

    /// <summary>
    /// One value for this ribbon object, reloaded from the context's preference whenever
    /// InvalidateInspectorControls runs and changed by the reply-link click handlers; the three
    /// GetPressed callbacks read it.
    /// </summary>
    private REPLY_LINK_INCLUDED _replyLinkIncluded;
    private SEND_SECURE _sendSecure;
    private InspectorButtons _inspectorButtons;
    private AddinSettings _addinSettings;
    private ServerPolicy _serverPolicy;
    private EmailEditor _emailEditor;
    private AddinState _addinState;
    private Application _application;
    private Explorer _explorer;

    /// <summary>
    /// Stays null until Outlook calls InspectorRibbon_Load, so the invalidation methods check it
    /// and do nothing before then.
    /// </summary>
    public IRibbonUI RibbonUI { get; set; }

    #region Initialization
    /// <summary>
    /// Must run before the ribbon is used; it stores the active explorer, which the inline-response
    /// events are hooked on, and subscribes to policy changes.
    /// </summary>
    public virtual void Initialize(Application pApplication)
    {
      _addinState = AddinState.Instance;
      _addinSettings = AddinSettings.Instance;
      _serverPolicy = ServerPolicy.Instance;
      _application = pApplication; 
      _explorer = pApplication.ActiveExplorer();
      _sendSecure = SEND_SECURE.NO;
      _inspectorButtons = new InspectorButtons();
      HookupInlineResponseEventHandlers();
      _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
    }

    public void InvalidateInspectorControls(object pContext) 
    {
      // The preference is reloaded before invalidating, so the GetPressed callbacks that Outlook
      // then makes read the current value.
      GetControlPreferences(pContext);

      if (RibbonUI != null)
      {
        RibbonUI.InvalidateControl(INSPECTOR_RIBBON_GROUP_ID);
        RibbonUI.InvalidateControl(ATTACH_FILE_BUTTON_ID);
        RibbonUI.InvalidateControl(SEND_OPTIONS_BUTTON_ID);
        RibbonUI.InvalidateControl(TOGGLE_BUTTON_SEND_SECURE_ID);
        InvalidateReplyLinkControls();
      }
    }

    public virtual string GetCustomUI(string ribbonID)
    {
      switch (ribbonID)
      {
        // Only the compose mail window gets the ribbon XML; every other ribbon ID receives an
        // empty string, meaning no customization.
        case "Microsoft.Outlook.Mail.Compose":
          return GetResourceText(RIBBON_XML_RESOURCE_NAME);
      }
      return string.Empty;
    }
    #endregion

    /// <summary>
    /// A policy change carries no window, so a null context is passed.
    /// </summary>
    void _serverPolicy_PolicyChanged(object sender, EventArgs e)
    {
      //policy has changed; ensure ribbon is re-synchronized
      InvalidateInspectorControls(null);
    }

    void InvalidateReplyLinkControls()
    {
      if (RibbonUI != null)
      {
        RibbonUI.InvalidateControl(SPLIT_BUTTON_INCLUDE_REPLY_LINK_ID);
        RibbonUI.InvalidateControl(CHECKBOX_INCLUDE_REPLY_LINK_ALWAYS_ID);
        RibbonUI.InvalidateControl(CHECKBOX_INCLUDE_REPLY_LINK_WHEN_MANAGED_ID);
      }
    }

    protected void GetControlPreferences(object pContext)
    {
      _replyLinkIncluded = _inspectorButtons.GetReplyLinkIncludedPreference(pContext);        
    }    

    void HookupInlineResponseEventHandlers()
    {
      // The events are found and bound by name through reflection, and only for Outlook major
      // version 15 or later. Renaming either handler method breaks the GetMethod lookup, and their
      // parameters must match the event's delegate type for CreateDelegate to succeed.
      if (OutlookDetails.GetMajorVersion(_application.Version) >= 15)
      {
        //event names match the Outlook VSTO Explorer event names
        
        var ev = _explorer.GetType().GetEvent("InlineResponse");
        var mi = typeof(InspectorRibbon).GetMethod("InlineResponseEventHandler", BindingFlags.NonPublic | BindingFlags.Instance);
        Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, this, mi);
        ev.AddEventHandler(_explorer, d);

        ev = _explorer.GetType().GetEvent("InlineResponseClose");
        mi = typeof(InspectorRibbon).GetMethod("InlineResponseCloseEventHandler", BindingFlags.NonPublic | BindingFlags.Instance);
        d = Delegate.CreateDelegate(ev.EventHandlerType, this, mi);
        ev.AddEventHandler(_explorer, d);
      }
    }

    /// <summary>
    /// Each inline reply refreshes the controls and creates a new editor for the item; a non-mail
    /// item gives EmailEditor a null.
    /// </summary>
    void InlineResponseEventHandler(object Item)
    {
      InvalidateInspectorControls(null);
      _emailEditor = new EmailEditor(Item as MailItem, true);
    }

    void InlineResponseCloseEventHandler()
    {
      // Null when no inline response has opened since Initialize.
      if (_emailEditor != null)
      {
        _emailEditor.Dispose();
      }
    }

    #region Ribbon Callbacks        
    //Create callback methods here. For more information about adding callback methods, visit http://go.microsoft.com/fwlink/?LinkID=271226

    public void InspectorRibbon_Load(IRibbonUI ribbonUI)
    {
      // The stored handle is what every later InvalidateControl call uses.
      RibbonUI = ribbonUI;
    }

    public bool InspectorRibbon_GetEnabled(IRibbonControl control)
    {
      // With no state loaded yet, controls default to enabled.
      return _addinState == null ? true : !_addinState.IsDisabled();
    }

    public bool InspectorRibbon_GetVisible(IRibbonControl control)
    {
      // Reads the visibility flag under a lock on the settings object; without settings the group
      // stays hidden.
      if (_addinSettings != null)
        lock (_addinSettings)
          return _addinSettings.PrimaryToolbarVisible;

      return false;
    }

    public bool splitButtonIncludeReplyLink_GetVisible(IRibbonControl control)
    {
      return _inspectorButtons != null && _inspectorButtons.btnIncludeReplyLink_GetVisible();
    }

    public void btnAttachFileOverride_OnClick(IRibbonControl control, Boolean pCancelDefault)
    {
      if (_inspectorButtons != null)
        _inspectorButtons.btnAttachFileOverride_Click(control.Context);
    }

    public void btnAttachFile_OnClick(IRibbonControl control)
    {
      if (_inspectorButtons != null)
        _inspectorButtons.btnAttachFile_Click(control.Context);
    }

    public void btnSendOptions_OnClick(IRibbonControl control)
    {
      if (_inspectorButtons != null)
        _inspectorButtons.btnSendOptions_Click(control.Context);
    }

    public void toggleBtnSendSecure_OnClick(IRibbonControl control, Boolean pressed)
    {
      // Example: pressing on a rich-text mail item first sets YES, then the body-format check
      // forces NO, so InspectorButtons receives NO for rich text.
      if (pressed)
        _sendSecure = SEND_SECURE.YES;
      if (!pressed)
        _sendSecure = SEND_SECURE.NO;

      // The body-format check applies only when the context is an inspector; other contexts keep
      // the pressed value.
      var ins = control.Context as Inspector;
      if (ins != null)
      {
        var item = ins.CurrentItem as MailItem;
        if (item != null && item.BodyFormat == OlBodyFormat.olFormatRichText)
          _sendSecure = SEND_SECURE.NO;
      }
      _inspectorButtons.toggleBtnSendSecure_Click(_sendSecure, control.Context);
    }

    /// <summary>
    /// Any control bound to this callback is always drawn unpressed.
    /// </summary>
    public Boolean get_Pressed(IRibbonControl control)
    {
      return false;
    }

    public void toggleBtnIncludeReplyLink_OnClick(IRibbonControl control, Boolean pressed)
    {
      // Pressing the split toggle only upgrades DONT_INCLUDE to ALWAYS; an existing WHEN_MANAGED
      // choice is kept. Unpressing always clears to DONT_INCLUDE.
      if (pressed && _replyLinkIncluded == REPLY_LINK_INCLUDED.DONT_INCLUDE)
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.ALWAYS;
      }
      if (!pressed)
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
      }
      // Invalidating makes the toggle and both check boxes redraw from the new field value,
      // keeping them consistent with one another.
      InvalidateReplyLinkControls();
      _inspectorButtons.btnIncludeReplyLink_Click(_replyLinkIncluded, control.Context);
    }

    public void chbAlwaysIncludeReplyLink_OnClick(IRibbonControl control, Boolean pressed)
    {
      // Checking "always" selects ALWAYS; unchecking clears to DONT_INCLUDE instead of falling
      // back to WHEN_MANAGED.
      if (pressed)
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.ALWAYS;
      }
      else
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
      }
      InvalidateReplyLinkControls();
      _inspectorButtons.btnIncludeReplyLink_Click(_replyLinkIncluded, control.Context);
    }

    public void chbIncludeReplyLinkWhenManaged_OnClick(IRibbonControl control, Boolean pressed)
    {
      // Checking "when managed" replaces ALWAYS, so at most one check box shows pressed after the
      // redraw.
      if (pressed)
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.WHEN_MANAGED;        
      }
      else
      {
        _replyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
      }
      InvalidateReplyLinkControls();
      _inspectorButtons.btnIncludeReplyLink_Click(_replyLinkIncluded, control.Context);
    }

    public Boolean toggleBtnIncludeReplyLink_GetPressed(IRibbonControl control)
    {
      // The toggle shows pressed for both ALWAYS and WHEN_MANAGED.
      return (_replyLinkIncluded != REPLY_LINK_INCLUDED.DONT_INCLUDE);
    }

    public Boolean chbIncludeReplyLinkAlways_GetPressed(IRibbonControl control)
    {
      return (_replyLinkIncluded == REPLY_LINK_INCLUDED.ALWAYS);
    }

    public Boolean chbIncludeReplyLinkWhenManaged_GetPressed(IRibbonControl control)
    {
      return (_replyLinkIncluded == REPLY_LINK_INCLUDED.WHEN_MANAGED);
    }

    public string InspectorRibbon_GetLabel(IRibbonControl control)
    {
      // Controls are matched by ordinal comparison of their IDs against the constants; unknown IDs
      // get an empty label.
      if (control.Id.Equals(INSPECTOR_RIBBON_GROUP_ID))
        return Resources.InspectorRibbon.LabelRibbonGroup;
      if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
        return Resources.InspectorRibbon.LabelAttachFile;
      if (control.Id.Equals(SEND_OPTIONS_BUTTON_ID))
        return Resources.InspectorRibbon.LabelSendOptions;
      if (control.Id.Equals(TOGGLE_BUTTON_SEND_SECURE_ID))
        return Resources.InspectorRibbon.LabelToggleButtonSendSecure;
      if (control.Id.Equals(TOGGLE_BUTTON_INCLUDE_REPLY_LINK_ID))
        return Resources.InspectorRibbon.LabelToggleButtonIncludeReplyLink;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_ALWAYS_ID))
        return Resources.InspectorRibbon.LabelCheckboxIncludeReplyLinkAlways;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_WHEN_MANAGED_ID))
        return Resources.InspectorRibbon.LabelCheckboxIncludeReplyLinkWhenManaged;
      
      return string.Empty;
    }

    public string InspectorRibbon_GetScreentip(IRibbonControl control)
    {
      // The group itself has no screentip entry, so it falls through to an empty string.
      if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
        return Resources.InspectorRibbon.ButtonAttachFileScreenTip;
      if (control.Id.Equals(SEND_OPTIONS_BUTTON_ID))
        return Resources.InspectorRibbon.ButtonSendOptionsScreenTip;
      if (control.Id.Equals(TOGGLE_BUTTON_SEND_SECURE_ID))
        return Resources.InspectorRibbon.ToggleButtonSendSecureScreenTip;
      if (control.Id.Equals(TOGGLE_BUTTON_INCLUDE_REPLY_LINK_ID))
        return Resources.InspectorRibbon.ToggleButtonIncludeReplyLinkScreenTip;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_ALWAYS_ID))
        return Resources.InspectorRibbon.CheckboxIncludeReplyLinkAlwaysScreenTip;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_WHEN_MANAGED_ID))
        return Resources.InspectorRibbon.CheckboxIncludeReplyLinkWhenManagedScreenTip;

      return string.Empty;
    }

    public string InspectorRibbon_GetSupertip(IRibbonControl control)
    {
      // While the add-in is disabled, every control shows the disabled supertip in place of its
      // own.
      if (_addinState != null && _addinState.IsDisabled())
        return Resources.InspectorRibbon.ButtonDisabledSuperTip;
      if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
        return Resources.InspectorRibbon.ButtonAttachFileSuperTip;
      if (control.Id.Equals(SEND_OPTIONS_BUTTON_ID))
        return Resources.InspectorRibbon.ButtonSendOptionsSuperTip;
      if (control.Id.Equals(TOGGLE_BUTTON_SEND_SECURE_ID))
        return Resources.InspectorRibbon.ToggleButtonSendSecureSuperTip;
      if (control.Id.Equals(TOGGLE_BUTTON_INCLUDE_REPLY_LINK_ID))
        return Resources.InspectorRibbon.ToggleButtonIncludeReplyLinkSuperTip;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_ALWAYS_ID))
        return Resources.InspectorRibbon.CheckboxIncludeReplyLinkAlwaysSuperTip;
      if (control.Id.Equals(CHECKBOX_INCLUDE_REPLY_LINK_WHEN_MANAGED_ID))
        return Resources.InspectorRibbon.CheckboxIncludeReplyLinkWhenManagedSuperTip;

      return string.Empty;
    }

    private static string GetResourceText(string resourceName)
    {
      // The match ignores case, and the first matching resource is read whole as text; with no
      // match the result is null, which GetCustomUI passes on to Outlook.
      Assembly asm = Assembly.GetExecutingAssembly();
      string[] resourceNames = asm.GetManifestResourceNames();
      for (int i = 0; i < resourceNames.Length; ++i)
      {
        if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
        {
          using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
          {
            if (resourceReader != null)
            {
              return resourceReader.ReadToEnd();
            }
          }
        }
      }
      return null;
    }
    #endregion    
  }
}
