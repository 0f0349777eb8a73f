/*
 * Runs a terrestrial digital channel scan as a wizard page, polled by a 500 ms timer. Each tick
 * starts the scanner once, takes the latest batch of channels with a quality figure, drops or
 * replaces duplicates by quality, lists the rest as checkable rows, fills missing LCNs from the
 * scanner's LCN map and renumbers all rows. When the scanner stops, Next is enabled; NextPage then
 * moves clashing checked channels to free numbers and either saves them as new channels or updates
 * the stored copy found in channelHash. The page title depends on the board model number, two
 * settings and DVB-T2 support.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using System.Threading.Tasks;

namespace MivoLin.MultiMedia.Wizard
{
    public class DVBTScanPage2 : WizardPage
    {
        Board board;
        /// <summary>
        /// Created in Load, not the constructor; LeavePage and StopScan touch it only while the
        /// timer is enabled, and that state is only visible to them after Load has assigned it.
        /// </summary>
        ScanDVBT scanner = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Timer timer1;
        
        bool scanStarted = false;
        List<Channel> allChannels = new List<Channel>();

        bool enableEncrypted = false;
        /// <summary>
        /// Stored channels keyed "SourceType:SID:TSID:ONID", which NextPage uses to tell new
        /// channels from known ones.
        /// </summary>
        Dictionary<string, Channel> channelHash = new Dictionary<string,Channel>();

        /// <summary>
        /// Quality of the row currently listed for each "SID:TSID:ONID"; unlike channelHash, this
        /// key has no source type.
        /// </summary>
        Dictionary<string, int> alreadyGotQuality = new Dictionary<string, int>();
        Dictionary<string, Channel> alreadyGotChannel = new Dictionary<string, Channel>();

        bool gotLCNMap = false;

        bool firstChannels = true;

        public DVBTScanPage2(Board board,bool enableEncrypted) : base(board)
        {
            this.board = board;
            this.enableEncrypted = enableEncrypted;
            InitializeComponent();
        }

        /// <summary>
        /// Checks run in order and the first match wins: the listed model-number ranges and values
        /// give the DMB-T title, then the ShowDMBT setting, then ShowISDB-Tb, and only after that
        /// does DVB-T2 support choose between the two DVB-T titles. A setting counts only when it
        /// is exactly "true". For example, ModelNo 128500 gets the DMB-T title even with
        /// ShowISDB-Tb on.
        /// </summary>
        public override string GetPageName()
        {
            if (board.ModelNo >= 50000 && board.ModelNo <= 50999) // atsc
            {
                return "Digital DMB-T Setup";
            }
            else if (board.ModelNo >= 128000 && board.ModelNo <= 128999) // dual ota atsc
            {
                return "Digital DMB-T Setup";
            }
            else if ((board.ModelNo == 134009) ||
                     (board.ModelNo == 134049) ||
                     (board.ModelNo == 134109) ||
                     (board.ModelNo == 134149) ||
                     (board.ModelNo == 134209) ||
                     (board.ModelNo == 134309)
                
                )
            {
                return "Digital DMB-T Setup";
            }

            else if (SystemSettings.GetInstance().GetSetting("/Settings/ShowDMBT", "false") == "true")
            {
                return "Digital DMB-T Setup";
            }
            else if (SystemSettings.GetInstance().GetSetting("/Settings/ShowISDB-Tb", "false") == "true")
            {
                return "Digital ISDB-Tb Setup";
            }
            if (board.SupportsDVBT2)
            {
                return "Digital DVB-T/T2 Scan";
            }
            else
            {
                return "Digital DVB-T Scan";
            }
        }

        private void DVBTScanPage2_Load(object sender, EventArgs e)
        {
            // The timer can start before scanner is created below, because its first tick is
            // raised on this UI thread only after the handler returns.
            timer1.Interval = 500;
            timer1.Start();
            RecursivelyTranslate(this);


            MenuItem menuItemSelectAll = new MenuItem("Select All");
            menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);
            MenuItem menuItemDeselectAll = new MenuItem("Deselect All");
            menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);
            MenuItem menuItemSelectEncrypted = new MenuItem("Select Encrypted");
            menuItemSelectEncrypted.Click += new EventHandler(menuItemSelectEncrypted_Click);
            MenuItem menuItemDeselectEncrypted = new MenuItem("Deselect Encrypted");
            menuItemDeselectEncrypted.Click += new EventHandler(menuItemDeselectEncrypted_Click);
            listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { 
                menuItemSelectAll, menuItemDeselectAll, 
                menuItemSelectEncrypted, menuItemDeselectEncrypted 
            });

            WizardForm f = (WizardForm)this.Parent.Parent;
            f.DisableNextButton();

            scanner = new ScanDVBT(board);

            foreach (Channel channel in Channel.GetAllChannels())
            {
                string key = channel.SourceType + ":" + channel.SID + ":" + channel.TSID+ ":" + channel.ONID;
                channelHash[key] = channel;
            }
     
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

        public override void LeavePage()
        {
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

                WizardForm f = (WizardForm)this.Parent.Parent;
                f.EnableNextButton();
            }
        }


        /// <summary>
        /// Works in two stages: find the next free number, then walk the checked rows, moving any
        /// whose number is taken and saving or updating each one.
        /// </summary>
        public override void NextPage()
        {
            // need to add all these to the most appropriate channel suite
            ChannelSuite suiteDigitalTV = ChannelSuite.GetSuiteDigitalTV();
            ChannelSuite suiteDigitalRadio = ChannelSuite.GetSuiteDigitalRadio();
            
            // Numbers a checked row must move away from; it grows as rows are accepted, so two
            // scanned rows cannot keep the same number.
            List<int> existingChannelNumbers = new List<int>();

            // first, find the highest channel number
            int channelNumber = 1; // default if none found
            // A stored number is recorded only when it is at least the running next-free value;
            // with stored numbers 1, 2, 5 in that order, channelNumber ends at 6 and the list
            // holds 1, 2 and 5.
            foreach (Channel channel in Channel.GetAllChannels())
            {
                if (channel.PreferredNumber >= channelNumber)
                {
                    channelNumber = channel.PreferredNumber + 1;
                    existingChannelNumbers.Add(channel.PreferredNumber);
                }
            }

            // Scanned rows, checked or not, also push the next free number above their own, so a
            // moved channel never lands on a number that a listed row already shows.
            foreach (ListViewItem item in listViewChannels.Items)
            {
                Channel channel = (Channel)item.Tag;
                if (channel.PreferredNumber >= channelNumber)
                {
                    channelNumber = channel.PreferredNumber + 1;
                }
            }

            // Overrides everything above, so moved channels are numbered from 800 upward.
            if (SystemSettings.GetInstance().GetCountryName() == "Singapore")
            {
                Logger.Debug("singapore LCN-less channels in the 800+ range");
                channelNumber = 800;
            }

            // now add channels
            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    // Example: stored 1, 2, 5 and channelNumber 6; a checked row at #2 becomes #6,
                    // and the next clash goes to #7.
                    Channel channel = (Channel)item.Tag;

                    // try to re-use channel numbers if we can!
                    if (existingChannelNumbers.Contains(channel.PreferredNumber))
                    {
                        Logger.Debug("Channel number clash on (" + channel.PreferredNumber + ": " + channel.PreferredName + "). Moving to #" + channelNumber + ".");
                        channel.PreferredNumber = channelNumber;
            
                        channelNumber++;
                    }
 
                    string key = channel.SourceType + ":" + channel.SID + ":" + channel.TSID + ":" + channel.ONID;

                    // New channels are saved against this board and filed in the radio suite when
                    // Description contains "radio" in any case, otherwise in the TV suite. Only
                    // new channels get the background mapping attempt.
                    if (!channelHash.ContainsKey(key))
                    {
                        Logger.Debug("Creating new channel in DB: " + channel.PreferredNumber + "	" + channel.PreferredName + " key: " + key); 
                        channel.Save(board);

                        if (channel.Description.ToLower().Contains("radio"))
                        {
                            suiteDigitalRadio.Channels.Add(channel);
                        }
                        else
                        {
                            suiteDigitalTV.Channels.Add(channel);
                        }

                        Task.Factory.StartNew(() => GraceNoteHelper.GetInstance().AttemptGraceNoteMapping(channel));
                    }
                    else
                    {
                        Logger.Debug("Channel already in DB: " + channel.PreferredNumber + "	" + channel.PreferredName + " key: " + key);
                        Channel dbChannel = channelHash[key];

                        // check if we should update the TP
                        if (dbChannel.Frequency != channel.Frequency)
                        {
                            Logger.Debug("Updating frequency of " + dbChannel.FormattedPreferredNumber + " to " +channel.Frequency);
                            dbChannel.Frequency = channel.Frequency;
                            dbChannel.Save();
                        }
                        // The offset is copied only while the stored one is still 0, so a non-zero
                        // stored offset is kept even if the scan reports another.
                        if (dbChannel.Offset != channel.Offset && dbChannel.Offset == 0)
                        {
                            dbChannel.Offset = channel.Offset;
                            dbChannel.Save();
                        }

                        // Known channels are not saved as new; they are linked to this board
                        // instead.
                        dbChannel.CreateMapping(board);
                    }
                    // Recorded after any move, so later rows with the same number clash with this
                    // one.
                    existingChannelNumbers.Add(channel.PreferredNumber);

                    // Keeps channelNumber above every accepted number, so an unmoved row at #9
                    // pushes the next reassignment to #10.
                    if (channel.PreferredNumber >= channelNumber)
                    {
                        channelNumber = channel.PreferredNumber + 1;
                    }
                }
            }

            List<ChannelSuite> suites = new List<ChannelSuite>();
            suites.Add(SortSuite(suiteDigitalTV));
            suites.Add(SortSuite(suiteDigitalRadio));

            ChannelSuite.SaveSuites(suites,false);

        }

        /// <summary>
        /// Fills LCN only on listed channels that still have 0, using the scanner's map keyed
        /// "TSID:SID": TSID 4 and SID 12 look up "4:12". Channels that already have an LCN are left
        /// alone, and nothing happens while the map is null.
        /// </summary>
        private void CheckForExtraLCNs()
        {
            if (scanner.GetLCNMap() != null)
            {
                foreach (ListViewItem item in listViewChannels.Items)
                {
                    Channel channel = (Channel)item.Tag;
                    if (channel.LCN == 0)
                    {
                        // try and update LCN here from the dictionary
                        string key = Convert.ToString(channel.TSID) + ":" + Convert.ToString(channel.SID);
                        if (scanner.GetLCNMap().ContainsKey(key))
                        {
                            channel.LCN = scanner.GetLCNMap()[key];
                            Logger.Debug("Updating LCN on " + channel.PreferredName + " to " + channel.LCN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same tick cycle as a plain scan, with a quality step between fetching a batch and
        /// listing it.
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

            int quality = 0;

            // quality is one value for the whole batch, so every channel in it is compared with
            // that figure. A quality of 0 skips the comparison, and every channel is listed even
            // if its key was seen before.
            List<Channel> channels = scanner.CheckForChannels(out quality);
            if (channels!= null && channels.Count > 0)
            {
                // if we had some channels before, check if we should remove any, due to better quality ones
                // (ATSC only, until I find out if the quality estimate is comparable across all digital types)
                if (quality != 0)
                {
                    // check for better quality first
                    List<Channel> alreadyGot = new List<Channel>();

                    foreach (Channel channel in channels)
                    {

                        string key = channel.SID + ":" + channel.TSID + ":" + channel.ONID;
                        // Example: stored quality 40; a new copy at 55 or 40 removes the old row
                        // and is listed, while one at 30 is dropped from the batch. Only the first
                        // row with the same key is removed.
                        if (alreadyGotQuality.ContainsKey(key))
                        {
                            if (quality >= alreadyGotQuality[key])
                            {
                                Logger.Debug("Replacing previous '" + channel.PreferredName + "' with this one due to better quality (" + alreadyGotQuality[key] +" vs " +quality+").");
                                // remove the existing one
                                foreach (ListViewItem item2 in listViewChannels.Items)
                                {
                                    Channel channel2 = (Channel)item2.Tag;
                                    string key2 = channel2.SID + ":" + channel2.TSID + ":" + channel2.ONID;

                                    if (key2 == key)
                                    {
                                        // The break leaves the loop right after the removal, so
                                        // the changed Items collection is not enumerated any
                                        // further.
                                        listViewChannels.Items.Remove(item2);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Debug("Ignoring '" + channel.PreferredName + "' due to better quality version found earlier ("+ alreadyGotQuality[key] + " vs "+quality+")");
                                alreadyGot.Add(channel);
                            }
                        }
                    }

                    // can't remove from channels while we're enumerating it, so do it now
                    foreach (Channel channel in alreadyGot)
                    {
                        // After this, channels holds only the copies that won or were never seen,
                        // and those are the ones listed below.
                        channels.Remove(channel);
                    }
                }
   
                foreach (Channel channel in channels)
                {
                    string text = "#" + channel.FormattedPreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description+")";
                    ListViewItem item = new ListViewItem(text);
                    item.Tag = channel;
                    item.Checked = true;
                    // Rows start checked, except encrypted ones when enableEncrypted is false.
                    if (enableEncrypted == false && channel.Encrypted)
                    {
                        item.Checked = false;
                    }
                    listViewChannels.Items.Add(item);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);

                    string key = channel.SID + ":" + channel.TSID + ":" + channel.ONID;
                    // This quality is what later batches with the same key are compared against;
                    // the last accepted copy's value replaces any earlier one.
                    alreadyGotChannel[key] = channel;
                    alreadyGotQuality[key] = quality;

                    Logger.Debug("Stored '" + channel.PreferredName + "' with quality (" + alreadyGotQuality[key] + ")");
                }

                // for the UK at least, we should have LCNs already, but we might not have them all
                // so check here to see if we can fill any gaps
                CheckForExtraLCNs();

                allChannels.AddRange(channels);
                string channelsFoundStatus = allChannels.Count + " " + LanguageServices.GetInstance().GetTranslation("channels found");
                // Exactly one channel uses the singular translated phrase; otherwise the text
                // reads like "12 channels found".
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
                    // Channels with a non-zero PreferredMinor are never passed to the numbering
                    // helper in either pass, but their row text is still rebuilt.
                    if (channel.LCN != 0 && channel.PreferredMinor == 0)
                    {
                        numberHelper.CheckChannelNumber(channel);
                    }
                    string text = "#" +channel.FormattedPreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description+")";

                    item.Text = text;
                }

                // do all those without LCNs now, then we won't fill in any gaps in the LCN numbering
                foreach (ListViewItem item in listViewChannels.Items)
                {
                    Channel channel = (Channel)item.Tag;
                    if (channel.LCN == 0  && channel.PreferredMinor == 0)
                    {
                        numberHelper.CheckChannelNumber(channel);
                    }
                    string text = "#"+channel.FormattedPreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description+")";

                    item.Text = text;
                }
            }
            labelStatus.Text = scanner.GetStatus1();
            // When scanning ends, the timer stops so no more batches are polled, and the wizard
            // swaps the Stop button for Next and Back.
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
        /// components owns timer1, so disposing it disposes the timer too.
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
            this.labelStatus = new System.Windows.Forms.Label();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 5);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Scan status message goes here...";
            // 
            // listViewChannels
            // 
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 24);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.TabIndex = 2;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderChannel
            // 
            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 370;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DVBTScanPage2
            // 
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "DVBTScanPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.DVBTScanPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
