/*
 * Shows the first page of the analog tuner wizard, where the user picks a country, a broadcast
 * source and a channel-entry method. The constructor fills two name-to-number tables before
 * building the controls: tuner format flags, and country codes from the shared CountryCodes
 * instance. The Load handler turns the table keys into combo items and preselects values from the
 * saved system country. NextPage looks the chosen texts up in the same tables and appends either a
 * manual-setup page or a scanning page to the parent WizardForm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    public class AnalogTunerPage1 : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxTunerFormat;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxCountry;
        private System.Windows.Forms.ComboBox comboBoxBroadcastSource;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBoxChannelCreation;
        private System.Windows.Forms.Label label6;

        /// <summary>
        /// The constructor replaces this with the dictionary returned by CountryCodes. Its keys
        /// become the country combo items, so each selectable country text is also a key here.
        /// </summary>
        Dictionary<string, int> countryCodes = new Dictionary<string, int>();
        /// <summary>
        /// Maps format names to the values passed to the next page. Each named format is a single
        /// distinct bit, and Auto is 0.
        /// </summary>
        Dictionary<string, int> tunerFormats = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogTunerPage1"/> class.
        /// </summary>
        public AnalogTunerPage1(Board board)
            : base(board)
        {
            tunerFormats["Auto"] = 0;
            tunerFormats["NTSC_M"] = 0x00000001;
            tunerFormats["NTSC_M_J"] = 0x00000002;
            tunerFormats["NTSC_433"] = 0x00000004;
            tunerFormats["PAL_B"] = 0x00000010;
            tunerFormats["PAL_D"] = 0x00000020;
            tunerFormats["PAL_G"] = 0x00000040;
            tunerFormats["PAL_H"] = 0x00000080;
            tunerFormats["PAL_I"] = 0x00000100;
            tunerFormats["PAL_M"] = 0x00000200;
            tunerFormats["PAL_N"] = 0x00000400;
            tunerFormats["PAL_60"] = 0x00000800;
            tunerFormats["SECAM_B"] = 0x00001000;
            tunerFormats["SECAM_D"] = 0x00002000;
            tunerFormats["SECAM_G"] = 0x00004000;
            tunerFormats["SECAM_H"] = 0x00008000;
            tunerFormats["SECAM_K"] = 0x00010000;
            tunerFormats["SECAM_K1"] = 0x00020000;
            tunerFormats["SECAM_L"] = 0x00040000;
            tunerFormats["SECAM_L1"] = 0x00080000;

            this.countryCodes = CountryCodes.GetInstance().GetCountryCodes();

            // Runs after both tables are filled, but the combos themselves are populated later, in
            // the Load handler.
            InitializeComponent();
        }

        /// <summary>
        /// Gets the page name.
        /// </summary>
        /// <returns>The page name.</returns>
        public override string GetPageName()
        {
            return "Analog Tuner Setup";
        }

        private void AnalogSTBPage1_Load(object sender, EventArgs e)
        {
            //translate all buttons and labels
            RecursivelyTranslate(this);

            // Item order matters because NextPage reads index 0 as manual entry and index 1 as
            // scanning.
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Manual Entry"));
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Scan For Channels"));

            // Later pages receive the index, not the translated text: 0 is Antenna, 1 is Cable and
            // 2 is Cable HRC.
            comboBoxBroadcastSource.Items.Add(languageServices.GetTranslation("Antenna"));
            comboBoxBroadcastSource.Items.Add(languageServices.GetTranslation("Cable"));
            comboBoxBroadcastSource.Items.Add(languageServices.GetTranslation("Cable HRC"));
            comboBoxBroadcastSource.SelectedIndex = 0;

            comboBoxCountry.Sorted = true;
            foreach (string country in countryCodes.Keys)
            {
                comboBoxCountry.Items.Add(country);
            }

            // With sorting on, Auto lands at index 0, ahead of the NTSC, PAL and SECAM names. The
            // selection below therefore picks Auto, which maps to 0. The format label and combo
            // are created invisible, so this default is what NextPage passes on.
            comboBoxTunerFormat.Sorted = true;
            foreach (string tunerFormat in tunerFormats.Keys)
            {
                comboBoxTunerFormat.Items.Add(tunerFormat);
            }
            comboBoxTunerFormat.SelectedIndex = 0;

            // The saved name may not match an item, so its translation is tried next. For example,
            // a saved "United States" that matches neither form falls through to the USA item. Any
            // other unmatched name selects the first sorted country.
            string originalCountryName = MivoLin.Core.SystemSettings.GetInstance().GetCountryName();
            if (!comboBoxCountry.Items.Contains(originalCountryName))
            {
                originalCountryName = languageServices.GetTranslation(originalCountryName);
            }

            if (comboBoxCountry.Items.Contains(originalCountryName))
            {
                // FindString does a prefix search and returns the first hit in the sorted list.
                comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(originalCountryName);
            }
            else if (originalCountryName == "United States")
            {
                comboBoxCountry.SelectedIndex = comboBoxCountry.FindString("USA");
            }
            else
            {
                comboBoxCountry.SelectedIndex = 0;
            }

            // Scanning is the default channel-entry method.
            comboBoxChannelCreation.SelectedIndex = 1;

            // Explicitly pick cable for some markets
            string[] countriesWithCable = { "USA", "United States", "Austria", "Denmark", "Finland", "Germany", "India", "Netherlands", "Belgium", "Norway", "Sweden", "Switzerland", "Taiwan" };
            // Compares both the English name and its translation with the selected text, so a
            // translated country list still matches. A hit switches the source to Cable.
            foreach (string c in countriesWithCable)
            {
                if ((c == comboBoxCountry.Text) || (languageServices.GetTranslation(c) == comboBoxCountry.Text))
                {
                    comboBoxBroadcastSource.SelectedIndex = 1;
                }
            }

            // At this point the source index is 0 or 1, so removing index 2 never drops the
            // current selection.
            if ((comboBoxCountry.Text != "United States") && (comboBoxCountry.Text != "USA") && (comboBoxCountry.Text != "Canada"))
            {
                // The HRC option is only for US/Canada users, remove the option for everyone else
                comboBoxBroadcastSource.Items.RemoveAt(2);
            }
        }

        public override void NextPage()
        {
            base.NextPage();

            // These lookups rely on the combo texts being dictionary keys, which holds because the
            // items were added from those keys.
            MivoLin.Core.Logger.Debug("Using country_code=" + countryCodes[comboBoxCountry.Text] );

            if (comboBoxChannelCreation.SelectedIndex == 0)
            {
                // Parent.Parent must be the WizardForm hosting this page. The new page is appended
                // there with the country code, the source index and the format value.
                WizardPage page = new AnalogTunerManualSetup(board, countryCodes[comboBoxCountry.Text], 
                                                             comboBoxBroadcastSource.SelectedIndex,
                                                             tunerFormats[comboBoxTunerFormat.Text], false);
                ((WizardForm)Parent.Parent).AddPage(page);
            }
            else if (comboBoxChannelCreation.SelectedIndex == 1)
            {
                // The scan page also gets the country name, which it passes to its scanner. The
                // false flag means no Composite or S-Video entries are added there.
                WizardPage page = new AnalogTunerPage2(board, comboBoxCountry.Text, countryCodes[comboBoxCountry.Text], 
                                                       comboBoxBroadcastSource.SelectedIndex,
                                                       tunerFormats[comboBoxTunerFormat.Text], false);
                ((WizardForm)Parent.Parent).AddPage(page);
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
        /// Builds the layout with the tuner format label and combo created invisible, and hooks the
        /// Load handler at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxTunerFormat = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.comboBoxBroadcastSource = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBoxChannelCreation = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(221, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please select the country and tuning settings:";

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(155, 89);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Format:";
            this.label2.Visible = false;

            this.comboBoxTunerFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTunerFormat.FormattingEnabled = true;
            this.comboBoxTunerFormat.Location = new System.Drawing.Point(203, 81);
            this.comboBoxTunerFormat.Name = "comboBoxTunerFormat";
            this.comboBoxTunerFormat.Size = new System.Drawing.Size(151, 21);
            this.comboBoxTunerFormat.TabIndex = 0;
            this.comboBoxTunerFormat.Visible = false;

            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(76, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Country:";

            this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCountry.FormattingEnabled = true;
            this.comboBoxCountry.Location = new System.Drawing.Point(146, 38);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(151, 21);
            this.comboBoxCountry.TabIndex = 13;

            this.comboBoxBroadcastSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBroadcastSource.FormattingEnabled = true;
            this.comboBoxBroadcastSource.Location = new System.Drawing.Point(146, 65);
            this.comboBoxBroadcastSource.Name = "comboBoxBroadcastSource";
            this.comboBoxBroadcastSource.Size = new System.Drawing.Size(151, 21);
            this.comboBoxBroadcastSource.TabIndex = 14;

            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(76, 68);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Source:";

            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 128);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(250, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Please select how you want to enter your channels:";

            this.comboBoxChannelCreation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChannelCreation.FormattingEnabled = true;
            this.comboBoxChannelCreation.Location = new System.Drawing.Point(146, 153);
            this.comboBoxChannelCreation.Name = "comboBoxChannelCreation";
            this.comboBoxChannelCreation.Size = new System.Drawing.Size(151, 21);
            this.comboBoxChannelCreation.TabIndex = 18;

            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(76, 156);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(54, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "Channels:";

            this.Controls.Add(this.comboBoxChannelCreation);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBoxBroadcastSource);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxTunerFormat);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "AnalogTunerPage1";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
