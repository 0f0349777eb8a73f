/*
 * Wizard page where the user picks a cable country and region and chooses whether encrypted
 * channels start out selected. On load it reads country and region names from cable.xml in the
 * data directory or, if that file is absent, from XML text returned by a native helper. It fills
 * the country combo box and a map from each country to its regions. Changing the country refills
 * the region combo box from that map. NextPage saves both combo texts to the settings and adds the
 * scan page, passing it the encrypted-channel checkbox state.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace MivoLin.MultiMedia.Wizard
{
	public class DVBCScanPage1 : WizardPage
	{
		/// <summary>
		/// Cable country and region document, loaded and read only in the Load handler.
		/// </summary>
		private System.Xml.XmlDocument cableDoc;
		Core.Board board;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private CheckBox checkBoxEnableEncrypted;
        /// <summary>
        /// Country name to its region names, filled on load and read whenever the country selection
        /// changes. A repeated country name gets a fresh empty list, so only the regions of its
        /// last entry remain.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> countryRegionMap = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();  
        private Label label2;
        private ComboBox comboBoxCountry;
        private ComboBox comboBoxRegion;

        public DVBCScanPage1(Core.Board board):base(board)
        {
            // Kept so NextPage can build the scan page for the same board.
            this.board = board;
            InitializeComponent();
        }
        public override string GetPageName()
        {
            return "Digital DVB-C Setup";
        }

        /// <summary>
        /// The scanner reads the chosen country and region back from the settings.
        /// </summary>
        public override void NextPage()
        {
            base.NextPage();
            Core.SystemSettings settings = Core.SystemSettings.GetInstance();
            settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCCountry", comboBoxCountry.Text);
            settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCRegion", comboBoxRegion.Text);
            // The settings are written out before the scan page is created and added.
            settings.Save();
            ((WizardForm)Parent.Parent).AddPage(new DVBCScanPage2(board, checkBoxEnableEncrypted.Checked));
        }

        private void DVBCScanPage1_Load(object sender, EventArgs e)
        {
            // Translation runs before the combo boxes are filled below.
            RecursivelyTranslate(this);
            

            cableDoc = new XmlDocument();
            string docName = Core.SystemSettings.GetInstance().GetDataDirectory() + "cable.xml";
            // cable.xml in the data directory is used when present; otherwise the XML text comes
            // from a native helper reading a .dat file.
            if (System.IO.File.Exists(docName))
            {
                cableDoc.Load(docName);
            }
            else
            {
                string doc = NativeMMS.UtilityHelper.LoadSatelliteDat(Core.SystemSettings.GetInstance().GetDataDirectory() + "terrestrial.dat");
                cableDoc.LoadXml(doc);
            }

            Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCCountry", "All Countries");
			Core.SystemSettings.GetInstance().GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCRegion", "All Regions");
            // Only country nodes under the cable root are read; a country without a name attribute
            // is skipped together with its regions.
            XmlNodeList list = cableDoc.SelectNodes("/cable/country");
            foreach (XmlNode node in list)
            {
                if (node.Attributes.GetNamedItem("name") != null)
                {
                    string country = node.Attributes.GetNamedItem("name").InnerText;
                    this.countryRegionMap[country] = new System.Collections.Generic.List<string>();
                    this.comboBoxCountry.Items.Add(country);
                    // Check regions.
                    XmlNodeList regions = node.SelectNodes("region");
                    foreach (XmlNode region in regions)
                    {
                            string regionName = region.Attributes.GetNamedItem("name").InnerText;
                            this.countryRegionMap[country].Add(regionName);
                    }
                }
            }
            // Select default country.
            string countryName = MivoLin.Core.SystemSettings.GetInstance().GetCountryName();
            // If the system country name is not listed as is, its translated form is tried
            // instead.
            if (!this.comboBoxCountry.Items.Contains(countryName))
            {
                countryName = languageServices.GetTranslation(countryName);
            }
            if (this.comboBoxCountry.Items.Contains(countryName))
            {
                // Setting SelectedIndex raises SelectedIndexChanged, which fills the region combo
                // box for that country.
                this.comboBoxCountry.SelectedIndex = this.comboBoxCountry.FindString(countryName);
            }
            else
            {
                // If "All Countries" is also missing, FindString returns -1 and the country box is
                // left with no selection, so the region box stays empty.
                this.comboBoxCountry.SelectedIndex = this.comboBoxCountry.FindString("All Countries");
            }
            
			// The encrypted checkbox starts checked only when the native helper reports that
			// hardware; otherwise it stays unchecked.
			if (NativeMMS.UtilityHelper.WinTVCIIsPresent())
			{
				this.checkBoxEnableEncrypted.Checked = true;
			}
        }

        private void comboBoxCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Regions are cleared first, so an unmapped country leaves the region box empty;
            // otherwise the first region is selected.
            this.comboBoxRegion.Items.Clear();
            if (this.countryRegionMap.ContainsKey(this.comboBoxCountry.Text))
            {
                foreach (string region in this.countryRegionMap[this.comboBoxCountry.Text])
                {
                    this.comboBoxRegion.Items.Add(region);
                }
                if (this.comboBoxRegion.Items.Count > 0)
                {
                    this.comboBoxRegion.SelectedIndex = 0;
                }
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
            this.checkBoxEnableEncrypted = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.comboBoxRegion = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 72;
            this.label1.Text = "Country:";
            // 
            // checkBoxEnableEncrypted
            // 
            this.checkBoxEnableEncrypted.AutoSize = true;
            this.checkBoxEnableEncrypted.Location = new System.Drawing.Point(9, 77);
            this.checkBoxEnableEncrypted.Name = "checkBoxEnableEncrypted";
            this.checkBoxEnableEncrypted.Size = new System.Drawing.Size(185, 17);
            this.checkBoxEnableEncrypted.TabIndex = 74;
            this.checkBoxEnableEncrypted.Text = "Enable encrypted channels found";
            this.checkBoxEnableEncrypted.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 75;
            this.label2.Text = "Region:";
            // 
            // comboBoxCountry
            // 
            this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCountry.FormattingEnabled = true;
            this.comboBoxCountry.Location = new System.Drawing.Point(103, 17);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(183, 21);
            this.comboBoxCountry.TabIndex = 76;
            this.comboBoxCountry.SelectedIndexChanged += new System.EventHandler(this.comboBoxCountry_SelectedIndexChanged);
            // 
            // comboBoxRegion
            // 
            this.comboBoxRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRegion.FormattingEnabled = true;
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
            this.Load += new System.EventHandler(this.DVBCScanPage1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

	}
}
