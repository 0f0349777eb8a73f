// Stand-in for the other half of NativeMMS's VideoRenderer and its DirectShow renderers (EVR,
// Overlay, VMR7, custom VMR9); temporary: signatures only.
using System;

namespace NativeMMS
{
	public partial class VideoRenderer
	{
		public virtual void UpdateVideoWindowPosition()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public virtual void ShowVideo()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}

internal class VideoRendererEVR : NativeMMS.VideoRenderer
{
	unsafe public VideoRendererEVR(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal class VideoRendererOverlay : NativeMMS.VideoRenderer
{
	unsafe public VideoRendererOverlay(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal class VideoRendererVMR7 : NativeMMS.VideoRenderer
{
	unsafe public VideoRendererVMR7(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}

internal class VideoRendererVMR9Custom : VideoRendererVMR9
{
	unsafe public VideoRendererVMR9Custom(IGraphBuilder* pGB)
		: base(pGB)
	{
	}
}
