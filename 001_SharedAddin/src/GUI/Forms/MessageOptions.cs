/*
 * Shows a tabbed dialog for editing the client usage policy and the send, reply-link and offline
 * options, which are kept in the ClientPolicy and AddinSettings singletons and bounded by the
 * ServerPolicy singleton. On Load the form clears the error icons, copies the stored settings into
 * the controls, then disables the choices the server policy fixes. Validating handlers round the
 * spinners, check them against fixed ranges and server limits, mark errors on errorProvider and
 * bring the failing tab forward. OK runs the child validation and the usage-policy check, then
 * writes the controls back and saves both objects; the form closes after that attempt even if
 * saving threw.
 */
using System;
using System.Windows.Forms;

using SharedAddin.Util;
using SharedAddin.Settings;

namespace SharedAddin.GUI.Forms
{
    public partial class MessageOptions : Form
    {
        /// <summary>
        /// The three settings objects are fetched once in the constructor, and every read or write
        /// of one in this form happens inside a lock on that object.
        /// </summary>
        private readonly AddinSettings _addinSettings = null;
        private readonly ClientPolicy _clientPolicy = null;
        private readonly ServerPolicy _serverPolicy = null;

        public MessageOptions()
        {
            //Setting element language to preference language only at runtime to preserve native names in windows designer
            UIUtils.SetUICultureBeforeExecute(delegate()
            {
                InitializeComponent();
            });

            _addinSettings = AddinSettings.Instance;
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;

            // Must run after InitializeComponent, because that is where listboxFileTypes is
            // created. Filling the list with items is left to LoadSettings.
            listboxFileTypes.Initialize();
        }

        /// <summary>
        /// Errors are cleared first so the three validated controls start without error text,
        /// whatever the resource file set for them. The server-policy enabling runs after the
        /// stored values are in place, and the Policy tab is selected last, so the dialog always
        /// opens on it.
        /// </summary>
        private void MessageOptions_Load(object sender, EventArgs e)
        {
            ClearErrorProvidersMessage();
            LoadSettings();
            AlterControlStateBasedOnPolicy();
            tabOptions.SelectedTab = tabPagePolicy;
        }

        /// <summary>
        /// These are the only controls the validators mark. Errors from ValidateTotalFileSize and
        /// ValidateLinkExpiration go on the unit comboboxes, not on their spinners.
        /// </summary>
        private void ClearErrorProvidersMessage()
        {
            errorProvider.SetError(cmbTotalFileSize, string.Empty);
            errorProvider.SetError(spNumberOfAttachments, string.Empty);
            errorProvider.SetError(cmbLinkExpiration, string.Empty);
        }

        #region form load, submit, cancel, and process settings

