// Stand-in for the NetworkStreaming library's native structs: the shared-memory ring header of the
// RTP push source and the push source's interface, only reached through pointers.

namespace NetworkStreaming
{
	public struct SHARED_IP
	{
		public uint dwRp;
		public uint dwWp;
		public uint dwSize;
	}

	public struct IPushRTPSrc
	{
	}
}
