// Stand-in for NativeMMS's TV service thread, which runs the TV server; temporary: signatures only.
using System;

namespace NativeMMS
{
	public class TVServiceThread
	{
		public void Stop2()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}
