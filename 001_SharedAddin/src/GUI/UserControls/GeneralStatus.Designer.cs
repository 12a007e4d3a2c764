using System.Windows.Forms;

namespace SharedAddin.GUI.UserControls
{
  partial class GeneralStatus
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralStatus));
      this.lblGeneralStatusHeader = new System.Windows.Forms.Label();
      this.lblGeneralStatus = new System.Windows.Forms.Label();
      this.linkLabel = new LinkLabel();

      this.SuspendLayout();
      //
      // lblGeneralStatusHeader
      //
      resources.ApplyResources(this.lblGeneralStatusHeader, "lblGeneralStatusHeader");
      lblGeneralStatusHeader.BackColor = System.Drawing.Color.Transparent;
      this.lblGeneralStatusHeader.ForeColor = System.Drawing.Color.FromArgb(70, 70, 70);
      this.lblGeneralStatusHeader.Name = "lblGeneralStatusHeader";
      //
      // lblGeneralStatus
      //  
      resources.ApplyResources(this.lblGeneralStatus, "lblGeneralStatus");
      this.lblGeneralStatus.AutoEllipsis = true;
      this.lblGeneralStatus.BackColor = System.Drawing.Color.Transparent;
      this.lblGeneralStatus.Font = null;
      this.lblGeneralStatus.Name = "lblGeneralStatus";
      //
      // linkLabel
      //
      resources.ApplyResources(this.linkLabel, "linkLabel");
      this.linkLabel.Font = null;
      this.linkLabel.Name = "linkLabel";
      this.linkLabel.TabStop = true;
      this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel_LinkClicked);

      // GeneralStatus
      //
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      resources.ApplyResources(this, "$this");
      this.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
      this.BackgroundImage = global::SharedAddin.Resources.GUI.Images.TaskPaneHeaderSilver;
      this.Controls.Add(this.linkLabel);
      this.Controls.Add(this.lblGeneralStatus);
      this.Controls.Add(this.lblGeneralStatusHeader);
      this.Font = null;
      this.Name = "GeneralStatus";

      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label lblGeneralStatusHeader;
    private System.Windows.Forms.Label lblGeneralStatus;
    private LinkLabel linkLabel;
  }
}
