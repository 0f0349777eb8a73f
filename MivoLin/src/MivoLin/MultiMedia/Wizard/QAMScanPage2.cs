/*
 * Scans a range of QAM channels and lists what it finds, with each entry checked. A 500 ms timer
 * drives the scan: its first tick starts the scanner, and each tick collects new channels and
 * refreshes the status. Once the scanner is done, the tick stops it and re-enables navigation.
 * StopScan and LeavePage end the scan early in the same way. On Next, checked channels not already
 * stored are saved and filed into the digital TV or radio suite, while known ones are only mapped
 * to this board.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// Scans the chosen QAM channel range on a timer and lists each found channel, checked by
    /// default. NextPage saves checked channels not yet stored and maps already-stored ones to the
    /// board.
    /// </summary>
    public class QAMScanPage2 : WizardPage
    {
        private Board board = null;
        private ScanBase scanner;
        /// <summary>
        /// Set on the first timer tick so that Start is called only once.
        /// </summary>
        private bool scanStarted = false;
        /// <summary>
        /// Every channel the scanner reported, whether checked or not.
        /// </summary>
        private List<Channel> allChannels = new List<Channel>();
        /// <summary>
        /// Channels stored before this page loaded, keyed "SourceType:SID:TSID:ONID"; NextPage uses
        /// it to tell new channels from known ones.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();
        private System.ComponentModel.IContainer components;
        private Label labelStatus;
        private ListView listViewChannels;
        private ColumnHeader columnHeaderChannel;
        private Timer timer1;

        /// <summary>
        /// frequencyTable is QAMScanPage1's plan index: 0 default, 1 default 8VSB, 2 HRC, 3 HRC
        /// 8VSB. The scanner takes the table (0 default, 1 HRC) and the modulation apart.
        /// </summary>
        public QAMScanPage2(Board board, int startChannel, int stopChannel, int frequencyTable)
            : base(board)
        {
            this.board = board;
            // For plan index 3, 3 / 2 = 1 selects the HRC table and 3 % 2 == 1 passes true; index
            // 0 gives table 0 and false.
            scanner = new ScanQAM(board, startChannel, stopChannel, frequencyTable / 2, frequencyTable % 2 == 1);

            InitializeComponent();

            labelStatus.Text = scanner.GetStatus1();
        }

        public override string GetPageName()
        {
            return "Digital QAM Scan";
        }

        private void QAMScanPage2_Load(object sender, EventArgs e)
        {
            RecursivelyTranslate(this);

            timer1.Interval = 500;
            // The scanner is not started here but on the first tick, about half a second later;
            // Next stays disabled until the scan ends or is stopped.
            timer1.Start();

            ((WizardForm)(this.Parent.Parent)).DisableNextButton();

            foreach (Channel c in Channel.GetAllChannels())
            {
                channelHash[c.SourceType + ":" + c.SID + ":" + c.TSID + ":" + c.ONID] = c;
            }

            MenuItem menuItemSelectAll = new MenuItem("Select All");
            menuItemSelectAll.Click += new EventHandler(menuItemSelectAll_Click);
            MenuItem menuItemDeselectAll = new MenuItem("Deselect All");
            menuItemDeselectAll.Click += new EventHandler(menuItemDeselectAll_Click);
            listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { menuItemSelectAll, menuItemDeselectAll });

            // Refreshed after the translation pass over the controls.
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

        public override void LeavePage()
        {
            // An enabled timer is what marks a scan in progress; after a finished scan both calls
            // are skipped.
            if (this.timer1.Enabled)
            {
                scanner.Stop();
                this.timer1.Stop();
            }
        }

        /// <summary>
        /// Unlike LeavePage, this also enables Next, so the channels found so far can be kept.
        /// </summary>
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
                    Channel c = (Channel)item.Tag;
                    String key = c.SourceType + ":" + c.SID + ":" + c.TSID + ":" + c.ONID;
                    if (!channelHash.ContainsKey(key))
                    {
                        // Called before Save, so any change it makes to the channel number is what
                        // gets stored.
                        chNumHelper.CheckChannelNumber(c);
                        Logger.Debug("Creating new channel in DB: " + c.FormattedPreferredNumber + "\t" + c.PreferredName);
                        c.Save(board);

                        // The QAM scanner describes radio services as "Audio Only".
                        if (c.Description.StartsWith("Audio Only"))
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
                        // The stored channel, not the scanned copy, gets the mapping to this
                        // board.
                        channelHash[key].CreateMapping(board);
                    }
                }
            }
            // Both suites are sorted and saved once after the loop, even when no channel was
            // added.
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(digitalSuite), SortSuite(digitalRadioSuite) }, false);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!scanStarted)
            {
                scanStarted = true;
                // Start runs inside the tick on the UI thread; after that, only CheckForChannels,
                // GetStatus1 and StillScanning are polled.
                scanner.Start();
                ((WizardForm)(this.Parent.Parent)).ShowStopButton();
            }

            List<Channel> newChannels = scanner.CheckForChannels();
            // A null or empty result means nothing new has turned up since the last tick.
            if (newChannels != null && newChannels.Count > 0)
            {
                foreach (Channel c in newChannels)
                {
                    ListViewItem item = new ListViewItem("#" + c.FormattedPreferredNumber + "    " + c.PreferredName + "    (" + c.Description + ")");
                    item.Tag = c;
                    item.Checked = true;
                    listViewChannels.Items.Add(item);
                    // Scrolls so the newest channel stays in view.
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }
                allChannels.AddRange(newChannels);
            }
            labelStatus.Text = scanner.GetStatus1();

            // Once the scanner reports it is done, the page stops it, hides Stop and enables Next
            // and Back.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)(this.Parent.Parent)).HideStopButton();
                ((WizardForm)(this.Parent.Parent)).EnableNextButton();
                ((WizardForm)(this.Parent.Parent)).ShowBackButton();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components owns timer1, so this also disposes the timer.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelStatus = new System.Windows.Forms.Label();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderChannel = new System.Windows.Forms.ColumnHeader();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(3, 7);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Text = "Scan status message goes here...";
            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderChannel });
            this.listViewChannels.Location = new System.Drawing.Point(3, 26);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;
            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 376;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.Controls.Add(this.listViewChannels);
            this.Controls.Add(this.labelStatus);
            this.Name = "QAMScanPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.QAMScanPage2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
