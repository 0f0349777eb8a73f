/*
 * Runs an ATSC-M/H channel scan on a board and lets the user pick which of the found channels to
 * keep. A half-second timer drives the scan: its first tick starts the scanner, each tick adds
 * newly reported channels to the list as checked items and refreshes the status, and the tick that
 * sees the scan finished restores the wizard buttons. On load, existing channels are indexed by
 * source type, SID and channel number. On Next, each checked channel is either saved as new into
 * the TV or radio suite or, if its key is already indexed, mapped to this board.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using MivoLin;
using MivoLin.Core;
using MivoLin.MultiMedia;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    public partial class ATSCMHScanPage2 : WizardPage
    {
        Board board;
        ScanBase scanner;
        /// <summary>
        /// Guards the one-time scanner.Start() in the first timer tick, since the scan is begun
        /// from the timer rather than from Load.
        /// </summary>
        bool scanStarted = false;
        /// <summary>
        /// Accumulates every channel the scanner has reported, across all ticks.
        /// </summary>
        List<Channel> allChannels = new List<Channel>();
        /// <summary>
        /// Keyed as "SourceType:SID:ChannelNumber", the same key NextPage builds to tell new
        /// channels from stored ones.
        /// </summary>
        Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();

        /// <summary>
        /// The scanner is built before InitializeComponent, so the label can show its initial
        /// status right away.
        /// </summary>
        public ATSCMHScanPage2(Board board, int start, int stop) : base(board)
        {
            this.board = board;
            this.scanner = new ScanATSCMH(board, start, stop);
            InitializeComponent();
            this.labelStatus.Text = scanner.GetStatus1();
        }

        public ATSCMHScanPage2(Board board, List<int> rfChannelList) : base(board)
        {
            this.board = board;
            this.scanner = new ScanATSCMH(board, rfChannelList);
            InitializeComponent();
            this.labelStatus.Text = scanner.GetStatus1();
        }

        public override string GetPageName()
        {
            return "Digital ATSC-M/H Scan";
        }

        private void ATSCScanPage_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            // Poll every 500 ms; the first tick, not Load, starts the scan.
            timer1.Interval = 500;
            timer1.Start();

            ((WizardForm)this.Parent.Parent).DisableNextButton();

            foreach (var c in Channel.GetAllChannels())
            {
                string key = c.SourceType + ":" + c.SID + ":" + c.ChannelNumber;
                // Indexer assignment means a later channel with the same key replaces an earlier
                // one instead of throwing.
                channelHash[key] = c;
            }

            var menuItemSelectAll = new MenuItem("Select All");
            menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);
            var menuItemDeselectAll = new MenuItem("Deselect All");
            menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);

            listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { menuItemSelectAll, menuItemDeselectAll });

            this.labelStatus.Text = scanner.GetStatus1();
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

        /// <summary>
        /// Acts only while the timer runs, i.e. a scan is in progress; unlike StopScan it does not
        /// touch the Next button.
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
        /// Stops a running scan early and enables Next so the channels found so far can be kept.
        /// </summary>
        public override void StopScan()
        {
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)this.Parent.Parent).EnableNextButton();
            }
        }

        public override void NextPage()
        {
            ChannelNumberHelper cnh = ChannelNumberHelper.GetInstance();
            ChannelSuite suiteTV = ChannelSuite.GetSuiteDigitalTV();
            ChannelSuite suiteRadio = ChannelSuite.GetSuiteDigitalRadio();
            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    Channel c = (Channel)item.Tag;
                    string key = c.SourceType + ":" + c.SID + ":" + c.ChannelNumber;
                    // Unknown keys get a checked channel number, are saved and are put in a suite;
                    // known keys only gain a mapping to this board.
                    if (!channelHash.ContainsKey(key))
                    {
                        cnh.CheckChannelNumber(c);
                        Logger.Debug("Creating new channel in DB: " + c.PreferredNumber + "\t" + c.PreferredName);
                        c.Save(board);
                        // Case-insensitive match, so a description such as "Digital Radio" sends
                        // the channel to the radio suite and everything else to TV.
                        if (c.Description.ToLower().Contains("radio"))
                        {
                            suiteRadio.Channels.Add(c);
                        }
                        else
                        {
                            suiteTV.Channels.Add(c);
                        }
                    }
                    else
                    {
                        Logger.Debug("Channel already in DB: " + c.PreferredNumber + "\t" + c.PreferredName);
                        Channel existingChannel = channelHash[key];
                        existingChannel.CreateMapping(board);
                    }
                }
            }
            // Both suites are sorted and saved even when no new channel was added to them.
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suiteTV), SortSuite(suiteRadio) }, false);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!scanStarted)
            {
                scanStarted = true;
                scanner.Start();
                ((WizardForm)this.Parent.Parent).ShowStopButton();
            }

            var channels = scanner.CheckForChannels();
            if (channels != null && channels.Count > 0)
            {
                foreach (Channel c in channels)
                {
                    ListViewItem item = new ListViewItem("#" + c.PreferredNumber + "    " + c.PreferredName + "    (" + c.Description + ")");
                    item.Tag = c;
                    item.Checked = true;
                    listViewChannels.Items.Add(item);
                    // Scrolls to the newest item so fresh finds stay in view.
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }

                allChannels.AddRange(channels);
            }

            this.labelStatus.Text = scanner.GetStatus1();

            // Once the scanner reports it is done, the timer stops, so later ticks no longer poll;
            // StopScan and LeavePage then see the timer disabled and do nothing.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)this.Parent.Parent).HideStopButton();
                ((WizardForm)this.Parent.Parent).EnableNextButton();
                ((WizardForm)this.Parent.Parent).ShowBackButton();
            }
        }
    }
}
