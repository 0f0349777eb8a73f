/*
 * Lets the user choose how a set-top box feeds a capture board: video input, audio input, IR
 * blaster use and channel entry method. NextPage then queues the matching follow-up page. The
 * board's FriendlyName and ModelNo decide which audio items and whether an HDMI video item appear.
 * GetPageName adds the HDMI video item, and the load and video-input handlers rebuild the audio
 * list. Country names come from CountryCodes, and each country change rebuilds the channel-method
 * list, which in turn shows or hides the range inputs. NextPage turns the selections into a source
 * code, a country code and an audio code for AnalogSTBPageManualSetup or AnalogSTBPageZipCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
	/// <summary>
	/// Wizard page for how a set-top box is wired to the capture device and how its channels are
	/// entered. NextPage queues the follow-up page that matches the choice.
	/// </summary>
	public class AnalogHDPVRSTBPage1 : WizardPage
	{
		/// <summary>
		/// Maps a country display name to its numeric code. NextPage indexes it with the selected
		/// country text, so that text must be one of its keys.
		/// </summary>
		private Dictionary<string, int> countryCodes = new Dictionary<string, int>();
		/// <summary>
		/// Device audio codes that GetAudioIndex returns and NextPage passes to the next page.
		/// </summary>
		private const int HDPVR_AUDIO_SPDIF			= 1;
		private const int HDPVR_AUDIO_RCA			= 2;
		private const int HDPVR_AUDIO_AUX			= 3;
		private const int HDPVR_AUDIO_HDMI			= 4;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxCountry;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxChannelCreation;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox checkBoxUseIRBlaster;
		private System.Windows.Forms.ComboBox comboBoxVideoInput;
		private Label labelAudio;
		private ComboBox comboBoxAudioInput;
		private Label labelRangeLabel;
		private NumericUpDown numericUpDownRangeStop;
		private NumericUpDown numericUpDownRangeStart;

		public AnalogHDPVRSTBPage1(Board board)
			: base(board)
		{
			// Filled before InitializeComponent; the load handler later lists its keys in the
			// country box.
			countryCodes = CountryCodes.GetInstance().GetCountryCodes();
			InitializeComponent();
		}

		/// <summary>
		/// Maps the selected audio item's text to a device audio code. SPDIF and HDMI are matched
		/// case-sensitively and are checked first. Otherwise, text containing "front" in any case
		/// gives AUX, and anything else gives RCA, e.g. "RCA Audio Input (Left/Right)" gives 2.
		/// </summary>
		private int GetAudioIndex(ComboBox audioComboBox)
		{
			if (audioComboBox.Text.Contains("SPDIF"))
			{
				return HDPVR_AUDIO_SPDIF;
			}
			else if (audioComboBox.Text.Contains("HDMI"))
			{
				return HDPVR_AUDIO_HDMI;
			}

			// ToUpper makes the test case-insensitive. The designer item "RCA Front" gives AUX
			// (3), while "RCA Back" gives RCA (2).
			return audioComboBox.Text.ToUpper().Contains("FRONT") ? HDPVR_AUDIO_AUX : HDPVR_AUDIO_RCA;
		}

		/// <summary>
		/// Also appends "HDMI" to the video inputs for these models, and the Contains guard stops
		/// repeated calls from adding it twice. "Colossus2" must be tested before "Colossus", since
		/// the latter is a substring of it.
		/// </summary>
		public override String GetPageName()
		{
			if (board.FriendlyName.Contains("Colossus2"))
			{
				if (!comboBoxVideoInput.Items.Contains("HDMI"))
				{
					comboBoxVideoInput.Items.Add("HDMI");
				}
				
				return "Colossus2 STB Setup";
			}
			else if (board.FriendlyName.Contains("Colossus"))
			{
				if (!comboBoxVideoInput.Items.Contains("HDMI"))
				{
					comboBoxVideoInput.Items.Add("HDMI");
				}
				
				return "Colossus STB Setup";
			}
			else if (board.FriendlyName.Contains("StreamEez"))
			{
				if (!comboBoxVideoInput.Items.Contains("HDMI"))
				{
					comboBoxVideoInput.Items.Add("HDMI");
				}
				
				return "StreamEez STB Setup";
			}
			else if (board.FriendlyName.Contains("HD PVR 2"))
			{
				if (!comboBoxVideoInput.Items.Contains("HDMI"))
				{
					comboBoxVideoInput.Items.Add("HDMI");
				}
				
				return "HD PVR 2 STB Setup";
			}

			// Any other board name gets no HDMI item, so its video list keeps the three designer
			// items and index 3 never occurs.
			return "HD-PVR STB Setup";
		}

		private void AnalogSTBPage1_Load(object sender, EventArgs e)
		{
			RecursivelyTranslate(this);
			// Colossus2 has to be caught here, before the plain "Colossus" test below, because
			// both names contain "Colossus".
			if (board.FriendlyName.Contains("StreamEez") || board.FriendlyName.Contains("HD PVR 2") || 
				board.FriendlyName.Contains("Colossus2"))
			{
				// The designer items are replaced, so these models never show "RCA Front" or "RCA
				// Back".
				comboBoxAudioInput.Items.Clear();
				comboBoxAudioInput.Items.Add("RCA Audio Input (Left/Right)");
				Logger.Debug("Siena model: " + board.ModelNo.ToString());
				// SPDIF is offered only on these model numbers. Keep this list in step with the
				// one in comboBoxVideoInput_SelectedIndexChanged.
				if (board.ModelNo == 157221 || board.ModelNo == 157220 || 
					board.ModelNo == 157321 || board.ModelNo == 157222 || 
					board.ModelNo == 157320 || board.ModelNo == 152000)
				{
					comboBoxAudioInput.Items.Add("SPDIF Optical Input");
				}
			}
			else if (board.FriendlyName.Contains("Colossus"))
			{
				// A plain Colossus always gets SPDIF, with no model-number check.
				comboBoxAudioInput.Items.Clear();
				comboBoxAudioInput.Items.Add("RCA Audio Input (Left/Right)");
				comboBoxAudioInput.Items.Add("SPDIF Optical Input");
			}

			// Sorted is set before adding, so index 0 is the alphabetically first country, which
			// is the fallback below.
			comboBoxCountry.Sorted = true;
			foreach (string str in countryCodes.Keys)
			{
				comboBoxCountry.Items.Add(str);
			}

			// Index 0 refers to the designer items here. Selecting a country below rebuilds this
			// list and resets it to 0.
			comboBoxChannelCreation.SelectedIndex = 0;
			// Selecting a video input fires its handler, which rebuilds the audio list. The audio
			// index is therefore set after it.
			comboBoxVideoInput.SelectedIndex = 0;
			comboBoxAudioInput.SelectedIndex = 0;
			String countryName = SystemSettings.GetInstance().GetCountryName();
			if (! comboBoxCountry.Items.Contains(countryName))
			{
				// The stored setting may hold the untranslated name, so retry with its
				// translation.
				countryName = languageServices.GetTranslation(countryName);
			}
			if (comboBoxCountry.Items.Contains(countryName))
			{
				// The selection moves from -1, so comboBoxCountry_SelectedIndexChanged fires and
				// fills the channel-method list for this country.
				comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(countryName);
			}
			else if (countryName == "United States")
			{
				// A stored "United States" is mapped to the "USA" entry when the list uses that
				// name.
				comboBoxCountry.SelectedIndex = comboBoxCountry.FindString("USA");
			}
			else
			{
				comboBoxCountry.SelectedIndex = 0;
			}
			// Called directly so the range controls match the channel method even when no
			// selection-change event fired.
			comboBoxChannelCreation_SelectedIndexChanged(null, null);
		}

		public override void NextPage()
		{
			base.NextPage();
			// Maps the video index to a device input: 0 Component gives 3, 1 S-Video gives 0, 2
			// Composite gives 1, and 3 HDMI (appended by GetPageName) gives 4.
			int source = AnalogSTBPageManualSetup.SOURCE_COMPONENT;
			if (board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
			{
				if (this.comboBoxVideoInput.SelectedIndex == 1)
				{
					source = AnalogSTBPageManualSetup.SOURCE_SVIDEO;
				}
				if (this.comboBoxVideoInput.SelectedIndex == 2)
				{
					source = AnalogSTBPageManualSetup.SOURCE_COMPOSITE;
				}
				if (this.comboBoxVideoInput.SelectedIndex == 3)
				{
					source = AnalogSTBPageManualSetup.SOURCE_HDMI;
				}
			}
			else
			{
				if (this.comboBoxVideoInput.SelectedIndex == 1)
				{
					source = AnalogSTBPageManualSetup.SOURCE_SVIDEO;
				}
				if (this.comboBoxVideoInput.SelectedIndex == 2)
				{
					source = AnalogSTBPageManualSetup.SOURCE_COMPOSITE;
				}
				if (this.comboBoxVideoInput.SelectedIndex == 3)
				{
					source = AnalogSTBPageManualSetup.SOURCE_HDMI;
				}
			}

			// Index 0 is always "Manual Entry". The lookup item is matched by translated text
			// because it exists only for USA, which moves "Create Channel Range" between index 1
			// and 2.
			if (comboBoxChannelCreation.SelectedIndex == 0)
			{
				// The country code is looked up by the visible country text, and the audio code
				// comes from GetAudioIndex. The remaining fixed arguments are identical in all
				// three branches.
				WizardPage page = new AnalogSTBPageManualSetup(board, countryCodes[comboBoxCountry.Text], source, 0, checkBoxUseIRBlaster.Checked, true, GetAudioIndex(this.comboBoxAudioInput), 0);
				((WizardForm)Parent.Parent).AddPage(page);
			}
			else if (comboBoxChannelCreation.Text == languageServices.GetTranslation("Internet Lookup (USA only)"))
			{
				// The zip-code page receives the same arguments as the manual-entry page.
				WizardPage page = new AnalogSTBPageZipCode(board, countryCodes[comboBoxCountry.Text], source, 0, checkBoxUseIRBlaster.Checked, true, GetAudioIndex(this.comboBoxAudioInput), 0);
				((WizardForm)Parent.Parent).AddPage(page);
			}
			else
			{
				WizardPage page = new AnalogSTBPageManualSetup(board, countryCodes[comboBoxCountry.Text], source, 0, checkBoxUseIRBlaster.Checked, true, GetAudioIndex(comboBoxAudioInput), 0);
				((AnalogSTBPageManualSetup)page).CreateChannelRange(Convert.ToInt32(numericUpDownRangeStart.Value), Convert.ToInt32(numericUpDownRangeStop.Value));
				((WizardForm)Parent.Parent).AddPage(page);
			}
		}

		private void comboBoxCountry_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Rebuilt on each country change, always with "Manual Entry" first, which NextPage
			// relies on.
			comboBoxChannelCreation.Items.Clear();
			comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Manual Entry"));
			if (comboBoxCountry.Text == "USA" || comboBoxCountry.Text == "United States")
			{
				comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Internet Lookup (USA only)"));
				comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Create Channel Range"));
				// Clear leaves no selection, so setting index 0 fires
				// comboBoxChannelCreation_SelectedIndexChanged, which hides the range inputs for
				// "Manual Entry".
				comboBoxChannelCreation.SelectedIndex = 0;
			}
			else
			{
				comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Create Channel Range"));
				comboBoxChannelCreation.SelectedIndex = 0;
			}
		}

		private void comboBoxVideoInput_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (board.FriendlyName.Contains("StreamEez") ||
				board.FriendlyName.Contains("HD PVR 2") ||
				board.FriendlyName.Contains("Colossus2"))
			{
				// After the rebuild, the earlier audio choice is restored by position, not by
				// text. An HDMI video input instead selects the HDMI audio item, whose index Add
				// returns.
				int idx = comboBoxAudioInput.SelectedIndex;
				comboBoxAudioInput.Items.Clear();
				comboBoxAudioInput.Items.Add("RCA Audio Input (Left/Right)");
				if (board.ModelNo == 157221 || board.ModelNo == 157220 || 
					board.ModelNo == 157321 || board.ModelNo == 157222 || 
					board.ModelNo == 157320 || board.ModelNo == 152000)
				{
					comboBoxAudioInput.Items.Add("SPDIF Optical Input");
				}

				if (comboBoxVideoInput.Text == "HDMI")
				{
					// Add returns the new item's position: 1 when only RCA is listed, or 2 when
					// SPDIF is present.
					comboBoxAudioInput.SelectedIndex = comboBoxAudioInput.Items.Add("HDMI Audio Input");
				}
				else if (idx < comboBoxAudioInput.Items.Count)
				{
					this.comboBoxAudioInput.SelectedIndex = idx;
				}
				else
				{
					// An old index past the rebuilt list falls back to 0. For example, HDMI audio
					// at 2 becomes 0 after switching to Component, because only two items remain.
					this.comboBoxAudioInput.SelectedIndex = 0;
				}
			}
			else if (board.FriendlyName.Contains("Colossus"))
			{
				// The same rebuild for a plain Colossus. Here SPDIF is always item 1, and HDMI
				// audio, when added, is item 2.
				int idx = comboBoxAudioInput.SelectedIndex;
				comboBoxAudioInput.Items.Clear();
				comboBoxAudioInput.Items.Add("RCA Audio Input (Left/Right)");
				comboBoxAudioInput.Items.Add("SPDIF Optical Input");
				if (comboBoxVideoInput.Text == "HDMI")
				{
					comboBoxAudioInput.SelectedIndex = comboBoxAudioInput.Items.Add("HDMI Audio Input");
				}
				else if (idx < comboBoxAudioInput.Items.Count)
				{
					this.comboBoxAudioInput.SelectedIndex = idx;
				}
				else
				{
					this.comboBoxAudioInput.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Range inputs show only for "Create Channel Range", compared by translated text because
		/// the items are translated.
		/// </summary>
		private void comboBoxChannelCreation_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxChannelCreation.Text == languageServices.GetTranslation("Create Channel Range"))
			{
				numericUpDownRangeStart.Visible = true;
				numericUpDownRangeStop.Visible = true;
				labelRangeLabel.Visible = true;
			}
			else
			{
				numericUpDownRangeStart.Visible = false;
				numericUpDownRangeStop.Visible = false;
				labelRangeLabel.Visible = false;
			}
		}
		
		/// <summary>
		/// The designer container is disposed only on an explicit dispose; the base class then
		/// releases the rest.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxCountry = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBoxChannelCreation = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.checkBoxUseIRBlaster = new System.Windows.Forms.CheckBox();
			this.comboBoxVideoInput = new System.Windows.Forms.ComboBox();
			this.labelAudio = new System.Windows.Forms.Label();
			this.comboBoxAudioInput = new System.Windows.Forms.ComboBox();
			this.labelRangeLabel = new System.Windows.Forms.Label();
			this.numericUpDownRangeStop = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownRangeStart = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStop)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStart)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(339, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please select how you are connecting your set top box to the HD-PVR";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(78, 69);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Video Input:";
			// 
			// comboBoxCountry
			// 
			this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCountry.FormattingEnabled = true;
			this.comboBoxCountry.Location = new System.Drawing.Point(160, 37);
			this.comboBoxCountry.Name = "comboBoxCountry";
			this.comboBoxCountry.Size = new System.Drawing.Size(165, 21);
			this.comboBoxCountry.TabIndex = 15;
			this.comboBoxCountry.Visible = false;
			this.comboBoxCountry.SelectedIndexChanged += new System.EventHandler(this.comboBoxCountry_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(78, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(46, 13);
			this.label2.TabIndex = 14;
			this.label2.Text = "Country:";
			this.label2.Visible = false;
			// 
			// comboBoxChannelCreation
			// 
			this.comboBoxChannelCreation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxChannelCreation.FormattingEnabled = true;
			this.comboBoxChannelCreation.Items.AddRange(new object[] {
            "Manual Entry",
            "Internet Lookup (USA only)"});
			this.comboBoxChannelCreation.Location = new System.Drawing.Point(160, 186);
			this.comboBoxChannelCreation.Name = "comboBoxChannelCreation";
			this.comboBoxChannelCreation.Size = new System.Drawing.Size(165, 21);
			this.comboBoxChannelCreation.TabIndex = 21;
			this.comboBoxChannelCreation.SelectedIndexChanged += new System.EventHandler(this.comboBoxChannelCreation_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(78, 189);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(54, 13);
			this.label6.TabIndex = 20;
			this.label6.Text = "Channels:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 165);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(250, 13);
			this.label5.TabIndex = 19;
			this.label5.Text = "Please select how you want to enter your channels:";
			// 
			// checkBoxUseIRBlaster
			// 
			this.checkBoxUseIRBlaster.AutoSize = true;
			this.checkBoxUseIRBlaster.Checked = true;
			this.checkBoxUseIRBlaster.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxUseIRBlaster.Location = new System.Drawing.Point(160, 125);
			this.checkBoxUseIRBlaster.Name = "checkBoxUseIRBlaster";
			this.checkBoxUseIRBlaster.Size = new System.Drawing.Size(165, 17);
			this.checkBoxUseIRBlaster.TabIndex = 22;
			this.checkBoxUseIRBlaster.Text = "Use IR Blaster to control STB";
			this.checkBoxUseIRBlaster.UseVisualStyleBackColor = true;
			// 
			// comboBoxVideoInput
			// 
			this.comboBoxVideoInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxVideoInput.FormattingEnabled = true;
			this.comboBoxVideoInput.Items.AddRange(new object[] {
            "Component",
            "S-Video",
            "Composite"});
			this.comboBoxVideoInput.Location = new System.Drawing.Point(160, 66);
			this.comboBoxVideoInput.Name = "comboBoxVideoInput";
			this.comboBoxVideoInput.Size = new System.Drawing.Size(165, 21);
			this.comboBoxVideoInput.TabIndex = 24;
			this.comboBoxVideoInput.SelectedIndexChanged += new System.EventHandler(this.comboBoxVideoInput_SelectedIndexChanged);
			// 
			// labelAudio
			// 
			this.labelAudio.AutoSize = true;
			this.labelAudio.Location = new System.Drawing.Point(78, 97);
			this.labelAudio.Name = "labelAudio";
			this.labelAudio.Size = new System.Drawing.Size(64, 13);
			this.labelAudio.TabIndex = 25;
			this.labelAudio.Text = "Audio Input:";
			// 
			// comboBoxAudioInput
			// 
			this.comboBoxAudioInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAudioInput.FormattingEnabled = true;
			this.comboBoxAudioInput.Items.AddRange(new object[] {
            "SPDIF",
            "RCA Back",
            "RCA Front"});
			this.comboBoxAudioInput.Location = new System.Drawing.Point(160, 94);
			this.comboBoxAudioInput.Name = "comboBoxAudioInput";
			this.comboBoxAudioInput.Size = new System.Drawing.Size(165, 21);
			this.comboBoxAudioInput.TabIndex = 26;
			// 
			// labelRangeLabel
			// 
			this.labelRangeLabel.AutoSize = true;
			this.labelRangeLabel.Location = new System.Drawing.Point(232, 215);
			this.labelRangeLabel.Name = "labelRangeLabel";
			this.labelRangeLabel.Size = new System.Drawing.Size(20, 13);
			this.labelRangeLabel.TabIndex = 30;
			this.labelRangeLabel.Text = "To";
			this.labelRangeLabel.Visible = false;
			// 
			// numericUpDownRangeStop
			// 
			this.numericUpDownRangeStop.Location = new System.Drawing.Point(256, 213);
			this.numericUpDownRangeStop.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.numericUpDownRangeStop.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownRangeStop.Name = "numericUpDownRangeStop";
			this.numericUpDownRangeStop.Size = new System.Drawing.Size(69, 20);
			this.numericUpDownRangeStop.TabIndex = 29;
			this.numericUpDownRangeStop.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.numericUpDownRangeStop.Visible = false;
			// 
			// numericUpDownRangeStart
			// 
			this.numericUpDownRangeStart.Location = new System.Drawing.Point(160, 213);
			this.numericUpDownRangeStart.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.numericUpDownRangeStart.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownRangeStart.Name = "numericUpDownRangeStart";
			this.numericUpDownRangeStart.Size = new System.Drawing.Size(69, 20);
			this.numericUpDownRangeStart.TabIndex = 28;
			this.numericUpDownRangeStart.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownRangeStart.Visible = false;
			// 
			// AnalogHDPVRSTBPage1
			// 
			this.Controls.Add(this.labelRangeLabel);
			this.Controls.Add(this.numericUpDownRangeStop);
			this.Controls.Add(this.numericUpDownRangeStart);
			this.Controls.Add(this.comboBoxAudioInput);
			this.Controls.Add(this.labelAudio);
			this.Controls.Add(this.comboBoxVideoInput);
			this.Controls.Add(this.checkBoxUseIRBlaster);
			this.Controls.Add(this.comboBoxChannelCreation);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.comboBoxCountry);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Name = "AnalogHDPVRSTBPage1";
			this.Size = new System.Drawing.Size(413, 265);
			this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStop)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStart)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
