using System;
using System.Collections.Generic;
using System.Xml;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// Base of the channel scanners: the board, the status lines shown by the pages, the tuning of
  /// the current step (read by CreateFakeService) and the hidden services that the TV server tunes.
  /// </summary>
  public abstract class ScanBase
  {
    protected Board board;
    protected string status1 = "";
    protected string status2 = "";
    protected bool scanning;
    protected LanguageServices languageServices;
    protected string translatedTextScanning;
    protected string translatedTextScanComplete;
    protected string translatedTextEncrypted;

    protected ScanBase(Board board)
    {
      this.board = board;
      languageServices = LanguageServices.GetInstance();
      translatedTextScanning = languageServices.GetTranslation("Scanning");
      translatedTextScanComplete = languageServices.GetTranslation("Scan Complete");
      translatedTextEncrypted = languageServices.GetTranslation("encrypted");
    }

    public string GetStatus1()
    {
      return status1;
    }

    public string GetStatus2()
    {
      return status2;
    }

    public virtual bool Start()
    {
      scanning = true;
      return true;
    }

    public virtual void Stop()
    {
      scanning = false;
    }

    public virtual bool StillScanning()
    {
      return scanning;
    }

    public virtual List<Channel> CheckForChannels()
    {
      throw new NotImplementedException("scans: CheckForChannels of " + GetType().Name);
    }

    protected virtual string GetServiceType()
    {
      throw new NotImplementedException("scans: GetServiceType of " + GetType().Name);
    }

    public virtual bool SupportUpFrontSaving()
    {
      return false;
    }

    public virtual int GetFreqActual() { return 0; }
    public virtual int GetOffset() { return 0; }
    public virtual int GetSymbolRate() { return 0; }
    public virtual int GetModulation() { return 0; }
    public virtual int GetPolarization() { return 0; }
    public virtual int GetSatelliteSourceID() { return 0; }
    public virtual int GetFEC() { return 0; }
    public virtual int GetRollOff() { return 0; }
    public virtual int GetPilot() { return 0; }
    public virtual int GetChannelNumber() { return 0; }
    public virtual int GetCountryCode() { return 0; }
    public virtual int GetBroadcastSource() { return 0; }
    public virtual int GetTunerFormat() { return 0; }

    /// <summary>
    /// Saves a hidden service holding the current step's tuning and returns its id, which
    /// TVServer.StartScanningTransponder tunes.
    /// </summary>
    protected int CreateFakeService()
    {
      throw new NotImplementedException("scans: CreateFakeService");
    }

    /// <summary>
    /// Deletes the hidden services of this and earlier scans; safe to call again.
    /// </summary>
    protected void RemoveFakeServices()
    {
      throw new NotImplementedException("scans: RemoveFakeServices");
    }

    /// <summary>
    /// A service carrying an H.264 stream (type 27) is HD H.264 (25), one carrying HEVC (36) is 31;
    /// HEVC wins when both are present.
    /// </summary>
    protected int CheckStreamType(int serviceType, XmlNode streamsNode)
    {
      if (streamsNode == null)
        return serviceType;
      if (streamsNode.SelectSingleNode("Stream[Type=27]") != null)
        serviceType = 25;
      if (streamsNode.SelectSingleNode("Stream[Type=36]") != null)
        serviceType = 31;
      return serviceType;
    }

    /// <summary>
    /// The wait time of this board's model for the scan type, else the given default.
    /// </summary>
    protected int GetDeviceSpecificWaitTime(string scanType, int defaultWaitTime)
    {
      throw new NotImplementedException("scans: GetDeviceSpecificWaitTime");
    }
  }
}
