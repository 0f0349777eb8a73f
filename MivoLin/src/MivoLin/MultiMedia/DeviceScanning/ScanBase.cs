using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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

    /// <summary>
    /// Polled while scanning: the channels found since the last call.
    /// </summary>
    public abstract List<Channel> CheckForChannels();

    /// <summary>
    /// The source type of the channels found, also that of the hidden services.
    /// </summary>
    protected abstract string GetServiceType();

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
    /// TVServer.StartScanningTransponder tunes. It is a privitiaServices row without a channel,
    /// named after the board, with the analogue (Analog, FM) or digital row of the tuning.
    /// </summary>
    protected int CreateFakeService()
    {
      string type = GetServiceType();
      DatabaseHelper helper = DatabaseHelper.GetInstance();
      DbConnection cnn = helper.GetDatabaseConnection();
      try
      {
        Sql(cnn, "insert into privitiaServices (source_friendly_name, service_type, freq_actual, freq_nominal, country, channel, auxiliary_data, last_used) values (?, ?, ?, ?, ?, ?, ?, ?)",
          FakeServiceName(), type, GetFreqActual(), GetOffset(), GetCountryCode(), GetChannelNumber(), "", DateTime.Now).ExecuteNonQuery();
        int id = Convert.ToInt32(Sql(cnn, "select @@identity").ExecuteScalar());
        if (type == "Analog" || type == "FM")
        {
          object max = Sql(cnn, "select max(id) from privitiaServiceAnalogue").ExecuteScalar();
          Sql(cnn, "insert into privitiaServiceAnalogue (id, parent_id, broadcast_source, video_format, tuner_format, use_blaster, audio_input, last_used) values (?, ?, ?, 0, ?, 0, 0, ?)",
            Convert.IsDBNull(max) || max == null ? 1 : Convert.ToInt32(max) + 1, id, GetBroadcastSource(), GetTunerFormat(), DateTime.Now).ExecuteNonQuery();
        }
        else
        {
          Sql(cnn, "insert into privitiaServiceDigital (parent_id, service_id, transport_id, orig_network_id, satellite_source_id, spectral_inversion, provider, symbol_rate, signal_polarization, fec, modulation, roll_off, pilot, last_used) values (?, 0, 0, 0, ?, 0, '', ?, ?, ?, ?, ?, ?, ?)",
            id, GetSatelliteSourceID(), GetSymbolRate(), GetPolarization(), GetFEC(), GetModulation(), GetRollOff(), GetPilot(), DateTime.Now).ExecuteNonQuery();
        }
        return id;
      }
      finally
      {
        helper.FreeDatabaseConnection(cnn);
      }
    }

    /// <summary>
    /// Deletes the hidden services of this and earlier scans of the board; safe to call again.
    /// </summary>
    protected void RemoveFakeServices()
    {
      DatabaseHelper helper = DatabaseHelper.GetInstance();
      DbConnection cnn = helper.GetDatabaseConnection();
      try
      {
        string hidden = "(select id from privitiaServices where source_friendly_name = ?)";
        Sql(cnn, "delete from privitiaServiceDigital where parent_id in " + hidden, FakeServiceName()).ExecuteNonQuery();
        Sql(cnn, "delete from privitiaServiceAnalogue where parent_id in " + hidden, FakeServiceName()).ExecuteNonQuery();
        Sql(cnn, "delete from privitiaServices where source_friendly_name = ?", FakeServiceName()).ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        Logger.Error("Unexpected error removing the scan services: " + ex.ToString());
      }
      finally
      {
        helper.FreeDatabaseConnection(cnn);
      }
    }

    private string FakeServiceName()
    {
      return "Scan of board " + board.BoardID;
    }

    private static DbCommand Sql(DbConnection cnn, string sql, params object[] values)
    {
      return DatabaseHelper.GetInstance().CreateCommand(cnn, sql, values);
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
    /// The wait time of this board's model for the scan type, from the setting
    /// /Settings/Device[@model="model number"]/ScanWait{scanType} (ms), else the given default.
    /// </summary>
    protected int GetDeviceSpecificWaitTime(string scanType, int defaultWaitTime)
    {
      string xpath = "/Settings/Device[@model=\"" + board.ModelNo + "\"]/ScanWait" + scanType;
      return int.Parse(SystemSettings.GetInstance().GetSetting(xpath, defaultWaitTime.ToString()));
    }
  }
}
