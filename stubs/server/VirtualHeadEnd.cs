// Stand-in web server: the guide of the virtual head-end that VirtualHeadEndHelperForm reads for a DLNA tuner
// board (GET headend/guide?device=<serial>&channel=<station>&start=&end=, ISO UTC times): the airings of that
// station from data/guide.xml as JSON. Any device serial is accepted.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
	class VirtualHeadEnd : Service
	{
		public override string[] Prefixes { get { return new[] { "/headend/guide" }; } }

		public override void Answer(Request r)
		{
			Station station = Guide.FindStation(r["channel"]);
			DateTime from, to;
			if (station == null || r["device"] == ""
				|| !DateTime.TryParse(r["start"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out from)
				|| !DateTime.TryParse(r["end"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out to))
			{
				r.Reply("application/json", "{\"error\":\"Expected a device, a known channel and start and end times\"}", 400);
				return;
			}
			JArray programs = new JArray();
			foreach (Airing a in Guide.Airings(station, from, to, true))
			{
				programs.Add(new JObject
				{
					{ "start", a.Start.ToString("s", CultureInfo.InvariantCulture) + "Z" },
					{ "stop", a.End.ToString("s", CultureInfo.InvariantCulture) + "Z" },
					{ "title", a.Show.Title },
					{ "subtitle", a.EpisodeTitle },
					{ "description", a.Show.Description },
					{ "genre", a.Show.Genre },
				});
			}
			r.Reply("application/json", new JObject { { "channel", station.Id.ToString() }, { "programs", programs } }.ToString(Newtonsoft.Json.Formatting.None));
		}
	}
}
