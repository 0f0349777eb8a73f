namespace MivoLin.MultiMedia.Wizard
{
  partial class DVBSScanPage1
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
      this.textBoxSatDLOF2 = new System.Windows.Forms.TextBox();
      this.textBoxSatDLOFSwitch = new System.Windows.Forms.TextBox();
      this.textBoxSatDLOF1 = new System.Windows.Forms.TextBox();
      this.comboBoxSatD = new System.Windows.Forms.ComboBox();
      this.labelSatD = new System.Windows.Forms.Label();
      this.textBoxSatCLOF2 = new System.Windows.Forms.TextBox();
      this.textBoxSatCLOFSwitch = new System.Windows.Forms.TextBox();
      this.textBoxSatCLOF1 = new System.Windows.Forms.TextBox();
      this.comboBoxSatC = new System.Windows.Forms.ComboBox();
      this.labelSatC = new System.Windows.Forms.Label();
      this.textBoxSatBLOF2 = new System.Windows.Forms.TextBox();
      this.textBoxSatBLOFSwitch = new System.Windows.Forms.TextBox();
      this.textBoxSatBLOF1 = new System.Windows.Forms.TextBox();
      this.comboBoxSatB = new System.Windows.Forms.ComboBox();
      this.labelSatB = new System.Windows.Forms.Label();
      this.textBoxSatALOF2 = new System.Windows.Forms.TextBox();
      this.label7 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.textBoxSatALOFSwitch = new System.Windows.Forms.TextBox();
      this.textBoxSatALOF1 = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.comboBoxSatA = new System.Windows.Forms.ComboBox();
      this.labelSatA = new System.Windows.Forms.Label();
      this.radioButtonDiseqc1x = new System.Windows.Forms.RadioButton();
      this.radioButtonDiseqc22KHz = new System.Windows.Forms.RadioButton();
      this.radioButtonDiseqcNone = new System.Windows.Forms.RadioButton();
      this.checkBoxEnableEncrypted = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.comboBoxTypeOfScan = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // textBoxSatDLOF2
      // 
      this.textBoxSatDLOF2.Location = new System.Drawing.Point(353, 146);
      this.textBoxSatDLOF2.MaxLength = 8;
      this.textBoxSatDLOF2.Name = "textBoxSatDLOF2";
      this.textBoxSatDLOF2.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatDLOF2.TabIndex = 71;
      // 
      // textBoxSatDLOFSwitch
      // 
      this.textBoxSatDLOFSwitch.Location = new System.Drawing.Point(289, 146);
      this.textBoxSatDLOFSwitch.MaxLength = 8;
      this.textBoxSatDLOFSwitch.Name = "textBoxSatDLOFSwitch";
      this.textBoxSatDLOFSwitch.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatDLOFSwitch.TabIndex = 70;
      // 
      // textBoxSatDLOF1
      // 
      this.textBoxSatDLOF1.Location = new System.Drawing.Point(226, 146);
      this.textBoxSatDLOF1.MaxLength = 8;
      this.textBoxSatDLOF1.Name = "textBoxSatDLOF1";
      this.textBoxSatDLOF1.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatDLOF1.TabIndex = 69;
      // 
      // comboBoxSatD
      // 
      this.comboBoxSatD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSatD.FormattingEnabled = true;
      this.comboBoxSatD.Location = new System.Drawing.Point(35, 146);
      this.comboBoxSatD.Name = "comboBoxSatD";
      this.comboBoxSatD.Size = new System.Drawing.Size(185, 21);
      this.comboBoxSatD.TabIndex = 68;
      // 
      // labelSatD
      // 
      this.labelSatD.AutoSize = true;
      this.labelSatD.Location = new System.Drawing.Point(0, 149);
      this.labelSatD.Name = "labelSatD";
      this.labelSatD.Size = new System.Drawing.Size(37, 13);
      this.labelSatD.TabIndex = 67;
      this.labelSatD.Text = "Sat D:";
      // 
      // textBoxSatCLOF2
      // 
      this.textBoxSatCLOF2.Location = new System.Drawing.Point(353, 119);
      this.textBoxSatCLOF2.MaxLength = 8;
      this.textBoxSatCLOF2.Name = "textBoxSatCLOF2";
      this.textBoxSatCLOF2.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatCLOF2.TabIndex = 66;
      // 
      // textBoxSatCLOFSwitch
      // 
      this.textBoxSatCLOFSwitch.Location = new System.Drawing.Point(289, 119);
      this.textBoxSatCLOFSwitch.MaxLength = 8;
      this.textBoxSatCLOFSwitch.Name = "textBoxSatCLOFSwitch";
      this.textBoxSatCLOFSwitch.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatCLOFSwitch.TabIndex = 65;
      // 
      // textBoxSatCLOF1
      // 
      this.textBoxSatCLOF1.Location = new System.Drawing.Point(226, 119);
      this.textBoxSatCLOF1.MaxLength = 8;
      this.textBoxSatCLOF1.Name = "textBoxSatCLOF1";
      this.textBoxSatCLOF1.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatCLOF1.TabIndex = 64;
      // 
      // comboBoxSatC
      // 
      this.comboBoxSatC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSatC.FormattingEnabled = true;
      this.comboBoxSatC.Location = new System.Drawing.Point(35, 119);
      this.comboBoxSatC.Name = "comboBoxSatC";
      this.comboBoxSatC.Size = new System.Drawing.Size(185, 21);
      this.comboBoxSatC.TabIndex = 63;
      // 
      // labelSatC
      // 
      this.labelSatC.AutoSize = true;
      this.labelSatC.Location = new System.Drawing.Point(0, 122);
      this.labelSatC.Name = "labelSatC";
      this.labelSatC.Size = new System.Drawing.Size(36, 13);
      this.labelSatC.TabIndex = 62;
      this.labelSatC.Text = "Sat C:";
      // 
      // textBoxSatBLOF2
      // 
      this.textBoxSatBLOF2.Location = new System.Drawing.Point(353, 92);
      this.textBoxSatBLOF2.MaxLength = 8;
      this.textBoxSatBLOF2.Name = "textBoxSatBLOF2";
      this.textBoxSatBLOF2.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatBLOF2.TabIndex = 61;
      // 
      // textBoxSatBLOFSwitch
      // 
      this.textBoxSatBLOFSwitch.Location = new System.Drawing.Point(289, 92);
      this.textBoxSatBLOFSwitch.MaxLength = 8;
      this.textBoxSatBLOFSwitch.Name = "textBoxSatBLOFSwitch";
      this.textBoxSatBLOFSwitch.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatBLOFSwitch.TabIndex = 60;
      // 
      // textBoxSatBLOF1
      // 
      this.textBoxSatBLOF1.Location = new System.Drawing.Point(226, 92);
      this.textBoxSatBLOF1.MaxLength = 8;
      this.textBoxSatBLOF1.Name = "textBoxSatBLOF1";
      this.textBoxSatBLOF1.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatBLOF1.TabIndex = 59;
      // 
      // comboBoxSatB
      // 
      this.comboBoxSatB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSatB.FormattingEnabled = true;
      this.comboBoxSatB.Location = new System.Drawing.Point(35, 92);
      this.comboBoxSatB.Name = "comboBoxSatB";
      this.comboBoxSatB.Size = new System.Drawing.Size(185, 21);
      this.comboBoxSatB.TabIndex = 58;
      // 
      // labelSatB
      // 
      this.labelSatB.AutoSize = true;
      this.labelSatB.Location = new System.Drawing.Point(0, 95);
      this.labelSatB.Name = "labelSatB";
      this.labelSatB.Size = new System.Drawing.Size(36, 13);
      this.labelSatB.TabIndex = 57;
      this.labelSatB.Text = "Sat B:";
      // 
      // textBoxSatALOF2
      // 
      this.textBoxSatALOF2.Location = new System.Drawing.Point(353, 65);
      this.textBoxSatALOF2.MaxLength = 8;
      this.textBoxSatALOF2.Name = "textBoxSatALOF2";
      this.textBoxSatALOF2.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatALOF2.TabIndex = 56;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(350, 49);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(36, 13);
      this.label7.TabIndex = 55;
      this.label7.Text = "LOF2:";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(286, 49);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(65, 13);
      this.label6.TabIndex = 54;
      this.label6.Text = "LOF Switch:";
      // 
      // textBoxSatALOFSwitch
      // 
      this.textBoxSatALOFSwitch.Location = new System.Drawing.Point(289, 65);
      this.textBoxSatALOFSwitch.MaxLength = 8;
      this.textBoxSatALOFSwitch.Name = "textBoxSatALOFSwitch";
      this.textBoxSatALOFSwitch.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatALOFSwitch.TabIndex = 53;
      // 
      // textBoxSatALOF1
      // 
      this.textBoxSatALOF1.Location = new System.Drawing.Point(226, 65);
      this.textBoxSatALOF1.MaxLength = 8;
      this.textBoxSatALOF1.Name = "textBoxSatALOF1";
      this.textBoxSatALOF1.Size = new System.Drawing.Size(56, 20);
      this.textBoxSatALOF1.TabIndex = 52;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(223, 49);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(36, 13);
      this.label5.TabIndex = 51;
      this.label5.Text = "LOF1:";
      // 
      // comboBoxSatA
      // 
      this.comboBoxSatA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSatA.FormattingEnabled = true;
      this.comboBoxSatA.Location = new System.Drawing.Point(35, 65);
      this.comboBoxSatA.Name = "comboBoxSatA";
      this.comboBoxSatA.Size = new System.Drawing.Size(185, 21);
      this.comboBoxSatA.TabIndex = 50;
      // 
      // labelSatA
      // 
      this.labelSatA.AutoSize = true;
      this.labelSatA.Location = new System.Drawing.Point(0, 68);
      this.labelSatA.Name = "labelSatA";
      this.labelSatA.Size = new System.Drawing.Size(36, 13);
      this.labelSatA.TabIndex = 49;
      this.labelSatA.Text = "Sat A:";
      // 
      // radioButtonDiseqc1x
      // 
      this.radioButtonDiseqc1x.AutoSize = true;
      this.radioButtonDiseqc1x.Location = new System.Drawing.Point(265, 9);
      this.radioButtonDiseqc1x.Name = "radioButtonDiseqc1x";
      this.radioButtonDiseqc1x.Size = new System.Drawing.Size(126, 17);
      this.radioButtonDiseqc1x.TabIndex = 48;
      this.radioButtonDiseqc1x.Text = "DiSEqC 1.x A/B/C/D";
      this.radioButtonDiseqc1x.UseVisualStyleBackColor = true;
      this.radioButtonDiseqc1x.CheckedChanged += new System.EventHandler(this.radioButtonDiseqc1x_CheckedChanged);
      // 
      // radioButtonDiseqc22KHz
      // 
      this.radioButtonDiseqc22KHz.AutoSize = true;
      this.radioButtonDiseqc22KHz.Location = new System.Drawing.Point(134, 9);
      this.radioButtonDiseqc22KHz.Name = "radioButtonDiseqc22KHz";
      this.radioButtonDiseqc22KHz.Size = new System.Drawing.Size(114, 17);
      this.radioButtonDiseqc22KHz.TabIndex = 47;
      this.radioButtonDiseqc22KHz.Text = "22KHz A/B Switch";
      this.radioButtonDiseqc22KHz.UseVisualStyleBackColor = true;
      this.radioButtonDiseqc22KHz.CheckedChanged += new System.EventHandler(this.radioButtonDiseqc22KHz_CheckedChanged);
      // 
      // radioButtonDiseqcNone
      // 
      this.radioButtonDiseqcNone.AutoSize = true;
      this.radioButtonDiseqcNone.Checked = true;
      this.radioButtonDiseqcNone.Location = new System.Drawing.Point(6, 9);
      this.radioButtonDiseqcNone.Name = "radioButtonDiseqcNone";
      this.radioButtonDiseqcNone.Size = new System.Drawing.Size(113, 17);
      this.radioButtonDiseqcNone.TabIndex = 46;
      this.radioButtonDiseqcNone.TabStop = true;
      this.radioButtonDiseqcNone.Text = "None (Single LNB)";
      this.radioButtonDiseqcNone.UseVisualStyleBackColor = true;
      this.radioButtonDiseqcNone.CheckedChanged += new System.EventHandler(this.radioButtonDiseqcNone_CheckedChanged);
      // 
      // checkBoxEnableEncrypted
      // 
      this.checkBoxEnableEncrypted.AutoSize = true;
      this.checkBoxEnableEncrypted.Location = new System.Drawing.Point(6, 32);
      this.checkBoxEnableEncrypted.Name = "checkBoxEnableEncrypted";
      this.checkBoxEnableEncrypted.Size = new System.Drawing.Size(185, 17);
      this.checkBoxEnableEncrypted.TabIndex = 72;
      this.checkBoxEnableEncrypted.Text = "Enable encrypted channels found";
      this.checkBoxEnableEncrypted.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(0, 197);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(35, 13);
      this.label1.TabIndex = 73;
      this.label1.Text = "Scan:";
      // 
      // comboBoxTypeOfScan
      // 
      this.comboBoxTypeOfScan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxTypeOfScan.FormattingEnabled = true;
      this.comboBoxTypeOfScan.Items.AddRange(new object[] {
            "Full Auto Scan",
            "Manual Transponder Scan"});
      this.comboBoxTypeOfScan.Location = new System.Drawing.Point(35, 194);
      this.comboBoxTypeOfScan.Name = "comboBoxTypeOfScan";
      this.comboBoxTypeOfScan.Size = new System.Drawing.Size(185, 21);
      this.comboBoxTypeOfScan.TabIndex = 74;
      // 
      // DVBSScanPage1
      // 
      this.Controls.Add(this.comboBoxTypeOfScan);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.checkBoxEnableEncrypted);
      this.Controls.Add(this.textBoxSatDLOF2);
      this.Controls.Add(this.textBoxSatDLOFSwitch);
      this.Controls.Add(this.textBoxSatDLOF1);
      this.Controls.Add(this.comboBoxSatD);
      this.Controls.Add(this.labelSatD);
      this.Controls.Add(this.textBoxSatCLOF2);
      this.Controls.Add(this.textBoxSatCLOFSwitch);
      this.Controls.Add(this.textBoxSatCLOF1);
      this.Controls.Add(this.comboBoxSatC);
      this.Controls.Add(this.labelSatC);
      this.Controls.Add(this.textBoxSatBLOF2);
      this.Controls.Add(this.textBoxSatBLOFSwitch);
      this.Controls.Add(this.textBoxSatBLOF1);
      this.Controls.Add(this.comboBoxSatB);
      this.Controls.Add(this.labelSatB);
      this.Controls.Add(this.textBoxSatALOF2);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.textBoxSatALOFSwitch);
      this.Controls.Add(this.textBoxSatALOF1);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.comboBoxSatA);
      this.Controls.Add(this.labelSatA);
      this.Controls.Add(this.radioButtonDiseqc1x);
      this.Controls.Add(this.radioButtonDiseqc22KHz);
      this.Controls.Add(this.radioButtonDiseqcNone);
      this.Name = "DVBSScanPage1";
      this.Size = new System.Drawing.Size(413, 265);
      this.Load += new System.EventHandler(this.DVBSScanPage1_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.TextBox textBoxSatDLOF2;
    private System.Windows.Forms.TextBox textBoxSatDLOFSwitch;
    private System.Windows.Forms.TextBox textBoxSatDLOF1;
    private System.Windows.Forms.ComboBox comboBoxSatD;
    private System.Windows.Forms.Label labelSatD;
    private System.Windows.Forms.TextBox textBoxSatCLOF2;
    private System.Windows.Forms.TextBox textBoxSatCLOFSwitch;
    private System.Windows.Forms.TextBox textBoxSatCLOF1;
    private System.Windows.Forms.ComboBox comboBoxSatC;
    private System.Windows.Forms.Label labelSatC;
    private System.Windows.Forms.TextBox textBoxSatBLOF2;
    private System.Windows.Forms.TextBox textBoxSatBLOFSwitch;
    private System.Windows.Forms.TextBox textBoxSatBLOF1;
    private System.Windows.Forms.ComboBox comboBoxSatB;
    private System.Windows.Forms.Label labelSatB;
    private System.Windows.Forms.TextBox textBoxSatALOF2;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox textBoxSatALOFSwitch;
    private System.Windows.Forms.TextBox textBoxSatALOF1;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.ComboBox comboBoxSatA;
    private System.Windows.Forms.Label labelSatA;
    private System.Windows.Forms.RadioButton radioButtonDiseqc1x;
    private System.Windows.Forms.RadioButton radioButtonDiseqc22KHz;
    private System.Windows.Forms.RadioButton radioButtonDiseqcNone;
    private System.Windows.Forms.CheckBox checkBoxEnableEncrypted;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox comboBoxTypeOfScan;
  }
}
