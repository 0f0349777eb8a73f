/*
 * Load translates the controls and selects the first frequency plan; the two ValueChanged handlers
 * keep the channel range ordered while the user edits it. On Next, the decimal range and the plan
 * index are turned into ints and given to a new QAMScanPage2, which is added to the WizardForm
 * found two parent levels up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MivoLin.MultiMedia.Wizard
{
	/// <summary>
	/// First setup page for a QAM cable scan. It collects a frequency plan and a channel range from
	/// 2 to 158, then hands both to QAMScanPage2.
	/// </summary>
	public class QAMScanPage1 : WizardPage
	{
		private System.Xml.XmlDocument cableDoc;
		/// <summary>
		/// Kept only so that NextPage can pass the same board to QAMScanPage2.
		/// </summary>
		Core.Board board;
		private Label label1;
		private NumericUpDown numericUpDownStartCh;
		private NumericUpDown numericUpDownStopCh;
		private Label label2;
		
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> countryRegionMap = new Dictionary<string,List<string>>();

		private Label label3;
		private ComboBox comboBoxFrequencies;

		private System.ComponentModel.IContainer components = null;

		public QAMScanPage1(Core.Board board)
			: base(board)
		{
			this.board = board;
			InitializeComponent();
		}
		public override string GetPageName()
		{
			return "Digital QAM Setup";
		}
		/// <summary>
		/// The designer limits both values to 2 to 158, so Convert.ToInt32 gets whole numbers in
		/// that range.
		/// </summary>
		public override void NextPage()
		{
			base.NextPage();
			// The plan is passed on as the combo index, 0 to 3, in the order of its items. Load
			// selects 0, so the index is never -1 here.
			QAMScanPage2 page = new QAMScanPage2(board, Convert.ToInt32(this.numericUpDownStartCh.Value), Convert.ToInt32(this.numericUpDownStopCh.Value), this.comboBoxFrequencies.SelectedIndex);
			((WizardForm)this.Parent.Parent).AddPage(page);
		}
		private void QAMScanPage1_Load(object sender, EventArgs e)
		{
			RecursivelyTranslate(this);
			// Without this line the combo would start at index -1, and NextPage would pass -1 as
			// the plan.
			this.comboBoxFrequencies.SelectedIndex = 0;
		}

		/// <summary>
		/// Together with the next handler, this keeps start no greater than stop. The value set
		/// here fires the other handler, which then finds nothing to change.
		/// </summary>
		private void numericUpDownStartCh_ValueChanged(object sender, EventArgs e)
		{
			// Example: with start 2 and stop 10, raising start to 20 sets stop to 20. The stop
			// handler then finds 20 not below 20 and stops there.
			if (this.numericUpDownStopCh.Value < this.numericUpDownStartCh.Value)
			{
				this.numericUpDownStopCh.Value = this.numericUpDownStartCh.Value;
			}
		}

		private void numericUpDownStopCh_ValueChanged(object sender, EventArgs e)
		{
			// Example: with start 50 and stop 60, lowering stop to 30 also moves start down to 30.
			if (this.numericUpDownStopCh.Value < this.numericUpDownStartCh.Value)
			{
				this.numericUpDownStartCh.Value = this.numericUpDownStopCh.Value;
			}
		}

		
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDownStartCh = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownStopCh = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxFrequencies = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartCh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopCh)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(102, 13);
			this.label1.TabIndex = 72;
			this.label1.Text = "Scan Start Channel:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 70);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(99, 13);
			this.label2.TabIndex = 75;
			this.label2.Text = "Scan End Channel:";
			// 
			// numericUpDownStartCh
			// 
			this.numericUpDownStartCh.Location = new System.Drawing.Point(127, 42);
			this.numericUpDownStartCh.Maximum = new decimal(new int[] {
            158,
            0,
            0,
            0});
			this.numericUpDownStartCh.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownStartCh.Name = "numericUpDownStartCh";
			this.numericUpDownStartCh.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownStartCh.TabIndex = 76;
			this.numericUpDownStartCh.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownStartCh.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownStartCh.ValueChanged += new System.EventHandler(this.numericUpDownStartCh_ValueChanged);
			// 
			// numericUpDownStopCh
			// 
			this.numericUpDownStopCh.Location = new System.Drawing.Point(127, 68);
			this.numericUpDownStopCh.Maximum = new decimal(new int[] {
            158,
            0,
            0,
            0});
			this.numericUpDownStopCh.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownStopCh.Name = "numericUpDownStopCh";
			this.numericUpDownStopCh.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownStopCh.TabIndex = 77;
			this.numericUpDownStopCh.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownStopCh.Value = new decimal(new int[] {
            158,
            0,
            0,
            0});
			this.numericUpDownStopCh.ValueChanged += new System.EventHandler(this.numericUpDownStopCh_ValueChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 18);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(68, 13);
			this.label3.TabIndex = 78;
			this.label3.Text = "Frequencies:";
			// 
			// comboBoxFrequencies
			// 
			this.comboBoxFrequencies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFrequencies.FormattingEnabled = true;
			this.comboBoxFrequencies.Items.AddRange(new object[] {
            "Default Cable Frequencies",
            "Default Cable Frequencies (8VSB)",
            "HRC Cable Frequencies",
            "HRC Cable Frequencies (8VSB)"});
			this.comboBoxFrequencies.Location = new System.Drawing.Point(127, 15);
			this.comboBoxFrequencies.Name = "comboBoxFrequencies";
			this.comboBoxFrequencies.Size = new System.Drawing.Size(268, 21);
			this.comboBoxFrequencies.TabIndex = 79;
			// 
			// QAMScanPage1
			// 
			this.Controls.Add(this.comboBoxFrequencies);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numericUpDownStopCh);
			this.Controls.Add(this.numericUpDownStartCh);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "QAMScanPage1";
			this.Size = new System.Drawing.Size(413, 265);
			this.Load += new System.EventHandler(this.QAMScanPage1_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartCh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopCh)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		#endregion
	}
}
