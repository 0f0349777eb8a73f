/*
 * Sets up a QAM scan of one board over the given start and end channel range.
 */
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace WinTVPublic.Scanner
{
  public class ChannelScanQAM : ChannelScan
  {
    public ChannelScanQAM(Board board, int startChannel, int endChannel)
      : base(board)
    {
      scanner = new ScanQAM(board, startChannel, endChannel, 0, false);
    }
  }
}
