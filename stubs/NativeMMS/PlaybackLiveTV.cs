// Stand-in for the other half of NativeMMS's PlaybackLiveTV, the playback of a live channel. It
// offers the live TV controller: StartLiveTV(hwnd, channel), which takes a tuner through a TVServer
// (StartSlipStream), plays the growing stream file (IntPtr.Zero: no video) and returns its path, or
// null when no tuner could be had; GetFilename(); RenewLease() (null while the tuner is held, else
// why it was lost); Stop(), which gives the tuner back; GetNow/GetNext/GetEPGEvents/GetRRTXml, from
// the guide events that the air file sends on the channel's mux; and the picture controls
// GetProcAmp/SetProcAmp ("Brightness", "Contrast", "Hue", "Saturation" in percent, -1 for the
// default 50), which the stand-in only keeps.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackLiveTV
	{
		TVServer tvServer;
		string filename;
		readonly Dictionary<string, int> procAmp = new Dictionary<string, int>();

		unsafe public string StartLiveTV(IntPtr hwnd, Channel channel)
		{
			if (tvServer == null)
				tvServer = new TVServer();
			FreeEPGCallback();
			filename = tvServer.StartSlipStream(channel.ID);
			if (filename == null)
				return null;
			this.channel = channel;
			stopping = false;
			if (pGB == null)
				pGB = (IGraphBuilder*)Marshal.AllocHGlobal(1);
			pEPGCallback = (EPGCallback*)Marshal.AllocHGlobal(sizeof(EPGCallback));
			pEPGCallback->tsid = channel.TSID;
			pEPGCallback->onid = channel.ONID;
			pEPGCallback->sid = channel.SID;
			if (hwnd != IntPtr.Zero && videoRenderer == null)
			{
				this.hwnd = (HWND__*)hwnd.ToPointer();
				videoRenderer = VideoRenderer.CreateVideoRendererHelper(pGB);
				videoRenderer.AddRendererToGraph(this.hwnd);
				videoRenderer.ShowVideo();
			}
			stream = new TransportStream(filename);
			lastVolumePercentage = 100;
			position = 0;
			Play();
			return filename;
		}

		public string GetFilename()
		{
			return filename;
		}

		public string RenewLease()
		{
			return tvServer == null ? "Live TV has not started" : tvServer.RenewLease();
		}

		unsafe protected override void StopStream()
		{
			stopping = true;
			if (tvServer != null)
				tvServer.StopSlipStream();
			FreeEPGCallback();
		}

		unsafe void FreeEPGCallback()
		{
			if (pEPGCallback != null)
				Marshal.FreeHGlobal((IntPtr)pEPGCallback);
			pEPGCallback = null;
		}

		public int GetProcAmp(string control)
		{
			int percent;
			return procAmp.TryGetValue(control, out percent) ? percent : 50;
		}

		public void SetProcAmp(string control, int percent)
		{
			procAmp[control] = percent == -1 ? 50 : Math.Max(0, Math.Min(100, percent));
		}
	}
}
