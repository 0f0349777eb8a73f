/*
 * Shared playback front end: it passes window, OSD, capture and aspect-ratio requests to an
 * optional VideoRenderer, and PlaybackVideoFile adds file-specific OSD, EPG and metadata calls.
 * Most methods that use videoRenderer check it for null first. If it is null, they return a
 * neutral result: null, zero, nothing, or the aspect-ratio mode last saved in system settings.
 * Aspect-ratio changes go to the renderer first. The name the renderer then reports is written to
 * "/Settings/LastAspectRatioMode".
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackBase
	{
		unsafe public void SwitchHWND(IntPtr hwndIntPtr)
		{
			if (videoRenderer != null)
				videoRenderer.SwitchHWND((HWND__ *) hwndIntPtr.ToPointer());

		}

		/// <summary>
		/// U1 marshals the result as a single byte, so native callers see 0 or 1.
		/// </summary>
		[return: MarshalAs (UnmanagedType.U1)]
		public bool IsMuted()
		{
			return isMuted;
		}

		/// <summary>
		/// The source aspect ratio starts at 1:1, and UpdateVideoWindowPosition passes that to
		/// CorrectVideoAspectRatio until other values are stored.
		/// </summary>
		public PlaybackBase()
		{
			this.lastKnownAspectRatioX = 1;
			this.lastKnownAspectRatioY = 1;
			this.isH264 = false;
		}

		public Bitmap CaptureFrame()
		{
			if (videoRenderer != null)
				return videoRenderer.CaptureFrame();
			return null;
		}

		/// <summary>
		/// Volume is reapplied from lastVolumePercentage even when there is no renderer.
		/// </summary>
		public void ShowPlayback()
		{
			if (videoRenderer != null)
				videoRenderer.ShowVideo();

			SetVolume(lastVolumePercentage);
		}

		public void ToggleAspectRatio()
		{
			if (videoRenderer == null)
				return;

			videoRenderer.ToggleAspectRatio();
			SystemSettings.GetInstance().SetSetting("/Settings/LastAspectRatioMode", videoRenderer.GetAspectRatioName());
		}

		public void SetAspectRatio(string aspectRatioName)
		{
			if (videoRenderer == null)
				return;

			videoRenderer.SetAspectRatio(aspectRatioName);
			SystemSettings.GetInstance().SetSetting("/Settings/LastAspectRatioMode", videoRenderer.GetAspectRatioName());
		}

		/// <summary>
		/// With no renderer, this returns the mode last saved by ToggleAspectRatio or
		/// SetAspectRatio.
		/// </summary>
		public string GetAspectRatioName()
		{
			if (videoRenderer == null)
				return SystemSettings.GetInstance().GetSetting("/Settings/LastAspectRatioMode");
			return videoRenderer.GetAspectRatioName();
		}

		unsafe protected IGraphBuilder *pGB;
		protected VideoRenderer videoRenderer;

		protected int lastKnownAspectRatioX;
		protected int lastKnownAspectRatioY;

		protected int lastVolumePercentage;
		protected bool isMuted;

		protected bool needToReactivateScreenSaver;

		protected int activeAudioPID;

		unsafe protected HWND__ *hwnd;

		protected bool isH264;
		protected bool isHEVC;

		protected bool isPaused;
	}

	public partial class PlaybackVideoFile : PlaybackBase
	{
		private uint clearColor;
		private string storedFourCC;

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		unsafe public PlaybackVideoFile()
		{
			pGB = null;
			pEPGCallback = null;
			isPaused = false;
		}

		public void UpdateVideoWindowPosition()
		{
			videoRenderer.UpdateVideoWindowPosition();
			videoRenderer.CorrectVideoAspectRatio(lastKnownAspectRatioX, lastKnownAspectRatioY);
		}

		/// <summary>
		/// GetHbitmap creates a new GDI bitmap on every call. DeleteObject releases it as soon as
		/// ShowOSD returns, so the renderer cannot rely on the handle afterwards.
		/// </summary>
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
			videoRenderer.HideOSD();
		}

		public uint GetClearColor()
		{
			if (videoRenderer != null)
				return videoRenderer.GetClearColor();

			return 0;
		}

		/// <summary>
		/// Returns null unless both the filter graph and the EPG callback exist.
		/// </summary>
		unsafe public string GetRRTXml()
		{
			if (pGB != null && pEPGCallback != null)
				return GetRRTXml(pEPGCallback);
			return null;
		}

		unsafe public EPGEvent[] GetEPGEvents()
		{
			if (pGB != null && pEPGCallback != null)
				return GetEPGEvents(pEPGCallback);

			return null;
		}

		/// <summary>
		/// Adds the stored FourCC under "Video Codec", replacing any value the base metadata had
		/// for that key.
		/// </summary>
		public override Hashtable GetMetadata()
		{
			Hashtable metadata = base.GetMetadata();

			if (storedFourCC != null)
				metadata["Video Codec"] = storedFourCC;

			return metadata;
		}

		unsafe EPGCallback* pEPGCallback;
		private int SID;
	}
}
