/*
 * Supplies Outlook's ribbon XML and answers the callbacks Office makes for the explorer ribbon.
 * For the explorer, GetCustomUI returns an embedded XML resource merged with the base class's
 * compose ribbon, which is placed inside a contextual tab set; the compose ribbon is handed to the
 * base unchanged. Initialize stores the settings, policies and state singletons, creates the
 * status task pane and dialogs, and subscribes to events whose handlers invalidate single
 * controls. Office then re-runs the get callbacks, which read those fields together with the
 * locally held toolbar flag and error count. Many callbacks test fields for null and return a
 * default until Initialize has run.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Text;

using Microsoft.Office.Core;

using stdole;

using SharedAddin;
using SharedAddin.Extensions;
using SharedAddin.GUI;
using SharedAddin.GUI.Forms;
using SharedAddin.Settings;
using SharedAddin.Upload;
using SharedAddin.Util;

using SharedRibbonInterface;

using Outlook = Microsoft.Office.Interop.Outlook;

using Strings = MailExpressOutlook2010Addin.Resources.GUI.RibbonExtensibility;
using MailExpressOutlook2010Addin.Properties;



namespace MailExpressOutlook2010Addin
{
    /// <summary>
    /// Office is a COM client and calls GetCustomUI and the callbacks named in the ribbon XML by
    /// name, so the class must be COM-visible and those public method names must not change.
    /// </summary>
    [ComVisible(true)]
    public class RibbonExtensibility : InspectorRibbon, IRibbonExtensibility
    {
        #region Static Members

        #region Ribbon UI Controls Identifiers

        /// <summary>
        /// These strings are compared with control.Id in the callbacks; a control whose id matches
        /// none of them falls to the default branch and gets an empty string or null.
        /// </summary>
        private const string DISPLAY_USER_INTERFACE_BUTTON_ID = "btnDisplayUserInterface";
        private const string GENERAL_CONFIGURATION_BUTTON_ID  = "btnGeneralConfiguration";
        private const string DEVELOPER_TOOLS_BUTTON_ID        = "btnDeveloperTools";
        private const string MESSAGE_OPTIONS_BUTTON_ID        = "btnMessageOptions";
        private const string KNOWLEDGEBASE_BUTTON_ID          = "btnKnowledgebase";
        private const string SEND_INVITE_BUTTON_ID            = "btnSendInvite";
        private const string HELP_GUIDE_BUTTON_ID             = "btnHelpGuide";
        private const string STATUS_BUTTON_ID                 = "btnStatus";
        private const string ERROR_BUTTON_ID                  = "btnError";
        private const string ABOUT_BUTTON_ID                  = "btnAbout";

        /// <summary>
        /// COMPOSE_TOOLS_RIBBON_GROUP_ID is also written into the merged compose tab by
        /// TransformRibbonXml, which lets InvalidateExplorerControls target that group.
        /// </summary>
        private const string DEVELOPER_TOOLS_RIBBON_GROUP_ID  = "groupDevTools";
        private const string SETTINGS_RIBBON_GROUP_ID         = "groupSettings";
        private const string FEATURES_RIBBON_GROUP_ID         = "groupFeatures";
        private const string COMPOSE_TOOLS_RIBBON_GROUP_ID    = "groupComposeTools";
        private const string STATUS_RIBBON_GROUP_ID           = "groupStatus";
        private const string ERROR_RIBBON_GROUP_ID            = "groupError";
        private const string HELP_RIBBON_GROUP_ID             = "groupHelp";
     

        /// <summary>
        /// Used for the tab label and invalidated after the user-interface toggle so the tab is
        /// queried again.
        /// </summary>
        private const string MAIL_EXPRESS_TAB_ID              = "tabMailExpress";

        #endregion Ribbon UI Controls Identifiers

        #region Office Image Identifiers

        /// <summary>
        /// Names of built-in Office images returned from the imageMso callback, so these icons come
        /// from Office and not from the add-in's resources.
        /// </summary>
        private const string CHECKMARK_OFFICE_IMAGE_ID    = "ChangeToAcceptInvitation";
        private const string DISABLE_OFFICE_IMAGE_ID      = "ChangeToDeclineInvitation";
        private const string STATUS_BUTTON_OFFICE_IMAGE_ID = "SetupClassicOffline";
        private const string TRANSMISSION_ERROR_OFFICE_IMAGE_ID = "TraceError";
        private const string SEND_INVITE_OFFICE_IMAGE_ID = "NewGrooveWorkspace";
		#endregion Office Image Identifiers
		
        #endregion Static Members

        #region Members
		
		/// <summary>
		/// Runs the work behind most buttons; it is null until Initialize, and the click handlers
		/// then do nothing.
		/// </summary>
		private ExplorerButtons _explorerButtons;
		
		#endregion Members
		
		#region Features Members
		
		/// <summary>
		/// The pane shown by both the status button and the error button; its visibility is the
		/// pressed state of both.
		/// </summary>
		private StatusTaskPane _statusTaskPane;
		
        #endregion Features Members

		#region Settings Members

		/// <summary>
		/// Shared settings instance, also used as the lock object around reads and writes of its
		/// flags.
		/// </summary>
		private AddinSettings _addinSettings;
        private ClientPolicy _clientPolicy;
        private ServerPolicy _serverPolicy;
        
        #endregion Settings Members
        
        #region Application Members

        /// <summary>
        /// The explorer active when Initialize runs; the task pane and the Close handler are tied
        /// to this one explorer.
        /// </summary>
        private Outlook.Explorer _explorer;
        
        #endregion Application Members
        
        #region Entity Members
		
		private SharedAddin.Entity.AddinState _addinState;
        
        #endregion Entity Members
        
        #region Object State Members
        
        /// <summary>
        /// Last count reported by the transfer manager; it starts at 0, and any value above 0 shows
        /// the error group and swaps the status icon.
        /// </summary>
        private int _transmissionErrorCount;
		
    	#endregion Object State Members
		
		#region User Interface State Members

        /// <summary>
        /// Local copy of PrimaryToolbarVisible, loaded once and flipped by the toggle; the label
        /// and image callbacks read it without taking the lock.
        /// </summary>
        private bool _displayUserInterface;
        
        #endregion User Interface State Members

        #region Dialogs Members
        
		private DeveloperTools _frmDeveloperTools;
		private AboutBox _frmAboutBox;
		
		#endregion Dialogs Members

        #region Initialization

        /// <summary>
        /// Runs once the core has started (Office asks for the ribbon before that): takes the
        /// settings, policies and state the callbacks read, builds the status task pane and the
        /// explorer's dialogs, hooks what refreshes the ribbon, and has Office ask again.
        /// </summary>
        public void Initialize(Addin pAddin, Microsoft.Office.Tools.CustomTaskPaneCollection pCustomTaskPanes)
        {
            base.Initialize(Addin.Application);
            _addinSettings = AddinSettings.Instance;
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;
            _addinState = SharedAddin.Entity.AddinState.Instance;
            // Only this explorer gets the status pane and the Close subscription; explorers opened
            // later are not hooked here.
            _explorer = Addin.Application.ActiveExplorer();
            _frmDeveloperTools = new DeveloperTools();
            _frmAboutBox = new AboutBox();
            _explorerButtons = new ExplorerButtons(_frmDeveloperTools, _frmAboutBox);
            _statusTaskPane = new StatusTaskPane(pAddin, pCustomTaskPanes, _explorer);

            // Each handler below invalidates only the controls its event affects, so Office
            // re-queries just those callbacks instead of the whole ribbon.
            _statusTaskPane.Pane.VisibleChanged += _statusTaskPane_VisibleChanged;
            _frmDeveloperTools.VisibleChanged += _frmDeveloperTools_VisibleChanged;
            _frmDeveloperTools.FormClosing += _frmDeveloperTools_FormClosing;
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
            pAddin.TransferManager.TransmissionErrorCountUpdated += TransmissionErrorCountUpdated;
            _explorer.Close += ExplorerRibbon_Close;

            // Preferences are loaded before the full invalidation so the callbacks Office then
            // makes read the stored toolbar visibility and not the default false.
            LoadPreferences();
            InvalidateRibbons();
        }

        #endregion Initialization

        #region Ribbon Invalidation
        
        /// <summary>
        /// Refreshes the base class's control preferences for the given context, then has Office
        /// re-query the send-invite button and the features and compose-tools groups. Nothing is
        /// invalidated while RibbonUI is still null, because the ribbon has not loaded yet.
        /// </summary>
        public void InvalidateExplorerControls(object pContext)
        {
            base.GetControlPreferences(pContext);
            
            if (RibbonUI != null)
            {
                RibbonUI.InvalidateControl( SEND_INVITE_BUTTON_ID );
                RibbonUI.InvalidateControl( FEATURES_RIBBON_GROUP_ID );
                RibbonUI.InvalidateControl( COMPOSE_TOOLS_RIBBON_GROUP_ID );
            }
        }

        #endregion Ribbon Invalidation

        #region GetCustomUI Override

        /// <summary>
        /// Office calls this once per ribbon ID. Any ID other than the two handled cases gets an
        /// empty string, so no custom XML is supplied for it.
        /// </summary>
        public override string GetCustomUI(string ribbonID)
        {
            var xml = string.Empty;

            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    // The resource name is matched case-insensitively by GetResourceText.
                    xml = TransformRibbonXml(GetResourceText("MailExpressOutlook2010Addin.GUI.ExplorerRibbon.xml"));
                    break;

                case "Microsoft.Outlook.Mail.Compose":

                    // We are going to work the default Ribbon
                    xml = base.GetCustomUI(ribbonID);
                    break;
            }

            return xml;
        }

        #endregion GetCustomUI Override

        #region Explorer Ribbon XML Transformations

        /// <summary>
        /// Transform the string of explorer ribbon xml to merge the 
        /// ribbon components of the default compose ribbon.
        /// </summary>
        /// <param name="pExplorerRibbonXml">The XMl string of Ribbon UI definitions from the resource file</param>
        /// <returns>The transformed XML string that contains the combined Ribbon UI definitions</returns>
        private string TransformRibbonXml(string pExplorerRibbonXml)
        {
            // Load the Default Compose Ribbon XMl string, and select the elements off the TabNewMailMessage Tab 
            string composeRibbonXml = base.GetCustomUI("Microsoft.Outlook.Mail.Compose");

            XmlDocument composeRibbonDocument = new XmlDocument();
            // With a null resolver, Load does not fetch DTDs or external entities referenced by
            // the XML.
            composeRibbonDocument.XmlResolver = null;
            composeRibbonDocument.Load(new StringReader(composeRibbonXml));
            XmlNamespaceManager defaultComposeNsmgr = new XmlNamespaceManager(composeRibbonDocument.NameTable);
            // Ribbon elements sit in the customUI namespace, so the XPath needs the bound prefix;
            // unprefixed paths would match nothing.
            defaultComposeNsmgr.AddNamespace("cui", "http://schemas.microsoft.com/office/2006/01/customui"); 

            string commandsExpr = String.Format("/{0}:customUI/{0}:commands", "cui");
            // The commands element is optional and may be null; it is checked before it is copied.
            XmlNode commandsNode = composeRibbonDocument.SelectSingleNode(commandsExpr, defaultComposeNsmgr);

            string ribbonExpr = String.Format("/{0}:customUI/{0}:ribbon/{0}:tabs/{0}:tab[@idMso='TabNewMailMessage']", "cui");
            // This requires the base compose XML to contain the TabNewMailMessage tab, and its
            // first child must be an element with an id attribute; otherwise the next two lines
            // throw.
            XmlNode ribbonTabNode = composeRibbonDocument.SelectSingleNode(ribbonExpr, defaultComposeNsmgr);
            // Renaming the tab and its first group lets the copied definition sit in the explorer
            // ribbon under its own identifiers, and gives the group an id that
            // InvalidateExplorerControls can target.
            ribbonTabNode.Attributes["idMso"].Value = "TabMessage";
            ribbonTabNode.FirstChild.Attributes["id"].Value = COMPOSE_TOOLS_RIBBON_GROUP_ID;

            // Load the the default Explorer Ribbon XML String and select the r ribbon element so the contextual tab can be inserted
            XmlDocument explorerRibbonDocument = new XmlDocument();
            explorerRibbonDocument.XmlResolver = null;
            explorerRibbonDocument.Load(new StringReader(pExplorerRibbonXml));
            XmlNamespaceManager explorerNsmgr = new XmlNamespaceManager(explorerRibbonDocument.NameTable);
            explorerNsmgr.AddNamespace("cui", "http://schemas.microsoft.com/office/2006/01/customui"); 

            // Create the new Contextual Tab Set that will contain the Compose Message Tab
            string explorerRibbonExpr = String.Format("/{0}:customUI/{0}:ribbon", "cui");
            XmlNode explorerRibbon = explorerRibbonDocument.SelectSingleNode(explorerRibbonExpr, explorerNsmgr);
            // Elements are created in the customUI namespace so they match the rest of the
            // document; the idMso attribute is created without a namespace, like the other ribbon
            // attributes.
            XmlElement contextualTabs = explorerRibbonDocument.CreateElement("contextualTabs", "http://schemas.microsoft.com/office/2006/01/customui");
            XmlElement tabSet = explorerRibbonDocument.CreateElement("tabSet", "http://schemas.microsoft.com/office/2006/01/customui");
            XmlAttribute tabSetIdMsoAttribute = explorerRibbonDocument.CreateAttribute("idMso");
            tabSetIdMsoAttribute.Value = "TabComposeTools"; 
            tabSet.Attributes.Append(tabSetIdMsoAttribute);
            // ImportNode makes a deep copy owned by the explorer document, because a node from
            // another XmlDocument cannot be appended directly.
            XmlNode composeTabNode = explorerRibbonDocument.ImportNode(ribbonTabNode, true);
            tabSet.AppendChild(composeTabNode);
            contextualTabs.AppendChild(tabSet);
            // The contextualTabs element becomes the first child of ribbon, ahead of the
            // explorer's own content.
            explorerRibbon.PrependChild(contextualTabs);

            // Add the Commands element at the front of the Custom UI 
            if (commandsNode != null)
            {
                string customUIExpr = String.Format("/{0}:customUI", "cui");
                // The commands copy is prepended to customUI so it comes before ribbon, the order
                // the customUI schema expects. The composeTabNode variable is reused here to hold
                // that copy.
                XmlNode customUINode = explorerRibbonDocument.SelectSingleNode(customUIExpr, explorerNsmgr);
                composeTabNode = explorerRibbonDocument.ImportNode(commandsNode, true);
                customUINode.PrependChild(composeTabNode);
            }

            // Worked shape: an explorer resource of customUI > ribbon > tabs comes out as customUI
            // > commands > ribbon > contextualTabs > tabSet(idMso TabComposeTools) > tab(idMso
            // TabMessage) whose first group has id groupComposeTools, followed by the original
            // tabs.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            // WriteContentTo writes the document's children into the StringWriter, and its buffer
            // becomes the returned XML string.
            explorerRibbonDocument.WriteContentTo(xmlWriter);
            return stringWriter.GetStringBuilder().ToString();
        }
	
        #endregion Explorer Ribbon XML Transformations

        #region Other

        private void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            // A server policy change can alter the send-invite button and the features and compose
            // groups; null is passed as the context.
            InvalidateExplorerControls(null);
        }
        
		private void _statusTaskPane_VisibleChanged(object sender, EventArgs e)
		{
			// Only a CustomTaskPane sender triggers the refresh. The status and error buttons both
			// show the pane's visibility, so both are invalidated.
			Microsoft.Office.Tools.CustomTaskPane pane = sender as Microsoft.Office.Tools.CustomTaskPane;
			if (pane != null)
			{
                RibbonUI.InvalidateControl(STATUS_BUTTON_ID);
                RibbonUI.InvalidateControl(ERROR_BUTTON_ID);
			} 
		}
        
        private void _frmDeveloperTools_VisibleChanged(object sender, EventArgs e)
        {
            // WaitOne(0) checks the exiting signal without blocking; once Outlook is shutting
            // down, visibility changes no longer touch the ribbon.
            if (!Addin.ApplicationExiting.WaitOne(0))
            {
                RibbonUI.InvalidateControl(DEVELOPER_TOOLS_BUTTON_ID);
            }
        }

        private void _frmDeveloperTools_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            _explorerButtons.frmDeveloperTools_FormClosing(sender, e);
        }
        
        /// <summary>
        /// Pane preferences are saved only when this is the last explorer and no inspectors are
        /// open, meaning Outlook itself is closing. The check uses Count &lt;= 1 because the
        /// closing explorer can still be counted.
        /// </summary>
        private void ExplorerRibbon_Close()
        {
        	// The COM collections are wrapped so they are disposed when the using block ends.
        	using (var explorers = Globals.ThisAddIn.Application.Explorers.WithComCleanup())
			using (var inspectors = Globals.ThisAddIn.Application.Inspectors.WithComCleanup())
			{
				if (_statusTaskPane != null && explorers.Resource.Count <= 1 && inspectors.Resource.Count == 0)
				{
					_statusTaskPane.SavePreferences();
				}
			}
        }
        
        /// <summary>
        /// Event args of any other type are ignored. The count drives both the status button icon
        /// and the error group's visibility, so both are invalidated.
        /// </summary>
        private void TransmissionErrorCountUpdated(object sender, EventArgs e)
		{
			if (e is TransmissionErrorEventArgs)
			{
				TransmissionErrorEventArgs tee = e as TransmissionErrorEventArgs;
				
				_transmissionErrorCount = tee.ErrorCount;
				
				RibbonUI.InvalidateControl(STATUS_BUTTON_ID);
				RibbonUI.InvalidateControl(ERROR_RIBBON_GROUP_ID);
			}
		}
        
        private void InvalidateRibbons()
        {
            if (RibbonUI != null)
            {
                // Invalidate makes Office re-query every callback of this ribbon, unlike the
                // per-control calls elsewhere.
                RibbonUI.Invalidate();
            }
        }
		
		private void LoadPreferences()
		{
			// Taken on the same settings object as the getter callbacks and the toggle, so reads
			// and writes of the flag do not interleave.
			lock(_addinSettings)
			{
				_displayUserInterface = _addinSettings.PrimaryToolbarVisible;
			}
		}
		
		private string GetSuperTipDependingOnAddinState(string pSuperTip)
		{
			// While the add-in state reports disabled, every caller gets the disabled supertip
			// instead of its own text.
			if (_addinState != null && _addinState.IsDisabled())
			{
				return Strings.ButtonDisabledSuperTip;
			}
			
			return pSuperTip;
		}
		
		private string GetVersionSpecificLabel(string pLabelText)
		{	
			// On major version 15 or later the label is upper-cased with the current culture; for
			// example "Status" becomes "STATUS" on 15 and stays "Status" on 14.
			return (Addin.OutlookMajorVersion >= 15)
					? pLabelText.ToUpper()
					: pLabelText;
		}
        #endregion Other

        #region RibbonUI Code
		
		public void ExplorerRibbon_Load(IRibbonUI ribbonUI)
		{
			// This is the ribbon's onLoad callback. Until it runs RibbonUI is null, which is why
			// InvalidateRibbons and InvalidateExplorerControls test it.
			RibbonUI = (IRibbonUI)ribbonUI;
		}

        #region Boolean Callbacks

       	#region Group GetVisible

	    /// <summary>
	    /// The tab follows PrimaryToolbarVisible and stays hidden until the settings have been
	    /// taken.
	    /// </summary>
	    public bool ExplorerRibbon_GetVisible(IRibbonControl control)
	    {
			if (_addinSettings != null)
			{
				lock(_addinSettings)
				{
    				return _addinSettings.PrimaryToolbarVisible;
				}
			}
			else
			{
				return false;
			}
	    }
        
        /// <summary>
        /// Unlike the tab, this group defaults to visible when the settings are not yet available.
        /// </summary>
        public bool groupDevTools_GetVisible( IRibbonControl control )
        {
			if (_addinSettings != null)
			{
				lock(_addinSettings)
				{
    				return _addinSettings.UseDeveloperTools;
				}
			}
			else
			{
				return true;
			}
        }
        
        #region Transmission Error Group

        public bool groupError_GetVisible(IRibbonControl control)
        {
            // The group stays hidden while the count is 0, which is its starting value.
            return _transmissionErrorCount > 0;
        }
        
        #endregion Transmission Error Group
      
      	#endregion Group GetVisible
      	
   		#region Display User Interface Button

        public void btnDisplayUserInterface_OnClick(IRibbonControl control, bool pressed)
		{
			// The local flag is flipped and the pressed argument is ignored. Going from shown to
			// hidden also closes an open status pane, and the new value is stored in the settings.
			_displayUserInterface = !_displayUserInterface;
			
			if (_statusTaskPane.Pane.Visible && !_displayUserInterface)
			{
				_statusTaskPane.Pane.Visible = false;
			}

			lock(_addinSettings)
			{
				_addinSettings.PrimaryToolbarVisible = _displayUserInterface; 
			}
			
			// Invalidating the button refreshes its label, image and pressed state; invalidating
			// the tab makes Office re-query the tab's callbacks.
			RibbonUI.InvalidateControl(control.Id);
			RibbonUI.InvalidateControl(MAIL_EXPRESS_TAB_ID);
		}
		
		public bool btnDisplayUserInterface_GetPressed(IRibbonControl control)
		{
			// The pressed state is read from the settings and not from the local flag; it defaults
			// to pressed before Initialize.
			if (_addinSettings != null)
			{
				lock(_addinSettings)
				{
					return _addinSettings.PrimaryToolbarVisible;						
				}
			}
			else
			{
				return true;
			}
		}
		
		public string btnDisplayUserInterface_GetLabel(IRibbonControl control)
		{
			// The label names what the next click does: the hide text while the interface is
			// shown, the show text otherwise.
			return _displayUserInterface 
					? Strings.LabelButtonDisplayUserInterfaceHide
					: Strings.LabelButtonDisplayUserInterfaceShow;
		}
		
		#endregion Display User Interface Button
		
		#region General Configuration Button
        
        public void btnGeneralConfiguration_OnClick(IRibbonControl control)
        {
        	if (_explorerButtons != null)
			{
        		_explorerButtons.btnGeneralConfiguration_Click();
			}
        }
        
        #endregion General Configuration Button
        
        #region Message Options Button
        
        public void btnMessageOptions_OnClick(IRibbonControl control)
        {
        	if (_explorerButtons != null)
			{
        		_explorerButtons.btnMessageOptions_Click();
			}
        }
        
        #endregion Message Options Button

        #region Send Invite Button

        public void btnSendInvite_OnClick(IRibbonControl control)
		{
        	if (_explorerButtons != null)
			{
				_explorerButtons.btnSendInvite_Click();
			}
		}
     	
     	public bool groupFeatures_GetVisible(IRibbonControl control)
     	{
     		// The group is visible before the buttons exist; after that, ExplorerButtons decides.
     		return _explorerButtons == null || _explorerButtons.btnSendInvite_Visible();
     	}
     	
     	public bool btnSendInvite_GetEnabled(IRibbonControl control)
		{
		    // Enabled when no state is available or the add-in is not disabled.
		    return _addinState == null || ! _addinState.IsDisabled();
		}
		
        #endregion Send Invite Button
     	
     	#region Status Button
		
		public void btnStatus_OnClick(IRibbonControl control, bool pressed)
		{
			if (_statusTaskPane != null)
			{
				// The pane's VisibleChanged handler then invalidates both the status and error
				// buttons, so their pressed states stay in step.
				_statusTaskPane.Pane.Visible = pressed;
			}
		}
		
		public bool btnStatus_GetPressed(IRibbonControl control)
		{
			return _statusTaskPane != null
					? _statusTaskPane.Pane.Visible
					: false;
		}
		
     	#endregion Status Button
		
		#region Knowledgebase Button

		public void btnHelpGuide_OnClick(IRibbonControl control)
		{
			if (_explorerButtons != null)
			{
				_explorerButtons.btnHelpGuide_Click();
			}
		}
		
		public void btnKnowledgebase_OnClick(IRibbonControl control)
		{
			if (_explorerButtons != null)
			{
				_explorerButtons.btnKnowledgebase_Click();
			}
		}
		
		#endregion Knowledgebase Button
		
		#region About Button
		
		public void btnAbout_OnClick(IRibbonControl control)
		{
			if (_explorerButtons != null)
			{
				_explorerButtons.btnAbout_Click();
			}
		}
		
		#endregion About Button
		
        #region Developer Tools

        public void btnDeveloperTools_OnClick(IRibbonControl control, bool pressed)
		{
			if (_explorerButtons != null)
			{
				// The pressed argument is ignored; ExplorerButtons decides. The form's
				// VisibleChanged handler then refreshes this button.
				_explorerButtons.btnDeveloperTools_Click();
			}
		}
		
		public bool btnDeveloperTools_GetPressed(IRibbonControl control)
		{
			// The cast reads the Visible property of the Windows Forms Control.
			return _frmDeveloperTools != null
					? ((System.Windows.Forms.Control)_frmDeveloperTools).Visible
					: false;
		}
		
		#endregion Developer Tools
		
		#region Transmission Error Button
		
		public void btnError_OnClick(IRibbonControl control, bool pressed)
		{
			if (_statusTaskPane != null)
			{
				// Opens or closes the same status pane as the status button.
				_statusTaskPane.Pane.Visible = pressed;
			}
		}
		
		public bool btnError_GetPressed(IRibbonControl control)
		{
			return _statusTaskPane != null
					? _statusTaskPane.Pane.Visible
					: false;
		}
		
		#endregion Transmission Error Button
		
		#endregion Boolean Callbacks
        
		#region Image Callbacks
        
        #region Office Images

        public string ExplorerRibbon_GetImageMso(IRibbonControl control)
        {
            if (control.Id.Equals(DISPLAY_USER_INTERFACE_BUTTON_ID))
            {
                // The toggle shows the decline image while the interface is shown and the
                // checkmark while it is hidden.
                return _displayUserInterface 
                        ? DISABLE_OFFICE_IMAGE_ID
                        : CHECKMARK_OFFICE_IMAGE_ID;
            }

            if (control.Id.Equals(STATUS_BUTTON_ID))
            {
            	// With errors pending the status button shows the error image; with a count of 0
            	// it shows its normal image.
            	return _transmissionErrorCount > 0
            			? TRANSMISSION_ERROR_OFFICE_IMAGE_ID
            			: STATUS_BUTTON_OFFICE_IMAGE_ID;
            }
            
            if (control.Id.Equals(SEND_INVITE_BUTTON_ID))
            {
            	return SEND_INVITE_OFFICE_IMAGE_ID;
            }
            
            // Any other control gets an empty string.
            return string.Empty;
        }

        #endregion Office Images


        #region Resource Images

        public IPictureDisp ExplorerRibbon_GetImage(IRibbonControl control)
        {
            if (control.Id.Equals(ABOUT_BUTTON_ID))
            {
                // Only the About button uses an image from the add-in's resources, converted to
                // the IPictureDisp type that Office takes; every other control gets null.
                return Icon.Convert( Properties.Resources.MailExpressIcon );
            }
            
            return null;
        }

        #endregion Resource Images
		
		#endregion Image Callbacks

		#region String Callbacks

        public string ExplorerRibbon_GetDescription(IRibbonControl control)
        {
            // Only the user-interface toggle has a description; all other controls get an empty
            // string.
            if (control.Id.Equals(DISPLAY_USER_INTERFACE_BUTTON_ID))
            {
                return Strings.ButtonDisplayStatusDescription;
            }
                
            return string.Empty;
        }

        public string ExplorerRibbon_GetLabel(IRibbonControl control)
        {
			switch(control.Id)
			{
				case MAIL_EXPRESS_TAB_ID:
					// The tab label alone goes through the version-specific casing.
					return GetVersionSpecificLabel(Strings.LabelTabMailExpress);
				
				case SETTINGS_RIBBON_GROUP_ID:
					return Strings.LabelGroupSettings;
				
				case FEATURES_RIBBON_GROUP_ID:
					return Strings.LabelGroupFeatures;
				
				case STATUS_RIBBON_GROUP_ID:
					return Strings.LabelGroupStatus;
					
				case HELP_RIBBON_GROUP_ID:
					return Strings.LabelGroupHelp;
				
				case DEVELOPER_TOOLS_RIBBON_GROUP_ID:
					return Strings.LabelGroupDeveloperTools;
					
				case ERROR_RIBBON_GROUP_ID:
					return Strings.LabelGroupError;
					
				case GENERAL_CONFIGURATION_BUTTON_ID:
					return Strings.LabelButtonGeneralConfiguration;
					
				case MESSAGE_OPTIONS_BUTTON_ID:
					return Strings.LabelButtonMessageOptions;
					
				case SEND_INVITE_BUTTON_ID:
					return Strings.LabelButtonSendInvite;
				
				case STATUS_BUTTON_ID:
					return Strings.LabelButtonStatus;
					
				case HELP_GUIDE_BUTTON_ID:
					return Strings.LabelButtonHelpGuide;
				
				case KNOWLEDGEBASE_BUTTON_ID:
					return Strings.LabelButtonKnowledgebase;
					
				case ABOUT_BUTTON_ID:
					return Strings.LabelButtonAbout;
					
				case DEVELOPER_TOOLS_BUTTON_ID:
					return Strings.LabelButtonDeveloperTools;
					
				case ERROR_BUTTON_ID:
					return Strings.LabelButtonError;
					
				default:
					return string.Empty;
			}
        }

		public string ExplorerRibbon_GetScreentip(IRibbonControl control)
        {
            // Controls with no case here, such as the groups and the toggle, get an empty
            // screentip.
            switch (control.Id)
            {
				case GENERAL_CONFIGURATION_BUTTON_ID:
					return Strings.ButtonGeneralConfigurationScreenTip;
					
				case MESSAGE_OPTIONS_BUTTON_ID:
					return Strings.ButtonMessageOptionsScreenTip;
				
				case SEND_INVITE_BUTTON_ID:
					return Strings.ButtonSendInviteScreenTip;
					
				case STATUS_BUTTON_ID:
					return Strings.ButtonStatusScreenTip;
				
				case HELP_GUIDE_BUTTON_ID:
					return Strings.ButtonHelpGuideScreenTip;
				
				case KNOWLEDGEBASE_BUTTON_ID:
					return Strings.ButtonKnowledgebaseScreenTip;
					
				case ABOUT_BUTTON_ID:
					return Strings.ButtonAboutScreenTip;
					
				case DEVELOPER_TOOLS_BUTTON_ID:
					return Strings.ButtonDeveloperToolsScreenTip;
					
				case ERROR_BUTTON_ID:
					return Strings.ButtonErrorScreenTip;

                default:
                    return string.Empty;
            }
        }

		public string ExplorerRibbon_GetSupertip(IRibbonControl control)
        {
            switch (control.Id)
            {
				case GENERAL_CONFIGURATION_BUTTON_ID:
					return Strings.ButtonGeneralConfigurationSuperTip;
					
				case MESSAGE_OPTIONS_BUTTON_ID:
					return Strings.ButtonMessageOptionsSuperTip;
					
				case STATUS_BUTTON_ID:
					return Strings.ButtonStatusSuperTip;
	                    
				case HELP_GUIDE_BUTTON_ID:
					return Strings.ButtonHelpGuideSuperTip;
				
				case KNOWLEDGEBASE_BUTTON_ID:
					return Strings.ButtonKnowledgebaseSuperTip;
					
				case ABOUT_BUTTON_ID:
					return Strings.ButtonAboutSuperTip;
					
				case DEVELOPER_TOOLS_BUTTON_ID:
					return Strings.ButtonDeveloperToolsSuperTip;
					
				case ERROR_BUTTON_ID:
					return Strings.ButtonErrorSuperTip;
				
				case SEND_INVITE_BUTTON_ID:
					// Send invite is the only supertip that changes with the add-in state; the
					// others are fixed resource strings.
					return GetSuperTipDependingOnAddinState(Strings.ButtonSendInviteSuperTip);
            
				default:
                    return string.Empty;
            }
        }
        
		#endregion String Callbacks
		
        #region Resource Helpers

        /// <summary>
        /// Scans the assembly's manifest resource names for an ordinal, case-insensitive match and
        /// returns that resource's whole text; it returns null when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();

            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Disposing the reader also closes the resource stream it wraps.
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

        #endregion Resource Helpers

        #endregion RibbonUI Code
    }
}
