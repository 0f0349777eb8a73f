/*
 * Scans the DVB-C cable transponders listed in cable.xml for the configured country and region,
 * one mux at a time. The constructor loads each transponder's frequency, symbol rate and
 * modulation into parallel arrays indexed by scanFrequencyIndex and creates a placeholder service
 * for every mux after the first. Start creates the first placeholder and tunes it through the
 * native helper. Each CheckForChannels call parses the service description XML for the current
 * mux, may hold results back while waiting for LCN data, and returns only services it has not
 * returned before. It moves to the next mux once the wait expires or channels are found, and after
 * the last mux it stops the helper and removes the placeholder services.
 */
namespace MivoLin.MultiMedia.DeviceScanning
{
  using System;
  using System.Collections.Generic;
  using MivoLin.Core;
  using NativeMMS;
  using System.Xml;

  /// <summary>
  /// DVB-C scanner that steps through a list of frequencies, each with its own symbol rate and
  /// modulation, and collects services from the SDT, waiting extra time for LCN data.
  /// </summary>
  public class ScanDVBC : ScanBase
  {
    private XmlDocument cableDoc;
    private int[] scanFrequencies;
    private int[] scanModulation;
    private int[] scanSymbolRate;
    private int[] scanBandwidth;
    private int MinPhysicalChannel;
    private int frequencyCount;
    private int scanFrequencyIndex;
    private int maxWaitTime;
    private int minWaitLCN;
    private int extraWaitLCN;
    private DateTime lcnWaitUntil;

    private List<string> alreadyGot;
    private Dictionary<int, int> transponderServiceIDMap;
    private bool firstMux;
    private XmlNodeList scanNodes;
    private DateTime tunedSince;
    private TVServer nativeHelper;

    /// <summary>
    /// Scans the transponders of the default DVB-C country and region of cable.xml
    /// (/cable/country[@name]/region[@name]/transponder[@frequency kHz, @symbol_rate kS/s or
    /// AUTO, @modulation 16QAM..640QAM or AUTO]).
    /// </summary>
    public ScanDVBC(Board board) : base(board)
    {
      SystemSettings settings = SystemSettings.GetInstance();
      cableDoc = new XmlDocument();
      // With no resolver, external resources that cable.xml references, such as a DTD, are not
      // fetched while loading.
      cableDoc.XmlResolver = null;
      cableDoc.Load(settings.GetDataDirectory() + "cable.xml");
      // The country and region names come from settings, with "All Countries" and "All Regions" as
      // defaults, and are placed inside the XPath quotes. When that pair is not found, the next
      // line falls back to the first region element in the file.
      string region = "/cable/country[@name=\"" + settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCCountry", "All Countries")
        + "\"]/region[@name=\"" + settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCRegion", "All Regions") + "\"]";
      XmlNode regionNode = cableDoc.SelectSingleNode(region) ?? cableDoc.SelectSingleNode("/cable/country/region");
      scanNodes = regionNode.SelectNodes("transponder");
      // This count sets the length of the parallel arrays, so entry i of each array describes the
      // same transponder node.
      frequencyCount = scanNodes.Count;
      scanFrequencies = new int[frequencyCount];
      scanSymbolRate = new int[frequencyCount];
      scanModulation = new int[frequencyCount];
      for (int i = 0; i < frequencyCount; i++)
      {
        XmlElement node = (XmlElement)scanNodes[i];
        // int.Parse throws on frequency text that is not an integer, and the exception leaves the
        // constructor.
        scanFrequencies[i] = int.Parse(node.GetAttribute("frequency"));
        scanSymbolRate[i] = LookupSymbolRate(node.GetAttribute("symbol_rate"));
        scanModulation[i] = LookupModulation(node.GetAttribute("modulation"));
      }
      // The DVB-C wait setting, 5000 ms by default, can be replaced by a per-device value. It is
      // the time each mux is given before the scan moves on.
      maxWaitTime = GetDeviceSpecificWaitTime("DVBC", int.Parse(settings.GetSetting("/Settings/ScanWaitDVBC", "5000")));
      extraWaitLCN = int.Parse(settings.GetSetting("/Settings/ScanWaitLCN", "3000"));
      lcnWaitUntil = DateTime.MinValue;
      alreadyGot = new List<string>();
      // One hidden service per transponder, keyed by its index (Start makes its own for the first).
      transponderServiceIDMap = new Dictionary<int, int>();
      // The loop runs on the field itself, so the reset below is needed. GetFreqActual,
      // GetSymbolRate, GetModulation and Start all read scanFrequencyIndex and must begin at the
      // first transponder.
      for (scanFrequencyIndex = 1; scanFrequencyIndex < frequencyCount; scanFrequencyIndex++)
      {
        transponderServiceIDMap[scanFrequencyIndex] = CreateFakeService();
      }
      scanFrequencyIndex = 0;
    }

