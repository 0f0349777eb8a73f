/*
 * Builds a wizard page that gathers the tuning setup for an analog set-top box and passes it on to
 * the next page. Load fills the country list, picks a starting country and hides the A/V cable
 * option for boards named in GenUSB.ini. Changing the country rebuilds the channel-creation
 * choices, and that selection in turn shows or hides the range controls. The input choice enables
 * or disables the fixed channel box. NextPage turns the input index into a source code and an
 * input instance, then creates one follow-up page for the chosen mode and adds it to the
 * WizardForm two parents up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Org.Mentalis.Files;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// First wizard page for an analog set-top box. It collects the country, video input, IR
    /// blaster use and channel entry method, then queues the page that fills in the channel list.
    /// </summary>
    public class AnalogSTBPage1 : WizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Ranges from 1 to 125 and starts at 2. It is enabled only while the "Tuner" input is
        /// selected.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownFixedChannel;
        private System.Windows.Forms.ComboBox comboBoxCountry;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Holds "Manual Entry" at index 0, then either two or three more modes, depending on the
        /// selected country.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxChannelCreation;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;

        /// <summary>
        /// Country display name mapped to the code that is stored on every saved channel. The keys
        /// are the only items in comboBoxCountry.
        /// </summary>
        Dictionary<String, int> countryCodes = new Dictionary<string, int>();
        private CheckBox checkBoxUseIRBlaster;
        /// <summary>
        /// Indexes 0 to 2 come from the designer. Indexes 3 and 4 exist only while
        /// checkBoxExtraInputs is checked.
        /// </summary>
        private ComboBox comboBoxInputSource;
        private CheckBox checkBoxExtraInputs;
        /// <summary>
        /// The start and stop boxes are bounded from 1 to 9999, default to 2 and 100, and are
        /// visible only in "Create Channel Range" mode.
        /// </summary>
        private NumericUpDown numericUpDownRangeStart;
        private NumericUpDown numericUpDownRangeStop;
        private Label labelRangeLabel;

        public AnalogSTBPage1(Board board)
            : base(board)
        {
            // Replaces the dictionary from the field initializer with the one CountryCodes
            // returns. The country combo is filled from it later, in Load.
            countryCodes = CountryCodes.GetInstance().GetCountryCodes();

            InitializeComponent();
        }

        public override String GetPageName()
        {
            return "Analog STB Setup";
        }
        
        /////////////////////////////////////////////////////////////////////////
        // Event Handlers
        /////////////////////////////////////////////////////////////////////////

        #region Event Handlers

        private void AnalogSTBPage1_Load(object sender, EventArgs e)
        {
            // Runs before any combo items exist. The items added below are translated one at a
            // time through GetTranslation.
            RecursivelyTranslate(this);

            // These three items last only until the first country is selected, which clears and
            // refills this list. NextPage matches "Internet Lookup" without the suffix.
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Manual Entry"));
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Internet Lookup (USA only)"));
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Create Channel Range"));

            // Sorted is set before the items are added, so the list is alphabetical and the index
            // fallbacks below refer to sorted positions.
            comboBoxCountry.Sorted = true;

            foreach (String key in countryCodes.Keys)
            {
                comboBoxCountry.Items.Add(key);
            }

            comboBoxChannelCreation.SelectedIndex = 0;

            // Fallback order: the stored name as it is, then its translation, then "United States"
            // mapped to the "USA" entry, then the first entry. FindString matches a prefix,
            // case-insensitively.
            String country = SystemSettings.GetInstance().GetCountryName();
            if (!comboBoxCountry.Items.Contains(country))
            {
                country = languageServices.GetTranslation(country);
            }

            if (comboBoxCountry.Items.Contains(country))
            {
                comboBoxCountry.SelectedIndex = comboBoxCountry.FindString(country);
            }
            else
            {
                if (country == "United States")
                {
                    comboBoxCountry.SelectedIndex = comboBoxCountry.FindString("USA");
                }


                // Setting index 0 needs at least one entry in countryCodes. With an empty
                // dictionary the list has no index 0 to select.
                if (comboBoxCountry.SelectedIndex == -1)
                {
                    // Selecting a country raises comboBoxCountry_SelectedIndexChanged, which
                    // rebuilds comboBoxChannelCreation. That replaces the three items added above.
                    comboBoxCountry.SelectedIndex = 0; 
                }
            }
            
            
            // Starts on "SVideo", which NextPage maps to SOURCE_SVIDEO with input instance 0.
            comboBoxInputSource.SelectedIndex = 0;

            
            // Two directory levels up from the assembly, then "tvserver". For example,
            // C:\A\B\bin\x.dll gives C:\A\B\tvserver.
            String path = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            path = path + "\\tvserver";
            // When GenUSB.ini is absent, the A/V cable checkbox stays visible.
            if (System.IO.File.Exists(path + "\\GenUSB.ini"))
            {
                IniReader reader = new IniReader(path + "\\GenUSB.ini");

                // Boards listed as a section in GenUSB.ini never see the A/V cable option, so
                // their input list stays at three entries.
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    checkBoxExtraInputs.Visible = false;
                }

            }
            
            // Brings the fixed-channel and range controls into line with the initial selections.
            // Both handlers ignore sender and e, so nulls are fine.
            comboBoxInputSource_SelectedIndexChanged(null,null);
            comboBoxChannelCreation_SelectedIndexChanged(null, null);
        }

        
        /////////////////////////////////////////////////////////////////////////
       
        public override void NextPage()
        {
            base.NextPage();
            // Instance 0 is the board's first input. Only the "SVideo 2" and "Composite 2" entries
            // raise it to 1.
            int inputInstance = 0;
           
            // Index 0, "SVideo", keeps this default. The fixed channel value, 1 to 125, is passed
            // to every follow-up page even when its box is disabled.
            int source = AnalogSTBPageManualSetup.SOURCE_SVIDEO;

            // Indexes 3 and 4 exist only after checkBoxExtraInputs adds them. They select the
            // second input instance, which becomes each channel's BroadcastSource.
            if (comboBoxInputSource.SelectedIndex == 1)
            {
                source = AnalogSTBPageManualSetup.SOURCE_COMPOSITE;
            }
            else if (comboBoxInputSource.SelectedIndex == 2)
            {
                source = AnalogSTBPageManualSetup.SOURCE_FIXED_CHANNEL;
            }
            else if (comboBoxInputSource.SelectedIndex == 3)
            {
                source = AnalogSTBPageManualSetup.SOURCE_SVIDEO;
                inputInstance = 1;
            }
            else if (comboBoxInputSource.SelectedIndex == 4)
            {
                source = AnalogSTBPageManualSetup.SOURCE_COMPOSITE;
                inputInstance = 1;
            }

            // "Manual Entry" is always item 0, so an index test is enough here. The other modes
            // move between index 1 and 2 by country and are matched by text.
            if (comboBoxChannelCreation.SelectedIndex == 0)
            {

                // DropDownList keeps Text equal to a dictionary key once a country is selected, so
                // this lookup finds an entry.
                WizardPage page = new AnalogSTBPageManualSetup(board,countryCodes[comboBoxCountry.Text],
                    source,
                    Convert.ToInt32(numericUpDownFixedChannel.Value),checkBoxUseIRBlaster.Checked, false, 0, inputInstance);
                ((WizardForm)Parent.Parent).AddPage(page);          
            }
            else if (comboBoxChannelCreation.Text == languageServices.GetTranslation("Internet Lookup"))
            {
                // The wait cursor is set before the zip code page is constructed.
                Cursor = Cursors.WaitCursor;

                bool viaway = false;
                // When the EPG system is viaway and no viaway user is set, the account page is
                // queued instead, and it is handed the zip code page.
                if (SystemSettings.GetInstance().GetSetting("/Settings/EPGSystem","default").ToLower() == "viaway" &&
                    SystemSettings.GetInstance().GetSetting("/Settings/ViawayUser", "none") == "none") 
                {
                    // EPGSystem is compared case-insensitively, so "Viaway" also matches.
                    // ViawayUser counts as unset when it is missing or stored as exactly "none".
                    viaway = true;
                }

                // The zip code page is built in both cases, so its settings are the same whether
                // or not the account page goes first.
                WizardPage page = new AnalogSTBPageZipCode(board, countryCodes[comboBoxCountry.Text],
                    source, Convert.ToInt32(numericUpDownFixedChannel.Value), checkBoxUseIRBlaster.Checked,
                    false, 0, inputInstance);

                if (viaway)
                {
                    WizardPage viaPage = new ViawayAccountPage(board, page);
                    ((WizardForm)Parent.Parent).AddPage(viaPage);
                }
                else
                {
                    ((WizardForm)Parent.Parent).AddPage(page);
                }
            }
            else
            {
                // Any other selection lands here, which is "Create Channel Range" in both country
                // layouts. The range is set on the page before it is added to the wizard. The
                // start and stop values are passed as they stand, with no ordering check between
                // them on this page.
                WizardPage page = new AnalogSTBPageManualSetup(board, countryCodes[comboBoxCountry.Text],
                    source,
                    Convert.ToInt32(numericUpDownFixedChannel.Value),  checkBoxUseIRBlaster.Checked, false, 0, inputInstance);
                ((AnalogSTBPageManualSetup)page).CreateChannelRange( Convert.ToInt32(numericUpDownRangeStart.Value),
                    Convert.ToInt32(numericUpDownRangeStop.Value));
                ((WizardForm)Parent.Parent).AddPage(page);
            }

        }


        #endregion

        /////////////////////////////////////////////////////////////////////////


        private void radioButtonTunerChannel_CheckedChanged(object sender, EventArgs e)
        {
            
        }


        private void comboBoxCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilt on every country change. USA and Canada get "Internet Lookup" as the
            // default. Elsewhere, "Create Channel Range" moves up to index 1.
            comboBoxChannelCreation.Items.Clear();
            comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Manual Entry"));

            // Country names are compared as plain text. "USA", "United States" and "Canada" each
            // give the three-mode layout.
            if (comboBoxCountry.Text == "USA" || comboBoxCountry.Text == "United States" || comboBoxCountry.Text == "Canada")
            {
                comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Internet Lookup"));
                comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Create Channel Range"));

                // Selecting an item after Clear raises
                // comboBoxChannelCreation_SelectedIndexChanged, which hides the range controls for
                // "Internet Lookup".
                comboBoxChannelCreation.SelectedIndex = 1;

            }
            else
            {
                comboBoxChannelCreation.Items.Add(languageServices.GetTranslation("Create Channel Range"));

                // The index moves from -1 to 0, so the channel-creation handler runs and hides the
                // range controls.
                comboBoxChannelCreation.SelectedIndex = 0;

            }
        }

        private void comboBoxChannelCreation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With DropDownList, Text is the selected item, so this compares against the same
            // translated string that was added to the list.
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

        private void checkBoxExtraInputs_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxExtraInputs.Checked)
            {
                // The count checks keep repeated toggles from adding or removing entries twice.
                if (comboBoxInputSource.Items.Count == 3)
                {
                    // These two entries are added untranslated. NextPage reads them by index only,
                    // so their text doesn't matter there.
                    comboBoxInputSource.Items.Add("SVideo 2");
                    comboBoxInputSource.Items.Add("Composite 2");
                }
            }
            else
            {
                if (comboBoxInputSource.Items.Count == 5)
                {
                    // Removing at 3 twice drops both extra entries, because the second one shifts
                    // into slot 3.
                    comboBoxInputSource.Items.RemoveAt(3);
                    comboBoxInputSource.Items.RemoveAt(3);
                }
            }

            // If the removed entry was selected, the selection falls back to the first input.
            if (comboBoxInputSource.SelectedIndex == -1)
            {
                // Setting the index raises comboBoxInputSource_SelectedIndexChanged, which
                // disables the fixed channel box again.
                comboBoxInputSource.SelectedIndex = 0;
            }
        }

        private void comboBoxInputSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Disabled first so every index other than 2 ends disabled, including the extra inputs
            // at 3 and 4.
            numericUpDownFixedChannel.Enabled = false;
            // The fixed channel applies only to index 2, "Tuner".
            if (comboBoxInputSource.SelectedIndex == 2)
            {
                numericUpDownFixedChannel.Enabled = true;
            }
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // base.Dispose runs whether disposing is true or false. Disposing a Control also
            // disposes the child controls added in InitializeComponent.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownFixedChannel = new System.Windows.Forms.NumericUpDown();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxChannelCreation = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBoxUseIRBlaster = new System.Windows.Forms.CheckBox();
            this.comboBoxInputSource = new System.Windows.Forms.ComboBox();
            this.checkBoxExtraInputs = new System.Windows.Forms.CheckBox();
            this.numericUpDownRangeStart = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownRangeStop = new System.Windows.Forms.NumericUpDown();
            this.labelRangeLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFixedChannel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStop)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(365, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please select your country format, and how you connect to your set top box.";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(78, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Connection:";
            // 
            // numericUpDownFixedChannel
            // 
            this.numericUpDownFixedChannel.Location = new System.Drawing.Point(275, 70);
            this.numericUpDownFixedChannel.Maximum = new decimal(new int[] {
            125,
            0,
            0,
            0});
            this.numericUpDownFixedChannel.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownFixedChannel.Name = "numericUpDownFixedChannel";
            this.numericUpDownFixedChannel.Size = new System.Drawing.Size(36, 20);
            this.numericUpDownFixedChannel.TabIndex = 4;
            this.numericUpDownFixedChannel.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // comboBoxCountry
            // 
            this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCountry.FormattingEnabled = true;
            this.comboBoxCountry.Location = new System.Drawing.Point(160, 37);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(151, 21);
            this.comboBoxCountry.TabIndex = 15;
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
            // 
            // comboBoxChannelCreation
            // 
            this.comboBoxChannelCreation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChannelCreation.FormattingEnabled = true;
            this.comboBoxChannelCreation.Location = new System.Drawing.Point(160, 203);
            this.comboBoxChannelCreation.Name = "comboBoxChannelCreation";
            this.comboBoxChannelCreation.Size = new System.Drawing.Size(151, 21);
            this.comboBoxChannelCreation.TabIndex = 21;
            this.comboBoxChannelCreation.SelectedIndexChanged += new System.EventHandler(this.comboBoxChannelCreation_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(78, 206);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(54, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "Channels:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 182);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(250, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Please select how you want to enter your channels:";
            // 
            // checkBoxUseIRBlaster
            // 
            this.checkBoxUseIRBlaster.AutoSize = true;
            this.checkBoxUseIRBlaster.Location = new System.Drawing.Point(160, 96);
            this.checkBoxUseIRBlaster.Name = "checkBoxUseIRBlaster";
            this.checkBoxUseIRBlaster.Size = new System.Drawing.Size(165, 17);
            this.checkBoxUseIRBlaster.TabIndex = 22;
            this.checkBoxUseIRBlaster.Text = "Use IR Blaster to control STB";
            this.checkBoxUseIRBlaster.UseVisualStyleBackColor = true;
            // 
            // comboBoxInputSource
            // 
            this.comboBoxInputSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInputSource.FormattingEnabled = true;
            this.comboBoxInputSource.Items.AddRange(new object[] {
            "SVideo",
            "Composite",
            "Tuner"});
            this.comboBoxInputSource.Location = new System.Drawing.Point(160, 69);
            this.comboBoxInputSource.Name = "comboBoxInputSource";
            this.comboBoxInputSource.Size = new System.Drawing.Size(109, 21);
            this.comboBoxInputSource.TabIndex = 23;
            this.comboBoxInputSource.SelectedIndexChanged += new System.EventHandler(this.comboBoxInputSource_SelectedIndexChanged);
            // 
            // checkBoxExtraInputs
            // 
            this.checkBoxExtraInputs.AutoSize = true;
            this.checkBoxExtraInputs.Location = new System.Drawing.Point(160, 116);
            this.checkBoxExtraInputs.Name = "checkBoxExtraInputs";
            this.checkBoxExtraInputs.Size = new System.Drawing.Size(132, 17);
            this.checkBoxExtraInputs.TabIndex = 24;
            this.checkBoxExtraInputs.Text = "A/V cable set installed";
            this.checkBoxExtraInputs.UseVisualStyleBackColor = true;
            this.checkBoxExtraInputs.CheckedChanged += new System.EventHandler(this.checkBoxExtraInputs_CheckedChanged);
            // 
            // numericUpDownRangeStart
            // 
            this.numericUpDownRangeStart.Location = new System.Drawing.Point(160, 230);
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
            this.numericUpDownRangeStart.Size = new System.Drawing.Size(55, 20);
            this.numericUpDownRangeStart.TabIndex = 25;
            this.numericUpDownRangeStart.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericUpDownRangeStart.Visible = false;
            // 
            // numericUpDownRangeStop
            // 
            this.numericUpDownRangeStop.Location = new System.Drawing.Point(256, 230);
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
            this.numericUpDownRangeStop.Size = new System.Drawing.Size(55, 20);
            this.numericUpDownRangeStop.TabIndex = 26;
            this.numericUpDownRangeStop.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericUpDownRangeStop.Visible = false;
            // 
            // labelRangeLabel
            // 
            this.labelRangeLabel.AutoSize = true;
            this.labelRangeLabel.Location = new System.Drawing.Point(225, 232);
            this.labelRangeLabel.Name = "labelRangeLabel";
            this.labelRangeLabel.Size = new System.Drawing.Size(20, 13);
            this.labelRangeLabel.TabIndex = 27;
            this.labelRangeLabel.Text = "To";
            this.labelRangeLabel.Visible = false;
            // 
            // AnalogSTBPage1
            // 
            this.Controls.Add(this.labelRangeLabel);
            this.Controls.Add(this.numericUpDownRangeStop);
            this.Controls.Add(this.numericUpDownRangeStart);
            this.Controls.Add(this.checkBoxExtraInputs);
            this.Controls.Add(this.comboBoxInputSource);
            this.Controls.Add(this.checkBoxUseIRBlaster);
            this.Controls.Add(this.comboBoxChannelCreation);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownFixedChannel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Name = "AnalogSTBPage1";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFixedChannel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRangeStop)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
