/*
 * Live-TV playback that, like the file player, passes clear-color, window-position and OSD calls
 * to the renderer when one exists. It answers now/next and EPG queries through the native EPG
 * callback. Once the stopping flag is set, these queries return null even if the graph is still
 * present. Game mode is read once, at construction, from system settings.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Timers;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackLiveTV : PlaybackBase, IDisposable
	{
		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		unsafe public PlaybackLiveTV() : base()
		{
			pGB = null;
			pEPGCallback = null;
			stopping = false;
			videoRenderer = null;
			playbackHelperATSCMH = null;
			gameMode = false; 
			// Only the exact string "true" turns game mode on, and a missing setting defaults to
			// "false".
			if (SystemSettings.GetInstance().GetSetting("/Settings/GameMode", "false") == "true")
				gameMode = true;
		}

		private void SetNextFileFlag()
		{
		}

		public uint GetClearColor()
		{
			if (videoRenderer != null)
				return videoRenderer.GetClearColor();
			return 0;
		}

		public void UpdateVideoWindowPosition()
		{
			if (videoRenderer != null)
			{
				videoRenderer.UpdateVideoWindowPosition();
				videoRenderer.CorrectVideoAspectRatio(lastKnownAspectRatioX, lastKnownAspectRatioY);
			}
		}

		unsafe public void SetOSD(Bitmap osdImage)
		{
			if (videoRenderer != null)
			{
				HBITMAP__ *hb;
				IntPtr pntbmp = osdImage.GetHbitmap();
				hb=(HBITMAP__*)pntbmp.ToPointer();
				videoRenderer.ShowOSD(hb);
				DeleteObject((IntPtr)hb);
			}
		}

		public void HideOSD()
		{
			if (videoRenderer != null)
				videoRenderer.HideOSD();
		} 
        
		/// <summary>
		/// stopping is checked before the graph, so a query that arrives during shutdown gets null
		/// instead of reaching the callback.
		/// </summary>
		unsafe public EPGEvent GetNow()
		{
			if (stopping == true)
				return null;

			if (pGB != null && pEPGCallback != null)
				return GetNow(pEPGCallback);
			return null;
		}
        
		unsafe public EPGEvent GetNext()
		{
			if (stopping == true)
				return null;

			if (pGB != null && pEPGCallback != null)
				return GetNext(pEPGCallback);
			return null;
		}

		unsafe public EPGEvent[] GetEPGEvents()
		{
			if (stopping == true)
				return null;

			if (pGB != null && pEPGCallback != null)
				return GetEPGEvents(pEPGCallback);

			return null;
		}

		unsafe public string GetRRTXml()
		{
			if (pGB != null && pEPGCallback != null)
				return GetRRTXml(pEPGCallback);
			return null;
		}

		#region IDisposable Members

		protected virtual void Dispose([MarshalAs (UnmanagedType.U1)] bool disposing) 
		{
		}

		/// <summary>
		/// Runs the disposing path, then takes this object off the finalization queue because
		/// cleanup is already done.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		unsafe EPGCallback* pEPGCallback;
		/// <summary>
		/// Declared volatile so a value set on one thread is seen by EPG queries running on
		/// another.
		/// </summary>
		private volatile bool stopping;

		private bool gameMode;
		private Channel channel;

		private PlaybackHelperATSCMH playbackHelperATSCMH;
	}
}
