/*
 * Tests the electronic programme guide: XMLTV import, queries over stored events, downloads from
 * web guide services, broadcast table scans and XMLTV time parsing. GuideServer is a class
 * fixture, started once for EPGTests and disposed after its last test. It runs
 * build/bin/StandInServer.exe under mono on a free port and points every guide client URL setting
 * at it. Each test creates its own channels, runs an update through the EPGUpdater singleton or
 * calls the EPGManager singleton directly, checks the stored listings and deletes its channels.
 * Settings such as "/Settings/IEIT" are set before a run and put back after it, because the
 * settings and the database are shared by every test in the "install" collection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MivoLin.Core;
using MivoLin.MultiMedia;
using MivoLin.MultiMedia.EPG;
using MivoLin.MultiMedia.Wizard;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// The stand-in web server (build/bin/StandInServer.exe) on a free port, with the guide clients'
	/// base URLs pointed at it while the tests of a class run.
	/// </summary>
	public class GuideServer : IDisposable
	{
		public readonly string Url;
		private readonly Process server;

		public GuideServer()
		{
			TestInstall.Ensure();
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// Url has no trailing slash, so Point appends paths starting with "/".
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestInstall.RepoRoot, "build", "bin", "StandInServer.exe") + "\" " + Url.Split(':')[2]) { UseShellExecute = false, RedirectStandardOutput = true });
			// Reading the redirected output asynchronously keeps the child from blocking on a full
			// pipe.
			server.BeginOutputReadLine();
			// Waits up to 100 × 100 ms = 10 s for the server to answer; setup goes on even if it
			// never does.
			for (int i = 0; i < 100 && !Answers(); i++)
				Thread.Sleep(100);
			Point(Url);
			SystemSettings.GetInstance().SetSetting("/Settings/GraceNoteID", "none");
			SystemSettings.GetInstance().SetSetting("/Settings/TitanTVZipCode", "10001");
		}

		/// <summary>Points the clients at a base URL (a dead one stands for an unreachable service).</summary>
		public static void Point(string url)
		{
			SystemSettings settings = SystemSettings.GetInstance();
			// Each client gets its own path under the same base, so one call moves them all
			// together.
			settings.SetSetting("/Settings/TitanTVServiceUrl", url + "/dataservice.asmx");
			settings.SetSetting("/Settings/GraceNoteListingsUrl", url + "/epg.svc");
			settings.SetSetting("/Settings/GraceNoteApiUrl", url + "/webapi/xml/1.0/");
			settings.SetSetting("/Settings/ViawayServiceUrl", url + "/viaway");
			settings.SetSetting("/Settings/VirtualHeadEndUrl", url + "/headend");
		}

		/// <summary>
		/// Probes one lineup request; any WebException, whether refused connection or error status,
		/// counts as not answering yet.
		/// </summary>
		private bool Answers()
		{
			try
			{
				new WebClient().DownloadString(Url + "/viaway/lineups?zip=0");
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			server.Kill();
		}
	}

	[Collection("install")]
	public class EPGTests : IClassFixture<GuideServer>
	{
		/// <summary>
		/// Computed once for the class: the next UTC day at midnight, so the test events lie in the
		/// future.
		/// </summary>
		private static readonly DateTime tomorrow = DateTime.UtcNow.Date.AddDays(1);
		private readonly GuideServer server;

		public EPGTests(GuideServer server)
		{
			TestInstall.Ensure();
			this.server = server;
		}

		/// <summary>
		/// Saves a DVB-T channel whose name is its EPG source and reads it back to get its ID. A
		/// SID of 0 gives TSID 7000 and ONID 0; SID 7101 gives TSID 14101 and ONID 9018.
		/// </summary>
		private static Channel NewChannel(string epgSource, int sid = 0)
		{
			Channel channel = new Channel { SourceType = "DVB-T", PreferredName = epgSource, Description = "", SID = sid, TSID = 7000 + sid, ONID = sid == 0 ? 0 : 9018, Frequency = 650000, EpgSource = epgSource };
			channel.Save();
			// Last picks the newest match, in case an earlier channel with the same source is
			// still stored.
			return Channel.GetAllChannels().Last(c => c.EpgSource == epgSource);
		}

		/// <summary>
		/// Copies the channel's IDs into a new event; the end is start plus minutes, and text
		/// fields are empty strings, not null.
		/// </summary>
		private static EPGEvent Event(Channel channel, int eventID, DateTime start, int minutes, string title, string groupID = "", string gnID = "")
		{
			return new EPGEvent { channelID = channel.ID, tsid = channel.TSID, onid = channel.ONID, sid = channel.SID, eventID = eventID, startTime = start, endTime = start.AddMinutes(minutes), name = title, description = "", subtitle = "", groupID = groupID, gnID = gnID, genre1 = "", genre2 = "", artworkURL = "" };
		}

		private static object Scalar(string sql, params object[] values)
		{
			// Runs one query on a pooled connection and gives the connection back after reading
			// the first value.
			DatabaseHelper helper = DatabaseHelper.GetInstance();
			DbConnection cnn = helper.GetDatabaseConnection();
			DbCommand cmd = helper.CreateCommand(cnn, sql, values);
			object result = cmd.ExecuteScalar();
			helper.FreeDatabaseConnection(cnn);
			return result;
		}

		/// <summary>Runs a guide update as the host does: Start, then IsComplete until it is done.</summary>
		private static void RunUpdate(string filter)
		{
			EPGUpdater updater = EPGUpdater.GetInstance();
			Assert.True(updater.Start(IntPtr.Zero, null, filter));
			// The update must finish within 60 s; IsComplete is polled every 50 ms.
			DateTime until = DateTime.Now.AddSeconds(60);
			while (!updater.IsComplete())
			{
				Assert.True(DateTime.Now < until, "update did not complete");
				Thread.Sleep(50);
			}
		}

		private static string Log()
		{
			return File.ReadAllText(Path.Combine(TestInstall.DataDirectory, "mivolin.log"));
		}

		/// <summary>
		/// XMLTV time in UTC; 20:00 of a day becomes that day's digits followed by "200000 +0000".
		/// </summary>
		private static string XmltvTime(DateTime utc)
		{
			return utc.ToString("yyyyMMddHHmmss") + " +0000";
		}

		[Fact]
		public void XmltvImportFillsTheMatchedChannelInUtcAndASecondImportReplacesIt()
		{
			Channel matched = NewChannel("xmltv:one.example");
			Channel other = NewChannel("xmltv:unlisted.example");
			string file = Path.Combine(TestInstall.DataDirectory, "guide-e1.xml");
			SystemSettings.GetInstance().SetSetting("/Settings/XmltvFilename", file);
			// The first programme starts at 20:00 tomorrow written as +0100, which is 19:00 UTC,
			// and ends at 20:00 +0000. Its title holds a newline and it has two descriptions. The
			// second programme is for a channel no local channel matches.
			File.WriteAllText(file, "<tv><channel id=\"one.example\"><display-name>One</display-name></channel>"
				+ "<programme channel=\"one.example\" start=\"" + tomorrow.AddHours(20).ToString("yyyyMMddHHmm") + "00 +0100\" stop=\"" + XmltvTime(tomorrow.AddHours(20)) + "\">"
				+ "<title>Evening\nNews</title><desc>Short.</desc><desc>The longer description.</desc></programme>"
				+ "<programme channel=\"two.example\" start=\"" + XmltvTime(tomorrow) + "\" stop=\"" + XmltvTime(tomorrow.AddHours(1)) + "\"><title>Elsewhere</title></programme></tv>");

			RunUpdate("XMLTV");

			EPGEvent news = EPGManager.GetInstance().GetListingsForChannel(matched).Single();
			// The newline is dropped from the title and the second, longer description is kept.
			// XMLTV events carry the channel ID in tsid and zero sid and onid.
			Assert.Equal(new object[] { "EveningNews", "The longer description.", tomorrow.AddHours(19), tomorrow.AddHours(20), matched.ID, 0, 0 },
				new object[] { news.name, news.description, news.startTime, news.endTime, news.tsid, news.sid, news.onid });
			Assert.Empty(EPGManager.GetInstance().GetListingsForChannel(other));

			// A second file replaces the stored event; its sub-title ends up in the description.
			File.WriteAllText(file, "<tv><programme channel=\"one.example\" start=\"" + XmltvTime(tomorrow.AddHours(19)) + "\" stop=\"" + XmltvTime(tomorrow.AddHours(20)) + "\"><title>Replacement</title><sub-title>Part 2</sub-title></programme></tv>");
			RunUpdate("XMLTV");
			EPGEvent replacement = EPGManager.GetInstance().GetListingsForChannel(matched).Single();
			Assert.Equal(new[] { "Replacement", "Part 2" }, new[] { replacement.name, replacement.description });

			// With the file gone the update keeps the stored listing and only logs the missing
			// file.
			File.Delete(file);
			RunUpdate("XMLTV");
			Assert.Equal("Replacement", EPGManager.GetInstance().GetListingsForChannel(matched).Single().name);
			Assert.Contains("No recent XMLTV file", Log());
			matched.Delete();
			other.Delete();
		}

		[Fact]
		public void NowNextWhatsOnAndListingsInAWindowComeFromTheStoredEvents()
		{
			Channel channel = NewChannel("default", 7101);
			DateTime now = DateTime.UtcNow;
			// Start of the current UTC hour, so Now covers the present moment.
			DateTime hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			EPGManager.GetInstance().AddNewEpgEvents(new[] { Event(channel, 1, hour, 60, "Now"), Event(channel, 2, hour.AddHours(1), 30, "Next"), Event(channel, 3, hour.AddHours(10), 30, "Later") });

			// At now, the current event and the one after it are returned.
			Assert.Equal(new[] { "Now", "Next" }, EPGManager.GetInstance().GetNowNext(channel, now).Select(e => e.name));
			// GetWhatsOnNow gives a map keyed by each channel's PreferredNumber.
			EPGEvent onNow = EPGManager.GetInstance().GetWhatsOnNow(channel)[channel.PreferredNumber];
			Assert.Equal(new object[] { "Now", hour, channel.ID }, new object[] { onNow.name, onNow.startTime, onNow.channelID });
			Assert.Equal(new[] { "Next", "Later" }, EPGManager.GetInstance().GetListingsForChannel(channel, hour.AddHours(1), hour.AddHours(11)).Select(e => e.name));
			// The eventID read back from a listing finds the same event again through
			// GetEpgEventByOID.
			Assert.Equal("Later", EPGManager.GetInstance().GetEpgEventByOID(EPGManager.GetInstance().GetListingsForChannel(channel).Last().eventID).name);
			// Events of other tests may still be stored, so only a lower bound holds.
			Assert.True(EPGManager.GetInstance().GetListingCount() >= 3);
			channel.Delete();
		}

		[Fact]
		public void SearchAndOtherAiringsFindEventsByGroupTitleAndGuideID()
		{
			Channel channel = NewChannel("GN:S100");
			DateTime start = tomorrow.AddHours(8);
			EPGEvent first = Event(channel, 1, start, 60, "Film Night", "SH1", "EP1");
			// Three Film Night airings share group SH1; two of them share guide ID EP1, and Quiz
			// alone is in SH2.
			EPGManager.GetInstance().AddNewEpgEvents(new[] { first, Event(channel, 2, start.AddHours(2), 60, "Film Night", "SH1", "EP2"), Event(channel, 3, start.AddHours(4), 60, "Film Night", "SH1", "EP1"), Event(channel, 4, start.AddHours(6), 60, "Quiz", "SH2", "EP3") });

			// A search term of "GN:" plus a group ID matches by group; the lowercase "quiz"
			// matches the title.
			Assert.Equal(3, EPGManager.GetInstance().GetListingsForChannel(channel, start, start.AddDays(1), "GN:SH1").Count);
			Assert.Equal(new[] { "Quiz" }, EPGManager.GetInstance().GetListingsForChannel(channel, start, start.AddDays(1), "quiz").Select(e => e.name));
			// With true every airing of the group is returned, the given one included; with false
			// only those with the same guide ID, here at start and start + 4 h.
			Assert.Equal(3, EPGManager.GetInstance().GetOtherAirings(first, true).Count);
			Assert.Equal(new[] { start, start.AddHours(4) }, EPGManager.GetInstance().GetOtherAirings(first, false).Select(e => e.startTime));
			first.groupID = "";
			// Clearing the event's groupID still yields the three airings.
			Assert.Equal(3, EPGManager.GetInstance().GetOtherAirings(first, true).Count);
			Assert.Equal("EP3", EPGManager.GetInstance().GetGNIDForGroup("SH2"));
			channel.Delete();
		}

		[Fact]
		public void ArtworkIsSetForAShowGroupAndEachDeleteEmptiesItsChannelOnly()
		{
			// Channels with no broadcast ids (DLNA, set-top box), whose rows are keyed as each source stores them.
			Channel channel = NewChannel("GN:S200"), titan = NewChannel("Titan:20201"), viaway = NewChannel("VW:20101");
			// Set on the objects only, before the events copy them, so each event is stored with
			// tsid 0 unless overwritten below.
			channel.TSID = titan.TSID = viaway.TSID = 0;
			DateTime start = tomorrow.AddHours(9);
			EPGEvent titanEvent = Event(titan, 3, start, 30, "Titan"), viawayEvent = Event(viaway, 4, start, 30, "Viaway");
			// The two sources key their rows differently: one by the channel's own ID, the other
			// by the station number in its source.
			titanEvent.tsid = titan.ID;
			viawayEvent.tsid = 20101;
			EPGManager.GetInstance().AddNewEpgEvents(new[] { Event(channel, 1, start, 30, "Cartoons", "SH3", "EP4"), Event(channel, 2, start.AddHours(1), 30, "Talk", "SH4", "EP5"), titanEvent, viawayEvent });
			EPGManager.GetInstance().DeleteEventsForChannel(titan);
			EPGManager.GetInstance().DeleteEventsForChannel(viaway);
			// Deleting these two channels' events leaves the two events of the first channel, as
			// the artwork check below shows.
			Assert.Empty(EPGManager.GetInstance().GetListingsForChannel(titan).Concat(EPGManager.GetInstance().GetListingsForChannel(viaway)));

			// Only groupID is set on the event passed, and the artwork goes to the SH3 event
			// alone.
			EPGManager.GetInstance().UpdateArtwork(new EPGEvent { groupID = "SH3" }, "http://127.0.0.1/art/SH3.png");
			Assert.Equal(new[] { "http://127.0.0.1/art/SH3.png", "" }, EPGManager.GetInstance().GetListingsForChannel(channel).Select(e => e.artworkURL));

			EPGManager.GetInstance().DeleteEventsForChannel(channel);
			Assert.Empty(EPGManager.GetInstance().GetListingsForChannel(channel));
			channel.Delete();
			titan.Delete();
			viaway.Delete();
		}

		/// <summary>Adds a device of one ATSC tuner and, per physical channel, a mux of one service sending the tables.</summary>
		private static Board AtscDevice(uint serial, string tables, params int[] channels)
		{
			// Appends to the shared devices.xml and air.xml by replacing their closing tags, so
			// each call adds for the rest of the run. A mux's tsid is "60" joined to the RF
			// number, so channel 45 gets 6045; Find returns null if no board has the serial.
			string devices = Path.Combine(TestInstall.DataDirectory, "devices.xml"), air = Path.Combine(TestInstall.DataDirectory, "air.xml");
			File.WriteAllText(devices, File.ReadAllText(devices).Replace("</Devices>", "<Device name=\"ATSC " + serial + "\" model=\"61\" serial=\"" + serial + "\" tuners=\"1\"><Source type=\"ATSC\"/></Device></Devices>"));
			foreach (int rf in channels)
				File.WriteAllText(air, File.ReadAllText(air).Replace("</Air>", "<Mux source=\"ATSC\" channel=\"" + rf + "\" tsid=\"60" + rf + "\"><Service sid=\"1\" name=\"ATSC " + rf + "\" type=\"1\"/>" + tables + "</Mux></Air>"));
			ServiceFactory.GetInstance(IntPtr.Zero).CheckForNewDevices();
			return Board.GetAllBoards().Find(b => b.SerialNo == serial);
		}

		[Fact]
		public void RatingRegionTableOfAPlayedRecordingIsStored()
		{
			string rrt = "<RRT><rating_region>5</rating_region><version>2</version><rating_region_name>Test Region</rating_region_name>"
				+ "<dimension><dimension_name>Age</dimension_name><graduated_scale>1</graduated_scale>"
				+ "<value><abbrev_rating_value>G</abbrev_rating_value><rating_value>General</rating_value></value>"
				+ "<value><abbrev_rating_value>M</abbrev_rating_value><rating_value>Mature</rating_value></value></dimension>"
				+ "<dimension><dimension_name>Violence</dimension_name><graduated_scale>0</graduated_scale></dimension></RRT>";
			Board board = AtscDevice(64, rrt, 45);
			// TSID 6045 and SID 1 match the service of the mux on RF 45.
			Channel channel = new Channel { SourceType = "ATSC", PreferredName = "Rated", Description = "", SID = 1, TSID = 6045, ServiceType = 1, PreferredNumber = 945 };
			channel.Save(board);
			string file = Path.Combine(TestInstall.DataDirectory, "recordings", "rated.ts");
			NativeMMS.TVServer recorder = new NativeMMS.TVServer();
			// Stopping at once is enough for the file to hold the mux's tables.
			recorder.StartRecordingStreamToFile(945, file, null);
			recorder.StopRecordingStream();

			string regionName = "select rating_region_name from privitiaRatingRegion where rating_region = 5 and version = 2";
			VideoController player = ServiceFactory.GetInstance(IntPtr.Zero).PlayFile(IntPtr.Zero, file);
			// Polls up to 120 × 100 ms = 12 s for the rating region row, calling GetDuration on
			// the player on each pass.
			for (int i = 0; i < 120 && !(Scalar(regionName) is string); i++)
			{
				player.GetDuration();
				Thread.Sleep(100);
			}
			player.Stop();
			Assert.Equal("Test Region", Scalar(regionName));
			EPGManager.GetInstance().SetRRTXml(rrt);

			// Both dimensions are stored, the one without values included.
			Assert.Equal(2L, Scalar("select count(*) from privitiaRatingDimension where rating_region = 5"));
			// Dimension 1 value 2 is Mature, so dimensions and values are numbered from 1 in the
			// order they appear.
			Assert.Equal("Mature", Scalar("select rating_value from privitiaRatingDimensionValues where rating_region = 5 and rating_dimension = 1 and rating_dimension_value = 2"));
			channel.Delete();
		}

		/// <summary>The host's progress display.</summary>
		private class Progress : IEPGUpdaterProgressCallback
		{
			public readonly List<string> States = new List<string>();

			/// <summary>
			/// Records each pair of status lines as "status1 / status2" for the test to search.
			/// </summary>
			public void EPGUpdateState(string status1, string status2)
			{
				States.Add(status1 + " / " + status2);
			}
		}

		[Fact]
		public void UpdateStatusIsInProgressDuringARunOnlyAndProgressIsReported()
		{
			Channel channel = NewChannel("xmltv:status.example");
			string file = Path.Combine(TestInstall.DataDirectory, "guide-e10.xml");
			SystemSettings.GetInstance().SetSetting("/Settings/XmltvFilename", file);
			File.WriteAllText(file, "<tv><programme channel=\"status.example\" start=\"" + XmltvTime(tomorrow) + "\" stop=\"" + XmltvTime(tomorrow.AddHours(1)) + "\"><title>Status</title></programme></tv>");
			Thread.Sleep(1000);

			EPGUpdater updater = EPGUpdater.GetInstance();
			Progress progress = new Progress();
			Assert.True(updater.Start(IntPtr.Zero, progress, "XMLTV"));
			// The status shows an update in progress right after Start returns and clears after
			// IsComplete reports the end.
			Assert.True(EPGUpdateStatus.UpdateInProgress());
			while (!updater.IsComplete())
				Thread.Sleep(50);
			Assert.False(EPGUpdateStatus.UpdateInProgress());
			Assert.Contains("Updating listings for XMLTV channels / Please wait...", progress.States);
			Assert.Equal("Status", EPGManager.GetInstance().GetListingsForChannel(channel).Single().name);
			channel.Delete();
		}

		[Fact]
		public void AStoredEventIsSkippedUntilItsChannelIsRefreshed()
		{
			Channel channel = NewChannel("default", 7102);
			EPGEvent news = Event(channel, 9, tomorrow.AddHours(18), 30, "News");
			EPGEvent nextDay = Event(channel, 9, tomorrow.AddHours(42), 30, "News");
			// The first batch holds the same event twice; the second adds it again together with a
			// copy 24 h later that has the same eventID.
			EPGManager.GetInstance().AddNewEpgEvents(new[] { news, Event(channel, 9, tomorrow.AddHours(18), 30, "News") });
			EPGManager.GetInstance().AddNewEpgEvents(new[] { news, nextDay });
			// One copy of the 18:00 event and the next-day event are stored.
			Assert.Equal(2, EPGManager.GetInstance().GetListingsForChannel(channel).Count);

			// After the channel's events are deleted the same event is stored again.
			EPGManager.GetInstance().DeleteEventsForChannel(channel);
			EPGManager.GetInstance().AddNewEpgEvents(new[] { news });
			Assert.Single(EPGManager.GetInstance().GetListingsForChannel(channel));
			channel.Delete();
		}

		[Fact]
		public void ARestartRemovesTheXmltvListingsAndSkipsTheStoredEvents()
		{
			Channel channel = NewChannel("default", 7104), xmltv = NewChannel("xmltv:restart.example");
			EPGEvent news = Event(channel, 4, tomorrow.AddHours(6), 30, "News");
			EPGManager.GetInstance().AddNewEpgEvents(new[] { news, Event(xmltv, 5, tomorrow.AddHours(6), 30, "Imported") });

			// A new guide manager, as the next start of the program makes.
			EPGManager restarted = (EPGManager)Activator.CreateInstance(typeof(EPGManager), true);
			restarted.AddNewEpgEvents(new[] { news });
			// The new manager still skips the event already stored, so the channel keeps one
			// listing.
			Assert.Single(restarted.GetListingsForChannel(channel));
			Assert.Empty(restarted.GetListingsForChannel(xmltv));
			channel.Delete();
			xmltv.Delete();
		}

		[Fact]
		public void ListingsInAWindowAreTheEventsOverlappingIt()
		{
			Channel channel = NewChannel("default", 7103);
			// Midnight at the end of tomorrow, the boundary the three events are placed around.
			DateTime midnight = tomorrow.AddDays(1);
			EPGManager.GetInstance().AddNewEpgEvents(new[] { Event(channel, 1, midnight.AddHours(-1), 60, "Before"), Event(channel, 2, midnight.AddMinutes(-30), 60, "Across"), Event(channel, 3, midnight.AddHours(1), 60, "After") });

			// The window is midnight to 01:00: Before ends exactly at midnight and After starts
			// exactly at 01:00, so neither overlaps and only Across [23:30, 00:30) is returned.
			Assert.Equal(new[] { "Across" }, EPGManager.GetInstance().GetListingsForChannel(channel, midnight, midnight.AddHours(1)).Select(e => e.name));
			// At 02:00 After has just ended and nothing follows, so the list is empty.
			Assert.Empty(EPGManager.GetInstance().GetNowNext(channel, midnight.AddHours(2)));
			channel.Delete();
		}

		[Fact]
		public void ListingsServiceGivesProvidersLineupsAndSevenDaysOfTheStationChannels()
		{
			DataService service = new DataService();
			Assert.Equal("digital_cable", service.RequestProvidersZip("YOUR_APPLICATION_ID", "10001").Provider.Single(p => p.ProviderId == "4002").ServiceType);
			Assert.Equal(504, service.RequestLineupData2("49757", "4002").Stations.Single(st => st.station_id == 20201).rf_channel);
			Channel titan = NewChannel("Titan:20201");
			EPGManager.GetInstance().StartTitanDownloader("4002");
			// Today's local midnight in UTC plus six days: the first day of the seven whose events
			// end the wait.
			DateTime lastDay = DateTime.Now.Date.ToUniversalTime().AddDays(6);
			// The downloader runs in the background; this waits up to 300 × 100 ms = 30 s for an
			// event on the last day.
			for (int i = 0; i < 300 && !EPGManager.GetInstance().GetListingsForChannel(titan).Any(e => e.startTime >= lastDay); i++)
				Thread.Sleep(100);

			List<EPGEvent> events = EPGManager.GetInstance().GetListingsForChannel(titan);
			Assert.Equal(7, events.Select(e => e.startTime.Date).Distinct().Count());
			Assert.Contains(events, e => e.name == "Midnight Express Run" && e.description == "A courier has one night to cross the country.");
			titan.Delete();
		}

		[Fact]
		public void GuideUpdateFillsGuideChannelsWithRanksEpisodesAndArtwork()
		{
			Channel channel = NewChannel("GN:20102");
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "true");
			RunUpdate("XMLTV");
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "false");

			List<EPGEvent> events = EPGManager.GetInstance().GetListingsForChannel(channel);
			// More than one event per hour over seven days.
			Assert.True(events.Count > 7 * 24);
			EPGEvent cooking = events.First(e => e.name == "Kitchen Masters");
			Assert.Equal(new object[] { 7, "Cooking", server.Url + "/images/show/103.png" }, new object[] { cooking.rank, cooking.genre1, cooking.artworkURL });
			Assert.NotEqual(0L, Scalar("select count(*) from privitiaServiceEvents where channel_id = ? and season > 0 and episode > 0", channel.ID));
			// The artwork file is named by the uppercase hex MD5 of the title's ASCII bytes, the
			// dashes BitConverter adds removed.
			string artwork = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("Kitchen Masters"))).Replace("-", "");
			Assert.True(File.Exists(Path.Combine(TestInstall.DataDirectory, "Artwork", artwork + ".png")));
			channel.Delete();
		}

		[Fact]
		public void StopDuringTheGuideServiceUpdateEndsItsDownload()
		{
			Channel channel = NewChannel("GN:20101");
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "true");
			EPGUpdater updater = EPGUpdater.GetInstance();
			Assert.True(updater.Start(IntPtr.Zero, null, "XMLTV"));
			// One poll before Stop, then up to 50 × 100 ms = 5 s to see whether any listings
			// arrive anyway.
			updater.IsComplete();
			updater.Stop();
			for (int i = 0; i < 50 && EPGManager.GetInstance().GetListingsForChannel(channel).Count == 0; i++)
				Thread.Sleep(100);
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "false");
			Assert.Empty(EPGManager.GetInstance().GetListingsForChannel(channel));
			channel.Delete();
		}

		[Fact]
		public void GuideListingsOfAProgrammeWithoutSeasonAreRead()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			// Serves exactly one request: a JSON array of a film without Season and an episode
			// with it; a second request would get no answer.
			listener.BeginGetContext(result =>
			{
				HttpListenerResponse response = listener.EndGetContext(result).Response;
				// A film, then an episode.
				byte[] body = System.Text.Encoding.UTF8.GetBytes("[{\"ChannelId\":\"20101\",\"Title\":\"Film\",\"Rank\":\"0\",\"StartTime\":\"2030-07-01 20:00:00\",\"EndTime\":\"2030-07-01 22:00:00\"},"
					+ "{\"ChannelId\":\"20101\",\"Title\":\"Series\",\"Rank\":\"0\",\"Season\":\"2\",\"Episode\":\"5\",\"StartTime\":\"2030-07-01 22:00:00\",\"EndTime\":\"2030-07-01 23:00:00\"}]");
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}, null);
			SystemSettings.GetInstance().SetSetting("/Settings/GraceNoteListingsUrl", url + "epg.svc");
			Dictionary<string, List<EPGEvent>> listings = GraceNoteHelper.GetInstance().GetListingsForStations(new List<string> { "20101" });
			// The fixture's URLs are restored before the asserts so a failure here cannot leave
			// the setting on the closed listener.
			GuideServer.Point(server.Url);
			listener.Stop();
			// A missing season reads as 0.
			Assert.Equal(new object[] { "Film", 0, "Series", 2 }, listings["20101"].SelectMany(e => new object[] { e.name, e.season }));
		}

		[Fact]
		public void GuideLookupsGiveProvidersLineupsNumbersAndStations()
		{
			GraceNoteHelper guide = GraceNoteHelper.GetInstance();
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "true");
			Assert.Equal(new[] { "4001", "4002" }, guide.GetProviders("10001").Select(p => p.providerID));
			Assert.Equal("GN:20101", guide.GetATSCMajorMinorMap("4001")["7.1"]);
			Assert.Equal("GN:20101", guide.GetLineup("4002").Single(c => c.PreferredNumber == 507).EpgSource);
			Channel dvb = new Channel { SourceType = "DVB-T", PreferredName = "Kanal Eins", Description = "", ONID = 8468, TSID = 4100, SID = 4164, EpgSource = "default" };
			guide.AttemptGraceNoteMapping(dvb);
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "false");
			// The unsaved channel can be read back by its ID after the mapping call, which has
			// stored it with the guide source found.
			Assert.Equal("GN:30101", Channel.GetChannelByOID(dvb.ID).EpgSource);
			Assert.Equal("Scores and highlights of the day.", guide.DownloadDescriptionForShow("105"));
			dvb.Delete();
		}

		[Fact]
		public void ViawayAndVirtualHeadEndChannelsGetTheirListings()
		{
			string reason;
			Assert.Equal(new[] { "Local Broadcast (Antenna)", "Metro Digital Cable" }, ViawayHelper.GetInstance().GetLineupsForZipcode("10001", out reason).Select(l => l.ToString()));
			string xml;
			Assert.Equal("VW:20102", ViawayHelper.GetInstance().GetChannelsForLineup("4001", out xml).Single(c => c.FormattedPreferredNumber == "7.2").EpgSource);
			Channel guide = NewChannel("GN:20102");
			Channel viaway = NewChannel("VW:20101");
			// A DLNA channel has no broadcast ids.
			new Channel { SourceType = "DLNA", PreferredName = "Headend", Description = "", EpgSource = "VH:20301" }.Save();
			Channel headEnd = Channel.GetAllChannels().Last(c => c.EpgSource == "VH:20301");
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values ('Headend', 'DLNA', 43692, 4242)");
			// The source is attached to the newest board row, the one just inserted.
			TestInstall.Sql("insert into privitiaBoardSources (board_id, device_source_id, source_type) select max(id), 1, 'DLNA' from privitiaBoards");
			Board board = Board.GetAllBoards().Last();
			headEnd.CreateMapping(board);

			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "true");
			RunUpdate("XMLTV");
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "false");
			Assert.Contains(EPGManager.GetInstance().GetListingsForChannel(viaway), e => e.name == "Harbour Lights" && e.subtitle.StartsWith("Episode "));
			// At least four listings per day over seven days.
			Assert.True(EPGManager.GetInstance().GetListingsForChannel(headEnd).Count > 7 * 4);
			Assert.NotEmpty(EPGManager.GetInstance().GetListingsForChannel(guide));

			// Mapped to another station, the channel's listings are that station's only.
			headEnd.EpgSource = "VH:20101";
			headEnd.Save();
			RunUpdate("XMLTV");
			// After the move the stored count equals what the helper form returns for the new
			// station, so none of the old station's listings remain.
			Assert.Equal(new VirtualHeadEndHelperForm(board).GetListingsForStations(headEnd, out reason).Count, EPGManager.GetInstance().GetListingsForChannel(headEnd).Count);

			// Port 1 on loopback has no server, so every guide client fails during this run.
			GuideServer.Point("http://127.0.0.1:1");
			RunUpdate("XMLTV");
			GuideServer.Point(server.Url);
			Assert.Contains("Unexpected error getting the Viaway listings of station 20101", Log());
			// An unreachable service keeps the listings stored.
			Assert.NotEmpty(EPGManager.GetInstance().GetListingsForChannel(viaway));
			Assert.NotEmpty(EPGManager.GetInstance().GetListingsForChannel(headEnd));
			guide.Delete();
			viaway.Delete();
			headEnd.Delete();
		}

		[Fact]
		public void AVirtualHeadEndUpdateGoesOnToTheXmltvChannels()
		{
			Channel headEnd = NewChannel("VH:20301");
			Channel xmltv = NewChannel("xmltv:headend.example");
			string file = Path.Combine(TestInstall.DataDirectory, "guide-e6.xml");
			SystemSettings.GetInstance().SetSetting("/Settings/XmltvFilename", file);
			File.WriteAllText(file, "<tv><programme channel=\"headend.example\" start=\"" + XmltvTime(tomorrow) + "\" stop=\"" + XmltvTime(tomorrow.AddHours(1)) + "\"><title>Later</title></programme></tv>");

			EPGUpdater updater = EPGUpdater.GetInstance();
			Assert.True(updater.Start(IntPtr.Zero, null, "XMLTV"));
			// Polled without a pause.
			DateTime until = DateTime.Now.AddSeconds(60);
			while (!updater.IsComplete())
				Assert.True(DateTime.Now < until, "update did not complete");
			Assert.Equal("Later", EPGManager.GetInstance().GetListingsForChannel(xmltv).Single().name);
			headEnd.Delete();
			xmltv.Delete();
		}

		/// <summary>The channels of the antenna lineup, saved as the set-top box page saves them.</summary>
		private static List<Channel> ViawayChannels()
		{
			string xml;
			List<Channel> channels = ViawayHelper.GetInstance().GetChannelsForLineup("4001", out xml);
			foreach (Channel channel in channels)
			{
				// Both SourceType and Description become "Analog".
				channel.SourceType = channel.Description = "Analog";
				channel.Save();
			}
			return channels;
		}

		[Fact]
		public void ViawayUpdateReplacesItsStationsListingsAndKeepsTheGuideServicesListings()
		{
			Channel guide = NewChannel("GN:20102");
			Channel viaway = ViawayChannels()[0];
			Channel sameStation = NewChannel(viaway.EpgSource);
			EPGEvent stale = Event(viaway, 1, tomorrow.AddHours(2), 30, "Stale");
			// The stale event is keyed by the station number after the three-character source
			// prefix; "VW:20101" gives 20101.
			stale.tsid = int.Parse(viaway.EpgSource.Substring(3));
			EPGManager.GetInstance().AddNewEpgEvents(new[] { stale });
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "true");
			RunUpdate("XMLTV");
			SystemSettings.GetInstance().SetSetting("/Settings/IEIT", "false");

			Assert.NotEmpty(EPGManager.GetInstance().GetListingsForChannel(guide));
			List<EPGEvent> events = EPGManager.GetInstance().GetListingsForChannel(viaway);
			Assert.DoesNotContain(events, e => e.name == "Stale");
			Assert.Contains(events, e => e.name == "City Morning News");
			// A second channel with the same source gets the same number of listings.
			Assert.Equal(events.Count, EPGManager.GetInstance().GetListingsForChannel(sameStation).Count);
			guide.Delete();
			viaway.Delete();
			sameStation.Delete();
		}

		[Fact]
		public void ViawayUpdateGivesEveryStationItsListingsOnEachRun()
		{
			// Six stations, five of them downloaded at once.
			List<Channel> channels = ViawayChannels();
			foreach (string station in new[] { "30101", "30102" })
				channels.Add(NewChannel("VW:" + station));
			// Every channel must have listings after each of ten runs, not only the first.
			for (int run = 0; run < 10; run++)
			{
				RunUpdate("XMLTV");
				Assert.All(channels, c => Assert.NotEmpty(EPGManager.GetInstance().GetListingsForChannel(c)));
			}
			channels.ForEach(c => c.Delete());
		}

		[Fact]
		public void BroadcastScanStoresTheEventsSentOnTheChannelsMux()
		{
			string air = Path.Combine(TestInstall.DataDirectory, "air.xml");
			// A DVB-T mux with service 77, carrying events for 77 and for 78, a service the
			// channel list does not have.
			File.WriteAllText(air, File.ReadAllText(air).Replace("</Air>", "<Mux source=\"DVB-T\" frequency=\"858000\" tsid=\"4321\" onid=\"4322\"><Service sid=\"77\" name=\"Guide One\" type=\"1\"><Stream pid=\"701\" type=\"2\"/></Service>"
				+ "<Event sid=\"77\" start=\"18:00\" minutes=\"60\" title=\"Evening Guide\"/><Event sid=\"78\" start=\"18:00\" minutes=\"60\" title=\"Elsewhere\"/></Mux></Air>"));
			ServiceFactory.GetInstance(IntPtr.Zero).CheckForNewDevices();
			// Numbered first, so that the scan tunes its mux before the other tests' channels.
			Channel channel = new Channel { SourceType = "DVB-T", PreferredName = "Guide One", Description = "", SID = 77, TSID = 4321, ONID = 4322, Frequency = 858000, ServiceType = 1, EpgSource = "default", PreferredNumber = -1 };
			channel.Save(Board.GetAllBoards().First(b => b.Present && b.SupportsDVBT));
			// One second per frequency keeps the scan short.
			SystemSettings.GetInstance().SetSetting("/Settings/EITSecondsPerFreq", "1");

			RunUpdate("DVB-T");

			List<EPGEvent> events = EPGManager.GetInstance().GetListingsForChannel(channel);
			Assert.Equal(8, events.Count);
			// Events come back in start order; the third is the one the mux sends at 18:00
			// tomorrow.
			Assert.Equal(new object[] { "Evening Guide", tomorrow.AddHours(18) }, new object[] { events[2].name, events[2].startTime });
			channel.Delete();
		}

		[Fact]
		public void BroadcastScanTunesEachAtscMuxThatTheChannelScanFound()
		{
			Board board = AtscDevice(62, "<Event sid=\"1\" start=\"18:00\" minutes=\"60\" title=\"Evening\"/>", 41, 43);
			// The channel scan over RF 41 and 43 finds the service of each mux.
			List<Channel> found = ScanTests.RunScanner(new MivoLin.MultiMedia.DeviceScanning.ScanATSC(board, new List<int> { 41, 43 }), board);
			// Numbered first, so that the guide scan tunes their muxes before the other tests' channels.
			found.ForEach(c => { c.PreferredNumber = -2; c.Save(); });
			SystemSettings.GetInstance().SetSetting("/Settings/EITSecondsPerFreq", "1");

			RunUpdate("ATSC");

			// Each channel of the two muxes gets its own eight events.
			Assert.Equal(new[] { 8, 8 }, found.Select(c => EPGManager.GetInstance().GetListingsForChannel(c).Count));
			found.ForEach(c => c.Delete());
		}

		[Fact]
		public void XmltvTimesAreReadInTheirZoneOrOffset()
		{
			// Parses with ParseToLocalTime and converts the result to UTC for comparison.
			Func<string, DateTime> utc = text => XmltvHelper.ParseToLocalTime(text).ToUniversalTime();
			Assert.Equal(new DateTime(2030, 7, 1, 11, 0, 0), utc("20300701120000 +0100"));
			// Twelve digits without seconds are accepted; 12:00 at -05:30 is 17:30 UTC.
			Assert.Equal(new DateTime(2030, 7, 1, 17, 30, 0), utc("203007011200 -05:30"));
			// EST is 16:00 UTC for July and 17:00 for January, so the name is read as a zone with
			// summer time, not a fixed offset; CET and GMT behave the same, July giving 10:00 and
			// 11:00.
			Assert.Equal(new DateTime(2030, 7, 1, 16, 0, 0), utc("20300701120000 EST"));
			Assert.Equal(new DateTime(2030, 1, 1, 17, 0, 0), utc("20300101120000 EST"));
			Assert.Equal(new DateTime(2030, 7, 1, 10, 0, 0), utc("20300701120000 CET"));
			Assert.Equal(new DateTime(2030, 7, 1, 11, 0, 0), utc("20300701120000 GMT"));
			Assert.Equal(new DateTime(2030, 7, 1, 12, 0, 0), utc("20300701120000 UTC"));
			Assert.Equal(new DateTime(2030, 1, 1, 12, 0, 0), utc("20300101120000 WET"));
			// With no zone the time comes back as written, with no conversion.
			Assert.Equal(new DateTime(2030, 1, 1, 12, 0, 0), XmltvHelper.ParseToLocalTime("20300101120000"));
			// Ten digits are too short and throw a FormatException.
			Assert.Throws<FormatException>(() => XmltvHelper.ParseToLocalTime("2030010112"));
		}
	}
}
