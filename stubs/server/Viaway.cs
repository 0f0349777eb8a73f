// Stand-in web server: the Viaway guide service that ViawayHelper calls (GET viaway/lineups?zip=,
// viaway/channels?lineup=, viaway/listings?station=&start=&end= with Unix times), answered in XML from the
// providers, stations and airings of data/guide.xml. Any user name is accepted.
using System;
using System.Globalization;
using System.Xml;

namespace StandInServer
{
	class Viaway : Service
	{
		const string Path = "/viaway/";

		public override string[] Prefixes { get { return new[] { Path }; } }

		public override void Answer(Request r)
		{
			switch (r.Path.Substring(Path.Length))
			{
				case "lineups":
					r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
					{
						w.WriteStartElement("lineups");
						foreach (Provider p in Guide.ProvidersOfZip(r["zip"]))
						{
							w.WriteStartElement("lineup");
							w.WriteAttributeString("id", p.Id);
							w.WriteAttributeString("name", p.Name);
							w.WriteAttributeString("place", p.City);
							w.WriteAttributeString("type", p.Type);
							w.WriteEndElement();
						}
					}));
					break;
				case "channels":
					Provider provider = Guide.FindProvider(r["lineup"]);
					if (provider == null)
					{
						r.Reply("text/plain", "Unknown lineup " + r["lineup"], 404);
						return;
					}
					r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
					{
						w.WriteStartElement("channels");
						foreach (Channel c in provider.Channels)
						{
							w.WriteStartElement("channel");
							w.WriteAttributeString("number", c.Number);
							w.WriteAttributeString("station", c.Station.Id.ToString());
							w.WriteAttributeString("name", c.Station.Name);
							w.WriteEndElement();
						}
					}));
					break;
				case "listings":
					Station station = Guide.FindStation(r["station"]);
					long start, end;
					if (station == null || !long.TryParse(r["start"], out start) || !long.TryParse(r["end"], out end))
					{
						r.Reply("text/plain", "Expected a known station and Unix start and end times", 400);
						return;
					}
					DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
					r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
					{
						w.WriteStartElement("listings");
						w.WriteAttributeString("station", station.Id.ToString());
						foreach (Airing a in Guide.Airings(station, epoch.AddSeconds(start), epoch.AddSeconds(end), true))
						{
							w.WriteStartElement("program");
							w.WriteAttributeString("start", ((long)(a.Start - epoch).TotalSeconds).ToString(CultureInfo.InvariantCulture));
							w.WriteAttributeString("end", ((long)(a.End - epoch).TotalSeconds).ToString(CultureInfo.InvariantCulture));
							w.WriteAttributeString("title", a.Show.Title);
							w.WriteAttributeString("episode", a.EpisodeTitle);
							w.WriteAttributeString("genre", a.Show.Genre);
							w.WriteString(a.Show.Description);
							w.WriteEndElement();
						}
					}));
					break;
				default:
					r.Reply("text/plain", "Not found", 404);
					break;
			}
		}
	}
}
