/*
 * Loads XMLTV programme listings into the EPG store for channels whose EPG source is marked xmltv.
 * HasXmltv checks whether such channels exist and whether the configured file was written in the
 * last seven days. UpdateXMLTV streams the same file with an XmlTextReader, builds EPGEvent
 * objects from programme elements and their title, sub-title and desc text, and passes them to
 * EPGManager in one call. ParseToLocalTime turns each start and stop stamp into a local time,
 * using two static tables that are built on first use and kept for later calls.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text; 
using System.Xml;
using System.IO;
using System.Globalization; // DateTime management

using Fenverel.Support.TimeZoneMgnt;
using MivoLin.Core;
using TimeZoneInfo = Fenverel.Support.TimeZoneMgnt.TimeZoneInfo;

#endregion

namespace MivoLin.MultiMedia
{
	public class XmltvHelper
	{
		/// <summary>
		/// Returns true when Convert.ToInt32 accepts the string. Only FormatException is caught, so
		/// a value outside the int range throws OverflowException. A null string yields true,
		/// because Convert.ToInt32 returns 0 for null.
		/// </summary>
		public bool IsNumeric(string s)
		{
			try
			{
				Convert.ToInt32(s);
				return true;
			}
			catch( FormatException ) {}
			return false;
		}//bool IsNumeric(string s)

        public static bool HasXmltv()
        {
            //check if any channels use XMLTV
			bool hasXmltv = false;
            List<Channel> chans = Channel.GetAllChannels();
            foreach (Channel chan in chans)
            {
                // The prefix test ignores case, so "XMLTV:..." also counts.
                if (chan.EpgSource.ToLower().StartsWith("xmltv"))
                {
                    hasXmltv = true;
                    break;
                }
            }//foreach (Channel chan in chans)
			if (!hasXmltv) return false;


			//check if xmltv file exists & contains data<7days
			bool xmltvOk = false;
			SystemSettings settings = SystemSettings.GetInstance();
            // Uses the configured file name, defaulting to tvguide.xml in the data directory;
            // UpdateXMLTV reads the same setting.
            string xmltvFile=settings.GetSetting("/Settings/XmltvFilename", settings.GetDataDirectory() + "tvguide.xml");
			if (File.Exists(xmltvFile))
			{
				FileInfo fileInfo = new FileInfo(xmltvFile);
				// Freshness is judged only by the file's last write time, not by the times of the
				// listings inside it.
				if (fileInfo.LastWriteTime > DateTime.Now.AddDays(-7))
				{
					xmltvOk=true;
				}
			}
			return xmltvOk;
        }//public static void HasXmltv()
        /// <summary>
        /// Updates xmltv listings from source file into db
        /// </summary>
        public static void UpdateXMLTV()
        {
			int i_counter;
			bool b_readingTitle;
			bool b_readingDesc;
			bool b_readingSubtitle;			

			SystemSettings settings = SystemSettings.GetInstance();
			//get the source
			string xmltvFile=settings.GetSetting("/Settings/XmltvFilename", settings.GetDataDirectory() + "tvguide.xml");
			try
			{
				if (!File.Exists(xmltvFile)) return;
				// Keyed by the exact EpgSource text, while the filter above it ignores case.
				// Lookups later use "xmltv:" plus the programme's channel attribute, so only
				// sources written exactly that way receive listings. Two channels with the same
				// source leave only the later one in the map.
				Dictionary<string, Channel> channelNames = new Dictionary<string, Channel>();
                List<Channel> chans = Channel.GetAllChannels();
                foreach (Channel chan in chans)
                {
                    if (chan.EpgSource.ToLower().StartsWith("xmltv"))
                    {
                        channelNames[chan.EpgSource] = chan;
                    }

                }//foreach (Channel chan in chans)

				List<EPGEvent> epg = new List<EPGEvent>();

				//parse xmltv file
				i_counter = 1;
				XmlTextReader reader = new XmlTextReader(xmltvFile);
				// With no resolver, the reader does not fetch external DTDs or entities that the
				// file references.
				reader.XmlResolver = null;
				b_readingTitle			= false;
				b_readingDesc			= false;
				b_readingSubtitle		= false;
				// Holds the programme being read. It is set to null after a stored programme and
				// after a bad timestamp, which makes the text and end-tag handling below skip that
				// programme.
				EPGEvent program = null;
				string xmlChannel = "";
				System.TimeZone ourTimeZone = System.TimeZone.CurrentTimeZone;
				try
				{
					while(reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name.Equals("programme"))
							{
								b_readingTitle		= false;
								b_readingDesc		= false;
								b_readingSubtitle	= false;
								string StartTime, StopTime;
								StartTime = StopTime = "";


								try
								{
									program = new EPGEvent();
									// Attributes are read with an empty namespace URI, so only
									// unprefixed attributes match.
									xmlChannel = reader.GetAttribute("channel", "");
									StartTime = reader.GetAttribute("start", "");
									DateTime localStartTime = ParseToLocalTime(StartTime);
									// ParseToLocalTime returns a time of unspecified kind, and
									// ToUniversalTime treats that as local time.
									program.startTime = localStartTime.ToUniversalTime();

									string xmlStopTime;
									xmlStopTime=reader.GetAttribute("stop", "");
									// Without a stop attribute, endTime keeps whatever a new
									// EPGEvent holds, and the startTime < endTime check at the end
									// tag decides whether the programme is kept.
									if (xmlStopTime != null)
									{
										StopTime = reader.GetAttribute("stop", "");
										DateTime localStopTime = ParseToLocalTime(StopTime);
										program.endTime = localStopTime.ToUniversalTime();
									}//if (xmlStopTime!=null)
								}
								catch (Exception inner)
								{
									Logger.Debug("Error with channel:" + xmlChannel +
										"     StartTime:" + StartTime +
										"    StopTime:" + StopTime +
										"\r\n" + inner.ToString());
									// A bad start or stop stamp drops only this programme; parsing
									// continues with the next node.
									program = null;
									continue;
								}
								continue;
							}//if (reader.Name.Equals("programme"))

							if (reader.Name.Equals("display-name"))
							{
								continue;
							}
							if (reader.Name.Equals("title"))
							{
								// These flags route the next text node to name, description or
								// nowhere. Each element start sets one flag and clears the others,
								// and its end tag clears its own.
								b_readingTitle		= true;
								b_readingDesc		= false;
								b_readingSubtitle	= false;
								continue;
							}
							if (reader.Name.Equals("sub-title"))
							{
								b_readingTitle		= false;
								b_readingDesc		= false;
								b_readingSubtitle	= true;
								continue;
							}
							if (reader.Name.Equals("desc"))
							{
								b_readingTitle		= false;
								b_readingDesc		= true;
								b_readingSubtitle	= false;
								continue;
							}
						}//if (reader.NodeType==XmlNodeType.Element)

						if (reader.NodeType == XmlNodeType.EndElement)
						{

							if (reader.Name.Equals("programme"))
							{
								if (program != null)
								{
									String extChannelName = "xmltv:" + xmlChannel;
									if (channelNames.ContainsKey(extChannelName))
									{
										// tsid also receives the channel ID, and sid and onid are
										// zeroed.
										program.channelID = channelNames[extChannelName].ID;
										program.tsid = channelNames[extChannelName].ID;
										program.sid = 0;
										program.onid = 0;									
										program.groupID = "";
										program.gnID = "";
										
										
										if (program.description==null)
											program.description="";
																			
										// A programme is kept only if it ends after it starts and
										// started no more than 12 hours before now in UTC. eventID
										// values run 1, 2, 3 across kept programmes only, so a
										// skipped programme uses no number.
										if (program.startTime<program.endTime)
										{
											// Only store programs that started less then 12 hours ago
											if (program.startTime > DateTime.Now.ToUniversalTime().AddHours(-12))
											{
												//add program
												program.eventID = i_counter++;
												epg.Add(program);
											}
										}
										program = null;
									}//if (channelNames.ContainsKey(extChannelName))
								}//if (program!=null)
							}
							else if (reader.Name.Equals("display-name"))
							{
							}
							else if (reader.Name.Equals("title"))
							{
								b_readingTitle = false;
							}
							else if (reader.Name.Equals("sub-title"))
							{
								b_readingSubtitle = false;
							}
							else if (reader.Name.Equals("desc"))
							{
								b_readingDesc = false;
							}

							continue;
						}//if (reader.NodeType==XmlNodeType.EndElement)

						if (reader.NodeType == XmlNodeType.Text || reader.NodeType==XmlNodeType.CDATA)
						{
							if (program!=null)
							{
							if (b_readingTitle)
							{
								// Line breaks are stripped. When there are several title elements,
								// for instance one per language, the last one read wins.
								string title=reader.Value;
								title=title.Replace("\n","");
								title=title.Replace("\r","");
								program.name=title;
								continue;
							}
							if (b_readingSubtitle)
							{
								// The sub-title is stored as the description.
								string subTitle=reader.Value;
								subTitle=subTitle.Replace("\n","");
								subTitle=subTitle.Replace("\r","");
								program.description=subTitle;
								continue;
							}
							if (b_readingDesc)
							{
								// Desc text replaces the description only when it is longer.
								// Example: sub-title "Pilot" followed by desc "The crew sets out"
								// leaves the desc text. A sub-title read after a desc overwrites
								// it, whatever its length.
								if (program.description == null
									|| program.description.Length < reader.Value.Length)
								{
									program.description=reader.Value;
								}
								continue;
							}
							continue;
						}
						}//if (reader.NodeType==XmlNodeType.Text || reader.NodeType==XmlNodeType.CDATA)
					}	// reader.Read() loop
				}
				catch(Exception ex)
				{
					// A read error stops parsing, but everything collected so far is still handed
					// to EPGManager below.
					Logger.Error("Error reading xmltv file: " + ex.Message);
				}
				reader.Close();
				Logger.Debug(epg.Count+" listings read from xmltv source");
				// All collected events go to EPGManager in a single call, and an empty array is
				// passed when nothing matched.
				EPGManager.GetInstance().AddNewEpgEvents(epg.ToArray());
			}
			catch(Exception ex)
			{
                Logger.Error("Unexpected error parsing xmltv file: "+ex.ToString());
			}
		} // _UpdateXMLTV
		#region TimeZone helpers

		/// <summary>
		/// Parses an XMLTV stamp "yyyyMMddHHmmss" or "yyyyMMddHHmm", optionally followed by a space
		/// and a zone abbreviation, a numeric offset such as "+0130", or both, as in "CET+0100". An
		/// abbreviation is converted to the current zone through the system zone list, and the
		/// offset is then removed from the result.
		/// </summary>
		public static DateTime ParseToLocalTime(string dateSource)
		{
			// The abbreviation table maps to zone display names, which timeZoneMap later resolves.
			if (timeZoneAbbreviationMap == null)
			{
				// this is for some well known xmltv sources
				timeZoneAbbreviationMap = new Hashtable();
				timeZoneAbbreviationMap["CET"] = "(GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague";
                timeZoneAbbreviationMap["CST"] = "(GMT-06:00) Central Time (US & Canada)";
                timeZoneAbbreviationMap["PST"] = "(GMT-08:00) Pacific Time (US & Canada); Tijuana";
                timeZoneAbbreviationMap["GMT"] = "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London";
                timeZoneAbbreviationMap["UTC"] = "(UTC) Coordinated Universal Time";
                timeZoneAbbreviationMap["NZT"] = "(GMT+12:00) Auckland, Wellington";
                timeZoneAbbreviationMap["MST"] = "(GMT-07:00) Mountain Time (US & Canada)";
                timeZoneAbbreviationMap["EST"] = "(GMT-05:00) Eastern Time (US & Canada)";
                timeZoneAbbreviationMap["WET"] = "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London";
            }

            string datepart = dateSource;
			string zonepart = null;
			string offsetpart = null;

			// Only the first space splits the date from the zone, and everything after it is
			// trimmed and treated as zone text.
			if (dateSource.IndexOf(" ") != -1)
			{
				datepart = dateSource.Substring(0, dateSource.IndexOf(" "));
                zonepart = dateSource.Substring(dateSource.IndexOf(" ")).Trim();
				// Colons are dropped, so "+01:00" becomes "+0100", the four-digit form the offset
				// code below reads.
				if (zonepart.StartsWith("+") || zonepart.StartsWith("-"))
				{
					offsetpart = zonepart.Replace(":", "");
					zonepart = null;
				}
				else if (zonepart.Length > 3)
				{
					// Zone text longer than three characters that does not start with a sign is
					// split into a three-letter abbreviation and the offset after it. Zone text of
					// three characters or fewer stays a pure abbreviation.
					offsetpart = zonepart.Substring(3).Replace(":", "");
					zonepart = zonepart.Substring(0, 3);
				}
			}

			DateTime utcTime;
			// Any length other than 14 is parsed as the 12-digit form. A stamp that fits neither
			// makes ParseExact throw FormatException, which UpdateXMLTV catches per programme.
			if (datepart.Length == 14)
			{
				// new format with full time
				utcTime = DateTime.ParseExact(datepart, "yyyyMMddHHmmss", null);
			}
			else
			{
				// old format with no seconds
				utcTime = DateTime.ParseExact(datepart, "yyyyMMddHHmm", null);
			}

			// With no zone text, the parsed wall time is returned unchanged.
			DateTime returnTime = utcTime;
			if (zonepart != null || offsetpart != null)
			{
				if (zonepart == null)
				{
					// An offset with no abbreviation passes the parsed time through the library's
					// ToLocalTime for the current zone before the offset is applied below.
					TimeZoneInfo localZoneInfo = TimeZoneInfo.CurrentTimeZone;
					returnTime = TimeZoneInfo.ToLocalTime(localZoneInfo, utcTime);
				}
				else
				{
					TimeZoneInfo localZoneInfo = TimeZoneInfo.CurrentTimeZone;

					// The system zone list is read once, on first need, and indexed by zone name.
					if (timeZoneMap == null)
					{
						timeZoneMap = new Hashtable();
						TimeZoneInfo[] tzis =
						TimeZoneInfo.GetSystemTimeZones();
						foreach (TimeZoneInfo zoneInfo in tzis)
							timeZoneMap[zoneInfo.Name] = zoneInfo;
					}
					// An abbreviation missing from the table leaves the time unconverted apart
					// from the offset step below.
					if (timeZoneAbbreviationMap.ContainsKey(zonepart))
					{
						string name = (string)(timeZoneAbbreviationMap[zonepart]);
						TimeZoneInfo sourceZone = (TimeZoneInfo)(timeZoneMap[name]);

						returnTime = TimeZoneInfo.Convert(sourceZone, localZoneInfo, utcTime);
					}
					else
					{
						// error zone is unknown
						Logger.Error("Unknown timezone: " + zonepart);
					}
				}
			}

			//
			// Add the override offset
			//
			if (offsetpart != null)
			{
				// sign is opposite order since we will be converting back GMT to offset
				int hours = int.Parse(offsetpart.Substring(1, 2));
				// Hours come from characters 1-2 and minutes from characters 3-4, so offsetpart
				// needs at least five characters. Example: "+0130" gives 1 h 30 min, which is
				// subtracted, while "-0500" adds 5 h.
				int mins = int.Parse(offsetpart.Substring(3, 2));

				if (offsetpart.StartsWith("+"))
				{
					TimeSpan span = new TimeSpan(hours, mins, 0);
					returnTime = new DateTime(returnTime.Ticks - span.Ticks);
				}

				if (offsetpart.StartsWith("-"))
				{
					// sign is opposite order since we will be converting back GMT to offset
					TimeSpan span = new TimeSpan(hours, mins, 0);
					returnTime = new DateTime(returnTime.Ticks + span.Ticks);
				}
			}
			return returnTime;
		}
		/// <summary>
		/// Maps zone name to TimeZoneInfo and is built on the first abbreviated stamp.
		/// </summary>
		private static Hashtable timeZoneMap = null;
		private static Hashtable timeZoneAbbreviationMap = null;

		#endregion

    }//public class XmltvHelper
}
