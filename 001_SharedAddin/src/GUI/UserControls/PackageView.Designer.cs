using System;
using System.Windows.Forms;

namespace SharedAddin.GUI.UserControls
{
  partial class PackageView
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(PackageView));
      this.lblToFieldName = new System.Windows.Forms.Label();
      this.lblSubjectFieldName = new System.Windows.Forms.Label();
      this.lblSizeFieldName = new System.Windows.Forms.Label();
      this.lblStatusFieldName = new System.Windows.Forms.Label();
      this.lblTo = new System.Windows.Forms.Label();
      this.lblSubject = new System.Windows.Forms.Label();
      this.lblSize = new System.Windows.Forms.Label();
      this.lblStatus = new System.Windows.Forms.Label();
      this.lblUploadAttemptsFieldName = new System.Windows.Forms.Label();
      this.lblUploadAttempts = new System.Windows.Forms.Label();
      this.btnRecoverEmail = new System.Windows.Forms.Button();
      this.hlWhatIsThis = new System.Windows.Forms.LinkLabel();
      this.progressBar = new SharedAddin.GUI.UnthemedProgressMeter();
      this.SuspendLayout();
      // 
      // lblToFieldName
      // 
      resources.ApplyResources(this.lblToFieldName, "lblToFieldName");
      this.lblToFieldName.Name = "lblToFieldName";
      // 
      // lblSubjectFieldName
      // 
      resources.ApplyResources(this.lblSubjectFieldName, "lblSubjectFieldName");
      this.lblSubjectFieldName.Name = "lblSubjectFieldName";
      // 
      // lblSizeFieldName
      // 
      resources.ApplyResources(this.lblSizeFieldName, "lblSizeFieldName");
      this.lblSizeFieldName.Name = "lblSizeFieldName";
      // 
      // lblStatusFieldName
      // 
      resources.ApplyResources(this.lblStatusFieldName, "lblStatusFieldName");
      this.lblStatusFieldName.Name = "lblStatusFieldName";
      // 
      // lblTo
      // 
      resources.ApplyResources(this.lblTo, "lblTo");
      this.lblTo.Font = null;
      this.lblTo.Name = "lblTo";
      // 
      // lblSubject
      // 
      resources.ApplyResources(this.lblSubject, "lblSubject");
      this.lblSubject.Font = null;
      this.lblSubject.Name = "lblSubject";
      // 
      // lblSize
      // 
      resources.ApplyResources(this.lblSize, "lblSize");
      this.lblSize.Font = null;
      this.lblSize.Name = "lblSize";
      // 
      // lblStatus
      // 
      resources.ApplyResources(this.lblStatus, "lblStatus");
      this.lblStatus.Font = null;
      this.lblStatus.Name = "lblStatus";
      // 
      // lblUploadAttemptsFieldName
      // 
      resources.ApplyResources(this.lblUploadAttemptsFieldName, "lblUploadAttemptsFieldName");
      this.lblUploadAttemptsFieldName.Name = "lblUploadAttemptsFieldName";
      // 
      // lblUploadAttempts
      // 
      resources.ApplyResources(this.lblUploadAttempts, "lblUploadAttempts");
      this.lblUploadAttempts.Font = null;
      this.lblUploadAttempts.Name = "lblUploadAttempts";
      // 
      // btnRecoverEmail
      // 
      resources.ApplyResources(this.btnRecoverEmail, "btnRecoverEmail");
      this.btnRecoverEmail.BackColor = System.Drawing.SystemColors.Control;
      this.btnRecoverEmail.BackgroundImage = null;
      this.btnRecoverEmail.Font = null;
      this.btnRecoverEmail.Name = "btnRecoverEmail";
      this.btnRecoverEmail.UseVisualStyleBackColor = false;
      this.btnRecoverEmail.Click += new System.EventHandler(btnRecoverEmail_Click);
      // 
      // hlWhatIsThis
      // 
      resources.ApplyResources(this.hlWhatIsThis, "hlWhatIsThis");
      this.hlWhatIsThis.ActiveLinkColor = System.Drawing.Color.Orange;
      this.hlWhatIsThis.Font = null;
      this.hlWhatIsThis.LinkColor = System.Drawing.Color.Blue;
      this.hlWhatIsThis.Name = "hlWhatIsThis";
      this.hlWhatIsThis.TabStop = true;
      this.hlWhatIsThis.VisitedLinkColor = System.Drawing.Color.Blue;
      this.hlWhatIsThis.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hlWhatIsThis_LinkClicked);
      // 
      // progressBar
      // 
      resources.ApplyResources(this.progressBar, "progressBar");
      this.progressBar.BackgroundImage = null;
      this.progressBar.Font = null;
      this.progressBar.ForeColor = System.Drawing.Color.FromArgb(176,176,176);
      this.progressBar.Name = "progressBar";
      this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      // 
      // PackageView
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Transparent;
      this.BackgroundImage = null;
      this.Controls.Add(this.hlWhatIsThis);
      this.Controls.Add(this.btnRecoverEmail);
      this.Controls.Add(this.lblUploadAttempts);
      this.Controls.Add(this.lblUploadAttemptsFieldName);
      this.Controls.Add(this.lblStatus);
      this.Controls.Add(this.lblSize);
      this.Controls.Add(this.lblSubject);
      this.Controls.Add(this.lblTo);
      this.Controls.Add(this.lblStatusFieldName);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.lblSizeFieldName);
      this.Controls.Add(this.lblSubjectFieldName);
      this.Controls.Add(this.lblToFieldName);
      this.Font = null;
      this.Name = "PackageView";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label lblToFieldName;
    private System.Windows.Forms.Label lblSubjectFieldName;
    private System.Windows.Forms.Label lblSizeFieldName;
    private System.Windows.Forms.Label lblStatusFieldName;
    private System.Windows.Forms.Label lblTo;
    private System.Windows.Forms.Label lblSubject;
    private System.Windows.Forms.Label lblSize;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.Label lblUploadAttemptsFieldName;
    private System.Windows.Forms.Label lblUploadAttempts;
    private System.Windows.Forms.Button btnRecoverEmail;
    private System.Windows.Forms.LinkLabel hlWhatIsThis;
    private UnthemedProgressMeter progressBar;
  }
}
