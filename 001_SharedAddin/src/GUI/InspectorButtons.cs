/*
 * Handles the button and ribbon actions of an Outlook compose window for the mail item it shows:
 * the reply-link and secure-send choices, the send options dialog, and attaching files. Each
 * public handler resolves the active MailItem from the given context, holds it in a using-scoped
 * wrapper, checks the account type and rich-text format, and logs any exception instead of letting
 * it escape. Attaching runs from HandleAttachFile_Click through LaunchOpenFileDialog and its
 * helper into one of three AttachFilesDelegate strategies, which choose between plain attachments
 * and surrogates. The shared singleton settings and policies are read and written under a lock on
 * each instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.GUI.Forms;
using SharedAddin.Log;
using SharedAddin.Settings;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;

namespace SharedAddin.GUI
{
    public sealed class InspectorButtons
    {
    private readonly Microsoft.Office.Interop.Outlook.Application _application;
    private readonly AddinSettings _addinSettings;
    private readonly ClientPolicy _clientPolicy;
    private readonly ServerPolicy _serverPolicy;
    /// <summary>
    /// One dialog instance serves every attach click, so multiselect and the filter persist, while
    /// InitialDirectory is reset from the remembered folder before each showing.
    /// </summary>
    private readonly OpenFileDialog _fileDialog;
    private readonly AddinState _addinState;

    /// <summary>
    /// Passed for the optional COM arguments of Attachments.Add, so interop uses their defaults.
    /// </summary>
    private readonly object _missing = Type.Missing;

    public InspectorButtons()
    {
        _application = Addin.Application;
        _addinSettings = AddinSettings.Instance;
        _addinState = AddinState.Instance;
        _clientPolicy = ClientPolicy.Instance;
        _serverPolicy = ServerPolicy.Instance;

        string filter = string.Format("{0} {1}", SharedAddin.Resources.GUI.InspectorButtons.AttachFilesFilterPrefix, "(*.*)|*.*");
        _fileDialog = new OpenFileDialog { Filter = filter, ReadOnlyChecked = false, Multiselect = true };
    }

    #region public instance methods
    /// <summary>
    /// Starts from the client policy default and lets the email's own package settings override it;
    /// for example, policy DONT_INCLUDE with stored settings holding another value returns the
    /// stored value. A null context falls back to the application's active window.
    /// </summary>
    public REPLY_LINK_INCLUDED GetReplyLinkIncludedPreference(object pContext)
    {
        REPLY_LINK_INCLUDED replyLinkIncluded;

        lock (_clientPolicy)
        {
            replyLinkIncluded = _clientPolicy.Settings.ReplyLinkIncluded;
        }

        object context = pContext ?? _application.ActiveWindow();
        using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(context).WithComCleanup())
        {
            Email mailItem = new Email(mailItemWrapper.Resource);
            PackageSettings packageSettings = SendOptions.GetPackageSettingsForEmail(mailItem);

            if (packageSettings != null)
            {
                replyLinkIncluded = packageSettings.ReplyLinkIncluded;
            }
        }

        return replyLinkIncluded;
    }

    /// <summary>
    /// IsSupportedAccountType shows its own error box, so an unsupported account just ends the
    /// click; any exception is logged and swallowed.
    /// </summary>
    public void btnIncludeReplyLink_Click(REPLY_LINK_INCLUDED pReplyLinkIncluded, object pContext)
    {
        try
        {
            using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(pContext).WithComCleanup())
            {
                Email mailItem = new Email(mailItemWrapper.Resource);

                if (IsSupportedAccountType(mailItem))
                {
                    btnIncludeReplyLink_ClickHelper(mailItemWrapper.Resource, pReplyLinkIncluded);
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Log.Error("Include reply link button event handler", ex);
        }
    }

    public void btnSendOptions_Click(object pContext)
    {
        try
        {
            using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(pContext).WithComCleanup())
            {
                Email mailItem = new Email(mailItemWrapper.Resource);

                if (IsSupportedAccountType(mailItem))
                {
                    // Rich-text messages never reach the send options dialog; the user is shown
                    // how to change the format instead.
                    if (MessageInRichText(mailItemWrapper.Resource))
                    {
                        DisplayChangeFormatDialog();
                    }
                    else
                    {
                        LaunchSendOptionsDialog(mailItemWrapper.Resource, pContext);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Log.Error("Send options button event handler", ex);
        }
    }

    public void toggleBtnSendSecure_Click(SEND_SECURE pSendSecure, object pContext)
    {
        try
        {
            using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(pContext).WithComCleanup())
            {
                Email mailItem = new Email(mailItemWrapper.Resource);

                // The format is checked before the account, so a rich-text message on an
                // unsupported account gets the format dialog, not the account error.
                if (mailItem.Body.GetFormat() == OlBodyFormat.olFormatRichText)
                {
                    DisplayChangeFormatDialog();
                    return;
                }

                if (IsSupportedAccountType(mailItem))
                {
                    toggleBtnSendSecure_ClickHelper(mailItemWrapper.Resource, pSendSecure);
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Log.Error("Send secure button exception", ex);
        }
    }
    
    /// <summary>
    /// Rich-text messages use basic attaching with advanced mode off, so no format dialog blocks
    /// them; other formats go through the size-aware path. pNativeAttachButton is true, which skips
    /// the account check for this button.
    /// </summary>
    public void btnAttachFileOverride_Click(object pContext)
    {
        try
        {
            using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(pContext).WithComCleanup())
            {
                if (MessageInRichText(mailItemWrapper.Resource))
                {
                    HandleAttachFile_Click(new AttachFilesDelegate(AttachFilesBasic), false, true, pContext);
                }
                else
                {
                    HandleAttachFile_Click(new AttachFilesDelegate(AttachFilesAdvanced), true, true, pContext);
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.Log.Error("Outlook attach file button event handler", ex);
        }
    }

    /// <summary>
    /// The add-in's own button always attaches surrogates, checks the account, and in advanced mode
    /// refuses rich-text messages.
    /// </summary>
    public void btnAttachFile_Click(object pContext)
    {
        try
        {
            HandleAttachFile_Click(new AttachFilesDelegate(AttachSurrogateFiles), true, false, pContext);
        }
        catch (System.Exception ex)
        {
            Logger.Log.Error("Addin attach file button event handler", ex);
        }
    }

    /// <summary>
    /// Visible only when the toolbar is shown, reply links are enabled and not enforced. Example:
    /// visible, enabled, not enforced gives true; enforced gives false, since the user cannot
    /// change an enforced link.
    /// </summary>
    public bool btnIncludeReplyLink_GetVisible()
    {
        bool primaryToolbarVisible = false;
        bool replyLinkEnforced = false;
        bool replyLinkEnabled = false;

        if (_addinSettings != null)
        {
            lock(_addinSettings)
            {
                primaryToolbarVisible = _addinSettings.PrimaryToolbarVisible;
            }
        }

        lock(_serverPolicy)
        {
            replyLinkEnabled = _serverPolicy.Settings.ReplyLinkEnabled;
            replyLinkEnforced = _serverPolicy.Settings.ReplyLinkEnforced;
        }

        if (!primaryToolbarVisible || !replyLinkEnabled || (replyLinkEnabled && replyLinkEnforced))
        {
            return false;
        }

        return true;
    }
    #endregion

    #region private instance methods
    private void AttachSurrogateFiles(Email pEmail, string[] pFilePaths)
    {
        pEmail.Attachments.AttachSurrogates(pFilePaths);
    }

    /// <summary>
    /// Adds each path by value; if Add throws part way, the files before it stay attached and the
    /// exception goes to the caller.
    /// </summary>
    private void AttachFilesBasic(Email pEmail, string[] pFilePaths)
    {
        using (ComObjectWrapper<Attachments> attachmentsWrapper = pEmail.MailItem.Attachments.WithComCleanup())
        {
            foreach (string path in pFilePaths)
            {
                attachmentsWrapper.Resource.Add
                    (
                        path, OlAttachmentType.olByValue, _missing, _missing
                    );
            }
        }
    }

    /// <summary>
    /// Chooses plain attaching or surrogates for the selected files using the add-in settings, the
    /// server size policy, the add-in state and the account type.
    /// </summary>
    private void AttachFilesAdvanced(Email pEmail, string[] pFilePaths)
    {
        int additionalSurrogates = GetSizeForAdditionalSurrogates(pEmail);
        long aggregateFileSize = GetAggregateFileSize(pFilePaths);
        int enforceMessageSizeLimit = pEmail.MailItem.Size;
        bool maxMessageSizeEnabled = false;
        bool useBasicAttachFile = false;

        lock (_serverPolicy)
        {
            maxMessageSizeEnabled = _serverPolicy.Settings.MaxMessageSizeEnabled;
        }

        lock(_addinSettings)
        {
            useBasicAttachFile = _addinSettings.UseStandardAttachFileBehavior;
        }

        bool stopProcessing = _addinState.IsDisabled();
        string unsupportedAccount = string.Empty;
        bool supportedAccountType = pEmail.IsSupportedAccountType(out unsupportedAccount);

        // Any of these four conditions falls back to plain attaching.
        if (useBasicAttachFile || !maxMessageSizeEnabled || stopProcessing || !supportedAccountType)
        {
            try
            {
                AttachFilesBasic(pEmail, pFilePaths);
            }
            catch (COMException ex)
            {
                Logger.Log.Warn("Attaching file", ex);

                // A COM failure is retried as surrogates only when the add-in is active and the
                // account supported; otherwise it is rethrown to LaunchOpenFileDialog, which
                // reports it.
                if (!stopProcessing && supportedAccountType)
                {
                    AttachSurrogateFiles(pEmail, pFilePaths);
                }
                else
                {
                    throw;
                }
            }
        }
        else
        {
            // Estimates the size after attaching: current item size, plus the selected files'
            // total, plus room reserved for surrogates in every free attachment slot. Example:
            // 20000 + 3000000 + 35896 = 3055896; if the policy maximum were 2000000, surrogates
            // would be attached.
            if (enforceMessageSizeLimit + aggregateFileSize + additionalSurrogates > GetMaxMessageSize())
            {
                AttachSurrogateFiles(pEmail, pFilePaths);
                return;
            }

            AttachFilesBasic(pEmail, pFilePaths);
        }
    }

    private void HandleAttachFile_Click(AttachFilesDelegate pAttachFileDelegate, bool pAdvancedAttachMode, bool pNativeAttachButton, object pContext)
    {

        using (ComObjectWrapper<MailItem> mailItemWrapper = ActiveMailItem.GetActiveMailItem(pContext).WithComCleanup())
        {
            Email mailItem = new Email(mailItemWrapper.Resource);

            // Only the add-in button enforces the account check here; the native button override
            // passes true to skip it.
            if (!pNativeAttachButton && !IsSupportedAccountType(mailItem))
            {
                return;
            }

            if (pAdvancedAttachMode && MessageInRichText(mailItemWrapper.Resource))
            {
                DisplayChangeFormatDialog();
            }
            else
            {
                LaunchOpenFileDialog(mailItemWrapper.Resource, pAttachFileDelegate, pContext);
            }

            // The item is saved on every branch, including when the format dialog was shown or the
            // file dialog was cancelled.
            mailItemWrapper.Resource.Save();
        }
    }

    private void btnIncludeReplyLink_ClickHelper(MailItem pMailItem, REPLY_LINK_INCLUDED pReplyLinkIncluded)
    {
        Email mailItem = new Email(pMailItem);

        // Only turning the link on is blocked in rich text; DONT_INCLUDE can still be saved.
        if (MessageInRichText(pMailItem) && pReplyLinkIncluded != REPLY_LINK_INCLUDED.DONT_INCLUDE)
        {
            DisplayChangeFormatDialog();
            return;
        }

        PackageSettings packageSettings = SendOptions.GetPackageSettingsForEmail(mailItem);

        // An email without stored settings gets fresh defaults, and only the changed field is set
        // before writing them back.
        if(packageSettings == null)
        {
            packageSettings = new PackageSettings();
        }

        packageSettings.ReplyLinkIncluded = pReplyLinkIncluded;
        SendOptions.UpdatePackageSettingsForEmail(mailItem, packageSettings);
    }

    private void toggleBtnSendSecure_ClickHelper(MailItem pMailItem, SEND_SECURE pIsSecure)
    {
        // No format check here, since toggleBtnSendSecure_Click already refused rich-text
        // messages.
        Email mailItem = new Email(pMailItem);
        PackageSettings packageSettings = SendOptions.GetPackageSettingsForEmail(mailItem);

        if (packageSettings == null)
        {
            packageSettings = new PackageSettings();
        }

        packageSettings.IsSecureMessage = pIsSecure;
        SendOptions.UpdatePackageSettingsForEmail(mailItem, packageSettings);
    }

    private bool MessageInRichText(MailItem pMailItem)
    {
        // A null item counts as not rich text, so callers go on to their non-RTF branch.
        return 
            pMailItem != null ? pMailItem.BodyFormat == OlBodyFormat.olFormatRichText : false;
    }

    private void DisplayChangeFormatDialog()
    {
        string helpGuide = HelpGuide.GetReference(HelpGuide.ARTICLE.CHANGING_THE_MESSAGE_FORMAT);
        MessageBoxLink messageBoxLink = new MessageBoxLink(SharedAddin.Resources.Processors.Preprocessor.MessageInRichText, 
            SharedAddin.Resources.Processors.Preprocessor.MessageInRichTextCaption, 
            SharedAddin.Resources.Processors.Preprocessor.ChangeEmailFormatLinkText, 
            helpGuide);

        messageBoxLink.Show();
    }

    private void LaunchSendOptionsDialog(MailItem pMailItem, object pContext)
    {
        SendOptions sendOptions = new SendOptions(pMailItem);
        OutlookWin32Window parentWindow = ActiveMailItem.GetActiveWindow(pContext);

        // The dialog is registered as the client policy's form before it is shown modally over the
        // active Outlook window.
        _clientPolicy.PolicyForm = sendOptions;
        sendOptions.ShowDialog(parentWindow);
    }

    private void LaunchOpenFileDialog(MailItem pMailItem, AttachFilesDelegate pAttachFileDelegate, object pContext)
    {
        try
        {
            Email mailItem = new Email(pMailItem);
            OutlookWin32Window parentWindow = ActiveMailItem.GetActiveWindow(pContext);
            _fileDialog.InitialDirectory = GetFileDialogPath();

            // The email is saved only after the user confirms a selection, before any attaching
            // starts.
            if (_fileDialog.ShowDialog(parentWindow) == DialogResult.OK)
            {
                mailItem.Save();
                LaunchOpenFileDialogHelper(mailItem, pMailItem, _fileDialog.FileNames, pAttachFileDelegate);
            }
        }
        catch (System.Exception ex)
        {
            // Errors that SpecializedExceptionHandler classifies as a server object count overflow
            // are neither logged nor shown; every other error is logged and reported in a modal
            // box.
            if (!SpecializedExceptionHandler.ServerObjectCountExceeded(ex))
            {
                Logger.Log.Error("Attaching files with open file dialog", ex);
                OutlookMessageBox.ShowModal(ex.Message, SharedAddin.Resources.GUI.InspectorButtons.ErrorAttachingFilesCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    private void LaunchOpenFileDialogHelper(Email pEmail, MailItem pMailItem, string[] pFilePaths, AttachFilesDelegate pAttachFileDelegate)
    {
        using (ComObjectWrapper<Attachments> attachmentsWrapper = pMailItem.Attachments.WithComCleanup())
        {
            // The whole selection is refused when it would exceed the limit; example: 3 files
            // picked, 8 already attached, limit 10 gives 11 > 10, so nothing is attached.
            if (pFilePaths.Length + attachmentsWrapper.Resource.Count > AddinSettings.MaxAttachmentsPerEmail)
            {
                OutlookMessageBox.ShowModal(SharedAddin.Resources.GUI.InspectorButtons.MaxAttachmentsExceededMessage,
                    SharedAddin.Resources.GUI.InspectorButtons.MaxAttachmentsExceededCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // The folder is remembered before attaching, so it is kept even if the attach
                // delegate then throws.
                UpdateAttachFilePath(pFilePaths);
                pAttachFileDelegate(pEmail, pFilePaths);
            }
        }
    }

    private bool IsSupportedAccountType(Email pEmail)
    {
        string accountType = string.Empty;

        // The out parameter carries the account type, which is inserted into the error message.
        if (!pEmail.IsSupportedAccountType(out accountType))
        {
            OutlookMessageBox.ShowModal(string.Format(SharedAddin.Resources.GUI.InspectorButtons.AccountTypeNotSupportedMessage, accountType),
                SharedAddin.Resources.GUI.InspectorButtons.AccountTypeNotSupportedCaption,
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            return false;
        }

        return true;
    }

    private long GetAggregateFileSize(string[] pFilePaths)
    {
        long aggregateFileSize = 0;

        foreach(string path in pFilePaths)
        {
            FileInfo fileInfo = new FileInfo(path);

            // Paths that no longer exist add nothing and raise no error.
            if(fileInfo.Exists)
            {
                aggregateFileSize += fileInfo.Length;
            }
        }

        return aggregateFileSize;
    }

    private int GetSizeForAdditionalSurrogates(Email pEmail)
    {
        int remainingAttachments = 0;

        using (ComObjectWrapper<Attachments> attachmentsWrapper = pEmail.MailItem.Attachments.WithComCleanup())
        {
            // Free slots are the per-email maximum minus the current count; example: limit 10 and
            // 3 attached give 7 × 5128 = 35896 reserved.
            remainingAttachments = AddinSettings.MaxAttachmentsPerEmail - attachmentsWrapper.Resource.Count;
        }

        const int SURROGATE_SIZE = 5128; // Max size for a surrorgate file in our Add-in
        return remainingAttachments * SURROGATE_SIZE;
    }

    private void UpdateAttachFilePath(string[] pFilePaths)
    {
        if (pFilePaths != null && pFilePaths.Length > 0)
        {
            // The folder comes from the first path only, since the file dialog returns files from
            // one folder; a null or empty selection leaves the setting unchanged.
            string attachFilePath = Path.GetDirectoryName(pFilePaths[0]);

            lock(_addinSettings)
            {
                _addinSettings.AttachFileDirPath = attachFilePath;
            }
        }
    }

    private string GetFileDialogPath()
    {
        string path = string.Empty;

        lock (_addinSettings)
        {
            path = _addinSettings.AttachFileDirPath;
        }

        // A remembered folder that has since been removed becomes empty, which lets the dialog
        // choose its own start folder.
        if (!Directory.Exists(path))
        {
            path = string.Empty;
        }

        return path;
    }

    private long GetMaxMessageSize()
    {
        long maxMessageSize = 0;

        lock (_serverPolicy)
        {
            maxMessageSize = _serverPolicy.Settings.MaxMessageSize;
        }

        return maxMessageSize;
    }
    #endregion #region private instance methods

    #region Private Data Members
    /// <summary>
    /// Shared signature of the three attach strategies, so HandleAttachFile_Click can run any of
    /// them the same way.
    /// </summary>
    private delegate void AttachFilesDelegate(Email pEmail, string[] pFilePaths);
    #endregion #region Private Data Members
}
}
