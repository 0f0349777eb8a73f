/*
 * Tells the user which device needs its CableCARD activated and, on Next, adds a DLNAScanPage1
 * carrying the board, encryption flag and provider ID given to this page; nothing is saved here.
 */
using System;
using System.Windows.Forms;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// DLNA activation page, shown while the channel cache does not exist yet: asks the user to have
  /// the device activated by the cable provider, then Next goes on to the channel search.
  /// </summary>
  public partial class DLNAActivatePage : WizardPage
  {
    /// <summary>
    /// Passed on unchanged; the scan page uses it to tick encrypted channels too.
    /// </summary>
    private bool enableEncrypted;
    private String providerID;

    public DLNAActivatePage(Board board, bool enableEncrypted, string providerID) : base(board)
    {
      Logger.Debug("DLNAActivatePage");
      this.enableEncrypted = enableEncrypted;
      this.providerID = providerID;

      InitializeComponent();
    }

    public override string GetPageName()
    {
      return "Digital Cable Activation";
    }

    private void DLNAActivatePage_Load(object sender, EventArgs e)
    {
      RecursivelyTranslate(this);
      // "Tuner DLNA" with serial 1234 shows as "Tuner  (1234)": every "DLNA" is removed, and the
      // space before it stays.
      labelDeviceName.Text = board.FriendlyName.Replace("DLNA", "") + " (" + board.SerialNo + ")";
    }

    /// <summary>
    /// Parent.Parent must be the WizardForm, or the cast throws.
    /// </summary>
    public override void NextPage()
    {
      ((WizardForm)Parent.Parent).AddPage(new DLNAScanPage1(board, enableEncrypted, providerID));
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.labelDeviceName = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(13, 11);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(390, 32);
      this.label1.TabIndex = 0;
      this.label1.Text = "The device's CableCARD must be activated by your cable provider before its channels can be received.";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(29, 48);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(44, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "Device:";
      // 
      // labelDeviceName
      // 
      this.labelDeviceName.AutoSize = true;
      this.labelDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelDeviceName.Location = new System.Drawing.Point(79, 48);
      this.labelDeviceName.Name = "labelDeviceName";
      this.labelDeviceName.Size = new System.Drawing.Size(241, 13);
      this.labelDeviceName.TabIndex = 2;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(13, 80);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(390, 32);
      this.label3.TabIndex = 3;
      this.label3.Text = "Call your cable provider to activate it, then press 'Next' to search for its channels.";
      // 
      // DLNAActivatePage
      // 
      this.Controls.Add(this.label1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.labelDeviceName);
      this.Controls.Add(this.label3);
      this.Name = "DLNAActivatePage";
      this.Size = new System.Drawing.Size(413, 265);
      this.Load += new System.EventHandler(this.DLNAActivatePage_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label labelDeviceName;
    private System.Windows.Forms.Label label3;
  }
}