        /// <summary>
        /// Each block runs under a lock on its own object. Enum settings are turned into
        /// SelectedIndex values or radio-button positions, so the order of the combobox items and
        /// of the radio buttons has to follow the integer values of the enums.
        /// </summary>
        private void LoadSettings()
        {
            listboxFileTypes.LoadItems();

            lock (_clientPolicy)
            {
                #region Usage Policy Settings

                chbTotalFileSize.Checked = _clientPolicy.Settings.TotalFileSizeEnabled;
                spTotalFileSize.Value = _clientPolicy.Settings.TotalFileSize;
                cmbTotalFileSize.SelectedIndex = (int)_clientPolicy.Settings.TotalFileSizeUnit;
                chbNumberOfAttachments.Checked = _clientPolicy.Settings.NumberOfAttachmentsEnabled;
                spNumberOfAttachments.Value = _clientPolicy.Settings.NumberOfAttachments;
                chbFileType.Checked = _clientPolicy.Settings.FileTypeEnabled;
                chbManageEmbeddedAttachments.Checked = _clientPolicy.Settings.ManageEmbeddedAttachments;
                chbPickupAuthentication.Checked = _clientPolicy.Settings.PickupAuthentication;

                #endregion

                #region Sender Options
                
                chbLinkExpiration.Checked = _clientPolicy.Settings.LinkExpirationEnabled;
                spLinkExpiration.Value = _clientPolicy.Settings.LinkExpiration;
                cmbLinkExpiration.SelectedIndex = (int)_clientPolicy.Settings.LinkExpirationUnit;

                #endregion

                //Select radio buttons
                SetSelectedRadioButton(tabPagePolicy, (int)_clientPolicy.Settings.UsageRequired);
                // As in the call above, the enum's integer value is used as a position among the
                // page's RadioButton children, in Controls order; other controls are skipped. On
                // the policy page the label and panel are skipped, so position 2 is
                // rbBasedOnPolicy. Checking one button unchecks its siblings in the same parent,
                // which replaces the designer's default choice.
                SetSelectedRadioButton(tabPageOffline, (int)_clientPolicy.Settings.ServerUnavailableBehavior);
                // Subtracts one, so a reply-link value of 1 selects position 0,
                // rbIncludeReplyLinkAlways. ApplySettings adds the one back, so the two offsets
                // must change together.
                SetSelectedRadioButton(tabPageReplyOptions, (int)_clientPolicy.Settings.ReplyLinkIncluded - 1);
            }

            lock (_serverPolicy)
            {
                //Populate language combobox
                cmbLanguage.Items.Clear();
                // Items are cleared first so that a reload does not duplicate languages. The list
                // must be filled before SetSelectedLanguage picks from it in the AddinSettings
                // block below.
                cmbLanguage.AddLanguages(_serverPolicy.Settings.Languages);

                string maxMessageSize = IOUtils.FormatFileSize(_serverPolicy.Settings.MaxMessageSize, true, true);
                // The label's resource text serves as a format string whose {0} receives the
                // formatted server size. The placeholder is consumed here, so formatting the text
                // again would not update the size.
                lblMaxMessageSizeNote.Text = string.Format(lblMaxMessageSizeNote.Text, maxMessageSize);
                // The note shows only when the server enables a maximum message size and
                // Addin.OutlookMajorVersion is not 11.
                lblMaxMessageSizeNote.Visible = _serverPolicy.Settings.MaxMessageSizeEnabled &&
                    Addin.OutlookMajorVersion != 11;
            }

            lock (_addinSettings)
            {
                chbReceiveDownloadNotification.Checked = _addinSettings.ReceiveDownloadNotifications;
                chbSendPickupPageLinkOnly.Checked = _addinSettings.SendPickupPageLinkOnly;
                chbDetectLanguage.Checked = _addinSettings.AutoDetectLanguage;
                cmbLanguage.SetSelectedLanguage(_addinSettings.Language);
            }            
        }

        /// <summary>
        /// Does the reverse of LoadSettings: index values are cast back to enums, and each object
        /// is saved inside its lock, by Serialize and then SaveAllSettings. ServerPolicy is only
        /// read, never written. Exceptions propagate to btnOK_Click.
        /// </summary>
        private void ApplySettings()
        {
            lock (_clientPolicy)
            {
                _clientPolicy.Settings.TotalFileSizeEnabled = chbTotalFileSize.Checked;
                _clientPolicy.Settings.TotalFileSize = (long)spTotalFileSize.Value;
                _clientPolicy.Settings.TotalFileSizeUnit = (FILE_SIZE_UNIT)cmbTotalFileSize.SelectedIndex;

                _clientPolicy.Settings.NumberOfAttachmentsEnabled = chbNumberOfAttachments.Checked;
                _clientPolicy.Settings.NumberOfAttachments = (int)spNumberOfAttachments.Value;

                _clientPolicy.Settings.FileTypeEnabled = chbFileType.Checked;
                _clientPolicy.Settings.FileTypes = listboxFileTypes.GetExtensions();

                _clientPolicy.Settings.ManageEmbeddedAttachments = chbManageEmbeddedAttachments.Checked;

                _clientPolicy.Settings.PickupAuthentication = chbPickupAuthentication.Checked;

                _clientPolicy.Settings.LinkExpirationEnabled = chbLinkExpiration.Checked;
                _clientPolicy.Settings.LinkExpiration = (int)spLinkExpiration.Value;
                _clientPolicy.Settings.LinkExpirationUnit = (LINK_EXPIRATION_UNIT)cmbLinkExpiration.SelectedIndex;

                // GetSelectedRadioButtonIndex counts positions the same way SetSelectedRadioButton
                // does, so these casts invert the ones in LoadSettings.
                _clientPolicy.Settings.UsageRequired = (USAGE_REQUIRED)GetSelectedRadioButtonIndex(tabPagePolicy);
                _clientPolicy.Settings.ServerUnavailableBehavior = (SERVER_UNAVAILABLE)GetSelectedRadioButtonIndex(tabPageOffline);
                _clientPolicy.Settings.ReplyLinkIncluded = (REPLY_LINK_INCLUDED)(GetSelectedRadioButtonIndex(tabPageReplyOptions) + 1);

                // Runs after every field is set. If it throws, the AddinSettings block below has
                // not run yet, so those settings stay unsaved.
                _clientPolicy.Serialize();
            }

            lock (_addinSettings)
            {
                _addinSettings.ReceiveDownloadNotifications = chbReceiveDownloadNotification.Checked;
                _addinSettings.SendPickupPageLinkOnly = chbSendPickupPageLinkOnly.Checked;
                _addinSettings.AutoDetectLanguage = chbDetectLanguage.Checked;
                _addinSettings.Language = cmbLanguage.SelectedValue();
                _addinSettings.SaveAllSettings();
            }
        }

