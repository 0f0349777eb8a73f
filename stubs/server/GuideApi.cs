// Stand-in web server: the guide's XML API that GraceNoteHelper.DoQuery posts to (webapi/xml/1.0/):
// <QUERIES><AUTH><CLIENT/><USER/></AUTH><QUERY CMD=".."/></QUERIES>, answered with
// <RESPONSES><RESPONSE STATUS="OK|NO_MATCH|ERROR">. REGISTER hands out a user id to any client id; the
// other commands need a user id. TVGRIDBATCH_UPDATE names the gzip file of a region's week, served here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml;

namespace StandInServer
{
	class GuideApi : Service
	{
		const string BatchPath = "/webapi/batch/";
		static int users;

		public override string[] Prefixes { get { return new[] { "/webapi/" }; } }

		public override void Answer(Request r)
		{
			if (r.Path.StartsWith(BatchPath) && r.Path.EndsWith(".xml.gz"))
			{
				Batch(r, r.Path.Substring(BatchPath.Length, r.Path.Length - BatchPath.Length - 7));
				return;
			}
			XmlDocument queries = new XmlDocument();
			queries.XmlResolver = null;
			try
			{
				queries.LoadXml(r.Body);
			}
			catch (XmlException)
			{
				r.Reply("text/plain", "Expected <QUERIES>", 400);
				return;
			}
			XmlElement query = (XmlElement)queries.SelectSingleNode("/QUERIES/QUERY");
			XmlDocument doc = new XmlDocument();
			XmlElement response = Add(Add(doc, "RESPONSES"), "RESPONSE");
			string status = "ERROR";
			if (query == null)
			{
				Add(response, "MESSAGE", "No QUERY");
			}
			else if (query.GetAttribute("CMD") == "REGISTER")
			{
				// Any non-empty CLIENT gets a fresh user id here, while the real guide service
				// rejects client ids it does not know.
				if (Text(query, "CLIENT") != "")
				{
					Add(response, "USER", "user-" + Interlocked.Increment(ref users) + "-" + DateTime.UtcNow.Ticks);
					status = "OK";
				}
			}
			else if (Text(queries, "/QUERIES/AUTH/USER") == "")
			{
				Add(response, "MESSAGE", "Invalid user");
			}
			else
			{
				Run(r, query, response);
				status = response.HasChildNodes ? "OK" : "NO_MATCH";
			}
			response.SetAttribute("STATUS", status);
			r.Reply("text/xml; charset=utf-8", Request.Xml(w => doc.WriteTo(w)));
		}

		static void Run(Request r, XmlElement query, XmlElement response)
		{
			string id = Text(query, "GN_ID");
			switch (query.GetAttribute("CMD") + ":" + Text(query, "MODE"))
			{
				case "TVPROVIDER_LOOKUP:":
					foreach (Provider p in Guide.ProvidersOfZip(Text(query, "POSTALCODE")))
					{
						XmlElement provider = Add(response, "TVPROVIDER");
						Add(provider, "GN_ID", p.Id);
						Add(provider, "NAME", p.Name);
						Add(provider, "PLACE", p.City);
						Add(provider, "PROVIDERTYPE", p.Type);
					}
					break;
				case "TVCHANNEL_LOOKUP:TVPROVIDER":
					Provider lineup = Guide.FindProvider(id);
					foreach (Channel c in lineup == null ? new List<Channel>() : lineup.Channels)
					{
						Add(AddStation(r, response, c.Station), "CHANNEL_NUM", c.Number);
					}
					break;
				case "TVCHANNEL_LOOKUP:DVBIDS":
					XmlElement dvb = (XmlElement)query.SelectSingleNode("DVBIDS");
					foreach (Station s in Guide.Stations.Where(s => s.DvbType != "" && s.DvbType == dvb.GetAttribute("TYPE")
						&& s.Onid.ToString() == Text(dvb, "ONID") && s.Tsid.ToString() == Text(dvb, "TSID") && s.Sid.ToString() == Text(dvb, "SID")))
					{
						AddStation(r, response, s);
					}
					break;
				case "TVPROGRAM_FETCH:":
					Show show = Guide.FindShow(id.Split('-')[0]);
					if (show != null && (show.IsSeries ? id.Split('-').Length == 3 : id == show.Id))
					{
						XmlElement program = AddProgram(r, response, show, id, show.IsSeries ? "Episode " + id.Split('-')[2] : "");
						if (show.IsSeries)
						{
							Add(Add(program, "SERIES"), "GN_ID", "SR" + show.Id);
						}
					}
					break;
				case "SERIES_FETCH:":
					Show series = Guide.Shows.FirstOrDefault(s => s.IsSeries && "SR" + s.Id == id);
					if (series != null)
					{
						XmlElement element = Add(response, "SERIES");
						Add(element, "GN_ID", id);
						Add(element, "TITLE", series.Title);
						Add(element, "SYNOPSIS", series.Description);
						AddImage(r, element, series);
					}
					break;
				case "TVGRID_LOOKUP:":
					List<Station> stations = query.SelectNodes("TVCHANNEL/GN_ID").Cast<XmlNode>().Select(n => Guide.FindStation(n.InnerText)).Where(s => s != null).ToList();
					DateTime from = DateTime.ParseExact(Text(query, "DATE[@TYPE='START']"), "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
					DateTime to = DateTime.ParseExact(Text(query, "DATE[@TYPE='END']"), "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
					if (stations.Count > 0)
					{
						Grid(r, Add(response, "TVGRID"), stations, from, to);
					}
					break;
				case "TVGRIDBATCH_UPDATE:":
					string region = Text(query, "STATE_INFO/STATE_TYPE").Replace("TVLISTINGS_REGION-", "");
					if (Guide.Stations.Any(s => s.Region == region))
					{
						XmlElement update = Add(response, "UPDATE_INFO");
						Add(update, "UPDATE_INST", "FULL");
						Add(update, "URL", r.BaseUrl + BatchPath + region + ".xml.gz");
					}
					break;
			}
		}

		/// <summary>The week from today (UTC) of a region's stations, as a gzipped TVGRID.</summary>
		static void Batch(Request r, string region)
		{
			List<Station> stations = Guide.Stations.Where(s => s.Region == region).ToList();
			if (stations.Count == 0)
			{
				r.Reply("text/plain", "No region " + region, 404);
				return;
			}
			XmlDocument doc = new XmlDocument();
			Grid(r, Add(Add(doc, "TVGRIDBATCH"), "TVGRID"), stations, DateTime.UtcNow.Date, DateTime.UtcNow.Date.AddDays(7));
			MemoryStream packed = new MemoryStream();
			using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress))
			{
				byte[] xml = Request.Xml(w => doc.WriteTo(w));
				zip.Write(xml, 0, xml.Length);
			}
			r.Reply("application/x-gzip", packed.ToArray());
		}

