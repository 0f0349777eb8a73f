using System;
using System.Collections.Generic;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// Analog tuner scan of the country's channel list for the broadcast source and tuner format.
  /// </summary>
  public class ScanAnalog : ScanBase
  {
    private string countryName;
    private int countryCode;
    private int broadcastSource;
    private int tunerFormat;

    public ScanAnalog(Board board, string countryName, int countryCode, int broadcastSource, int tunerFormat) : base(board)
    {
      this.countryName = countryName;
      this.countryCode = countryCode;
      this.broadcastSource = broadcastSource;
      this.tunerFormat = tunerFormat;
    }

    protected override string GetServiceType()
    {
      throw new NotImplementedException("S8 analog scan");
    }

    public override bool Start()
    {
      throw new NotImplementedException("S8 analog scan");
    }

    public override List<Channel> CheckForChannels()
    {
      throw new NotImplementedException("S8 analog scan");
    }
  }
}
