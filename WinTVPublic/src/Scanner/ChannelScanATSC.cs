/*
 * Sets up an ATSC scan of one board over the given start and end channel range.
 */
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace WinTVPublic.Scanner
{
  public class ChannelScanATSC : ChannelScan
  {
    public ChannelScanATSC(Board board, int startChannel, int endChannel)
      : base(board)
    {
      scanner = new ScanATSC(board, startChannel, endChannel);
    }
  }
}
