// Stand-in for the other half of NativeMMS's VideoRenderer and for the DirectShow renderers (EVR,
// Overlay, VMR7, custom VMR9), which do not exist here: no picture is drawn. A renderer keeps what
// a player sets on it: the window, whether the video shows, the OSD bitmap (copied, as its handle
// is deleted after ShowOSD) and the aspect-ratio mode ("Auto" or "Fill"); a captured frame is a
// blank picture of the window's size (720x576 without a window) with the OSD on it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace NativeMMS
{
	public partial class VideoRenderer
	{
		protected bool videoVisible;
		protected Bitmap osd;
		protected Size windowSize = new Size(720, 576);

		public virtual void UpdateVideoWindowPosition()
		{
			windowSize = WindowSize();
		}

		public virtual void ShowVideo()
		{
			videoVisible = true;
		}

		internal void HideVideo()
		{
			videoVisible = false;
		}

		unsafe Size WindowSize()
		{
			Control window = hwnd == null ? null : Control.FromHandle((IntPtr)hwnd);
			return window == null ? new Size(720, 576) : window.ClientSize;
		}

		unsafe internal void KeepWindow(HWND__* hwnd)
		{
			this.hwnd = hwnd;
			windowSize = WindowSize();
		}

		unsafe internal void KeepOSD(HBITMAP__* hbitmap)
		{
			osd = hbitmap == null ? null : Image.FromHbitmap((IntPtr)hbitmap);
		}

		internal Bitmap BlankFrame()
		{
			Bitmap frame = new Bitmap(windowSize.Width, windowSize.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(frame))
			{
				graphics.Clear(Color.Black);
				if (osd != null)
					graphics.DrawImage(osd, 0, 0, frame.Width, frame.Height);
			}
			return frame;
		}

		unsafe internal void SaveFrame(char* filename)
		{
			using (Bitmap frame = BlankFrame())
				frame.Save(new string(filename), ImageFormat.Bmp);
		}
	}

	/// <summary>
	/// What the stand-in renderers share.
	/// </summary>
	internal class VideoRendererStandIn : VideoRenderer
	{
		bool autoAspectRatio = true;

		unsafe public VideoRendererStandIn(IGraphBuilder* pGB)
			: base(pGB)
		{
		}

		unsafe public override void AddRendererToGraph(HWND__* hwnd)
		{
			KeepWindow(hwnd);
		}

		unsafe public override void SwitchHWND(HWND__* hwnd)
		{
			KeepWindow(hwnd);
		}

		unsafe public override void ShowOSD(HBITMAP__* hbitmap)
		{
			KeepOSD(hbitmap);
		}

		public override void HideOSD()
		{
			osd = null;
		}

		public override Bitmap CaptureFrame()
		{
			return BlankFrame();
		}

		unsafe public override void CaptureFrame(char* pszFilename)
		{
			SaveFrame(pszFilename);
		}

		public override void ToggleAspectRatio()
		{
			autoAspectRatio = !autoAspectRatio;
		}

		public override void SetAspectRatio(string aspectRatioName)
		{
			autoAspectRatio = aspectRatioName != "Fill";
		}

		public override string GetAspectRatioName()
		{
			return autoAspectRatio ? "Auto" : "Fill";
		}
	}
}

internal class VideoRendererEVR : NativeMMS.VideoRendererStandIn
{
	unsafe public VideoRendererEVR(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal class VideoRendererOverlay : NativeMMS.VideoRendererStandIn
{
	unsafe public VideoRendererOverlay(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal class VideoRendererVMR7 : NativeMMS.VideoRendererStandIn
{
	unsafe public VideoRendererVMR7(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal partial class VideoRendererVMR9
{
	unsafe public override void AddRendererToGraph(HWND__* hwnd)
	{
		KeepWindow(hwnd);
	}

	unsafe public override void SwitchHWND(HWND__* hwnd)
	{
		KeepWindow(hwnd);
	}

	unsafe public override void ShowOSD(HBITMAP__* hbitmap)
	{
		KeepOSD(hbitmap);
	}

	public override void HideOSD()
	{
		osd = null;
	}

	public override Bitmap CaptureFrame()
	{
		return BlankFrame();
	}

	unsafe public override void CaptureFrame(char* pszFilename)
	{
		SaveFrame(pszFilename);
	}

	public override void SetAspectRatio(string aspectRatioName)
	{
		autoAspectRatio = aspectRatioName != "Fill";
	}
}

internal class VideoRendererVMR9Custom : VideoRendererVMR9
{
	unsafe public VideoRendererVMR9Custom(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}
