/*
 * Drives an FM station scan from a Windows Forms timer and turns the ticked results into channels
 * on the board. Load fills channelHash from the existing FM channels, fills the country list and
 * disables Next. Start Scan clears the list and starts the timer, and the first tick creates and
 * starts the scanner for the chosen country. Each tick then polls the scanner, appends new
 * stations ticked and shows its status; once the scanner reports it is done, the tick restores the
 * controls and reports the count. scanStarted and timer1.Enabled together mark a scan in progress,
 * which LeavePage and StopScan check before stopping the scanner and timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// FM radio setup page. The country picks the band (fm.xml); Start Scan sweeps it with ScanFM
    /// from a timer and lists each station found, ticked. NextPage saves the ticked stations not
    /// yet in the database and maps those that are.
    /// </summary>
    public class AnalogFMPage1 : WizardPage
    {
        /// <summary>
        /// Created on the first tick of each scan, so it is null until a scan has started;
        /// LeavePage and StopScan only touch it while the timer is running.
        /// </summary>
        private ScanBase scanner = null;
        /// <summary>
        /// Tells the first tick of a scan to create the scanner; it is reset to false when a scan
        /// ends or is stopped, so the next Start Scan builds a fresh scanner.
        /// </summary>
        private bool scanStarted = false;
        /// <summary>
        /// Existing FM channels keyed as SourceType:ChannelNumber:Frequency, e.g. "FM:0:98100000".
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();
        /// <summary>
        /// Maps a country name to its numeric code; the keys fill the combo box, and the selected
        /// name looks up the code passed to ScanFM.
        /// </summary>
        private Dictionary<string, int> countryCodes = new Dictionary<string, int>();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxCountry;
        private System.Windows.Forms.Button buttonStartScan;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Timer timer1;

        public AnalogFMPage1(Board board)
            : base(board)
        {
            countryCodes = CountryCodes.GetInstance().GetCountryCodes();
            InitializeComponent();
            labelStatus.Text = "";
        }

        public override string GetPageName()
        {
            return "Analog FM Radio Scan";
        }

        private void AnalogFMPage1_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            foreach (Channel ch in Channel.GetAllChannels())
            {
                if (ch.SourceType == "FM")
                {
                    // Only FM channels are kept, so the SourceType part of every key is "FM"; a
                    // later channel with the same key overwrites an earlier one.
                    channelHash[ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency] = ch;
                }
            }

            // As on the other analog pages: the stored country or its translation, else the
            // first entry.
            comboBoxCountry.Sorted = true;
            foreach (string country in countryCodes.Keys)
            {
                comboBoxCountry.Items.Add(country);
            }
            string currentCountry = SystemSettings.GetInstance().GetCountryName();
            if (!comboBoxCountry.Items.Contains(currentCountry))
            {
                currentCountry = languageServices.GetTranslation(currentCountry);
            }
            // FindStringExact gives -1 when no item matches; Math.Max turns that into 0, the first
            // country in sorted order.
            comboBoxCountry.SelectedIndex = Math.Max(0, comboBoxCountry.FindStringExact(currentCountry));

            // Next waits for a scan, as on the manual DVB-S scan page.
            ((WizardForm)Parent.Parent).DisableNextButton();
        }

        private void buttonStartScan_Click(object sender, EventArgs e)
        {
            // The country stays locked while the timer runs, because the first tick reads
            // comboBoxCountry.Text to build the scanner.
            buttonStartScan.Enabled = false;
            comboBoxCountry.Enabled = false;
            // Clearing the list means a rescan replaces earlier results, so only stations from the
            // latest scan reach NextPage.
            listViewChannels.Items.Clear();
            // Each tick judges at most one frequency, after the scanner's wait (ScanWaitFM).
            timer1.Interval = 100;
            timer1.Start();
        }

        public override void NextPage()
        {
            // Only ticked rows count. A new station is saved with the board; a station whose
            // SourceType:ChannelNumber:Frequency key is already stored has that stored channel
            // mapped to the board instead, so it is not written twice.
            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    Channel ch = (Channel)item.Tag;
                    string key = ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency;
                    if (!channelHash.ContainsKey(key))
                    {
                        Logger.Debug("Creating new channel in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
                        ch.Save(board);
                    }
                    else
                    {
                        channelHash[key].CreateMapping(board);
                    }
                }
            }

            base.NextPage();
        }

        public override void LeavePage()
        {
            // Stops the scanner and timer only if the timer is running; unlike StopScan, it leaves
            // the buttons and Next as they are.
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
            }
        }

        public override void StopScan()
        {
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)Parent.Parent).EnableNextButton();
                buttonStartScan.Enabled = true;
                comboBoxCountry.Enabled = true;
                scanStarted = false;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!scanStarted)
            {
                scanStarted = true;
                // The scanner is built from the country selected when the scan began; the combo
                // stays disabled until the scan ends.
                scanner = new ScanFM(board, comboBoxCountry.Text, countryCodes[comboBoxCountry.Text], 0, 0);
                scanner.Start();
                ((WizardForm)Parent.Parent).ShowStopButton();
            }

            // Null means nothing new on this tick; each returned station is added ticked and
            // scrolled into view.
            List<Channel> channels = scanner.CheckForChannels();
            if (channels != null)
            {
                foreach (Channel ch in channels)
                {
                    ListViewItem newItem = new ListViewItem(ch.PreferredName);
                    newItem.Tag = ch;
                    newItem.Checked = true;
                    listViewChannels.Items.Add(newItem);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }
            }

            labelStatus.Text = scanner.GetStatus1();

            // Completion restores the same controls as StopScan and also hides Stop and shows
            // Back; the reported count is the number of list rows, all of which come from this
            // scan.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)Parent.Parent).HideStopButton();
                ((WizardForm)Parent.Parent).EnableNextButton();
                ((WizardForm)Parent.Parent).ShowBackButton();
                ((WizardForm)Parent.Parent).SetLowerStatus(listViewChannels.Items.Count + " " + languageServices.GetTranslation("stations found"));
                buttonStartScan.Enabled = true;
                comboBoxCountry.Enabled = true;
                scanStarted = false;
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.buttonStartScan = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Text = "Country:";

            this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCountry.Location = new System.Drawing.Point(60, 5);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(151, 21);
            this.comboBoxCountry.TabIndex = 1;

            this.buttonStartScan.Location = new System.Drawing.Point(310, 4);
            this.buttonStartScan.Name = "buttonStartScan";
            this.buttonStartScan.Size = new System.Drawing.Size(100, 23);
            this.buttonStartScan.TabIndex = 2;
            this.buttonStartScan.Text = "Start Scan";
            this.buttonStartScan.Click += new System.EventHandler(this.buttonStartScan_Click);

            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 34);
            this.labelStatus.Name = "labelStatus";

            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 54);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 206);
            this.listViewChannels.TabIndex = 3;
            this.listViewChannels.View = System.Windows.Forms.View.Details;

            this.columnHeaderChannel.Text = "Station";
            this.columnHeaderChannel.Width = 380;

            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.buttonStartScan);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "AnalogFMPage1";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogFMPage1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
