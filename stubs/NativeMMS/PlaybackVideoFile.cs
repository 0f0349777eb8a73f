// Stand-in for the other half of NativeMMS's PlaybackVideoFile, the playback of a recorded file;
// temporary: signatures only.
using System;
using System.Drawing;
using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackVideoFile
	{
		public void PlayFile(IntPtr hwnd, string filename)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public double GetDuration()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public double GetPosition()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetPosition(double position)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void SetPlayRate(double rate)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public int GetEventCode(out int p1, out int p2)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool HasVideoPin()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void ShowRenderProperties()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool DVBSubtitlesAreAvailable()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool EnableDVBSubtitles(int pid)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public byte[] GetDVBSubtitlePES()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool TeletextIsAvailable()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public byte[] GetTeletextPageData(int page, int subPage, out int language, out int lastMagPage, out int maxSubPage)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public EPGEvent GetNow()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public EPGEvent GetNext()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool GetCCBitmap(Bitmap bitmap)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}
