/*
 * Runs a DLNA-based channel scan page in the setup wizard. Load sets a wait cursor, hides the page
 * and starts UPnP service discovery through ManagedUPnP, with handlers that accept every
 * discovered service as is. Channels shown in the list carry their Channel object in item.Tag, so
 * the context menu can check or uncheck all items or only the encrypted ones. NextPage splits the
 * checked channels into new ones, which are saved together in one batch and added to the "Digital
 * TV" suite, and existing ones, which are merged and mapped to this board. It then saves the
 * sorted suite and restores the normal cursor.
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
  public partial class DLNAScanPage1 : WizardPage
  {
    private Board board;
    private ScanDCR scanner;
    /// <summary>
    /// Set to true once a scan has been started for this page.
    /// </summary>
    private bool scanStarted;
    private bool enableEncrypted;
    /// <summary>
    /// Null makes SetupGraceNote do nothing.
    /// </summary>
    private String providerID;

    private List<Channel> allChannels = new List<Channel>();
    /// <summary>
    /// Existing channels keyed by "SourceType:SID"; NextPage treats any checked channel whose key
    /// is missing here as new.
    /// </summary>
    private Dictionary<String, Channel> channelHash = new Dictionary<String, Channel>();
    private Dictionary<String, Channel> alreadyGotChannel = new Dictionary<String, Channel>();

    #region Standard Code

    public DLNAScanPage1(Board board, bool enableEncrypted, string providerID) :
      base(board)
    {
      Logger.Debug("DLNAScanPage1");
      this.board = board;
      this.enableEncrypted = enableEncrypted;
      this.providerID = providerID;

      InitializeComponent();
    }

    public override string GetPageName()
    {
      // One board model number selects a different page title; every other board gets the DLNA
      // cable title.
      if (board.ModelNo == 43692u)
        return "Virtual Headend Scan";

      return "Digital Cable Scan (DLNA)";

    }

    /// <summary>
    /// The wait cursor set here is switched back to normal in NextPage.
    /// </summary>
    private void DLNAScanPage1_Load(object sender, EventArgs e)
    {
      (Parent.Parent as WizardForm).SetWaitCursor();

      //lets make sure digital tv suites exists. If not, create them.
      ChannelSuite digitalSuite = ChannelSuite.GetSuiteByName("Digital TV", true, false);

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

      // The page is hidden while discovery runs.
      this.Visible = false;

      // Start the DLNA Root Device search for Media Servers
      this.mdsServices = new ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>((string)null);
      this.mdsServices.ResolveNetworkInterfaces = false;

      // All handlers are attached before ReStartAsync, so no discovery callback can arrive before
      // its handler is in place.
      this.mdsServices.CanCreateServiceFor += new ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.CanCreateServiceForEventHandler(dsServices_CanCreateServiceFor);
      this.mdsServices.CreateServiceFor += new ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.CreateServiceForEventHandler(dsServices_CreateServiceFor);
      this.mdsServices.StatusNotifyAction += new ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.StatusNotifyActionEventHandler(dsServices_StatusNotifyAction);
      this.mdsServices.ReStartAsync();

      labelStatus.Text = "Finding Server";
    }

    #endregion

    private ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service> mdsServices;

    /// <summary>
    /// Uses the discovered service object itself as the automatic service, without wrapping it.
    /// </summary>
    private void dsServices_CreateServiceFor(object sender, ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.CreateServiceForEventArgs a)
    {
      a.CreatedAutoService = a.Service;
    }

    /// <summary>
    /// Accepts every discovered service, so no filtering by service type happens here.
    /// </summary>
    private void dsServices_CanCreateServiceFor(object sender, ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.CanCreateServiceForEventArgs a)
    {
        a.CanCreate = true;
    }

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

    /// <summary>
    /// Checks scanner for null before stopping it, so leaving the page works even when no scanner
    /// was assigned.
    /// </summary>
    public override void LeavePage()
    {
      if (timer1.Enabled)
      {
        if (scanner != null)
          scanner.Stop();
        timer1.Stop();
      }
    }

    /// <summary>
    /// Enables Next so the user can keep whatever has been listed so far.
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
    /// Uses the same lineup matching as the cable scan page: checked channels whose PreferredNumber
    /// appears in the provider lineup take its EpgSource. Icon copy errors are ignored for each
    /// channel, and 503 and other web failures show different messages.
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
                try
                {
                  String newIconPath = SystemSettings.GetInstance().GetDataDirectory() + @"Channel Icons\" + channel.PreferredName + ".png";
                  if (!System.IO.File.Exists(newIconPath))
                  {
                    //guide provider channel name probably includes callsign - shorten to channel if you can
                    String oldIconPath = SystemSettings.GetInstance().GetDataDirectory() + @"Channel Icons\" + preferredNameHash[channel.PreferredNumber] + ".png";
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
    /// Unlike the cable page, new channels are collected and saved in one SaveChannels call after
    /// the loop. Only the digital suite is updated, with no copy-free or copy-once suites.
    /// </summary>
    public override void NextPage()
    {
      Logger.Debug("NextPage()");
      (Parent.Parent as WizardForm).SetWaitCursor();
      ChannelSuite digitalSuite = ChannelSuite.GetSuiteDigitalTV();

      Logger.Debug("NextPage()@1");
      List<Channel> newChannels = new List<Channel>();
      foreach (ListViewItem item in listViewChannels.Items)
      {
        if (item.Checked)
        {
          Channel channel = (Channel)item.Tag;
          string key = channel.SourceType + ":" + channel.SID;

          // A key missing from channelHash marks the channel as new.
          if (!channelHash.ContainsKey(key))
          {
            Logger.Debug("Creating new channel in DB: " + channel.PreferredNumber + "\t" + channel.PreferredName);
            newChannels.Add(channel);
            digitalSuite.Channels.Add(channel);
          }
          else
          {
            Logger.Debug("Channel already in DB: " + channel.PreferredNumber + "\t" + channel.PreferredName);
            Channel channelInDB = channelHash[key];
            // The stored offset is filled in only when it is zero; a nonzero stored offset is
            // kept.
            if (channelInDB.Offset != channel.Offset && channelInDB.Offset == 0)
            {
              channelInDB.Offset = channel.Offset;
              channelInDB.Save();
            }
            channelInDB.CreateMapping(board);
          }
        }
      }
      Logger.Debug("NextPage()@2");
      // Saving happens after the loop, so a failure here leaves none of the new channels saved,
      // although they have already been added to digitalSuite.
      Channel.SaveChannels(board, newChannels);
      //save the suites to DB
  
      Logger.Debug("NextPage()@3");
      // The suite is passed through SortSuite before being saved.
      ChannelSuite.SaveSuites(new List<ChannelSuite>() { SortSuite(digitalSuite) }, false);

      ((WizardForm)(Parent.Parent)).SetNormalCursor();
      Logger.Debug("NextPage()@exit");
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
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
      this.Load += new System.EventHandler(this.DLNAScanPage1_Load);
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