    public override bool SupportUpFrontSaving()
    {
      return true;
    }

    /// <summary>
    /// Null or "AUTO" in any case gives 0. Any other text goes to int.Parse, which throws on
    /// non-numeric input such as an empty string.
    /// </summary>
    private int LookupSymbolRate(string text)
    {
      if (text == null)
      {
        return 0;
      }
      if (text.ToUpper() == "AUTO")
      {
        return 0;
      }
      return int.Parse(text);
    }

    /// <summary>
    /// Returns the modulation code passed to the tuner. An unknown string or null gives 0, and
    /// "AUTO" gives the same code as 640QAM.
    /// </summary>
    private int LookupModulation(string text)
    {
      if (text == null) { return 0; }
      if (text == "16QAM") { return 1; }
      if (text == "32QAM") { return 2; }
      if (text == "64QAM") { return 3; }
      if (text == "96QAM") { return 5; }
      if (text == "128QAM") { return 7; }
      if (text == "256QAM") { return 11; }
      if (text == "640QAM") { return 16; }
      if (text.ToUpper() == "AUTO") { return 16; }
      return 0;
    }

    /// <summary>
    /// Reads the entry for the mux being scanned, so the result changes each time CheckForChannels
    /// advances scanFrequencyIndex.
    /// </summary>
    public override int GetModulation()
    {
      return scanModulation[scanFrequencyIndex];
    }

    protected override string GetServiceType()
    {
      return "DVB-C";
    }

    public override int GetFreqActual()
    {
      return scanFrequencies[scanFrequencyIndex];
    }

    public override int GetSymbolRate()
    {
      return scanSymbolRate[scanFrequencyIndex];
    }

    public override bool Start()
    {
      Logger.Debug("Start@1");
      MinPhysicalChannel = 0;
      int fakeServiceId;
      try
      {
        Logger.Debug("Start@1.1");
        // This placeholder serves the first transponder, index 0, which the constructor's loop
        // leaves out of transponderServiceIDMap.
        fakeServiceId = CreateFakeService();
        Logger.Debug("Start@1.2");
        nativeHelper = new TVServer();
        nativeHelper.StartScanningTransponder(board, fakeServiceId);
        Logger.Debug("Start@1.3");
        // CheckForChannels measures the per-mux timeout from this moment.
        tunedSince = DateTime.Now;
        // scanFrequencies holds kHz: 346000 is shown as 346.000 MHz.
        status1 = translatedTextScanning + " (" + (scanFrequencyIndex + 1) + "/" + frequencyCount + ") " + (scanFrequencies[scanFrequencyIndex] / 1000.00).ToString("#0.000") + " " + languageServices.GetTranslation("MHz");
        Logger.Debug(status1 + "  S/R:" + scanSymbolRate[scanFrequencyIndex] + "  Modulation:" + scanModulation[scanFrequencyIndex] );
        Logger.Debug("Start@1.4");
        firstMux = true;
      }
      catch (Exception ex)
      {
        Logger.Error("Unexpected error starting DVB-C scan: " + ex.ToString());
        // On failure, base.Start is not called and false is returned.
        return false;
      }
      Logger.Debug("Start@2");
      return base.Start();
    }

    public override void Stop()
    {
      // The helper is stopped before base.Stop, and placeholder services are removed afterwards.
      nativeHelper.StopScanningTransponder();
      base.Stop();
      RemoveFakeServices();
    }

