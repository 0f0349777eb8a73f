/*
 * Builds the channel list for a network tuner identified by its serial number. It first tries the
 * device's HTTP lineup and falls back to running the command-line config tool's scan. Start
 * downloads the subscribed and unprotected lineups, marks any subscribed program missing from the
 * unprotected list as encrypted, and stores the result in lineupChannels. Only if that list is
 * empty and the tool exists does it launch the tool with redirected output; the output handlers
 * queue each line into lines. CheckForChannels returns the lineup channels, or else drains the
 * queue and parses SCANNING and PROGRAM lines into channels, while StillScanning reports whether
 * the tool process is still alive.
 */
namespace MivoLin.MultiMedia.DeviceScanning
{
  using System;
  using System.Diagnostics;
  using System.Xml;
  using System.Collections.Generic;
  using System.Net;
  using System.IO;
  using MivoLin.Core;

  public class ScanDCR : ScanBase
  {
    /// <summary>
    /// Stays null unless the physical scan was started; Stop and StillScanning reset it to null.
    /// </summary>
    private Process process;
    private string deviceIdentifier;
    /// <summary>
    /// Filled by the process output callbacks, which run on other threads, and drained by
    /// CheckForChannels, so enqueue and dequeue take a lock on it.
    /// </summary>
    private Queue<string> lines = new Queue<string>();
    /// <summary>
    /// Set from the most recent SCANNING line and kept across CheckForChannels calls, because the
    /// PROGRAM lines that follow it may arrive in a later call.
    /// </summary>
    private string channelMapTable;
    private string channelMapNumber;
    private string tsid;
    private string ipAddress;
    private List<Channel> lineupChannels = new List<Channel>();

    public ScanDCR(Board board) : base(board)
    {
      // Serial formatted as uppercase hex, e.g. 305419896 becomes "12345678"; this is the first
      // argument passed to the tool.
      deviceIdentifier = board.SerialNo.ToString("X");
      Logger.Debug("ScanDCR using device identifier: " + deviceIdentifier);
    }

    /// <summary>
    /// Each stderr line is queued like normal output and also shown directly as the status text.
    /// </summary>
    private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
      if (e.Data != null)
      {
        lock (lines) lines.Enqueue(e.Data);
        status1 = e.Data;
      }
    }

