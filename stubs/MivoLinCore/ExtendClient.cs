// Stand-in for the client of the Extend streaming server, a separate product that is not here.
// It is compiled into MivoLinCore.dll. With no Extend server to ask, its channel list is empty.
using System.Collections.Generic;

namespace MivoLin.Core
{
	public static class ExtendClient
	{
		public static List<Channel> GetAllChannels(ChannelSuite channelSuite)
		{
			return new List<Channel>();
		}
	}
}
