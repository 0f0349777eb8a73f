/*
 * Records a channel's stream to a file through a TVServer and keeps the server's lease alive.
 * StartRecording creates the server on first use and reports success only once the output file
 * appears; Tick is then called regularly to renew the lease, and Stop ends the stream.
 */
using System;
using System.IO;
using System.Threading;
using MivoLin.MultiMedia;
using NativeMMS;
using MivoLin.Core;

namespace WinTVPublic
{
  public class RecordingServices
  {
    Channel channel;
    TVServer tvServer;
    string filename;
    string profile;
    DateTime lastRenewal = DateTime.Now;

    public RecordingServices(Channel channel, string filename, string profile)
    {
      this.channel = channel;
      this.filename = filename;
      this.profile = profile;
    }

    public bool StartRecording()
    {
      if (filename == null)
        return false;
      if (channel == null)
        return false;
      if (tvServer == null)
        tvServer = new TVServer();
      tvServer.StartRecordingStreamToFile(channel.PreferredNumber, filename, profile);
      // The file is polled after 400 ms and again after another 400 ms; if it is still missing,
      // after a further 5 s the recording is requested a second time, followed by one more 400 ms
      // wait, so a failing start takes about 6.2 s.
      if (!File.Exists(filename))
      {
        Thread.Sleep(400);
        if (!File.Exists(filename))
        {
          Thread.Sleep(400);
          if (!File.Exists(filename))
          {
            Thread.Sleep(5000);
            Logger.Debug("Doing second chance start of recording");
            tvServer.StartRecordingStreamToFile(channel.PreferredNumber, filename, profile);
            if (!File.Exists(filename))
              Thread.Sleep(400);
          }
        }
      }
      if (!File.Exists(filename))
        return false;
      return true;
    }

    public void Stop()
    {
      if (tvServer != null)
        tvServer.StopRecordingStream();
    }
    public bool Tick()
    {
      // Renews at most once per 10 s, counted from construction until the first renewal; any
      // non-null error string from RenewLease makes Tick return false and leaves the time
      // unchanged.
      if (lastRenewal.AddSeconds(10) < DateTime.Now && tvServer != null)
      {
        string error = tvServer.RenewLease();
        if (error != null)
          return false;
        lastRenewal = DateTime.Now;
      }
      return true;
    }
  }
}
