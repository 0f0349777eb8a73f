// Stand-in for the other half of NativeMMS's PlaybackLiveTV, the playback of a live channel; no
// caller needs a member of it yet (the live TV controller is still to be written).

namespace NativeMMS
{
	public partial class PlaybackLiveTV
	{
	}
}
