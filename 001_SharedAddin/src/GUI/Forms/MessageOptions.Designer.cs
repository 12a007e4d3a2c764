namespace SharedAddin.GUI.Forms
{
    partial class MessageOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageOptions));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.spTotalFileSize = new System.Windows.Forms.NumericUpDown();
            this.tabOptions = new System.Windows.Forms.TabControl();
            this.tabPagePolicy = new System.Windows.Forms.TabPage();
            this.lblMaxMessageSizeNote = new System.Windows.Forms.Label();
            this.rbAlways = new System.Windows.Forms.RadioButton();
            this.rbNotRequired = new System.Windows.Forms.RadioButton();
            this.rbBasedOnPolicy = new System.Windows.Forms.RadioButton();
            this.pnlBasedOnPolicy = new System.Windows.Forms.Panel();
            this.listboxFileTypes = new FileTypeListBox();
            this.spNumberOfAttachments = new System.Windows.Forms.NumericUpDown();
            this.chbTotalFileSize = new System.Windows.Forms.CheckBox();
            this.btnRemoveFileType = new System.Windows.Forms.Button();
            this.cmbTotalFileSize = new System.Windows.Forms.ComboBox();
            this.chbNumberOfAttachments = new System.Windows.Forms.CheckBox();
            this.btnAddFileType = new System.Windows.Forms.Button();
            this.chbFileType = new System.Windows.Forms.CheckBox();
            this.tabPageSendOptions = new System.Windows.Forms.TabPage();
            this.gbAuthenticationOptions = new System.Windows.Forms.GroupBox();
            this.chbPickupAuthentication = new System.Windows.Forms.CheckBox();
            this.gbLanguageSendOptions = new System.Windows.Forms.GroupBox();
            this.cmbLanguage = new SharedAddin.GUI.CustomControls.LanguageComboBox();
            this.lblDefaultLanguage = new System.Windows.Forms.Label();
            this.chbDetectLanguage = new System.Windows.Forms.CheckBox();
            this.gbGeneralSendOptions = new System.Windows.Forms.GroupBox();
            this.chbSendPickupPageLinkOnly = new System.Windows.Forms.CheckBox();
            this.chbManageEmbeddedAttachments = new System.Windows.Forms.CheckBox();
            this.spLinkExpiration = new System.Windows.Forms.NumericUpDown();
            this.chbLinkExpiration = new System.Windows.Forms.CheckBox();
            this.cmbLinkExpiration = new System.Windows.Forms.ComboBox();
            this.chbReceiveDownloadNotification = new System.Windows.Forms.CheckBox();
            this.tabPageReplyOptions = new System.Windows.Forms.TabPage();
            this.rbIncludeReplyLinkAlways = new System.Windows.Forms.RadioButton();
            this.rbIncludeReplyLinkWhenManaged = new System.Windows.Forms.RadioButton();
            this.rbDoNotIncludeReplyLink = new System.Windows.Forms.RadioButton();
            this.tabPageOffline = new System.Windows.Forms.TabPage();
            this.rbWaitForServer = new System.Windows.Forms.RadioButton();
            this.rbSendWithOutlook = new System.Windows.Forms.RadioButton();
            this.rbPromptSender = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spTotalFileSize)).BeginInit();
            this.tabOptions.SuspendLayout();
            this.tabPagePolicy.SuspendLayout();
            this.pnlBasedOnPolicy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spNumberOfAttachments)).BeginInit();
            this.tabPageSendOptions.SuspendLayout();
            this.gbAuthenticationOptions.SuspendLayout();
            this.gbLanguageSendOptions.SuspendLayout();
            this.gbGeneralSendOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spLinkExpiration)).BeginInit();
            this.tabPageReplyOptions.SuspendLayout();
            this.tabPageOffline.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.errorProvider.SetError(this.btnCancel, resources.GetString("btnCancel.Error"));
            this.btnCancel.Font = null;
            this.errorProvider.SetIconAlignment(this.btnCancel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnCancel.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnCancel, ((int)(resources.GetObject("btnCancel.IconPadding"))));
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.errorProvider.SetError(this.btnOK, resources.GetString("btnOK.Error"));
            this.btnOK.Font = null;
            this.errorProvider.SetIconAlignment(this.btnOK, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnOK.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnOK, ((int)(resources.GetObject("btnOK.IconPadding"))));
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            // 
            // spTotalFileSize
            // 
            resources.ApplyResources(this.spTotalFileSize, "spTotalFileSize");
            this.errorProvider.SetError(this.spTotalFileSize, resources.GetString("spTotalFileSize.Error"));
            this.spTotalFileSize.Font = null;
            this.errorProvider.SetIconAlignment(this.spTotalFileSize, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spTotalFileSize.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.spTotalFileSize, ((int)(resources.GetObject("spTotalFileSize.IconPadding"))));
            this.spTotalFileSize.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.spTotalFileSize.Minimum = new decimal(new int[] { -1, -1, -1, -2147483648 });
            this.spTotalFileSize.Name = "spTotalFileSize";
            this.spTotalFileSize.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.spTotalFileSize.Validating += new System.ComponentModel.CancelEventHandler(this.spTotalFileSize_Validating);
            this.spTotalFileSize.Leave += new System.EventHandler(this.spTotalFileSize_Leave);
            // 
            // tabOptions
            // 
            resources.ApplyResources(this.tabOptions, "tabOptions");
            this.tabOptions.BackgroundImage = null;
            this.tabOptions.Controls.Add(this.tabPagePolicy);
            this.tabOptions.Controls.Add(this.tabPageSendOptions);
            this.tabOptions.Controls.Add(this.tabPageReplyOptions);
            this.tabOptions.Controls.Add(this.tabPageOffline);
            this.errorProvider.SetError(this.tabOptions, resources.GetString("tabOptions.Error"));
            this.tabOptions.Font = null;
            this.errorProvider.SetIconAlignment(this.tabOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("tabOptions.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.tabOptions, ((int)(resources.GetObject("tabOptions.IconPadding"))));
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.SelectedIndex = 0;
            // 
            // tabPagePolicy
            // 
            resources.ApplyResources(this.tabPagePolicy, "tabPagePolicy");
            this.tabPagePolicy.BackgroundImage = null;
            this.tabPagePolicy.Controls.Add(this.lblMaxMessageSizeNote);
            this.tabPagePolicy.Controls.Add(this.rbAlways);
            this.tabPagePolicy.Controls.Add(this.rbNotRequired);
            this.tabPagePolicy.Controls.Add(this.rbBasedOnPolicy);
            this.tabPagePolicy.Controls.Add(this.pnlBasedOnPolicy);
            // Mono's ErrorProvider puts its icon window in the control's parent, and a TabControl takes
            // only TabPages, so the tab pages keep no (empty) error settings here.
            this.tabPagePolicy.Font = null;
            this.tabPagePolicy.Name = "tabPagePolicy";
            this.tabPagePolicy.UseVisualStyleBackColor = true;
            // 
            // lblMaxMessageSizeNote
            // 
            resources.ApplyResources(this.lblMaxMessageSizeNote, "lblMaxMessageSizeNote");
            this.errorProvider.SetError(this.lblMaxMessageSizeNote, resources.GetString("lblMaxMessageSizeNote.Error"));
            this.errorProvider.SetIconAlignment(this.lblMaxMessageSizeNote, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblMaxMessageSizeNote.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.lblMaxMessageSizeNote, ((int)(resources.GetObject("lblMaxMessageSizeNote.IconPadding"))));
            this.lblMaxMessageSizeNote.Name = "lblMaxMessageSizeNote";
            // 
            // rbAlways
            // 
            resources.ApplyResources(this.rbAlways, "rbAlways");
            this.rbAlways.BackgroundImage = null;
            this.rbAlways.Checked = true;
            this.errorProvider.SetError(this.rbAlways, resources.GetString("rbAlways.Error"));
            this.rbAlways.Font = null;
            this.errorProvider.SetIconAlignment(this.rbAlways, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbAlways.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbAlways, ((int)(resources.GetObject("rbAlways.IconPadding"))));
            this.rbAlways.Name = "rbAlways";
            this.rbAlways.TabStop = true;
            this.rbAlways.UseVisualStyleBackColor = true;
            // 
            // rbNotRequired
            // 
            resources.ApplyResources(this.rbNotRequired, "rbNotRequired");
            this.rbNotRequired.BackgroundImage = null;
            this.errorProvider.SetError(this.rbNotRequired, resources.GetString("rbNotRequired.Error"));
            this.rbNotRequired.Font = null;
            this.errorProvider.SetIconAlignment(this.rbNotRequired, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbNotRequired.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbNotRequired, ((int)(resources.GetObject("rbNotRequired.IconPadding"))));
            this.rbNotRequired.Name = "rbNotRequired";
            this.rbNotRequired.UseVisualStyleBackColor = true;
            // 
            // rbBasedOnPolicy
            // 
            resources.ApplyResources(this.rbBasedOnPolicy, "rbBasedOnPolicy");
            this.rbBasedOnPolicy.BackgroundImage = null;
            this.errorProvider.SetError(this.rbBasedOnPolicy, resources.GetString("rbBasedOnPolicy.Error"));
            this.rbBasedOnPolicy.Font = null;
            this.errorProvider.SetIconAlignment(this.rbBasedOnPolicy, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbBasedOnPolicy.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbBasedOnPolicy, ((int)(resources.GetObject("rbBasedOnPolicy.IconPadding"))));
            this.rbBasedOnPolicy.Name = "rbBasedOnPolicy";
            this.rbBasedOnPolicy.UseVisualStyleBackColor = true;
            this.rbBasedOnPolicy.CheckedChanged += new System.EventHandler(this.rbBasedOnPolicy_CheckedChanged);
            // 
            // pnlBasedOnPolicy
            // 
            resources.ApplyResources(this.pnlBasedOnPolicy, "pnlBasedOnPolicy");
            this.pnlBasedOnPolicy.BackgroundImage = null;
            this.pnlBasedOnPolicy.Controls.Add(this.listboxFileTypes);
            this.pnlBasedOnPolicy.Controls.Add(this.spTotalFileSize);
            this.pnlBasedOnPolicy.Controls.Add(this.spNumberOfAttachments);
            this.pnlBasedOnPolicy.Controls.Add(this.chbTotalFileSize);
            this.pnlBasedOnPolicy.Controls.Add(this.btnRemoveFileType);
            this.pnlBasedOnPolicy.Controls.Add(this.cmbTotalFileSize);
            this.pnlBasedOnPolicy.Controls.Add(this.chbNumberOfAttachments);
            this.pnlBasedOnPolicy.Controls.Add(this.btnAddFileType);
            this.pnlBasedOnPolicy.Controls.Add(this.chbFileType);
            this.errorProvider.SetError(this.pnlBasedOnPolicy, resources.GetString("pnlBasedOnPolicy.Error"));
            this.pnlBasedOnPolicy.Font = null;
            this.errorProvider.SetIconAlignment(this.pnlBasedOnPolicy, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlBasedOnPolicy.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.pnlBasedOnPolicy, ((int)(resources.GetObject("pnlBasedOnPolicy.IconPadding"))));
            this.pnlBasedOnPolicy.Name = "pnlBasedOnPolicy";
            // 
            // listboxFileTypes
            // 
            resources.ApplyResources(this.listboxFileTypes, "listboxFileTypes");
            this.listboxFileTypes.BackgroundImage = null;
            this.listboxFileTypes.DisplayMember = "Extension";
            this.listboxFileTypes.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.errorProvider.SetError(this.listboxFileTypes, resources.GetString("listboxFileTypes.Error"));
            this.listboxFileTypes.Font = null;
            this.listboxFileTypes.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.listboxFileTypes, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("listboxFileTypes.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.listboxFileTypes, ((int)(resources.GetObject("listboxFileTypes.IconPadding"))));
            this.listboxFileTypes.Name = "listboxFileTypes";
            this.listboxFileTypes.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listboxFileTypes.Sorted = true;
            this.listboxFileTypes.ValueMember = "Extension";
            // 
            // spNumberOfAttachments
            // 
            resources.ApplyResources(this.spNumberOfAttachments, "spNumberOfAttachments");
            this.errorProvider.SetError(this.spNumberOfAttachments, resources.GetString("spNumberOfAttachments.Error"));
            this.spNumberOfAttachments.Font = null;
            this.errorProvider.SetIconAlignment(this.spNumberOfAttachments, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spNumberOfAttachments.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.spNumberOfAttachments, ((int)(resources.GetObject("spNumberOfAttachments.IconPadding"))));
            this.spNumberOfAttachments.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.spNumberOfAttachments.Minimum = new decimal(new int[] { -1, -1, -1, -2147483648 });
            this.spNumberOfAttachments.Name = "spNumberOfAttachments";
            this.spNumberOfAttachments.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.spNumberOfAttachments.Validating += new System.ComponentModel.CancelEventHandler(this.spNumberOfAttachments_Validating);
            this.spNumberOfAttachments.Leave += new System.EventHandler(this.spNumberOfAttachments_Leave);
            // 
            // chbTotalFileSize
            // 
            resources.ApplyResources(this.chbTotalFileSize, "chbTotalFileSize");
            this.chbTotalFileSize.BackgroundImage = null;
            this.errorProvider.SetError(this.chbTotalFileSize, resources.GetString("chbTotalFileSize.Error"));
            this.chbTotalFileSize.Font = null;
            this.errorProvider.SetIconAlignment(this.chbTotalFileSize, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbTotalFileSize.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbTotalFileSize, ((int)(resources.GetObject("chbTotalFileSize.IconPadding"))));
            this.chbTotalFileSize.Name = "chbTotalFileSize";
            this.chbTotalFileSize.UseVisualStyleBackColor = true;
            // 
            // btnRemoveFileType
            // 
            resources.ApplyResources(this.btnRemoveFileType, "btnRemoveFileType");
            this.btnRemoveFileType.BackgroundImage = null;
            this.errorProvider.SetError(this.btnRemoveFileType, resources.GetString("btnRemoveFileType.Error"));
            this.btnRemoveFileType.Font = null;
            this.errorProvider.SetIconAlignment(this.btnRemoveFileType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnRemoveFileType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnRemoveFileType, ((int)(resources.GetObject("btnRemoveFileType.IconPadding"))));
            this.btnRemoveFileType.Name = "btnRemoveFileType";
            this.btnRemoveFileType.UseVisualStyleBackColor = true;
            this.btnRemoveFileType.Click += new System.EventHandler(this.btnRemoveFileType_Click);
            // 
            // cmbTotalFileSize
            // 
            resources.ApplyResources(this.cmbTotalFileSize, "cmbTotalFileSize");
            this.cmbTotalFileSize.BackgroundImage = null;
            this.cmbTotalFileSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.errorProvider.SetError(this.cmbTotalFileSize, resources.GetString("cmbTotalFileSize.Error"));
            this.cmbTotalFileSize.Font = null;
            this.cmbTotalFileSize.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.cmbTotalFileSize, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmbTotalFileSize.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmbTotalFileSize, ((int)(resources.GetObject("cmbTotalFileSize.IconPadding"))));
            this.cmbTotalFileSize.Items.AddRange(new object[] {
            resources.GetString("cmbTotalFileSize.Items"),
            resources.GetString("cmbTotalFileSize.Items1"),
            resources.GetString("cmbTotalFileSize.Items2")});
            this.cmbTotalFileSize.Name = "cmbTotalFileSize";
            this.cmbTotalFileSize.Validating += new System.ComponentModel.CancelEventHandler(this.cmbTotalFileSize_Validating);
            // 
            // chbNumberOfAttachments
            // 
            resources.ApplyResources(this.chbNumberOfAttachments, "chbNumberOfAttachments");
            this.chbNumberOfAttachments.BackgroundImage = null;
            this.errorProvider.SetError(this.chbNumberOfAttachments, resources.GetString("chbNumberOfAttachments.Error"));
            this.chbNumberOfAttachments.Font = null;
            this.errorProvider.SetIconAlignment(this.chbNumberOfAttachments, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbNumberOfAttachments.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbNumberOfAttachments, ((int)(resources.GetObject("chbNumberOfAttachments.IconPadding"))));
            this.chbNumberOfAttachments.Name = "chbNumberOfAttachments";
            this.chbNumberOfAttachments.UseVisualStyleBackColor = true;
            // 
            // btnAddFileType
            // 
            resources.ApplyResources(this.btnAddFileType, "btnAddFileType");
            this.btnAddFileType.BackgroundImage = null;
            this.errorProvider.SetError(this.btnAddFileType, resources.GetString("btnAddFileType.Error"));
            this.btnAddFileType.Font = null;
            this.errorProvider.SetIconAlignment(this.btnAddFileType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnAddFileType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.btnAddFileType, ((int)(resources.GetObject("btnAddFileType.IconPadding"))));
            this.btnAddFileType.Name = "btnAddFileType";
            this.btnAddFileType.UseVisualStyleBackColor = true;
            this.btnAddFileType.Click += new System.EventHandler(this.btnAddFileType_Click);
            // 
            // chbFileType
            // 
            resources.ApplyResources(this.chbFileType, "chbFileType");
            this.chbFileType.BackgroundImage = null;
            this.errorProvider.SetError(this.chbFileType, resources.GetString("chbFileType.Error"));
            this.chbFileType.Font = null;
            this.errorProvider.SetIconAlignment(this.chbFileType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbFileType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbFileType, ((int)(resources.GetObject("chbFileType.IconPadding"))));
            this.chbFileType.Name = "chbFileType";
            this.chbFileType.UseVisualStyleBackColor = true;
            // 
            // tabPageSendOptions
            // 
            resources.ApplyResources(this.tabPageSendOptions, "tabPageSendOptions");
            this.tabPageSendOptions.BackgroundImage = null;
            this.tabPageSendOptions.Controls.Add(this.gbAuthenticationOptions);
            this.tabPageSendOptions.Controls.Add(this.gbLanguageSendOptions);
            this.tabPageSendOptions.Controls.Add(this.gbGeneralSendOptions);
            this.tabPageSendOptions.Font = null;
            this.tabPageSendOptions.Name = "tabPageSendOptions";
            this.tabPageSendOptions.UseVisualStyleBackColor = true;
            // 
            // gbAuthenticationOptions
            // 
            resources.ApplyResources(this.gbAuthenticationOptions, "gbAuthenticationOptions");
            this.gbAuthenticationOptions.BackgroundImage = null;
            this.gbAuthenticationOptions.Controls.Add(this.chbPickupAuthentication);
            this.errorProvider.SetError(this.gbAuthenticationOptions, resources.GetString("gbAuthenticationOptions.Error"));
            this.gbAuthenticationOptions.Font = null;
            this.errorProvider.SetIconAlignment(this.gbAuthenticationOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbAuthenticationOptions.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.gbAuthenticationOptions, ((int)(resources.GetObject("gbAuthenticationOptions.IconPadding"))));
            this.gbAuthenticationOptions.Name = "gbAuthenticationOptions";
            this.gbAuthenticationOptions.TabStop = false;
            // 
            // chbPickupAuthentication
            // 
            resources.ApplyResources(this.chbPickupAuthentication, "chbPickupAuthentication");
            this.chbPickupAuthentication.BackgroundImage = null;
            this.errorProvider.SetError(this.chbPickupAuthentication, resources.GetString("chbPickupAuthentication.Error"));
            this.chbPickupAuthentication.Font = null;
            this.errorProvider.SetIconAlignment(this.chbPickupAuthentication, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbPickupAuthentication.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbPickupAuthentication, ((int)(resources.GetObject("chbPickupAuthentication.IconPadding"))));
            this.chbPickupAuthentication.Name = "chbPickupAuthentication";
            this.chbPickupAuthentication.UseVisualStyleBackColor = true;
            // 
            // gbLanguageSendOptions
            // 
            resources.ApplyResources(this.gbLanguageSendOptions, "gbLanguageSendOptions");
            this.gbLanguageSendOptions.BackgroundImage = null;
            this.gbLanguageSendOptions.Controls.Add(this.cmbLanguage);
            this.gbLanguageSendOptions.Controls.Add(this.lblDefaultLanguage);
            this.gbLanguageSendOptions.Controls.Add(this.chbDetectLanguage);
            this.errorProvider.SetError(this.gbLanguageSendOptions, resources.GetString("gbLanguageSendOptions.Error"));
            this.gbLanguageSendOptions.Font = null;
            this.errorProvider.SetIconAlignment(this.gbLanguageSendOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbLanguageSendOptions.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.gbLanguageSendOptions, ((int)(resources.GetObject("gbLanguageSendOptions.IconPadding"))));
            this.gbLanguageSendOptions.Name = "gbLanguageSendOptions";
            this.gbLanguageSendOptions.TabStop = false;
            // 
            // cmbLanguage
            // 
            resources.ApplyResources(this.cmbLanguage, "cmbLanguage");
            this.cmbLanguage.BackgroundImage = null;
            this.cmbLanguage.DisplayMember = "CultureDescription";
            this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLanguage.DropDownWidth = 1;
            this.errorProvider.SetError(this.cmbLanguage, resources.GetString("cmbLanguage.Error"));
            this.cmbLanguage.Font = null;
            this.cmbLanguage.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.cmbLanguage, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmbLanguage.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmbLanguage, ((int)(resources.GetObject("cmbLanguage.IconPadding"))));
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Sorted = true;
            this.cmbLanguage.ValueMember = "CultureName";
            // 
            // lblDefaultLanguage
            // 
            resources.ApplyResources(this.lblDefaultLanguage, "lblDefaultLanguage");
            this.errorProvider.SetError(this.lblDefaultLanguage, resources.GetString("lblDefaultLanguage.Error"));
            this.lblDefaultLanguage.Font = null;
            this.errorProvider.SetIconAlignment(this.lblDefaultLanguage, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblDefaultLanguage.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.lblDefaultLanguage, ((int)(resources.GetObject("lblDefaultLanguage.IconPadding"))));
            this.lblDefaultLanguage.Name = "lblDefaultLanguage";
            // 
            // chbDetectLanguage
            // 
            resources.ApplyResources(this.chbDetectLanguage, "chbDetectLanguage");
            this.chbDetectLanguage.BackgroundImage = null;
            this.errorProvider.SetError(this.chbDetectLanguage, resources.GetString("chbDetectLanguage.Error"));
            this.chbDetectLanguage.Font = null;
            this.errorProvider.SetIconAlignment(this.chbDetectLanguage, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbDetectLanguage.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbDetectLanguage, ((int)(resources.GetObject("chbDetectLanguage.IconPadding"))));
            this.chbDetectLanguage.Name = "chbDetectLanguage";
            this.chbDetectLanguage.UseVisualStyleBackColor = true;
            // 
            // gbGeneralSendOptions
            // 
            resources.ApplyResources(this.gbGeneralSendOptions, "gbGeneralSendOptions");
            this.gbGeneralSendOptions.BackgroundImage = null;
            this.gbGeneralSendOptions.Controls.Add(this.chbSendPickupPageLinkOnly);
            this.gbGeneralSendOptions.Controls.Add(this.chbManageEmbeddedAttachments);
            this.gbGeneralSendOptions.Controls.Add(this.spLinkExpiration);
            this.gbGeneralSendOptions.Controls.Add(this.chbLinkExpiration);
            this.gbGeneralSendOptions.Controls.Add(this.cmbLinkExpiration);
            this.gbGeneralSendOptions.Controls.Add(this.chbReceiveDownloadNotification);
            this.errorProvider.SetError(this.gbGeneralSendOptions, resources.GetString("gbGeneralSendOptions.Error"));
            this.gbGeneralSendOptions.Font = null;
            this.errorProvider.SetIconAlignment(this.gbGeneralSendOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbGeneralSendOptions.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.gbGeneralSendOptions, ((int)(resources.GetObject("gbGeneralSendOptions.IconPadding"))));
            this.gbGeneralSendOptions.Name = "gbGeneralSendOptions";
            this.gbGeneralSendOptions.TabStop = false;
            // 
            // chbSendPickupPageLinkOnly
            // 
            resources.ApplyResources(this.chbSendPickupPageLinkOnly, "chbSendPickupPageLinkOnly");
            this.chbSendPickupPageLinkOnly.BackgroundImage = null;
            this.errorProvider.SetError(this.chbSendPickupPageLinkOnly, resources.GetString("chbSendPickupPageLinkOnly.Error"));
            this.chbSendPickupPageLinkOnly.Font = null;
            this.errorProvider.SetIconAlignment(this.chbSendPickupPageLinkOnly, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbSendPickupPageLinkOnly.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbSendPickupPageLinkOnly, ((int)(resources.GetObject("chbSendPickupPageLinkOnly.IconPadding"))));
            this.chbSendPickupPageLinkOnly.Name = "chbSendPickupPageLinkOnly";
            this.chbSendPickupPageLinkOnly.UseVisualStyleBackColor = true;
            // 
            // chbManageEmbeddedAttachments
            // 
            resources.ApplyResources(this.chbManageEmbeddedAttachments, "chbManageEmbeddedAttachments");
            this.chbManageEmbeddedAttachments.BackgroundImage = null;
            this.errorProvider.SetError(this.chbManageEmbeddedAttachments, resources.GetString("chbManageEmbeddedAttachments.Error"));
            this.chbManageEmbeddedAttachments.Font = null;
            this.errorProvider.SetIconAlignment(this.chbManageEmbeddedAttachments, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbManageEmbeddedAttachments.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbManageEmbeddedAttachments, ((int)(resources.GetObject("chbManageEmbeddedAttachments.IconPadding"))));
            this.chbManageEmbeddedAttachments.Name = "chbManageEmbeddedAttachments";
            this.chbManageEmbeddedAttachments.UseVisualStyleBackColor = true;
            // 
            // spLinkExpiration
            // 
            resources.ApplyResources(this.spLinkExpiration, "spLinkExpiration");
            this.errorProvider.SetError(this.spLinkExpiration, resources.GetString("spLinkExpiration.Error"));
            this.spLinkExpiration.Font = null;
            this.errorProvider.SetIconAlignment(this.spLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spLinkExpiration.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.spLinkExpiration, ((int)(resources.GetObject("spLinkExpiration.IconPadding"))));
            this.spLinkExpiration.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.spLinkExpiration.Minimum = new decimal(new int[] { -1, -1, -1, -2147483648 });
            this.spLinkExpiration.Name = "spLinkExpiration";
            this.spLinkExpiration.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.spLinkExpiration.Validating += new System.ComponentModel.CancelEventHandler(this.spLinkExpiration_Validating);
            this.spLinkExpiration.Leave += new System.EventHandler(this.spLinkExpiration_Leave);
            // 
            // chbLinkExpiration
            // 
            resources.ApplyResources(this.chbLinkExpiration, "chbLinkExpiration");
            this.chbLinkExpiration.BackgroundImage = null;
            this.errorProvider.SetError(this.chbLinkExpiration, resources.GetString("chbLinkExpiration.Error"));
            this.chbLinkExpiration.Font = null;
            this.errorProvider.SetIconAlignment(this.chbLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbLinkExpiration.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbLinkExpiration, ((int)(resources.GetObject("chbLinkExpiration.IconPadding"))));
            this.chbLinkExpiration.Name = "chbLinkExpiration";
            this.chbLinkExpiration.UseVisualStyleBackColor = true;
            // 
            // cmbLinkExpiration
            // 
            resources.ApplyResources(this.cmbLinkExpiration, "cmbLinkExpiration");
            this.cmbLinkExpiration.BackgroundImage = null;
            this.cmbLinkExpiration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.errorProvider.SetError(this.cmbLinkExpiration, resources.GetString("cmbLinkExpiration.Error"));
            this.cmbLinkExpiration.Font = null;
            this.cmbLinkExpiration.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.cmbLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmbLinkExpiration.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.cmbLinkExpiration, ((int)(resources.GetObject("cmbLinkExpiration.IconPadding"))));
            this.cmbLinkExpiration.Items.AddRange(new object[] {
            resources.GetString("cmbLinkExpiration.Items"),
            resources.GetString("cmbLinkExpiration.Items1"),
            resources.GetString("cmbLinkExpiration.Items2"),
            resources.GetString("cmbLinkExpiration.Items3"),
            resources.GetString("cmbLinkExpiration.Items4"),
            resources.GetString("cmbLinkExpiration.Items5")});
            this.cmbLinkExpiration.Name = "cmbLinkExpiration";
            this.cmbLinkExpiration.Validating += new System.ComponentModel.CancelEventHandler(this.cmbLinkExpiration_Validating);
            // 
            // chbReceiveDownloadNotification
            // 
            resources.ApplyResources(this.chbReceiveDownloadNotification, "chbReceiveDownloadNotification");
            this.chbReceiveDownloadNotification.BackgroundImage = null;
            this.errorProvider.SetError(this.chbReceiveDownloadNotification, resources.GetString("chbReceiveDownloadNotification.Error"));
            this.chbReceiveDownloadNotification.Font = null;
            this.errorProvider.SetIconAlignment(this.chbReceiveDownloadNotification, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbReceiveDownloadNotification.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chbReceiveDownloadNotification, ((int)(resources.GetObject("chbReceiveDownloadNotification.IconPadding"))));
            this.chbReceiveDownloadNotification.Name = "chbReceiveDownloadNotification";
            this.chbReceiveDownloadNotification.UseVisualStyleBackColor = true;
            // 
            // tabPageReplyOptions
            // 
            resources.ApplyResources(this.tabPageReplyOptions, "tabPageReplyOptions");
            this.tabPageReplyOptions.BackgroundImage = null;
            this.tabPageReplyOptions.Controls.Add(this.rbIncludeReplyLinkAlways);
            this.tabPageReplyOptions.Controls.Add(this.rbIncludeReplyLinkWhenManaged);
            this.tabPageReplyOptions.Controls.Add(this.rbDoNotIncludeReplyLink);
            this.tabPageReplyOptions.Font = null;
            this.tabPageReplyOptions.Name = "tabPageReplyOptions";
            this.tabPageReplyOptions.UseVisualStyleBackColor = true;
            // 
            // rbIncludeReplyLinkAlways
            // 
            resources.ApplyResources(this.rbIncludeReplyLinkAlways, "rbIncludeReplyLinkAlways");
            this.rbIncludeReplyLinkAlways.BackgroundImage = null;
            this.errorProvider.SetError(this.rbIncludeReplyLinkAlways, resources.GetString("rbIncludeReplyLinkAlways.Error"));
            this.rbIncludeReplyLinkAlways.Font = null;
            this.errorProvider.SetIconAlignment(this.rbIncludeReplyLinkAlways, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbIncludeReplyLinkAlways.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbIncludeReplyLinkAlways, ((int)(resources.GetObject("rbIncludeReplyLinkAlways.IconPadding"))));
            this.rbIncludeReplyLinkAlways.Name = "rbIncludeReplyLinkAlways";
            this.rbIncludeReplyLinkAlways.UseVisualStyleBackColor = true;
            // 
            // rbIncludeReplyLinkWhenManaged
            // 
            resources.ApplyResources(this.rbIncludeReplyLinkWhenManaged, "rbIncludeReplyLinkWhenManaged");
            this.rbIncludeReplyLinkWhenManaged.BackgroundImage = null;
            this.rbIncludeReplyLinkWhenManaged.Checked = true;
            this.errorProvider.SetError(this.rbIncludeReplyLinkWhenManaged, resources.GetString("rbIncludeReplyLinkWhenManaged.Error"));
            this.rbIncludeReplyLinkWhenManaged.Font = null;
            this.errorProvider.SetIconAlignment(this.rbIncludeReplyLinkWhenManaged, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbIncludeReplyLinkWhenManaged.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbIncludeReplyLinkWhenManaged, ((int)(resources.GetObject("rbIncludeReplyLinkWhenManaged.IconPadding"))));
            this.rbIncludeReplyLinkWhenManaged.Name = "rbIncludeReplyLinkWhenManaged";
            this.rbIncludeReplyLinkWhenManaged.TabStop = true;
            this.rbIncludeReplyLinkWhenManaged.UseVisualStyleBackColor = true;
            // 
            // rbDoNotIncludeReplyLink
            // 
            resources.ApplyResources(this.rbDoNotIncludeReplyLink, "rbDoNotIncludeReplyLink");
            this.rbDoNotIncludeReplyLink.BackgroundImage = null;
            this.errorProvider.SetError(this.rbDoNotIncludeReplyLink, resources.GetString("rbDoNotIncludeReplyLink.Error"));
            this.rbDoNotIncludeReplyLink.Font = null;
            this.errorProvider.SetIconAlignment(this.rbDoNotIncludeReplyLink, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbDoNotIncludeReplyLink.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbDoNotIncludeReplyLink, ((int)(resources.GetObject("rbDoNotIncludeReplyLink.IconPadding"))));
            this.rbDoNotIncludeReplyLink.Name = "rbDoNotIncludeReplyLink";
            this.rbDoNotIncludeReplyLink.UseVisualStyleBackColor = true;
            // 
            // tabPageOffline
            // 
            resources.ApplyResources(this.tabPageOffline, "tabPageOffline");
            this.tabPageOffline.BackgroundImage = null;
            this.tabPageOffline.Controls.Add(this.rbWaitForServer);
            this.tabPageOffline.Controls.Add(this.rbSendWithOutlook);
            this.tabPageOffline.Controls.Add(this.rbPromptSender);
            this.tabPageOffline.Font = null;
            this.tabPageOffline.Name = "tabPageOffline";
            this.tabPageOffline.UseVisualStyleBackColor = true;
            // 
            // rbWaitForServer
            // 
            resources.ApplyResources(this.rbWaitForServer, "rbWaitForServer");
            this.rbWaitForServer.BackgroundImage = null;
            this.rbWaitForServer.Checked = true;
            this.errorProvider.SetError(this.rbWaitForServer, resources.GetString("rbWaitForServer.Error"));
            this.rbWaitForServer.Font = null;
            this.errorProvider.SetIconAlignment(this.rbWaitForServer, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbWaitForServer.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbWaitForServer, ((int)(resources.GetObject("rbWaitForServer.IconPadding"))));
            this.rbWaitForServer.Name = "rbWaitForServer";
            this.rbWaitForServer.TabStop = true;
            this.rbWaitForServer.UseVisualStyleBackColor = true;
            // 
            // rbSendWithOutlook
            // 
            resources.ApplyResources(this.rbSendWithOutlook, "rbSendWithOutlook");
            this.rbSendWithOutlook.BackgroundImage = null;
            this.errorProvider.SetError(this.rbSendWithOutlook, resources.GetString("rbSendWithOutlook.Error"));
            this.rbSendWithOutlook.Font = null;
            this.errorProvider.SetIconAlignment(this.rbSendWithOutlook, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbSendWithOutlook.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbSendWithOutlook, ((int)(resources.GetObject("rbSendWithOutlook.IconPadding"))));
            this.rbSendWithOutlook.Name = "rbSendWithOutlook";
            this.rbSendWithOutlook.UseVisualStyleBackColor = true;
            // 
            // rbPromptSender
            // 
            resources.ApplyResources(this.rbPromptSender, "rbPromptSender");
            this.rbPromptSender.BackgroundImage = null;
            this.errorProvider.SetError(this.rbPromptSender, resources.GetString("rbPromptSender.Error"));
            this.rbPromptSender.Font = null;
            this.errorProvider.SetIconAlignment(this.rbPromptSender, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbPromptSender.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.rbPromptSender, ((int)(resources.GetObject("rbPromptSender.IconPadding"))));
            this.rbPromptSender.Name = "rbPromptSender";
            this.rbPromptSender.UseVisualStyleBackColor = true;
            // 
            // MessageOptions
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackgroundImage = null;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabOptions);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = SharedAddin.Resources.GUI.Images.MailExpress;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageOptions";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.MessageOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spTotalFileSize)).EndInit();
            this.tabOptions.ResumeLayout(false);
            this.tabPagePolicy.ResumeLayout(false);
            this.tabPagePolicy.PerformLayout();
            this.pnlBasedOnPolicy.ResumeLayout(false);
            this.pnlBasedOnPolicy.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spNumberOfAttachments)).EndInit();
            this.tabPageSendOptions.ResumeLayout(false);
            this.gbAuthenticationOptions.ResumeLayout(false);
            this.gbAuthenticationOptions.PerformLayout();
            this.gbLanguageSendOptions.ResumeLayout(false);
            this.gbLanguageSendOptions.PerformLayout();
            this.gbGeneralSendOptions.ResumeLayout(false);
            this.gbGeneralSendOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spLinkExpiration)).EndInit();
            this.tabPageReplyOptions.ResumeLayout(false);
            this.tabPageReplyOptions.PerformLayout();
            this.tabPageOffline.ResumeLayout(false);
            this.tabPageOffline.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.TabControl tabOptions;
        private System.Windows.Forms.TabPage tabPagePolicy;
        private System.Windows.Forms.TabPage tabPageSendOptions;
        private System.Windows.Forms.TabPage tabPageReplyOptions;
        private System.Windows.Forms.TabPage tabPageOffline;
        private System.Windows.Forms.RadioButton rbAlways;
        private System.Windows.Forms.RadioButton rbNotRequired;
        private System.Windows.Forms.RadioButton rbBasedOnPolicy;
        private System.Windows.Forms.Panel pnlBasedOnPolicy;
        private System.Windows.Forms.NumericUpDown spTotalFileSize;
        private System.Windows.Forms.NumericUpDown spNumberOfAttachments;
        private System.Windows.Forms.CheckBox chbTotalFileSize;
        private System.Windows.Forms.Button btnRemoveFileType;
        private System.Windows.Forms.ComboBox cmbTotalFileSize;
        private System.Windows.Forms.CheckBox chbNumberOfAttachments;
        private System.Windows.Forms.Button btnAddFileType;
        private System.Windows.Forms.CheckBox chbFileType;
        private System.Windows.Forms.CheckBox chbSendPickupPageLinkOnly;
        private System.Windows.Forms.NumericUpDown spLinkExpiration;
        private System.Windows.Forms.CheckBox chbManageEmbeddedAttachments;
        private System.Windows.Forms.CheckBox chbReceiveDownloadNotification;
        private System.Windows.Forms.ComboBox cmbLinkExpiration;
        private System.Windows.Forms.CheckBox chbLinkExpiration;
        private System.Windows.Forms.RadioButton rbIncludeReplyLinkAlways;
        private System.Windows.Forms.RadioButton rbIncludeReplyLinkWhenManaged;
        private System.Windows.Forms.RadioButton rbDoNotIncludeReplyLink;
        private System.Windows.Forms.RadioButton rbWaitForServer;
        private System.Windows.Forms.RadioButton rbSendWithOutlook;
        private System.Windows.Forms.RadioButton rbPromptSender;
        private System.Windows.Forms.GroupBox gbLanguageSendOptions;
        private System.Windows.Forms.CheckBox chbDetectLanguage;
        private System.Windows.Forms.GroupBox gbGeneralSendOptions;
        private System.Windows.Forms.Label lblDefaultLanguage;
        private FileTypeListBox listboxFileTypes;
        private SharedAddin.GUI.CustomControls.LanguageComboBox cmbLanguage;
        private System.Windows.Forms.Label lblMaxMessageSizeNote;
        private System.Windows.Forms.CheckBox chbPickupAuthentication;
        private System.Windows.Forms.GroupBox gbAuthenticationOptions;
    }
}
