/*
 * Refreshes stored programme-guide listings as a staged job driven by polling one shared instance.
 * Start must run first: it builds the channel list, resets stage state, flags which online sources
 * (xmltv, gn:, vw:, vh:) have channels and writes a start row to privitiaEpgUpdates. Each
 * IsComplete call advances one stage. GraceNote, Viaway, VirtualHeadEnd and XMLTV fetches run in
 * that order on background tasks whose flags the workers clear, then one broadcast transponder is
 * tuned per time window. Workers write status strings that IsComplete passes to the callback, and
 * Stop or the scan's end closes the database row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;

using MivoLin.Core;
using MivoLin;

namespace MivoLin.MultiMedia
{
  /// <summary>
  /// Class which can perform an EPG update
  /// </summary>
  public class EPGUpdater 
  {
    /// <summary>
    /// Every call site checks this for null, so Start may be given no callback.
    /// </summary>
    private IEPGUpdaterProgressCallback callback;
    private ServiceFactory serviceFactory;
    private LiveTVController controller;
    private List<MivoLin.Core.Channel> channels;
    /// <summary>
    /// Each has* flag marks a pending stage that IsComplete keeps returning false for; the matching
    /// *Running flag stops repeated polls from launching a second worker for that stage.
    /// </summary>
    private bool hasXmltvChannels;
    private bool xmltvUpdateRunning;
    private bool hasViawayChannels;
    private bool viawayUpdateRunning;
    private bool viawayCancelled;
    private bool hasVirtualHeadEndChannels;
    private bool virtualHeadEndUpdateRunning;
    /// <summary>
    /// Set by the VirtualHeadEnd worker after its loop; IsComplete then clears
    /// hasVirtualHeadEndChannels itself.
    /// </summary>
    private bool virtualHeadEndUpdateComplete;
    private bool virtualHeadEndCancelled;
    private bool hasGraceNoteChannels;
    private bool graceNoteUpdateRunning;
    /// <summary>
    /// Start and Stop set this true, and IsComplete sets it false when it launches the GraceNote
    /// worker; that worker checks it around each batch request and returns without saving once it
    /// is true.
    /// </summary>
    private bool graceNoteCancelled;
    /// <summary>
    /// Frequency keys already tuned in this run, so channels sharing a transponder are scanned
    /// once.
    /// </summary>
    List<string> processedTransponders = new List<string>();
    /// <summary>
    /// Recording files produced on each frequency, deleted when the scan ends.
    /// </summary>
    private List<string> tempFiles = new List<string>();
    /// <summary>
    /// MinValue puts the tuning window in the past, so the first scanning call tunes at once.
    /// </summary>
    private DateTime tunedSince = DateTime.MinValue;
    private DateTime lastRenewal = DateTime.MinValue;
    /// <summary>
    /// Seconds spent on each frequency; Start overwrites it from a setting.
    /// </summary>
    private int maxSeconds = 60;
    /// <summary>
    /// These status strings are written by worker tasks and read by IsComplete as the callback's
    /// second argument.
    /// </summary>
    private string viawayStatus = "";
    private string virtualHeadEndStatus = "";
    private string graceNoteStatus = "";
    /// <summary>
    /// Passed to ServiceFactory and to the live TV controller.
    /// </summary>
    private IntPtr handle = IntPtr.Zero;
    private string statusMessage = "";

    /// <summary>
    /// Constructor for EPGUpdater
    /// </summary>
    private EPGUpdater()
    {
    }

    /// <summary>
    /// Method to retrieve the current instance of the EPGUpdater
    /// </summary>
    /// <returns>instance of EPGUpdater</returns>
    public static EPGUpdater GetInstance()
    {
      // The field is never reassigned, so every caller shares one updater and its state.
      return singleton;
    }

    private static EPGUpdater singleton = new EPGUpdater();

    /// <summary>
    /// Method to start the update of the TV Guide
    /// </summary>
    /// <returns>bool indicating whether update was started succesfully</returns>
    public bool Start(IntPtr handle, IEPGUpdaterProgressCallback callback)
    {
      // A null filter makes Start use the "DVB" prefix.
      return Start(handle, callback, null);
    }

    LanguageServices languageServices = LanguageServices.GetInstance();
    
    private List<string> doneDeletes = new List<string>();

    /// <summary>
    /// Returns false when no channel needs any stage or when anything throws; otherwise records the
    /// run as started and returns true.
    /// </summary>
    public bool Start(IntPtr handle, IEPGUpdaterProgressCallback callback, string filter)
    {
      try
      {
        // A GraceNote worker from an earlier run returns at its next check of this flag.
        this.graceNoteCancelled = true;
        // A controller still held from an earlier run, for example after a lost lease, is stopped
        // and dropped so IsComplete creates a fresh one.
        if (controller != null)
        {
          this.controller.Stop();
          this.controller = null;
        }


        Logger.Debug("EPGUpdater.Start()");
        this.handle = handle;
        this.callback = callback;

        statusMessage = "";
        // With tunedSince at MinValue and an empty transponder list, the first scanning call tunes
        // at once and every frequency is scanned again.
        tunedSince = DateTime.MinValue;
        this.processedTransponders = new System.Collections.Generic.List<string>();

        this.doneDeletes = new System.Collections.Generic.List<string>();

        this.hasGraceNoteChannels = false;
        this.hasViawayChannels = false;
        this.hasVirtualHeadEndChannels = false;
        this.hasXmltvChannels = false;
        this.graceNoteUpdateRunning = false;
        this.xmltvUpdateRunning = false;
        this.viawayUpdateRunning = false;
        this.virtualHeadEndUpdateRunning = false;
        this.virtualHeadEndUpdateComplete = false;

        Logger.Debug("EPGUpdater@2");
        // Matched as a prefix, so the default "DVB" also selects "DVB-S" channels.
        string typeFilter = "DVB";
        if (filter != null)
          typeFilter = filter;

        this.channels = new System.Collections.Generic.List<MivoLin.Core.Channel>();
        List<MivoLin.Core.Channel> allChannels = MivoLin.Core.Channel.GetAllChannels(true);

        foreach (Channel channel in allChannels)
        {
          // Only an EpgSource of exactly "default" joins the broadcast scan, and those channels
          // lose their stored events here until the scan refills them.
          if ( (channel.SourceType.StartsWith(typeFilter)) && (channel.EpgSource == "default") )
          {
            channels.Add(channel);
            Logger.Debug("Deleting listings for " + channel.PreferredNumber + " - " + channel.PreferredName);
            EPGManager.GetInstance().DeleteEventsForChannel(channel);

          }


          // These tests lower-case the source, so "XMLTV" or "GN:" count too; the flags record
          // presence only, and each worker reads the channels again.
          if (channel.EpgSource.ToLower().StartsWith("xmltv"))
          {
            hasXmltvChannels = true;
          }

          if (channel.EpgSource.ToLower().StartsWith("gn:"))
          {
            hasGraceNoteChannels = true;
          }

          if (channel.EpgSource.ToLower().StartsWith("vw:"))
          {
            hasViawayChannels = true;
          }

          if (channel.EpgSource.ToLower().StartsWith("vh:"))
          {
            hasVirtualHeadEndChannels = true;
          }

        }
        

        Logger.Debug("EPGUpdater@3");
        // The fallback is "60"; a non-numeric value makes int.Parse throw, and the catch returns
        // false before any start row is written.
        this.maxSeconds = int.Parse(SystemSettings.GetInstance().GetSetting("/Settings/EITSecondsPerFreq", "60"));

        Logger.Debug("EPGUpdater@5");
        // With nothing to do, no start row is written, so EPGUpdateStatus keeps reporting the
        // previous run.
        if (this.channels.Count == 0 && !hasXmltvChannels && !hasGraceNoteChannels && !hasViawayChannels && !hasVirtualHeadEndChannels)
        {
          return false;
        }

        Logger.Debug("EPGUpdater@exit");
        // Adds a row without end_time, which UpdateInProgress reports as an update in progress.
        RecordUpdate(true);
        return true;
      }
      catch (Exception exc)
      {
        Logger.Debug("Unexpected error starting EPGUpdater: " + exc.ToString());
        return false;
      }
    }

    /// <summary>
    /// Method to stop an update that is in progress
    /// </summary>
    public void Stop()
    {
      Logger.Debug("EPGUpdater.Stop()");
      // Only the GraceNote worker reads this flag; other running source workers carry on to their
      // end.
      this.graceNoteCancelled = true;
      if (controller != null)
      {
        Logger.Debug("stopping device");
        // Collection is disabled before the device stops, and the controller is dropped so a later
        // run starts with a new one.
        this.controller.DisableEPGCollection();
        this.controller.Stop();
        this.controller = null;
      }
      // Sets end_time on the open row, so UpdateInProgress turns false.
      RecordUpdate(false);
    }

    /// <summary>
    /// Writes the run into privitiaEpgUpdates, which EPGUpdateStatus reads: a run that starts
    /// ends any open one and adds a row without end_time; a run that ends sets it.
    /// </summary>
    private static void RecordUpdate(bool starting)
    {
      DatabaseHelper dbh = DatabaseHelper.GetInstance();
      // Taken outside the try, so a failure to get a connection reaches the caller; Start's catch
      // turns it into false.
      DbConnection conn = dbh.GetDatabaseConnection();
      try
      {
        DbCommand cmd = conn.CreateCommand();
        // The "?" placeholder is bound by position, not by the "@now" name.
        cmd.CommandText = "update privitiaEpgUpdates set end_time = ? where end_time is null";
        DbParameter now = dbh.GetDatabaseParameter("@now", System.Data.DbType.DateTime);
        now.Value = DateTime.UtcNow;
        cmd.Parameters.Add(now);
        // Closing every open row first leaves at most one open row once the insert runs.
        cmd.ExecuteNonQuery();
        if (starting)
        {
          // The same parameter is reused, so the closed rows' end_time and the new start_time hold
          // the same UTC value.
          cmd.CommandText = "insert into privitiaEpgUpdates (start_time) values (?)";
          cmd.ExecuteNonQuery();
        }
        cmd.Dispose();
      }
      catch (Exception ex)
      {
        Logger.Error("Unexpected error recording the EPG update: " + ex.ToString());
      }
      // Reached after the try/catch, so the connection is returned even when a statement fails.
      dbh.FreeDatabaseConnection(conn);
    }

    /// <summary>
    /// Runs on a background task launched by IsComplete; the early return and the normal end both
    /// clear hasXmltvChannels, so polling moves on to the broadcast scan.
    /// </summary>
    private void UpdateXMLTV()
    {
      // Without a guide file of the last 7 days the stored listings are kept.
      if (!XmltvHelper.HasXmltv())
      {
        Logger.Error("No recent XMLTV file: XMLTV listings not updated");
        hasXmltvChannels = false;
        return;
      }
      DatabaseHelper dbh = DatabaseHelper.GetInstance();
      DbConnection conn = dbh.GetDatabaseConnection();
      try
      {
        List<MivoLin.Core.Channel> allChannels = Channel.GetAllChannels();
        foreach (Channel channel in allChannels)
        {
          if (channel.EpgSource.ToLower().StartsWith("xmltv"))
          {
            // Each channel has its own try, so a failed delete is logged and the remaining
            // channels are still cleared.
            try
            {
              DbCommand cmd = conn.CreateCommand();
              cmd.CommandText = "delete from privitiaServiceEvents where channel_id = @channelId";
              DbParameter param = cmd.CreateParameter();
              param.ParameterName = "@channelId";
              param.Value = channel.ID;
              cmd.Parameters.Add(param);
              cmd.ExecuteNonQuery();
              cmd.Dispose();
              EPGManager.GetInstance().DeleteEventsForChannel(channel);
            }
            catch (Exception ex)
            {
              Logger.Error("Unexpected error removing existing XMLTV listings: " + ex.ToString());
            }
          }
        }
      }
      catch (Exception)
      {
      }

      // Also reached when listing channels throws, because the outer catch is empty.
      dbh.FreeDatabaseConnection(conn);

      // The import starts only after the old XMLTV listings are removed.
      XmltvHelper.UpdateXMLTV();
      hasXmltvChannels = false;
    }

    /// <summary>
    /// Hashes the ASCII bytes and returns 32 upper-case hex digits without dashes. For example,
    /// "abc" gives 900150983CD24FB0D6963F7D28E17F72. Non-ASCII characters all encode as "?", so
    /// names differing only there share a hash.
    /// </summary>
    private static string GetMD5(string sourceData)
    {
      System.Security.Cryptography.MD5CryptoServiceProvider encoder = new System.Security.Cryptography.MD5CryptoServiceProvider();
      byte[] dataBytes = encoder.ComputeHash(System.Text.Encoding.ASCII.GetBytes(sourceData));
      return BitConverter.ToString(dataBytes).Replace("-", "");
    }


    /// <summary>
    /// Fetches images for top-ranked shows into the data directory's Artwork folder, skipping shows
    /// whose file exists, and writes graceNoteStatus as it goes.
    /// </summary>
    private void DownloadTopShowsArtwork()
    {
      if (EPGManager.GetInstance().HasGraceNoteChannels())
      {
        Logger.Debug("Downloading artwork...");
        int count = 0;
        List<String> processedShows = new List<string>();
        System.Collections.Generic.List<EPGEvent> topShows = EPGManager.GetInstance().GetTopRankedShows();
        foreach (EPGEvent topShow in topShows)
        {
          // Counted before any skip, so the status shows list position, e.g. "(3/20)", even when
          // earlier shows were skipped.
          count++;
          graceNoteStatus = "Downloading artwork for top shows. (" + count + "/" + topShows.Count + ")";
          if (processedShows.Contains(topShow.gnID))
            continue;

          // The file is named after the groupID, or the MD5 of the show name when that is empty,
          // so a group shares one image.
          string gid = topShow.groupID;
          if (gid == "")
            gid = EPGUpdater.GetMD5(topShow.name);

          string fullPath = SystemSettings.GetInstance().GetDataDirectory() + "Artwork\\" + gid + ".png";
          if (System.IO.File.Exists(fullPath))
            continue;

          // A show with a URL is downloaded directly, and success or failure both skip the
          // GraceNote lookup; a failed download is not retried.
          if (topShow.artworkURL != "")
          {
            try
            {
              Logger.Debug("Downloading " + topShow.artworkURL);
              System.Net.WebClient wc = new System.Net.WebClient();
              wc.DownloadFile(topShow.artworkURL, fullPath);
              wc.Dispose();
              continue;
            }
            catch (Exception)
            {
              continue;
            }

          }

          string imageUrl = null;
          // The lookup may hand back a URL; when it does, the show's stored artwork URL is
          // updated.
          MivoLin.MultiMedia.Wizard.GraceNoteHelper.GetInstance().DownloadArtworkForShow(topShow.gnID, topShow.groupID, out imageUrl);
          if (imageUrl != null)
          {
            Logger.Debug("Updating url to: " + imageUrl);
            EPGManager.GetInstance().UpdateArtwork(topShow, imageUrl);
          }
        }
      }
    }
    
    /// <summary>
    /// Runs on a background task from IsComplete. It fetches every "VH:" channel one at a time
    /// through a minimized helper form, marks the stage complete and records the fetch start time.
    /// </summary>
    private void UpdateVirtualHeadEnd()
    {
      if (!EPGManager.GetInstance().HasVirtualHeadEndChannels())
      {
        Logger.Debug("No VirtualHeadEnd channels. Not fetching listings.");
        return;
      }
            
      try
      {
        System.Collections.Generic.Queue<Channel> queue = new System.Collections.Generic.Queue<Channel>();

        System.Collections.Generic.List<Channel> allChannels = Channel.GetAllChannels();
        this.needingListings = new System.Collections.Generic.Dictionary<string, List<Channel>>();
        foreach (Channel channel in allChannels)
        {
          if (channel.EpgSource.ToUpper().StartsWith("VH:"))
          {
            queue.Enqueue(channel);
          }
        }

        System.Collections.Generic.List<System.Threading.Tasks.Task> tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>();
        // The lock object for saving and totalListings; it is assigned before any task starts.
        this.locker = "locker";
        DateTime start = DateTime.Now;
        // Peek throws on an empty queue; the catch logs it and the stage flag is still cleared.
        Channel first = queue.Peek();
        MivoLin.Core.Board board = null;
        // The first board that supports DLNA and maps the first queued channel serves every
        // channel; if none matches, board stays null and is passed on as is.
        foreach (MivoLin.Core.Board b in MivoLin.Core.Board.GetAllBoards())
        {
          if (b.SupportsDLNA && b.HasChannelMapping(first))
          { 
            board = b;
            break;
          }
        }

        this.epgHelperForm = new MivoLin.MultiMedia.EPG.VirtualHeadEndHelperForm(board);
        this.epgHelperForm.ShowInTaskbar = false;
        this.epgHelperForm.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        this.epgHelperForm.Show();
        // count is the number of channels dispatched so far and totalChannels the queue size, both
        // used in the worker's status text.
        count = 0;
        totalListings = 0;
        totalChannels = queue.Count;


        // With a limit of one running task, channels are fetched strictly in turn: start one, wait
        // for it, start the next; the loop ends when the queue and the task list are both empty.
        while (queue.Count > 0 || tasks.Count > 0)
        {
          if (queue.Count > 0 && tasks.Count < 1)
          {
            Channel nextChannel = queue.Dequeue();
            this.count++;
            System.Action go = delegate() 
            {
              UpdateEPGForVirtualHeadEndChannel(nextChannel);
            };

            tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(go));
          }
          else
          {
            // WaitAny returns an index into the array, which mirrors the list order, so RemoveAt
            // drops the finished task; a task's exception is not rethrown here.
            int finishedTask = System.Threading.Tasks.Task.WaitAny(tasks.ToArray());
            tasks.RemoveAt(finishedTask);
          }

          
        }


        // Closed only after every channel task has finished, since they fetch through it.
        this.epgHelperForm.Close();

        virtualHeadEndStatus = "Preparing Guide For Use";
        // Short pause before setting the complete flag, which lets IsComplete move on to the next stage.
        System.Threading.Thread.Sleep(2500);
        // IsComplete clears hasVirtualHeadEndChannels on its next call once this is set; this
        // method clears it too on exit.
        this.virtualHeadEndUpdateComplete = true;

        // The saved time is when the fetch began, as a Unix timestamp.
        int unixTime = MivoLin.MultiMedia.EPG.ViawayHelper.DateTimeToUnixTimestamp(start);
        SystemSettings.GetInstance().SetSetting("/Setting/EPGLastUpdate", unixTime.ToString());
        SystemSettings.GetInstance().Save();

  

      }
      catch (Exception exc)
      {
        Logger.Debug("Unexpected error getting VirtualHeadEnd listings: " + exc.ToString());
      }
      // Cleared after an error as well, so polling moves on.
      hasVirtualHeadEndChannels = false;
    }

    /// <summary>
    /// Shared by the Viaway and VirtualHeadEnd workers: channels dispatched so far, listings saved
    /// so far, and the channel total.
    /// </summary>
    private int count;
    private int totalListings;
    int totalChannels;
    private MivoLin.MultiMedia.EPG.VirtualHeadEndHelperForm epgHelperForm;
    /// <summary>
    /// Maps the ID after a "VW:" prefix to every channel using it; the VirtualHeadEnd worker resets
    /// it to an empty map.
    /// </summary>
    private Dictionary<string, List<Channel>> needingListings;

    /// <summary>
    /// On a non-empty error string it returns before deleting, so the channel keeps its old
    /// listings.
    /// </summary>
    private void UpdateEPGForVirtualHeadEndChannel(Channel channel)
    {
      Logger.Debug("(" + this.count + "/" + this.needingListings.Keys.Count + ") Getting listings for: " + channel.FormattedPreferredNumber + " " + channel.PreferredName);
      virtualHeadEndStatus = "Processing channel " + this.count + "/" + this.totalChannels + " (" + this.totalListings + " listings so far)";
      string errorString = "";
      List<MivoLin.Core.EPGEvent> listings = this.epgHelperForm.GetListingsForStations(channel, out errorString);
      if (errorString != "")
        return;
      // The delete runs outside the lock; only the save and the running total are serialized.
      EPGManager.GetInstance().DeleteEventsForChannel(channel);
      lock (this.locker)
      {
        Logger.Debug("saving " + listings.Count +" listings for channel: " + channel.FormattedPreferredNumber + " - " + channel.PreferredName);
        EPGManager.GetInstance().AddNewEpgEvents(listings);
        this.totalListings += listings.Count;
      }
    }

    /// <summary>
    /// Runs on a background task from IsComplete. It groups "VW:" channels by station ID, fetches
    /// each station once with up to five tasks at a time, then records the fetch start time.
    /// </summary>
    private void UpdateViaway()
    {
      if (!EPGManager.GetInstance().HasViawayChannels())
      {
        Logger.Debug("No Viaway channels. Not fetching listings.");
        return;
      }

      try
      {
        List<MivoLin.Core.Channel> allChannels = Channel.GetAllChannels();
        this.needingListings = new System.Collections.Generic.Dictionary<string, List<Channel>>();
        foreach (Channel channel in allChannels)
        {
          // The prefix test is case-sensitive. Substring(3) drops the prefix, so "VW:1234" becomes
          // key "1234", and every channel with that key shares one download.
          if (channel.EpgSource.StartsWith("VW:"))
          {
            string channelID = channel.EpgSource.Substring(3);
            if (!needingListings.ContainsKey(channelID))
            {
              needingListings[channelID] = new System.Collections.Generic.List<MivoLin.Core.Channel>();
            }
            needingListings[channelID].Add(channel);
          }
        }

        System.Collections.Generic.Queue<string> queue = new System.Collections.Generic.Queue<string>();
        foreach (string channelID in this.needingListings.Keys)
        {
          queue.Enqueue(channelID);
        }

        
        System.Collections.Generic.List<System.Threading.Tasks.Task> tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>();

        this.locker = "locker";
        DateTime start = DateTime.Now;

        this.count = 0;
        this.totalListings = 0;
        // With 12 stations, five tasks start; each finished task then lets the next one start
        // until the queue and the task list are empty.
        while (queue.Count > 0 || tasks.Count > 0)
        {
          if (queue.Count > 0 && tasks.Count < 5)
          {
            string nextChannelID = queue.Dequeue();
            // Incremented on the dispatching thread before the task runs, so status counts
            // stations dispatched, not finished.
            this.count++;
            System.Action go = delegate() 
            {
              UpdateEPGForViawayChannel(nextChannelID);
            };

            tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(go));
          }
          else
          {
            int finishedTask = System.Threading.Tasks.Task.WaitAny(tasks.ToArray());
            tasks.RemoveAt(finishedTask);
          }

          
        }

        int unixTime = MivoLin.MultiMedia.EPG.ViawayHelper.DateTimeToUnixTimestamp(start);
        SystemSettings.GetInstance().SetSetting("/Setting/EPGLastUpdate", unixTime.ToString());
        SystemSettings.GetInstance().Save();



      }
      catch (Exception exc)
      {
        Logger.Debug("Unexpected error getting Viaway listings: " + exc.ToString());
      }
      hasViawayChannels = false;
    }

    string locker = "";

    private void UpdateEPGForViawayChannel(string channelID)
    {
      Logger.Debug("(" + this.count + "/" + this.needingListings.Keys.Count + ") Getting listings for: " + channelID);
      viawayStatus = "Downloading channel " + this.count + "/" + this.needingListings.Keys.Count + " (" + this.totalListings + " listings so far)";

      string errorString = "";
      Dictionary<string, System.Collections.Generic.List<MivoLin.Core.EPGEvent>> listings = MivoLin.MultiMedia.EPG.ViawayHelper.GetInstance().GetListingsForStations(channelID, out errorString);
      // On error the station is skipped and its channels keep their stored listings.
      if (errorString != "")
        return;

      // The group's first channel is the one whose events are deleted here.
      Channel c = this.needingListings[channelID][0];

      lock (this.locker)
      {
        EPGManager.GetInstance().DeleteEventsForChannel(c);
        Logger.Debug("saving " + listings[channelID].Count + " listings for channel: " + c.PreferredNumber + " - " + c.PreferredName);
        // Every channel of the station gets the station's listings.
        foreach (Channel channel in this.needingListings[channelID])
        {
          // The same event objects get each channel's ID written before that channel's add.
          foreach (MivoLin.Core.EPGEvent ev in listings[channelID])
            ev.channelID = channel.ID;
          // The station ID must parse as an int, or this throws inside the task.
          EPGManager.GetInstance().ForgetStoredEvents(int.Parse(channelID), 0);
          EPGManager.GetInstance().AddNewEpgEvents(listings[channelID].ToArray());
        }
        // Added once per station, not once per channel.
        this.totalListings += listings[channelID].Count;
      }
    }

    /// <summary>
    /// Runs on a background task from IsComplete. It sends "GN:" station IDs to GraceNoteHelper in
    /// batches, saves each returned station's listings on all its channels, then fetches artwork.
    /// </summary>
    private void UpdateGracenote()
    {
      if (!EPGManager.GetInstance().HasGraceNoteChannels())
      {
        Logger.Debug("No GraceNote channels. Not fetching listings.");
        hasGraceNoteChannels = false;
        return;
      }

      try
      {
        List<MivoLin.Core.Channel> allChannels = Channel.GetAllChannels();
        Dictionary<string, System.Collections.Generic.List<MivoLin.Core.Channel>> needingListings = new System.Collections.Generic.Dictionary<string, List<Channel>>();
        foreach (Channel channel in allChannels)
        {
          if (channel.EpgSource.StartsWith("GN:"))
          {
            string channelID = channel.EpgSource.Substring(3);
            if (!needingListings.ContainsKey(channelID))
            {
              needingListings[channelID] = new System.Collections.Generic.List<MivoLin.Core.Channel>();
            }
            needingListings[channelID].Add(channel);
          }
        }

        System.Collections.Generic.Queue<string> queue = new System.Collections.Generic.Queue<string>();
        foreach (string channelID in needingListings.Keys)
        {
          queue.Enqueue(channelID);
        }

        int count = 0;

        while (queue.Count > 0)
        {
          // Shows the stations left before each batch: with 120 stations, "120", then "70", then
          // "20".
          graceNoteStatus = "Downloading listings. " + queue.Count + " more channels to go.";

          List<string> listingsBatch = new System.Collections.Generic.List<string>();
          // At most 50 IDs go in each request, so 120 stations make requests of 50, 50 and 20.
          while (queue.Count > 0 && listingsBatch.Count < 50)
          {
            count++;
            string channelID = queue.Dequeue();
            listingsBatch.Add(channelID);
            Logger.Debug("(" + count + "/" + needingListings.Keys.Count + ") Getting listings for: " + channelID);

          }

          // Cancellation is checked before and after each request. Returning here skips the
          // artwork and leaves hasGraceNoteChannels set until Start resets it.
          if (this.graceNoteCancelled)
            return;

          Dictionary<string, System.Collections.Generic.List<MivoLin.Core.EPGEvent>> listings = MivoLin.MultiMedia.Wizard.GraceNoteHelper.GetInstance().GetListingsForStations(listingsBatch);

          if (this.graceNoteCancelled)
            return;

          foreach (string id in listings.Keys)
          {

            // Each channel of the station has its events deleted, then gets the station's listings
            // with its own ID written into them.
            foreach (Channel channel in needingListings[id])
            {
              EPGManager.GetInstance().DeleteEventsForChannel(channel);
              foreach (MivoLin.Core.EPGEvent ev in listings[id])
              {
                ev.channelID = channel.ID;
              }
              Logger.Debug("saving " + listings[id].Count + " listings for channel: " + channel.PreferredNumber + " - " + channel.PreferredName);
              EPGManager.GetInstance().AddNewEpgEvents(listings[id].ToArray());
            }
          }
        }


        graceNoteStatus = "Downloading artwork for top shows";
        DownloadTopShowsArtwork();
      }
      catch (Exception exc)
      {
        Logger.Debug("Unexpected error getting GraceNote listings: " + exc.ToString());
      }
      hasGraceNoteChannels = false;
    }

    /// <summary>
    /// Method which can be called continously until it returns true.
    /// The updater will do some work every time this method is called.
    /// </summary>
    /// <returns>bool indicating wether the EPG listings have been fully updated</returns>
    public bool IsComplete()
    {
      
      // Handles one stage per call, in the order GraceNote, Viaway, VirtualHeadEnd, XMLTV, then
      // the broadcast scan. A stage's first call launches its worker, and every call returns false
      // while that stage's flag is set.
      if (this.hasGraceNoteChannels)
      {
        if (!this.graceNoteUpdateRunning)
        {
          this.graceNoteUpdateRunning = true;
          this.graceNoteCancelled = false;
          this.graceNoteStatus = "";
          if (callback != null)
            callback.EPGUpdateState(languageServices.GetTranslation("Updating listings channels"), this.graceNoteStatus);
          // The task is not kept; the worker signals its end only by clearing
          // hasGraceNoteChannels.
          System.Threading.Tasks.Task.Factory.StartNew(delegate() { this.UpdateGracenote(); });
        }
        if (callback != null)
          callback.EPGUpdateState(languageServices.GetTranslation("Please Wait"), this.graceNoteStatus);
        return false;
      }
      if (this.hasViawayChannels)
      {
        if (!this.viawayUpdateRunning)
        {
          this.viawayUpdateRunning = true;
          this.viawayCancelled = false;
          this.viawayStatus = "";
          if (callback != null)
            callback.EPGUpdateState(languageServices.GetTranslation("Updating listings channels"), this.viawayStatus);
          System.Threading.Tasks.Task.Factory.StartNew(delegate() { this.UpdateViaway(); });
        }
        if (callback != null)
          callback.EPGUpdateState(languageServices.GetTranslation("Please Wait"), this.viawayStatus);
        return false;
      }

      if (this.hasVirtualHeadEndChannels)
      {
        if (!this.virtualHeadEndUpdateRunning)
        {
          this.virtualHeadEndUpdateRunning = true;
          this.virtualHeadEndCancelled = false;
          this.virtualHeadEndStatus = "";
          if (callback != null)
            callback.EPGUpdateState(languageServices.GetTranslation("Updating listings channels"), this.virtualHeadEndStatus);
          System.Threading.Tasks.Task.Factory.StartNew(delegate() { this.UpdateVirtualHeadEnd(); });
        }
        if (callback != null)
          callback.EPGUpdateState(languageServices.GetTranslation("Please Wait"), this.virtualHeadEndStatus);
        // A completed stage goes on to the next stage, as when its worker clears the flag.
        if (this.virtualHeadEndUpdateComplete)
        {
          this.hasVirtualHeadEndChannels = false;
        }
        return false;
      }

      // Unlike the other stages, later calls here send no fresh status.
      if (this.hasXmltvChannels)
      {
        if (!xmltvUpdateRunning)
        {
          this.xmltvUpdateRunning = true;
          if (callback != null)
            callback.EPGUpdateState(languageServices.GetTranslation("Updating listings for XMLTV channels"), languageServices.GetTranslation("Please wait..."));
          System.Threading.Tasks.Task.Factory.StartNew(delegate() { this.UpdateXMLTV(); });
        }
        return false;
      }


      // A new frequency is taken once the window has passed. With maxSeconds 60 and a tune at time
      // t, calls before t plus 60 seconds go to the else branch.
      if (tunedSince.AddSeconds(maxSeconds) < DateTime.Now)
      {
        // First, see if we have reached the end of the list of frequencies we
        //  need to tune to.
        string currentFrequency = "";

        // The previous frequency's guide data is flushed, then the call blocks for 2.5 seconds
        // before retuning.
        if (this.controller != null)
        {
          if (callback != null)
            callback.EPGUpdateState(statusMessage, languageServices.GetTranslation("Saving Digital TV Listings"));
          this.controller.ForceWriteEPG();

          System.Threading.Thread.Sleep(2500);
        }

        MivoLin.Core.Channel nextChannel = null;
        // Channels are taken from the front and removed even when skipped. The key is the
        // frequency divided by 1000, so 506000 gives "506MHz"; DVB-S adds the symbol rate and
        // polarization.
        while (this.channels.Count > 0)
        {
          Channel channel = this.channels[0];
          this.channels.RemoveAt(0);

          currentFrequency = (channel.Frequency / 1000.0).ToString() + "MHz";
          if (channel.SourceType == "DVB-S")
          {
            currentFrequency = currentFrequency + "/" + channel.SymbolRate + "/" + channel.Polarization;
          }

          // A key seen before is skipped, so only the first channel of each transponder is tuned.
          if (!this.processedTransponders.Contains(currentFrequency))
          {
            this.processedTransponders.Add(currentFrequency);
            nextChannel = channel;
            break;
          }
        }

        // With the list exhausted, the device is stopped, temp files are deleted with errors
        // ignored, the run is closed and true is returned.
        if (nextChannel == null)
        {
          if (this.controller != null)
          {
            Logger.Debug("stopping device (end of scan)");
            this.controller.DisableEPGCollection();
            this.controller.Stop();
            this.controller = null;
          }
          foreach (string filename in this.tempFiles)
          {
            try
            {
              if (System.IO.File.Exists(filename))
              {
                System.IO.File.Delete(filename);
              }
            }
            catch (Exception)
            {
            }
          }
          this.tempFiles = new List<string>();
          RecordUpdate(false);
          return true;
        }

        // Both clocks restart, so the first lease renewal comes 10 seconds after tuning.
        this.lastRenewal = System.DateTime.Now;
        this.tunedSince = System.DateTime.Now;
        this.statusMessage = languageServices.GetTranslation("Scanning") + " " + currentFrequency + " " + languageServices.GetTranslation("for EPG listings");

        string secsLeft = this.maxSeconds + " " + languageServices.GetTranslation("seconds remaining on this frequency...");

        if (this.callback != null)
        {
          callback.EPGUpdateState(this.statusMessage, secsLeft);
        }

        // The factory is made once and kept across runs, since Start does not reset it.
        if (serviceFactory == null)
        {
          this.serviceFactory = ServiceFactory.GetInstance(this.handle);
        }

        // One controller is reused for every frequency, and StartLiveTV retunes it.
        if (this.controller == null)
        {  
          this.controller = this.serviceFactory.GetLiveTVController(handle, nextChannel);
        }

        if (this.controller.StartLiveTV(nextChannel, false, true))
        {
          this.tempFiles.Add(this.controller.GetFilename());
          this.controller.EnableLiveEPGCollection();

          currentFrequency = nextChannel.SourceType;
          if (nextChannel.SourceType == "DVB-S")
          {
            currentFrequency = currentFrequency + ":" + nextChannel.LNBID;
          }
        }
        else
        {
          // On failure the run is closed and true is returned, which ends the update.
          if (this.callback != null)
          {
            callback.EPGUpdateState("Failed to start device", "Not doing EPG update at this time");
          }
          MivoLin.Core.Logger.Error("Failed to start device");
          RecordUpdate(false);
          return true;
        }
      }
      else
      {
        // The remaining time is maxSeconds minus the elapsed time, truncated and floored at 0:
        // with 60 and 42.7 seconds elapsed, 17 is shown.
        TimeSpan ts = new System.TimeSpan(DateTime.Now.Ticks - tunedSince.Ticks);
        int timeRemaining = (int)(this.maxSeconds - ts.TotalSeconds);
        if (timeRemaining < 0)
        {
          timeRemaining = 0;
        }

        string secsLeft = timeRemaining + " " + languageServices.GetTranslation("seconds remaining on this frequency...");

        if (callback != null)
        {
          this.callback.EPGUpdateState(this.statusMessage, secsLeft);
        }

        // A non-null lease error means the tuner is lost: the list is cleared, tunedSince is
        // reset, the run is closed and true is returned. The controller stays assigned until the
        // next Start stops it.
        if (this.lastRenewal.AddSeconds(10) < DateTime.Now)
        {
          string leaseError = this.controller.RenewLease();
          if (leaseError != null)
          {
            if (this.callback != null)
            {
              this.callback.EPGUpdateState(languageServices.GetTranslation("Tuner no longer available. EPG update cancelled."), "");
            }
            this.tunedSince = DateTime.MinValue;
            this.channels.Clear();
            RecordUpdate(false);
            return true;
          }
          
          this.lastRenewal = System.DateTime.Now;
        }
      }
      return false;
    }

        
  }
}
