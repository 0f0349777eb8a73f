/*
 * Lets the user pick a transponder from a satellites XML file, scan it on the board's DVB-S source
 * and choose which channels to keep. Load reads the XML, indexes existing channels by key and
 * fills the satellite list from the first DVB-S source's LNBs. Choosing a satellite fills the
 * frequencies, and choosing a frequency fills the symbol rate and polarisation. Start Scan runs a
 * 500 ms timer: its first tick builds a one-transponder XML string and starts a ScanDVBS, and
 * later ticks poll for channels until scanning ends. NextPage saves checked channels that are not
 * yet known, maps known ones to the board, then saves the sorted suites.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using MivoLin.MultiMedia.DeviceScanning;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
    public class DVBSManualScanPage : WizardPage
    {
        /// <summary>
        /// Null outside a scan; created on the first timer tick and set back to null when the scan
        /// ends or is stopped.
        /// </summary>
        private MivoLin.MultiMedia.DeviceScanning.ScanBase scanner = null;
        /// <summary>
        /// Only appended to; its count drives the "channels found" text in the wizard's lower
        /// status line.
        /// </summary>
        private List<Channel> allChannels = new List<Channel>();
        /// <summary>
        /// False tells the next timer tick that it must build and start a new scanner before
        /// polling.
        /// </summary>
        private bool scanStarted = false;
        /// <summary>
        /// When false, encrypted channels found by the scan are listed unchecked.
        /// </summary>
        private bool enableEncrypted = false;
        /// <summary>
        /// Loaded once in Load and queried by both combo box handlers for transponder attributes.
        /// </summary>
        private XmlDocument satelliteDoc;
        /// <summary>
        /// Existing channels keyed as SourceType, SID, TSID and ONID joined by colons; NextPage
        /// uses the same key to decide between creating a channel and only mapping it. A duplicate
        /// key keeps the last channel read.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();


        #region Construction

        public DVBSManualScanPage(Board board, bool enableEncrypted)
            : base(board)
        {
            this.board = board;
            this.enableEncrypted = enableEncrypted;

            InitializeComponent();
            // Clears the designer's placeholder status text.
            labelStatus.Text = "";
        }

        public override string GetPageName()
        {
            return "Digital DVB-S Scan";
        }

        private void DVBSManualScanPage_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);
            satelliteDoc = new System.Xml.XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            satelliteDoc.XmlResolver = null;
            // Plain concatenation, so the data directory string must already end with a path
            // separator.
            string file = SystemSettings.GetInstance().GetDataDirectory() + @"satellites.xml";
            satelliteDoc.Load(file);

            System.Windows.Forms.MenuItem menuItemSelectAll = new System.Windows.Forms.MenuItem("Select All");
            menuItemSelectAll.Click += new System.EventHandler(menuItemSelectAll_Click);
            System.Windows.Forms.MenuItem menuItemDeselectAll = new System.Windows.Forms.MenuItem("Deselect All");
            menuItemDeselectAll.Click += new System.EventHandler(menuItemDeselectAll_Click);
            System.Windows.Forms.MenuItem menuItemSelectEncrypted = new System.Windows.Forms.MenuItem("Select Encrypted");
            menuItemSelectEncrypted.Click += new System.EventHandler(menuItemSelectEncrypted_Click);
            System.Windows.Forms.MenuItem menuItemDeselectEncrypted = new System.Windows.Forms.MenuItem("Deselect Encrypted");
            menuItemDeselectEncrypted.Click += new System.EventHandler(menuItemDeselectEncrypted_Click);
            ContextMenu channelMenu = new ContextMenu(new System.Windows.Forms.MenuItem[] { menuItemSelectAll, menuItemDeselectAll, menuItemSelectEncrypted, menuItemDeselectEncrypted });
            listViewChannels.ContextMenu = channelMenu;
            // Built before any scan so rescanned channels can be matched against what is already
            // stored.
            foreach (Channel c in Channel.GetAllChannels())
            {
                string key = c.SourceType + ":" + c.SID + ":" + c.TSID + ":" + c.ONID;
                channelHash[key] = c;
            }

            // Only the first DVB-S source is used.
            foreach (BoardSource bs in board.Sources)
            {
                if (bs is BoardSourceDVBS)
                {
                    BoardSourceDVBS dvbsSource = (BoardSourceDVBS)bs;
                    foreach (BoardSourceDVBS.LNB lnb in dvbsSource.LNBs)
                    {
                        comboBoxSatellite.Items.Add(lnb.SatelliteName);
                    }
                    //Break out when have loop once
                    break;
                }
            }

            // Fires comboBoxSatellite_SelectedIndexChanged, which fills the frequency list; with
            // no LNBs the list is empty and setting index 0 throws ArgumentOutOfRangeException.
            comboBoxSatellite.SelectedIndex = 0;

            ((WizardForm)Parent.Parent).DisableNextButton();
            // Next stays disabled until a scan finishes or is stopped.
            labelStatus.Text = "";
        }



        #endregion

        private void menuItemSelectAll_Click(object sender, System.EventArgs e)
        {
            foreach (System.Windows.Forms.ListViewItem lvi in listViewChannels.Items)
            {
                lvi.Checked = true;
            }
        }

        private void menuItemDeselectAll_Click(object sender, System.EventArgs e)
        {
            foreach (System.Windows.Forms.ListViewItem lvi in listViewChannels.Items)
            {
                lvi.Checked = false;
            }
        }

        private void menuItemSelectEncrypted_Click(object sender, System.EventArgs e)
        {
            foreach (System.Windows.Forms.ListViewItem lvi in listViewChannels.Items)
            {
                // Tag holds the Channel attached when the item was added in timer1_Tick.
                Channel chan = (Channel)lvi.Tag;
                if (chan.Encrypted)
                    lvi.Checked = true;
            }
        }

        private void menuItemDeselectEncrypted_Click(object sender, System.EventArgs e)
        {
            foreach (System.Windows.Forms.ListViewItem lvi in listViewChannels.Items)
            {
                Channel chan = (Channel)lvi.Tag;
                if (chan.Encrypted)
                    lvi.Checked = false;
            }
        }

        //Called when user clicks the back button
        public override void LeavePage()
        {
            // Only acts while a scan is running; scanner and scanStarted are left as they are.
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
            }
        }

        //Called by wizard when user clicks the stop button
        public override void StopScan()
        {
            if (timer1.Enabled)
            {
                // Resets everything a new scan needs, so a later Start Scan builds a fresh scanner
                // on its first tick.
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)Parent.Parent).EnableNextButton();
                buttonStartScan.Enabled = true;
                scanStarted = false;
                scanner = null;
            }
        }


        //Called by wizard when user clicks the next button
        public override void NextPage()
        {
            // Only checked items are processed; unchecked channels are dropped.
            ChannelSuite suiteDigitalTV = ChannelSuite.GetSuiteDigitalTV();
            ChannelSuite suiteDigitalRadio = ChannelSuite.GetSuiteDigitalRadio();
            foreach (System.Windows.Forms.ListViewItem lvi in listViewChannels.Items)
            {
                if (lvi.Checked)
                {
                    Channel newChan = (Channel)lvi.Tag;
                    string key = newChan.SourceType + ":" + newChan.SID + ":" + newChan.TSID + ":" + newChan.ONID;
                    // A channel not found in the existing list is saved, then goes into the radio
                    // suite when its description contains "radio" in any case, or into the TV
                    // suite otherwise.
                    if (channelHash.ContainsKey(key) == false)
                    {
                        Logger.Debug("Creating new channel in DB: " + newChan.PreferredNumber + "  " + newChan.PreferredName);
                        newChan.Save(board);
                        (newChan.Description.ToLower().Contains("radio") ? suiteDigitalRadio : suiteDigitalTV).Channels.Add(newChan);
                    }
                    //This was a re-scan, so don't create a duplicate channel in the channel table... but make sure to set the tuner mapping.
                    else
                    {
                        Logger.Debug("Not creating duplicate channel in DB: " + newChan.PreferredNumber + "  " + newChan.PreferredName);
                        // The stored channel gets the board mapping, not the scanned copy, so the
                        // channel table gains no second entry.
                        Channel c = channelHash[key];
                        c.CreateMapping(board);
                    }
                }
            }
            // Both suites are sorted before saving, whether or not anything was added to them.
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suiteDigitalTV), SortSuite(suiteDigitalRadio) }, false);
        }


        //Called every 500ms
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            if (scanStarted == false)
            {
                // Set first so that later ticks skip this block and only poll.
                scanStarted = true;

                string xmlString = "";
                xmlString += "<satellites>\r\n";
                xmlString += "  <sat name=\"0.0 Manual Freq Scan\" flags=\"5\" position=\"0\">\r\n";
                // The frequency combo shows values divided by 1000, so "000" restores the original
                // units: 11778 is sent as 11778000. Polarisation goes in as the H or V text, with
                // fec_inner fixed at 0.
                xmlString += "    <transponder frequency=\"" + comboBoxFrequency.Text + "000\" symbol_rate=\"" + comboBoxSymbolRate.Text + "\" polarization=\"" + comboBoxPolarisation.Text + "\" fec_inner=\"0\" broadcast_type=\"DVB-S1\"></transponder>\r\n";
                xmlString += "  </sat>\r\n";
                xmlString += "</satellites>\r\n";

                List<BoardSourceDVBS.LNB> lnbs = null;
                foreach (MivoLin.Core.BoardSource source in board.Sources)
                {
                    if (source is MivoLin.Core.BoardSourceDVBS)
                    {
                        lnbs = ((MivoLin.Core.BoardSourceDVBS)source).LNBs;
                        break;
                    }
                }
                // Needs a DVB-S source on the board; with none, lnbs stays null and this loop
                // throws NullReferenceException.
                foreach (BoardSourceDVBS.LNB lnb in lnbs)
                {
                    // The assignment compiles only because LNB is a class, so it renames the
                    // objects held in the source's list to the name of the sat in the generated
                    // XML.
                    lnb.SatelliteName = "0.0 Manual Freq Scan";
                }

                scanner = new ScanDVBS(board, xmlString);

                scanner.Start();
                ((WizardForm)Parent.Parent).ShowStopButton();
            }

            // Polled each tick; a null or empty result means no new channels arrived since the
            // last poll.
            List<Channel> newChannels = scanner.CheckForChannels();
            if (newChannels != null && newChannels.Count > 0)
            {
                foreach (Channel chan in newChannels)
                {
                    System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem("#" + chan.PreferredNumber + "    " + chan.PreferredName + "    (" + chan.Description + ")");
                    lvi.Tag = chan;
                    lvi.Checked = true;
                    // Encrypted channels start unchecked unless the page was built with
                    // enableEncrypted.
                    if (enableEncrypted == false && chan.Encrypted == true)
                    {
                        lvi.Checked = false;
                    }
                    listViewChannels.Items.Add(lvi);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }
                allChannels.AddRange(newChannels);

                //Update the lower status line
                string str = allChannels.Count.ToString() + " " + LanguageServices.GetInstance().GetTranslation("channels found");
                // Replaces the plural message with a separate singular translation when exactly
                // one channel is known.
                if (allChannels.Count == 1) str = LanguageServices.GetInstance().GetTranslation("1 channel found");

                ((WizardForm)Parent.Parent).SetLowerStatus(str);

                //Make sure logical channel number and analog logical channel number in list view
                //are sorted to corrispond with viewer's preferences.
                ChannelNumberHelper cNumberHelper = ChannelNumberHelper.GetInstance();

                //First we do the ones with LCNs
                foreach (System.Windows.Forms.ListViewItem cLvi in listViewChannels.Items)
                {
                    Channel chan = (Channel)cLvi.Tag;
                    if (chan.LCN != 0)
                    {
                        cNumberHelper.CheckChannelNumber(chan);
                    }
                    cLvi.Text = "#" + chan.PreferredNumber + "    " + chan.PreferredName + "    (" + chan.Description + ")";
                }

                //Then we do the ones without LCNs
                foreach (System.Windows.Forms.ListViewItem cLvi in listViewChannels.Items)
                {
                    Channel chan = (Channel)cLvi.Tag;
                    if (chan.LCN == 0)
                    {
                        cNumberHelper.CheckChannelNumber(chan);
                    }
                    cLvi.Text = "#" + chan.PreferredNumber + "    " + chan.PreferredName + "    (" + chan.Description + ")";
                }
            }

            // Updated on every tick, even when no new channels arrived.
            labelStatus.Text = scanner.GetStatus1();

            // Natural end of a scan: same reset as StopScan, plus hiding the wizard's stop button.
            if (scanner.StillScanning() == false)
            {
                scanner.Stop();
                timer1.Stop();

                ((WizardForm)Parent.Parent).EnableNextButton();
                ((WizardForm)Parent.Parent).HideStopButton();

                buttonStartScan.Enabled = true;
                scanStarted = false;
                scanner = null;
            }
        }

        private void comboBoxSatellite_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            comboBoxFrequency.Items.Clear();
            comboBoxSymbolRate.Items.Clear();
            XmlNodeList transponders;
            // The satellite name is placed inside double quotes in the XPath, so it must match a
            // sat's name attribute exactly.
            transponders = satelliteDoc.SelectNodes("/satellites/sat[@name=\"" + comboBoxSatellite.Text + "\"]/transponder");
            foreach (XmlNode transponder in transponders)
            {
                // Integer division for display: 11778000 becomes 11778. int.Parse throws if the
                // attribute is not an integer.
                int frequency = int.Parse(transponder.Attributes.GetNamedItem("frequency").InnerText) / 1000;
                comboBoxFrequency.Items.Add(frequency.ToString());
            }
            if (comboBoxFrequency.Items.Count > 0)
            {
                // Fires comboBoxFrequency_SelectedIndexChanged, which fills symbol rate and
                // polarisation for this first frequency.
                comboBoxFrequency.SelectedIndex = 0;
            }
        }

        private void comboBoxFrequency_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            comboBoxSymbolRate.Items.Clear();
            XmlNodeList transponders;
            transponders = satelliteDoc.SelectNodes("/satellites/sat[@name=\"" + comboBoxSatellite.Text + "\"]/transponder");
            foreach (XmlNode transponder in transponders)
            {
                // Matches only attributes equal to the shown value followed by "000": 11778500 is
                // shown as 11778 but never matches, because 11778 becomes 11778000.
                if (transponder.Attributes.GetNamedItem("frequency").InnerText == comboBoxFrequency.Text + "000")
                {
                    // Each matching transponder adds its symbol rate, and the polarisation is set
                    // again for each match, so the last match wins.
                    comboBoxSymbolRate.Items.Add(transponder.Attributes.GetNamedItem("symbol_rate").InnerText);
                    string polarisation = "H";
                    // Numeric codes 1 and 2 map to H and V; letters pass through, and any other
                    // value stays H.
                    switch (transponder.Attributes.GetNamedItem("polarization").InnerText)
                    {
                        case "1":
                            polarisation = "H";
                            break;
                        case "2":
                            polarisation = "V";
                            break;
                        case "V":
                            polarisation = "V";
                            break;
                        case "H":
                            polarisation = "H";
                            break;
                    }
                    // FindString returns the first item starting with the text; the designer fills
                    // the list with H and V only.
                    comboBoxPolarisation.SelectedIndex = comboBoxPolarisation.FindString(polarisation);
                }
            }
            if (comboBoxSymbolRate.Items.Count > 0)
            {
                comboBoxSymbolRate.SelectedIndex = 0;
            }
            if (comboBoxPolarisation.Items.Count < 0)
            {
                comboBoxPolarisation.SelectedIndex = 0;
            }
        }

        private void buttonStartScan_Click(object sender, System.EventArgs e)
        {
            buttonStartScan.Enabled = false;
            // Clears items from an earlier scan; the scanner itself is created on the first timer
            // tick.
            listViewChannels.Items.Clear();
            labelStatus.Text = "Starting device. Please Wait.";

            // Sets the 500 ms polling period that timer1_Tick relies on.
            timer1.Interval = 500;
            timer1.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes timer1, which was created with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer Code

        // Required designer variable.
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxSatellite;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxFrequency;
        private System.Windows.Forms.ComboBox comboBoxPolarisation;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxSymbolRate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonStartScan;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.labelStatus = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxSatellite = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxFrequency = new System.Windows.Forms.ComboBox();
            this.comboBoxPolarisation = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxSymbolRate = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonStartScan = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewChannels
            // 
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 131);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 132);
            this.listViewChannels.TabIndex = 0;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderChannel
            // 
            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 380;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 116);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "Scan status message goes here...";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Satellite:";
            // 
            // comboBoxSatellite
            // 
            this.comboBoxSatellite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSatellite.FormattingEnabled = true;
            this.comboBoxSatellite.Location = new System.Drawing.Point(79, 6);
            this.comboBoxSatellite.Name = "comboBoxSatellite";
            this.comboBoxSatellite.Size = new System.Drawing.Size(320, 21);
            this.comboBoxSatellite.TabIndex = 3;
            this.comboBoxSatellite.SelectedIndexChanged += new System.EventHandler(this.comboBoxSatellite_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Frequency:";
            // 
            // comboBoxFrequency
            // 
            this.comboBoxFrequency.FormattingEnabled = true;
            this.comboBoxFrequency.Location = new System.Drawing.Point(79, 33);
            this.comboBoxFrequency.Name = "comboBoxFrequency";
            this.comboBoxFrequency.Size = new System.Drawing.Size(90, 21);
            this.comboBoxFrequency.TabIndex = 5;
            this.comboBoxFrequency.SelectedIndexChanged += new System.EventHandler(this.comboBoxFrequency_SelectedIndexChanged);
            // 
            // comboBoxPolarisation
            // 
            this.comboBoxPolarisation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPolarisation.FormattingEnabled = true;
            this.comboBoxPolarisation.Items.AddRange(new object[] {
            "H",
            "V"});
            this.comboBoxPolarisation.Location = new System.Drawing.Point(79, 85);
            this.comboBoxPolarisation.Name = "comboBoxPolarisation";
            this.comboBoxPolarisation.Size = new System.Drawing.Size(90, 21);
            this.comboBoxPolarisation.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Polarization:";
            // 
            // comboBoxSymbolRate
            // 
            this.comboBoxSymbolRate.FormattingEnabled = true;
            this.comboBoxSymbolRate.Location = new System.Drawing.Point(79, 59);
            this.comboBoxSymbolRate.Name = "comboBoxSymbolRate";
            this.comboBoxSymbolRate.Size = new System.Drawing.Size(90, 21);
            this.comboBoxSymbolRate.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 62);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Symbol Rate:";
            // 
            // buttonStartScan
            // 
            this.buttonStartScan.Location = new System.Drawing.Point(324, 85);
            this.buttonStartScan.Name = "buttonStartScan";
            this.buttonStartScan.Size = new System.Drawing.Size(75, 23);
            this.buttonStartScan.TabIndex = 10;
            this.buttonStartScan.Text = "Start Scan";
            this.buttonStartScan.UseVisualStyleBackColor = true;
            this.buttonStartScan.Click += new System.EventHandler(this.buttonStartScan_Click);
            // 
            // DVBSManualScanPage
            // 
            this.Controls.Add(this.buttonStartScan);
            this.Controls.Add(this.comboBoxSymbolRate);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxPolarisation);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxFrequency);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxSatellite);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "DVBSManualScanPage";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.DVBSManualScanPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
