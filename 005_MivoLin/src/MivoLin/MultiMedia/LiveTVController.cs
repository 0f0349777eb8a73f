using System;

using MivoLin.Core;

namespace MivoLin.MultiMedia
{
  /// <summary>
  /// Live TV on a channel: takes a tuner of the TV server, streams the channel to a file while
  /// the lease holds, collects the broadcast guide and sets the picture (proc-amp) controls.
  /// </summary>
  /// <remarks>
  /// RenewLease returns null while the lease holds, else the error text. A proc-amp value of -1
  /// means the device default.
  /// </remarks>
  public class LiveTVController
  {
    public LiveTVController()
    {
    }

    public bool StartLiveTV(Channel channel, bool p2)
    {
      throw new NotImplementedException("L1 live TV");
    }

    public bool StartLiveTV(Channel channel, bool p2, bool p3)
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void Stop()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public string GetFilename()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public string RenewLease()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void DisableEPGCollection()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void EnableLiveEPGCollection()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void ForceWriteEPG()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public int GetProcAmpBrightness()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public int GetProcAmpContrast()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public int GetProcAmpHue()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public int GetProcAmpSaturation()
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void SetProcAmpBrightness(int percent)
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void SetProcAmpContrast(int percent)
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void SetProcAmpHue(int percent)
    {
      throw new NotImplementedException("L1 live TV");
    }

    public void SetProcAmpSaturation(int percent)
    {
      throw new NotImplementedException("L1 live TV");
    }
  }
}
