/*
 * Network-stream playback type on PlaybackBase that adds no members here.
 */
using MivoLin.Core;

namespace NativeMMS
{
	public class PlaybackNetStream : PlaybackBase
	{
		public PlaybackNetStream()
		{
		}
	}
}
