using System;

namespace MivoLin.Core
{
	/// <summary>
	/// One programme-guide event (a row of privitiaServiceEvents, or an event the tuner received).
	/// </summary>
	public class EPGEvent
	{
		public int tsid;
		public int onid;
		public int sid;
		public int eventID;
		public int channelID;
		public DateTime startTime;
		public DateTime endTime;
		public string name;
		public string description;
		public string subtitle;
		public int rank;
		public string gnID;
		public string groupID;
		public string genre1;
		public string genre2;
		public string artworkURL;
		public int season;
		public int episode;
	}
}
