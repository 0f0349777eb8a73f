/*
 * Collects what the ATSC scan will cover and builds the next wizard page from it. The two channel
 * spinners keep start no greater than end: when one crosses the other, it pushes the other along.
 * The lookup button replaces the range with a de-duplicated list of RF channels returned for a
 * five-digit zip code. rfChannelList is the state shared between the lookup and NextPage: non-null
 * means the list is scanned, null means the spinner range is scanned. The Load handler changes the
 * default end channel by country and can hide the lookup controls by setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.EPG;

namespace MivoLin.MultiMedia.Wizard
{
	/// <summary>
	/// Scan setup for ATSC. It uses either a channel range or a list of RF channels looked up
	/// online from a zip code, then hands them to ATSCScanPage2.
	/// </summary>
	public class ATSCScanPage1 : WizardPage
	{
		/// <summary>
		/// Null until a lookup returns at least one RF channel; any failed or empty lookup resets
		/// it to null, so NextPage falls back to the spinner range.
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

		public ATSCScanPage1(Board board)
			: base(board)
		{
			this.board = board;
			InitializeComponent();
		}

		public override String GetPageName()
		{
			return "Digital ATSC Setup";
		}

		public override void NextPage()
		{
			base.NextPage();

			// A lookup result takes priority over the range. With the guide service or Viaway, the
			// zip code's antenna lineup gives the scanned channels their guide sources.
			if (rfChannelList != null)
			{
				// Only the first entry whose providerType is "broadcast" is passed on; List.Find
				// returns null when none matches, and that null then reaches ATSCScanPage2 as the
				// guide source.
				if (SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false") == "true")
				{
					GraceNoteProvider provider = GraceNoteHelper.GetInstance().GetProviders(textBoxZipCode.Text).Find(p => p.providerType == "broadcast");
					((WizardForm)Parent.Parent).AddPage(new ATSCScanPage2(board, rfChannelList, provider));
				}
				else if (SystemSettings.GetInstance().GetSetting("/Settings/EPGSystem", "default").ToLower() == "viaway")
				{
					string reason;
					EPGLineup lineup = ViawayHelper.GetInstance().GetLineupsForZipcode(textBoxZipCode.Text, out reason).Find(l => l.providerType == "broadcast");
					((WizardForm)Parent.Parent).AddPage(new ATSCScanPage2(board, rfChannelList, lineup));
				}
				else
				{
					((WizardForm)Parent.Parent).AddPage(new ATSCScanPage2(board, rfChannelList, (GraceNoteProvider)null));
				}
			}
			else
			{
				((WizardForm)Parent.Parent).AddPage(new ATSCScanPage2(board, Convert.ToInt32(numericUpDownStartCh.Value), Convert.ToInt32(numericUpDownStopCh.Value)));
			}
		}

		#region Event Handlers

		private void ATSCScanPage1_Load(Object sender, EventArgs e)
		{
			RecursivelyTranslate(this);
			if (SystemSettings.GetInstance().GetCountryName() == "United States")
			{
				// The spinners are built with a range of 2–69 and an end default of 69; for the
				// United States the default end becomes 51, so a fresh page scans 2 through 51.
				numericUpDownStopCh.Value = 51;
			}

			// When HideRecord is "true", only the zip lookup is hidden, which leaves the range as
			// the only way to pick channels.
			if (SystemSettings.GetInstance().GetSetting("/Settings/HideRecord", "false") == "true")
			{
				labelZipCode.Visible = false;
				textBoxZipCode.Visible = false;
				buttonLookup.Visible = false;
			}
		}

		private void numericUpDownStartCh_ValueChanged(object sender, EventArgs e)
		{
			// Raising start above end drags end up with it; for example, start 40 with end 30
			// makes end 40, so the range handed to ATSCScanPage2 is never inverted.
			if (numericUpDownStopCh.Value < numericUpDownStartCh.Value)
			{
				numericUpDownStopCh.Value = numericUpDownStartCh.Value;
			}
		}

		private void numericUpDownStopCh_ValueChanged(object sender, EventArgs e)
		{
			// Lowering end below start pulls start down. That change fires the start handler,
			// whose test is then false, so the two handlers do not loop.
			if (numericUpDownStopCh.Value < numericUpDownStartCh.Value)
			{
				numericUpDownStartCh.Value = numericUpDownStopCh.Value;
			}
		}

		private void buttonLookup_Click(object sender, EventArgs e)
		{
			// Exactly five digits are required; otherwise the text is selected for retyping, no
			// lookup runs, and rfChannelList keeps its previous value.
			if (!Regex.Match(textBoxZipCode.Text, @"^\d{5}$").Success)
			{
				textBoxZipCode.SelectAll();
				textBoxZipCode.Focus();
				return;
			}

			Cursor = Cursors.WaitCursor;
			try
			{
				StationCollection sc = new DataService().RequestLineupData2("49757", "G_" + textBoxZipCode.Text);
				// Stations sharing an RF channel collapse into one entry, so the count reported is
				// of distinct channels rather than stations.
				rfChannelList = new List<int>();
				foreach (StationRecord sr in sc.Stations)
				{
					if (!rfChannelList.Contains(sr.rf_channel))
					{
						rfChannelList.Add(sr.rf_channel);
					}
				}
				// The count is captured before an empty list is reset to null, so the message can
				// still report 0.
				int foundCount = rfChannelList.Count;
				if (rfChannelList.Count == 0)
				{
					rfChannelList = null;
				}
				MessageBox.Show(foundCount + " possible frequencies were found in your area. Hit 'Next' to begin the scan.");
			}
			catch (WebException wex)
			{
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
			// Both catch blocks handle the exception and fall through, so the cursor is restored
			// on success and on failure alike.
			Cursor = Cursors.Default;
		}

		#endregion

		protected override void Dispose(Boolean disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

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
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 20);
			this.label1.Name = "label1";
			this.label1.Text = "Scan Start Channel:";
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 49);
			this.label2.Name = "label2";
			this.label2.Text = "Scan End Channel:";
			this.numericUpDownStartCh.Location = new System.Drawing.Point(127, 18);
			this.numericUpDownStartCh.Maximum = 69;
			this.numericUpDownStartCh.Minimum = 2;
			this.numericUpDownStartCh.Name = "numericUpDownStartCh";
			this.numericUpDownStartCh.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownStartCh.Value = 2;
			this.numericUpDownStartCh.ValueChanged += new System.EventHandler(this.numericUpDownStartCh_ValueChanged);
			this.numericUpDownStopCh.Location = new System.Drawing.Point(127, 47);
			this.numericUpDownStopCh.Maximum = 69;
			this.numericUpDownStopCh.Minimum = 2;
			this.numericUpDownStopCh.Name = "numericUpDownStopCh";
			this.numericUpDownStopCh.Size = new System.Drawing.Size(45, 20);
			this.numericUpDownStopCh.Value = 69;
			this.numericUpDownStopCh.ValueChanged += new System.EventHandler(this.numericUpDownStopCh_ValueChanged);
			this.buttonLookup.Location = new System.Drawing.Point(199, 97);
			this.buttonLookup.Name = "buttonLookup";
			this.buttonLookup.Size = new System.Drawing.Size(131, 23);
			this.buttonLookup.Text = "Internet Assisted Scan";
			this.buttonLookup.UseVisualStyleBackColor = true;
			this.buttonLookup.Click += new System.EventHandler(this.buttonLookup_Click);
			this.labelZipCode.AutoSize = true;
			this.labelZipCode.Location = new System.Drawing.Point(44, 102);
			this.labelZipCode.Name = "labelZipCode";
			this.labelZipCode.Text = "Zip Code:";
			this.textBoxZipCode.Location = new System.Drawing.Point(126, 99);
			this.textBoxZipCode.MaxLength = 5;
			this.textBoxZipCode.Name = "textBoxZipCode";
			this.textBoxZipCode.Size = new System.Drawing.Size(67, 20);
			this.Controls.Add(this.buttonLookup);
			this.Controls.Add(this.labelZipCode);
			this.Controls.Add(this.textBoxZipCode);
			this.Controls.Add(this.numericUpDownStopCh);
			this.Controls.Add(this.numericUpDownStartCh);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "ATSCScanPage1";
			this.Size = new System.Drawing.Size(413, 265);
			this.Load += new System.EventHandler(this.ATSCScanPage1_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartCh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopCh)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
