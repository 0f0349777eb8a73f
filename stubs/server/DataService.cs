// Stand-in web server: the listings data service that the wsdl client MivoLin/src/DataService.cs
// calls (HTTP GET {Url}/{Method}?{parameters}, answered in text/xml with the returned class as root element),
// and the raw RequestProgramData2 request that EPGManager builds for the same service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace StandInServer
{
	/// <summary>
	/// Answers each method named after the service path from the shared Guide data, writing an XML
	/// collection whose ErrorCode is 0 on success, 1 when a zip has no providers, 2 for an unknown
	/// provider in a lineup, and 3 for bad days or start time or an unknown provider in program
	/// data. Provider ids beginning G_ stand for a zip's broadcast providers. A lineup lists each
	/// station once, on its RF channel for broadcast providers and on the parsed channel number
	/// otherwise. Program data holds one block a day, with each programme once and schedule times
	/// in minutes after that day's BaseTime.
	/// </summary>
	class DataService : Service
	{
		const string Path = "/dataservice.asmx/";
		const string Ns = "http://www.titantv.com/services/dataservice";

		public override string[] Prefixes { get { return new[] { Path }; } }

		public override void Answer(Request r)
		{
			switch (r.Path.Substring(Path.Length))
			{
				case "RegisterUserZip":
				case "RegisterUserAddress":
					ProviderCollection(r, Guide.ProvidersOfZip(r["Zip"]));
					break;
				case "RequestProvidersZip":
					ProviderCollection(r, Guide.ProvidersOfZip(r["Zip"]));
					break;
				case "RequestLineupData":
				case "RequestLineupData2":
					StationCollection(r, FindProviders(r));
					break;
				case "RequestProgramData":
				case "RequestProgramData2":
					ProgramDataCollection(r, FindProviders(r));
					break;
				default:
					r.Reply("text/plain", "Request format is unrecognized: " + r.Path, 500);
					break;
			}
		}

		/// <summary>
		/// The providers a request names: "G_zip" is the broadcast lineup of that zip code; an id the data
		/// doesn't hold names none.
		/// </summary>
		static List<Provider> FindProviders(Request r)
		{
			string id = r["ProviderId"];
			if (id.StartsWith("G_"))
			{
				return Guide.ProvidersOfZip(id.Substring(2)).Where(p => p.Type == "broadcast").ToList();
			}
			Provider provider = Guide.FindProvider(id);
			return provider == null ? new List<Provider>() : new List<Provider> { provider };
		}

		/// <summary>The stations of the providers, once each, with the channel each one is tuned on.</summary>
		static List<KeyValuePair<Station, int>> Lineup(List<Provider> providers)
		{
			List<KeyValuePair<Station, int>> lineup = new List<KeyValuePair<Station, int>>();
			foreach (Provider provider in providers)
			{
				foreach (Channel channel in provider.Channels)
				{
					if (!lineup.Any(s => s.Key == channel.Station))
					{
						int rf = provider.Type == "broadcast" ? channel.Station.Rf : int.Parse(channel.Number);
						lineup.Add(new KeyValuePair<Station, int>(channel.Station, rf));
					}
				}
			}
			return lineup;
		}

		static void Start(XmlWriter w, string root, int errorCode, string error)
		{
			w.WriteStartElement(root, Ns);
			w.WriteElementString("ErrorCode", errorCode.ToString());
			if (error != null)
			{
				w.WriteElementString("ErrorDescription", error);
			}
		}

		static void ProviderCollection(Request r, List<Provider> providers)
		{
			r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
			{
				Start(w, "ProviderCollection", providers.Count == 0 ? 1 : 0, providers.Count == 0 ? "No providers for zip code " + r["Zip"] : null);
				foreach (Provider p in providers)
				{
					w.WriteStartElement("Provider");
					w.WriteElementString("ProviderId", p.Id);
					w.WriteElementString("ServiceType", p.Type);
					w.WriteElementString("Description", p.Name);
					w.WriteElementString("City", p.City);
					w.WriteEndElement();
				}
			}));
		}

		static void Stations(XmlWriter w, List<KeyValuePair<Station, int>> lineup)
		{
			w.WriteStartElement("Stations");
			foreach (KeyValuePair<Station, int> s in lineup)
			{
				w.WriteStartElement("Station");
				w.WriteElementString("station_id", s.Key.Id.ToString());
				w.WriteElementString("call_sign", s.Key.Call);
				w.WriteElementString("rf_channel", s.Value.ToString());
				w.WriteElementString("network", s.Key.Network);
				w.WriteElementString("psip_major", s.Key.Major.ToString());
				w.WriteElementString("psip_minor", s.Key.Minor.ToString());
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}

		static void StationCollection(Request r, List<Provider> providers)
		{
			List<KeyValuePair<Station, int>> lineup = Lineup(providers);
			r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
			{
				Start(w, "StationCollection", providers.Count == 0 ? 2 : 0, providers.Count == 0 ? "Unknown provider " + r["ProviderId"] : null);
				w.WriteElementString("StationCount", lineup.Count.ToString());
				Stations(w, lineup);
			}));
		}

		/// <summary>
		/// One ProgramData a requested day, from UTCStartTime (RequestProgramData: from today, UTC): the
		/// programmes and the schedules that start that day, in minutes after the day's BaseTime.
		/// </summary>
		static void ProgramDataCollection(Request r, List<Provider> providers)
		{
			DateTime from = DateTime.UtcNow.Date;
			int days;
			bool valid = int.TryParse(r["DaysRequested"], out days) && days > 0 && days <= 14
				&& (r["UTCStartTime"] == "" || DateTime.TryParseExact(r["UTCStartTime"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from));
			List<KeyValuePair<Station, int>> lineup = Lineup(providers);
			r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
			{
				string error = !valid ? "Bad DaysRequested or UTCStartTime" : providers.Count == 0 ? "Unknown provider " + r["ProviderId"] : null;
				Start(w, "ProgramDataCollection", error == null ? 0 : 3, error);
				for (int day = 0; error == null && day < days; day++)
				{
					DateTime baseTime = from.AddDays(day);
					List<Airing> airings = lineup.SelectMany(s => Guide.Airings(s.Key, baseTime, baseTime.AddDays(1), false)).ToList();
					List<Airing> programs = airings.GroupBy(a => a.ProgramId).Select(g => g.First()).ToList();
					w.WriteStartElement("ProgramData");
					w.WriteElementString("BaseTime", baseTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
					w.WriteElementString("ProviderId", r["ProviderId"]);
					w.WriteElementString("StationCount", lineup.Count.ToString());
					w.WriteElementString("ScheduleCount", airings.Count.ToString());
					w.WriteElementString("ProgramCount", programs.Count.ToString());
					Stations(w, lineup);
					w.WriteStartElement("Programs");
					foreach (Airing a in programs)
					{
						w.WriteStartElement("Program");
						w.WriteElementString("program_id", a.ProgramId);
						w.WriteElementString("run_time", a.Show.Minutes.ToString());
						w.WriteElementString("title", a.Show.Title);
						if (a.Show.IsSeries)
						{
							w.WriteElementString("episode_title", a.EpisodeTitle);
							w.WriteElementString("episode_id", a.Season + "x" + a.Episode);
						}
						w.WriteElementString("is_episodic", a.Show.IsSeries ? "Y" : "N");
						w.WriteElementString("description", a.Show.Description);
						w.WriteElementString("genre", a.Show.Genre);
						w.WriteElementString("show_type", a.Show.Kind);
						w.WriteElementString("language", "English");
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteStartElement("Schedules");
					foreach (Airing a in airings)
					{
						w.WriteStartElement("Schedule");
						w.WriteElementString("program_id", a.ProgramId);
						w.WriteElementString("station_id", a.Station.Id.ToString());
						w.WriteElementString("start_time", ((int)(a.Start - baseTime).TotalMinutes).ToString());
						w.WriteElementString("end_time", ((int)(a.End - baseTime).TotalMinutes).ToString());
						w.WriteElementString("repeat", a.Repeat ? "Y" : "N");
						w.WriteElementString("cc", "Y");
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteEndElement();
				}
			}));
		}
	}
}
