using System;
using System.Collections.Generic;
using MivoLin.Core;

namespace WinTVPublic
{
  /// <summary>
  /// A channel scan: start, poll, stop, and the channels found; the _C members are the exported
  /// forms (1/0 for bool, BSTR for string).
  /// </summary>
  public interface IChannelScan
  {
    bool StillScanning();
    bool Start();
    void Stop();
    string GetStatusDescription();
    List<Channel> CheckForChannels();

    int Start_C();
    void Stop_C();
    int StillScanning_C();
    int GetChannelCount_C();
    IntPtr GetStatusDescription_C();
    void SaveAllChannels_C();
  }
}
