/*
 * Loads a provider's lineup and lets the user tick which entries become channels of an analog or
 * HD-PVR set-top box. The constructor only stores the provider and input settings. Load indexes
 * the existing channels, fetches the lineup through GetLineup, reshapes each entry with
 * SetUpSetTopBoxChannel and lists it ticked; on any fetch error it returns the wizard to
 * NewDevicePage. NextPage saves or maps the ticked channels, puts the newly saved ones into the
 * analog TV suite, and starts the listing downloader when the lineup came from the data service.
 * titanLineup is the flag that GetLineup leaves for NextPage to act on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

using MivoLin.Core;
using MivoLin.MultiMedia.EPG;

namespace MivoLin.MultiMedia.Wizard
{
    /// <summary>
    /// Set-top box page listing the provider's lineup, ticked, as channels of the box. The lineup
    /// comes from the same listings source as the provider list (AnalogSTBPageProviders): the
    /// guide service when IEIT is "true", Viaway when EPGSystem is "viaway", else the data service.
    /// NextPage saves the ticked channels as AnalogSTBPageManualSetup does.
    /// </summary>
    public class AnalogSTBPageChannels : WizardPage
    {
        /// <summary>
        /// Passed unchanged to whichever lineup source GetLineup uses; on the data-service branch
        /// it is also stored as a setting and handed to the downloader.
        /// </summary>
        private string providerID;
        private int countryCode;
        /// <summary>
        /// Compared against the SOURCE_ constants of AnalogSTBPageManualSetup to pick the
        /// SourceType; any other value leaves it as "Analog".
        /// </summary>
        private int source;
        /// <summary>
        /// Written to the ChannelNumber of every channel, so all channels from this page share one
        /// tuner channel.
        /// </summary>
        private int fixedChannel;
        private bool useBlaster;
        private bool hdpvrMode;
        private int audioSource;
        private int inputInstance;
        /// <summary>
        /// Set by GetLineup only on the data-service branch; NextPage then starts the listing
        /// downloader for the same provider.
        /// </summary>
        private bool titanLineup = false;
        /// <summary>
        /// Existing channels keyed as SourceType:PreferredNumber:PreferredMinor; a ticked channel
        /// already there is mapped rather than saved again.
        /// </summary>
        private Dictionary<string, Channel> channelHash = new Dictionary<string, Channel>();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listViewChannels;
        private System.Windows.Forms.ColumnHeader columnHeaderNumber;
        private System.Windows.Forms.ColumnHeader columnHeaderName;

        public AnalogSTBPageChannels(Board board, string providerID, int countryCode, int source, int fixedChannel, bool useBlaster, bool hdpvrMode, int audioSource, int inputInstance)
            : base(board)
        {
            this.providerID = providerID;
            this.countryCode = countryCode;
            this.source = source;
            this.fixedChannel = fixedChannel;
            this.useBlaster = useBlaster;
            this.hdpvrMode = hdpvrMode;
            this.audioSource = audioSource;
            this.inputInstance = inputInstance;
            InitializeComponent();
        }

        public override string GetPageName()
        {
            if (hdpvrMode)
            {
                return "HD-PVR STB Setup";
            }
            return "Analog STB Setup";
        }

        /// <summary>
        /// The provider's lineup as channels carrying only number, name and guide source.
        /// </summary>
        private List<Channel> GetLineup()
        {
            // The branches are tested in order, so IEIT "true" takes precedence over the EPGSystem
            // setting.
            if (SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false") == "true")
            {
                return GraceNoteHelper.GetInstance().GetLineup(providerID);
            }
            if (SystemSettings.GetInstance().GetSetting("/Settings/EPGSystem", "default").ToLower() == "viaway")
            {
                string xml;
                return ViawayHelper.GetInstance().GetChannelsForLineup(providerID, out xml);
            }

            // The data service's channels are listed with TitanTV, as on the DCR page.
            titanLineup = true;
            // The provider is stored and saved before the request, so it stays set even if the
            // request below throws.
            SystemSettings.GetInstance().SetSetting("/Settings/TitanTVProvider", providerID);
            SystemSettings.GetInstance().Save();
            List<Channel> lineup = new List<Channel>();
            StationCollection sc = new DataService().RequestLineupData2("49757", providerID);
            foreach (StationRecord sr in sc.Stations)
            {
                Channel channel = new Channel();
                // The RF channel becomes the displayed number and PreferredMinor is not set here,
                // so these rows are listed as a plain number.
                channel.PreferredNumber = sr.rf_channel;
                channel.PreferredName = sr.call_sign;
                // A station_id of 0 leaves the channel without a guide source; any other id
                // becomes "Titan:" followed by the id, so 1234 gives "Titan:1234".
                if (sr.station_id != 0)
                {
                    channel.EpgSource = "Titan:" + sr.station_id;
                }
                lineup.Add(channel);
            }
            return lineup;
        }

        private void AnalogSTBPageChannels_Load(object sender, EventArgs e)
        {
            // The wait cursor covers the lineup fetch and is reset after the try, whether the
            // fetch succeeded or not.
            Cursor = Cursors.WaitCursor;
            RecursivelyTranslate(this);

            foreach (Channel ch in Channel.GetAllChannels())
            {
                // Keyed on preferred number and minor rather than tuner channel, because every
                // channel from this page gets the same ChannelNumber (fixedChannel), and that key
                // would not tell them apart.
                channelHash[ch.SourceType + ":" + ch.PreferredNumber + ":" + ch.PreferredMinor] = ch;
            }

            try
            {
                foreach (Channel chan in GetLineup())
                {
                    // SourceType must be set before the row is listed, because NextPage builds its
                    // lookup key from it.
                    SetUpSetTopBoxChannel(chan);
                    // A lineup numbering major.minor ("7.1") shows both parts.
                    string number = chan.PreferredNumber + (chan.PreferredMinor > 0 ? "." + chan.PreferredMinor : "");
                    ListViewItem item = new ListViewItem(new String[] { number, chan.PreferredName });
                    item.Tag = chan;
                    item.Checked = true;
                    listViewChannels.Items.Add(item);
                }
            }
            catch (WebException ex)
            {
                // Both a network failure and any other error show a message and send the wizard
                // back to NewDevicePage.
                MivoLin.Core.Logger.Error(ex.ToString());
                MessageBox.Show("WinTV is unable to contact the internet service that supplies channel information. \r\n\r\nCheck your internet or firewall settings and try again, or manually enter your channels.");
                ((WizardForm)Parent.Parent).SetPage(new NewDevicePage(board));
            }
            catch (Exception ex)
            {
                MivoLin.Core.Logger.Error(ex.ToString());
                MessageBox.Show(ex.ToString());
                ((WizardForm)Parent.Parent).SetPage(new NewDevicePage(board));
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Makes a lineup channel a channel of the set-top box, with the input, fixed channel,
        /// blaster and HD-PVR settings that AnalogSTBPageManualSetup gives its rows.
        /// </summary>
        private void SetUpSetTopBoxChannel(Channel chan)
        {
            // "Analog" is the default; only the four listed inputs change it, and Description
            // copies the result.
            chan.SourceType = "Analog";
            if (source == AnalogSTBPageManualSetup.SOURCE_COMPOSITE)
            {
                chan.SourceType = "Composite";
            }
            else if (source == AnalogSTBPageManualSetup.SOURCE_SVIDEO)
            {
                chan.SourceType = "S-Video";
            }
            else if (source == AnalogSTBPageManualSetup.SOURCE_COMPONENT)
            {
                chan.SourceType = "Component";
            }
            else if (source == AnalogSTBPageManualSetup.SOURCE_HDMI)
            {
                chan.SourceType = "HDMI";
            }
            chan.Description = chan.SourceType;
            chan.ChannelNumber = fixedChannel;
            chan.Country = countryCode;
            chan.BroadcastSource = inputInstance;
            chan.TunerFormat = 0;
            chan.UseBlaster = useBlaster;
            // In HD-PVR mode the channel takes the set-top-box service type and the chosen audio
            // input; a board whose friendly name contains any of the three listed names gets the
            // analog TV service type instead.
            if (hdpvrMode)
            {
                chan.ServiceType = (int)NativeMMS.BroadcastServiceType.NBIP_STB_SERVICE;
                chan.AudioInput = audioSource;
                if (board.FriendlyName.Contains("Colossus") || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez"))
                {
                    chan.ServiceType = (int)NativeMMS.BroadcastServiceType.NBIP_SERVICE_TYPE_ANALOGTV;
                }
            }
        }

        public override void NextPage()
        {
            // Newly saved channels are collected into the analog TV suite, which is sorted and
            // saved once after the loop; mapped existing channels are not added to it.
            ChannelSuite suite = ChannelSuite.GetSuiteAnalogTV();

            foreach (ListViewItem item in listViewChannels.Items)
            {
                if (item.Checked)
                {
                    Channel chan = (Channel)item.Tag;
                    string key = chan.SourceType + ":" + chan.PreferredNumber + ":" + chan.PreferredMinor;
                    if (!channelHash.ContainsKey(key))
                    {
                        Logger.Debug("Creating new channel in DB: " + chan.PreferredNumber + "\t" + chan.PreferredName);
                        chan.Save(board);
                        suite.Channels.Add(chan);
                    }
                    else
                    {
                        channelHash[key].CreateMapping(board);
                    }
                }
            }
            ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(suite) }, false);

            // Only true when the lineup came from the data service; the downloader gets the same
            // provider id that GetLineup stored in settings.
            if (titanLineup)
            {
                EPGManager.GetInstance().StartTitanDownloader(providerID);
            }
            base.NextPage();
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
            this.label1 = new System.Windows.Forms.Label();
            this.listViewChannels = new System.Windows.Forms.ListView();
            this.columnHeaderNumber = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Text = "Please select the channels you receive:";

            this.listViewChannels.CheckBoxes = true;
            this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNumber,
            this.columnHeaderName});
            this.listViewChannels.FullRowSelect = true;
            this.listViewChannels.Location = new System.Drawing.Point(3, 24);
            this.listViewChannels.Name = "listViewChannels";
            this.listViewChannels.Size = new System.Drawing.Size(407, 236);
            this.listViewChannels.TabIndex = 1;
            this.listViewChannels.View = System.Windows.Forms.View.Details;

            this.columnHeaderNumber.Text = "Channel #";
            this.columnHeaderNumber.Width = 68;

            this.columnHeaderName.Text = "Channel Name";
            this.columnHeaderName.Width = 312;

            this.Controls.Add(this.label1);
            this.Controls.Add(this.listViewChannels);
            this.Name = "AnalogSTBPageChannels";
            this.Size = new System.Drawing.Size(413, 265);
            this.Load += new System.EventHandler(this.AnalogSTBPageChannels_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
