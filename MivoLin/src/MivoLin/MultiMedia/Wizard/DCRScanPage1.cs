/*
 * Runs a digital cable channel scan through ScanDCR and lets the user choose which of the found
 * channels to keep. Load snapshots the channels already stored, keyed by "SourceType:SID", and
 * starts a 500 ms timer. The first tick starts the scanner, and every tick after that polls it for
 * new channels, adds them as checked list items, renumbers them through ChannelNumberHelper and
 * updates the status text. When the scanner reports it has finished, checked channels get guide
 * sources from the provider lineup, and Next is enabled. NextPage then uses the snapshot to decide
 * whether each checked channel is saved as new or merged into the existing record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

using ManagedUPnP;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace MivoLin.MultiMedia.Wizard
{
  public class DCRScanPage1 : WizardPage
  {
    private Board board;
    private ScanDCR scanner;
    /// <summary>
    /// Set on the first tick so that scanner.Start runs only once per page load.
    /// </summary>
    private bool scanStarted;
    /// <summary>
    /// When false, encrypted channels are still listed but start unchecked.
    /// </summary>
    private bool enableEncrypted;
    /// <summary>
    /// Null skips the guide-lineup lookup at scan end and the downloader start in NextPage.
    /// </summary>
    private String providerID;

    /// <summary>
    /// Holds every channel found so far; its count drives the "channels found" status text.
    /// </summary>
    private List<Channel> allChannels = new List<Channel>();
    /// <summary>
    /// Filled once in Load from the database. NextPage treats a checked channel as new only when
    /// its "SourceType:SID" key is missing from this map.
    /// </summary>
    private Dictionary<String, Channel> channelHash = new Dictionary<String, Channel>();
    private Dictionary<String, Channel> alreadyGotChannel = new Dictionary<String, Channel>();

    #region Standard Code

    public DCRScanPage1(Board board, bool enableEncrypted, string providerID) :
      base(board)
    {
      Logger.Debug("DCRScanPage1");
      this.board = board;
      this.enableEncrypted = enableEncrypted;
      this.providerID = providerID;

      InitializeComponent();
    }

    public override string GetPageName()
    {
      return "Digital Cable Scan";
    }

    /// <summary>
    /// The timer's first tick fires only after Load returns, because a Forms timer ticks on the UI
    /// thread. So scanner is always assigned before timer1_Tick uses it, even though the timer is
    /// started first.
    /// </summary>
    private void DCRScanPage1_Load(object sender, EventArgs e)
    {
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
      listViewChannels.ContextMenu = new ContextMenu(new MenuItem[] { menuItemSelectAll, menuItemDeselectAll, menuItemSelectEncrypted, menuItemDeselectEncrypted });

      (Parent.Parent as WizardForm).DisableNextButton();

      scanner = new ScanDCR(board);

      // Snapshot taken before scanning starts, so channels saved during this wizard run are not in
      // it.
      foreach (Channel channel in Channel.GetAllChannels())
      {
        String key = channel.SourceType + ":" + channel.SID;
        channelHash[key] = channel;
      }

      labelStatus.Text = scanner.GetStatus1();
    }

    #endregion
    private void menuItemSelectAll_Click(object sender, EventArgs e)
    {
      foreach (ListViewItem item in listViewChannels.Items)
      {
        item.Checked = true;
      }
    }

    private void menuItemDeselectAll_Click(object sender, EventArgs e)
    {
      foreach (ListViewItem item in listViewChannels.Items)
      {
        item.Checked = false;
      }
    }

    /// <summary>
    /// Only checks encrypted items; the check state of unencrypted items is left as it is.
    /// </summary>
    private void menuItemSelectEncrypted_Click(object sender, EventArgs e)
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

    /// <summary>
    /// Only unchecks encrypted items; unencrypted items keep their check state.
    /// </summary>
    private void menuItemDeselectEncrypted_Click(object sender, EventArgs e)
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

    private void SetupTitanTV()
    {
      if (providerID != null)
      {
        try
        {
          DataService dataService = new DataService();
          SystemSettings.GetInstance().SetSetting("/Settings/TitanTVProvider", providerID);
          SystemSettings.GetInstance().Save();
          String lineupKey = "49757"; // US
          Dictionary<int, int> channelHash = new Dictionary<int, int>();
          StationCollection sc = dataService.RequestLineupData2(lineupKey, providerID);
          foreach (StationRecord sr in sc.Stations)
          {
            if (sr.station_id != 0)
            {
              channelHash[sr.rf_channel] = sr.station_id;
              Logger.Debug("" + sr.station_id);
            }
          }

          foreach (ListViewItem item in listViewChannels.Items)
          {
            if (item.Checked)
            {
              Channel channel = (Channel)item.Tag;
              if (channelHash.ContainsKey(channel.PreferredNumber))
              {
                channel.EpgSource = "Titan:" + channelHash[channel.PreferredNumber];
              }
            }
          }
          listViewChannels.Sort();
        }
        catch (WebException wex)
        {
          Logger.Error(wex.ToString());
          HttpWebResponse response = wex.Response as HttpWebResponse;
          if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
          {
            MessageBox.Show("The internet service is currently unavailable (503). \r\n\r\nPlease try again later.");
          }
          else
          {
            MessageBox.Show("WinTV is unable to contact the internet service that supplies channel list. \r\n\r\nCheck your internet or firewall settings and try again, or manually enter your channels.");
          }
        }
        catch (Exception ex)
        {
          Logger.Error(ex.ToString());
          MessageBox.Show(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Fetches the provider's lineup and maps each lineup PreferredNumber to its EpgSource and
    /// PreferredName; if a number repeats, the later entry wins. Each checked list channel whose
    /// number appears in the lineup takes that EpgSource. A 503 response and other web failures
    /// show different messages, and any other error is shown in full. Unchecked channels are not
    /// changed.
    /// </summary>
    private void SetupGraceNote()
    {
      if (providerID != null)
      {
        try
        {
          Dictionary<int, String> epgSourceHash = new Dictionary<int, string>();
          Dictionary<int, String> preferredNameHash = new Dictionary<int, string>();
          List<Channel> lineup = GraceNoteHelper.GetInstance().GetLineup(providerID);
          foreach (Channel channel in lineup)
          {
            epgSourceHash[channel.PreferredNumber] = channel.EpgSource;
            preferredNameHash[channel.PreferredNumber] = channel.PreferredName;
          }

          foreach (ListViewItem item in listViewChannels.Items)
          {
            if (item.Checked)
            {
              Channel channel = (Channel)item.Tag;
              if (epgSourceHash.ContainsKey(channel.PreferredNumber))
              {
                channel.EpgSource = epgSourceHash[channel.PreferredNumber];
                // Icon copy failures are swallowed per channel, so a missing source icon or a
                // failed copy does not stop the remaining channels from getting their EpgSource.
                try
                {
                  // Example: a scanned channel named "News" whose lineup entry for the same number
                  // is "News HD" gets a copy of "News HD.png" saved as "News.png". An existing
                  // "News.png" is never overwritten.
                  String newIconPath = SystemSettings.GetInstance().GetDataDirectory() + @"Channel Icons\" + channel.PreferredName + ".png";
                  if (!System.IO.File.Exists(newIconPath))
                  {
                    //guide provider channel name probably includes callsign - shorten to channel if you can
                    String oldIconPath = SystemSettings.GetInstance().GetDataDirectory() + @"Channel Icons\" + preferredNameHash[channel.PreferredNumber]+".png";
                    System.IO.File.Copy(oldIconPath, newIconPath);
                  }
                }
                catch (Exception)
                {
                }
              }
            }
          }
        }
        catch (WebException wex)
        {
          Logger.Error(wex.ToString());
          HttpWebResponse response = wex.Response as HttpWebResponse;
          if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
          {
            MessageBox.Show("The internet service is currently unavailable (503). \r\n\r\nPlease try again later.");
          }
          else
          {
            MessageBox.Show("WinTV is unable to contact the internet service that supplies channel list. \r\n\r\nCheck your internet or firewall settings and try again, or manually enter your channels.");
          }
        }
        catch (Exception ex)
        {
          Logger.Error(ex.ToString());
          MessageBox.Show(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Halts the scanner only while the timer is still running. It does not change the Next button.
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
    /// Unlike a scan that finishes on its own, a manual stop enables Next straight away and skips
    /// the guide lookup.
    /// </summary>
    public override void StopScan()
    {
      if (timer1.Enabled)
      {
        scanner.Stop();
        timer1.Stop();
        (Parent.Parent as WizardForm).EnableNextButton();
      }
    }


    /// <summary>
    /// For each checked channel, new ones are saved for this board and added to the digital suite
    /// and to either the copy-once or the copy-freely suite, depending on Encrypted. Channels
    /// already stored are merged instead. All three suites are saved together, and the guide
    /// downloader is started when a provider is set.
    /// </summary>
    public override void NextPage()
    {
      ChannelSuite digitalSuite = ChannelSuite.GetSuiteDigitalTV();
      ChannelSuite freeSuite = ChannelSuite.GetSuiteByName("Basic (Copy Freely)", true);
      ChannelSuite copyOnceSuite = ChannelSuite.GetSuiteByName("Protected (Copy Once)", true);
      foreach (ListViewItem item in listViewChannels.Items)
      {
        if (item.Checked)
        {
          Channel channel = (Channel)item.Tag;
          string key = channel.SourceType + ":" + channel.SID;

          if (!channelHash.ContainsKey(key))
          {
            Logger.Debug("Creating new channel in DB: " + channel.PreferredNumber + "\t" + channel.PreferredName);
            // The channel is saved before it is added to any suite.
            channel.Save(board);
            digitalSuite.Channels.Add(channel);
            try
            {
              //add each channel to the 'free' or 'copy once' suite depending on encrypted or not
              if (channel.Encrypted)
                copyOnceSuite.Channels.Add(channel);
              else
                freeSuite.Channels.Add(channel);
            }
            catch (Exception) { }
          }
          else
          {
            Logger.Debug("Channel already in DB: " + channel.PreferredNumber + "\t" + channel.PreferredName);
            Channel channelInDB = channelHash[key];
            // The stored offset is replaced only when it is zero. Example: stored 0 and scanned 3
            // becomes 3 and is saved; stored 2 and scanned 3 stays 2.
            if (channelInDB.Offset != channel.Offset && channelInDB.Offset == 0)
            {
              channelInDB.Offset = channel.Offset;
              channelInDB.Save();
            }
            // Creates a mapping between the existing channel and this board rather than saving a
            // second channel.
            channelInDB.CreateMapping(board);
          }

        }
      }

      //save the suites to DB
      ChannelSuite.SaveSuites(new List<ChannelSuite>() { digitalSuite, freeSuite, copyOnceSuite }, false);

      if (providerID != null)
      {
        EPGManager.GetInstance().StartTitanDownloader(providerID);
      }
    }

    /// <summary>
    /// Polls the scanner every 500 ms; the first tick starts the scan and shows the Stop button.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
      if (!scanStarted)
      {
        scanStarted = true;
        scanner.Start();
        ((WizardForm)(Parent.Parent)).ShowStopButton();
      }

      List<Channel> newChannels = scanner.CheckForChannels();

      // A null or empty result skips the list update, but the status text and the finished check
      // below still run.
      if (newChannels != null && newChannels.Count > 0)
      {
        //add channels to listview
        foreach (Channel channel in newChannels)
        {
          // Items are tagged with their Channel, which every menu handler and NextPage read back
          // through item.Tag.
          ListViewItem item = new ListViewItem("#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")");
          item.Tag = channel;

          item.Checked = true;

          //Only pre-check non-encrypted channels if we're filtering out encrypted ones
          if (!enableEncrypted && channel.Encrypted)
            item.Checked = false;

          listViewChannels.Items.Add(item);
          listViewChannels.EnsureVisible(listViewChannels.Items.Count - 1);  // ensure the newly added item is visible

          //store the 'fake' uniqueness key here
          string key = channel.SID + ":" + channel.TSID + ":" + channel.ONID;
          alreadyGotChannel[key] = channel;

          Logger.Debug("Stored '" + channel.PreferredName + "'");
        }

        // With one channel found, the singular status text replaces the count. For example, 3
        // channels give "3 channels found".
        allChannels.AddRange(newChannels);
        string channelsFoundStatus = allChannels.Count.ToString() + " " + LanguageServices.GetInstance().GetTranslation("channels found");

        if (allChannels.Count == 1)
          channelsFoundStatus = LanguageServices.GetInstance().GetTranslation("1 channel found");

        ((WizardForm)(Parent.Parent)).SetLowerStatus(channelsFoundStatus);
        // while still scanning, assume no LCNs (since LCNs may come in out of order)
        // to update the guesses
        {
          // Runs CheckChannelNumber over every listed channel with a nonzero LCN before any
          // channel without one, on every tick that brings new channels. Each item's text is
          // rebuilt so that a changed PreferredNumber shows in the list.
          ChannelNumberHelper helper = ChannelNumberHelper.GetInstance();
          // first find the existing channel numbers
          foreach (ListViewItem item in listViewChannels.Items)
          {
            Channel channel = (Channel)item.Tag;
            if (channel.LCN != 0)
            {
              helper.CheckChannelNumber(channel);
            }
            // update the channel numbers in the screen list
            item.Text = "#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")";
          }
          foreach (ListViewItem item in listViewChannels.Items)
          {
            Channel channel = (Channel)item.Tag;
            if (channel.LCN == 0)
            {
              helper.CheckChannelNumber(channel);
            }
            // update the channel numbers in the screen list
            item.Text = "#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")";
          }
        }
        
      }
   
      // Status is refreshed on every tick, even when no new channels arrived.
      labelStatus.Text = scanner.GetStatus1();
      ((WizardForm)(Parent.Parent)).SetLowerStatus(scanner.GetStatus2());

      //check if finished scanning
      if (!scanner.StillScanning())
      {
        scanner.Stop();
        timer1.Stop();

          SetupGraceNote();
        
          labelStatus.Text = "Scan Complete";
          ((WizardForm)(Parent.Parent)).SetLowerStatus("");
          ((WizardForm)(Parent.Parent)).HideStopButton();
          ((WizardForm)(Parent.Parent)).EnableNextButton();
          ((WizardForm)(Parent.Parent)).ShowBackButton();
      }
    }

    /// <summary>
    /// Disposes the designer container, which owns timer1.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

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
      this.Load += new System.EventHandler(this.DCRScanPage1_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.ListView listViewChannels;
    private System.Windows.Forms.ColumnHeader columnHeaderChannel;
    private System.Windows.Forms.Timer timer1;
  }
}
