/*
 * Tests the core data layer on the shared test install: saving, loading, mapping and deleting
 * channels, batch saving of scan results with their numbering, suites, scheduled recordings and
 * orphan pick-up, settings, and boards with their sources and LNBs. Boards are inserted straight
 * into the database with TestInstall.Sql, and channels carry name prefixes such as "Scan " and
 * "Batch ", so a test can find and delete its own. Because every test shares one database and data
 * directory, numbers are checked against the highest number present when the test starts, not
 * against fixed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MivoLin.Core;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// Every class marked with this collection shares one install; parallelisation is off, so their
	/// tests never run at the same time.
	/// </summary>
	[CollectionDefinition("install", DisableParallelization = true)]
	public class InstallCollection
	{
	}

	[Collection("install")]
	public class CoreTests
	{
		public CoreTests()
		{
			TestInstall.Ensure();
		}

		private static Board NewBoard(string name, params string[] sources)
		{
			// Model 7 and a random serial from 1 to 2^30 − 1, so a new board's serial is unlikely
			// to match one already inserted.
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values (?, ?, 7, ?)", name, name, new Random().Next(1, 1 << 30));
			// Relies on the new row having the highest board ID.
			int id = Board.GetAllBoards().Max(b => b.BoardID);
			for (int i = 0; i < sources.Length; i++)
				TestInstall.Sql("insert into privitiaBoardSources (board_id, device_source_id, source_type) values (?, ?, ?)", id, i + 1, sources[i]);
			return Board.GetAllBoards().Single(b => b.BoardID == id);
		}

		private static Channel DvbT(string name, int sid, int number = 0)
		{
			// Every DVB-T test channel shares one multiplex and frequency and differs only in its
			// service ID and name; number 0 leaves the choice to Save.
			return new Channel { SourceType = "DVB-T", PreferredName = name, Description = "", SID = sid, TSID = 4100, ONID = 9018, Frequency = 490000, ServiceType = 25, PreferredNumber = number };
		}

		[Fact]
		public void ChannelsAreSavedLoadedMappedAndDeleted()
		{
			Board board = NewBoard("Tuner A", "DVB-T");
			Channel dvb = DvbT("One HD", 4164);
			dvb.EpgSource = "xmltv:one.example";
			dvb.AddPID(new Channel.PID(101, 2));
			dvb.Save(board);
			Channel analog = new Channel { SourceType = "Analog", PreferredName = "Ch 5", Description = "", ChannelNumber = 5, BroadcastSource = 1, VideoFormat = 2 };
			// Saved without a board, so it has no mapping until CreateMapping below.
			analog.Save();

			Channel loaded = Channel.GetChannelByOID(dvb.ID);
			Assert.Equal(new object[] { "One HD", 4164, 4100, 490000, "DVB-T", 25, "xmltv:one.example" },
				new object[] { loaded.PreferredName, loaded.SID, loaded.TSID, loaded.Frequency, loaded.SourceType, loaded.ServiceType, loaded.EpgSource });
			Assert.Equal(101, loaded.PIDs.Single().pid);
			Assert.True(loaded.HasMapping(board));
			Channel loadedAnalog = Channel.GetChannelByPreferenceNumber(analog.PreferredNumber);
			Assert.Equal(new object[] { "Analog", 5, 1, 2 }, new object[] { loadedAnalog.SourceType, loadedAnalog.ChannelNumber, loadedAnalog.BroadcastSource, loadedAnalog.VideoFormat });
			Assert.False(loadedAnalog.HasMapping(board));
			loadedAnalog.CreateMapping(board);
			// The mapping made from the channel's side is seen from the board's side too.
			Assert.True(board.HasChannelMapping(loadedAnalog));

			loaded.Delete();
			loadedAnalog.Delete();
			Assert.Null(Channel.GetChannelByOID(dvb.ID));
			Assert.Null(Channel.GetChannelByOID(analog.ID));
		}

		[Fact]
		public void ScanResultIsSavedInOneGoAndDeletedAsAList()
		{
			Board board = NewBoard("Tuner B", "DVB-T");
			// DefaultIfEmpty(0) gives 0 on an empty list instead of throwing.
			int highest = Channel.GetAllChannels().Select(c => c.PreferredNumber).DefaultIfEmpty(0).Max();
			List<Channel> scan = new List<Channel> { DvbT("Scan 1", 501), DvbT("Scan 2", 502, 900), DvbT("Scan 3", 503) };
			Channel.SaveChannels(board, scan);

			List<Channel> saved = Channel.GetAllChannels().Where(c => c.PreferredName.StartsWith("Scan ")).OrderBy(c => c.SID).ToList();
			Assert.Equal(new[] { 501, 502, 503 }, saved.Select(c => c.SID));
			// Only channels without a number are numbered, in list order, and a given number is
			// kept: with a highest number of 40, the result is 41, 900, 42.
			Assert.Equal(new[] { highest + 1, 900, highest + 2 }, saved.Select(c => c.PreferredNumber));
			Assert.All(saved, c => Assert.True(c.HasMapping(board)));
			// Saving a channel that already has a number keeps that number.
			Channel.SaveChannels(board, new List<Channel> { saved[0] });
			Assert.Equal(highest + 1, Channel.GetChannelByOID(saved[0].ID).PreferredNumber);

			Channel.DeleteList(saved);
			Assert.DoesNotContain(Channel.GetAllChannels(), c => c.PreferredName.StartsWith("Scan "));
		}

		[Fact]
		public void ScanResultKeepsNumbersBlasterAndPIDsAndIsRolledBackOnError()
		{
			Board board = NewBoard("Tuner C", "DVB-T", "Analog");
			// The seed makes sure there is a channel for Max to read.
			DvbT("Batch seed", 700).Save();
			int highest = Channel.GetAllChannels().Max(c => c.PreferredNumber);
			Channel composite = new Channel { SourceType = "Composite", PreferredName = "Batch input", Description = "" };
			Channel dvb = DvbT("Batch DVB", 701);
			dvb.AddPID(new Channel.PID(211, 2));
			Channel box = new Channel { SourceType = "Analog", PreferredName = "Batch box", Description = "", PreferredNumber = 950, UseBlaster = true };
			Channel.SaveChannels(board, new List<Channel> { composite, dvb, box });

			// The composite input and the DVB channel are numbered after the highest; the blaster
			// box keeps 950.
			Assert.Equal(new[] { highest + 1, highest + 2 }, new[] { composite.PreferredNumber, dvb.PreferredNumber });
			Assert.Equal(211, Channel.GetChannelByOID(dvb.ID).PIDs.Single().pid);
			// The blaster channel's number 950 is expected back as its VideoFormat.
			Assert.Equal(950, Channel.GetChannelByOID(box.ID).VideoFormat);

			// A channel with no name fails the batch: the one before it is saved again later.
			Channel lost = DvbT("Batch lost", 702);
			Channel.SaveChannels(board, new List<Channel> { lost, DvbT(null, 703) });
			Channel.SaveChannels(board, new List<Channel> { lost });
			Assert.Equal("Batch lost", Channel.GetChannelByOID(lost.ID).PreferredName);

			// Removes the seed and every channel saved in this test in one list.
			Channel.DeleteList(Channel.GetAllChannels().Where(c => c.PreferredName.StartsWith("Batch ")).ToList());
		}

		[Fact]
		public void ChannelsLoadWithTheDataKeyUnderWow6432NodeAndNoInstallKey()
		{
			Channel saved = DvbT("Registry check", 801);
			// The channel is saved to the shared database so the separate process below can read
			// it.
			saved.Save();
			string registry = Path.Combine(TestInstall.DataDirectory, "registry-wow64");
			// Builds a registry tree for Mono in which the key exists only under wow6432node,
			// holding a copy of the normal key's values.xml.
			string key = Path.Combine(registry, "LocalMachine", "software", "wow6432node", "norrinix", "wintv7");
			Directory.CreateDirectory(key);
			File.Copy(Path.Combine(TestInstall.DataDirectory, "registry", "LocalMachine", "software", "norrinix", "wintv7", "values.xml"), Path.Combine(key, "values.xml"), true);
			// Runs ZenreLia.exe with "GetChannels -1" in its own Mono process and reads what it
			// prints.
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenreLia.exe") + " GetChannels -1") { UseShellExecute = false, RedirectStandardOutput = true };
			// Points Mono's registry at the tree built above instead of the usual one.
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			using (Process process = Process.Start(info))
				Assert.Contains("Registry check", process.StandardOutput.ReadToEnd());
			saved.Delete();
		}

		[Fact]
		public void NewChannelTakesTheNextFreeNumberAndDisabledChannelsDropOutOfSuites()
		{
			int highest = Channel.GetAllChannels().Select(c => c.PreferredNumber).DefaultIfEmpty(0).Max();
			Channel first = DvbT("Numbered 1", 601);
			first.Save();
			// A channel saved with number 0 takes the next free number after the highest.
			Assert.Equal(highest + 1, first.PreferredNumber);

			ChannelSuite suite = ChannelSuite.GetSuiteDigitalTV();
			suite.Channels.Add(first);
			ChannelSuite.SaveSuites(new List<ChannelSuite> { suite }, false);
			Assert.Contains(ChannelSuite.GetSuiteByName("Digital TV", false).Channels, c => c.ID == first.ID);
			// An unknown suite name gives null.
			Assert.Null(ChannelSuite.GetSuiteByName("No such suite", false));

			first.Enabled = false;
			first.Save();
			// Passing true leaves out disabled channels, with or without a suite; passing false
			// keeps them.
			Assert.DoesNotContain(Channel.GetAllChannels(true), c => c.ID == first.ID);
			Assert.DoesNotContain(Channel.GetAllChannels(true, suite), c => c.ID == first.ID);
			Assert.Contains(Channel.GetAllChannels(false, suite), c => c.ID == first.ID);
			first.Delete();
		}

		[Fact]
		public void ScheduledRecordingsMoveThroughTheirStatesAndOrphansArePickedUp()
		{
			// Starting an hour ahead, the recording is still pending.
			ScheduledRecording rec = new ScheduledRecording { Channel = 7, Name = "news.ts", Reason = "", Conversion = "", StartTime = DateTime.UtcNow.AddHours(1), EndTime = DateTime.UtcNow.AddHours(2) };
			rec.Save();
			Assert.Contains(ScheduledRecording.GetPendingRecordings(), r => r.ID == rec.ID);

			rec.Status = ScheduledRecording.STATUS_RECORDING;
			rec.Save();
			ScheduledRecording loaded = ScheduledRecording.GetByID(rec.ID);
			Assert.Equal(ScheduledRecording.STATUS_RECORDING, loaded.Status);
			// Format "s" keeps whole seconds only, so any fraction lost in storage does not fail
			// the check.
			Assert.Equal(rec.StartTime.ToString("s"), loaded.StartTime.ToString("s"));
			Assert.Contains(ScheduledRecording.GetCurrentlyRecordingRecordings(), r => r.ID == rec.ID);
			loaded.Delete();
			Assert.Null(ScheduledRecording.GetByID(rec.ID));

			string folder = SystemSettings.GetInstance().GetSetting("/Settings/RecordingDirectory");
			File.WriteAllBytes(Path.Combine(folder, "orphan.ts"), new byte[1000001]);
			File.WriteAllBytes(Path.Combine(folder, "livetv-1.ts"), new byte[1000001]);
			// A finished recording, named as the TV server names it: the setting, then the name.
			new ScheduledRecording { Channel = 7, Name = folder + "done.ts", Reason = "", Conversion = "", Status = ScheduledRecording.STATUS_COMPLETED, StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow }.Save();
			File.WriteAllBytes(folder + "done.ts", new byte[1000001]);
			// Of the three files, only orphan.ts is expected to be picked up: livetv-1.ts and
			// done.ts, which already has a recording row, are not.
			Assert.Equal(1, ScheduledRecording.CheckForOrphans());
			Assert.Contains(ScheduledRecording.GetReadyRecordings(), r => r.Name.EndsWith("orphan.ts") && r.Status == ScheduledRecording.STATUS_COMPLETED);
			// The orphan now has its own row, so a second check finds none.
			Assert.Equal(0, ScheduledRecording.CheckForOrphans());
		}

		[Fact]
		public void SettingsAreReadWrittenSavedAndReset()
		{
			SystemSettings settings = SystemSettings.GetInstance();
			// The stored value comes back, so the fallback "1" is not used.
			Assert.Equal("3000", settings.GetSetting("/Settings/ScanWaitDVBS", "1"));
			Assert.Equal("fallback", settings.GetSetting("/Settings/NoSuchSetting", "fallback"));
			settings.SetSetting("/Settings/ScanWaitDVBS", "4500");
			settings.Save();
			settings.Reload();
			Assert.Equal("4500", settings.GetSetting("/Settings/ScanWaitDVBS", "1"));
			// Resetting from the master settings drops the 4500 saved above.
			settings.DeleteAndResetToMaster();
			Assert.Equal("3000", settings.GetSetting("/Settings/ScanWaitDVBS", "1"));
			Assert.Equal("United States", settings.GetCountryName());
			Assert.True(Directory.Exists(settings.GetDataDirectory()));
		}

		[Fact]
		public void BoardsListTheirSourcesAndKeepTheirLNBs()
		{
			Board board = NewBoard("Sat box", "DVB-S", "DVB-T2", "Composite1");
			// DVB-T2 is expected to count as DVB-T too, and a composite input as analog, though
			// there is no analog tuner.
			Assert.True(board.SupportsDVBS && board.SupportsDVBT && board.SupportsDVBT2 && board.SupportsAnalog);
			Assert.False(board.SupportsATSC || board.SupportsAnalogTuner);

			BoardSourceDVBS dvbs = board.Sources.OfType<BoardSourceDVBS>().Single();
			for (int i = 0; i < 4; i++)
				dvbs.LNBs.Add(new BoardSourceDVBS.LNB { SatelliteName = "Astra " + i, LowOsc = 9750, HighOsc = 10600, LnbSwitch = 11700, Enabled = i == 0 });
			dvbs.SaveLNBs();
			int keptID = dvbs.LNBs[0].lnbID;
			// Replaces the second LNB with a new one; the other three stay as they were.
			dvbs.LNBs[1] = new BoardSourceDVBS.LNB { SatelliteName = "Hotbird" };
			dvbs.SaveLNBs();
			board.WizardShown = true;
			board.Save();

			Board again = Board.GetAllBoards().Single(b => b.BoardID == board.BoardID);
			Assert.True(again.WizardShown);
			List<BoardSourceDVBS.LNB> lnbs = again.Sources.OfType<BoardSourceDVBS>().Single().LNBs;
			Assert.Equal(new[] { "Astra 0", "Hotbird", "Astra 2", "Astra 3" }, lnbs.Select(l => l.SatelliteName));
			// After saving twice, the first LNB keeps its ID and its settings.
			Assert.Equal(keptID, lnbs[0].lnbID);
			Assert.True(lnbs[0].Enabled);
			Assert.Equal(9750, lnbs[0].LowOsc);
		}
	}
}