        /// <summary>
        /// Takes the ServerPolicy lock once for all six helpers. The helpers read _serverPolicy
        /// without locking and rely on this caller to hold the lock.
        /// </summary>
        private void AlterControlStateBasedOnPolicy()
        {
            lock (_serverPolicy)
            {
                AlterUsagePolicyControlStateBasedOnPolicy();
                AlterLinkExpirationControlStateBasedOnPolicy();
                AlterEmbeddedAttachmentsControlStateBasedOnPolicy();
                AlterPickupAuthenticationControlStateBasedOnPolicy();
                AlterServerUnavailableControlStateBasedOnPolicy();
                AlterReplyLinkControlStateBasedOnPolicy();
            }
        }

        /// <summary>
        /// rbAlways is never disabled here. With ALWAYS only rbAlways stays usable, DONT_REQUIRE
        /// enables all three buttons, and BASED_ON_POLICY takes away only rbNotRequired. A value
        /// that matches no case leaves the buttons as the designer built them.
        /// </summary>
        private void AlterUsagePolicyControlStateBasedOnPolicy()
        {
            bool basedOnPolicyEnforced = false;

            switch (_serverPolicy.Settings.UsageRequired) {
                case USAGE_REQUIRED.AlWAYS:
                    rbNotRequired.Enabled = false;
                    rbBasedOnPolicy.Enabled = false;
                    break;
                case USAGE_REQUIRED.DONT_REQUIRE:
                    rbNotRequired.Enabled = true;
                    rbBasedOnPolicy.Enabled = true;
                    break;
                case USAGE_REQUIRED.BASED_ON_POLICY:
                    rbNotRequired.Enabled = false;
                    rbBasedOnPolicy.Enabled = true;
                    basedOnPolicyEnforced = true;
                    break;
            }

            // When the server enforces policy-based usage, a rule checkbox is disabled wherever
            // the server turns that rule on. For example, a server with TotalFileSizeEnabled true
            // disables chbTotalFileSize, so the loaded client value cannot be toggled.
            if (basedOnPolicyEnforced)
            {
                chbTotalFileSize.Enabled = !_serverPolicy.Settings.TotalFileSizeEnabled;
                chbNumberOfAttachments.Enabled = !_serverPolicy.Settings.NumberOfAttachmentsEnabled;
                chbFileType.Enabled = !_serverPolicy.Settings.FileTypeEnabled;
            }
            else
            {
                // Otherwise the checkboxes follow rbBasedOnPolicy: disabled under ALWAYS, enabled
                // under DONT_REQUIRE. Their panel is also enabled only while rbBasedOnPolicy is
                // checked.
                chbTotalFileSize.Enabled = rbBasedOnPolicy.Enabled;
                chbNumberOfAttachments.Enabled = rbBasedOnPolicy.Enabled;
                chbFileType.Enabled = rbBasedOnPolicy.Enabled;
            }
        }

