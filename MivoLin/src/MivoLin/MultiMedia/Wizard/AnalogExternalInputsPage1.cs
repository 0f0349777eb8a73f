/*
 * Runs a wizard page where the user picks a country and the analog external inputs to enable, each
 * with a video format, and then stores the enabled inputs as channels. The inputs are composite,
 * S-Video, component, and a second composite and S-Video pair from an A/V cable set. On load it
 * fills and preselects the controls. The country comes from system settings, the formats first
 * from that country, and then from the tuner format listed for the board in GenUSB.ini or
 * GenPCI.ini. NextPage numbers the checked inputs, saves each with the board, and saves the analog
 * TV suite once. The combo item order, the index switch in the Load handler and the keys of
 * tunerFormats must stay in step.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using SetupTv;
using SetupTv.Sections;
using TvLibrary;
using TvLibrary.Log;
using TvEngine;
using TvEngine.Events;
using TvControl;
using TvDatabase;
using TvLibrary.Interfaces;
using TvLibrary.Implementations;
using Org.Mentalis.Files;


namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// The board passed in goes to WizardPage; the board field, languageServices,
  /// RecursivelyTranslate and the base NextPage used below all come from that base class.
  /// </summary>
  public class AnalogExternalInputsPage1 : MivoLin.MultiMedia.Wizard.WizardPage
	{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxCountry;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.CheckBox checkBoxEnableComposite;
    private System.Windows.Forms.CheckBox checkBoxEnableSVideo;
    private System.Windows.Forms.ComboBox comboBoxCompositeFormat;
    private System.Windows.Forms.ComboBox comboBoxSVideoFormat;
    private System.Windows.Forms.ComboBox comboBoxComponentFormat;
    private System.Windows.Forms.CheckBox checkBoxEnableComponent;
    private System.Windows.Forms.Label labelComponentLabel;
    /// <summary>
    /// Unchecked by default in the designer. Its state decides three things: whether the Composite
    /// 2 and S-Video 2 rows are shown, whether their default numbers count in the clash check, and
    /// whether those two channels are saved.
    /// </summary>
    private CheckBox checkBoxExtraInputs;
    private ComboBox comboBoxSVideo2Format;
    private ComboBox comboBoxComposite2Format;
    private CheckBox checkBoxEnableSVideo2;
    private CheckBox checkBoxEnableComposite2;
    private Label labelSVideo2;
    private Label labelComposite2;

    /// <summary>
    /// Keyed by the country names listed in comboBoxCountry; NextPage looks up comboBoxCountry.Text
    /// here, and the Load handler fills the list from these same keys.
    /// </summary>
    private Dictionary<string, int> countryCodes = new Dictionary<string,int>();
    /// <summary>
    /// Maps format combo text to the AnalogVideoStandard value stored as Channel.VideoFormat.
    /// NextPage indexes it with the combo text, so every item string in InitializeComponent needs a
    /// key here or the lookup throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, int> tunerFormats = new Dictionary<string, int>();

    public AnalogExternalInputsPage1(MivoLin.Core.Board board)
      :base(board)
    {
      countryCodes = CountryCodes.GetInstance().GetCountryCodes();
      tunerFormats["AUTO"] = (int)AnalogVideoStandard.None;
      tunerFormats["NTSC"] = (int)AnalogVideoStandard.NTSC_M;
      tunerFormats["NTSC_Japan"] = (int)AnalogVideoStandard.NTSC_M_J;
      tunerFormats["NTSC_433"] = (int)AnalogVideoStandard.NTSC_M_433;
      tunerFormats["PAL"] = (int)AnalogVideoStandard.PAL_B;
      tunerFormats["PAL_M"] = (int)AnalogVideoStandard.PAL_M;
      tunerFormats["PAL_N"] = (int)AnalogVideoStandard.PAL_N;
      tunerFormats["PAL_60"] = (int)AnalogVideoStandard.PAL_60;
      tunerFormats["SECAM"] = (int)AnalogVideoStandard.SECAM_B;

      // The format combos get their items here, so the Load handler, which sets their indices,
      // depends on this having run.
      InitializeComponent();
    }

    public override string GetPageName()
    {
      return "External Inputs Setup";
    }
    /// <summary>
    /// Returns the first nonzero SOURCE_n_TUNER_FORMAT, for n from 1 to 6, in a section whose NAME
    /// equals the board's FriendlyName. GenPCI.ini is read only when GenUSB.ini gives 0, and 0
    /// means nothing was found. Sections keep being scanned, so a later matching section replaces
    /// an earlier result, even with 0.
    /// </summary>
    private int DefaultFormat(MivoLin.Core.Board board)
    {
      int defaultFormat = 0;
      // The first module's path loses its file name and then one folder before "\tvserver" is
      // appended; "X\bin\app.exe" becomes "X\tvserver".
      string strPath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
      strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
      strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
      strPath = strPath + "\\tvserver";

      IniReader reader = new IniReader(strPath + "\\GenUSB.ini");  // Look in GenUSB first
      foreach (string section in reader.GetSectionNames())
      {
        string boardName = reader.ReadString(section, "NAME");
        if (boardName == board.FriendlyName)
        {
          // the board is in this file
          for (int i = 1; i < 7; i++)
          {
            // The break stops at the first nonzero entry, so SOURCE_1 wins over SOURCE_2 when both
            // are set.
            defaultFormat = reader.ReadInteger(section, "SOURCE_" + i + "_TUNER_FORMAT", 0);
            if (defaultFormat != 0)
              break;
          }
        }
      }
      if (defaultFormat == 0)
      {
        reader = new IniReader(strPath + "\\GenPCI.ini");  // Look in GenPCI second
        foreach (string section in reader.GetSectionNames())
        {
          string boardName = reader.ReadString(section, "NAME");
          if (boardName == board.FriendlyName)
          {
            // the board is in this file
            for (int i = 1; i < 7; i++)
            {
              defaultFormat = reader.ReadInteger(section, "SOURCE_" + i + "_TUNER_FORMAT", 0);
              if (defaultFormat != 0)
                break;
            }
          }
        }
      }
      return defaultFormat;
    }
		/// <summary>
		/// The steps run in a fixed order, and later ones override earlier ones: translate,
		/// component row, country, formats by country, formats by ini file, then the cable-set
		/// checkbox.
		/// </summary>
		private void AnalogSTBPage1_Load(object sender, System.EventArgs e)
		{
      RecursivelyTranslate(this);      // Translate controls on this page

      // Only this ModelNo keeps the component row. Elsewhere the row is hidden, unchecked and
      // reset, and NextPage reads its Visible state to choose the numbering and to skip the
      // component channel.
      if (board.ModelNo != 122100)
      {
        labelComponentLabel.Visible = false;
        checkBoxEnableComponent.Visible = false;
        comboBoxComponentFormat.Visible = false;
        checkBoxEnableComponent.Checked = false;
        comboBoxComponentFormat.SelectedIndex = 0;
      }
      // Sorted is set before the items are added, so the list is alphabetical and the index 0
      // fallback below selects the first name in that order.
      comboBoxCountry.Sorted = true;
      foreach (string country in countryCodes.Keys)
					comboBoxCountry.Items.Add(country);

      // preselect your current country 
      string currentCountry = MivoLin.Core.SystemSettings.GetInstance().GetCountryName();
      // If the stored name is not an item, its translation is tried instead. The result stays in
      // currentCountry and also drives the NTSC check further down.
      if (!comboBoxCountry.Items.Contains(currentCountry))
        currentCountry = languageServices.GetTranslation(currentCountry);
      if (comboBoxCountry.Items.Contains(currentCountry))
      {
        // FindString matches a case-insensitive prefix and returns the first match in sorted
        // order.
        comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(currentCountry);   
      }
			else if (currentCountry == "United States")
			{
        comboBoxCountry.SelectedIndex = comboBoxCountry.FindString("USA");
			}
			else
			{
				comboBoxCountry.SelectedIndex = 0;
			}

      // Index 0 is "PAL" in every format combo; this baseline may be overridden by the country and
      // ini steps below.
      comboBoxCompositeFormat.SelectedIndex = 0;
      comboBoxSVideoFormat.SelectedIndex = 0;
      comboBoxComponentFormat.SelectedIndex = 0;
      comboBoxComposite2Format.SelectedIndex = 0;
      comboBoxSVideo2Format.SelectedIndex = 0;

      // preselect NTSC for North American countries
      if (currentCountry == "United States" || currentCountry == "Mexico" || currentCountry == "Canada")
      {
        comboBoxCompositeFormat.SelectedIndex = 1;
        comboBoxSVideoFormat.SelectedIndex = 1;
        comboBoxComponentFormat.SelectedIndex = 1;
        comboBoxComposite2Format.SelectedIndex = 1;
        comboBoxSVideo2Format.SelectedIndex = 1;
      }

      // use the tuner format of the board in GenUSB.ini or GenPCI.ini, if present
      int defaultFormat = DefaultFormat(board);
      if (defaultFormat != 0)
      {
        int format = -1;
        // The indices must follow the item order set in InitializeComponent: 0 PAL, 1 NTSC, 2
        // SECAM, 3 PAL_60, 4 NTSC_433, 5 NTSC_Japan, 6 PAL_M, 7 PAL_N. Any other nonzero standard
        // lands on index 0.
        switch (defaultFormat)
        {
          case (int)AnalogVideoStandard.NTSC_M:
            format = 1;    // NTSC
            break;
          case (int)AnalogVideoStandard.NTSC_M_J:
            format = 5;    // NTSC_Japan
            break;
          case (int)AnalogVideoStandard.NTSC_M_433:
            format = 4;    // NTSC_433
            break;
          case (int)AnalogVideoStandard.PAL_60:
            format = 3;    // PAL_60
            break;
          case (int)AnalogVideoStandard.PAL_M:
            format = 6;    // PAL_M
            break;
          case (int)AnalogVideoStandard.PAL_N:
            format = 7;    // PAL_N
            break;
          case (int)AnalogVideoStandard.SECAM_B:
          case (int)AnalogVideoStandard.SECAM_D:
          case (int)AnalogVideoStandard.SECAM_G:
          case (int)AnalogVideoStandard.SECAM_H:
          case (int)AnalogVideoStandard.SECAM_K:
          case (int)AnalogVideoStandard.SECAM_K1:
          case (int)AnalogVideoStandard.SECAM_L:
          case (int)AnalogVideoStandard.SECAM_L1:
          case (int)AnalogVideoStandard.SECAM_LC:
            format = 2;    // SECAM
            break;
          default:
            format = 0;    // PAL
            break;
        }
        if (format != -1)
        {
          comboBoxCompositeFormat.SelectedIndex = format;
          comboBoxSVideoFormat.SelectedIndex = format;
          comboBoxComponentFormat.SelectedIndex = format;
          comboBoxComposite2Format.SelectedIndex = format;
          comboBoxSVideo2Format.SelectedIndex = format;
        }
      }

      // hide the A/V cable option for boards listed in GenUSB.ini
      string strPath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
      strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
      strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
      strPath = strPath + "\\tvserver";
      string boardName;

      // The file is checked for existence before it is read. A board listed in it loses the
      // cable-set checkbox, which stays unchecked, so the second inputs stay hidden and are never
      // saved.
      if (File.Exists(strPath + "\\GenUSB.ini"))
      {
        IniReader reader = new IniReader(strPath + "\\GenUSB.ini");

        foreach (string Section in reader.GetSectionNames())
        {
          boardName = reader.ReadString(Section, "NAME");
          if (boardName == board.FriendlyName)
          {
            // the board is in this file, 
            checkBoxExtraInputs.Visible = false;
            break;
          }
        }
      }
      // Called directly to match the second-input controls to the checkbox on load, since
      // CheckedChanged fires only when the state changes.
      checkBoxExtraInputs_CheckedChanged(null, null);
		}

		/// <summary>
		/// Turns the page state into channels. comboBoxCountry.Text must be a key of countryCodes,
		/// as the Load handler ensures by filling the list from those keys.
		/// </summary>
		public override void NextPage()
		{  
      Int32 Country = countryCodes[comboBoxCountry.Text];

      // Default preferred numbers follow the panel order 0 to 4; without the component row the
      // cable-set inputs move down to 2 and 3.
      int CompositeEPGNum = 0; 
      int SVideoEPGNum = 1;
      int ComponentEPGNum = 2;
      int Composite2EPGNum = 3;
      int SVideo2EPGNum = 4;

      if (!checkBoxEnableComponent.Visible)
      {
        Composite2EPGNum = 2;
        SVideo2EPGNum = 3;
      }

      // Get the existing channels
			bool hasChannels = false;
      // maxChannel starts at 0, so if no channel has a positive number, inputs moved to the end
      // start at 1.
      Int32 maxChannel = 0;
			List<MivoLin.Core.Channel> allChannels = MivoLin.Core.Channel.GetAllChannels();
      foreach(MivoLin.Core.Channel channel in allChannels)
			{
        // The default numbers of the inputs (those of the A/V cable set only when it is installed)
        // are checked for a clash; any hit moves every new input to the end of the list.
        if ((channel.PreferredNumber == CompositeEPGNum) || (channel.PreferredNumber == SVideoEPGNum) || (channel.PreferredNumber == ComponentEPGNum) ||
          (checkBoxExtraInputs.Checked && ((channel.PreferredNumber == Composite2EPGNum) || (channel.PreferredNumber == SVideo2EPGNum))))
        {
          hasChannels = true;
        }
        if (channel.PreferredNumber > maxChannel)
        {
          maxChannel = channel.PreferredNumber;  // looking for the highest preferred number among the channels
        }
      }

      // optional setting: always place the external inputs after the existing channels
      string sAtEnd = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/StickExternalsAtEnd", "false");
      if (sAtEnd == "true")
      {
        hasChannels = true;
      }

      // A clash or the setting moves every new input past the highest existing number. The
      // defaults are kept only when neither applies.
      if (hasChannels)
      {
        // An empty channel list, reachable here only through the setting, keeps the default
        // numbers.
        if (allChannels.Count > 0)  // place the inputs after the highest existing channel number
        {
          // Numbers are handed out in panel order even to unchecked inputs, so gaps can appear.
          // With maxChannel 10 and all rows visible, Composite gets 11, S-Video 12, Component 13,
          // Composite 2 14 and S-Video 2 15, whichever of them are checked.
          CompositeEPGNum = maxChannel + 1;
          maxChannel++;
          SVideoEPGNum = maxChannel + 1;
          maxChannel++;
          if (checkBoxEnableComponent.Visible)
          {
            ComponentEPGNum = maxChannel + 1;
            maxChannel++;
          }
          if (checkBoxEnableComposite2.Visible)
          {
            Composite2EPGNum = maxChannel + 1;
            maxChannel++;
          }
          if (checkBoxEnableSVideo2.Visible)
          {
            SVideo2EPGNum = maxChannel + 1;
            maxChannel++;
          }
        }
      }

      // save the new channels in the database, based on which have been checked by the user as present
      MivoLin.Core.ChannelSuite suiteAnalog = MivoLin.Core.ChannelSuite.GetSuiteAnalogTV();

      // composite input
      if (checkBoxEnableComposite.Checked)
      {
        // The combo text selects the format, and the name gains that text unless index 0 (PAL) is
        // selected, so NTSC gives "Composite (NTSC)".
        int format = tunerFormats[comboBoxCompositeFormat.Text];
        MivoLin.Core.Channel channel = new MivoLin.Core.Channel();
        channel.SourceType = "Composite";
        channel.PreferredNumber = CompositeEPGNum;
        channel.PreferredName = "Composite";
        channel.ChannelNumber = 0;
        channel.Description = "Composite";
        channel.Country = Country;
        channel.BroadcastSource = 0;
        channel.VideoFormat = format;
        if (comboBoxCompositeFormat.SelectedIndex != 0)
        {
          channel.PreferredName += " (" + comboBoxCompositeFormat.Text + ")";
        }
        // Each channel is saved with the board and then added to the analog suite, which is saved
        // once after all inputs.
        channel.Save(board);
        suiteAnalog.Channels.Add(channel);
      }

      // S-Video input
      if (checkBoxEnableSVideo.Checked)
      {
        int format = tunerFormats[comboBoxSVideoFormat.Text];
        MivoLin.Core.Channel channel = new MivoLin.Core.Channel();
        channel.SourceType = "S-Video";
        channel.PreferredNumber = SVideoEPGNum;
        channel.PreferredName = "S-Video";
        channel.ChannelNumber = 0;
        channel.Description = "S-Video";
        channel.Country = Country;
        channel.BroadcastSource = 0;
        channel.VideoFormat = format;
        if (comboBoxSVideoFormat.SelectedIndex != 0)
        {
          channel.PreferredName += " (" + comboBoxSVideoFormat.Text + ")";
        }
        channel.Save(board);
        suiteAnalog.Channels.Add(channel);
      }

      // component input
      if (checkBoxEnableComponent.Visible && checkBoxEnableComponent.Checked)
      {
        int format = tunerFormats[comboBoxComponentFormat.Text];
        MivoLin.Core.Channel channel = new MivoLin.Core.Channel();
        channel.SourceType = "Composite";
        channel.PreferredNumber = ComponentEPGNum;
        channel.PreferredName = "Component";
        channel.ChannelNumber = 0;
        channel.Description = "Component";
        channel.Country = Country;
        channel.BroadcastSource = 0;
        channel.VideoFormat = format;
        if (comboBoxComponentFormat.SelectedIndex != 0)
        {
          channel.PreferredName += " (" + comboBoxComponentFormat.Text + ")";
        }
        channel.Save(board);
        suiteAnalog.Channels.Add(channel);
      }

      // inputs of the A/V cable set
      if (checkBoxExtraInputs.Checked)
      {
        if (checkBoxEnableComposite2.Checked)
        {
          int format = tunerFormats[comboBoxComposite2Format.Text];
          MivoLin.Core.Channel channel = new MivoLin.Core.Channel();
          channel.SourceType = "Composite";
          channel.PreferredNumber = Composite2EPGNum;
          channel.PreferredName = "Composite 2";
          channel.ChannelNumber = 0;
          channel.Description = "Composite";
          channel.Country = Country;
          channel.BroadcastSource = 1;
          channel.VideoFormat = format;
          if (comboBoxComposite2Format.SelectedIndex != 0)
          {
            channel.PreferredName += " (" + comboBoxComposite2Format.Text + ")";
          }
          channel.Save(board);
          suiteAnalog.Channels.Add(channel);
        }

        if (checkBoxEnableSVideo2.Checked)
        {
          int format = tunerFormats[comboBoxSVideo2Format.Text];
          MivoLin.Core.Channel channel = new MivoLin.Core.Channel();
          channel.SourceType = "S-Video";
          channel.PreferredNumber = SVideo2EPGNum;
          channel.PreferredName = "S-Video 2";
          channel.ChannelNumber = 0;
          channel.Description = "S-Video";
          channel.Country = Country;
          channel.BroadcastSource = 1;
          channel.VideoFormat = format;
          if (comboBoxSVideo2Format.SelectedIndex != 0)
          {
            channel.PreferredName += " (" + comboBoxSVideo2Format.Text + ")";
          }
          channel.Save(board);
          suiteAnalog.Channels.Add(channel);
        }
      }
      // Saves only the analog suite, once every chosen channel has been added, before the base
      // class moves the wizard on.
      MivoLin.Core.ChannelSuite.SaveSuites(new List<MivoLin.Core.ChannelSuite>() { suiteAnalog }, false);
      base.NextPage();
    }

    /// <summary>
    /// Shows or hides the label, checkbox and format combo of both cable-set inputs together. Their
    /// Checked states are left as they are, so each inner checkbox keeps its value while hidden.
    /// </summary>
    private void checkBoxExtraInputs_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBoxExtraInputs.Checked)
      {
        labelComposite2.Visible = true;
        checkBoxEnableComposite2.Visible = true;
        comboBoxComposite2Format.Visible = true;
        labelSVideo2.Visible = true;
        checkBoxEnableSVideo2.Visible = true;
        comboBoxSVideo2Format.Visible = true;
      }
      else
      {
        labelComposite2.Visible = false;
        checkBoxEnableComposite2.Visible = false;
        comboBoxComposite2Format.Visible = false;
        labelSVideo2.Visible = false;
        checkBoxEnableSVideo2.Visible = false;
        comboBoxSVideo2Format.Visible = false;
      }
    }

    /// <summary>
    /// The container is disposed only on explicit disposal and when it exists; base.Dispose runs in
    /// every case.
    /// </summary>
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
      this.comboBoxCountry = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.checkBoxEnableComposite = new System.Windows.Forms.CheckBox();
      this.checkBoxEnableSVideo = new System.Windows.Forms.CheckBox();
      this.comboBoxCompositeFormat = new System.Windows.Forms.ComboBox();
      this.comboBoxSVideoFormat = new System.Windows.Forms.ComboBox();
      this.comboBoxComponentFormat = new System.Windows.Forms.ComboBox();
      this.checkBoxEnableComponent = new System.Windows.Forms.CheckBox();
      this.labelComponentLabel = new System.Windows.Forms.Label();
      this.checkBoxExtraInputs = new System.Windows.Forms.CheckBox();
      this.comboBoxSVideo2Format = new System.Windows.Forms.ComboBox();
      this.comboBoxComposite2Format = new System.Windows.Forms.ComboBox();
      this.checkBoxEnableSVideo2 = new System.Windows.Forms.CheckBox();
      this.checkBoxEnableComposite2 = new System.Windows.Forms.CheckBox();
      this.labelSVideo2 = new System.Windows.Forms.Label();
      this.labelComposite2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(254, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Please select your country, and the inputs to enable.";
      // 
      // comboBoxCountry
      // 
      this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxCountry.FormattingEnabled = true;
      this.comboBoxCountry.Location = new System.Drawing.Point(160, 37);
      this.comboBoxCountry.Name = "comboBoxCountry";
      this.comboBoxCountry.Size = new System.Drawing.Size(165, 21);
      this.comboBoxCountry.TabIndex = 15;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(78, 40);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(46, 13);
      this.label2.TabIndex = 14;
      this.label2.Text = "Country:";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(78, 81);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(59, 13);
      this.label4.TabIndex = 23;
      this.label4.Text = "Composite:";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(78, 105);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(47, 13);
      this.label5.TabIndex = 24;
      this.label5.Text = "S-Video:";
      // 
      // checkBoxEnableComposite
      // 
      this.checkBoxEnableComposite.AutoSize = true;
      this.checkBoxEnableComposite.Checked = true;
      this.checkBoxEnableComposite.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxEnableComposite.Location = new System.Drawing.Point(160, 80);
      this.checkBoxEnableComposite.Name = "checkBoxEnableComposite";
      this.checkBoxEnableComposite.Size = new System.Drawing.Size(15, 14);
      this.checkBoxEnableComposite.TabIndex = 25;
      this.checkBoxEnableComposite.UseVisualStyleBackColor = true;
      // 
      // checkBoxEnableSVideo
      // 
      this.checkBoxEnableSVideo.AutoSize = true;
      this.checkBoxEnableSVideo.Checked = true;
      this.checkBoxEnableSVideo.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxEnableSVideo.Location = new System.Drawing.Point(160, 104);
      this.checkBoxEnableSVideo.Name = "checkBoxEnableSVideo";
      this.checkBoxEnableSVideo.Size = new System.Drawing.Size(15, 14);
      this.checkBoxEnableSVideo.TabIndex = 26;
      this.checkBoxEnableSVideo.UseVisualStyleBackColor = true;
      // 
      // comboBoxCompositeFormat
      // 
      this.comboBoxCompositeFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxCompositeFormat.FormattingEnabled = true;
      this.comboBoxCompositeFormat.Items.AddRange(new object[] {
            "PAL",
            "NTSC",
            "SECAM",
            "PAL_60",
            "NTSC_433",
            "NTSC_Japan",
            "PAL_M",
            "PAL_N"});
      this.comboBoxCompositeFormat.Location = new System.Drawing.Point(181, 77);
      this.comboBoxCompositeFormat.Name = "comboBoxCompositeFormat";
      this.comboBoxCompositeFormat.Size = new System.Drawing.Size(97, 21);
      this.comboBoxCompositeFormat.TabIndex = 27;
      // 
      // comboBoxSVideoFormat
      // 
      this.comboBoxSVideoFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSVideoFormat.FormattingEnabled = true;
      this.comboBoxSVideoFormat.Items.AddRange(new object[] {
            "PAL",
            "NTSC",
            "SECAM",
            "PAL_60",
            "NTSC_433",
            "NTSC_Japan",
            "PAL_M",
            "PAL_N"});
      this.comboBoxSVideoFormat.Location = new System.Drawing.Point(181, 101);
      this.comboBoxSVideoFormat.Name = "comboBoxSVideoFormat";
      this.comboBoxSVideoFormat.Size = new System.Drawing.Size(97, 21);
      this.comboBoxSVideoFormat.TabIndex = 28;
      // 
      // comboBoxComponentFormat
      // 
      this.comboBoxComponentFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxComponentFormat.FormattingEnabled = true;
      this.comboBoxComponentFormat.Items.AddRange(new object[] {
            "PAL",
            "NTSC",
            "SECAM",
            "PAL_60",
            "NTSC_433",
            "NTSC_Japan",
            "PAL_M",
            "PAL_N"});
      this.comboBoxComponentFormat.Location = new System.Drawing.Point(181, 126);
      this.comboBoxComponentFormat.Name = "comboBoxComponentFormat";
      this.comboBoxComponentFormat.Size = new System.Drawing.Size(97, 21);
      this.comboBoxComponentFormat.TabIndex = 34;
      // 
      // checkBoxEnableComponent
      // 
      this.checkBoxEnableComponent.AutoSize = true;
      this.checkBoxEnableComponent.Checked = true;
      this.checkBoxEnableComponent.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxEnableComponent.Location = new System.Drawing.Point(160, 129);
      this.checkBoxEnableComponent.Name = "checkBoxEnableComponent";
      this.checkBoxEnableComponent.Size = new System.Drawing.Size(15, 14);
      this.checkBoxEnableComponent.TabIndex = 33;
      this.checkBoxEnableComponent.UseVisualStyleBackColor = true;
      // 
      // labelComponentLabel
      // 
      this.labelComponentLabel.AutoSize = true;
      this.labelComponentLabel.Location = new System.Drawing.Point(78, 129);
      this.labelComponentLabel.Name = "labelComponentLabel";
      this.labelComponentLabel.Size = new System.Drawing.Size(64, 13);
      this.labelComponentLabel.TabIndex = 32;
      this.labelComponentLabel.Text = "Component:";
      // 
      // checkBoxExtraInputs
      // 
      this.checkBoxExtraInputs.AutoSize = true;
      this.checkBoxExtraInputs.Location = new System.Drawing.Point(160, 162);
      this.checkBoxExtraInputs.Name = "checkBoxExtraInputs";
      this.checkBoxExtraInputs.Size = new System.Drawing.Size(132, 17);
      this.checkBoxExtraInputs.TabIndex = 35;
      this.checkBoxExtraInputs.Text = "A/V cable set installed";
      this.checkBoxExtraInputs.UseVisualStyleBackColor = true;
      this.checkBoxExtraInputs.CheckedChanged += new System.EventHandler(this.checkBoxExtraInputs_CheckedChanged);
      // 
      // comboBoxSVideo2Format
      // 
      this.comboBoxSVideo2Format.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSVideo2Format.FormattingEnabled = true;
      this.comboBoxSVideo2Format.Items.AddRange(new object[] {
            "PAL",
            "NTSC",
            "SECAM",
            "PAL_60",
            "NTSC_433",
            "NTSC_Japan",
            "PAL_M",
            "PAL_N"});
      this.comboBoxSVideo2Format.Location = new System.Drawing.Point(181, 209);
      this.comboBoxSVideo2Format.Name = "comboBoxSVideo2Format";
      this.comboBoxSVideo2Format.Size = new System.Drawing.Size(97, 21);
      this.comboBoxSVideo2Format.TabIndex = 41;
      this.comboBoxSVideo2Format.Visible = false;
      // 
      // comboBoxComposite2Format
      // 
      this.comboBoxComposite2Format.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxComposite2Format.FormattingEnabled = true;
      this.comboBoxComposite2Format.Items.AddRange(new object[] {
            "PAL",
            "NTSC",
            "SECAM",
            "PAL_60",
            "NTSC_433",
            "NTSC_Japan",
            "PAL_M",
            "PAL_N"});
      this.comboBoxComposite2Format.Location = new System.Drawing.Point(181, 185);
      this.comboBoxComposite2Format.Name = "comboBoxComposite2Format";
      this.comboBoxComposite2Format.Size = new System.Drawing.Size(97, 21);
      this.comboBoxComposite2Format.TabIndex = 40;
      this.comboBoxComposite2Format.Visible = false;
      // 
      // checkBoxEnableSVideo2
      // 
      this.checkBoxEnableSVideo2.AutoSize = true;
      this.checkBoxEnableSVideo2.Checked = true;
      this.checkBoxEnableSVideo2.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxEnableSVideo2.Location = new System.Drawing.Point(160, 213);
      this.checkBoxEnableSVideo2.Name = "checkBoxEnableSVideo2";
      this.checkBoxEnableSVideo2.Size = new System.Drawing.Size(15, 14);
      this.checkBoxEnableSVideo2.TabIndex = 39;
      this.checkBoxEnableSVideo2.UseVisualStyleBackColor = true;
      this.checkBoxEnableSVideo2.Visible = false;
      // 
      // checkBoxEnableComposite2
      // 
      this.checkBoxEnableComposite2.AutoSize = true;
      this.checkBoxEnableComposite2.Checked = true;
      this.checkBoxEnableComposite2.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxEnableComposite2.Location = new System.Drawing.Point(160, 189);
      this.checkBoxEnableComposite2.Name = "checkBoxEnableComposite2";
      this.checkBoxEnableComposite2.Size = new System.Drawing.Size(15, 14);
      this.checkBoxEnableComposite2.TabIndex = 38;
      this.checkBoxEnableComposite2.UseVisualStyleBackColor = true;
      this.checkBoxEnableComposite2.Visible = false;
      // 
      // labelSVideo2
      // 
      this.labelSVideo2.AutoSize = true;
      this.labelSVideo2.Location = new System.Drawing.Point(78, 213);
      this.labelSVideo2.Name = "labelSVideo2";
      this.labelSVideo2.Size = new System.Drawing.Size(56, 13);
      this.labelSVideo2.TabIndex = 37;
      this.labelSVideo2.Text = "S-Video 2:";
      this.labelSVideo2.Visible = false;
      // 
      // labelComposite2
      // 
      this.labelComposite2.AutoSize = true;
      this.labelComposite2.Location = new System.Drawing.Point(78, 189);
      this.labelComposite2.Name = "labelComposite2";
      this.labelComposite2.Size = new System.Drawing.Size(68, 13);
      this.labelComposite2.TabIndex = 36;
      this.labelComposite2.Text = "Composite 2:";
      this.labelComposite2.Visible = false;
      // 
      // AnalogExternalInputsPage1
      // 
      this.Controls.Add(this.comboBoxSVideo2Format);
      this.Controls.Add(this.comboBoxComposite2Format);
      this.Controls.Add(this.checkBoxEnableSVideo2);
      this.Controls.Add(this.checkBoxEnableComposite2);
      this.Controls.Add(this.labelSVideo2);
      this.Controls.Add(this.labelComposite2);
      this.Controls.Add(this.checkBoxExtraInputs);
      this.Controls.Add(this.comboBoxComponentFormat);
      this.Controls.Add(this.checkBoxEnableComponent);
      this.Controls.Add(this.labelComponentLabel);
      this.Controls.Add(this.comboBoxSVideoFormat);
      this.Controls.Add(this.comboBoxCompositeFormat);
      this.Controls.Add(this.checkBoxEnableSVideo);
      this.Controls.Add(this.checkBoxEnableComposite);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.comboBoxCountry);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Name = "AnalogExternalInputsPage1";
      this.Size = new System.Drawing.Size(413, 265);
      this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
