/*
 * Scans an FM band by tuning one frequency step at a time across successive CheckForChannels
 * calls. Start reads the band limits for the country from fm.xml, falling back to a Default entry
 * and then to built-in limits. It registers a placeholder service for each step and tunes the
 * first one. Each poll counts "present" reports from the native service description, and once the
 * dwell time has passed it records a hit if any were seen, then retunes. With smart scan on,
 * consecutive hits form a run and only one member of each run is returned. Stop and scan
 * completion remove the placeholder services.
 */
using System;
using MivoLin.Core;
using System.Collections.Generic;
using NativeMMS;

namespace MivoLin.MultiMedia.DeviceScanning
{
  public class ScanFM : ScanBase
  {
    private TVServer nativeHelper;
    private int countryCode;
    private int broadcastSource;
    private int tunerFormat;
    private Dictionary<int, int> frequencyServiceIDMap = new Dictionary<int, int>();
    /// <summary>
    /// Dwell time per frequency in milliseconds, read in the constructor.
    /// </summary>
    private int maxWaitTime = 500;
    /// <summary>
    /// Hits in the current run, indexed by their position in the run; entries are overwritten by
    /// the next run.
    /// </summary>
    private Dictionary<int, Channel> run = new Dictionary<int, Channel>();
    private bool doSmartScan = true;
    private string countryName;
    /// <summary>
    /// These values are placeholders, replaced in Start before they are used.
    /// </summary>
    private int minFrequency = 2;
    private int maxFrequency = 11;
    private int frequencyStepSize = 100000;
    private int currentFrequency = 2;
    private DateTime tunedSince;
    private int runLength = 0;
    private int presentCount = 0;

    public ScanFM(Board board, string countryName, int countryCode, int broadcastSource, int tunerFormat) : base(board)
    {
      this.countryCode = countryCode;
      this.broadcastSource = broadcastSource;
      this.tunerFormat = tunerFormat;
      this.board = board;
      this.countryName = countryName;
      maxWaitTime = int.Parse(SystemSettings.GetInstance().GetSetting("/Settings/ScanWaitFM", "125"));
      // The device-specific lookup uses the "DVBT" key, not an FM one, and can replace the
      // configured wait.
      maxWaitTime = GetDeviceSpecificWaitTime("DVBT", maxWaitTime);
      doSmartScan = true;
      // Only the exact text "false" turns smart scan off.
      if (SystemSettings.GetInstance().GetSetting("/Settings/FMSmartScan", "true") == "false")
      {
        doSmartScan = false;
      }
    }

    protected override string GetServiceType()
    {
      return "FM";
    }

    public override bool SupportUpFrontSaving()
    {
      return true;
    }

    public override bool Start()
    {
      RemoveFakeServices();
      // Frequencies are in Hz. Defaults are 87.0 to 108.0 MHz in
      // 0.1 MHz steps, which gives 211 steps.
      minFrequency = 87000000;
      maxFrequency = 108000000;
      frequencyStepSize = 100000;
      string filename = SystemSettings.GetInstance().GetDataDirectory() + "fm.xml";
      if (System.IO.File.Exists(filename))
      {
        try
        {
          System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
          doc.Load(filename);
          System.Xml.XmlNode node = doc.SelectSingleNode("/FM/country[@name=\"" + countryName + "\"]");
          if (node == null)
          {
            node = doc.SelectSingleNode("/FM/country[@name=\"Default\"]");
          }
          // If a value fails to parse, the catch logs it, and limits already parsed before the
          // failure stay in effect.
          if (node != null)
          {
            minFrequency = int.Parse(node.Attributes["startFrequency"].InnerText);
            maxFrequency = int.Parse(node.Attributes["stopFrequency"].InnerText);
            frequencyStepSize = int.Parse(node.Attributes["stepSize"].InnerText);
          }
        }
        catch (Exception ex)
        {
          Logger.Error("Unexpected error loading settings from fm.xml: " + ex.ToString());
        }
      }
      currentFrequency = minFrequency;
      // Frequencies off the step grid are not scanned, e.g. a stop of 108,050,000 still ends at
      // 108,000,000.
      while (currentFrequency <= maxFrequency)
      {
        // Keys are the exact stepped frequencies, so the lookup in CheckForChannels, which steps
        // the same way, always finds its service.
        frequencyServiceIDMap[currentFrequency] = CreateFakeService();
        currentFrequency += frequencyStepSize;
      }
      currentFrequency = minFrequency;
      nativeHelper = new TVServer();
      nativeHelper.StartScanningTransponder(board, frequencyServiceIDMap[currentFrequency]);
      status1 = translatedTextScanning + " " + (currentFrequency / (double)1000000).ToString("N2") + " " + languageServices.GetTranslation("MHz");
      Logger.Debug(status1);
      // Starts the dwell clock for the first frequency.
      tunedSince = DateTime.Now;
      return base.Start();
    }

