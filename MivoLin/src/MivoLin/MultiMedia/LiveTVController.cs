using System;

using NativeMMS;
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
    PlaybackLiveTV playbackNative = new PlaybackLiveTV();
    bool collectEPG = false;

    public LiveTVController()
    {
    }

    /// <summary>
    /// Tune to the channel, keeping the tuner already held, and start its stream file
    /// </summary>
    /// <returns>false when no tuner could be had for the channel</returns>
    public bool StartLiveTV(Channel channel, bool showVideo)
    {
      return StartLiveTV(channel, showVideo, false);
    }

    public bool StartLiveTV(Channel channel, bool showVideo, bool epgScan)
    {
      return playbackNative.StartLiveTV(IntPtr.Zero, channel) != null;
    }

    /// <summary>
    /// Stop the stream and give the tuner back
    /// </summary>
    public void Stop()
    {
      playbackNative.Stop();
    }

    /// <summary>
    /// Return the stream file of the channel
    /// </summary>
    public string GetFilename()
    {
      return playbackNative.GetFilename();
    }

    public string RenewLease()
    {
      return playbackNative.RenewLease();
    }

    public void DisableEPGCollection()
    {
      collectEPG = false;
    }

    public void EnableLiveEPGCollection()
    {
      collectEPG = true;
    }

    /// <summary>
    /// Write the guide events received on the tuned mux into the guide
    /// </summary>
    public void ForceWriteEPG()
    {
      EPGEvent[] events = collectEPG ? playbackNative.GetEPGEvents() : null;
      if (events != null && events.Length > 0)
      {
        EPGManager.GetInstance().AddNewEpgEvents(events);
      }
    }

    public int GetProcAmpBrightness()
    {
      return playbackNative.GetProcAmp("Brightness");
    }

    public int GetProcAmpContrast()
    {
      return playbackNative.GetProcAmp("Contrast");
    }

    public int GetProcAmpHue()
    {
      return playbackNative.GetProcAmp("Hue");
    }

    public int GetProcAmpSaturation()
    {
      return playbackNative.GetProcAmp("Saturation");
    }

    public void SetProcAmpBrightness(int percent)
    {
      playbackNative.SetProcAmp("Brightness", percent);
    }

    public void SetProcAmpContrast(int percent)
    {
      playbackNative.SetProcAmp("Contrast", percent);
    }

    public void SetProcAmpHue(int percent)
    {
      playbackNative.SetProcAmp("Hue", percent);
    }

    public void SetProcAmpSaturation(int percent)
    {
      playbackNative.SetProcAmp("Saturation", percent);
    }
  }
}