        /// <summary>
        /// QUEUE leaves only rbWaitForServer enabled, SEND only rbSendWithOutlook, and PROMPT all
        /// three. Disabling a button does not change which button is checked.
        /// </summary>
        private void AlterServerUnavailableControlStateBasedOnPolicy()
        {
            switch (_serverPolicy.Settings.ServerUnavailableBehavior)
            {
                case SERVER_UNAVAILABLE.QUEUE:
                    rbWaitForServer.Enabled = true;
                    rbSendWithOutlook.Enabled = false;
                    rbPromptSender.Enabled = false;
                    break;
                case SERVER_UNAVAILABLE.SEND:
                    rbWaitForServer.Enabled = false;
                    rbSendWithOutlook.Enabled = true;
                    rbPromptSender.Enabled = false;
                    break;
                case SERVER_UNAVAILABLE.PROMPT:
                    rbWaitForServer.Enabled = true;
                    rbSendWithOutlook.Enabled = true;
                    rbPromptSender.Enabled = true;
                    break;
            }
        }

        private void AlterReplyLinkControlStateBasedOnPolicy()
        {
            // The condition amounts to this: the reply link is disabled on the server, or it is
            // enabled and enforced. Then only the button matching the server's ReplyLinkIncluded
            // stays enabled. For example, a disabled reply link with WHEN_MANAGED leaves only
            // rbIncludeReplyLinkWhenManaged usable.
            if(_serverPolicy.Settings.ReplyLinkEnabled == false || 
                (_serverPolicy.Settings.ReplyLinkEnabled && _serverPolicy.Settings.ReplyLinkEnforced))
            {
                switch (_serverPolicy.Settings.ReplyLinkIncluded)
                {
                    case REPLY_LINK_INCLUDED.ALWAYS:
                        
                        rbIncludeReplyLinkAlways.Enabled = true;
                        rbIncludeReplyLinkWhenManaged.Enabled = false;
                        rbDoNotIncludeReplyLink.Enabled = false;

                        break;

                    case REPLY_LINK_INCLUDED.WHEN_MANAGED:

                        rbIncludeReplyLinkAlways.Enabled = false;
                        rbIncludeReplyLinkWhenManaged.Enabled = true;
                        rbDoNotIncludeReplyLink.Enabled = false;

                        break;

                    case REPLY_LINK_INCLUDED.DONT_INCLUDE:

                        rbIncludeReplyLinkAlways.Enabled = false;
                        rbIncludeReplyLinkWhenManaged.Enabled = false;
                        rbDoNotIncludeReplyLink.Enabled = true;

                        break;
                }
            }
            else
            {
                // The server enables the reply link but does not enforce it, so the user may pick
                // any of the three.
                rbIncludeReplyLinkAlways.Enabled = true;
                rbIncludeReplyLinkWhenManaged.Enabled = true;
                rbDoNotIncludeReplyLink.Enabled = true;
            }
        }

        private void AlterLinkExpirationControlStateBasedOnPolicy()
        {
            // The same pattern holds in the next two helpers: the checkbox is disabled when the
            // server turns the matching feature on, so the value loaded from ClientPolicy cannot
            // be changed in the dialog.
            chbLinkExpiration.Enabled = !_serverPolicy.Settings.LinkExpirationEnabled;
        }

        private void AlterEmbeddedAttachmentsControlStateBasedOnPolicy()
        {
            chbManageEmbeddedAttachments.Enabled = !_serverPolicy.Settings.ManageEmbeddedAttachments;
        }

        private void AlterPickupAuthenticationControlStateBasedOnPolicy()
        {
            chbPickupAuthentication.Enabled = !_serverPolicy.Settings.PickupAuthentication;
        }

        /// <summary>
        /// Counts RadioButton children of pParentCtrl in Controls order until it reaches a checked
        /// one; other control types are skipped. If none is checked, the result equals the number
        /// of radio buttons, 3 on each page used here.
        /// </summary>
        private int GetSelectedRadioButtonIndex(Control pParentCtrl)
        {
            RadioButton ctrl = null;
            int index = 0;

            foreach (Control c in pParentCtrl.Controls)
            {
                if (c is RadioButton)
                {
                    ctrl = c as RadioButton;
                    if (ctrl.Checked)
                        break;
                    else
                        index++;
                }
            }
             
            return index;
        }