    public override void Stop()
    {
      nativeHelper.StopScanningTransponder();
      base.Stop();
      RemoveFakeServices();
    }

    public override int GetFreqActual()
    {
      return currentFrequency; 
    }

    public override int GetChannelNumber()
    {
      return 0;
    }

    public override int GetCountryCode()
    {
      return countryCode;
    }

    public override int GetBroadcastSource()
    {
      return broadcastSource;
    }

    public override int GetTunerFormat()
    {
      return tunerFormat;
    }

    public override List<Channel> CheckForChannels()
    {
      Logger.Debug("CheckForChannels()@1");
      List<Channel> channels = new List<Channel>();
      string xml = nativeHelper.GetServiceDescription();
      if (xml != null && xml.Length > 0)
      {
        Logger.Debug(xml);
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml(xml);
        int present = int.Parse(doc.SelectSingleNode("/ServiceInformation/Present").InnerText);
        // Any positive Present value in a poll counts as one sighting at the current frequency.
        if (present > 0)
        {
          presentCount++;
        }
        int freqActual = int.Parse(doc.SelectSingleNode("/ServiceInformation/Frequency").InnerText);
      }
      // Before the dwell expires, a call only accumulates sightings and returns an empty list.
      if (tunedSince.AddMilliseconds(maxWaitTime) < DateTime.Now)
      {
        if (presentCount >= 1)
        {
          Channel ch = new Channel();
          ch.PreferredName = "FM " + (currentFrequency / (double)1000000).ToString("N2") + " " + languageServices.GetTranslation("MHz");
          ch.Description = "FM";
          ch.SourceType = "FM";
          ch.Country = GetCountryCode();
          ch.ChannelNumber = GetChannelNumber();
          ch.Frequency = GetFreqActual();
          ch.BroadcastSource = GetBroadcastSource();
          ch.TunerFormat = GetTunerFormat();
          ch.ServiceType = 2;
          // Frequency in units of 10 kHz, e.g. 98,100,000 Hz gives 9810.
          ch.LCN = (int)(currentFrequency / 10000.00);
          ch.PreferredNumber = (int)(currentFrequency / 10000.00);
          ch.ImpliedMapping = board;
          if (doSmartScan)
          {
            run[runLength++] = ch;
          }
          else
          {
            channels.Add(ch);
          }
        }
        // A run ends at a frequency without signal, or at the last step of the band.
        if (presentCount < 1 || currentFrequency + frequencyStepSize > maxFrequency)
        {
          if (doSmartScan)
          {
            // Run of one or two emits the first hit, three emits the middle, and four or more
            // emits the last; e.g. hits at 98.0, 98.1 and 98.2 MHz emit 98.1.
            if (runLength > 0)
            {
              if (runLength == 1)
              {
                channels.Add(run[0]);
              }
              else if (runLength == 2)
              {
                channels.Add(run[0]);
              }
              else if (runLength == 3)
              {
                channels.Add(run[1]);
              }
              else
              {
                channels.Add(run[runLength - 1]);
              }
            }
          }
          runLength = 0;
        }
        currentFrequency += frequencyStepSize;
        // Past the last step, the tuner stops, placeholders are removed, scanning ends, and any
        // channel emitted in this call is returned.
        if (currentFrequency > maxFrequency)
        {
          nativeHelper.StopScanningTransponder();
          RemoveFakeServices();
          status1 = translatedTextScanComplete;
          scanning = false;
          return channels;
        }
        else
        {
          Logger.Debug("Scanning physical channel:" + currentFrequency + "@1");
          int serviceId = frequencyServiceIDMap[currentFrequency];
          nativeHelper.StartScanningTransponder(board, serviceId);
          Logger.Debug("Scanning physical channel:" + currentFrequency + "@2");
          // Resets the sightings for the new frequency so hits from the previous step are not
          // counted.
          presentCount = 0;
          tunedSince = DateTime.Now;
          status1 = translatedTextScanning + " " + (currentFrequency / (double)1000000).ToString("N2") + " " + languageServices.GetTranslation("MHz");
          Logger.Debug(status1);
        }
      }
      Logger.Debug("CheckForChannels()@2");
      return channels;
    }
  }
}