		/// <summary>Each programme once (its GN_ID first), then the airings.</summary>
		static void Grid(Request r, XmlElement grid, List<Station> stations, DateTime from, DateTime to)
		{
			List<Airing> airings = stations.SelectMany(s => Guide.Airings(s, from, to, true)).ToList();
			foreach (Airing a in airings.GroupBy(a => a.ProgramId).Select(g => g.First()))
			{
				AddProgram(r, grid, a.Show, a.ProgramId, a.EpisodeTitle);
			}
			foreach (Airing a in airings)
			{
				XmlElement airing = Add(grid, "TVAIRING");
				airing.SetAttribute("TVPROGRAM_GN_ID", a.ProgramId);
				airing.SetAttribute("TVCHANNEL_GN_ID", a.Station.Id.ToString());
				airing.SetAttribute("START", a.Start.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
				airing.SetAttribute("END", a.End.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
			}
		}

		static XmlElement AddProgram(Request r, XmlElement parent, Show show, string id, string subtitle)
		{
			XmlElement program = Add(parent, "TVPROGRAM");
			Add(program, "GN_ID", id);
			Add(program, "TITLE", show.Title);
			if (subtitle != "")
			{
				Add(program, "TITLE_SUB", subtitle);
			}
			Add(program, "SYNOPSIS", show.Description);
			Add(program, "RANK", show.Rank.ToString());
			Add(program, "GROUPREF", show.Id);
			Add(program, "IPGCATEGORY_L1", show.Genre);
			if (!show.IsSeries)
			{
				AddImage(r, program, show);
			}
			return program;
		}

		static XmlElement AddStation(Request r, XmlElement parent, Station s)
		{
			XmlElement channel = Add(parent, "TVCHANNEL");
			Add(channel, "GN_ID", s.Id.ToString());
			Add(channel, "NAME", s.Name);
			Add(channel, "URL", r.BaseUrl + "/images/icon/" + s.Id + ".png");
			return channel;
		}

		static void AddImage(Request r, XmlElement parent, Show show)
		{
			XmlElement url = Add(parent, "URL", r.BaseUrl + "/images/show/" + show.Id + ".png");
			url.SetAttribute("SIZE", "MEDIUM");
			url.SetAttribute("WIDTH", "240");
			url.SetAttribute("HEIGHT", "360");
		}

		static XmlElement Add(XmlNode parent, string name, string text = null)
		{
			XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
			XmlElement element = doc.CreateElement(name);
			if (text != null)
			{
				element.InnerText = text;
			}
			parent.AppendChild(element);
			return element;
		}

		static string Text(XmlNode node, string xpath)
		{
			XmlNode found = node.SelectSingleNode(xpath);
			return found == null ? "" : found.InnerText.Trim();
		}
	}
}
