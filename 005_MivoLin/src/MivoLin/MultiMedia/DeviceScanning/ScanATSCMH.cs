using System;
using System.Collections.Generic;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// ATSC-M/H (mobile) scan of a range of physical channels, or of a list of RF channels.
  /// </summary>
  public class ScanATSCMH : ScanBase
  {
    private int start;
    private int stop;
    private List<int> rfChannelList;

    public ScanATSCMH(Board board, int start, int stop) : base(board)
    {
      this.start = start;
      this.stop = stop;
    }

    public ScanATSCMH(Board board, List<int> rfChannelList) : base(board)
    {
      this.rfChannelList = rfChannelList;
    }

    protected override string GetServiceType()
    {
      throw new NotImplementedException("S6 ATSC-M/H scan");
    }

    public override bool Start()
    {
      throw new NotImplementedException("S6 ATSC-M/H scan");
    }

    public override List<Channel> CheckForChannels()
    {
      throw new NotImplementedException("S6 ATSC-M/H scan");
    }
  }
}
