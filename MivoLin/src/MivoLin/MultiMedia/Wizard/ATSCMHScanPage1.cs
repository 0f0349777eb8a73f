/*
 * Collects the channels for an ATSC-M/H scan and passes them to ATSCMHScanPage2 when the wizard
 * moves on. The page has two sources. One is a start/stop channel range in two up-down controls,
 * which their change handlers keep in order. The other is a list of RF channels that
 * buttonLookup_Click builds from a lineup request keyed on a five-digit zip code. The lookup
 * result stays in rfChannelList between the click and NextPage, and NextPage falls back to the
 * range when that field is null. The load handler sets the default stop channel by country and can
 * hide the lookup controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
	/// <summary>
	/// Scan setup for ATSC-M/H. It uses either a channel range or a list of RF channels looked up
	/// online from a zip code.
	/// </summary>
	public class ATSCMHScanPage1 : WizardPage
	{
		private Dictionary<string, List<string>> countryRegionMap = new Dictionary<string, List<string>>();
		XmlDocument cableDoc = null;
		/// <summary>
		/// Null until a lookup yields at least one channel. Each new lookup replaces it or resets
		/// it to null, so only the latest lookup counts.
		/// </summary>
		List<int> rfChannelList = null;

		private Label label1;
		private Label label2;
		private NumericUpDown numericUpDownStartCh;
		private NumericUpDown numericUpDownStopCh;
		private Button buttonLookup;
		private Label labelZipCode;
		private TextBox textBoxZipCode;

		private IContainer components = null;

		public ATSCMHScanPage1(Board board)
			: base(board)
		{
			this.board = board;
			InitializeComponent();
		}

		public override String GetPageName()
		{
			return "ATSC-M/H Setup";
		}

		public override void NextPage()
		{
			base.NextPage();

			// A lookup result takes priority over the range. A failed or empty lookup leaves the
			// list null, so the range is used.
			if (rfChannelList != null)
			{
				ATSCMHScanPage2 page = new ATSCMHScanPage2(board, rfChannelList);
				((WizardForm)Parent.Parent).AddPage(page);
			}
			else
			{
				// Values come from the designer limits, start 1..68 and stop 2..69, and the
				// handlers keep start ≤ stop. For example, start 10 and stop 51 pass 10 and 51 as
				// integers.
				ATSCMHScanPage2 page = new ATSCMHScanPage2(board, Convert.ToInt32(numericUpDownStartCh.Value), Convert.ToInt32(numericUpDownStopCh.Value));
				((WizardForm)Parent.Parent).AddPage(page);
			}
		}

		#region Event Handlers

		private void ATSCScanPage1_Load(Object sender, EventArgs e)
		{
			RecursivelyTranslate(this);
			String countryName = SystemSettings.GetInstance().GetCountryName();
			// Only this exact English name is checked. Any other stored name keeps the designer
			// default stop of 69.
			if (countryName == "United States")
			{
				// In the United States the scan stops at channel 51 by default.
				numericUpDownStopCh.Value = 51;
			}

			// With HideRecord set, only the manual range is offered.
			if (SystemSettings.GetInstance().GetSetting("/Settings/HideRecord", "false") == "true")
			{
				labelZipCode.Visible = false;
				textBoxZipCode.Visible = false;
				buttonLookup.Visible = false;
			}
		}

		/// <summary>
		/// The two handlers keep start ≤ stop by moving the other control. The change this triggers
		/// finds the values equal, so it does nothing further.
		/// </summary>
		private void numericUpDownStartCh_ValueChanged(object sender, EventArgs e)
		{
			if (numericUpDownStopCh.Value < numericUpDownStartCh.Value)
			{
				numericUpDownStopCh.Value = numericUpDownStartCh.Value;
			}
		}

		private void numericUpDownStopCh_ValueChanged(object sender, EventArgs e)
		{
			if (numericUpDownStopCh.Value < numericUpDownStartCh.Value)
			{
				numericUpDownStartCh.Value = numericUpDownStopCh.Value;
			}
		}

		private void buttonLookup_Click(object sender, EventArgs e)
		{
			// Exactly five digits are required. Otherwise the text is selected for retyping and no
			// lookup runs.
			if (!Regex.Match(textBoxZipCode.Text, @"^\d{5}$").Success)
			{
				textBoxZipCode.SelectAll();
				textBoxZipCode.Focus();
				return;
			}

			Cursor = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				DataService dataService = new DataService();
				String vendorId = "49757";
				// The headend id is the zip code with the "G_" prefix, e.g. 10001 gives "G_10001".
				String headendId = "G_" + textBoxZipCode.Text;
				StationCollection sc = dataService.RequestLineupData2(vendorId, headendId);
				// A fresh list replaces any earlier result, so repeated lookups never merge
				// channels from different zip codes.
				rfChannelList = new List<int>();
				foreach (StationRecord sr in sc.Stations)
				{
					// Drops duplicate channels and keeps them in first-seen order.
					if (! rfChannelList.Contains(sr.rf_channel))
					{
						rfChannelList.Add(sr.rf_channel);
					}
				}

				// Counted before an empty list is set to null, so the message can still report 0.
				int foundCount = rfChannelList.Count;
				if (rfChannelList.Count == 0)
				{
					rfChannelList = null;
				}

				MessageBox.Show(foundCount + " possible frequencies were found in your area. Hit 'Next' to begin the scan.");
			}
			catch (WebException wex)
			{
				// Both catch branches clear the earlier result, so after a failure NextPage uses
				// the channel range.
				Logger.Error(wex.ToString());
				rfChannelList = null;
				MessageBox.Show("WinTV is unable to contact the internet service that supplies channel information. \r\n\r\nCheck your internet or firewall settings and try again, or manually enter your channels.");
			}
			catch (Exception ex)
			{
				rfChannelList = null;
				Logger.Error(ex.ToString());
				MessageBox.Show(ex.ToString());
			}
            // Placed after the try block, so the cursor is restored on success and after either
            // caught failure.
            Cursor = System.Windows.Forms.Cursors.Default;
        }

		#endregion

		#region Misc

		/// <summary>
		/// The designer container is disposed only on an explicit dispose; the base class then
		/// releases the rest.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			this.buttonLookup = new System.Windows.Forms.Button();
			this.labelZipCode = new System.Windows.Forms.Label();
			this.textBoxZipCode = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartCh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopCh)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(102, 13);
			this.label1.TabIndex = 72;
			this.label1.Text = "Scan Start Channel:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(99, 13);
			this.label2.TabIndex = 75;
			this.label2.Text = "Scan End Channel:";
			// 
			// numericUpDownStartCh
			// 
			this.numericUpDownStartCh.Location = new System.Drawing.Point(127, 18);
			this.numericUpDownStartCh.Maximum = new decimal(new int[] {
            68,
            0,
            0,
            0});
			this.numericUpDownStartCh.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownStartCh.Name = "numericUpDownStartCh";
			this.numericUpDownStartCh.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownStartCh.TabIndex = 76;
			this.numericUpDownStartCh.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownStartCh.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownStartCh.ValueChanged += new System.EventHandler(this.numericUpDownStartCh_ValueChanged);
			// 
			// numericUpDownStopCh
			// 
			this.numericUpDownStopCh.Location = new System.Drawing.Point(127, 47);
			this.numericUpDownStopCh.Maximum = new decimal(new int[] {
            69,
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
            69,
            0,
            0,
            0});
			this.numericUpDownStopCh.ValueChanged += new System.EventHandler(this.numericUpDownStopCh_ValueChanged);
			// 
			// buttonLookup
			// 
			this.buttonLookup.Location = new System.Drawing.Point(199, 97);
			this.buttonLookup.Name = "buttonLookup";
			this.buttonLookup.Size = new System.Drawing.Size(131, 23);
			this.buttonLookup.TabIndex = 84;
			this.buttonLookup.Text = "Internet Assisted Scan";
			this.buttonLookup.UseVisualStyleBackColor = true;
			this.buttonLookup.Click += new System.EventHandler(this.buttonLookup_Click);
			// 
			// labelZipCode
			// 
			this.labelZipCode.AutoSize = true;
			this.labelZipCode.Location = new System.Drawing.Point(44, 102);
			this.labelZipCode.Name = "labelZipCode";
			this.labelZipCode.Size = new System.Drawing.Size(53, 13);
			this.labelZipCode.TabIndex = 83;
			this.labelZipCode.Text = "Zip Code:";
			// 
			// textBoxZipCode
			// 
			this.textBoxZipCode.Location = new System.Drawing.Point(126, 99);
			this.textBoxZipCode.MaxLength = 5;
			this.textBoxZipCode.Name = "textBoxZipCode";
			this.textBoxZipCode.Size = new System.Drawing.Size(67, 20);
			this.textBoxZipCode.TabIndex = 82;
			// 
			// ATSCMHScanPage1
			// 
			this.Controls.Add(this.buttonLookup);
			this.Controls.Add(this.labelZipCode);
			this.Controls.Add(this.textBoxZipCode);
			this.Controls.Add(this.numericUpDownStopCh);
			this.Controls.Add(this.numericUpDownStartCh);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "ATSCMHScanPage1";
			this.Size = new System.Drawing.Size(413, 265);
			this.Load += new System.EventHandler(this.ATSCScanPage1_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartCh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopCh)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
