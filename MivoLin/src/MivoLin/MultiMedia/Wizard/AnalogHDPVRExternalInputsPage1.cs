/*
 * Lets the user choose which external video inputs of a capture board become channels, and which
 * audio input each one uses. When the page loads, it reshapes its rows and audio lists according
 * to the board's FriendlyName and ModelNo and the pcMode flag passed to the constructor. NextPage
 * then reads those controls and builds a Channel for each enabled input, with a preferred number
 * chosen from the existing channels and one setting. It saves each channel against the board, adds
 * them all to the analog TV suite, saves that suite and then hands on to the base page. Audio
 * choices become codes by matching item text, not indexes, so the lists built on load and the text
 * tests in GetAudioIndex must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
	public class AnalogHDPVRExternalInputsPage1 : WizardPage
	{
		/// <summary>
		/// Codes stored in Channel.AudioInput. GetAudioIndex is the only place on this page that
		/// produces them.
		/// </summary>
		private const int HDPVR_AUDIO_SPDIF = 1;
		private const int HDPVR_AUDIO_RCA = 2;
		private const int HDPVR_AUDIO_AUX = 3;
		private const int HDPVR_AUDIO_HDMI = 4;

		/// <summary>
		/// Set once by the constructor and read only in the Load handler. It hides the Component
		/// row for every board, hides the Composite and S-Video rows for the HD PVR 2 group, and
		/// keeps the Colossus extra-inputs checkbox hidden.
		/// </summary>
		private bool pcMode;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelComposite;
		private System.Windows.Forms.Label labelSVideo;
		private System.Windows.Forms.CheckBox checkBoxEnableComposite;
		private System.Windows.Forms.CheckBox checkBoxEnableSVideo;
		private System.Windows.Forms.ComboBox comboBoxCompositeAudio;
		private System.Windows.Forms.ComboBox comboBoxSVideoAudio;
		private System.Windows.Forms.ComboBox comboBoxComponentAudio;
		private System.Windows.Forms.CheckBox checkBoxEnableComponent;
		private System.Windows.Forms.Label labelComponent;
		private System.Windows.Forms.ComboBox comboBoxHDMIAudio;
		private System.Windows.Forms.CheckBox checkBoxEnableHDMI;
		private System.Windows.Forms.Label labelHDMI;
		private System.Windows.Forms.CheckBox checkBoxExtraInputs;
		private System.Windows.Forms.ComboBox comboBoxSVideo2Audio;
		private System.Windows.Forms.ComboBox comboBoxComposite2Audio;
		private System.Windows.Forms.CheckBox checkBoxEnableSVideo2;
		private System.Windows.Forms.CheckBox checkBoxEnableComposite2;
		private System.Windows.Forms.Label labelSVideo2;
		private System.Windows.Forms.Label labelComposite2;

		/// <summary>
		/// pcMode is kept for the Load handler, which InitializeComponent attaches and which runs
		/// later.
		/// </summary>
		public AnalogHDPVRExternalInputsPage1(Board board, bool pcMode)
		:base(board)
		{
			this.pcMode = pcMode;
			InitializeComponent();
		}

		public override string GetPageName()
		{
			return "External Inputs Setup";
		}

		/// <summary>
		/// Maps the chosen item's text to an audio input code, so item wording matters and indexes
		/// do not. The order of checks matters: "SPDIF Optical Input" gives 1, "HDMI" gives 4, "RCA
		/// Front" gives 3 (matched case-insensitively), and anything else gives 2, including "RCA
		/// Back", "RCA Audio Input (Left/Right)" and empty text.
		/// </summary>
		private int GetAudioIndex(ComboBox audioComboBox)
		{
			if (audioComboBox.Text.Contains("SPDIF"))
			{
				return HDPVR_AUDIO_SPDIF;
			}else if(audioComboBox.Text.Contains("HDMI"))
			{
				return HDPVR_AUDIO_HDMI;
			}else if(audioComboBox.Text.ToUpper().Contains("FRONT"))
			{
				return HDPVR_AUDIO_AUX;
			}
			return HDPVR_AUDIO_RCA;
		}

		/// <summary>
		/// Runs from the Load event wired in InitializeComponent. The visibility set here decides
		/// which channels NextPage may create, and the item texts added here must keep the words
		/// that GetAudioIndex looks for.
		/// </summary>
		private void AnalogSTBPage1_Load(object sender, System.EventArgs e)
		{
		    RecursivelyTranslate(this);
			// NextPage tests checkBoxEnableComponent.Visible, so no Component channel is created
			// in PC mode, whatever the board.
			if(pcMode)
			{
				comboBoxComponentAudio.Visible = false;
				labelComponent.Visible = false;
				checkBoxEnableComponent.Visible = false;
			}

			// This test must stay ahead of the "Colossus" test below, because "Colossus2" also
			// contains "Colossus" and would otherwise get the other item lists.
			if(board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez") || board.FriendlyName.Contains("Colossus2"))
			{
				// Clearing drops the designer items "SPDIF", "RCA Back" and "RCA Front". With a
				// single item left, index 0 is the only valid selection, and it maps to RCA.
				comboBoxCompositeAudio.Items.Clear();
				comboBoxCompositeAudio.Items.Add("RCA Audio Input (Left/Right)");
				comboBoxCompositeAudio.SelectedIndex = 0;
				comboBoxSVideoAudio.Items.Clear();
				comboBoxSVideoAudio.Items.Add("RCA Audio Input (Left/Right)");
				comboBoxSVideoAudio.SelectedIndex = 0;
				comboBoxComponentAudio.Items.Clear();
				comboBoxComponentAudio.Items.Add("RCA Audio Input (Left/Right)");

				// Only these model numbers also offer SPDIF. The same list guards the HDMI combo
				// below, so both copies must change together.
				if (board.ModelNo == 157221 || board.ModelNo == 157220 || board.ModelNo == 157321 || board.ModelNo == 157222 || board.ModelNo == 157320 || board.ModelNo == 152000)
				{
					comboBoxComponentAudio.Items.Add("SPDIF Optical Input");
				}
				comboBoxComponentAudio.SelectedIndex = 0;

				comboBoxHDMIAudio.Items.Clear();
				comboBoxHDMIAudio.Items.Add("RCA Audio Input (Left/Right)");
				if (board.ModelNo == 157221 || board.ModelNo == 157220 || board.ModelNo == 157321 || board.ModelNo == 157222 || board.ModelNo == 157320 || board.ModelNo == 152000)
				{
					comboBoxHDMIAudio.Items.Add("SPDIF Optical Input");
				}
				// Items.Add returns the new position, so HDMI is selected whether it lands at 1 or
				// 2.
				int HDMIindex = comboBoxHDMIAudio.Items.Add("HDMI");
				comboBoxHDMIAudio.SelectedIndex = HDMIindex;

				// NextPage skips any input whose checkbox is hidden, so hiding these stops
				// Composite and S-Video channels from being created in PC mode.
				if (pcMode)
				{
					labelComposite.Visible = false;
					labelSVideo.Visible = false;

					checkBoxEnableComposite.Visible = false;
					checkBoxEnableSVideo.Visible = false;

					comboBoxCompositeAudio.Visible = false;
					comboBoxSVideoAudio.Visible = false;
				}
			}
			else
			{
				// Reached for any other FriendlyName that contains "Colossus".
				if(board.FriendlyName.Contains("Colossus"))
				{
					// The second input set is offered only here and not in PC mode. NextPage reads
					// its checkbox's Checked state, which stays false while hidden.
					if(!pcMode)
						checkBoxExtraInputs.Visible = true;

					comboBoxCompositeAudio.Items.Clear();
					comboBoxCompositeAudio.Items.Add("RCA Audio Input (Left/Right)");
					comboBoxCompositeAudio.Items.Add("SPDIF Optical Input");
					// Index 0 is the RCA item in each of these lists, so RCA is the default until
					// the user picks SPDIF.
					comboBoxCompositeAudio.SelectedIndex = 0;
					comboBoxSVideoAudio.Items.Clear();
					comboBoxSVideoAudio.Items.Add("RCA Audio Input (Left/Right)");
					comboBoxSVideoAudio.Items.Add("SPDIF Optical Input");
					comboBoxSVideoAudio.SelectedIndex = 0;
					comboBoxComponentAudio.Items.Clear();
					comboBoxComponentAudio.Items.Add("RCA Audio Input (Left/Right)");
					comboBoxComponentAudio.Items.Add("SPDIF Optical Input");
					comboBoxComponentAudio.SelectedIndex = 0;
					comboBoxHDMIAudio.Items.Clear();
					comboBoxHDMIAudio.Items.Add("RCA Audio Input (Left/Right)");
					comboBoxHDMIAudio.Items.Add("SPDIF Optical Input");
					comboBoxHDMIAudio.Items.Add("HDMI");
					// Index 2 is "HDMI" in the list just built.
					comboBoxHDMIAudio.SelectedIndex = 2;
				}
				else
				{
					// Other boards get no HDMI row. NextPage tests checkBoxEnableHDMI.Visible, so
					// hiding it also stops an HDMI channel from being created.
					checkBoxEnableHDMI.Visible = false;
					labelHDMI.Visible = false;
					comboBoxHDMIAudio.Visible = false;
					// These indexes refer to the designer lists "SPDIF", "RCA Back", "RCA Front".
					// Index 2 is RCA Front, which maps to AUX, and index 1 is RCA Back, which maps
					// to RCA. HDMI is hidden in this branch, so its selection is never used.
					comboBoxCompositeAudio.SelectedIndex = 2;
					comboBoxSVideoAudio.SelectedIndex = 2;
					comboBoxComponentAudio.SelectedIndex = 1;
					comboBoxHDMIAudio.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Creates one channel for each enabled and visible input, then saves them all in the
		/// analog TV suite before moving on.
		/// </summary>
		public override void NextPage()
		{
			// Preferred numbers default to 1-6, one fixed slot per input, whether or not that
			// input is enabled.
			int country = 0;
			int CompositeEPGNum = 1;
			int SVideoEPGNum = 2;
			int ComponentEPGNum = 3;
			int HDMIEPGNum = 4;
			int Composite2EPGNum = 5;
			int SVideo2EPGNum = 6;

			List<Channel> channels = Channel.GetAllChannels();
			// maxChannel starts at 0. If every existing number is 0 or below and the setting
			// forces the move, the inputs get 1-6, the same as the defaults. For example, with
			// channels numbered 2 and 9, 2 collides, maxChannel ends at 9, and Composite moves to
			// 10.
			int maxChannel = 0;
			bool stickValueFlag = false;
			foreach (Channel channel in channels)
			{
				// If any existing channel already holds 1-4, all external inputs move past the
				// highest number in use.
				if (channel.PreferredNumber == CompositeEPGNum || channel.PreferredNumber == HDMIEPGNum ||
					channel.PreferredNumber == ComponentEPGNum || channel.PreferredNumber == SVideoEPGNum)
				{
					stickValueFlag = true;
				}
				if (channel.PreferredNumber > maxChannel)
				{
					maxChannel = channel.PreferredNumber;
				}
			}
			// "false" is the fallback, so a missing setting keeps the default slots unless a
			// collision was found above.
			string sAtEnd = SystemSettings.GetInstance().GetSetting("/Settings/StickExternalsAtEnd", "false");
			// The comparison is exact and case-sensitive, so "True" does not count.
			if (sAtEnd == "true")
			{
				stickValueFlag = true;
			}

			// For example, with a highest existing number of 42, Composite gets 43 and S-Video 2
			// gets 48. Disabled inputs still use their slot, which leaves gaps. With no channels,
			// the defaults 1-6 apply.
			if (stickValueFlag && channels.Count > 0)
			{
				CompositeEPGNum = maxChannel + 1;
				SVideoEPGNum = maxChannel + 2;
				ComponentEPGNum = maxChannel + 3;
				HDMIEPGNum = maxChannel + 4;
				Composite2EPGNum = maxChannel + 5;
				SVideo2EPGNum = maxChannel + 6;
			}

			// Every channel created below is collected on this one suite object.
			ChannelSuite suite = ChannelSuite.GetSuiteAnalogTV();
			// Each input block follows the same order: build the channel, set AudioInput from its
			// combo's text, possibly switch ServiceType, save it against the board, then add it to
			// the suite.
			if (checkBoxEnableComposite.Checked && checkBoxEnableComposite.Visible) 
			{
				Channel channel = new Channel();
				channel.SourceType = "Composite";
				channel.PreferredNumber = CompositeEPGNum;
				channel.PreferredName = "Composite";
				channel.ChannelNumber = 0;
				channel.Description = "Composite";
				channel.Country = country;
				channel.BroadcastSource = 0;
				// ANALOG_TV is the default. It is replaced below by MULTIMEDIA when FriendlyName
				// matches one of the listed names.
				channel.ServiceType = (int)(ServiceType.ANALOG_TV);
				channel.AudioInput = GetAudioIndex(comboBoxCompositeAudio);
				// "Colossus" also matches "Colossus2", so all the board names handled specially in
				// the Load handler get MULTIMEDIA, and other boards keep ANALOG_TV.
				if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
				{
					channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
				}

				channel.Save(this.board);
				suite.Channels.Add(channel);
			}

			if (checkBoxEnableSVideo.Checked && checkBoxEnableComposite.Visible) 
			{
				Channel channel = new Channel();
				channel.SourceType = "S-Video";
				channel.PreferredNumber = SVideoEPGNum;
				channel.PreferredName = "S-Video";
				channel.ChannelNumber = 0;
				channel.Description = "S-Video";
				channel.Country = country;
				channel.BroadcastSource = 0;
				channel.ServiceType = (int)(ServiceType.ANALOG_TV);
				channel.AudioInput = GetAudioIndex(comboBoxSVideoAudio);
				if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
				{
					channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
				}

				channel.Save(this.board);
				suite.Channels.Add(channel);
			}

			// The Component checkbox starts checked, so in every mode but PC mode a Component
			// channel is created unless the user unchecks it.
			if (checkBoxEnableComponent.Checked && checkBoxEnableComponent.Visible)
			{ 
				Channel channel = new Channel();
				channel.SourceType = "Component";
				channel.PreferredNumber = ComponentEPGNum;
				channel.PreferredName = "Component";
				channel.ChannelNumber = 0;
				channel.Description = "Component";
				channel.Country = country;
				channel.BroadcastSource = 0;
				channel.ServiceType = (int)(ServiceType.ANALOG_TV);
				channel.AudioInput = GetAudioIndex(comboBoxComponentAudio);
				if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
				{
					channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
				}

				channel.Save(this.board);
				suite.Channels.Add(channel);
			}

			// The HDMI row stays visible only for the HD PVR 2 group and Colossus boards, so only
			// they can get an HDMI channel here.
			if (checkBoxEnableHDMI.Checked && checkBoxEnableHDMI.Visible)
			{
				Channel channel = new Channel();
				channel.SourceType = "HDMI";
				channel.PreferredNumber = HDMIEPGNum;
				channel.PreferredName = "HDMI";
				channel.ChannelNumber = 0;
				channel.Description = "HDMI";
				channel.Country = country;
				channel.BroadcastSource = 0;
				channel.ServiceType = (int)(ServiceType.ANALOG_TV);
				channel.AudioInput = GetAudioIndex(comboBoxHDMIAudio);
				if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
				{
					channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
				}

				channel.Save(this.board);
				suite.Channels.Add(channel);
			}
			
			// The second set is gated by Checked states alone. Both of its enable boxes start
			// checked, so ticking the extra-inputs box creates both channels unless the user
			// unchecks them.
			if (checkBoxExtraInputs.Checked)
			{
				if (checkBoxEnableComposite2.Checked)
				{
					Channel channel = new Channel();
					channel.SourceType = "Composite";
					// PreferredName "Composite 2" and BroadcastSource 1 tell this channel apart
					// from the first Composite channel, which shares its SourceType and
					// Description.
					channel.PreferredNumber = Composite2EPGNum;
					channel.PreferredName = "Composite 2";
					channel.ChannelNumber = 0;
					channel.Description = "Composite";
					channel.Country = country;
					// BroadcastSource 1 marks the second input set; the first set uses 0.
					channel.BroadcastSource = 1;
					channel.ServiceType = (int)(ServiceType.ANALOG_TV);
					channel.AudioInput = GetAudioIndex(comboBoxComposite2Audio);
					if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
					{
						channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
					}

					channel.Save(this.board);
					suite.Channels.Add(channel);
				}
				if (checkBoxEnableSVideo2.Checked)
				{
					Channel channel = new Channel();
					channel.SourceType = "S-Video";
					channel.PreferredNumber = SVideo2EPGNum;
					channel.PreferredName = "S-Video 2";
					channel.ChannelNumber = 0;
					channel.Description = "S-Video";
					channel.Country = country;
					channel.BroadcastSource = 1;
					channel.ServiceType = (int)(ServiceType.ANALOG_TV);
					channel.AudioInput = GetAudioIndex(comboBoxSVideo2Audio);
					if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
					{
						channel.ServiceType = (int)(ServiceType.MULTIMEDIA);
					}

					channel.Save(this.board);
					suite.Channels.Add(channel);
				}
			}
			List<ChannelSuite> updatedSuites = new List<ChannelSuite>();
			updatedSuites.Add(suite);
			// The suite is saved once, after every new channel has been added to it.
			ChannelSuite.SaveSuites(updatedSuites, false);

			// Runs only after every channel and the suite have been saved. If any save throws, the
			// wizard does not advance.
			base.NextPage();
		}

		private void checkBox2_CheckedChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Shows or hides the second input set. If no audio item is selected yet, the first one is
		/// chosen so GetAudioIndex reads RCA. An earlier choice is kept when the box is checked
		/// again.
		/// </summary>
		private void checkBoxExtraInputs_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxExtraInputs.Checked)
			{
				labelComposite2.Visible = true;
				checkBoxEnableComposite2.Visible = true;
				comboBoxComposite2Audio.Visible = true;
				if (comboBoxComposite2Audio.SelectedIndex == -1)
				{
					comboBoxComposite2Audio.SelectedIndex = 0;
				}

				
				labelSVideo2.Visible = true;
				checkBoxEnableSVideo2.Visible = true;
				comboBoxSVideo2Audio.Visible = true;
				if (comboBoxSVideo2Audio.SelectedIndex == -1)
				{
					comboBoxSVideo2Audio.SelectedIndex = 0;
				}
			}
			else
			{
				// Hiding leaves the Checked state of the second-set boxes as it is. NextPage
				// ignores them anyway while checkBoxExtraInputs is unchecked.
				labelComposite2.Visible = false;
				checkBoxEnableComposite2.Visible = false;
				comboBoxComposite2Audio.Visible = false;

				labelSVideo2.Visible = false;
				checkBoxEnableSVideo2.Visible = false;
				comboBoxSVideo2Audio.Visible = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit Dispose, not from a finalizer, and only
			// when it was set. The base class then disposes the child controls.
			if (disposing && (components != null))
			{
				components.Dispose(); 
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wires the Load and CheckedChanged events. The first-set audio
		/// lists start with "SPDIF", "RCA Back" and "RCA Front", which the Load handler either
		/// keeps by index (other boards) or replaces. The second-set rows and the extra-inputs
		/// checkbox start hidden, and every enable checkbox starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBoxSVideo2Audio = new System.Windows.Forms.ComboBox();
			this.comboBoxComposite2Audio = new System.Windows.Forms.ComboBox();
			this.checkBoxEnableSVideo2 = new System.Windows.Forms.CheckBox();
			this.checkBoxEnableComposite2 = new System.Windows.Forms.CheckBox();
			this.labelSVideo2 = new System.Windows.Forms.Label();
			this.labelComposite2 = new System.Windows.Forms.Label();
			this.checkBoxExtraInputs = new System.Windows.Forms.CheckBox();
			this.comboBoxHDMIAudio = new System.Windows.Forms.ComboBox();
			this.checkBoxEnableHDMI = new System.Windows.Forms.CheckBox();
			this.labelHDMI = new System.Windows.Forms.Label();
			this.comboBoxComponentAudio = new System.Windows.Forms.ComboBox();
			this.checkBoxEnableComponent = new System.Windows.Forms.CheckBox();
			this.labelComponent = new System.Windows.Forms.Label();
			this.comboBoxSVideoAudio = new System.Windows.Forms.ComboBox();
			this.comboBoxCompositeAudio = new System.Windows.Forms.ComboBox();
			this.checkBoxEnableSVideo = new System.Windows.Forms.CheckBox();
			this.checkBoxEnableComposite = new System.Windows.Forms.CheckBox();
			this.labelSVideo = new System.Windows.Forms.Label();
			this.labelComposite = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comboBoxSVideo2Audio
			// 
			this.comboBoxSVideo2Audio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSVideo2Audio.FormattingEnabled = true;
			this.comboBoxSVideo2Audio.Items.AddRange(new object[] {
            "RCA Audio Input (Left/Right)",
            "SPDIF Optical Input"});
			this.comboBoxSVideo2Audio.Location = new System.Drawing.Point(181, 202);
			this.comboBoxSVideo2Audio.Name = "comboBoxSVideo2Audio";
			this.comboBoxSVideo2Audio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxSVideo2Audio.TabIndex = 47;
			this.comboBoxSVideo2Audio.Visible = false;
			// 
			// comboBoxComposite2Audio
			// 
			this.comboBoxComposite2Audio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxComposite2Audio.FormattingEnabled = true;
			this.comboBoxComposite2Audio.Items.AddRange(new object[] {
            "RCA Audio Input (Left/Right)",
            "SPDIF Optical Input"});
			this.comboBoxComposite2Audio.Location = new System.Drawing.Point(181, 178);
			this.comboBoxComposite2Audio.Name = "comboBoxComposite2Audio";
			this.comboBoxComposite2Audio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxComposite2Audio.TabIndex = 46;
			this.comboBoxComposite2Audio.Visible = false;
			// 
			// checkBoxEnableSVideo2
			// 
			this.checkBoxEnableSVideo2.AutoSize = true;
			this.checkBoxEnableSVideo2.Checked = true;
			this.checkBoxEnableSVideo2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableSVideo2.Location = new System.Drawing.Point(160, 206);
			this.checkBoxEnableSVideo2.Name = "checkBoxEnableSVideo2";
			this.checkBoxEnableSVideo2.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableSVideo2.TabIndex = 45;
			this.checkBoxEnableSVideo2.UseVisualStyleBackColor = true;
			this.checkBoxEnableSVideo2.Visible = false;
			// 
			// checkBoxEnableComposite2
			// 
			this.checkBoxEnableComposite2.AutoSize = true;
			this.checkBoxEnableComposite2.Checked = true;
			this.checkBoxEnableComposite2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableComposite2.Location = new System.Drawing.Point(160, 182);
			this.checkBoxEnableComposite2.Name = "checkBoxEnableComposite2";
			this.checkBoxEnableComposite2.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableComposite2.TabIndex = 44;
			this.checkBoxEnableComposite2.UseVisualStyleBackColor = true;
			this.checkBoxEnableComposite2.Visible = false;
			// 
			// labelSVideo2
			// 
			this.labelSVideo2.AutoSize = true;
			this.labelSVideo2.Location = new System.Drawing.Point(78, 206);
			this.labelSVideo2.Name = "labelSVideo2";
			this.labelSVideo2.Size = new System.Drawing.Size(56, 13);
			this.labelSVideo2.TabIndex = 43;
			this.labelSVideo2.Text = "S-Video 2:";
			this.labelSVideo2.Visible = false;
			// 
			// labelComposite2
			// 
			this.labelComposite2.AutoSize = true;
			this.labelComposite2.Location = new System.Drawing.Point(78, 182);
			this.labelComposite2.Name = "labelComposite2";
			this.labelComposite2.Size = new System.Drawing.Size(68, 13);
			this.labelComposite2.TabIndex = 42;
			this.labelComposite2.Text = "Composite 2:";
			this.labelComposite2.Visible = false;
			// 
			// checkBoxExtraInputs
			// 
			this.checkBoxExtraInputs.AutoSize = true;
			this.checkBoxExtraInputs.Location = new System.Drawing.Point(160, 157);
			this.checkBoxExtraInputs.Name = "checkBoxExtraInputs";
			this.checkBoxExtraInputs.Size = new System.Drawing.Size(132, 17);
			this.checkBoxExtraInputs.TabIndex = 36;
			this.checkBoxExtraInputs.Text = "A/V cable set installed";
			this.checkBoxExtraInputs.UseVisualStyleBackColor = true;
			this.checkBoxExtraInputs.Visible = false;
			this.checkBoxExtraInputs.CheckedChanged += new System.EventHandler(this.checkBoxExtraInputs_CheckedChanged);
			// 
			// comboBoxHDMIAudio
			// 
			this.comboBoxHDMIAudio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxHDMIAudio.FormattingEnabled = true;
			this.comboBoxHDMIAudio.Items.AddRange(new object[] {
            "SPDIF",
            "RCA Back",
            "RCA Front"});
			this.comboBoxHDMIAudio.Location = new System.Drawing.Point(181, 117);
			this.comboBoxHDMIAudio.Name = "comboBoxHDMIAudio";
			this.comboBoxHDMIAudio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxHDMIAudio.TabIndex = 34;
			// 
			// checkBoxEnableHDMI
			// 
			this.checkBoxEnableHDMI.AutoSize = true;
			this.checkBoxEnableHDMI.Checked = true;
			this.checkBoxEnableHDMI.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableHDMI.Location = new System.Drawing.Point(160, 120);
			this.checkBoxEnableHDMI.Name = "checkBoxEnableHDMI";
			this.checkBoxEnableHDMI.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableHDMI.TabIndex = 33;
			this.checkBoxEnableHDMI.UseVisualStyleBackColor = true;
			this.checkBoxEnableHDMI.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			// 
			// labelHDMI
			// 
			this.labelHDMI.AutoSize = true;
			this.labelHDMI.Location = new System.Drawing.Point(78, 120);
			this.labelHDMI.Name = "labelHDMI";
			this.labelHDMI.Size = new System.Drawing.Size(38, 13);
			this.labelHDMI.TabIndex = 32;
			this.labelHDMI.Text = "HDMI:";
			// 
			// comboBoxComponentAudio
			// 
			this.comboBoxComponentAudio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxComponentAudio.FormattingEnabled = true;
			this.comboBoxComponentAudio.Items.AddRange(new object[] {
            "SPDIF",
            "RCA Back",
            "RCA Front"});
			this.comboBoxComponentAudio.Location = new System.Drawing.Point(181, 90);
			this.comboBoxComponentAudio.Name = "comboBoxComponentAudio";
			this.comboBoxComponentAudio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxComponentAudio.TabIndex = 31;
			// 
			// checkBoxEnableComponent
			// 
			this.checkBoxEnableComponent.AutoSize = true;
			this.checkBoxEnableComponent.Checked = true;
			this.checkBoxEnableComponent.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableComponent.Location = new System.Drawing.Point(160, 93);
			this.checkBoxEnableComponent.Name = "checkBoxEnableComponent";
			this.checkBoxEnableComponent.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableComponent.TabIndex = 30;
			this.checkBoxEnableComponent.UseVisualStyleBackColor = true;
			// 
			// labelComponent
			// 
			this.labelComponent.AutoSize = true;
			this.labelComponent.Location = new System.Drawing.Point(78, 93);
			this.labelComponent.Name = "labelComponent";
			this.labelComponent.Size = new System.Drawing.Size(64, 13);
			this.labelComponent.TabIndex = 29;
			this.labelComponent.Text = "Component:";
			// 
			// comboBoxSVideoAudio
			// 
			this.comboBoxSVideoAudio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSVideoAudio.FormattingEnabled = true;
			this.comboBoxSVideoAudio.Items.AddRange(new object[] {
            "SPDIF",
            "RCA Back",
            "RCA Front"});
			this.comboBoxSVideoAudio.Location = new System.Drawing.Point(181, 63);
			this.comboBoxSVideoAudio.Name = "comboBoxSVideoAudio";
			this.comboBoxSVideoAudio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxSVideoAudio.TabIndex = 28;
			// 
			// comboBoxCompositeAudio
			// 
			this.comboBoxCompositeAudio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCompositeAudio.FormattingEnabled = true;
			this.comboBoxCompositeAudio.Items.AddRange(new object[] {
            "SPDIF",
            "RCA Back",
            "RCA Front"});
			this.comboBoxCompositeAudio.Location = new System.Drawing.Point(181, 37);
			this.comboBoxCompositeAudio.Name = "comboBoxCompositeAudio";
			this.comboBoxCompositeAudio.Size = new System.Drawing.Size(163, 21);
			this.comboBoxCompositeAudio.TabIndex = 27;
			// 
			// checkBoxEnableSVideo
			// 
			this.checkBoxEnableSVideo.AutoSize = true;
			this.checkBoxEnableSVideo.Checked = true;
			this.checkBoxEnableSVideo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableSVideo.Location = new System.Drawing.Point(160, 66);
			this.checkBoxEnableSVideo.Name = "checkBoxEnableSVideo";
			this.checkBoxEnableSVideo.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableSVideo.TabIndex = 26;
			this.checkBoxEnableSVideo.UseVisualStyleBackColor = true;
			// 
			// checkBoxEnableComposite
			// 
			this.checkBoxEnableComposite.AutoSize = true;
			this.checkBoxEnableComposite.Checked = true;
			this.checkBoxEnableComposite.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxEnableComposite.Location = new System.Drawing.Point(160, 41);
			this.checkBoxEnableComposite.Name = "checkBoxEnableComposite";
			this.checkBoxEnableComposite.Size = new System.Drawing.Size(15, 14);
			this.checkBoxEnableComposite.TabIndex = 25;
			this.checkBoxEnableComposite.UseVisualStyleBackColor = true;
			// 
			// labelSVideo
			// 
			this.labelSVideo.AutoSize = true;
			this.labelSVideo.Location = new System.Drawing.Point(78, 66);
			this.labelSVideo.Name = "labelSVideo";
			this.labelSVideo.Size = new System.Drawing.Size(47, 13);
			this.labelSVideo.TabIndex = 24;
			this.labelSVideo.Text = "S-Video:";
			// 
			// labelComposite
			// 
			this.labelComposite.AutoSize = true;
			this.labelComposite.Location = new System.Drawing.Point(78, 42);
			this.labelComposite.Name = "labelComposite";
			this.labelComposite.Size = new System.Drawing.Size(59, 13);
			this.labelComposite.TabIndex = 23;
			this.labelComposite.Text = "Composite:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(396, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please select the video inputs you\'d like to enable, and the associated audio inp" +
    "ut:";
			// 
			// AnalogHDPVRExternalInputsPage1
			// 
			this.Controls.Add(this.comboBoxSVideo2Audio);
			this.Controls.Add(this.comboBoxComposite2Audio);
			this.Controls.Add(this.checkBoxEnableSVideo2);
			this.Controls.Add(this.checkBoxEnableComposite2);
			this.Controls.Add(this.labelSVideo2);
			this.Controls.Add(this.labelComposite2);
			this.Controls.Add(this.checkBoxExtraInputs);
			this.Controls.Add(this.comboBoxHDMIAudio);
			this.Controls.Add(this.checkBoxEnableHDMI);
			this.Controls.Add(this.labelHDMI);
			this.Controls.Add(this.comboBoxComponentAudio);
			this.Controls.Add(this.checkBoxEnableComponent);
			this.Controls.Add(this.labelComponent);
			this.Controls.Add(this.comboBoxSVideoAudio);
			this.Controls.Add(this.comboBoxCompositeAudio);
			this.Controls.Add(this.checkBoxEnableSVideo);
			this.Controls.Add(this.checkBoxEnableComposite);
			this.Controls.Add(this.labelSVideo);
			this.Controls.Add(this.labelComposite);
			this.Controls.Add(this.label1);
			this.Name = "AnalogHDPVRExternalInputsPage1";
			this.Size = new System.Drawing.Size(413, 265);
			this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
