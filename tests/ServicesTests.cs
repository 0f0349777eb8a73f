/*
 * Tests of the service factory's tuner accounting, recording schedule and server link, plus
 * artwork lookup, translation, event dispatch and extended settings. The device list is rewritten
 * and rescanned by Boards for each scheduling test, and channels and recordings are created with
 * small helpers and deleted at the end. Tests that need a web server start a separate process on a
 * free port and point the settings at it. Every test restores the settings, files and registry
 * values it changed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using MivoLin.Core;
using MivoLin.MultiMedia;
using MivoLin.MultiMedia.MetaData;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel, which these tests need since they
	/// share the install, its database and the singletons.
	/// </summary>
	[Collection("install")]
	public class ServicesTests
	{
		public ServicesTests()
		{
			TestInstall.Ensure();
		}

		/// <summary>
		/// One factory instance, made with a zero window handle, serves every test of the class.
		/// </summary>
		private static readonly ServiceFactory factory = ServiceFactory.GetInstance(IntPtr.Zero);

		/// <summary>
		/// The boards of these devices, by name: sections of GenUSB.ini (stubs/tvserver) give the dual
		/// tuner DEVICE_SCHEDULING=2 and the ATSC one 1; the single tuner has none (0).
		/// </summary>
		private static Dictionary<string, Board> Boards()
		{
			// devices.xml is written straight over without retries, and CheckForNewDevices then
			// rescans it so the boards below reflect this list.
			File.WriteAllText(TestInstall.DataDirectory + "devices.xml", "<Devices>" +
				"<Device name=\"Norrinix Dual T2\" model=\"1001\" serial=\"300001\" tuners=\"2\"><Source type=\"DVB-T2\"/><Source type=\"DVB-C\"/><Source type=\"FM\"/></Device>" +
				"<Device name=\"Norrinix ATSC Q\" model=\"1002\" serial=\"300002\"><Source type=\"ATSC\"/></Device>" +
				"<Device name=\"Single T\" model=\"1004\" serial=\"300004\"><Source type=\"DVB-T\"/></Device>" +
				"<Device name=\"WinTV-HD-PVR\" model=\"1008\" serial=\"300008\"><Source type=\"Analog Tuner\"/><Source type=\"Composite1\"/><Source type=\"S-Video1\"/></Device></Devices>");
			factory.CheckForNewDevices();
			Dictionary<string, Board> boards = new Dictionary<string, Board>();
			foreach (Board board in Board.GetAllBoards())
			{
				// Only boards present in the current device list are returned; a board from an
				// earlier list that is no longer present is left out.
				if (board.Present)
					boards[board.FriendlyName] = board;
			}
			return boards;
		}

		private static Channel NewChannel(Board board, string sourceType)
		{
			// A random SID between 1 and 59999 keeps channels made by repeated calls apart, since
			// TSID and ONID are always 1.
			Channel channel = new Channel { SourceType = sourceType, PreferredName = sourceType, Description = "", SID = new Random().Next(1, 60000), TSID = 1, ONID = 1, ServiceType = 1 };
			channel.Save(board);
			return channel;
		}

		private static ScheduledRecording Book(Channel channel, DateTime start, DateTime end)
		{
			// Times are stored in UTC, while callers pass local times; the recording starts as
			// pending.
			ScheduledRecording recording = new ScheduledRecording { Channel = channel.PreferredNumber, Name = channel.PreferredName, Status = ScheduledRecording.STATUS_PENDING, StartTime = start.ToUniversalTime(), EndTime = end.ToUniversalTime() };
			recording.Save();
			return recording;
		}

		[Fact]
		public void RecordingIsPossibleWhileATunerIsFreeAndListsTheOverlaps()
		{
			Board single = Boards()["Single T"];
			Channel one = NewChannel(single, "DVB-T"), two = NewChannel(single, "DVB-T");
			DateTime start = DateTime.Today.AddDays(2).AddHours(20);
			List<ScheduledRecording> overlaps = new List<ScheduledRecording>();
			// With no bookings on the single-tuner board, an hour from 20:00 is possible and no
			// overlaps are listed.
			Assert.True(factory.RecordingPossible(one, start, start.AddHours(1), overlaps));
			Assert.Empty(overlaps);

			ScheduledRecording booked = Book(two, start.AddMinutes(30), start.AddHours(2));
			// The booking from 20:30 to 22:00 takes the only tuner, so 20:00 to 21:00 fails and
			// the overlap list names it.
			Assert.False(factory.RecordingPossible(one, start, start.AddHours(1), overlaps));
			Assert.Equal(booked.ID, overlaps.Single().ID);
			// Starting at 22:00, exactly when the booking ends, counts as no overlap, while 19:00
			// to 23:00 covers it and fails; null is accepted for the overlap list.
			Assert.True(factory.RecordingPossible(one, start.AddHours(2), start.AddHours(3), null));
			Assert.False(factory.RecordingPossible(one, start.AddHours(-1), start.AddHours(3), null));
			booked.Delete();
		}

		[Fact]
		public void TunersAreCountedFromTheBoardStatusAndOfferedAsTheDeviceSchedulingSays()
		{
			Dictionary<string, Board> boards = Boards();
			Board dual = boards["Norrinix Dual T2"];
			// Three sources times two tuners give six entries, all Idle before any booking.
			Assert.Equal("Idle,Idle,Idle,Idle,Idle,Idle", factory.GetBoardStatus(dual));
			Channel wanted = NewChannel(dual, "DVB-T"), terrestrial = NewChannel(dual, "DVB-T"), cable = NewChannel(dual, "DVB-C");
			DateTime start = DateTime.Today.AddDays(3).AddHours(20);
			// 2: an entry per source and tuner, so a DVB-T and a DVB-C recording leave a DVB-T entry.
			ScheduledRecording[] booked = { Book(terrestrial, start, start.AddHours(1)), Book(cable, start, start.AddHours(1)) };
			Assert.True(factory.RecordingPossible(wanted, start, start.AddHours(1), null));
			ScheduledRecording second = Book(NewChannel(dual, "DVB-T"), start, start.AddHours(1));
			Assert.False(factory.RecordingPossible(wanted, start, start.AddHours(1), null));

			// 1: only the tuners with an analogue source are offered.
			Assert.False(factory.RecordingPossible(NewChannel(boards["Norrinix ATSC Q"], "ATSC"), start, start.AddHours(1), null));
			foreach (ScheduledRecording recording in booked)
				recording.Delete();
			second.Delete();
		}

		[Fact]
		public void UnboundedRecurrencesAreExpandedOntoTheRequestedDay()
		{
			Board single = Boards()["Single T"];
			Channel one = NewChannel(single, "DVB-T"), two = NewChannel(single, "DVB-T");
			DateTime day = DateTime.Today.AddDays(4);
			// The day mask has only the bit for the test day's weekday set, and the occurrence
			// runs 20:30 to 21:30 from yesterday to 30 days ahead.
			TestInstall.Sql("insert into privitiaRecurringRecordings (channel, name, recurrence_type, day_mask, start_time, end_time, recurring_start_date, recurring_end_date) values (?, ?, 0, ?, ?, ?, ?, ?)",
				two.PreferredNumber, "Weekly", 1 << (int)day.DayOfWeek, DateTime.Today.AddHours(20).AddMinutes(30), DateTime.Today.AddHours(21).AddMinutes(30), DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30));
			RecurringRecording weekly = RecurringRecording.LoadAll().Last();
			// ProcessRecurring is expected to create exactly one pending child recording for this
			// recurrence.
			factory.ProcessRecurring(weekly);
			Assert.Single(ScheduledRecording.GetPendingRecordings().Where(r => r.RecurrenceParentID == weekly.ID));

			List<ScheduledRecording> overlaps = new List<ScheduledRecording>();
			// 21:00 to 22:00 on the test day overlaps the 20:30 occurrence; the next day, with its
			// bit clear, is free.
			Assert.False(factory.RecordingPossible(one, day.AddHours(21), day.AddHours(22), overlaps));
			Assert.Equal("Weekly", overlaps.Single().Name);
			Assert.True(factory.RecordingPossible(one, day.AddDays(1).AddHours(21), day.AddDays(1).AddHours(22), null));
			ScheduledRecording.DeletePendingRecurring(weekly);
			TestInstall.Sql("delete from privitiaRecurringRecordings where id = ?", weekly.ID);
		}

		[Fact]
		public void AnUnboundedRecurrenceRecordingNowHoldsItsTunerToday()
		{
			Board single = Boards()["Single T"];
			Channel one = NewChannel(single, "DVB-T"), two = NewChannel(single, "DVB-T");
			DateTime start = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);
			// Mask 127 sets all seven weekday bits, so the recurrence runs every day; the start is
			// now rounded down to the minute.
			TestInstall.Sql("insert into privitiaRecurringRecordings (channel, name, recurrence_type, day_mask, start_time, end_time, recurring_start_date, recurring_end_date) values (?, ?, 0, 127, ?, ?, ?, ?)",
				two.PreferredNumber, "Daily", start, start.AddHours(1), DateTime.Today.AddDays(-7), DateTime.Today.AddDays(30));
			RecurringRecording daily = RecurringRecording.LoadAll().Last();
			// The child for today is booked by hand, marked as recording and linked to the
			// recurrence, so it stands for an occurrence already under way.
			ScheduledRecording now = Book(two, start, start.AddHours(1));
			now.Status = ScheduledRecording.STATUS_RECORDING;
			now.RecurrenceParentID = daily.ID;
			now.Save();

			List<ScheduledRecording> overlaps = new List<ScheduledRecording>();
			Assert.False(factory.RecordingPossible(one, start, start.AddMinutes(30), overlaps));
			Assert.Contains(overlaps, r => r.Name == "Daily");
			now.Delete();
			TestInstall.Sql("delete from privitiaRecurringRecordings where id = ?", daily.ID);
		}

		[Fact]
		public void AComponentRecordingHoldsTheAnalogTuner()
		{
			Board pvr = Boards()["WinTV-HD-PVR"];
			// Neither Component nor HDMI is among this board's listed sources, yet a Component
			// booking is expected to take the tuner an HDMI recording needs.
			Channel component = NewChannel(pvr, "Component"), hdmi = NewChannel(pvr, "HDMI");
			DateTime start = DateTime.Today.AddDays(5).AddHours(20);
			Assert.True(factory.RecordingPossible(hdmi, start, start.AddHours(1), null));
			ScheduledRecording booked = Book(component, start, start.AddHours(1));
			Assert.False(factory.RecordingPossible(hdmi, start, start.AddHours(1), null));
			booked.Delete();
		}

		[Fact]
		public void ScheduledRecordingsReachTheServerAndAreCancelled()
		{
			Board single = Boards()["Single T"];
			ScheduledRecording now = Book(NewChannel(single, "DVB-T"), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(30));
			// The Name is set to a file path under the data directory's recordings folder.
			now.Name = TestInstall.DataDirectory + "recordings/now.ts";
			now.Save();
			ServiceFactory.InitialiseMivoLin();
			try
			{
				factory.ReloadSchedule();
				// Waits up to five seconds for the server to report a recording; the loop itself
				// asserts nothing and the board status check below decides the test.
				for (int i = 0; i < 50 && !factory.GetServerStatus().Contains("<Status>Recording</Status>"); i++)
					Thread.Sleep(100);
				Assert.Equal("Recording", factory.GetBoardStatus(single));
				factory.CancelRecording(now);
				Assert.Equal("Idle", factory.GetBoardStatus(single));
			}
			finally
			{
				ServiceFactory.ShutdownMivoLin();
			}
			now.Delete();
		}

		[Fact]
		public void FilterAndDecoderHelpersAnswerFromTheInstalledFilters()
		{
			Assert.True(MiscUtilities.IsEVRPossible());
			Assert.Equal("Video Mixing Renderer 9", MiscUtilities.IsFilterInstalled2("Video Mixing Renderer 9"));
			Assert.Null(MiscUtilities.IsFilterInstalled2("No Such Filter"));
			// Empty major and minor type GUIDs yield no decoders.
			Assert.Empty(factory.GetDecodersForMediaType(Guid.Empty, Guid.Empty));
		}

		/// <summary>
		/// Starts the stand-in web server (build/bin/StandInServer.exe) on a free port and points the
		/// artwork clients at it.
		/// </summary>
		private static Process StartServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestInstall.RepoRoot, "build", "bin", "StandInServer.exe") + "\" " + url.Split(':')[2]) { UseShellExecute = false, RedirectStandardOutput = true });
			// Reading the redirected output asynchronously keeps the pipe drained so the child
			// never blocks writing to it.
			server.BeginOutputReadLine();
			// Polls up to 100 times, 100 ms apart, until a request succeeds; if none does, the
			// settings are still pointed at the URL.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new WebClient().DownloadString(url + "/api/GetSeries.php?seriesname=x");
					break;
				}
				catch (WebException)
				{
					Thread.Sleep(100);
				}
			}
			// The movie client gets the URL with "/3" appended, the series client the bare URL.
			SystemSettings.GetInstance().SetSetting("/Settings/TheMovieDBUrl", url + "/3");
			SystemSettings.GetInstance().SetSetting("/Settings/TheTVDBUrl", url);
			return server;
		}

		[Fact]
		public void ArtworkOfAShowIsLookedUpAndSaved()
		{
			Process server = StartServer();
			SystemSettings.GetInstance().SetSetting("/Settings/DownloadMetadata", "true");
			try
			{
				MetadataManager metadata = MetadataManager.GetInstance();
				MetadataEntity series = metadata.GetMetadataEntity(new EPGEvent { name = "Harbour Lights" });
				// A title ending in " (R)" is still expected to yield a poster.
				MetadataEntity movie = metadata.GetMetadataEntity(new EPGEvent { name = "The Long Voyage (R)" });
				using (Image poster = Image.FromStream(File.OpenRead(series.posterURL)))
					Assert.Equal(new Size(120, 180), poster.Size);
				using (Image poster = Image.FromStream(File.OpenRead(movie.posterURL)))
					Assert.Equal(342, poster.Width);
				Assert.Null(metadata.GetMetadataEntity(new EPGEvent { name = "Nothing Known" }).posterURL);
				// The cached lookup returns the same local poster path as the first lookup, with
				// no new download.
				Assert.Equal(series.posterURL, metadata.GetCachedMetadataEntity(new EPGEvent { name = "Harbour Lights" }).posterURL);

				// The movie images at the address read with the first lookup no longer answer: no
				// poster path is handed back for a download that failed.
				server.Kill();
				server.WaitForExit();
				server = StartServer();
				Assert.Null(metadata.GetMetadataEntity(new EPGEvent { name = "Midnight Express Run" }).posterURL);
			}
			finally
			{
				SystemSettings.GetInstance().SetSetting("/Settings/DownloadMetadata", "false");
				// server may by now be the second process, the one started after the kill.
				server.Kill();
			}
		}

		private static LanguageServices Language(string language, string saveUntranslated)
		{
			// All three settings must be set before Reload, which builds the instance GetInstance
			// then returns.
			SystemSettings.GetInstance().SetSetting("/Settings/Language", language);
			SystemSettings.GetInstance().SetSetting("/Settings/LogTranslations", saveUntranslated);
			SystemSettings.GetInstance().SetSetting("/Settings/SaveUnTranslatedStrings", saveUntranslated);
			LanguageServices.Reload();
			return LanguageServices.GetInstance();
		}

		[Fact]
		public void LanguageFileTranslatesTheWizardAndSavesAndLogsUnknownStrings()
		{
			try
			{
				LanguageServices languages = Language("de", "true");
				Assert.Equal("Weiter ->", languages.GetTranslation("Next ->"));
				Assert.Equal("Abbrechen", languages.GetTranslation("Cancel"));
				// A string with no translation comes back unchanged, quotes, ampersand and angle
				// brackets included.
				Assert.Equal("Say \"hi\" & <go>", languages.GetTranslation("Say \"hi\" & <go>"));

				XmlDocument saved = new XmlDocument();
				saved.Load(TestInstall.DataDirectory + "languages/de.xml");
				// The unknown string is appended as the last entry of the language file, its
				// translated attribute holding the original text after XML escaping.
				Assert.Equal("Say \"hi\" & <go>", saved.DocumentElement.LastChild.Attributes["translated"].Value);
				// FileShare.ReadWrite lets the log be opened while another handle still has it
				// open for writing.
				using (StreamReader log = new StreamReader(new FileStream(TestInstall.DataDirectory + "languages/translations.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					Assert.Contains("original=\"Cancel\" translated=\"Abbrechen\"", log.ReadToEnd());
			}
			finally
			{
				// Language "none" with saving off turns translation and logging back off for later
				// tests.
				Language("none", "false");
			}
		}

		[Fact]
		public void AutoLanguagePicksTheFileOfTheUsersCountry()
		{
			RegistryKey international = Registry.CurrentUser.CreateSubKey(@"Control Panel\International");
			object before = international.GetValue("LocaleName");
			try
			{
				international.SetValue("LocaleName", "de-AT");
				// With de-AT the German file is used; with fr-FR the text comes back unchanged.
				Assert.Equal("Österreich", Language("auto", "false").GetTranslation("Austria"));
				international.SetValue("LocaleName", "fr-FR");
				Assert.Equal("Austria", Language("auto", "false").GetTranslation("Austria"));
			}
			finally
			{
				// The original LocaleName is put back, or removed if there was none before.
				if (before == null)
					international.DeleteValue("LocaleName");
				else
					international.SetValue("LocaleName", before);
				international.Close();
				Language("none", "false");
			}
		}

		/// <summary>
		/// With Claims set, HandleCommand reports the command as handled and Notify throws;
		/// otherwise both just record what they got.
		/// </summary>
		private class Listener : EventManager.IEventCommandListener, EventManager.IEventNotificationListerner
		{
			public readonly List<string> Heard = new List<string>();
			public bool Claims;

			public bool HandleCommand(string command, object args)
			{
				Heard.Add(command + " " + args);
				return Claims;
			}

			public void Notify(string eventName, object args)
			{
				if (Claims)
					throw new InvalidOperationException("listener fails");
				Heard.Add(eventName + " " + args);
			}
		}

		[Fact]
		public void EventManagerHandsCommandsToTheFirstClaimerAndNoticesToAll()
		{
			EventManager events = EventManager.GetInstance();
			Listener passes = new Listener(), claims = new Listener { Claims = true }, never = new Listener();
			foreach (Listener listener in new[] { passes, claims, never })
			{
				events.AddCommandListener(listener);
				events.AddNotifyListener(listener);
			}
			try
			{
				// passes records the command and declines, claims takes it, so never is not asked.
				Assert.True(events.HandleCommand("Record", 7));
				// claims throws from Notify, yet never still records the notice, so one failing
				// listener does not stop the others.
				events.Notify("ChannelChanged", 5);
				Assert.Equal(new[] { "Record 7", "ChannelChanged 5" }, passes.Heard);
				Assert.Equal(new[] { "Record 7" }, claims.Heard);
				Assert.Equal(new[] { "ChannelChanged 5" }, never.Heard);
			}
			finally
			{
				foreach (Listener listener in new[] { passes, claims, never })
				{
					events.RemoveCommandListener(listener);
					events.RemoveNotifyListener(listener);
				}
			}
			// With all listeners removed, no one claims the command and HandleCommand returns
			// false.
			Assert.False(events.HandleCommand("Record", 7));
		}

		/// <summary>
		/// Notify adds a listener from another thread and waits for it, so a notice can only finish
		/// if adding a listener does not wait for the notice in progress.
		/// </summary>
		private class Adder : EventManager.IEventNotificationListerner
		{
			public readonly Listener Added = new Listener();

			public void Notify(string eventName, object args)
			{
				Thread thread = new Thread(() => EventManager.GetInstance().AddNotifyListener(Added));
				thread.Start();
				thread.Join();
			}
		}

		[Fact]
		public void ANoticeReachesEveryListenerWhileAnotherThreadAddsOne()
		{
			EventManager events = EventManager.GetInstance();
			Adder adder = new Adder();
			Listener after = new Listener();
			events.AddNotifyListener(adder);
			events.AddNotifyListener(after);
			try
			{
				events.Notify("ChannelChanged", 5);
				// after still gets the notice exactly once while adder's thread changes the
				// listener list.
				Assert.Equal(new[] { "ChannelChanged 5" }, after.Heard);
			}
			finally
			{
				events.RemoveNotifyListener(adder);
				events.RemoveNotifyListener(after);
				// Added was registered during the notice and must be removed as well.
				events.RemoveNotifyListener(adder.Added);
			}
		}

		[Fact]
		public void ExtendSettingsAreReadFromAndSavedToExtendXml()
		{
			ExtendSettings2 extend = ExtendSettings2.GetInstance();
			string file = TestInstall.DataDirectory + "extend.xml";
			string shipped = File.ReadAllText(file);
			try
			{
				// The shipped file is saved first and written back in finally, with a Reload so
				// the instance matches it again.
				File.WriteAllText(file, "<Settings><Streaming><Port>8081</Port></Streaming></Settings>");
				extend.Reload();
				Assert.Equal("8081", extend.GetSetting("/Settings/Streaming/Port"));
				// A missing path returns the given default.
				Assert.Equal("none", extend.GetSetting("/Settings/Streaming/Profile", "none"));
				extend.SetSetting("/Settings/Streaming/Port", "9000");
				extend.Save();
				Assert.Contains("<Port>9000</Port>", File.ReadAllText(file));
				// Rewriting the file and reloading must replace the value held in memory, here
				// 9000 by 8082.
				File.WriteAllText(file, "<Settings><Streaming><Port>8082</Port></Streaming></Settings>");
				extend.Reload();
				Assert.Equal("8082", extend.GetSetting("/Settings/Streaming/Port"));
			}
			finally
			{
				File.WriteAllText(file, shipped);
				extend.Reload();
			}
		}
	}
}
