namespace WinTVPublic.Scanner
{
	/// <summary>
	/// This class is the implementation of IChannelScanDVBT For the Public WinTV Interface.
	/// </summary>
	public class ChannelScanDVBT : ChannelScan
	{
		#region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelScanDVBT"/> class.
    /// </summary>
    /// <param name="board">The board.</param>
    public ChannelScanDVBT(MivoLin.Core.Board board)
      : base(board)
    {
      // DVB-T scan over the scanner's default frequencies.
      scanner = new MivoLin.MultiMedia.DeviceScanning.ScanDVBT(board);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelScanDVBT"/> class.
    /// </summary>
    /// <param name="board">The board.</param>
    /// <param name="frequency">The frequency.</param>
    public ChannelScanDVBT(MivoLin.Core.Board board, int frequency)
      : base(board)
    {
      // DVB-T scan of a single frequency.
      scanner = new MivoLin.MultiMedia.DeviceScanning.ScanDVBT(board, frequency);
    }
		#endregion
	}
}
