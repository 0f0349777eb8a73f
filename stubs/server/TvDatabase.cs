// Stand-in web server: the TV database API that MetaData/ArtworkTheTVDB.cs calls: api/GetSeries.php?seriesname=
// (the series whose name holds it) and api/<key>/series/<id>/all/en.xml (the series record with its poster
// and fanart paths under banners/, which Images serves). Any key is accepted.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace StandInServer
{
	class TvDatabase : Service
	{
		public override string[] Prefixes { get { return new[] { "/api/" }; } }

		public override void Answer(Request r)
		{
			Match record = Regex.Match(r.Path, "^/api/[^/]+/series/([^/]+)/all/[a-z]+\\.xml$");
			if (r.Path == "/api/GetSeries.php")
			{
				string name = r["seriesname"];
				Reply(r, Guide.Shows.Where(s => s.IsSeries && name != "" && s.Title.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).ToArray(), false);
			}
			else if (record.Success && Guide.Shows.Any(s => s.IsSeries && s.Id == record.Groups[1].Value))
			{
				Reply(r, new[] { Guide.FindShow(record.Groups[1].Value) }, true);
			}
			else
			{
				r.Reply("text/html", "Not found", 404);
			}
		}

		static void Reply(Request r, Show[] series, bool full)
		{
			r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
			{
				w.WriteStartElement("Data");
				foreach (Show s in series)
				{
					w.WriteStartElement("Series");
					w.WriteElementString(full ? "id" : "seriesid", s.Id);
					w.WriteElementString("language", "en");
					w.WriteElementString("SeriesName", s.Title);
					w.WriteElementString("Overview", s.Description);
					if (full)
					{
						w.WriteElementString("Genre", "|" + s.Genre + "|");
						w.WriteElementString("poster", "posters/" + s.Id + "-1.jpg");
						w.WriteElementString("fanart", "fanart/original/" + s.Id + "-1.jpg");
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}));
		}
	}
}
