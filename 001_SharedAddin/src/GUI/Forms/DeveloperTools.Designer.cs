namespace SharedAddin.GUI.Forms
{
    partial class DeveloperTools
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(DeveloperTools));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabBatchEmailSender = new System.Windows.Forms.TabPage();
			this.cmbEmailFormat = new System.Windows.Forms.ComboBox();
			this.btnRemove = new System.Windows.Forms.Button();
			this.lbAttachments = new System.Windows.Forms.ListBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.tbEmailCount = new System.Windows.Forms.TextBox();
			this.lblCount = new System.Windows.Forms.Label();
			this.lblBody = new System.Windows.Forms.Label();
			this.lblSubject = new System.Windows.Forms.Label();
			this.lblEmailFormat = new System.Windows.Forms.Label();
			this.lblTo = new System.Windows.Forms.Label();
			this.btnSend = new System.Windows.Forms.Button();
			this.tbBody = new System.Windows.Forms.TextBox();
			this.tbSubject = new System.Windows.Forms.TextBox();
			this.tbTo = new System.Windows.Forms.TextBox();
			this.tabWebServiceResponseTester = new System.Windows.Forms.TabPage();
			this.btnApply = new System.Windows.Forms.Button();
			this.groupBoxWebServiceMethods = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelWebServiceMethods = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBoxWebServiceExceptions = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelWebServiceExceptions = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBoxWebServiceResults = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelWebServicesResults = new System.Windows.Forms.FlowLayoutPanel();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.tabControl.SuspendLayout();
			this.tabBatchEmailSender.SuspendLayout();
			this.tabWebServiceResponseTester.SuspendLayout();
			this.groupBoxWebServiceMethods.SuspendLayout();
			this.groupBoxWebServiceExceptions.SuspendLayout();
			this.groupBoxWebServiceResults.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Controls.Add(this.tabBatchEmailSender);
			this.tabControl.Controls.Add(this.tabWebServiceResponseTester);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			// 
			// tabBatchEmailSender
			// 
			resources.ApplyResources(this.tabBatchEmailSender, "tabBatchEmailSender");
			this.tabBatchEmailSender.Controls.Add(this.cmbEmailFormat);
			this.tabBatchEmailSender.Controls.Add(this.btnRemove);
			this.tabBatchEmailSender.Controls.Add(this.lbAttachments);
			this.tabBatchEmailSender.Controls.Add(this.btnBrowse);
			this.tabBatchEmailSender.Controls.Add(this.tbEmailCount);
			this.tabBatchEmailSender.Controls.Add(this.lblCount);
			this.tabBatchEmailSender.Controls.Add(this.lblBody);
			this.tabBatchEmailSender.Controls.Add(this.lblSubject);
			this.tabBatchEmailSender.Controls.Add(this.lblEmailFormat);
			this.tabBatchEmailSender.Controls.Add(this.lblTo);
			this.tabBatchEmailSender.Controls.Add(this.btnSend);
			this.tabBatchEmailSender.Controls.Add(this.tbBody);
			this.tabBatchEmailSender.Controls.Add(this.tbSubject);
			this.tabBatchEmailSender.Controls.Add(this.tbTo);
			this.tabBatchEmailSender.Name = "tabBatchEmailSender";
			this.tabBatchEmailSender.UseVisualStyleBackColor = true;
			// 
			// cmbEmailFormat
			// 
			resources.ApplyResources(this.cmbEmailFormat, "cmbEmailFormat");
			this.cmbEmailFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEmailFormat.FormattingEnabled = true;
			this.cmbEmailFormat.Name = "cmbEmailFormat";
			// 
			// btnRemove
			// 
			resources.ApplyResources(this.btnRemove, "btnRemove");
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// lbAttachments
			// 
			resources.ApplyResources(this.lbAttachments, "lbAttachments");
			this.lbAttachments.FormattingEnabled = true;
			this.lbAttachments.Name = "lbAttachments";
			this.lbAttachments.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			// 
			// btnBrowse
			// 
			resources.ApplyResources(this.btnBrowse, "btnBrowse");
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// tbEmailCount
			// 
			resources.ApplyResources(this.tbEmailCount, "tbEmailCount");
			this.tbEmailCount.Name = "tbEmailCount";
			// 
			// lblCount
			// 
			resources.ApplyResources(this.lblCount, "lblCount");
			this.lblCount.Name = "lblCount";
			// 
			// lblBody
			// 
			resources.ApplyResources(this.lblBody, "lblBody");
			this.lblBody.Name = "lblBody";
			// 
			// lblSubject
			// 
			resources.ApplyResources(this.lblSubject, "lblSubject");
			this.lblSubject.Name = "lblSubject";
			// 
			// lblEmailFormat
			// 
			resources.ApplyResources(this.lblEmailFormat, "lblEmailFormat");
			this.lblEmailFormat.Name = "lblEmailFormat";
			// 
			// lblTo
			// 
			resources.ApplyResources(this.lblTo, "lblTo");
			this.lblTo.Name = "lblTo";
			// 
			// btnSend
			// 
			resources.ApplyResources(this.btnSend, "btnSend");
			this.btnSend.Name = "btnSend";
			this.btnSend.UseVisualStyleBackColor = true;
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// tbBody
			// 
			resources.ApplyResources(this.tbBody, "tbBody");
			this.tbBody.AcceptsReturn = true;
			this.tbBody.Name = "tbBody";
			// 
			// tbSubject
			// 
			resources.ApplyResources(this.tbSubject, "tbSubject");
			this.tbSubject.Name = "tbSubject";
			// 
			// tbTo
			// 
			resources.ApplyResources(this.tbTo, "tbTo");
			this.tbTo.Name = "tbTo";
			// 
			// tabWebServiceResponseTester
			// 
			resources.ApplyResources(this.tabWebServiceResponseTester, "tabWebServiceResponseTester");
			this.tabWebServiceResponseTester.Controls.Add(this.btnApply);
			this.tabWebServiceResponseTester.Controls.Add(this.groupBoxWebServiceMethods);
			this.tabWebServiceResponseTester.Controls.Add(this.groupBoxWebServiceExceptions);
			this.tabWebServiceResponseTester.Controls.Add(this.groupBoxWebServiceResults);
			this.tabWebServiceResponseTester.Name = "tabWebServiceResponseTester";
			this.tabWebServiceResponseTester.UseVisualStyleBackColor = true;
			// 
			// btnApply
			// 
			resources.ApplyResources(this.btnApply, "btnApply");
			this.btnApply.Name = "btnApply";
			this.btnApply.UseVisualStyleBackColor = true;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// groupBoxWebServiceMethods
			// 
			resources.ApplyResources(this.groupBoxWebServiceMethods, "groupBoxWebServiceMethods");
			this.groupBoxWebServiceMethods.Controls.Add(this.flowLayoutPanelWebServiceMethods);
			this.groupBoxWebServiceMethods.Name = "groupBoxWebServiceMethods";
			this.groupBoxWebServiceMethods.TabStop = false;
			// 
			// flowLayoutPanelWebServiceMethods
			// 
			resources.ApplyResources(this.flowLayoutPanelWebServiceMethods, "flowLayoutPanelWebServiceMethods");
			this.flowLayoutPanelWebServiceMethods.Name = "flowLayoutPanelWebServiceMethods";
			// 
			// groupBoxWebServiceExceptions
			// 
			resources.ApplyResources(this.groupBoxWebServiceExceptions, "groupBoxWebServiceExceptions");
			this.groupBoxWebServiceExceptions.Controls.Add(this.flowLayoutPanelWebServiceExceptions);
			this.groupBoxWebServiceExceptions.Name = "groupBoxWebServiceExceptions";
			this.groupBoxWebServiceExceptions.TabStop = false;
			// 
			// flowLayoutPanelWebServiceExceptions
			// 
			resources.ApplyResources(this.flowLayoutPanelWebServiceExceptions, "flowLayoutPanelWebServiceExceptions");
			this.flowLayoutPanelWebServiceExceptions.Name = "flowLayoutPanelWebServiceExceptions";
			// 
			// groupBoxWebServiceResults
			// 
			resources.ApplyResources(this.groupBoxWebServiceResults, "groupBoxWebServiceResults");
			this.groupBoxWebServiceResults.Controls.Add(this.flowLayoutPanelWebServicesResults);
			this.groupBoxWebServiceResults.Name = "groupBoxWebServiceResults";
			this.groupBoxWebServiceResults.TabStop = false;
			// 
			// flowLayoutPanelWebServicesResults
			// 
			resources.ApplyResources(this.flowLayoutPanelWebServicesResults, "flowLayoutPanelWebServicesResults");
			this.flowLayoutPanelWebServicesResults.Name = "flowLayoutPanelWebServicesResults";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			this.openFileDialog1.Multiselect = true;
			// 
			// DeveloperTools
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = global::SharedAddin.Resources.GUI.Images.MailExpress;
			this.MaximizeBox = false;
			this.Name = "DeveloperTools";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.tabControl.ResumeLayout(false);
			this.tabBatchEmailSender.ResumeLayout(false);
			this.tabBatchEmailSender.PerformLayout();
			this.tabWebServiceResponseTester.ResumeLayout(false);
			this.groupBoxWebServiceMethods.ResumeLayout(false);
			this.groupBoxWebServiceExceptions.ResumeLayout(false);
			this.groupBoxWebServiceResults.ResumeLayout(false);
			this.ResumeLayout(false);
        }

        #endregion

		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabBatchEmailSender;
		private System.Windows.Forms.TabPage tabWebServiceResponseTester;
        private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.TextBox tbBody;
		private System.Windows.Forms.TextBox tbSubject;
		private System.Windows.Forms.TextBox tbTo;
		private System.Windows.Forms.Label lblBody;
		private System.Windows.Forms.Label lblSubject;
		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.TextBox tbEmailCount;
		private System.Windows.Forms.Label lblCount;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ListBox lbAttachments;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelWebServicesResults;
		private System.Windows.Forms.GroupBox groupBoxWebServiceExceptions;
		private System.Windows.Forms.GroupBox groupBoxWebServiceResults;
		private System.Windows.Forms.GroupBox groupBoxWebServiceMethods;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelWebServiceExceptions;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelWebServiceMethods;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Label lblEmailFormat;
		private System.Windows.Forms.ComboBox cmbEmailFormat;
    }
}