        /// <summary>
        /// Checks the RadioButton at position pIndex, counted as in GetSelectedRadioButtonIndex. A
        /// negative or too-large index matches nothing and leaves the designer's default button
        /// checked.
        /// </summary>
        private void SetSelectedRadioButton(Control pParentCtrl, int pIndex)
        {
            RadioButton ctrl = null;
            int index = 0;

            foreach (Control c in pParentCtrl.Controls)
            {
                if (c is RadioButton)
                {
                    ctrl = c as RadioButton;

                    if (index == pIndex)
                    {
                        ctrl.Checked = true;
                        break;
                    }

                    index++;
                }
            }            
        }

        #endregion

        #region event handlers

        private void btnOK_Click(object pSender, EventArgs pEventArgs)
        {
            // ValidateChildren raises Validating on the child controls, which runs the spinner and
            // combobox checks. Because of the && operator, ValidateUsagePolicy is skipped when
            // those checks fail. On failure the form stays open, showing the error icons and the
            // failing tab.
            if (ValidateChildren() && ValidateUsagePolicy())
            {
                try
                {
                    ApplySettings();
                }
                catch (Exception ex)
                {
                    Log.Logger.Log.Error("Submitting message options form", ex);

                    // The failure is logged and shown in a message box; it does not propagate out
                    // of the click handler.
                    OutlookMessageBox.ShowModal(Resources.GUI.Forms.MessageOptions.ErrorSubmittingFormMessage,
                        Resources.GUI.Forms.MessageOptions.ErrorSubmittingFormCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Because Close is in finally, the dialog also closes after a failed save. The
                    // user learns of the failure only from the message box.
                    Close();
                }
            }
        }

        private void btnAddFileType_Click(object sender, EventArgs e)
        {
            listboxFileTypes.AddItem();
        }

        private void btnRemoveFileType_Click(object sender, EventArgs e)
        {
            listboxFileTypes.RemoveItem();
        }

        private void btnCancel_Click(object pSender, EventArgs pEventArgs)
        {
            Close();
        }

        /// <summary>
        /// The rule checkboxes, spinners, unit combobox, file-type list and its buttons all sit in
        /// pnlBasedOnPolicy, so they can be used only while rbBasedOnPolicy is checked. This
        /// handler also fires when LoadSettings changes that button's checked state.
        /// </summary>
        private void rbBasedOnPolicy_CheckedChanged(object sender, System.EventArgs e)
        {
            pnlBasedOnPolicy.Enabled = rbBasedOnPolicy.Checked;
        }

        /// <summary>
        /// Writing Value back through Text makes the displayed text match the stored Value when
        /// focus leaves. The other two Leave handlers do the same for their spinners.
        /// </summary>
        private void spTotalFileSize_Leave(object sender, EventArgs e)
        {
            //Weird workaround to rounding bug in the numberupdown value and .Text
            if (sender is NumericUpDown)
            {
                ((Control)sender).Text = ((NumericUpDown)sender).Value.ToString();
            }
        }

        private void spNumberOfAttachments_Leave(object sender, EventArgs e)
        {
            //Weird workaround to rounding bug in the numberupdown value and .Text
            if (sender is NumericUpDown)
            {
                ((Control)sender).Text = ((NumericUpDown)sender).Value.ToString();
            }
        }

        private void spLinkExpiration_Leave(object sender, EventArgs e)
        {
            //Weird workaround to rounding bug in the numberupdown value and .Text
            if (sender is NumericUpDown)
            {
                ((Control)sender).Text = ((NumericUpDown)sender).Value.ToString();
            }
        }

        /// <summary>
        /// Both the spinner's and the unit combobox's Validating handlers call this, so changing
        /// either control rechecks the pair. Every error is placed on cmbTotalFileSize.
        /// </summary>
        private void ValidateTotalFileSize(System.ComponentModel.CancelEventArgs e)
        {
            lock (_serverPolicy)
            {
                //Round values (we don't support file size fractions)
                spTotalFileSize.Value = decimal.Round(spTotalFileSize.Value);

                // decimal.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. This
                // cap applies to the raw number before its unit is considered.
                if (spTotalFileSize.Value > 2097152)
                {
                    errorProvider.SetError(cmbTotalFileSize, Resources.GUI.Forms.MessageOptions.ValidationErrorTotalFileSizeExceedsLimit);
                    e.Cancel = true;
                    return;
                }
                else
                {
                    //Convert the two values to bytes so they can be compared
                    decimal totalFileSizeBytes = IOUtils.FileSizeInBytesFromFormatted(
                        String.Format("{0} {1}", spTotalFileSize.Value, (FILE_SIZE_UNIT)cmbTotalFileSize.SelectedIndex),
                        false);
                    // Both sizes are rebuilt as "value unit" strings from the enum names and
                    // parsed back to bytes by IOUtils, so what gets parsed is the enum's ToString
                    // name.
                    decimal totalFileSizeBytesServerPolicy = IOUtils.FileSizeInBytesFromFormatted(
                            String.Format("{0} {1}", _serverPolicy.Settings.TotalFileSize, _serverPolicy.Settings.TotalFileSizeUnit),
                            false);

                    // Sizes above this byte bound or below 1 byte fail whatever the server policy
                    // says.
                    if (totalFileSizeBytes > 2147483648L)
                    {
                        //Just a safeguard, the max that can be selected on GUI won't exceed it
                        errorProvider.SetError(cmbTotalFileSize, Resources.GUI.Forms.MessageOptions.ValidationErrorTotalFileSizeExceedsLimit);
                        e.Cancel = true;
                    }
                    else if (totalFileSizeBytes < 1)
                    {
                        errorProvider.SetError(cmbTotalFileSize, Resources.GUI.Forms.MessageOptions.ValidationErrorTotalFileSizeTooSmall);
                        e.Cancel = true;
                    }
                    else if (_serverPolicy.Settings.UsageRequired == USAGE_REQUIRED.BASED_ON_POLICY &&
                            rbBasedOnPolicy.Checked &&
                            _serverPolicy.Settings.TotalFileSizeEnabled &&
                            totalFileSizeBytes > totalFileSizeBytesServerPolicy)
                    {
                        // The server limit applies only when the server requires BASED_ON_POLICY,
                        // the user chose rbBasedOnPolicy and the server's size rule is on. The
                        // message quotes the server limit as formatted by IOUtils.
                        errorProvider.SetError(cmbTotalFileSize,
                            string.Format(Resources.GUI.Forms.MessageOptions.ValidationErrorTotalFileSizeExceedsServerLimit,
                            IOUtils.FormatFileSize(totalFileSizeBytesServerPolicy, true, true)));

                        e.Cancel = true;
                    }
                    else
                    {
                        errorProvider.SetError(cmbTotalFileSize, string.Empty);
                        e.Cancel = false;
                    }
                }
            }

            // After a failed check the policy tab is brought forward, so the control with the
            // error is visible even when validation ran from OK while another tab was showing.
            if (e.Cancel)
                tabOptions.SelectedTab = tabPagePolicy;
        }

        /// <summary>
        /// Uses the same rounding as the size check, then a fixed range of 1 to 100; the range
        /// message is formatted with the server's NumberOfAttachments. Suppose the server requires
        /// BASED_ON_POLICY, rbBasedOnPolicy is checked, the rule is on and the server limit is 10:
        /// a value of 12 then fails.
        /// </summary>
        private void spNumberOfAttachments_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lock (_serverPolicy)
            {
                //Round values
                spNumberOfAttachments.Value = decimal.Round(spNumberOfAttachments.Value);

                if (spNumberOfAttachments.Value < 1 || spNumberOfAttachments.Value > 100)
                {
                    errorProvider.SetError(spNumberOfAttachments, String.Format(Resources.GUI.Forms.MessageOptions.ValidatationErrorNumAttachmentsNotInRange,
                        _serverPolicy.Settings.NumberOfAttachments));
                    e.Cancel = true;
                }
                else if (_serverPolicy.Settings.UsageRequired == USAGE_REQUIRED.BASED_ON_POLICY &&
                        rbBasedOnPolicy.Checked &&
                        _serverPolicy.Settings.NumberOfAttachmentsEnabled &&
                        spNumberOfAttachments.Value > _serverPolicy.Settings.NumberOfAttachments)
                {
                    //Check the value in the numbericupdown against the server policy
                    errorProvider.SetError(spNumberOfAttachments,
                        string.Format(Resources.GUI.Forms.MessageOptions.ValidationErrorNumAttachmentsExceedsServerLimit,
                        _serverPolicy.Settings.NumberOfAttachments));
                    e.Cancel = true;
                }
                else
                {
                    errorProvider.SetError(spNumberOfAttachments, string.Empty);
                    e.Cancel = false;
                }
            }

            if (e.Cancel)
                tabOptions.SelectedTab = tabPagePolicy;
        }

