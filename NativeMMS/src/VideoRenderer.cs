/*
 * Base video renderer, a factory that picks a concrete renderer from system settings, and a VMR9
 * subclass with an Auto/Fill aspect toggle. The constructor loads the locked-aspect-ratio and zoom
 * settings. Most virtual members here are empty or return fixed defaults for subclasses to
 * override. AddRendererToGraph records the target window, and Pause and Play only flip the paused
 * flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class VideoRenderer
	{
		unsafe protected VideoRenderer(IGraphBuilder *pGB)
		{
			this.pGB = pGB;
			this.paused = false;
			this.zoomPercentage = 0.0f;
			this.lockedAspectRatio = false;

			// Zoom is read only when the aspect ratio is locked. Parsing with the invariant
			// culture makes "1.5" read as 1.5 in every locale.
			if (MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/LockedAspectRatio", "false") == "true")
			{
				this.lockedAspectRatio = true;

				if (MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/ZoomPercentage", "") != "")
				{
					this.zoomPercentage = (float)Convert.ToDouble(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/ZoomPercentage"), System.Globalization.NumberFormatInfo.InvariantInfo);
				}
			}
		}

		[return: MarshalAs (UnmanagedType.U1)]
		unsafe protected bool Convert24Image(byte *p32Img, byte *p24Img, uint dwSize32)
		{
			if (p32Img != null && p24Img != null && dwSize32 > 0)
			{
				// Writing starts at the last byte of the 24-bit buffer and moves backward, so
				// pixel order is reversed while each pixel stays blue, green, red in memory. The
				// fourth byte of every 32-bit pixel is dropped. Example: dwSize32 of 16 is 4
				// pixels, which gives 12 output bytes, with writing starting at index 11.
				byte *lpTmpPq = p24Img + (dwSize32 * 3 >> 2) - 1;

				for (uint cy = dwSize32 >> 2 ; cy > 0 ; --cy)
				{
					byte blue = *(p32Img++);
					byte green = *(p32Img++);
					byte red = *(p32Img++);
					p32Img ++;
					*(lpTmpPq--) = red;
					*(lpTmpPq--) = green;
					*(lpTmpPq--) = blue;
				}

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// A missing setting counts as "EVR", and "EVR", "Overlay" and "VMR7" each create their own
		/// type. Any other value falls through to VMR9. The custom VMR9 renderer is used when the
		/// hardware-acceleration and custom-renderer settings are both "true" or absent.
		/// </summary>
		unsafe public static VideoRenderer CreateVideoRendererHelper(IGraphBuilder *pGB)
		{
			// Possible values for VideoRenderer setting: EVR, VMR9, VMR7, Overlay
			string vr = SystemSettings.GetInstance().GetSetting("/Settings/VideoRenderer", "EVR");
			if (vr == "EVR" && (!UtilityHelper.IsFilterPresent("Enhanced Video Renderer") || !UtilityHelper.IsFilterPresent("Video Mixing Renderer 9")) ||
				vr == "VMR9" && !UtilityHelper.IsFilterPresent("Video Mixing Renderer 9") ||
				vr == "VMR7" && !UtilityHelper.IsFilterPresent("Video Mixing Renderer 9") ||
				vr == "Overlay")
			{
			}

			if (vr == "EVR")
				return new VideoRendererEVR(pGB);

			if (vr == "Overlay")
				return new VideoRendererOverlay(pGB);

			// default option is VMR9
			else if (vr == "VMR7")
				return new VideoRendererVMR7(pGB);
			else
			{
				string value = "true";
				if (SystemSettings.GetInstance().GetSetting("/Settings/UseHardwareAcceleration", value) == value)
				{
					value = "true";
					if (SystemSettings.GetInstance().GetSetting("/Settings/UseVMR9CustomRenderer", value) == value)
						return new VideoRendererVMR9Custom(pGB);
				}
				return new VideoRendererVMR9(pGB);
			}
		}

		public virtual void PostRun()
		{
		}

		unsafe virtual public void AddRendererToGraph(HWND__ *hwnd)
		{
			this.hwnd = hwnd;
		}

		unsafe public virtual void ShowOSD(HBITMAP__ *hbitmap)
		{
		}

		public virtual void HideOSD()
		{
		}

		public virtual uint GetClearColor()
		{
			return 0xff030201;
		}

		public virtual void ToggleAspectRatio()
		{
		}

		public virtual void SetAspectRatio(string aspectRatioName)
		{
		}

		public virtual string GetAspectRatioName()
		{
			return "Auto";
		}

		public virtual void Pause()
		{
			paused = true;
		}

		public virtual void Play()
		{
			paused = false;
		}

		public virtual void CorrectVideoAspectRatio(int sourceRatioX, int sourceRatioY)
		{
		}

		public virtual Bitmap CaptureFrame()
		{
			return null;
		}

		unsafe public virtual void CaptureFrame(char *pszFilename)
		{
		}

		public virtual int UsingProtectedPath()
		{
			return -1;
		}

		public virtual void SetProtectedPath(int yesno)
		{
		}

		unsafe public virtual void SwitchHWND(HWND__ *hwnd)
		{
		}

		unsafe protected IGraphBuilder *pGB;
		protected bool paused;
		protected bool lockedAspectRatio;
		protected float zoomPercentage;
		unsafe protected HWND__ *hwnd;
	}
}

internal partial class VideoRendererVMR9 : NativeMMS.VideoRenderer
{
	unsafe public VideoRendererVMR9(IGraphBuilder *pGB)
		: base(pGB)
	{
	}

	/// <summary>
	/// After base positioning, Auto mode recalculates against a 1:1 source ratio.
	/// </summary>
	public override void UpdateVideoWindowPosition()
	{
		base.UpdateVideoWindowPosition();
		if (autoAspectRatio)
			this.CorrectVideoAspectRatio(1, 1);
	}

	public override uint GetClearColor()
	{
		return 0xff000001;
	}

	public override void ToggleAspectRatio()
	{
		if (autoAspectRatio)
			SetAspectRatio("Fill");
		else
			SetAspectRatio("Auto");
	}

	public override string GetAspectRatioName()
	{
		if (autoAspectRatio)
			return "Auto";
		else
			return "Fill";
	}

	/// <summary>
	/// Blocks the calling thread for 100 ms, then recomputes the window position.
	/// </summary>
	public override void PostRun()
	{
		System.Threading.Thread.Sleep(100);
		this.UpdateVideoWindowPosition();
	}

	/// <summary>
	/// Declared static, so the Auto/Fill choice is shared by every VMR9 instance.
	/// </summary>
	private static bool autoAspectRatio = true;
}
