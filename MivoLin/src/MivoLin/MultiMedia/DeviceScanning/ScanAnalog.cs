/*
 * Steps an analog tuner through physical channels, one channel at a time. Start clears leftover
 * hidden services, sets the channel range and tunes the first channel. The caller then polls
 * CheckForChannels, which reads the native helper's XML and reports the channel if a signal is
 * present. It tunes the next channel once a signal was seen or the wait ran out. Each tuning saves
 * a hidden service built from the overridden getters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using NativeMMS;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// Analog tuner scan of the physical channels of the broadcast source (antenna 2-69, cable and
  /// HRC 1-125), which the tuner turns into frequencies by the country and tuner format. A channel
  /// where a signal is reported present within the wait (/Settings/ScanWaitAnalog, ms) is found.
  /// </summary>
  public class ScanAnalog : ScanBase
  {
    private int countryCode;
    private int broadcastSource;
    private int tunerFormat;
    private int currentPhysicalChannel;
    private int maxPhysicalChannel;
    private int maxWaitTime;
    private DateTime tunedSince;
    private TVServer nativeHelper;

    public ScanAnalog(Board board, string countryName, int countryCode, int broadcastSource, int tunerFormat) : base(board)
    {
      this.countryCode = countryCode;
      this.broadcastSource = broadcastSource;
      this.tunerFormat = tunerFormat;
      // The board model's own setting wins over the general one, which defaults to 500 ms.
      maxWaitTime = GetDeviceSpecificWaitTime("Analog", int.Parse(SystemSettings.GetInstance().GetSetting("/Settings/ScanWaitAnalog", "500")));
    }

    protected override string GetServiceType()
    {
      return "Analog";
    }

    public override int GetChannelNumber() { return currentPhysicalChannel; }
    public override int GetCountryCode() { return countryCode; }
    public override int GetBroadcastSource() { return broadcastSource; }
    public override int GetTunerFormat() { return tunerFormat; }

    public override bool Start()
    {
      RemoveFakeServices();
      // TuneNext increments before tuning, so the counter starts one low: antenna (source 0) scans
      // from 2, other sources from 1.
      currentPhysicalChannel = broadcastSource == 0 ? 1 : 0;
      maxPhysicalChannel = broadcastSource == 0 ? 69 : 125;
      nativeHelper = new TVServer();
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

    private void TuneNext()
    {
      currentPhysicalChannel++;
      // Passing the last channel (69 or 125) ends the scan, removes the hidden services and stops
      // further polling.
      if (currentPhysicalChannel > maxPhysicalChannel)
      {
        nativeHelper.StopScanningTransponder();
        RemoveFakeServices();
        status1 = translatedTextScanComplete;
        scanning = false;
        return;
      }
      // The hidden service reads currentPhysicalChannel, so the increment above must come first.
      nativeHelper.StartScanningTransponder(board, CreateFakeService());
      tunedSince = DateTime.Now;
      status1 = translatedTextScanning + " " + languageServices.GetTranslation("Channel") + " " + currentPhysicalChannel;
      Logger.Debug(status1);
    }

    public override List<Channel> CheckForChannels()
    {
      List<Channel> channels = new List<Channel>();
      if (!scanning)
        return channels;
      string xml = nativeHelper.GetServiceDescription();
      bool present = false;
      if (xml != null && xml.Length > 0)
      {
        try
        {
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(xml);
          present = int.Parse(doc.SelectSingleNode("/ServiceInformation/Present").InnerText) > 0;
        }
        catch (Exception ex)
        {
          // A parse error is logged and leaves present false, so the channel is only left after
          // the wait.
          Logger.Error("Unexpected error parsing the analog scan: " + ex.ToString());
        }
      }
      if (present)
      {
        Channel ch = new Channel();
        ch.SourceType = GetServiceType();
        ch.ChannelNumber = currentPhysicalChannel;
        ch.PreferredNumber = currentPhysicalChannel;
        ch.PreferredName = languageServices.GetTranslation("Channel") + " " + currentPhysicalChannel;
        ch.Description = "Analog";
        ch.Country = countryCode;
        ch.BroadcastSource = broadcastSource;
        ch.TunerFormat = tunerFormat;
        ch.ImpliedMapping = board;
        channels.Add(ch);
      }
      // A silent channel stays tuned until the wait has passed: with 500 ms, a channel tuned at 0
      // ms moves on at the first poll after 500 ms.
      if (present || tunedSince.AddMilliseconds(maxWaitTime) < DateTime.Now)
        TuneNext();
      return channels;
    }
  }
}