        private void ValidateLinkExpiration(System.ComponentModel.CancelEventArgs e)
        {
            lock (_serverPolicy)
            {
                //Round values
                spLinkExpiration.Value = decimal.Round(spLinkExpiration.Value);

                if (spLinkExpiration.Value < 1 || spLinkExpiration.Value > 99)
                {
                    errorProvider.SetError(cmbLinkExpiration, Resources.GUI.Forms.MessageOptions.ValidationLinkExpirationNotInRange);
                    e.Cancel = true;
                }
                else if (_serverPolicy.Settings.LinkExpirationEnabled)
                {
                    // Whenever the server enables link expiration, the client period is compared
                    // with the server's, whether or not chbLinkExpiration is checked. The call
                    // gets the server value and unit, then the client value and unit, and a
                    // positive result is treated as the client period going beyond the server's.
                    TimeSpan ts = ClientPolicy.GetLinkExpirationTimeSpan(_serverPolicy.Settings.LinkExpiration,
                        _serverPolicy.Settings.LinkExpirationUnit, (int)spLinkExpiration.Value,
                        (LINK_EXPIRATION_UNIT)cmbLinkExpiration.SelectedIndex);

                    if( ts.Ticks > 0)
                    {
                        //Client link expiration goes beyond server link expiration
                        int linkExpirationUnitIndex = (int)_serverPolicy.Settings.LinkExpirationUnit;
                        // The server's unit name is taken from the combobox item at the enum's
                        // index, so the message uses the same text as the dropdown. This needs the
                        // index to lie within the combobox's six items.
                        string linkExpirationUnit = cmbLinkExpiration.Items[linkExpirationUnitIndex].ToString();

                        errorProvider.SetError(cmbLinkExpiration,
                            string.Format(Resources.GUI.Forms.MessageOptions.ValidationErrorLinkExpirationExceedsServerLimit,
                            _serverPolicy.Settings.LinkExpiration, linkExpirationUnit));

                        e.Cancel = true;
                    }
                    else
                    {
                        errorProvider.SetError(cmbLinkExpiration, string.Empty);
                        e.Cancel = false;
                    }
                }
                else
                {
                    errorProvider.SetError(cmbLinkExpiration, string.Empty);
                    e.Cancel = false;
                }
            }

            // Link expiration is on the send-options tab, so that tab is brought forward on
            // failure.
            if (e.Cancel)
                tabOptions.SelectedTab = tabPageSendOptions;
        }

