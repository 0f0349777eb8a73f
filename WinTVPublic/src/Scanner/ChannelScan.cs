/*
 * Base for channel scans on one board: each subclass constructor creates the device scanner, and
 * the IChannelScan methods delegate to it. The _C methods wrap these for unmanaged callers as 1/0
 * integers and BSTRs, and keep a running list of found channels that GetChannelCount_C fills,
 * merging duplicates, and that SaveAllChannels_C saves to the board and empties.
 */
using System;
using System.Collections.Generic;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using System.Runtime.InteropServices;

namespace WinTVPublic.Scanner
{
  public class ChannelScan : IChannelScan
  {
    List<Channel> allFound = new List<Channel>();

    protected Board board;
    protected ScanBase scanner = null;

    protected ChannelScan(Board board)
    {
      this.board = board;
    }

    #region IChannelScan Members

    public virtual bool StillScanning()
    {
      if (scanner != null)
        return scanner.StillScanning();
      return false;
    }

    public virtual bool Start()
    {
      if (scanner != null)
        return scanner.Start();
      return false;
    }

    public virtual void Stop()
    {
      if (scanner != null)
        scanner.Stop();
    }

    public virtual string GetStatusDescription()
    {
      if (scanner != null)
        return scanner.GetStatus1();
      return "[none]";
    }

    /// <summary>
    /// Unlike the other members, this has no guard for a missing scanner.
    /// </summary>
    public virtual List<Channel> CheckForChannels()
    {
      return scanner.CheckForChannels();
    }

    #endregion

    #region Exported Methods
    #region IChannelScan exported
    public int Start_C()
    {
      bool result = this.Start();
      if (result)
        return 1;
      return 0;
    }

    public void Stop_C()
    {
      // Found channels are saved and the list is emptied before the scanner stops.
      SaveAllChannels_C();
      this.Stop();
    }

    public int StillScanning_C()
    {
      bool result = this.StillScanning();

      if (result)
        return 1;
      return 0;
    }

    public int GetChannelCount_C()
    {
      List<Channel> newChannels = this.CheckForChannels();
      // A service heard again on another mux (DVB-T reports it again for a quality check) is kept once.
      foreach (Channel channel in newChannels)
        if (channel.SID == 0 || !allFound.Exists(c => c.SourceType == channel.SourceType && c.SID == channel.SID && c.TSID == channel.TSID && c.ONID == channel.ONID))
          allFound.Add(channel);
      // Example: two calls that return the same service (equal source type, SID, TSID and ONID)
      // raise the count once, while entries with SID 0 are never merged and each one counts. The
      // total keeps growing until SaveAllChannels_C empties the list.
      return allFound.Count;
    }

    public IntPtr GetStatusDescription_C()
    {
      string description = this.GetStatusDescription();
      // The BSTR is allocated here and not freed by this code, so the caller owns it.
      return Marshal.StringToBSTR(description);
    }

    public void SaveAllChannels_C()
    {
      foreach (Channel channel in allFound)
        channel.Save(board);
      allFound.Clear();
    }
    #endregion
    #endregion
  }
}
