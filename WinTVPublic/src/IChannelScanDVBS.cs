using System;
using System.Collections.Generic;
using MivoLin.Core;

namespace WinTVPublic
{
  /// <summary>
  /// The DVB-S scan's set-up: satellite names, the four LNBs and the DiSEqC type; the _C members
  /// are the exported forms.
  /// </summary>
  public interface IChannelScanDVBS
  {
    List<string> GetSatelliteNames();
    int Configure_LNB(int iIndex, string satelliteName, int iLowOsc, int iSwitch, int iHighOsc, int iEnabled);
    int Configure_LNBs(BoardSourceDVBS.DiseqcType dt);
    IChannelScan GetGenericInterface();

    IntPtr[] GetSatelliteNames_C();
    int Configure_LNB_C(int iIndex, IntPtr bstrSatelliteName, int iLowOsc, int iSwitch, int iHighOsc, int iEnabled);
    int Configure_LNBs_C(int idt);
  }
}