        /// <summary>
        /// Runs only from btnOK_Click, after the child validation passes. Choosing rbBasedOnPolicy
        /// with none of the three rule checkboxes ticked is rejected: an information box appears,
        /// the policy tab is shown, and returning false keeps the form open.
        /// </summary>
        private bool ValidateUsagePolicy()
        {
            bool isValid = true;
            string message = string.Empty;

            //Usage policy validation
            if ( rbBasedOnPolicy.Checked &&
                !chbTotalFileSize.Checked &&
                !chbNumberOfAttachments.Checked &&
                !chbFileType.Checked)
            {
                message = Resources.GUI.Forms.MessageOptions.InvalidUsagePolicyMessage;
                isValid = false;
            }

            if (!isValid)
            {
                OutlookMessageBox.ShowModal(message,
                    Resources.GUI.Forms.MessageOptions.InvalidUsagePolicyCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                tabOptions.SelectedTab = tabPagePolicy;
            }
            
            return isValid;
        }

        /// <summary>
        /// The four Validating handlers below ignore the sender and call the shared checks, so a
        /// spinner and its unit combobox are judged by the same code.
        /// </summary>
        private void spTotalFileSize_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateTotalFileSize(e);
        }

        private void cmbTotalFileSize_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateTotalFileSize(e);
        }

        private void spLinkExpiration_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateLinkExpiration(e);
        }

        private void cmbLinkExpiration_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateLinkExpiration(e);
        }

        #endregion

       
    }
}
