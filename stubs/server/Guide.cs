// Stand-in web server: the listings that every guide service of the server answers from (data/guide.xml):
// shows, stations with the shows they rotate, and the providers that carry the stations in each zip code.
// The airings are computed for whatever time a request asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace StandInServer
{
	class Show
	{
		public string Id, Title, Kind, Genre, Description;
		public int Minutes, Rank;
		public bool IsSeries { get { return Kind == "series"; } }
	}

	class Station
	{
		public int Id, Rf, Major, Minor, Onid, Tsid, Sid;
		public string Call, Name, Network, Region, DvbType;
		public List<Show> Shows = new List<Show>();
	}

	/// <summary>A station in a provider's lineup, under the provider's channel number.</summary>
	class Channel
	{
		public Station Station;
		public string Number;
	}

	class Provider
	{
		public string Id, Type, Name, City;
		public string[] Zips;
		public List<Channel> Channels = new List<Channel>();
	}

	class Airing
	{
		public Station Station;
		public Show Show;
		public DateTime Start, End;
		public int Season, Episode;
		public bool Repeat;

		/// <summary>One id per programme: a series' episode, or the show itself.</summary>
		public string ProgramId { get { return Show.IsSeries ? Show.Id + "-" + Season + "-" + Episode : Show.Id; } }
		public string EpisodeTitle { get { return Show.IsSeries ? "Episode " + Episode : ""; } }
	}

	static class Guide
	{
		public static List<Show> Shows = new List<Show>();
		public static List<Station> Stations = new List<Station>();
		public static List<Provider> Providers = new List<Provider>();

		public static void Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement e in doc.SelectNodes("/guide/show"))
			{
				Shows.Add(new Show
				{
					Id = e.GetAttribute("id"), Title = e.GetAttribute("title"), Kind = e.GetAttribute("kind"),
					Genre = e.GetAttribute("genre"), Description = e.GetAttribute("description"),
					Minutes = int.Parse(e.GetAttribute("minutes")), Rank = int.Parse(e.GetAttribute("rank")),
				});
			}
			foreach (XmlElement e in doc.SelectNodes("/guide/station"))
			{
				Station station = new Station
				{
					Id = Number(e, "id"), Call = e.GetAttribute("call"), Name = e.GetAttribute("name"),
					Network = e.GetAttribute("network"), Region = e.GetAttribute("region"), Rf = Number(e, "rf"),
					Major = Number(e, "major"), Minor = Number(e, "minor"), DvbType = e.GetAttribute("dvb"),
					Onid = Number(e, "onid"), Tsid = Number(e, "tsid"), Sid = Number(e, "sid"),
				};
				foreach (string id in e.GetAttribute("shows").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					station.Shows.Add(FindShow(id));
				}
				Stations.Add(station);
			}
			foreach (XmlElement e in doc.SelectNodes("/guide/provider"))
			{
				Provider provider = new Provider
				{
					Id = e.GetAttribute("id"), Type = e.GetAttribute("type"), Name = e.GetAttribute("name"),
					City = e.GetAttribute("city"), Zips = e.GetAttribute("zips").Split(' '),
				};
				foreach (XmlElement c in e.SelectNodes("channel"))
				{
					provider.Channels.Add(new Channel { Station = FindStation(c.GetAttribute("station")), Number = c.GetAttribute("number") });
				}
				Providers.Add(provider);
			}
		}

		static int Number(XmlElement e, string name)
		{
			return e.HasAttribute(name) ? int.Parse(e.GetAttribute(name)) : 0;
		}

		public static List<Provider> ProvidersOfZip(string zip)
		{
			return Providers.Where(p => p.Zips.Contains(zip.Trim())).ToList();
		}

		public static Provider FindProvider(string id)
		{
			return Providers.FirstOrDefault(p => p.Id == id);
		}

		public static Station FindStation(string id)
		{
			return Stations.FirstOrDefault(s => s.Id.ToString() == id.Trim());
		}

		public static Show FindShow(string id)
		{
			return Shows.FirstOrDefault(s => s.Id == id);
		}

		/// <summary>
		/// The airings of a station that start in [from, to), or with <paramref name="overlapping"/> all that
		/// are on at some time in it. Each UTC day is filled from midnight with the station's shows in turn,
		/// from a show that moves on by one a day; the last airing ends at midnight. A series airs the
		/// day's episode, and a show seen again that day is a repeat.
		/// </summary>
		public static List<Airing> Airings(Station station, DateTime from, DateTime to, bool overlapping)
		{
			List<Airing> airings = new List<Airing>();
			for (DateTime day = from.Date; day < to && station.Shows.Count > 0; day = day.AddDays(1))
			{
				int dayNumber = (int)(day - new DateTime(2000, 1, 1)).TotalDays;
				List<Show> seen = new List<Show>();
				DateTime start = day;
				for (int slot = 0; start < day.AddDays(1); slot++)
				{
					Show show = station.Shows[(dayNumber + station.Id + slot) % station.Shows.Count];
					DateTime end = start.AddMinutes(show.Minutes);
					if (end > day.AddDays(1))
					{
						end = day.AddDays(1);
					}
					if (overlapping ? start < to && end > from : start >= from && start < to)
					{
						airings.Add(new Airing
						{
							Station = station, Show = show, Start = start, End = end, Repeat = seen.Contains(show),
							Season = 1 + dayNumber / 20 % 9, Episode = 1 + dayNumber % 20,
						});
					}
					seen.Add(show);
					start = end;
				}
			}
			return airings;
		}
	}
}
