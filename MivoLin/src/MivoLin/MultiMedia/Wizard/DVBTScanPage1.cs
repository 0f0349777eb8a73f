/*
 * Sets up a terrestrial channel scan by letting the user pick a country and region, then hands off
 * to the next wizard page. On load it reads the country and region list from terrestrial.xml, or
 * from terrestrial.dat when that file is absent, and fills translated combo boxes while recording
 * reverse maps back to the raw names. Choosing a country refills the region list from those maps.
 * NextPage turns the shown choices back into raw names, saves them, and adds DVBTScanPage2 with
 * the encrypted-channel choice, so the Load handler must have filled the maps first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Core=MivoLin.Core;
namespace MivoLin.MultiMedia.Wizard
{
    public class DVBTScanPage1 : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private CheckBox checkBoxEnableEncrypted;
        private Label label2;
        private ComboBox comboBoxCountry;
        private ComboBox comboBoxRegion;
        /// <summary>
        /// Kept so the page title can depend on the model and DVB-T2 support, and so it can be
        /// passed on to DVBTScanPage2.
        /// </summary>
        private Core.Board board;
        private XmlDocument terrestrialDoc;
        /// <summary>
        /// Keyed by raw country name; each list holds that country's translated region names in
        /// file order.
        /// </summary>
        Dictionary<string, List<String> > countryRegionMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Both reverse maps are keyed by translated text, so two raw names with the same
        /// translation collapse to the last one loaded.
        /// </summary>
        Dictionary<string, string> reverseTranslationCountry = new Dictionary<string, string>();
        Dictionary<string, string> reverseTranslationRegion = new Dictionary<string, string>();
        public DVBTScanPage1(MivoLin.Core.Board board):base(board)
        {
            this.board = board; 
            InitializeComponent();
        }
        /// <summary>
        /// The first matching rule wins: model ranges and listed models, then the DMB-T setting,
        /// then ISDB-Tb, then DVB-T2 support.
        /// </summary>
        public override string GetPageName()
        {
            // A model such as 50500 falls in this range and gets the DMB-T title whatever the
            // settings say.
            if (board.ModelNo >= 50000 && board.ModelNo <= 50999)
                return "Digital DMB-T Setup";

            if (board.ModelNo >= 128000 && board.ModelNo <= 128999)
                return "Digital DMB-T Setup";

            if (board.ModelNo == 134009 || board.ModelNo == 134049 || board.ModelNo == 134109 || board.ModelNo == 134149 || board.ModelNo == 134209 || board.ModelNo == 134309)
                return "Digital DMB-T Setup";
            // The comparison is ordinal, so only the exact text "true" turns the option on, and
            // "True" does not.
            if(Core.SystemSettings.GetInstance().GetSetting("/Settings/ShowDMBT", "false") == "true")
            {
                return "Digital DMB-T Setup";
            }


            if(Core.SystemSettings.GetInstance().GetSetting("/Settings/ShowISDB-Tb", "false") == "true")
            {
                return "Digital ISDB-Tb Setup";
            }

            if (board.SupportsDVBT2)
                return "Digital DVB-T/T2 Setup";

            return "Digital DVB-T Setup";
        }

        /// <summary>
        /// The scanner reads the chosen country and region (untranslated) back from the settings.
        /// </summary>
        public override void NextPage()
        {
            base.NextPage();
            Core.SystemSettings settings = Core.SystemSettings.GetInstance();
            // The country text must be one this page loaded, or the dictionary indexer throws
            // KeyNotFoundException.
            settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTCountry", reverseTranslationCountry[comboBoxCountry.Text]);
            string region;
            // TryGetValue leaves region null when no region is shown, and that is saved as an
            // empty string.
            reverseTranslationRegion.TryGetValue(comboBoxRegion.Text, out region);
            settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTRegion", region ?? "");
            // Both values are saved before the next page is added, so DVBTScanPage2 can already
            // read them.
            settings.Save();
            ((WizardForm)Parent.Parent).AddPage(new DVBTScanPage2(board, checkBoxEnableEncrypted.Checked));
        }

        private void DVBTScanPage1_Load(object sender, EventArgs e)
        {
            // Controls are translated before the lists are filled, and the list items get their
            // own translation below.
            RecursivelyTranslate(this); 

            terrestrialDoc = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities.
            terrestrialDoc.XmlResolver = null;
            // The path is built by plain concatenation, with no separator added.
            string filename = Core.SystemSettings.GetInstance().GetDataDirectory() + @"terrestrial.xml";
            // The plain XML file takes precedence over terrestrial.dat, whose text the helper
            // returns.
            if(File.Exists(filename))  
                terrestrialDoc.Load(filename); 
            else
            {
              string terrestrialDat = NativeMMS.UtilityHelper.LoadSatelliteDat(Core.SystemSettings.GetInstance().GetDataDirectory()+@"terrestrial.dat");
              // LoadXml throws XmlException if the returned text is not well-formed XML.
              terrestrialDoc.LoadXml(terrestrialDat);
            }
            Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTCountry", "All Countries");
            // The saved region is translated so it can match the translated items in the region
            // box.
            string defaultRegion = languageServices.GetTranslation(Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTRegion", "All Regions"));
            // Only country elements directly under the terrestrial root are read.
            XmlNodeList countryNodes = terrestrialDoc.SelectNodes("/terrestrial/country");
            foreach (XmlNode countryNode in countryNodes)
            {
                // Country nodes without a name attribute are skipped along with their regions.
                if (countryNode.Attributes.GetNamedItem("name") != null)
                {
                    string countryName = countryNode.Attributes.GetNamedItem("name").InnerText;
                    // A repeated country name replaces its list, so only the last node's regions
                    // remain, while the combo box lists that name twice.
                    countryRegionMap[countryName] = new List<string>();
                    string transName = languageServices.GetTranslation(countryName);
                    reverseTranslationCountry[transName] = countryName;
                    comboBoxCountry.Items.Add(transName);
                    XmlNodeList regionNodes = countryNode.SelectNodes("region");
                    foreach(XmlNode regionNode in regionNodes)
                    {
                      // Unlike countries, each region node is required to carry a name attribute.
                      string regionName =  regionNode.Attributes.GetNamedItem("name").InnerText;
                      string transRegion = languageServices.GetTranslation(regionName);
                      reverseTranslationRegion[transRegion] = regionName;
                      // Regions are stored translated. reverseTranslationRegion maps them back to
                      // raw names.
                      countryRegionMap[countryName].Add(transRegion);
                    }
                }
            }
            {
                // The starting country comes from the system country name rather than the saved
                // DVB-T country.
                string defaultCountry = Core.SystemSettings.GetInstance().GetCountryName();
                // The setting may hold either the raw or the translated country name. The raw form
                // is tried first, then the translation, then "All Countries".
                if (!comboBoxCountry.Items.Contains(defaultCountry))
                {
                    defaultCountry = languageServices.GetTranslation(defaultCountry);
                }
                // Setting SelectedIndex raises SelectedIndexChanged, which fills the region list.
                // Adding items above does not, so regions stay empty until this point.
                if (comboBoxCountry.Items.Contains(defaultCountry))
                    comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(defaultCountry);
                else
                {
                    // If even this name is missing, FindString returns -1 and the box is left with
                    // no selection.
                    comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(languageServices.GetTranslation("All Countries"));
                }
                // The saved region replaces the first one where the chosen country has it.
                if (comboBoxRegion.Items.Contains(defaultRegion))
                    comboBoxRegion.SelectedItem = defaultRegion;
                // This only turns the option on and never clears a choice already made.
                if (NativeMMS.UtilityHelper.WinTVCIIsPresent())
                {
                    checkBoxEnableEncrypted.Checked = true;
                }

            }


        }

        /// <summary>
        /// Runs on both the programmatic selection during load and later choices by the user.
        /// </summary>
        private void comboBoxCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A country with no regions leaves the region list empty.
            comboBoxRegion.Items.Clear();
            // Country items are translated names, so the reverse map turns the shown text back
            // into the raw name that keys countryRegionMap.
            string country = reverseTranslationCountry[comboBoxCountry.Text];
            if (countryRegionMap.ContainsKey(country))
            {
                foreach (string region in countryRegionMap[country])
                {
                    comboBoxRegion.Items.Add(region);
                }
                // Selecting the first region makes sure NextPage finds a region to save whenever
                // the country has any.
                if (comboBoxRegion.Items.Count > 0)
                    comboBoxRegion.SelectedIndex = 0;
            }           
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Both boxes use DropDownList, so their Text is always one of the loaded items or empty.
        /// The Load and SelectedIndexChanged handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            checkBoxEnableEncrypted = new System.Windows.Forms.CheckBox();
            label2 = new System.Windows.Forms.Label();
            comboBoxCountry = new System.Windows.Forms.ComboBox();
            comboBoxRegion = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 20);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(46, 13);
            label1.TabIndex = 72;
            label1.Text = "Country:";
            // 
            // checkBoxEnableEncrypted
            // 
            checkBoxEnableEncrypted.AutoSize = true;
            checkBoxEnableEncrypted.Location = new System.Drawing.Point(9, 77);
            checkBoxEnableEncrypted.Name = "checkBoxEnableEncrypted";
            checkBoxEnableEncrypted.Size = new System.Drawing.Size(185, 17);
            checkBoxEnableEncrypted.TabIndex = 74;
            checkBoxEnableEncrypted.Text = "Enable encrypted channels found";
            checkBoxEnableEncrypted.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 49);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(44, 13);
            label2.TabIndex = 75;
            label2.Text = "Region:";
            // 
            // comboBoxCountry
            // 
            comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxCountry.FormattingEnabled = true;
            comboBoxCountry.Location = new System.Drawing.Point(103, 17);
            comboBoxCountry.Name = "comboBoxCountry";
            comboBoxCountry.Size = new System.Drawing.Size(183, 21);
            comboBoxCountry.TabIndex = 76;
            comboBoxCountry.SelectedIndexChanged += new System.EventHandler(this.comboBoxCountry_SelectedIndexChanged);
            // 
            // comboBoxRegion
            // 
            this.comboBoxRegion.DropDownHeight = 250;
            this.comboBoxRegion.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxRegion.FormattingEnabled = true;
            this.comboBoxRegion.IntegralHeight=false;
            this.comboBoxRegion.Location = new System.Drawing.Point(103, 46);
            this.comboBoxRegion.Name = "comboBoxRegion";
            this.comboBoxRegion.Size = new System.Drawing.Size(183, 21);
            this.comboBoxRegion.TabIndex = 77;
            // 
            // DVBTScanPage1
            // 
            this.Controls.Add(this.comboBoxRegion);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxEnableEncrypted);
            this.Controls.Add(this.label1);
            this.Name = "DVBTScanPage1";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.DVBTScanPage1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