    private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
      // A null Data marks the end of the redirected stdout stream, so the scan is flagged
      // finished.
      if (e.Data == null)
      {
        scanning = false;
        return;
      }
      // The case-insensitive "failed" prefix is surfaced as status, but the line is still queued
      // and CheckForChannels handles it again.
      if (e.Data.ToLower().StartsWith("failed"))
      {
        status1 = e.Data;
      }
      lock (lines) lines.Enqueue(e.Data);
    }

    public override bool Start()
    {
      Logger.Debug("ScanDCR.Start()");
      /*
       * We need the ip address of the device as we are going to retrieve the channel information from lineup.xml,
       * which can scan all channels faster than scanning physically.
       */
      ipAddress = NativeMMS.UtilityHelper.IpAddressFromDeviceIdentifier(board.SerialNo);
      if (ipAddress != null)
      {
        Logger.Debug("ScanDCR.Start() detected ip address: " + ipAddress);
        try
        {
          string lineupUrl = "http://" + ipAddress + "/lineup.xml?show=subscribed";
          Logger.Debug("Looking for line up at " + lineupUrl);
          WebClient client = new WebClient();
          string lineupXml = client.DownloadString(lineupUrl);
          // Keyed by guide number, so the channels come out in ascending guide order; a repeated
          // guide number overwrites the earlier entry.
          SortedList<int, Channel> subscribedChannels = new SortedList<int, Channel>();

          XmlDocument doc = new XmlDocument();
          doc.LoadXml(lineupXml);

          // Load unprotected channels
          lineupUrl = "http://" + ipAddress + "/lineup.xml?show=unprotected";
          lineupXml = client.DownloadString(lineupUrl);
          XmlDocument doc2 = new XmlDocument();
          doc2.LoadXml(lineupXml);
          List<int> unprotected = new List<int>();
          // Only Program elements are used; a non-numeric GuideNumber throws and the outer catch
          // abandons the whole lineup.
          foreach (XmlNode node in doc2.SelectNodes("/Lineup/*"))
          {
            if (node.Name == "Program")
            {
              var guideNumberString = node.SelectSingleNode("GuideNumber").InnerText;
              var guideNumber = int.Parse(guideNumberString);
              unprotected.Add(guideNumber);
            }
          }

          // Load all channels
          foreach (XmlNode node in doc.SelectNodes("/Lineup/*"))
          {
            if (node.Name == "Program")
            {
              string name = node.SelectSingleNode("GuideName").InnerText;
              var guideNumberString = node.SelectSingleNode("GuideNumber").InnerText;
              var lcn = int.Parse(guideNumberString);
              // Lineup channels get service type 0, while channels from the physical scan get 1.
              int type = 0;
              Channel ch = new Channel();
              ch.SourceType = "DCR";
              ch.ChannelNumber = 0;
              ch.Frequency = 0;
              ch.PreferredNumber = lcn;
              ch.LCN = ch.PreferredNumber;
              ch.PreferredName = name;
              // The guide number doubles as the SID because the lineup gives no separate program
              // id here.
              ch.SID = int.Parse(guideNumberString);
              ch.TSID = 0;
              ch.ServiceType = type;
              ch.Description = "MPEG2";
              // Encrypted means subscribed but absent from the unprotected lineup, e.g. guide 50
              // listed only under subscribed.
              if (!unprotected.Contains(lcn))
              {
                ch.Encrypted = true;
              }
              subscribedChannels[lcn] = ch;
            }
          }
          // Channels are copied only after both documents parse completely, so any failure above
          // leaves lineupChannels empty and lets the physical scan run.
          foreach (Channel ch in subscribedChannels.Values)
          {
            lineupChannels.Add(ch);
          }
          Logger.Debug("ScanDCR.Start() got " + subscribedChannels.Count + " channels from lineup.xml");
          status1 = translatedTextScanComplete;
        }
        catch (Exception ex)
        {
          Logger.Debug("Unable to download lineup.xml: " + ex.ToString());
        }
      }
      else
      {
        Logger.Debug("Unable to detect IP address of device: " + board.SerialNo.ToString("X"));
      }

      /*
       * Only fallback to physical scan if needed
       */
      if (lineupChannels.Count == 0)
      {
        // Stream /tuner1 to get channel information when tuning
        string fileName = @"C:\Program Files\Silicondust\HDHomeRun\hdhomerun_config.exe";
        if (System.IO.File.Exists(fileName))
        {
          if (lineupChannels.Count == 0)
          {
            Logger.Debug("ScanDCR.Start() starting physical scan");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            // Tool is invoked as "<hex id> scan /tuner1".
            startInfo.Arguments = deviceIdentifier + " scan /tuner1";
            process = new Process();
            process.StartInfo = startInfo;
            // Shell execute must be off for stdout and stderr redirection to work.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
            process.Start();
            // The asynchronous line reads can only begin after Start; from here on, the handlers
            // fill the queue.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
          }
        }
        else
        {
          Logger.Debug("ScanDCR.Start() cannot find hdhomerun_config.exe");
        }
      }

      // Reached on every path, including when neither the lineup nor the tool produced anything.
      return base.Start();
    }

    public override void Stop()
    {
      // A process that has already exited is left for StillScanning to clear.
      if (process != null)
      {
        if (!process.HasExited)
        {
          // CloseMainWindow does not end a process that has no window, and this one runs with
          // CreateNoWindow, so the tool is killed then.
          if (!process.CloseMainWindow())
          {
            process.Kill();
          }
          process.Dispose();
          process = null;
        }
      }
      base.Stop();
    }

    protected override string GetServiceType()
    {
      return "DCR";
    }

    public override List<Channel> CheckForChannels()
    {
      List<Channel> channels = new List<Channel>();
      // When the lineup is used, every call returns the full lineup again rather than only new
      // channels.
      if (lineupChannels.Count > 0)
      {
        // Use channels detected from lineup (much faster, and catches encrypted channels too)
        channels.AddRange(lineupChannels);
      }
      else
      {
        // Fallback to physical scan
        try
        {
          // Drains everything queued so far; lines that arrive later are picked up by the next
          // call.
          while (lines.Count > 0)
          {
            string line;
            lock (lines) line = lines.Dequeue();

            if (line.StartsWith("SCANNING"))
            {
              // SCANNING: 634000000 (us-bcast:27)
              status1 = line;
              // Traced: "SCANNING: 634000000 (us-bcast:27)" gives tail "us-bcast:27)", words[0]
              // "us-bcast:27", table "us-bcast", number "27".
              string tail = line.Substring(line.IndexOf('(') + 1);
              string[] words = tail.Split(new char[] { ',', ' ', ')' });
              channelMapTable = words[0].Substring(0, words[0].IndexOf(':'));
              channelMapNumber = words[0].Substring(words[0].IndexOf(':') + 1);
            }
            else if (line.ToLower().StartsWith("failed"))
            {
              status1 = line;
            }
            else if (line.StartsWith("TSID"))
            {
              // TSID: 0x0001
              tsid = line.Substring(line.IndexOf(":") + 2);
            }
            else if (line.StartsWith("LOCK"))
            {
              // LOCK: 0x01 (8vsb)
              status2 = line;
            }
            else if (line.StartsWith("PROGRAM"))
            {
              string[] words;
              // PROGRAM 2: 2 (no data)
              // PROGRAM 3: 3 KABC-DT
              // PROGRAM 50: 50 (encrypted)
              words = line.Split(new char[] { ':' });
              words[1] = words[1].Trim();
              // Traced: "PROGRAM 3: 3 KABC-DT" splits into "PROGRAM 3" and "3 KABC-DT", giving
              // number1 "3", number2 "3", name "KABC-DT".
              string number1 = words[0].Substring(words[0].IndexOf(' ') + 1);
              string number2 = words[1].Substring(0, words[1].IndexOf(' '));
              string programName = words[1].Substring(words[1].IndexOf(' ') + 1);
              string type = "MPEG2";
              bool enc = false;
              // "KXYZ (encrypted)" becomes "KXYZ" and is kept as encrypted, while a bare
              // "(encrypted)" has no leading space, keeps its text and is dropped below as no
              // data.
              if (programName.Contains("(encrypted"))
              {
                programName = programName.Replace(" (encrypted)", "");
                enc = true;
              }
              bool nodata = false;
              if (programName.Contains("(no data)")) nodata = true;
              if (programName.Contains("(encrypted)")) nodata = true;
              if (programName.Contains("(control)")) nodata = true; // MediaHighway
              if (programName == "") nodata = true; // Sometimes it is blank - hopefully the channel does resolve to a name once we have it

              if (!nodata)
              {
                // The second number overrides the program number unless it is "0", e.g. "PROGRAM
                // 5: 0 Foo" gets LCN 5.
                int lcn = int.Parse(number1);
                if (number2 != "0")
                {
                  lcn = int.Parse(number2);
                }
                Channel ch = new Channel();
                ch.SourceType = "DCR";
                ch.ChannelNumber = int.Parse(channelMapNumber);
                ch.Frequency = 0;
                ch.PreferredNumber = lcn;
                ch.LCN = ch.PreferredNumber;
                ch.PreferredName = programName;
                ch.SID = int.Parse(number1);
                ch.TSID = 0;
                ch.ServiceType = 1;
                ch.Description = type;
                if (enc)
                {
                  ch.Encrypted = true;
                  ch.Description += " Encrypted";
                }
                // Ties the channel to the board that found it.
                ch.ImpliedMapping = board;
                channels.Add(ch);
              }
            }
          }
        }
        catch (Exception ex)
        {
          // A parse error ends draining for this call; the bad line is already dequeued, so the
          // lines after it remain for the next call.
          Logger.Error("Unexpected error in timer_tick: " + ex.ToString());
        }
      }
      return channels;
    }

    public override bool StillScanning()
    {
      if (process != null)
      {
        // Returns true only while the tool is running; on the lineup path no process exists, so it
        // returns false at once.
        if (process.HasExited)
        {
          process = null;
        }
      }
      if (process == null)
      {
        return false;
      }
      return true;
    }
  }
}
