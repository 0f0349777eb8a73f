/*
 * Sets up a satellite-reception wizard page for a board's DVB-S source: on load it fills four
 * satellite drop-downs and their oscillator boxes from a satellite list, region defaults and the
 * stored LNBs. The radio buttons choose how many of the four rows (A, B, C, D) are shown. On
 * advancing, it writes the visible rows back into the LNB list, saves it through the source, and
 * appends either the auto-scan or the manual-scan page to the wizard. The Load handler must run
 * before NextPage, because the "-None-" entry at index 0 of each combo is what NextPage reads as a
 * disabled LNB.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// Wizard page: Digital DVB-S setup
  /// </summary>
  public partial class DVBSScanPage1 : WizardPage
  {
    #region Variables
    /// <summary>
    /// Parsed satellite list, filled in DVBSScanPage1_Load from satellites.xml or a converted
    /// satellites.dat, and read only there to fill the combos.
    /// </summary>
    private XmlDocument _satelliteDoc;
    /// <summary>
    /// LNB configuration of the board's DVB-S source
    /// </summary>
    List<MivoLin.Core.BoardSourceDVBS.LNB> lnbs = new List<MivoLin.Core.BoardSourceDVBS.LNB>();
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="DVBSScanPage1"/> class.
    /// </summary>
    /// <param name="board">The board to be configured.</param> 
    public DVBSScanPage1(MivoLin.Core.Board board)
      : base(board)
    {
      //Save board reference
      this.board = board;
      //Load LNB
      foreach (MivoLin.Core.BoardSource src in board.Sources)
      {
        // Only the first DVB-S source is used; with none, lnbs stays the empty list created above
        // and NextPage grows it.
        if (src is MivoLin.Core.BoardSourceDVBS)
        {
          lnbs = ((MivoLin.Core.BoardSourceDVBS)src).LNBs;
          break;
        }
      }
      // The LNB list is taken before InitializeComponent, so it is ready when the Load handler
      // reads it.
      InitializeComponent();
    }
    #endregion

    public override string GetPageName()
    {
      // Fixed title for this page.
      return "Digital DVB-S Setup";
    }

    /// <summary>
    /// int.TryParse sets retVal to 0 when it fails, so the default must be returned explicitly. For
    /// example "abc" or "" gives defaultValue, while "9750" gives 9750.
    /// </summary>
    private int ParseIntWithDefault(string text, int defaultValue)
    {
      int retVal = defaultValue;
      if (int.TryParse(text, out retVal))
        return retVal;
      return defaultValue;
    }

    public override void NextPage()
    {      
      // The base step runs first; the LNBs are then rebuilt from the controls.
      base.NextPage();

      //Prepare LNB in function of the diseqc mode
      int diseqcNumber = 1;// Diseqc1.0 disabled
      // The radio buttons exclude each other, so at most one of these two checks changes the
      // count: None 1, 22KHz 2, DiSEqC 1.x 4.
      if (radioButtonDiseqc22KHz.Checked)
      {
        diseqcNumber = 2;
      }
      if (radioButtonDiseqc1x.Checked)
      {
        diseqcNumber = 4;
      }
      // The list only grows here, never shrinks, so the indexes 0..diseqcNumber-1 used below
      // exist. Example: one stored LNB and DiSEqC 1.x gives three new LNBs, four in all. Switching
      // back to None keeps all four, with the extras left disabled.
      while (lnbs.Count < diseqcNumber)
      {
        lnbs.Add(new MivoLin.Core.BoardSourceDVBS.LNB());
      }
      //Disable all LNB first
      for(int i = 0; i< lnbs.Count; i++)
      {
        // Every LNB is disabled first; only the rows for the current mode are enabled again below.
        lnbs[i].Enabled = false;
      }
      // Fallback oscillator values for empty or non-numeric text boxes. int.Parse throws
      // FormatException if a stored setting is not a number.
      int LOF1 = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Setting/Lof1", "11300"));
      int LofSwitch = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Setting/LofSwitch", "11300"));
      int LOF2 = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Setting/Lof2", "11300"));

      MivoLin.Core.BoardSourceDVBS.LNB lnb;
      //Satellite A
      lnb = lnbs[0];
      // Row A is written in every mode, including None.
      lnb.SatelliteName = comboBoxSatA.Text;
      lnb.LowOsc = ParseIntWithDefault(textBoxSatALOF1.Text, LOF1);
      lnb.LnbSwitch = ParseIntWithDefault(textBoxSatALOFSwitch.Text, LofSwitch);
      lnb.HighOsc = ParseIntWithDefault(textBoxSatALOF2.Text, LOF2);
      lnb.Enabled = true;
      lnb.FriendlyName = "LNB_1";
      //Special case off disabled lnb (diseqc none)
      if (comboBoxSatA.SelectedIndex == 0)
      {
        // Index 0 is the "-None-" entry added on load; the row's values are still stored, but the
        // LNB stays disabled.
        lnb.Enabled = false;
      }
      //Satellite B
      if (radioButtonDiseqc22KHz.Checked || radioButtonDiseqc1x.Checked)
      {
        // Row B is filled only when at least two LNBs exist, that is in the 22KHz and 1.x modes.
        lnb = lnbs[1];
        lnb.SatelliteName = comboBoxSatB.Text;
        lnb.LowOsc = ParseIntWithDefault(textBoxSatBLOF1.Text, LOF1);
        lnb.LnbSwitch = ParseIntWithDefault(textBoxSatBLOFSwitch.Text, LofSwitch);
        lnb.HighOsc = ParseIntWithDefault(textBoxSatBLOF2.Text, LOF2);
        lnb.Enabled = true;
        lnb.FriendlyName = "LNB_2";
        //Special case off disabled lnb (diseqc none)
        if (comboBoxSatB.SelectedIndex == 0)
        {
          lnb.Enabled = false;
        }
      }
      // Rows C and D exist only in DiSEqC 1.x mode, where the list holds at least four LNBs.
      if (radioButtonDiseqc1x.Checked)
      {
        //Satellite C
        lnb = lnbs[2];
        lnb.SatelliteName = comboBoxSatC.Text;
        lnb.LowOsc = ParseIntWithDefault(textBoxSatCLOF1.Text, LOF1);
        lnb.LnbSwitch = ParseIntWithDefault(textBoxSatCLOFSwitch.Text, LofSwitch);
        lnb.HighOsc = ParseIntWithDefault(textBoxSatCLOF2.Text, LOF2);
        lnb.Enabled = true;
        lnb.FriendlyName = "LNB_3";
        //Special case off disabled lnb (diseqc none)
        if (comboBoxSatC.SelectedIndex == 0)
        {
          lnb.Enabled = false;
        }

        //Satellite D
        lnb = lnbs[3];
        lnb.SatelliteName = comboBoxSatD.Text;
        lnb.LowOsc = ParseIntWithDefault(textBoxSatDLOF1.Text, LOF1);
        lnb.LnbSwitch = ParseIntWithDefault(textBoxSatDLOFSwitch.Text, LofSwitch);
        lnb.HighOsc = ParseIntWithDefault(textBoxSatDLOF2.Text, LOF2);
        lnb.Enabled = true;
        lnb.FriendlyName = "LNB_4";
        //Special case off disabled lnb (diseqc none)
        if (comboBoxSatD.SelectedIndex == 0)
        {
          lnb.Enabled = false;
        }
      }
      //Save the LNB to the database
      foreach (MivoLin.Core.BoardSource src in board.Sources)
      {
        // The LNBs are saved through the first DVB-S source, matching the one the constructor read
        // from.
        if (src is MivoLin.Core.BoardSourceDVBS)
        {
          ((MivoLin.Core.BoardSourceDVBS)src).SaveLNBs();
          break;
        }
      }
      // Index 0 is "Full Auto Scan", as filled in the designer; any other index leads to the
      // manual transponder page. The chosen encrypted-channels flag is passed on to the next page.
      if (comboBoxTypeOfScan.SelectedIndex == 0)
      {
        //This is the auto scan page
        DVBSScanPage2 page2 = new DVBSScanPage2(board, checkBoxEnableEncrypted.Checked);
        (Parent.Parent as WizardForm).AddPage(page2);
      }
      else
      {
        // Parent.Parent must be a WizardForm; otherwise the `as` cast gives null and AddPage
        // throws NullReferenceException.
        DVBSManualScanPage page2 = new DVBSManualScanPage(board, checkBoxEnableEncrypted.Checked);
        (Parent.Parent as WizardForm).AddPage(page2);
      }
    }

    private void DVBSScanPage1_Load(object sender, EventArgs e)
    {
      // Control texts are translated before the combos are filled, so satellite names added later
      // are left untranslated.
      base.RecursivelyTranslate(this);
      string countryName = MivoLin.Core.SystemSettings.GetInstance().GetCountryName();
      // Only turns the option on; without the CI it keeps the designer's unchecked state.
      if (NativeMMS.UtilityHelper.WinTVCIIsPresent())
      {
        checkBoxEnableEncrypted.Checked = true; //Enables encrypted if we find the Norrinix ci
      }

      //Load satellites.xml here to populate menus (Load from data directory)
      _satelliteDoc = new XmlDocument();
      // The path is built by plain concatenation, so GetDataDirectory must return a string ending
      // in a separator.
      const string SAT_FILES = "satellites.xml";
      string xmlfilename = MivoLin.Core.SystemSettings.GetInstance().GetDataDirectory() + SAT_FILES;
      if (File.Exists(xmlfilename))
      {
        _satelliteDoc.Load(xmlfilename);
      }
      else
      {
        // Fallback: LoadSatelliteDat returns XML text for LoadXml, so it must have the same
        // /satellites/sat shape that satellites.xml has.
        xmlfilename = MivoLin.Core.SystemSettings.GetInstance().GetDataDirectory() + "satellites.dat";
        string satdatToConvert = NativeMMS.UtilityHelper.LoadSatelliteDat(xmlfilename);
        _satelliteDoc.LoadXml(satdatToConvert);
      }

      // "-None-" takes index 0 in every combo before the names are added; NextPage relies on this
      // position.
      comboBoxSatA.Items.Add("-None-");
      comboBoxSatA.SelectedIndex = 0;
      comboBoxSatB.Items.Add("-None-");
      comboBoxSatB.SelectedIndex = 0;
      comboBoxSatC.Items.Add("-None-");
      comboBoxSatC.SelectedIndex = 0;
      comboBoxSatD.Items.Add("-None-");
      comboBoxSatD.SelectedIndex = 0;
      
      XmlNodeList satlist = _satelliteDoc.SelectNodes("/satellites/sat");
      
      foreach (XmlNode nodesatlist in satlist)
      {
        // sat nodes without a name attribute are skipped, so all four combos get the same list in
        // the same order.
        if(nodesatlist.Attributes.GetNamedItem("name") != null)
        {
          string satname = nodesatlist.Attributes.GetNamedItem("name").InnerText;
          comboBoxSatA.Items.Add(satname);
          comboBoxSatB.Items.Add(satname);
          comboBoxSatC.Items.Add(satname);
          comboBoxSatD.Items.Add(satname);
        }
      }
      
      //Default values
      string defaultSatellite = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultSatellite", "Optus D1");
      // Two-level lookup: the "Default" region value, falling back to the literal, then overridden
      // by the country's own region value if one exists.
      string defaultLof1 = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultLof1", "11300");
      string defaultLofSwitch = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultLofSwitch", "11300");
      string defaultLof2 = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultLof2", "11300");
      
      //Read region specific settings
      defaultSatellite = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region" + "[@name=\"" + countryName + "\"]/DefaultSatellite", defaultSatellite);
      defaultLof1 = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region" + "[@name=\"" + countryName + "\"]/DefaultLof1", defaultLof1);
      defaultLofSwitch = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region" + "[@name=\"" + countryName + "\"]/DefaultLofSwitch", defaultLofSwitch);
      defaultLof2 = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Region" + "[@name=\"" + countryName + "\"]/DefaultLof2", defaultLof2);

      // FindString does a case-insensitive prefix match and returns -1 when nothing matches, which
      // falls back to "-None-". Only Sat A gets a default satellite.
      comboBoxSatA.SelectedIndex = comboBoxSatA.FindString(defaultSatellite);
      if (comboBoxSatA.SelectedIndex == -1)
      {
        comboBoxSatA.SelectedIndex = 0;
      }


      ComboBox[] combos = new ComboBox[4] { comboBoxSatA, comboBoxSatB, comboBoxSatC, comboBoxSatD };
      TextBox[,] textBoxLofs = new TextBox[4, 3] { { textBoxSatALOF1, textBoxSatALOFSwitch, textBoxSatALOF2 },
      { textBoxSatBLOF1, textBoxSatBLOFSwitch, textBoxSatBLOF2 },
      { textBoxSatCLOF1, textBoxSatCLOFSwitch, textBoxSatCLOF2 },
      { textBoxSatDLOF1, textBoxSatDLOFSwitch, textBoxSatDLOF2 } };

      // Every row first gets the region defaults; stored LNBs overwrite them below.
      for (int row = 0; row < textBoxLofs.GetLength(0); row++)
      {
        textBoxLofs[row, 0].Text = defaultLof1;
        textBoxLofs[row, 1].Text = defaultLofSwitch;
        textBoxLofs[row, 2].Text = defaultLof2;
      }

      //Update page from loaded lnbs
      for (int i = 0; i < lnbs.Count; i++)
      {
        ComboBox combo = combos[i];
        // A stored name missing from the list leaves the combo as it is, while its oscillator
        // values are still shown.
        if (combo.FindString(lnbs[i].SatelliteName) != -1)
        {
          combo.SelectedIndex = combo.FindString(lnbs[i].SatelliteName);
        }
        textBoxLofs[i, 0].Text = lnbs[i].LowOsc.ToString();
        textBoxLofs[i, 1].Text = lnbs[i].LnbSwitch.ToString();
        textBoxLofs[i, 2].Text = lnbs[i].HighOsc.ToString();
      }

      // The mode is inferred from the last enabled LNB, since NextPage keeps the LNBs of a larger
      // earlier mode stored but disabled. B gives 22KHz, C or D DiSEqC 1.x, else the designer
      // default, None.
      int lnbsUsed = lnbs.FindLastIndex(l => l.Enabled) + 1;
      // Example: A and C enabled, B and D disabled gives FindLastIndex 2, so lnbsUsed is 3 and
      // DiSEqC 1.x is chosen. No enabled LNB gives -1 + 1 = 0, leaving None.
      if (lnbsUsed == 2)
      {
        radioButtonDiseqc22KHz.Checked = true;
      }
      else if (lnbsUsed > 2)
      {
        radioButtonDiseqc1x.Checked = true;
      }

      // Called directly because the designer checks None before its handler is attached, so no
      // CheckedChanged event hides rows B to D when the mode stays None.
      ShowSatelliteSettingsDVBS();
      
      // Each visit starts with full auto scan selected.
      comboBoxTypeOfScan.SelectedIndex = 0;
    }

    private void ShowSatelliteSettingsDVBS()
    {
      // Row B is hidden only for a single LNB; the 22KHz and 1.x modes both use it.
      if (radioButtonDiseqcNone.Checked)
      {
        labelSatB.Visible = false;
        comboBoxSatB.Visible = false;
        textBoxSatBLOF1.Visible = false;
        textBoxSatBLOF2.Visible = false;
        textBoxSatBLOFSwitch.Visible = false;
      }
      else
      {
        labelSatB.Visible = true;
        comboBoxSatB.Visible = true;
        textBoxSatBLOF1.Visible = true;
        textBoxSatBLOF2.Visible = true;
        textBoxSatBLOFSwitch.Visible = true;        
      }

      // Rows C and D appear only in DiSEqC 1.x mode, matching the four LNBs NextPage fills there.
      if (radioButtonDiseqcNone.Checked || radioButtonDiseqc22KHz.Checked)
      {
        labelSatC.Visible = false;
        comboBoxSatC.Visible = false;
        textBoxSatCLOF1.Visible = false;
        textBoxSatCLOF2.Visible = false;
        textBoxSatCLOFSwitch.Visible = false;
        labelSatD.Visible = false;
        comboBoxSatD.Visible = false;
        textBoxSatDLOF1.Visible = false;
        textBoxSatDLOF2.Visible = false;
        textBoxSatDLOFSwitch.Visible = false;
      }
      else
      {
        labelSatC.Visible = true;
        comboBoxSatC.Visible = true;
        textBoxSatCLOF1.Visible = true;
        textBoxSatCLOF2.Visible = true;
        textBoxSatCLOFSwitch.Visible = true;
        labelSatD.Visible = true;
        comboBoxSatD.Visible = true;
        textBoxSatDLOF1.Visible = true;
        textBoxSatDLOF2.Visible = true;
        textBoxSatDLOFSwitch.Visible = true;
      }
    }

    /// <summary>
    /// CheckedChanged fires for both the button being cleared and the one being set. The layout
    /// depends only on the current Checked states, so the repeated call gives the same result.
    /// </summary>
    private void radioButtonDiseqcNone_CheckedChanged(object sender, EventArgs e)
    {
      ShowSatelliteSettingsDVBS();
    }

    private void radioButtonDiseqc22KHz_CheckedChanged(object sender, EventArgs e)
    {
      ShowSatelliteSettingsDVBS();
    }

    private void radioButtonDiseqc1x_CheckedChanged(object sender, EventArgs e)
    {
       ShowSatelliteSettingsDVBS();
    }
  }
}