    public override List<Channel> CheckForChannels()
    {
      List<Channel> channels = new List<Channel>();
      int wait = maxWaitTime;
      string xml = null;
      // When no description is available yet, parsing is skipped but the advance check at the end
      // still runs, so a silent mux is left after maxWaitTime.
      xml = nativeHelper.GetServiceDescription();
      if (xml != null && xml.Length > 0)
      {
        try
        {
          // Every ampersand is escaped, including ones already escaped, so a single pass over
          // already escaped input doubles the escaping rather than failing.
          xml = xml.Replace("&", "&amp;");
          Logger.Debug("Received XML from scan: \r\n" + xml.Replace("\n", "\r\n"));
          var doc = new XmlDocument();
          doc.LoadXml(xml);
          // A missing TransportStreamID leaves tsid at 0. The NIT lookups below then search for
          // TSID=0 and the dedupe key uses 0.
          int tsid = 0;
          if (doc.SelectSingleNode("/DVBC/ServiceInformation/ServiceDescriptorTable/TransportStreamID") != null)
          {
            tsid = int.Parse(doc.SelectSingleNode("/DVBC/ServiceInformation/ServiceDescriptorTable/TransportStreamID").InnerText);
          }
          bool gotLCN = false;
          // A single service with an LCN element is enough to skip the whole LCN wait below.
          foreach (XmlNode n in doc.SelectNodes("/DVBC/ServiceInformation/ServiceDescriptorTable/Service"))
          {
            if (n.SelectSingleNode("LCN") != null)
            {
              Logger.Debug("One or more channels in this mux have LCN info: \r\n" + n.InnerXml);
              gotLCN = true;
              break;
            }
          }
          Logger.Debug("gotLCN=" + gotLCN);
          if (!gotLCN)
          {
            // MinValue means this mux has not started an LCN wait yet. The first SDT without an
            // NIT for this TSID starts a wait of extraWaitLCN ms.
            if (lcnWaitUntil == DateTime.MinValue)
            {
              Logger.Debug("lcnWaitUntil == DateTime.MinValue");
              if ( doc.SelectSingleNode("/DVBC/ServiceInformation/NetworkInformationTable") == null)
              {
                Logger.Debug("Got service info, but waiting a bit longer for LCN data... (1)");
                lcnWaitUntil = DateTime.Now.AddMilliseconds(extraWaitLCN);
                // Each early return here skips the advance step at the end of the method, so the
                // LCN wait can keep the tuner on this mux beyond maxWaitTime. For example, the
                // first SDT without an NIT sets the deadline 3000 ms ahead by default.
                return channels;
              }
              if (doc.SelectSingleNode("/DVBC/ServiceInformation/NetworkInformationTable[@TSID=" + tsid + "]") == null)
              {
                Logger.Debug("Got service info, but waiting a bit longer for LCN data for this tsid...");
                lcnWaitUntil = DateTime.Now.AddMilliseconds(extraWaitLCN);
                return channels;
              }
              Logger.Debug("continuing");
            }
            // During the wait, results are held back until an NIT for this TSID appears. After the
            // wait expires, services are emitted without LCNs.
            if (lcnWaitUntil > DateTime.Now)
            {
              if (doc.SelectSingleNode("/DVBC/ServiceInformation/NetworkInformationTable") == null)
              {
                Logger.Debug("Got service info, but waiting a bit longer for LCN data... (2)");
                return channels;
              }
              if (doc.SelectSingleNode("/DVBC/ServiceInformation/NetworkInformationTable[@TSID=" + tsid + "]") == null)
              {
                Logger.Debug("Got service info, but waiting a bit longer for LCN data for this tsid...");
                return channels;
              }
            }
            Logger.Debug("still continuing");
          }

          int originalNetworkID = 0;
          if (doc.SelectSingleNode("/DVBC/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID") != null)
          {
            originalNetworkID = int.Parse(doc.SelectSingleNode("/DVBC/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID").InnerText);
          }

          // The configured symbol rate, already in kS/s from cable.xml, is kept unless the tuner
          // reports one.
          int symbolRate = scanSymbolRate[scanFrequencyIndex];
          if (doc.SelectSingleNode("/DVBC/DetectedTuning/SymbolRate") != null)
          {
            // The detected symbol rate is reported in symbols per second and stored per thousand:
            // 6875000 becomes 6875.
            symbolRate = (int)Math.Round(int.Parse(doc.SelectSingleNode("/DVBC/DetectedTuning/SymbolRate").InnerText) / 1000.00);
          }

          int mod = scanModulation[scanFrequencyIndex];
          if (doc.SelectSingleNode("/DVBC/DetectedTuning/Modulation") != null)
          {
            // The detected modulation is stored as reported, without the mapping that
            // LookupModulation applies to cable.xml text.
            mod = int.Parse(doc.SelectSingleNode("/DVBC/DetectedTuning/Modulation").InnerText);
          }

          XmlNodeList nodes = doc.SelectNodes("/DVBC/ServiceInformation/ServiceDescriptorTable/Service");
          foreach (XmlNode n in nodes)
          {
            // A service without ServiceID throws here. The catch below then stops parsing the
            // remaining services of this mux.
            int sid = int.Parse(n.SelectSingleNode("ServiceID").InnerText);
            int type = 0;
            if (n.SelectSingleNode("StreamType") != null)
            {
              type = int.Parse(n.SelectSingleNode("StreamType").InnerText);
            }
            type = CheckStreamType(type, n.SelectSingleNode("Streams"));
            // The special-case setting can replace the stream type, name, LCN and encryption flag
            // of a service, matched on its SID, TSID and ONID.
            XmlNode overrideNode = SystemSettings.GetInstance().GetSettingNode("/Settings/SpecialCaseService/Service[@SID=\"" + sid + "\"][@TSID=\"" + tsid + "\"][@ONID=\"" + originalNetworkID + "\"]");
            if (overrideNode != null)
            {
              if (overrideNode.SelectSingleNode("StreamType") != null)
              {
                type = int.Parse(overrideNode.SelectSingleNode("StreamType").InnerText);
              }
            }
            int runningStatus = 0;
            if (n.SelectSingleNode("RunningStatus") != null)
            {
              runningStatus = int.Parse(n.SelectSingleNode("RunningStatus").InnerText);
            }
            // Running status 0, 1, 2 and 4 are accepted; 3 (pausing) and others are skipped.
            if (runningStatus == 4 || runningStatus == 1 || runningStatus == 2 || runningStatus == 0)
            {
              // Only these service types become channels. Types 133 and 134 take the final else
              // branch of the description and are labelled as MPEG2 SD.
              if (type == 1 || type == 2 || type == 10 || type == 17 || type == 22 || type == 25 || type == 31 || type == 133 || type == 134)
              {
                Channel ch = new Channel();
                string name = n.SelectSingleNode("ServiceName").InnerText;
                // The preferred number starts as the SID, and an override LCN can replace it.
                int preferredNumber = int.Parse(n.SelectSingleNode("ServiceID").InnerText);

                int lcn = 0;
                if (n.SelectSingleNode("LCN") != null)
                {
                  lcn = int.Parse(n.SelectSingleNode("LCN").InnerText);
                  ch.LCN = lcn;
                }
                if (overrideNode != null)
                {
                  if (overrideNode.SelectSingleNode("ServiceName") != null)
                  {
                    name = overrideNode.SelectSingleNode("ServiceName").InnerText;
                  }
                  if (overrideNode.SelectSingleNode("LCN") != null)
                  {
                    preferredNumber = int.Parse(overrideNode.SelectSingleNode("LCN").InnerText);
                  }
                }
                ch.SourceType = "DVB-C";
                ch.ChannelNumber = 0;
                ch.Frequency = scanFrequencies[scanFrequencyIndex];
                ch.Modulation = mod;
                ch.SymbolRate = symbolRate;
                ch.PreferredNumber = preferredNumber;
                ch.PreferredName = name;
                ch.SID = int.Parse(n.SelectSingleNode("ServiceID").InnerText);
                ch.TSID = tsid;
                ch.ONID = originalNetworkID;
                ch.Encrypted = false;
                if (n.SelectSingleNode("Encrypted") != null && n.SelectSingleNode("Encrypted").InnerText == "1")
                {
                  ch.Encrypted = true;
                }
                // The preferred number is reset to 0 after being set, so the override LCN stored
                // in it is discarded and only the LCN field carries numbering.
                ch.PreferredNumber = 0;
                if (n.SelectSingleNode("LCN") != null)
                {
                  lcn = int.Parse(n.SelectSingleNode("LCN").InnerText);
                  ch.LCN = lcn;
                }
                ch.ServiceType = type;
                string typeText = "";
                if (type == 1) typeText = "MPEG2 " + languageServices.GetTranslation("SD");
                else if (type == 2) typeText = languageServices.GetTranslation("Digital Radio");
                else if (type == 10) typeText = languageServices.GetTranslation("Digital Radio") + " (AAC)";
                else if (type == 17) typeText = "MPEG2 " + languageServices.GetTranslation("HD");
                else if (type == 22) typeText = "H.264 " + languageServices.GetTranslation("SD");
                else if (type == 25) typeText = "H.264 " + languageServices.GetTranslation("HD");
                else if (type == 31) typeText = "HEVC";
                else typeText = "MPEG2 " + languageServices.GetTranslation("SD");
                // The encrypted suffix in the description follows only the SDT flag. The override
                // below changes ch.Encrypted but not this text.
                if (n.SelectSingleNode("Encrypted") != null)
                {
                  if (n.SelectSingleNode("Encrypted").InnerText == "1")
                  {
                    typeText = typeText + " - " + translatedTextEncrypted;
                  }
                }
                // An override Encrypted value of "0" clears the flag, and any other value sets it,
                // whatever the SDT reported.
                if (overrideNode != null)
                {
                  if (overrideNode.SelectSingleNode("Encrypted") != null)
                  {
                    if (overrideNode.SelectSingleNode("Encrypted").InnerText == "0")
                    {
                      ch.Encrypted = false;
                    }
                    else
                    {
                      ch.Encrypted = true;
                    }
                  }
                }
                ch.Description = typeText;
                ch.ImpliedMapping = board;

                // The SID:TSID:ONID key stops a service from being added again when the same mux
                // is parsed on a later call or found at another frequency.
                string filter = ch.SID + ":" + ch.TSID + ":" + ch.ONID;
                if (alreadyGot.Contains(filter))
                {
                  continue;
                }
                // The continue skips the "Skipping" log below, which is reached only by services
                // that failed the running-status or type checks.
                channels.Add(ch);
                alreadyGot.Add(filter);
                continue;
              }
            }
            int sidDebug = int.Parse(n.SelectSingleNode("ServiceID").InnerText);
            string nameDebug = "";
            if (n.SelectSingleNode("ServiceName") != null)
            {
              nameDebug = "   Name:" + n.SelectSingleNode("ServiceName").InnerText;
            }
            Logger.Debug("Skipping service type: 0x" + type.ToString("X") + "   SID:" + sidDebug + nameDebug);
          }
        }
        catch (Exception ex)
        {
          // Channels added before the exception remain in the list. They are returned, and the
          // advance check still runs.
          Logger.Error("Unexpected error parsing channels: " + ex.ToString());
        }
      }
      // The scan moves on when the wait ends or as soon as any new channel is returned, so one
      // batch per mux.
      if (tunedSince.AddMilliseconds(wait) < DateTime.Now || channels.Count > 0)
      {
        // The index moves one transponder per advance. Skipped or already-seen services do not add
        // channels, so a mux that yields none is left only after the timeout.
        scanFrequencyIndex++;
        if (scanFrequencyIndex >= frequencyCount)
        {
          // Past the last transponder the scan ends here: the helper stops, placeholders are
          // removed and scanning is cleared.
          nativeHelper.StopScanningTransponder();
          RemoveFakeServices();
          status1 = translatedTextScanComplete;
          scanning = false;
          return channels;
        }
        // Index-based key into the service map, unlike FM, which keys by frequency.
        int serviceId = transponderServiceIDMap[scanFrequencyIndex];
        // Each later mux reuses the placeholder that the constructor created for its index.
        nativeHelper.StartScanningTransponder(board, serviceId);
        tunedSince = DateTime.Now;
        // Resets the LCN wait so the next mux gets its own wait.
        lcnWaitUntil = DateTime.MinValue;
        Logger.Debug("set lcnWaitUntil = DateTime.MinValue");
        status1 = translatedTextScanning + " (" + (scanFrequencyIndex + 1) + "/" + frequencyCount + ") " + (scanFrequencies[scanFrequencyIndex] / 1000.00).ToString("#0.000") + " " + languageServices.GetTranslation("MHz");
        Logger.Debug(status1 + "  S/R:" + scanSymbolRate[scanFrequencyIndex] + "  Modulation:" + scanModulation[scanFrequencyIndex]);
      }
      // During a wait, or after a call that found nothing new, the list is empty.
      return channels;
    }
  }

}
