// Stand-in for the other half of NativeMMS's PlaybackBase, playback through the video renderer;
// temporary: signatures only.
using System;
using System.Collections;
using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackBase
	{
		public virtual Hashtable GetMetadata()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetVolume(int percent)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public int GetVolume()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetBalance(int balance)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetMute(bool mute)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void Pause()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void Play()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void Stop()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void HidePlayback()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void CaptureFrame(string filename)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string GetServiceDescription()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public int GetAudioStream()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string[] GetAudioStreamDescriptions()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetAudioStream(int index)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		protected unsafe string GetRRTXml(EPGCallback* cb)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		protected unsafe EPGEvent[] GetEPGEvents(EPGCallback* cb)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		protected unsafe EPGEvent GetNow(EPGCallback* cb)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		protected unsafe EPGEvent GetNext(EPGCallback* cb)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}
