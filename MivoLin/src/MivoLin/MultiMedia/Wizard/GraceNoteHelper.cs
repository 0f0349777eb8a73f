/*
 * Talks to a remote TV listing service to do several jobs: find TV providers by postal code, map
 * local channels to the service's station IDs, fetch channel line-ups, program descriptions,
 * artwork and guide data, and store the results through the Channel and EPGManager types. Most
 * lookups build an XML QUERY fragment and pass it to DoQuery, which wraps it in an authenticated
 * QUERIES envelope, POSTs it and returns the raw reply text. Callers treat a reply containing
 * STATUS="OK" as success and read it with XPath. The user ID used for authentication is resolved
 * inside DoQuery, by decrypting a stored setting or by registering with the service, and is kept
 * in a static field shared by all calls. Listings come from a separate JSON endpoint or from a
 * bulk gzipped XML file, and channel icons and artwork are cached as PNG files under the data
 * directory; most methods swallow exceptions and return an empty or null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Linq;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using MivoLin.Core;


namespace MivoLin.MultiMedia.Wizard
{
	/// <summary>
	/// Process-wide singleton: the only instance is created by the static initializer and handed
	/// out by GetInstance, so the cached user ID and the lock taken in DoQuery are shared by every
	/// caller.
	/// </summary>
	public class GraceNoteHelper
	{
		/// <summary>
		/// Created eagerly when the class is first used, which runs the private constructor at that
		/// point.
		/// </summary>
		private static GraceNoteHelper singleton = new GraceNoteHelper();
		/// <summary>
		/// Used as the passphrase from which MakeString and LookupString derive the key for the
		/// stored user ID, so changing the text that ends up in this field makes a previously
		/// stored ID unreadable and LookupString then yields the empty string.
		/// </summary>
		private static string connectionMessage = "Unable to connect to listing server!";
		/// <summary>
		/// Cached user ID for the service; while null, DoQuery tries to resolve it again, and once
		/// set it is reused by every later query in the process.
		/// </summary>
		private static string userID = null;
		private long ms;

		private GraceNoteHelper()
		{
			connectionMessage = connectionMessage = "Unable to connect to listing server.";
			// Turns off the Expect: 100-continue handshake for HTTP requests made through
			// ServicePointManager in this process, so POST bodies are sent at once instead of
			// after the server's interim reply.
			ServicePointManager.Expect100Continue = false;
		}

		public static GraceNoteHelper GetInstance()
		{
			return singleton;
		}

		/// <summary>
		/// Each TVPROVIDER element becomes one GraceNoteProvider. PLACE is optional and becomes the
		/// empty string when absent, while GN_ID, NAME and PROVIDERTYPE are required: a missing one
		/// throws, the catch swallows it, and the providers built before that element are still
		/// returned. A failed query, including a null reply from DoQuery that makes the Contains
		/// call throw, yields an empty list.
		/// </summary>
		public List<GraceNoteProvider> GetProviders(string zip)
		{
			List<GraceNoteProvider> providers = new List<GraceNoteProvider>();

			try
			{
				string request = "";
				request += " <QUERY CMD=\"TVPROVIDER_LOOKUP\">\r\n";
				request += "  <POSTALCODE>" + zip + "</POSTALCODE>\r\n";
				request += " </QUERY>\r\n";

				string result = DoQuery(request);

				if (result.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(result);

					foreach (XmlNode node in doc.SelectNodes("/RESPONSES/RESPONSE/TVPROVIDER"))
					{
						GraceNoteProvider provider = new GraceNoteProvider();
						provider.providerID = node.SelectSingleNode("GN_ID").InnerText;
						provider.providerName = node.SelectSingleNode("NAME").InnerText;
						if (node.SelectSingleNode("PLACE") == null)
						{
							provider.providerPlace = "";
						}
						else
						{
							provider.providerPlace = node.SelectSingleNode("PLACE").InnerText;
						}
						provider.providerType = node.SelectSingleNode("PROVIDERTYPE").InnerText;

						providers.Add(provider);
					}
				}
			}
			catch (Exception) { }

			return providers;
		}


		/// <summary>
		/// Saves a channel icon as "&lt;shortName&gt;.png" in the Channel Icons folder, downloading
		/// only when that file does not exist yet, so an icon is fetched at most once per name and
		/// never refreshed. Callers run it on a background task, and any download or write error is
		/// ignored.
		/// </summary>
		private void DownloadIcon(string shortName, string url)
		{
			try
			{
				string folder = SystemSettings.GetInstance().GetDataDirectory() + "Channel Icons\\";
				string file = folder+shortName+".png";

				// The name comes from channel data, so the combined path is checked first; a name
				// whose parent-directory segments resolve outside the folder is skipped without
				// writing anything.
				if (!IsInsideFolder(folder, file))
				{
					return;
				}

				if (!File.Exists(file))
				{
					byte[] bytes;

					using (WebClient client = new WebClient())
					{
						bytes = client.DownloadData(url);								
					}
					
					File.WriteAllBytes(file, bytes);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Resolves both paths to absolute form and checks that path starts with folder plus a
		/// trailing separator, compared ordinally without case. The added separator stops a sibling
		/// such as "Channel Icons2\a.png" from matching the folder "Channel Icons"; a null or empty
		/// folder means the current directory.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Does nothing unless the IEIT setting holds something other than "false", which is also
		/// its default. The "DVB-" prefix is removed from the source type, so "DVB-T" is sent as
		/// "T". A found ID is stored as "GN:&lt;id&gt;" in EpgSource and saved at once; with no
		/// match the channel is left untouched.
		/// </summary>
		public void AttemptGraceNoteMapping(Channel channel)
		{
			if (SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false") == "false")
			{
				return;
			}

			Logger.Debug("AttamptGraceNoteMapping(" + channel.PreferredName + ")");
			string id = GetInstance().GetGraceNoteStationID(channel.SourceType.Replace("DVB-",""), channel.PreferredName, channel.ONID, channel.TSID, channel.SID);
			if (id != null)
			{
				channel.EpgSource = "GN:" + id;
				channel.Save();
				Logger.Debug("mapping to: " + channel.EpgSource);
			}
			else
			{
				Logger.Debug("no mapping found");
			}
			Logger.Debug("AttamptGraceNoteMapping@exit");
		}

		/// <summary>
		/// Queries the channel by its DVB original network, transport stream and service IDs and
		/// returns the GN_ID of the first TVCHANNEL in the reply, or null on any failure. If the
		/// reply carries a URL, the icon is downloaded on a background task under preferredName, so
		/// this method can return before the icon file exists.
		/// </summary>
		public string GetGraceNoteStationID(string type, string preferredName, int onid, int tsid, int sid)
		{
			string result = null;
			try
			{
				string request = "";
				request += " <QUERY CMD=\"TVCHANNEL_LOOKUP\">\r\n";
				request += "  <MODE>DVBIDS</MODE>\r\n";
				request += "  <DVBIDS TYPE=\"" + type + "\">\r\n";
				request += "    <ONID>"+onid+"</ONID>\r\n";
				request += "    <TSID>" + tsid + "</TSID>\r\n";
				request += "    <SID>" + sid + "</SID>\r\n";
				request += "  </DVBIDS>\r\n";
				request += "  <OPTION>\r\n";
				request += "   <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "   <VALUE>IMAGE,COVERART,LINK,AV_WORK,AV_WORK_IMAGE,FULL_MEDIAGRAPHY</VALUE>\r\n";
				request += "  </OPTION>\r\n";
				request += " </QUERY>\r\n";
				      
				string answer = DoQuery(request);

				if (answer.Contains("STATUS=\"OK\""))
				{
					Logger.Debug("\r\n" + answer.Replace("\n", "\r\n"));
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(answer);
					// A missing GN_ID node throws here, and the catch returns null before any icon
					// download is started.
					result =doc.SelectSingleNode("/RESPONSES/RESPONSE/TVCHANNEL/GN_ID").InnerText;

					var node = doc.SelectSingleNode("/RESPONSES/RESPONSE/TVCHANNEL/URL");
					if (node != null)
					{
						string url = node.InnerText;
						Task.Factory.StartNew(() =>
						{
							DownloadIcon(preferredName, url);
						});
					}
				}
			}
			catch (Exception ) { }

			return result;
		}

		/// <summary>
		/// Maps each CHANNEL_NUM string in the provider's lineup to "GN:&lt;GN_ID&gt;", the same
		/// form stored in Channel.EpgSource. When a channel number repeats, the last entry seen
		/// wins. Icons are queued for channels that have a URL, keyed by channel name, and NAME is
		/// read only in that case. An exception part-way keeps the entries already added.
		/// </summary>
		public Dictionary<string, string> GetATSCMajorMinorMap(string providerID)
		{
			Dictionary<string, string> channelNumbers = new Dictionary<string, string>();

			try
			{
				string request = "";
				request += " <QUERY CMD=\"TVCHANNEL_LOOKUP\">\r\n";
				request += "  <MODE>TVPROVIDER</MODE>\r\n";
				request += "  <GN_ID>" + providerID + "</GN_ID>\r\n";
				request += "  <OPTION>\r\n";
				request += "   <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "   <VALUE>IMAGE</VALUE>\r\n";
				request += "  </OPTION>\r\n";
				request += " </QUERY>\r\n";

				string result = DoQuery(request);

				if (result.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(result);

					foreach (XmlNode node in doc.SelectNodes("/RESPONSES/RESPONSE/TVCHANNEL"))
					{
						string gnID = "GN:"+node.SelectSingleNode("GN_ID").InnerText;
						string channel_num = node.SelectSingleNode("CHANNEL_NUM").InnerText;
						channelNumbers[channel_num] = gnID;
						if (node.SelectSingleNode("URL") != null)
						{
							string preferredName = node.SelectSingleNode("NAME").InnerText;
							string url = node.SelectSingleNode("URL").InnerText;
							Task.Factory.StartNew(() =>
							{
								DownloadIcon(preferredName, url);
							});
						}
					}
				}
			}
			catch (Exception ) { }

			return channelNumbers;
		}

		/// <summary>
		/// Builds unsaved Channel objects from the provider's lineup, with EpgSource set to
		/// "GN:&lt;GN_ID&gt;". CHANNEL_NUM must parse as an integer; a value such as "7.1" throws,
		/// which ends the loop and returns only the channels built so far.
		/// </summary>
		public List<Channel> GetLineup(string providerID)
		{
			List<Channel> list = new List<Channel>();

			try
			{
				string request = "";
				request += " <QUERY CMD=\"TVCHANNEL_LOOKUP\">\r\n";
				request += "  <MODE>TVPROVIDER</MODE>\r\n";
				request += "  <GN_ID>" + providerID + "</GN_ID>\r\n";
				request += "  <OPTION>\r\n";
				request += "   <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "   <VALUE>IMAGE</VALUE>\r\n";
				request += "  </OPTION>\r\n";
				request += " </QUERY>\r\n";

				string result = DoQuery(request);

				if (result.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(result);

					foreach (XmlNode node in doc.SelectNodes("/RESPONSES/RESPONSE/TVCHANNEL"))
					{
						Channel channel = new Channel();
						channel.PreferredNumber = int.Parse(node.SelectSingleNode("CHANNEL_NUM").InnerText);
						channel.PreferredName = node.SelectSingleNode("NAME").InnerText;
						channel.EpgSource = "GN:" + node.SelectSingleNode("GN_ID").InnerText;
						channel.TSID = channel.PreferredNumber; // HACK: I'm overloading this
						if (node.SelectSingleNode("URL") != null)
						{
							string url = node.SelectSingleNode("URL").InnerText;
							// The lambda captures the channel created in this iteration, so each
							// task names its icon after its own channel.
							Task.Factory.StartNew(() =>
							{
								DownloadIcon(channel.PreferredName, url);
							});
						}
						list.Add(channel);
					}
				}
			}
			catch (Exception ) { }

			return list;
		}

		/// <summary>
		/// Returns the MD5 of input as 32 uppercase hex digits, two per hash byte. ASCII encoding
		/// turns every non-ASCII character into "?" before hashing, so inputs that differ only in
		/// such characters hash alike.
		/// </summary>
		private string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = MD5.Create();
			byte[] inputBytes = Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Fetches a series record and returns its URL with the image size appended, e.g.
		/// ".../img.jpg" with WIDTH 300 and HEIGHT 400 becomes
		/// ".../img.jpg?width=300&amp;height=400". Returns null when there is no URL or the query
		/// fails. If a size attribute is missing, the throw comes after url was assigned, so the
		/// bare URL is returned.
		/// </summary>
		private string GetArtworkURLForSeries(string seriesID)
		{
			string url = null;

			try
			{
				string request = "";
				request += " <QUERY CMD=\"SERIES_FETCH\">\r\n";
				request += "  <GN_ID>" + seriesID + "</GN_ID>\r\n";
				request += "  <OPTION>\r\n";
				request += "   <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "   <VALUE>IMAGE,COVERART,LINK,AV_WORK,AV_WORK_IMAGE,FULL_MEDIAGRAPHY,MEDIAGRAPHY_IMAGES,VIDEODISCSET,VIDEODISCSET_LINK,VIDEODISCSET_COVERART,SEASON_IMAGE ,CONTRIBUTOR_IMAGE,TVPROGRAM_IMAGE,IPGCATEGORY_IMAGE</VALUE>\r\n";
				request += "  </OPTION>\r\n";
				request += " </QUERY>\r\n";

				string result = DoQuery(request);
				if (result.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(result);

					XmlNode node = doc.SelectSingleNode("/RESPONSES/RESPONSE/SERIES/URL");
					if (node != null)
					{
						url = node.InnerText;
						url = url + "?width=" + node.Attributes["WIDTH"].InnerText + "&height=" + node.Attributes["HEIGHT"].InnerText;
					}
				}
			}
			catch (Exception) { }

			return url;
		}

		/// <summary>
		/// Convenience overload that discards the artwork URL.
		/// </summary>
		public string DownloadArtworkForShow(string gnID, string groupID)
		{
			string ignore;
			return DownloadArtworkForShow(gnID, groupID, out ignore);
		}

		/// <summary>
		/// Finds artwork for a program and caches it as "&lt;groupID&gt;.png" under the Artwork
		/// folder, returning that local path, or null when no artwork is found or anything fails.
		/// Series artwork from GetArtworkURLForSeries is preferred; otherwise the program's own URL
		/// is used. An existing file is never downloaded again, but the path and URL are still
		/// returned, and returnURL is always set before the result becomes non-null.
		/// </summary>
		public string DownloadArtworkForShow(string gnID, string groupID, out string returnURL)
		{
			string result = null;
			returnURL = null;
			string artworkFolder = SystemSettings.GetInstance().GetDataDirectory()+"Artwork\\";
			string file = artworkFolder + groupID + ".png";
			try
			{
				// groupID comes from listing data, so a path that resolves outside the Artwork
				// folder returns null before any request is made.
				if (!IsInsideFolder(artworkFolder, file))
				{
					return null;
				}

				string request = "";
				request += "  <QUERY CMD=\"TVPROGRAM_FETCH\">\r\n";
				request += "   <GN_ID>" + gnID + "</GN_ID>\r\n";
				request += "   <OPTION>\r\n";
				request += "    <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "    <VALUE>IMAGE,COVERART,LINK,FULL_MEDIAGRAPHY</VALUE>\r\n";
				request += "   </OPTION>\r\n";
				request += "  </QUERY>\r\n";

				string answer = DoQuery(request);

				if (answer.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(answer);

					if (doc.SelectSingleNode("/RESPONSES/RESPONSE/TVPROGRAM/SERIES/GN_ID") != null)
					{
						string seriesID = doc.SelectSingleNode("/RESPONSES/RESPONSE/TVPROGRAM/SERIES/GN_ID").InnerText;

						string artworkURL = GetArtworkURLForSeries(seriesID);
						if (artworkURL != null)
						{
							// check if its already downloaded
							if (!File.Exists(file))
							{
								Console.WriteLine(" downloading series artwork: " + artworkURL);
								using (WebClient wc = new WebClient())
								{
									// The series URL already carries the width and height
									// parameters added by GetArtworkURLForSeries.
									wc.DownloadFile(artworkURL, file);
								}
							}

							returnURL = artworkURL;
							result = file;
						}
					}
					else if (doc.SelectSingleNode("/RESPONSES/RESPONSE/TVPROGRAM/URL") != null)
					{
						XmlNode node = doc.SelectSingleNode("/RESPONSES/RESPONSE/TVPROGRAM/URL");

						if (node != null)
						{
							// check if its already downloaded
							if (!File.Exists(file))
							{
								Console.WriteLine(" downloading: " + node.InnerText);
								using (WebClient wc = new WebClient())
								{
									// The file is downloaded from the bare program URL, while
									// returnURL below gets the size parameters appended.
									wc.DownloadFile(node.InnerText, file);
								}
							}

							returnURL = node.InnerText;
							// If WIDTH or HEIGHT is missing this throws after the file is saved
							// and returnURL holds the bare URL, so the method returns null with
							// that bare URL in returnURL.
							returnURL = returnURL + "?width=" + node.Attributes["WIDTH"].InnerText + "&height=" + node.Attributes["HEIGHT"].InnerText;
							result = file;
						}
					}
				}
			}
			catch (Exception ) { }

			return result;
		}

		/// <summary>
		/// Returns the program's SYNOPSIS text, or the empty string, not null, when there is none
		/// or the query fails.
		/// </summary>
		public string DownloadDescriptionForShow(string gnID) 
		{
			string result = "";
			try 
			{
				string request = "";
				request += "  <QUERY CMD=\"TVPROGRAM_FETCH\">\r\n";
				request += "   <GN_ID>" + gnID + "</GN_ID>\r\n";
				request += "   <OPTION>\r\n";
				request += "    <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "    <VALUE>IMAGE,COVERART,LINK,FULL_MEDIAGRAPHY</VALUE>\r\n";
				request += "   </OPTION>\r\n";
				request += "  </QUERY>\r\n";

				string answer = DoQuery(request);

				if (answer.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(answer);
                    XmlNode node = doc.SelectSingleNode("/RESPONSES/RESPONSE/TVPROGRAM/SYNOPSIS");
					if (node != null)
					{
						result = node.InnerText;
					}
				}
			}
			catch (Exception) { }

			return result;
		}

		/// <summary>
		/// Asks for the bulk listing update for the region derived from the configured country:
		/// Canada and United States map to NA, Australia and New Zealand to APAC, and every other
		/// country to EU. Returns the first URL child of UPDATE_INFO, logging any UPDATE_INST seen
		/// before it, or null when the reply has no URL or an error occurs. DoGraceNoteEPGUpdate
		/// downloads the guide from this address.
		/// </summary>
		public string GetListingURL()
		{
			try
			{
				string request = "";
				request += " <QUERY CMD=\"TVGRIDBATCH_UPDATE\">\r\n";
				request += "   <STATE_INFO>\r\n";
				string country = SystemSettings.GetInstance().GetCountryName();
				if (country == "Canada" || country == "United States")
				{
					request += "    <STATE_TYPE>TVLISTINGS_REGION-NA</STATE_TYPE>\r\n";
				}
				else if (country == "Australia" || country == "New Zealand")
				{
					request += "    <STATE_TYPE>TVLISTINGS_REGION-APAC</STATE_TYPE>\r\n";
				}
				else
				{
					request += "    <STATE_TYPE>TVLISTINGS_REGION-EU</STATE_TYPE>\r\n";
				}
				request += "   </STATE_INFO>\r\n";
				request += "  </QUERY>\r\n";

				string result = DoQuery(request);

				if (result.Contains("STATUS=\"OK\""))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(result);

					foreach (XmlNode node in doc.SelectNodes("/RESPONSES/RESPONSE/UPDATE_INFO/*"))
					{
						if (node.Name == "UPDATE_INST")
						{
							Logger.Debug("UPDATE_INST: " + node.InnerText);
						}
						else if (node.Name == "URL")
						{
							string url=node.InnerText;
							return url;
						}
					}
				}
			}
			catch (Exception e) 
			{
				Logger.Error("Unexpected error getting listing URL: "+e.ToString());
			}

			return null;
		}


		/// <summary>
		/// Fetches seven days of listings for several stations in one JSON POST and groups the
		/// events by the ChannelId of each item. The IDs are joined with commas into one string,
		/// e.g. ["A","B"] gives [{"GN_Ids":"A,B"}]; an empty list sends an empty value. Any error,
		/// such as a missing or non-numeric Rank, stops processing and returns what was grouped so
		/// far.
		/// </summary>
		public Dictionary<string, List<EPGEvent>> GetListingsForStations(List<string> stationIDs)
		{
			Dictionary<string, List<EPGEvent>> result = new Dictionary<string, List<EPGEvent>>();
			
			Logger.Debug("GetListingsForStation about to request listings for " + stationIDs.Count + " channels");
			try 
			{
				string request = 
					"[" +
					   "{" +
						  "\"GN_Ids\":\"";
				foreach(string id in stationIDs)
				{
					request += id+",";
				}
				// Removes the comma left after the last ID.
				request = request.TrimEnd(new char[]{','});
				request += "\""+
					   "}"+
					"]";
				string url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=NA";
				
				// The window starts at local midnight expressed in UTC; on a machine at UTC+2 it
				// starts at 22:00 UTC of the previous day and ends exactly seven days later. The
				// format adds no zone suffix.
				DateTime today = System.DateTime.Now.Date.ToUniversalTime();
				string dateString = "&start=" + today.ToString("yyyy-MM-ddTHH:mm:00") + "&end=" + today.AddDays(7).ToString("yyyy-MM-ddTHH:mm:00");
				string country = SystemSettings.GetInstance().GetCountryName();
				// Uses the same country-to-region mapping as GetListingURL; the base address comes
				// from the GraceNoteListingsUrl setting when present.
				if (country == "Canada" || country == "United States")
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=NA" + dateString;
				}
				else if (country == "Australia" || country == "New Zealand")
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=APAC" + dateString;
				}
				else
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=EU" + dateString;
				}

				HttpWebRequest postRequest = (HttpWebRequest)WebRequest.Create(url);

				postRequest.ContentType = "application/json";
				postRequest.Method = "POST"; 
				// Lets the server gzip the response; the reader below sees the decompressed text.
				postRequest.AutomaticDecompression = DecompressionMethods.GZip;
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);
				postRequest.ContentLength = bytes.Length;
				Stream os = postRequest.GetRequestStream();
				os.Write(bytes, 0, bytes.Length);
				os.Close();

				WebResponse webResponse = postRequest.GetResponse();

				os = webResponse.GetResponseStream();
				
				StreamReader reader = new StreamReader(os);
				StringBuilder builder = new StringBuilder();
				// The body is read in 8192-character blocks into one string before parsing, so the
				// whole reply is held in memory.
				while (!reader.EndOfStream)
				{
					char[] block = new char[8192];
					int amountRead = reader.ReadBlock(block, 0, block.Length);
					builder.Append(block, 0, amountRead);

					Logger.Debug("result.length = " + builder.Length);
				}

				string response = builder.ToString();
				webResponse.Close();
				Logger.Debug("GetListingsForStation got listings, about to process");
				JArray array = JArray.Parse(response);
				
				foreach (JToken c in array)
				{
					JObject details = (JObject)c;
				
					string channelGN = (string)details["ChannelId"];
					if (!result.ContainsKey(channelGN))
					{
						result[channelGN] = new List<EPGEvent>();
					}
				
					EPGEvent evt = new EPGEvent();
					evt.name = (string)details["Title"];
					evt.subtitle = (string)details["SubTitle"];
					evt.description = (string)details["LongDescription"];
					evt.rank = int.Parse((string)details["Rank"]);
					evt.gnID = (string)details["ProgramId"];
					evt.groupID = "";
					evt.artworkURL = (string)details["ImageUrl"];
					evt.genre1 = (string)details["IPCatagories"];
					// Season and episode are set only when both are present and non-empty, and a
					// non-numeric value throws into the catch.
					if (!string.IsNullOrEmpty((string)details["Season"]) && !string.IsNullOrEmpty((string)details["Episode"]))
					{
						evt.season = int.Parse((string)details["Season"]);
						evt.episode = int.Parse((string)details["Episode"]);
					}
				
					string timeStr = (string)details["StartTime"];
					// Times arrive as "yyyy-MM-dd HH:mm:ss" with no zone and are labelled UTC
					// without conversion.
					DateTime timeVal = DateTime.ParseExact(timeStr, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
					evt.startTime = DateTime.SpecifyKind(timeVal, DateTimeKind.Utc);
				
					timeStr = (string)details["EndTime"];
					timeVal = DateTime.ParseExact(timeStr, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
					evt.endTime = DateTime.SpecifyKind(timeVal, DateTimeKind.Utc);
				
					result[channelGN].Add(evt);
				}			
			} 
			catch (Exception e) 
			{
				Logger.Error("Unexpected error in GetListingsForStations: "+e.ToString());
			}

			return result;
		}

		/// <summary>
		/// Single-station variant of GetListingsForStations that returns a flat list and puts no
		/// date window in the query. action is always "MUST_RELOAD". Errors are logged and yield
		/// the events parsed so far.
		/// </summary>
		public List<EPGEvent> GetListingsForStation(string stationID,out String action)
		{
			List<EPGEvent> result = new List<EPGEvent>();
			action = "MUST_RELOAD";
			
			Logger.Debug("GetListingsForStation about to request listings");
			try 
			{
				string request = 
					"[" +
					   "{" +
						  "\"GN_Ids\":\"" + stationID +
					   "\"}"+
					"]";
				string url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=NA";

				string country = SystemSettings.GetInstance().GetCountryName();
				if (country == "Canada" || country == "United States")
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=NA";
				}
				else if (country == "Australia" || country == "New Zealand")
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=APAC";
				}
				else
				{
					url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteListingsUrl", "http://guide.vendor.example/epg.svc") + "?region=EU";
				}

				HttpWebRequest postRequest = (HttpWebRequest)WebRequest.Create(url);

				postRequest.ContentType = "application/json";
				postRequest.Method = "POST"; 
				// This call accepts deflate rather than the gzip used by the multi-station
				// request.
				postRequest.AutomaticDecompression = DecompressionMethods.Deflate;
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);
				postRequest.ContentLength = bytes.Length;
				Stream os = postRequest.GetRequestStream();
				os.Write(bytes, 0, bytes.Length);
				os.Close();

				WebResponse webResponse = postRequest.GetResponse();

				os = webResponse.GetResponseStream();
				
				StreamReader reader = new StreamReader(os);
				StringBuilder builder = new StringBuilder();
				while (!reader.EndOfStream)
				{
					char[] block = new char[8192];
					int amountRead = reader.ReadBlock(block, 0, block.Length);
					builder.Append(block, 0, amountRead);

					Logger.Debug("result.length = " + builder.Length);
				}

				string response = builder.ToString();
				webResponse.Close();

				Logger.Debug("GetListingsForStation got listings, about to process");

				JArray array = JArray.Parse(response);

				foreach (JToken c in array) 
				{
				    JObject details = (JObject) c;

					EPGEvent evt = new EPGEvent();
					evt.name = (string)details["Title"];
					evt.subtitle = (string)details["SubTitle"];
					evt.description = (string)details["LongDescription"];
					evt.rank = int.Parse((string)details["Rank"]);
					evt.gnID = (string)details["ProgramId"];
					evt.groupID = "";
					evt.artworkURL = (string)details["ImageUrl"];

					string timeStr = (string)details["StartTime"];
					// Times on this endpoint are month/day/year with a 12-hour clock and an AM/PM
					// marker, and are labelled UTC without conversion.
					DateTime timeVal = DateTime.ParseExact (timeStr, "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
					evt.startTime = DateTime.SpecifyKind(timeVal,DateTimeKind.Utc);

					timeStr = (string)details["EndTime"];
					timeVal = DateTime.ParseExact (timeStr, "M/d/yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
					evt.endTime = DateTime.SpecifyKind(timeVal,DateTimeKind.Utc);

					result.Add(evt);
				}
			} 
			catch (Exception ex) 
			{
				Logger.Error("Unexpected error downloading GraceNote listings: "+ex.ToString());
			}
			
			Logger.Debug("GetListingsForStation@exit");
			return result;
		}
		
		/// <summary>
		/// Fetches a five-day grid for one station from the XML API, starting at the current local
		/// time, and returns one event per matched airing. TVPROGRAM elements are collected by
		/// GN_ID, and a TVAIRING whose program has not appeared earlier in the reply is skipped, so
		/// programs must come before their airings. RANK and TITLE_SUB are optional, while a
		/// missing TITLE, GROUPREF or GN_ID abandons the rest of the grid.
		/// </summary>
		public List<EPGEvent> GetShortTermListingsForStation(string stationID)
		{
			List<EPGEvent> result = new List<EPGEvent>();

			try
			{
				DateTime today = System.DateTime.Now; // 2014-11-19T17:00
				// Replacing the space gives the form "yyyy-MM-ddTHH:mm".
				string start = today.ToString("yyyy-MM-dd HH:mm").Replace(' ', 'T');
				string end = today.AddDays(5).ToString("yyyy-MM-dd HH:mm").Replace(' ', 'T');

				string request = "";
				request += " <QUERY CMD=\"TVGRID_LOOKUP\">\r\n";
				request += "  <TVCHANNEL>\r\n";
				request += "   <GN_ID>" + stationID + "</GN_ID>\r\n";
				request += "  </TVCHANNEL>\r\n";
				request += "  <DATE TYPE=\"START\">" + start + "</DATE>\r\n";
				request += "  <DATE TYPE=\"END\">" + end + "</DATE>\r\n";
				request += "  <OPTION>\r\n";
				request += "   <PARAMETER>SELECT_EXTENDED</PARAMETER>\r\n";
				request += "   <VALUE>IMAGE,COVERART,LINK,AV_WORK,AV_WORK_IMAGE,FULL_MEDIAGRAPHY</VALUE>\r\n";
				request += "  </OPTION>\r\n";
				request += " </QUERY>\r\n";

				string answer = DoQuery(request);

				if (answer.Contains("STATUS=\"OK\""))
				{
					Dictionary<string, EPGEvent> events = new Dictionary<string, EPGEvent>();

					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(answer);

					foreach (XmlNode node in doc.SelectNodes("/RESPONSES/RESPONSE/TVGRID/*"))
					{
						if (node.Name == "TVPROGRAM")
						{
							EPGEvent evt = new EPGEvent();
							evt.name = node.SelectSingleNode("TITLE").InnerText;
							if (node.SelectSingleNode("TITLE_SUB") != null)
								evt.subtitle = node.SelectSingleNode("TITLE_SUB").InnerText;
							if (node.SelectSingleNode("RANK") != null)
								evt.rank = int.Parse(node.SelectSingleNode("RANK").InnerText);
							evt.groupID = node.SelectSingleNode("GROUPREF").InnerText;

							events[node.SelectSingleNode("GN_ID").InnerText] = evt;
						}
						else if (node.Name == "TVAIRING")
						{
							string id = node.Attributes["TVPROGRAM_GN_ID"].InnerText;
							if (events.ContainsKey(id))
							{
								EPGEvent e = events[id];

								// Airing times lack seconds, so ":00" is appended to fit the
								// sortable "s" pattern yyyy-MM-ddTHH:mm:ss; the parsed values are
								// labelled UTC without conversion.
								string timeStr = node.Attributes["START"].InnerText + ":00";
								string timeStr2 = node.Attributes["END"].InnerText + ":00";

								DateTime timeVal = DateTime.ParseExact(timeStr, "s", null);
								DateTime timeVal2 = DateTime.ParseExact(timeStr2, "s", null);

								e.startTime = DateTime.SpecifyKind(timeVal, DateTimeKind.Utc);
								e.endTime = DateTime.SpecifyKind(timeVal2, DateTimeKind.Utc);

								result.Add(e);
							}
						}
					}
				}
			}
			catch (Exception) { }

			return result;
		}

		/// <summary>
		/// Rebuilds the guide for every channel whose EpgSource starts with "GN:". It maps station
		/// IDs to channels, downloads and unpacks the bulk gzipped XML from GetListingURL, deletes
		/// those channels' old events, then streams the file and saves one event per airing per
		/// mapped channel. Afterwards, whether or not a listing URL was found, it caches artwork
		/// for the top-ranked shows. Download and decompression errors are not caught here and
		/// reach the caller.
		/// </summary>
		public void DoGraceNoteEPGUpdate()
		{
			string epgFile = SystemSettings.GetInstance().GetDataDirectory() + "epg.xml.gz";

			// fetch all channels
			List<Channel> allChannels = Channel.GetAllChannels();

			// Several channels can share one station ID, so each station maps to a list and every
			// airing is copied to all of them.
			Dictionary<string, List<Channel>> stationMap = new Dictionary<string, List<Channel>>();
			foreach (Channel channel in allChannels)
			{
				if (channel.EpgSource.StartsWith("GN:"))
				{
					string stationID = channel.EpgSource.Substring(3);
					if (!stationMap.ContainsKey(stationID))
					{
						stationMap[stationID] = new List<Channel>();
					}
					stationMap[stationID].Add(channel);
				}
			}

			string url = GetInstance().GetListingURL();
			
			if (url!=null)
			{
				// Removes any previous download first; File.Delete does nothing when the file does
				// not exist.
				File.Delete(epgFile);
			
				Logger.Debug("Downloading listings. Be patient, this can take a few minutes");

				using (WebClient wc = new WebClient())
				{
					wc.DownloadFile(url, epgFile);
				}

				FileInfo fi = new FileInfo(epgFile);
				Logger.Debug("Downloaded file of "+fi.Length+" bytes");

				Logger.Debug("About to decompress file");

				// Unpacks "epg.xml.gz" to "epg.xml" beside it in 256 KB chunks, overwriting an
				// earlier copy.
				string file = epgFile.Replace("xml.gz", "xml");
				using (FileStream inFile = new FileStream(epgFile, FileMode.Open, FileAccess.Read))
				using (GZipStream unzip = new GZipStream(inFile, CompressionMode.Decompress))
				using (FileStream outFile = new FileStream(file, FileMode.Create, FileAccess.Write))
				{
				    byte[] buffer = new byte[1024 * 256];
				    int nRead;
				    while ((nRead = unzip.Read(buffer, 0, buffer.Length)) != 0) // Read back the bytes
				    {
				        outFile.Write(buffer, 0, nRead);
				    }
				}
				fi = new FileInfo(file);
				Logger.Debug("Decompressed file of " + fi.Length + " bytes");



				DateTime start = System.DateTime.Now;

				// Read forward-only with XmlTextReader, so the document is never loaded as a whole
				// tree.
				XmlTextReader _xmlr = new XmlTextReader(file);
				_xmlr.XmlResolver = null; // ignore dtd
				string currentNode = "";

				int airingCount = 0;
				int eventCount = 0;

				string attribute = "";
				try
				{
					Logger.Debug("About to delete old listings");
					// delete old listings
					foreach (Channel channel in allChannels)
					{
						if (channel.EpgSource.StartsWith("GN:"))
						{
							// Old events are removed before the new file is parsed, so a parse
							// failure leaves these channels with only the events saved before the
							// error.
							EPGManager.GetInstance().DeleteEventsForChannel(channel);
						}
					}

					Logger.Debug("About to process listings");
					List<EPGEvent> saveEvents = new List<EPGEvent>();

					// Programs keyed by GN_ID; airings look them up here, so the file must list
					// each program before its airings.
					Dictionary<string, EPGEvent> events = new Dictionary<string, EPGEvent>();
					// The event that text nodes are written into: a new program at each TVPROGRAM,
					// and the looked-up program at each matched TVAIRING.
					EPGEvent current = null;
					// Name of the latest start element other than TVPROGRAM and TVAIRING; each
					// text node is routed by it.
					string nodeName = null;

					while (_xmlr.Read())
					{
						if (_xmlr.NodeType == XmlNodeType.Element)
						{
							if (_xmlr.Name.Equals("TVPROGRAM"))
							{
								current = new EPGEvent();
								eventCount++;
							}
							else if (_xmlr.Name.Equals("TVAIRING"))
							{
								string gnID = _xmlr.GetAttribute("TVPROGRAM_GN_ID");

								// Airings for programs not yet seen, or for stations with no
								// mapped channel, are still counted but produce no events.
								if (events.ContainsKey(gnID))
								{
									string stationID = _xmlr.GetAttribute("TVCHANNEL_GN_ID");
									current = events[gnID];

									string timeStr = _xmlr.GetAttribute("START") + ":00";
									string timeStr2 = _xmlr.GetAttribute("END") + ":00";

									DateTime timeVal = DateTime.ParseExact(timeStr, "s", null);
									DateTime timeVal2 = DateTime.ParseExact(timeStr2, "s", null);

									current.startTime = DateTime.SpecifyKind(timeVal, DateTimeKind.Utc);
									current.endTime = DateTime.SpecifyKind(timeVal2, DateTimeKind.Utc);

									if (stationMap.ContainsKey(stationID))
									{
										for (int i = 0; i < stationMap[stationID].Count; i++)
										{
											// A fresh copy per channel is needed because current
											// is the shared program object whose times are
											// overwritten at its next airing.
											EPGEvent evt = new EPGEvent();
											evt.channelID = stationMap[stationID][i].ID;
											evt.name = current.name;
											evt.subtitle = current.subtitle;
											evt.description = current.description;
											evt.startTime = current.startTime;
											evt.endTime = current.endTime;
											evt.rank = current.rank;
											evt.groupID = current.groupID;
											evt.gnID = current.gnID;
											evt.genre1 = current.genre1;
											evt.genre2 = current.genre2;

											saveEvents.Add(evt);
										}
										// Events are saved in batches to bound memory; because the
										// check runs after all copies of an airing are added, a
										// batch holds from 10,000 up to 10,000 plus the station's
										// channel count minus one.
										if (saveEvents.Count >= 10000) 
										{
											Logger.Debug("About to save "+saveEvents.Count+" listings");
											EPGManager.GetInstance().AddNewEpgEvents(saveEvents.ToArray());
											saveEvents = new List<EPGEvent>();
										}
									}
								}

								airingCount++;
							}
							else
							{
								nodeName = _xmlr.Name;
								if (_xmlr.Name.Equals("URL"))
								{
									// Keeps the SIZE of this URL element so the following text
									// node can decide which image to keep.
									attribute = _xmlr.GetAttribute("SIZE");
								}
							}
						}
						else if (_xmlr.NodeType == XmlNodeType.Text || _xmlr.NodeType == XmlNodeType.CDATA)
						{
							if (nodeName == "GN_ID")
							{
								// Only the first GN_ID inside a program becomes its ID and
								// dictionary key; later GN_ID text leaves it unchanged.
								if (current.gnID == null)
								{
									string gnID = _xmlr.Value;
									events[gnID] = current;
									current.gnID = gnID;
								}
							}
							else if (nodeName == "TITLE")
							{
								current.name = _xmlr.Value;
							}
				            else if (nodeName == "TITLE_SUB")
				            {
					            current.subtitle = _xmlr.Value;
				            }
				            else if (nodeName == "SYNOPSIS")
				            {
					            current.description = _xmlr.Value;
				            }
				            else if (nodeName == "RANK")
				            {
					            current.rank = int.Parse(_xmlr.Value);
				            }
				            else if (nodeName == "URL")
				            {
								// The first URL is kept unless a MEDIUM one follows: SMALL,
								// MEDIUM, LARGE keeps MEDIUM, while LARGE alone keeps LARGE.
								if (current.artworkURL == null || attribute == "MEDIUM") // choose the medium one
								{
					                current.artworkURL = _xmlr.Value;
								}
				            }
				            else if (nodeName == "GROUPREF")
				            {
					            current.groupID = _xmlr.Value;
				            }
				            else if (nodeName == "IPGCATEGORY_L1")
				            {
								// A genre is written only while the field still equals the empty
								// string, so later category elements do not replace one already
								// set.
								if (current.genre1 == "")
								{
									current.genre1 = _xmlr.Value;
								}
				            }
				            else if (nodeName == "IPGCATEGORY_L2")
				            {
								if (current.genre2 == "")
								{
									current.genre2 = _xmlr.Value;
								}
				            }
						}
					}

					// Saves the last partial batch left after the loop.
					if (saveEvents.Count > 0)
					{
						Logger.Debug("About to save "+saveEvents.Count+" listings");
						EPGManager.GetInstance().AddNewEpgEvents(saveEvents.ToArray());
					}

				}
				catch (Exception ex)
				{
					Logger.Error("Unexpected error processing GraceNote listings: " + ex.ToString());
				}
				_xmlr.Close();

				DateTime end = System.DateTime.Now;
				TimeSpan diff = new TimeSpan(end.Ticks - start.Ticks);

				Logger.Debug("Finished processing file. " + diff.TotalSeconds + " seconds. " + airingCount + " airings. " + eventCount + " programs");
			}

			// Runs whether or not the listings were refreshed. Each gnID is handled once, and a
			// show is looked up only when its "<groupID>.png" is absent; a returned URL is written
			// to the event through UpdateArtwork.
			Logger.Debug("Downloading artwork...");
			List<string> doneArtwork = new List<string>();
			foreach (EPGEvent e in EPGManager.GetInstance().GetTopRankedShows())
			{
				if (!doneArtwork.Contains(e.gnID))
				{
					doneArtwork.Add(e.gnID);
					string file = SystemSettings.GetInstance().GetDataDirectory()+"artwork\\" + e.groupID + ".png";

					// cache the artwork
					if (!File.Exists(file))
					{
						string artworkURL = null;
						GetInstance().DownloadArtworkForShow(e.gnID, e.groupID, out artworkURL);
						if (artworkURL != null)
						{
							Logger.Debug("Updating url to: "+artworkURL);
							EPGManager.GetInstance().UpdateArtwork(e, artworkURL);
						}
					}
				}
			}

		}

		/// <summary>
		/// Sends one XML query body and returns the raw response text, or null when no user ID is
		/// available. The ID is resolved under a lock: an empty GraceNoteID setting leaves it null,
		/// the value "none" in any case registers a new user and stores the encrypted ID in the
		/// settings, and any other value is decrypted with LookupString. Network errors are not
		/// caught here and reach the calling method's catch.
		/// </summary>
		private string DoQuery(string requestBody)
		{
			lock (this)
			{
				if (userID == null)
				{
					if (SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteID", "") == "")
					{
						Logger.Debug("Missing <GraceNoteID> setting");
					}
					else if (SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteID", "").ToLower() == "none")
					{
						Logger.Debug("Missing <GraceNoteID> setting");

						// If <GraceNoteID>None</GraceNoteID> is set, we will attempt to have the service associate
						// an id, then automatically set it as our <GraceNoteID> in our Settings

						string regRequest = "";
						regRequest += "<QUERIES>\r\n";
						regRequest += " <QUERY CMD=\"REGISTER\">\r\n";
						regRequest += "  <CLIENT>YOUR_CLIENT_ID-YOUR_CLIENT_TAG</CLIENT>\r\n";
						regRequest += " </QUERY>\r\n";
						regRequest += "</QUERIES>\r\n";

						string url2 = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteApiUrl", "https://cYOUR_CLIENT_ID.ipg.web.cddbp.net/webapi/xml/1.0/");

						HttpWebRequest req2 = (HttpWebRequest)WebRequest.Create(url2);
						req2.ContentType = "application/x-www-form-urlencoded";
						req2.Method = "POST";

						byte[] bytes2 = System.Text.Encoding.UTF8.GetBytes(regRequest);
						req2.ContentLength = bytes2.Length;
						Stream os2 = req2.GetRequestStream();
						os2.Write(bytes2, 0, bytes2.Length);
						os2.Close();
						WebResponse resp2 = req2.GetResponse();

						os2 = resp2.GetResponseStream();

						StreamReader reader2 = new StreamReader(os2);
						string result = reader2.ReadToEnd();
						resp2.Close();

						// Success is detected by the exact text <RESPONSE STATUS="OK">; anything
						// else leaves userID null, so the next query tries to register again.
						if (result.Contains("<RESPONSE STATUS=\"OK\">"))
						{
							Logger.Debug("Successfully registered user");

                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(result);

                            userID = doc.SelectSingleNode("/RESPONSES/RESPONSE/USER").InnerText;
                            // The ID is stored encrypted with MakeString, and the else branch
                            // below reverses it with LookupString under the same passphrase.
                            SystemSettings.GetInstance().SetSetting("/Settings/GraceNoteID", MakeString(userID, connectionMessage));
                            SystemSettings.GetInstance().Save();
						}
						else
						{
							Logger.Debug("Failed to register user");
						}
					}
					else
					{
						// A stored value that fails to decrypt yields the empty string, which is
						// not null, so queries are still sent with an empty USER element.
						userID = LookupString(SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteID", ""), connectionMessage);
					}
				}
			}

			// Without an ID no request is made; callers then see null and their Contains check
			// throws into their own catch.
			if (userID == null)
			{
				Logger.Debug("GraceNoteID is null");
				return null;
			}


			// The envelope always names the country as usa and carries the client tag and user ID;
			// the caller's QUERY element goes between AUTH and the closing tag.
			string request = "";
			request += "<QUERIES>\r\n";
			request += " <COUNTRY>usa</COUNTRY>\r\n";
			request += " <AUTH>\r\n";
			request += "  <CLIENT>YOUR_CLIENT_ID-YOUR_CLIENT_TAG</CLIENT>\r\n";
			request += "  <USER>" + userID + "</USER>\r\n";
			request += " </AUTH>\r\n";

			request += requestBody;

			request += "</QUERIES>\r\n";

			// Only the body is logged, not the envelope holding the user ID.
			Logger.Debug(requestBody);

			string url = SystemSettings.GetInstance().GetSetting("/Settings/GraceNoteApiUrl", "https://cYOUR_CLIENT_ID.ipg.web.cddbp.net/webapi/xml/1.0/");

			HttpWebRequest postRequest = (HttpWebRequest)WebRequest.Create(url);

			postRequest.ContentType = "application/x-www-form-urlencoded";
			postRequest.Method = "POST";

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);
			postRequest.ContentLength = bytes.Length;
			Stream os = postRequest.GetRequestStream();
			os.Write(bytes, 0, bytes.Length);
			os.Close();
			// The whole reply is read before the using block disposes the response.
			using (WebResponse webResponse = postRequest.GetResponse())
			{
				os = webResponse.GetResponseStream();

				StreamReader reader = new StreamReader(os);

				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Encrypts Message with TripleDES in ECB mode with PKCS7 padding and returns Base64. The
		/// key is the 16-byte MD5 of the UTF-8 passphrase, used as a two-part TripleDES key, so the
		/// same passphrase always gives the same key and LookupString can reverse the result.
		/// </summary>
		private static string MakeString(string Message, string Passphrase)
		{
			byte[] Results;
			UTF8Encoding UTF8 = new UTF8Encoding();
			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));
			TripleDESCryptoServiceProvider TripleDESProvider = new TripleDESCryptoServiceProvider();
			TripleDESProvider.Key = TDESKey;
			TripleDESProvider.Mode = CipherMode.ECB;
			TripleDESProvider.Padding = PaddingMode.PKCS7;
			byte[] DataToEncrypt = UTF8.GetBytes(Message);
			try
			{
				ICryptoTransform Encryptor = TripleDESProvider.CreateEncryptor();
				Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
			}
			finally
			{
				// Clear releases the providers' key material even when encryption throws.
				TripleDESProvider.Clear();
				HashProvider.Clear();
			}
			return Convert.ToBase64String(Results);
		}

		/// <summary>
		/// Reverses MakeString with the same key derivation, mode and padding. Any failure, such as
		/// invalid Base64 or padding rejected under a different passphrase, returns the empty
		/// string instead of throwing.
		/// </summary>
		private static string LookupString(string Message, string Passphrase)
		{
			try
			{
				byte[] Results;
				UTF8Encoding UTF8 = new UTF8Encoding();
				MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
				byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));
				TripleDESCryptoServiceProvider TripleDESProvider = new TripleDESCryptoServiceProvider();
				TripleDESProvider.Key = TDESKey;
				TripleDESProvider.Mode = CipherMode.ECB;
				TripleDESProvider.Padding = PaddingMode.PKCS7;
				byte[] DataToDecrypt = Convert.FromBase64String(Message);
				try
				{
					ICryptoTransform Decryptor = TripleDESProvider.CreateDecryptor();
					Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
				}
				finally
				{
					TripleDESProvider.Clear();
					HashProvider.Clear();
				}
				return UTF8.GetString(Results);
			}
			catch (Exception) { }

			return "";
		}
	}
}
