using System.Collections.Generic;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// ATSC-M/H (mobile) scan of a range of physical channels, or of a list of RF channels: the
  /// ATSC scan on the board's mobile source.
  /// </summary>
  public class ScanATSCMH : ScanATSC
  {
    public ScanATSCMH(Board board, int start, int stop) : base(board, start, stop)
    {
    }

    public ScanATSCMH(Board board, List<int> rfChannelList) : base(board, rfChannelList)
    {
    }

    protected override string GetServiceType()
    {
      return "ATSC-MH";
    }
  }
}
