/*
 * Runs an ATSC channel scan for one board as a wizard page, then turns the channels the user keeps
 * into saved channels and suite entries. Each constructor builds a ScanATSC for the board. The
 * provider and lineup constructors also build a map from formatted channel number to EPG source.
 * On load a 500 ms timer starts: its first tick starts the scanner, and each tick moves newly
 * found channels into a checked list until the scanner says it is done. NextPage then applies EPG
 * sources, saves channels not yet stored under the same source type, SID, TSID and ONID key, and
 * files new ones into the TV or radio suite. The page must sit two levels below a WizardForm,
 * because the handlers cast Parent.Parent to one to control its buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using MivoLin.MultiMedia.EPG;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MivoLin.MultiMedia.Wizard
{
    public class ATSCScanPage2 : WizardPage
    {
        private Board board = null;
        private ScanBase scanner;
        /// <summary>
        /// Set on the first timer tick, so the scanner is started once and only after the page has
        /// loaded.
        /// </summary>
        private bool scanStarted = false;
        private List<Channel> allChannels = new List<Channel>();
        private GraceNoteProvider provider;
        /// <summary>
        /// Stored channels keyed by source type, SID, TSID and ONID, filled in Load; NextPage uses
        /// it to tell new channels from ones already in the database.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();
        /// <summary>
        /// Maps a formatted channel number, or a name cut at its first space, to an EPG source. It
        /// stays null with the range constructor or when the provider lookup throws, and NextPage
        /// then leaves EpgSource alone.
        /// </summary>
        private Dictionary<string, string> majorMinorMap;
        private EPGLineup lineup;
        private System.ComponentModel.IContainer components;
        private Label labelStatus;
        private ListView listViewChannels;
        private ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// The start and stop values go straight to ScanATSC, and no EPG map is built.
        /// </summary>
        public ATSCScanPage2(Board board, int start, int stop)
            : base(board)
		{
            this.board = board;
            scanner = new ScanATSC(board, start, stop);

			InitializeComponent();

            labelStatus.Text = scanner.GetStatus1();
        }

        public ATSCScanPage2(Board board, List<int> rfChannelList, GraceNoteProvider provider)
            : base(board)
        {
            this.board = board;
            this.provider = provider;
            scanner = new ScanATSC(board, rfChannelList);

            // Any failure here, including a null provider, is swallowed and leaves majorMinorMap
            // null.
            try
            {
                majorMinorMap = GraceNoteHelper.GetInstance().GetATSCMajorMinorMap(provider.providerID);
            }
            catch (Exception)
            {
            }

            InitializeComponent();

            labelStatus.Text = scanner.GetStatus1();
        }

        public ATSCScanPage2(Board board, List<int> rfChannelList, EPGLineup lineup)
            : base(board)
        {
            this.board = board;
            this.lineup = lineup;
            scanner = new ScanATSC(board, rfChannelList);
            try
            {
                // The map is created before the lookup, so a failure part way through leaves it
                // empty or partly filled rather than null.
                majorMinorMap = new Dictionary<string, string>();

                string xml;
                foreach (Channel channel in ViawayHelper.GetInstance().GetChannelsForLineup(lineup.providerID, out xml))
                {
                    // With indexer assignment, if two lineup channels share a formatted number,
                    // the later one's EpgSource wins.
                    majorMinorMap[channel.FormattedPreferredNumber] = channel.EpgSource;
                }
            }
            catch (Exception)
            {
            }

            InitializeComponent();

            labelStatus.Text = scanner.GetStatus1();
        }

        public override string GetPageName()
        {
            return "Digital ATSC Scan";
        }

        private void ATSCScanPage_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            // Next stays disabled until the scan finishes or is stopped.
            timer1.Interval = 500;
            timer1.Start();
            
            ((WizardForm)(this.Parent.Parent)).DisableNextButton();

            foreach (var c in Channel.GetAllChannels())
            {
                // For example, a source type T with SID 3, TSID 1019 and ONID 0 gives
                // "T:3:1019:0"; a later channel with the same key overwrites an earlier one.
                String key = c.SourceType + ":" + c.SID + ":" + c.TSID + ":" + c.ONID;
                channelHash[key] = c;
            }

            {
                MenuItem menuItemSelectAll = new MenuItem("Select All");
                menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);

                MenuItem menuItemDeselectAll = new MenuItem("Deselect All");
                menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);

                listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { menuItemSelectAll, menuItemDeselectAll });
            }

            labelStatus.Text = scanner.GetStatus1();
        }

        private void menuItemSelectAll_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                item.Checked = true;
            }
        }

        private void menuItemDeselectAll_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in listViewChannels.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Acts only while the timer runs, so leaving after the scan has ended does nothing; unlike
        /// StopScan it leaves the Next button as it is.
        /// </summary>
        public override void LeavePage()
        {
            if (this.timer1.Enabled)
            {
                scanner.Stop();
                this.timer1.Stop();
            }
        }

        public override void StopScan()
        {
            if (this.timer1.Enabled)
            {
                scanner.Stop();
                this.timer1.Stop();
                ((WizardForm)(this.Parent.Parent)).EnableNextButton();
            }
        }

        public override void NextPage()
        {
            ChannelNumberHelper chNumHelper = ChannelNumberHelper.GetInstance();

            ChannelSuite digitalSuite = ChannelSuite.GetSuiteDigitalTV();
            ChannelSuite digitalRadioSuite = ChannelSuite.GetSuiteDigitalRadio();

            foreach (ListViewItem item in listViewChannels.Items)
            {
                // Unchecked items are skipped entirely: they are neither saved nor mapped.
                if (item.Checked)
                {
                    // Tag holds the Channel object attached when timer1_Tick added the item.
                    Channel c = (Channel)item.Tag;

                    try
                    {
                        // The lookup tries the formatted number first, then the name up to its
                        // first space, so "WXYZ HD" tries "WXYZ". A name with no space makes
                        // IndexOf return -1 and Substring throw; the catch absorbs this and
                        // EpgSource stays unchanged.
                        if (majorMinorMap != null)
                        {
                            if (majorMinorMap.ContainsKey(c.FormattedPreferredNumber))
                            {
                                c.EpgSource = majorMinorMap[c.FormattedPreferredNumber];
                            }
                            else
                            {
                                string strippedPreferredName = c.PreferredName.Substring(0, c.PreferredName.IndexOf(' '));
                                if (majorMinorMap.ContainsKey(strippedPreferredName))
                                {
                                    c.EpgSource = majorMinorMap[strippedPreferredName];
                                }
                            }
                        }
                    }
                    catch (Exception) { }

                    String key = c.SourceType + ":" + c.SID + ":" + c.TSID + ":" + c.ONID;
                    // A channel with a new key is saved and added to a suite. A key that is
                    // already stored instead calls CreateMapping on the stored channel from
                    // channelHash, not on the scanned c.
                    if (!channelHash.ContainsKey(key))
                    {
                        // The numbering check runs only for channels whose minor number is 0.
                        if (c.PreferredMinor == 0)
                        {
                            chNumHelper.CheckChannelNumber(c);
                        }
                        Logger.Debug("Creating new channel in DB: " + c.FormattedPreferredNumber + "\t" + c.PreferredName);
                        c.Save(board);

                        // Because of ToLower the test ignores case, so a description such as
                        // "Digital Radio" sends the channel to the radio suite.
                        if (c.Description.ToLower().Contains("radio"))
                        {
                            digitalRadioSuite.Channels.Add(c);
                        }
                        else
                        {
                            digitalSuite.Channels.Add(c);
                        }
                    }
                    else
                    {
                        Logger.Debug("Channel already in DB: " + c.FormattedPreferredNumber + "\t" + c.PreferredName);
                        Channel existingChannel = channelHash[key];
                        existingChannel.CreateMapping(board);
                    }
                }
            }
            // Both suites are sorted and saved once, after every item is handled.
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(digitalSuite), SortSuite(digitalRadioSuite) }, false);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Starting here rather than in Load means the scan begins on the first tick, about 500
            // ms after the page loads.
            if (!scanStarted)
            {
                scanStarted = true;
                scanner.Start();
                ((WizardForm)(this.Parent.Parent)).ShowStopButton();
            }

            List<Channel> newChannels = scanner.CheckForChannels();
            if (newChannels != null && newChannels.Count > 0)
            {
                foreach (Channel c in newChannels)
                {
                    // Items start checked, so NextPage keeps every found channel unless the user
                    // unchecks it; the list also scrolls to the newest entry.
                    ListViewItem item = new ListViewItem("#" + c.FormattedPreferredNumber + "    " + c.PreferredName + "    (" + c.Description + ")");
                    item.Tag = c;
                    item.Checked = true;
                    listViewChannels.Items.Add(item);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }
                allChannels.AddRange(newChannels);
            }
            labelStatus.Text = scanner.GetStatus1();

            // Once the scanner stops scanning, the timer is stopped for good and the wizard gets
            // Next and Back back in place of Stop.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)(this.Parent.Parent)).HideStopButton();
                ((WizardForm)(this.Parent.Parent)).EnableNextButton();
                ((WizardForm)(this.Parent.Parent)).ShowBackButton();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
            this.labelStatus.Location = new System.Drawing.Point(3, 7);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Scan status message goes here...";
            // 
            // listViewChannels
            // 
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 26);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.TabIndex = 1;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderChannel
            // 
            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 376;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ATSCScanPage
            // 
            this.Controls.Add(this.listViewChannels);
            this.Controls.Add(this.labelStatus);
            this.Name = "ATSCScanPage";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.ATSCScanPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
