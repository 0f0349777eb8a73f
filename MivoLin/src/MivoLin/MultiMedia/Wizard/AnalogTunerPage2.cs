/*
 * Runs an analog channel scan inside the wizard and saves the channels the user keeps. The
 * constructor creates a ScanAnalog scanner from the settings chosen on the previous page. The Load
 * handler records the existing analog channels and the highest preferred number, then starts a 500
 * ms timer. The first tick starts the scanner; each tick then polls it for new channels, appends
 * them as checked list items and refreshes the status until the scanner reports it is done.
 * NextPage numbers and saves the checked channels that are new, maps known ones to the board, and
 * saves the analog TV suite.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Org.Mentalis.Files;
using System.Collections.Generic;
using System.Reflection;

using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
    public class AnalogTunerPage2 : WizardPage
    {
        /// <summary>
        /// Created once in the constructor. The timer and the two stop paths drive it through
        /// Start, CheckForChannels, StillScanning and Stop.
        /// </summary>
        private ScanBase scanner;
        /// <summary>
        /// Ensures the first timer tick starts the scan only once.
        /// </summary>
        private bool scanStarted = false;
        /// <summary>
        /// Holds the existing analog channels, keyed as SourceType:ChannelNumber:Frequency.
        /// NextPage builds the same key for each checked item to tell new channels from known ones.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();
        /// <summary>
        /// Starts at 1, so if no existing channel is above 1, non-NTSC numbering begins at 2.
        /// </summary>
        private int largestChannelNumber = 1;
        private bool createCompositeSvideo = false;
        /// <summary>
        /// MinValue lets the first tick poll the scanner immediately.
        /// </summary>
        private DateTime lastCheckTimestamp = DateTime.MinValue;
        private int countryCode;
        private int broadcastSource;
        private int tunerFormat;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderChannel;
        private System.Windows.Forms.Timer timer1;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogTunerPage2"/> class.
        /// </summary>
        public AnalogTunerPage2(Board board, string countryName, int countryCode, int broadcastSource, int tunerFormat, bool createCompositeSvideo)
            : base(board)
        {
            this.countryCode = countryCode;
            this.broadcastSource = broadcastSource;
            this.tunerFormat = tunerFormat;
            this.createCompositeSvideo = createCompositeSvideo;

            scanner = new ScanAnalog(board, countryName, countryCode, broadcastSource, tunerFormat);

            InitializeComponent();

            labelStatus.Text = scanner.GetStatus1();
        }

        /// <summary>
        /// Gets the page name.
        /// </summary>
        /// <returns>The page name.</returns>
        public override string GetPageName()
        {
            return "Analog Tuner Scan";
        }

        private void AnalogSTBPage1_Load(object sender, EventArgs e)
        {
            //translate all buttons and labels
            RecursivelyTranslate(this);

            // The scan starts on the first tick, about 500 ms after load, not here.
            timer1.Interval = 500;
            timer1.Start();

            // build up list of channels, and find the largest channel number
            foreach (Channel ch in Channel.GetAllChannels())
            {
                // Only analog channels go into the lookup, but the largest preferred number is
                // taken across every source type.
                if (ch.SourceType == "Analog")
                {
                    // Uses the same key format as NextPage. A later channel with the same key
                    // overwrites the earlier one.
                    string key = ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency;
                    channelHash[key] = ch;
                    Logger.Debug("- already got: + " + key);
                }

                if (ch.PreferredNumber > largestChannelNumber)
                {
                    largestChannelNumber = ch.PreferredNumber;
                }
            }

            if (createCompositeSvideo)
            {
                AddCompositeSVideo();            
            }

            ((WizardForm)Parent.Parent).DisableNextButton();
            labelStatus.Text = scanner.GetStatus1();
        }


        /// <summary>
        /// Adds Composite as #0 and S-Video as #1, both checked and carrying this page's country,
        /// source and format. NextPage saves them through the same path as scanned channels.
        /// </summary>
        private void AddCompositeSVideo()
        {
            Channel ch = new Channel();

            ch.SourceType = "Composite";
            ch.PreferredNumber = 0;
            ch.PreferredName = "Composite";
            ch.ChannelNumber = 0;
            ch.Description = "Analog";
            ch.Country = countryCode;
            ch.BroadcastSource = broadcastSource;
            ch.TunerFormat = tunerFormat;
            
            {
                string itemText = "#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + languageServices.GetTranslation(ch.Description) + ")";
                ListViewItem newItem = new ListViewItem(itemText);
                newItem.Tag = ch;
                newItem.Checked = true;
                listViewChannels.Items.Add(newItem);
                // Sorting after each add keeps the list ordered by item text.
                listViewChannels.Sort();
            }

            ch = new Channel();

            ch.SourceType = "S-Video";
            ch.PreferredNumber = 1;
            ch.PreferredName = "S-Video";
            ch.ChannelNumber = 0;
            ch.Description = "Analog";
            ch.Country = countryCode;
            ch.BroadcastSource = broadcastSource;
            ch.TunerFormat = tunerFormat;

            {
                string itemText = "#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + languageServices.GetTranslation(ch.Description) + ")";
                ListViewItem newItem = new ListViewItem(itemText);
                newItem.Tag = ch;
                newItem.Checked = true;
                listViewChannels.Items.Add(newItem);
                listViewChannels.Sort();
            }
        }

        /// <summary>
        /// Check whether this card is set up to report NTSC channels.
        /// </summary>
        /// <returns>True if the device supports ATSC or any source has tuner format 1</returns>
        public bool IsNTSCDevice()
        {
            // ATSC support alone decides the answer; otherwise the tvserver INI files are
            // consulted.
            MivoLin.Core.Logger.Debug("Checking for NTSC");

            if (board.SupportsATSC)
            {
                MivoLin.Core.Logger.Debug("Device supports ATSC, so must be NTSC");
                return true;
            }

            // Get the location of the tvserver folder
            string path = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // Two cuts drop the file name and its folder. For example, C:\App\bin\x.dll becomes
            // C:\App, then C:\App\tvserver. The path needs at least two separators, or Substring
            // throws.
            path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            path += "\\tvserver";

            // Both files use the board's FriendlyName as the section name. Missing keys read as 0,
            // so only an explicit value of 1 counts.
            IniReader reader = new Org.Mentalis.Files.IniReader(path + "\\GenUSB.ini");
            IniReader pciReader = new Org.Mentalis.Files.IniReader(path + "\\GenPCI.ini");

            // Check all sources, usb and pci
            MivoLin.Core.Logger.Debug("About to check each source");

            // Checks the USB file first, sources 1 to 5 in order, and returns true on the first
            // match.
            if (reader.GetSectionNames().Contains(board.FriendlyName))
            {
                if (reader.ReadInteger(board.FriendlyName, "SOURCE_1_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("USB SOURCE_1_TUNER_FORMAT=1");
                    return true;
                }

                if (reader.ReadInteger(board.FriendlyName, "SOURCE_2_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("USB SOURCE_2_TUNER_FORMAT=1");
                    return true;
                }

                if (reader.ReadInteger(board.FriendlyName, "SOURCE_3_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("USB SOURCE_3_TUNER_FORMAT=1");
                    return true;
                }

                if (reader.ReadInteger(board.FriendlyName, "SOURCE_4_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("USB SOURCE_4_TUNER_FORMAT=1");
                    return true;
                }

                if (reader.ReadInteger(board.FriendlyName, "SOURCE_5_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("USB SOURCE_5_TUNER_FORMAT=1");
                    return true;
                }
            }

            // Repeats the same five checks against the PCI file when the USB file had no match.
            if (pciReader.GetSectionNames().Contains(board.FriendlyName))
            {
                if (pciReader.ReadInteger(board.FriendlyName, "SOURCE_1_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("PCI SOURCE_1_TUNER_FORMAT=1");
                    return true;
                }

                if (pciReader.ReadInteger(board.FriendlyName, "SOURCE_2_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("PCI SOURCE_2_TUNER_FORMAT=1");
                    return true;
                }

                if (pciReader.ReadInteger(board.FriendlyName, "SOURCE_3_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("PCI SOURCE_3_TUNER_FORMAT=1");
                    return true;
                }

                if (pciReader.ReadInteger(board.FriendlyName, "SOURCE_4_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("PCI SOURCE_4_TUNER_FORMAT=1");
                    return true;
                }

                if (pciReader.ReadInteger(board.FriendlyName, "SOURCE_5_TUNER_FORMAT", 0) == 1)
                {
                    MivoLin.Core.Logger.Debug("PCI SOURCE_5_TUNER_FORMAT=1");
                    return true;
                }
            }

            MivoLin.Core.Logger.Debug("No source had TUNER_FORMAT=1");
            return false;
        }

        public override void NextPage()
        {
            MivoLin.Core.Logger.Debug("About to check analog channel numbering");
            ChannelNumberHelper cnh = ChannelNumberHelper.GetInstance();
            bool bIsNTSCDevice = IsNTSCDevice();

            // For NTSC devices, numbering goes to ChannelNumberHelper with a recommended start of
            // 1. When Composite and S-Video were added, the start is 0, matching the 0 and 1 given
            // to those two entries.
            if (bIsNTSCDevice)
            {
                cnh.SetRecommendedStartingNumber(1);
                if (createCompositeSvideo)
                {
                    cnh.SetRecommendedStartingNumber(0);
                }
            }

            // Example: if the highest existing preferred number is 12, new channels on a non-NTSC
            // device get 13, 14 and so on in list order. Unchecked and already-known items are
            // skipped.
            int nextChannelNumber = 1;
            if (!bIsNTSCDevice)
            {
                // Start after the highest existing channel number
                nextChannelNumber = largestChannelNumber + 1;
            }

            ChannelSuite suiteATV = ChannelSuite.GetSuiteAnalogTV();

            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    Channel ch = (Channel)item.Tag;
                    string key = ch.SourceType + ":" + ch.ChannelNumber + ":" + ch.Frequency;
                    Logger.Debug("checking channel: + " + key);

                    // New channels are numbered, saved for this board and added to the suite.
                    // Known channels only get a mapping to this board and are not added to the
                    // suite.
                    if (!channelHash.ContainsKey(key))
                    {
                        if (bIsNTSCDevice)
                        {
                            cnh.CheckChannelNumber(ch);
                        }
                        else
                        {
                            ch.PreferredNumber = nextChannelNumber++;
                        }
                        Logger.Debug("Creating new channel in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
                        ch.Save(board);
                        suiteATV.Channels.Add(ch);
                    }
                    else
                    {
                        Logger.Debug("Channel already in DB: " + ch.PreferredNumber + "\t" + ch.PreferredName);
                        Channel existingChannel = channelHash[key];
                        existingChannel.CreateMapping(board);
                    }
                }
            }

            // Saves only this suite, sorted first, and base.NextPage runs after the save.
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suiteATV) }, false);

            base.NextPage();
        }

        /// <summary>
        /// timer1.Enabled serves as the running flag. Both stop paths act only while the timer
        /// runs, so calling them after the scan has ended does nothing.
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
        /// Unlike LeavePage, this also re-enables Next, because once the timer stops, the
        /// end-of-scan path in timer1_Tick never runs.
        /// </summary>
        public override void StopScan()
        {
            if (timer1.Enabled)
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)Parent.Parent).EnableNextButton();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The first tick starts the scanner and shows the Stop button.
            if (!scanStarted)
            {
                scanStarted = true;
                scanner.Start();
                ((WizardForm)Parent.Parent).ShowStopButton();
            }

            // Skips polling within 100 ms of the previous check. With the 500 ms interval, this
            // guard rarely fires.
            if (lastCheckTimestamp.AddMilliseconds(100) > DateTime.Now)
            {
                return;
            }

            // A null or empty result adds nothing. Each found channel is appended checked and
            // scrolled into view, without sorting.
            List<Channel> channels = scanner.CheckForChannels();
            lastCheckTimestamp = DateTime.Now;

            if (channels != null && channels.Count > 0)
            {
                foreach (Channel ch in channels)
                {
                    string itemText = "#" + ch.PreferredNumber + "    " + ch.PreferredName + "    (" + languageServices.GetTranslation(ch.Description) + ")";
                    ListViewItem newItem = new ListViewItem(itemText);
                    newItem.Tag = ch;
                    newItem.Checked = true;
                    listViewChannels.Items.Add(newItem);
                    listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);
                }
            }

            labelStatus.Text = scanner.GetStatus1();

            // Once the scanner is finished, the timer stops, so later LeavePage or StopScan calls
            // do nothing. Next and Back become available.
            if (!scanner.StillScanning())
            {
                scanner.Stop();
                timer1.Stop();
                ((WizardForm)Parent.Parent).HideStopButton();
                ((WizardForm)Parent.Parent).EnableNextButton();
                ((WizardForm)Parent.Parent).ShowBackButton();
            }
        }

        /// <summary>
        /// The container owns timer1, so disposing it also releases the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the checkbox list, the status label and the timer, and hooks the Tick and Load
        /// handlers. The timer is not started here.
        /// </summary>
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
            this.labelStatus.Location = new System.Drawing.Point(3, 5);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(199, 13);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Scan status message goes here...";

            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderChannel});
            this.listViewChannels.Location = new System.Drawing.Point(3, 24);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.TabIndex = 2;
            this.listViewChannels.UseCompatibleStateImageBehavior = false;
            this.listViewChannels.View = System.Windows.Forms.View.Details;

            this.columnHeaderChannel.Text = "Channel";
            this.columnHeaderChannel.Width = 380;

            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listViewChannels);
            this.Name = "AnalogTunerPage2";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPage1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
