/*
 * Runs a satellite channel scan as a wizard page, driven entirely by a WinForms timer. The first
 * tick starts the scanner. Every later tick polls it for newly found channels, adds them as
 * checkable list rows, renumbers every row through the numbering helper and refreshes the status
 * text, until the scanner reports it has finished and Next and Back come back. Load caches every
 * stored channel keyed by source type, SID, TSID and ONID, and NextPage uses that cache to either
 * save a checked row as a new channel or update the stored copy. The host form is always reached
 * as Parent.Parent and cast to WizardForm.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;

using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    public class DVBSScanPage2 : WizardPage
    {
        
        /// <summary>
        /// Created in the constructor so the status label can be filled before Load runs; Start is
        /// deferred to the first timer tick.
        /// </summary>
        ScanBase scanner = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Set on the first tick so that Start and ShowStopButton run only once per page instance.
        /// </summary>
        bool scanStarted = false;
        /// <summary>
        /// Running total of every channel the scanner has returned, used only for the "channels
        /// found" count.
        /// </summary>
        List<Channel> allChannels = new List<Channel>();

        /// <summary>
        /// When false, encrypted channels are listed unchecked, so NextPage skips them unless the
        /// user ticks them.
        /// </summary>
        bool enableEncrypted = false;
        /// <summary>
        /// Stored channels keyed "SourceType:SID:TSID:ONID"; when two stored channels share a key,
        /// the later one overwrites the earlier entry.
        /// </summary>
        Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();

        public DVBSScanPage2(Board board, bool enableEncrypted) : base(board)
        {
            this.board = board;
            this.enableEncrypted = enableEncrypted;
            scanner = new ScanDVBS(board, null);
            InitializeComponent();
            // Must follow InitializeComponent, because that is where labelStatus is created.
            labelStatus.Text = scanner.GetStatus1();
        }

        public override string GetPageName()
        {
            return "Digital DVB-S Scan";
        }

        /// <summary>
        /// The timer is started here, but its first tick is raised on the UI thread only after this
        /// handler returns, so channelHash is always filled before scanning begins.
        /// </summary>
        private void DVBSScanPage2_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            timer1.Interval = 500;
            timer1.Start();

            MenuItem menuItemSelectAll = new MenuItem("Select All");
            menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);
            MenuItem menuItemDeselectAll = new MenuItem("Deselect All");
            menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);
            MenuItem menuItemSelectEncrypted = new MenuItem("Select Encrypted");
            menuItemSelectEncrypted.Click+= new EventHandler(menuItemSelectEncrypted_Click);
            MenuItem menuItemDeselectEncrypted = new MenuItem("Deselect Encrypted");
            menuItemDeselectEncrypted.Click += new EventHandler(menuItemDeselectEncrypted_Click);
            // All four entries only toggle checkboxes; the encrypted ones read Channel.Encrypted
            // from each row's Tag.
            listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { 
                menuItemSelectAll, menuItemDeselectAll, 
                menuItemSelectEncrypted, menuItemDeselectEncrypted 
            });

            foreach (Channel channel in Channel.GetAllChannels())
            {
                string key = channel.SourceType + ":" + channel.SID + ":" + channel.TSID+ ":" + channel.ONID;
                channelHash[key] = channel;
            }

            // Next stays disabled until the scan finishes or is stopped, so NextPage never works
            // on a half-built list.
            WizardForm f = (WizardForm)this.Parent.Parent;
            f.DisableNextButton();
            
            labelStatus.Text = scanner.GetStatus1();
        }

        void menuItemSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                item.Checked = true;
            }
        }

        void menuItemDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                item.Checked = false;
            }
        }

        void menuItemSelectEncrypted_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                Channel channel = (Channel)item.Tag;
                if (channel.Encrypted)
                {
                    item.Checked = true;
                }
            }
        }

        void menuItemDeselectEncrypted_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                Channel channel = (Channel)item.Tag;
                if (channel.Encrypted)
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Stops a running scan without touching the wizard buttons; once the timer has stopped,
        /// the scanner has already been stopped too, so nothing happens.
        /// </summary>
        public override void LeavePage()
        {
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
            }
        }

        /// <summary>
        /// Same as LeavePage, but also re-enables Next so the rows found so far can be kept.
        /// </summary>
        public override void StopScan()
        {
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();

                WizardForm f = (WizardForm)this.Parent.Parent;
                f.EnableNextButton();
            }
        }


        /// <summary>
        /// Only checked rows are used. A row whose key is not in channelHash is saved against this
        /// board and filed in the radio suite if its Description contains "radio" in any case (e.g.
        /// "Digital Radio"), otherwise in the TV suite. A known key is not saved again: the stored
        /// channel takes the scanned frequency if it differs and gets a mapping to this board. Both
        /// suites are then sorted and saved in one call.
        /// </summary>
        public override void NextPage()
        {
            // need to add all these to the most appropriate channel suite
            ChannelSuite suiteDigitalTV = ChannelSuite.GetSuiteDigitalTV();
            ChannelSuite suiteDigitalRadio = ChannelSuite.GetSuiteDigitalRadio();

            bool didSomethingOdd = false;

            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    Channel channel = (Channel)item.Tag;

                    if (channel.EpgSource == "default")
                    {
                        didSomethingOdd = true;
                    }

                    // Must match the key format built in Load, or every channel would look new and
                    // be saved a second time.
                    string key = channel.SourceType + ":" + channel.SID + ":" + channel.TSID + ":" + channel.ONID;
                    if (!channelHash.ContainsKey(key))
                    {
                        Logger.Debug("Creating new channel in DB: " + channel.PreferredNumber + "  " + channel.PreferredName);
                        channel.Save(board);

                        if (channel.Description.ToLower().Contains("radio"))
                        {
                            suiteDigitalRadio.Channels.Add(channel);
                        }
                        else
                        {
                            suiteDigitalTV.Channels.Add(channel);
                        }
                    }
                    else
                    {
                        Logger.Debug("Not creating duplicate channel in DB: " + channel.PreferredNumber + "  " + channel.PreferredName);
                        Channel dbChannel = channelHash[key];

                        // check if we should update the TP
                        if (dbChannel.Frequency != channel.Frequency)
                        {
                            Logger.Debug("Updating frequency of " + dbChannel.FormattedPreferredNumber + " to " + channel.Frequency);
                            dbChannel.Frequency = channel.Frequency;
                            dbChannel.Save();
                        }

                        dbChannel.CreateMapping(board);
                    }


                }
            }

            List<ChannelSuite> suites = new List<ChannelSuite>();
            suites.Add(SortSuite(suiteDigitalTV));
            suites.Add(SortSuite(suiteDigitalRadio));

            ChannelSuite.SaveSuites(suites,false);

        }

        /// <summary>
        /// Each tick runs three steps in order: start the scan once, absorb any new channels, then
        /// check whether scanning has ended.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (scanStarted == false)
            {
                scanStarted = true;
                scanner.Start();
                WizardForm f = (WizardForm)this.Parent.Parent;
                f.ShowStopButton();
            }

            List<Channel> channels = scanner.CheckForChannels();
            if (channels!= null && channels.Count > 0)
            {
   
                foreach (Channel channel in channels)
                {
                    // Rows start checked, except encrypted ones when enableEncrypted is false.
                    string text = "#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")";
                    ListViewItem item = new ListViewItem(text);
                    item.Tag = channel;
                    item.Checked = true;
                    if (enableEncrypted == false && channel.Encrypted)
                    {
                        item.Checked = false;
                    }
                    listViewChannels.Items.Add(item);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);

                    // Runs on a thread-pool thread so the UI tick does not wait for the mapping
                    // attempt; the lambda captures this iteration's channel.
                    Task.Factory.StartNew(() => GraceNoteHelper.GetInstance().AttemptGraceNoteMapping(channel));
                }

                allChannels.AddRange(channels);
                // Exactly one channel uses the singular translated phrase; three channels give "3
                // channels found".
                string channelsFoundStatus = allChannels.Count + " " + LanguageServices.GetInstance().GetTranslation("channels found");
                if (allChannels.Count == 1)
                {
                    channelsFoundStatus = LanguageServices.GetInstance().GetTranslation("1 channel found");
                }

                WizardForm f = (WizardForm)this.Parent.Parent;
                f.SetLowerStatus(channelsFoundStatus);

                ChannelNumberHelper numberHelper = ChannelNumberHelper.GetInstance();

                // we might want to update some channel numbers now
                // try and update those with LCNs first
                foreach (ListViewItem item in listViewChannels.Items)
                {
                    Channel channel = (Channel)item.Tag;
                    if (channel.LCN != 0)
                    {
                        numberHelper.CheckChannelNumber(channel);
                    }
                    // Every row's text is rebuilt, not only the renumbered ones, so the display
                    // follows whatever PreferredNumber the helper leaves.
                    string text = "#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")";

                    item.Text = text;
                }

                // do all those without LCNs now, then we won't fill in any gaps in the LCN numbering
                foreach (ListViewItem item in listViewChannels.Items)
                {
                    Channel channel = (Channel)item.Tag;
                    if (channel.LCN == 0)
                    {
                        numberHelper.CheckChannelNumber(channel);
                    }
                    string text = "#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")";

                    item.Text = text;
                }
            }

            labelStatus.Text = scanner.GetStatus1();
            // Once the scanner reports it is done, the timer stops so it is no longer polled, and
            // the wizard swaps the Stop button for Next and Back.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                WizardForm f = (WizardForm)this.Parent.Parent;
                f.HideStopButton();

                f.EnableNextButton();
                f.ShowBackButton();
            }
        }

        /// <summary>
        /// components owns timer1, so disposing it also disposes the timer.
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.labelStatus = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // listViewChannels
            // 
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 26);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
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
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 7);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "Scan status message goes here...";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DVBSScanPage2
            // 
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "DVBSScanPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.DVBSScanPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
