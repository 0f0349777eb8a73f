// Stand-in web server: the guide's JSON listings service that GraceNoteHelper.GetListingsForStations and
// GetListingsForStation call: POST epg.svc?region=..[&start=..&end=..] with [{"GN_Ids":"id,id"}]; the
// answer is one object per airing of those stations in the window (without one: the next day, in the
// other time format that the single-station caller reads).
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
	class GuideListings : Service
	{
		public override string[] Prefixes { get { return new[] { "/epg.svc" }; } }

		public override void Answer(Request r)
		{
			JArray request;
			try
			{
				request = JArray.Parse(r.Body);
			}
			catch (Exception)
			{
				r.Reply("text/plain", "Expected [{\"GN_Ids\":\"id,...\"}]", 400);
				return;
			}
			bool ranged = r["start"] != "";
			DateTime from = ranged ? DateTime.ParseExact(r["start"], "s", CultureInfo.InvariantCulture) : DateTime.UtcNow;
			DateTime to = ranged ? DateTime.ParseExact(r["end"], "s", CultureInfo.InvariantCulture) : from.AddDays(1);
			string format = ranged ? "yyyy-MM-dd HH:mm:ss" : "M/d/yyyy h:mm:ss tt";

			JArray answer = new JArray();
			foreach (string id in request.SelectMany(o => ((string)o["GN_Ids"] ?? "").Split(',')))
			{
				Station station = Guide.FindStation(id);
				if (station == null)
				{
					continue;
				}
				foreach (Airing a in Guide.Airings(station, from, to, true))
				{
					answer.Add(new JObject
					{
						{ "ChannelId", id.Trim() },
						{ "ProgramId", a.ProgramId },
						{ "Title", a.Show.Title },
						{ "SubTitle", a.EpisodeTitle },
						{ "LongDescription", a.Show.Description },
						{ "Rank", a.Show.Rank.ToString() },
						{ "ImageUrl", r.BaseUrl + "/images/show/" + a.Show.Id + ".png" },
						{ "IPCatagories", a.Show.Genre },
						{ "Season", a.Show.IsSeries ? a.Season.ToString() : "" },
						{ "Episode", a.Show.IsSeries ? a.Episode.ToString() : "" },
						{ "StartTime", a.Start.ToString(format, CultureInfo.InvariantCulture) },
						{ "EndTime", a.End.ToString(format, CultureInfo.InvariantCulture) },
					});
				}
			}
			r.Reply("application/json", answer.ToString(Newtonsoft.Json.Formatting.None));
		}
	}
}
