using System;
using System.Collections.Generic;
using System.Xml;
using NativeMMS;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// ATSC scan of a range of physical channels, or of a list of RF channels: each channel is tuned
  /// through a hidden service and its virtual channel table read, moving on once a table arrived
  /// or after the wait (/Settings/ScanWaitATSC, ms).
  /// </summary>
  public class ScanATSC : ScanBase
  {
    private List<int> rfChannelList;
    private int channelIndex;
    private int maxWaitTime;
    private DateTime tunedSince;
    private TVServer nativeHelper;
    /// <summary>
    /// "SID:TSID" of the services found, so that a station heard on two channels is kept once.
    /// </summary>
    private List<string> alreadyGot = new List<string>();

    public ScanATSC(Board board, int start, int stop) : this(board, new List<int>())
    {
      for (int channel = start; channel <= stop; channel++)
        rfChannelList.Add(channel);
    }

    public ScanATSC(Board board, List<int> rfChannelList) : base(board)
    {
      this.rfChannelList = rfChannelList;
      maxWaitTime = GetDeviceSpecificWaitTime("ATSC", int.Parse(SystemSettings.GetInstance().GetSetting("/Settings/ScanWaitATSC", "2000")));
    }

    protected override string GetServiceType()
    {
      return "ATSC";
    }

    public override int GetChannelNumber()
    {
      return channelIndex < rfChannelList.Count ? rfChannelList[channelIndex] : 0;
    }

    /// <summary>
    /// The centre frequency (kHz) of the physical channel tuned, in the ATSC band plan.
    /// </summary>
    public override int GetFreqActual()
    {
      int channel = GetChannelNumber();
      return (channel <= 4 ? 57 + 6 * (channel - 2) : channel <= 6 ? 79 + 6 * (channel - 5) : channel <= 13 ? 177 + 6 * (channel - 7) : 473 + 6 * (channel - 14)) * 1000;
    }

    public override bool Start()
    {
      RemoveFakeServices();
      nativeHelper = new TVServer();
      channelIndex = -1;
      base.Start();
      TuneNext();
      return true;
    }

    public override void Stop()
    {
      if (nativeHelper != null)
        nativeHelper.StopScanningTransponder();
      base.Stop();
      RemoveFakeServices();
    }

    /// <summary>
    /// Tunes the next channel of the list, or ends the scan after the last.
    /// </summary>
    private void TuneNext()
    {
      channelIndex++;
      if (channelIndex >= rfChannelList.Count)
      {
        nativeHelper.StopScanningTransponder();
        RemoveFakeServices();
        status1 = translatedTextScanComplete;
        scanning = false;
        return;
      }
      nativeHelper.StartScanningTransponder(board, CreateFakeService());
      tunedSince = DateTime.Now;
      status1 = translatedTextScanning + " (" + (channelIndex + 1) + "/" + rfChannelList.Count + ") " + languageServices.GetTranslation("Channel") + " " + GetChannelNumber();
      Logger.Debug(status1);
    }

    public override List<Channel> CheckForChannels()
    {
      List<Channel> channels = new List<Channel>();
      if (!scanning)
        return channels;
      bool received = false;
      string xml = nativeHelper.GetServiceDescription();
      if (xml != null && xml.Length > 0)
      {
        try
        {
          Logger.Debug("Received XML from scan (" + GetServiceType() + " channel " + GetChannelNumber() + "): \r\n" + xml);
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(xml.Replace("&", "&amp;"));
          XmlNode table = doc.SelectSingleNode("/ServiceInformation/TerrestrialVirtualChannelTable");
          if (table != null)
          {
            received = true;
            int tsid = int.Parse(table.SelectSingleNode("TransportStreamID").InnerText);
            foreach (XmlNode node in table.SelectNodes("Channel"))
            {
              Channel channel = ParseChannel(node, tsid);
              if (channel != null && !alreadyGot.Contains(channel.SID + ":" + tsid))
              {
                alreadyGot.Add(channel.SID + ":" + tsid);
                channels.Add(channel);
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Error("Unexpected error parsing channels: " + ex.ToString());
        }
      }
      if (received || tunedSince.AddMilliseconds(maxWaitTime) < DateTime.Now)
        TuneNext();
      return channels;
    }

    /// <summary>
    /// A virtual channel: service type 2 (TV), 3 (audio) or 7 (HEVC), numbered major.minor, or
    /// physical channel.program number without them; other types (analogue, data) are skipped.
    /// </summary>
    private Channel ParseChannel(XmlNode node, int tsid)
    {
      int atscType = int.Parse(node.SelectSingleNode("ServiceType").InnerText);
      int serviceType = atscType == 2 ? 1 : atscType == 3 ? 2 : atscType == 7 ? 31 : 0;
      int sid = int.Parse(node.SelectSingleNode("ProgramNumber").InnerText);
      if (serviceType == 0)
      {
        Logger.Debug("Skipping service type: 0x" + atscType.ToString("X") + "   SID:" + sid);
        return null;
      }
      serviceType = CheckStreamType(serviceType, node.SelectSingleNode("Streams"));
      Channel channel = new Channel();
      channel.SourceType = GetServiceType();
      channel.ChannelNumber = GetChannelNumber();
      channel.PreferredName = node.SelectSingleNode("ShortName").InnerText;
      channel.PreferredNumber = GetChannelNumber();
      channel.PreferredMinor = sid;
      if (node.SelectSingleNode("Major") != null)
      {
        channel.PreferredNumber = int.Parse(node.SelectSingleNode("Major").InnerText);
        channel.PreferredMinor = int.Parse(node.SelectSingleNode("Minor").InnerText);
      }
      channel.SID = sid;
      channel.TSID = tsid;
      channel.Frequency = GetFreqActual();
      channel.ServiceType = serviceType;
      channel.Encrypted = node.SelectSingleNode("Encrypted") != null && node.SelectSingleNode("Encrypted").InnerText == "1";
      string description = serviceType == 2 ? languageServices.GetTranslation("Digital Radio") : serviceType == 25 ? "H.264" : serviceType == 31 ? "HEVC" : "MPEG2";
      channel.Description = description + (channel.Encrypted ? " - " + translatedTextEncrypted : "");
      channel.ImpliedMapping = board;
      return channel;
    }
  }
}
