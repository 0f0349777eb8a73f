/*
 * Runs ZenreLia.exe commands as mono child processes and reads their XML or text output. It also
 * calls ServerManager, LiveTVController and a ProcAmp directly in this process. The constructor
 * rewrites devices.xml with a dual DVB-T/DVB-C device and a single ATSC device, then registers
 * them. Only the first instance saves three channels, which stay in static fields for later tests.
 * Tuner use is read back through the GetTunerInfos command, and one test writes the tuners.state
 * lease file directly under its lock file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MivoLin.Core;
using MivoLin.MultiMedia;
using Xunit;
using ZenreLia;

namespace MivoLin.Tests
{
	/// <summary>
	/// ZenreLia.exe's commands, run as the host runs them (a child process with the test's install),
	/// and the live TV controller, on two devices: a dual DVB-T tuner and a single ATSC tuner.
	/// </summary>
	[Collection("install")]
	public class ZenreLiaTests
	{
		/// <summary>
		/// The channels are static so they are saved once per run, even though xUnit makes a new
		/// instance for each test. The boards are looked up again by each instance.
		/// </summary>
		static Channel one, news, atsc;
		readonly Board dual, single;

		public ZenreLiaTests()
		{
			TestInstall.Ensure();
			// Rewritten before each test: a device with two tuners and DVB-T and DVB-C sources,
			// and a one-tuner ATSC device.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), "<Devices><Device name=\"Test Dual\" model=\"4001\" serial=\"1\" tuners=\"2\"><Source type=\"DVB-T\"/><Source type=\"DVB-C\"/></Device>"
				+ "<Device name=\"Test ATSC\" model=\"4002\" serial=\"2\" tuners=\"1\"><Source type=\"ATSC\"/></Device></Devices>");
			ServiceFactory.GetInstance(IntPtr.Zero).CheckForNewDevices();
			// Boards are found by serial and model. Single throws unless each device became
			// exactly one board.
			dual = Board.GetAllBoards().Single(b => b.SerialNo == 1 && b.ModelNo == 4001);
			single = Board.GetAllBoards().Single(b => b.SerialNo == 2 && b.ModelNo == 4002);
			if (one == null)
			{
				one = DvbT("One", 1, 25);
				news = DvbT("News", 2, 22);
				// PreferredNumber 7 and PreferredMinor 2 are what GetChannels is later expected to
				// show as 7.2.
				atsc = new Channel { SourceType = "ATSC", PreferredName = "KTST", Description = "", SID = 3, TSID = 7, ChannelNumber = 27, ServiceType = 1, PreferredNumber = 7, PreferredMinor = 2 };
				one.Save(dual);
				news.Save(dual);
				atsc.Save(single);
			}
		}

		static Channel DvbT(string name, int sid, int type)
		{
			// Both DVB-T channels share frequency, TSID and ONID. They differ only in sid, name
			// and service type (25 and 22), and GetChannels is expected to report both types as
			// TV.
			return new Channel { SourceType = "DVB-T", PreferredName = name, Description = "", SID = sid, TSID = 41, ONID = 90, Frequency = 506000, ServiceType = type };
		}

		static Process Start(string exe, params object[] args)
		{
			// The exe is taken from the test output directory. The arguments are joined with
			// spaces and not quoted, so no argument may contain a space.
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + " " + string.Join(" ", args));
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			return Process.Start(info);
		}

		/// <summary>A command of ZenreLia.exe, run to its end: its output.</summary>
		static string Run(params object[] args)
		{
			using (Process process = Start("ZenreLia.exe", args))
			{
				// The whole output is read before WaitForExit, so a command that writes a lot
				// cannot stall on a full pipe.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		static XElement[] Items(string xml, string name)
		{
			// Returns the root's direct children with the given name. Output that is not XML, such
			// as an error line, makes Parse throw.
			return XDocument.Parse(xml).Root.Elements(name).ToArray();
		}

		static string[] TunerStatus(Board board)
		{
			// One Status per tuner of the board, in the command's order: two entries for the dual
			// board, one for the ATSC board.
			return Items(Run("GetTunerInfos", board.BoardID), "LiveTvTunerInfo").Select(t => (string)t.Element("Status")).ToArray();
		}

		[Fact]
		public void ExampleRegistersTheDevicesAndGetBoardsListsThemWithTheirTuners()
		{
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), File.ReadAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"))
				.Replace("</Devices>", "<Device name=\"Test New\" model=\"4003\" serial=\"3\"><Source type=\"FM\"/></Device></Devices>"));
			using (Process example = Start("MivoLinExample.exe"))
			{
				string line;
				// line is null only if the example exits before reporting Test New, and the
				// assertion below catches that case.
				while ((line = example.StandardOutput.ReadLine()) != null && !line.StartsWith("New device: Test New (board "))
				{
				}
				Assert.NotNull(line);
				// The setup wizards of the new boards stay open: this test does not pass them.
				example.Kill();
				example.WaitForExit();
			}

			// TunerCount is expected to follow each device's tuners attribute, and to be 1 for
			// Test New, which has no such attribute.
			XElement[] boards = Items(Run("GetBoards"), "TunerHostInfo");
			Assert.Equal(new[] { "2", "1", "1" }, new[] { "Test Dual", "Test ATSC", "Test New" }.Select(name => (string)boards.Single(b => (string)b.Element("FriendlyName") == name).Element("TunerCount")));
			Assert.Equal(dual.BoardID.ToString(), (string)boards.Single(b => (string)b.Element("FriendlyName") == "Test Dual").Element("Id"));
		}

		[Fact]
		public void GetChannelsListsAllOrTheBoardsChannels()
		{
			// -1 lists channels of every board. Other tests' channels may be present, so only a
			// subset is checked, and no entry may carry TunerHostId.
			XElement[] all = Items(Run("GetChannels", -1), "ChannelInfo");
			Assert.Subset(new HashSet<string>(all.Select(c => (string)c.Element("Id"))), new HashSet<string> { one.ID.ToString(), news.ID.ToString(), atsc.ID.ToString() });
			Assert.All(all, c => Assert.Null(c.Element("TunerHostId")));

			XElement[] mapped = Items(Run("GetChannels", dual.BoardID), "ChannelInfo");
			Assert.Equal(new[] { "One", "News" }, mapped.Select(c => (string)c.Element("Name")));
			Assert.Equal(new[] { "TV", "TV" }, mapped.Select(c => (string)c.Element("ChannelType")));
			Assert.All(mapped, c => Assert.Equal(dual.BoardID.ToString(), (string)c.Element("TunerHostId")));
			Assert.Equal("7.2", (string)Items(Run("GetChannels", single.BoardID), "ChannelInfo").Single().Element("Number"));
			// An unknown board ID gives an empty list rather than an error.
			Assert.Empty(Items(Run("GetChannels", 99999), "ChannelInfo"));
		}

		[Fact]
		public void GetChannelStreamHoldsATunerUntilQ()
		{
			// With board -1 the stream is expected on the dual board's first tuner. The first
			// output line is the stream file's path, and the tuner stays held until the process
			// reads q.
			using (Process stream = Start("ZenreLia.exe", "GetChannelStream", -1, one.ID, "s1"))
			{
				string file = stream.StandardOutput.ReadLine();
				Assert.True(File.Exists(file), file);
				long size = new FileInfo(file).Length;
				Assert.Equal(new[] { "LiveTv", "Available" }, TunerStatus(dual));
				// The file growing over 1.2 seconds shows that data is still being written.
				Thread.Sleep(1200);
				Assert.True(new FileInfo(file).Length > size);

				stream.StandardInput.WriteLine("q");
				stream.WaitForExit();
				Assert.Equal(new[] { "Available", "Available" }, TunerStatus(dual));
			}
			// A DVB-T channel asked of the ATSC board, or an unknown channel ID, prints an error
			// line instead of a path.
			Assert.StartsWith("error opening live stream:", Run("GetChannelStream", single.BoardID, one.ID, "s2"));
			Assert.StartsWith("error opening live stream:", Run("GetChannelStream", dual.BoardID, 99999, "s2"));
		}

		[Fact]
		public void StopChannelStreamEndsTheStreamAndSettingsAreReadAndWritten()
		{
			// Stopping a session that is not running prints nothing.
			Assert.Equal("", Run("StopChannelStream", dual.BoardID, "s1"));

			ServerManager manager = new ServerManager();
			// This process takes the ATSC board's only tuner, so the child's request for the same
			// channel with board -1 finds no free tuner.
			Assert.NotEmpty(manager.GetChannelStream(atsc.ID, "s3", single.BoardID));
			Assert.Equal("LiveTv", TunerStatus(single).Single());
			Assert.StartsWith("error opening live stream", Run("GetChannelStream", -1, atsc.ID, "s4"));
			manager.StopChannelStream(single.BoardID, "s3");
			Assert.Equal("Available", TunerStatus(single).Single());

			// SetSettings returns the stored value, and Reload shows that the value was kept.
			// Setting an empty value is expected to leave the previous value in place.
			Assert.Equal("5", manager.SetSettings("LastTVChannel", "5"));
			SystemSettings.GetInstance().Reload();
			Assert.Equal("5", manager.GetSettings("LastTVChannel"));
			manager.SetSettings("LastTVChannel", "");
			Assert.Equal("5", manager.GetSettings("LastTVChannel"));
		}

		/// <summary>Writes the leases of this process, under the lock the TV service takes.</summary>
		static void WriteLeases(params string[] leases)
		{
			string state = Path.Combine(TestInstall.DataDirectory, "tuners.state");
			// Each lease string is a format: {0} becomes this process's ID and {1} the current UTC
			// time in round-trip form.
			string xml = "<Leases>" + string.Concat(leases.Select(l => string.Format(l, Process.GetCurrentProcess().Id, DateTime.UtcNow))) + "</Leases>";
			while (true)
			{
				try
				{
					// CreateNew throws IOException while someone else holds the lock file, so the
					// loop retries every 20 ms. DeleteOnClose removes the lock as soon as the
					// write is done.
					using (new FileStream(state + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
						File.WriteAllText(state, xml);
					return;
				}
				catch (IOException)
				{
					Thread.Sleep(20);
				}
			}
		}

		[Fact]
		public void LiveTVWinsOverRecordingInATunersStatus()
		{
			// Both leases are on tuner 1 of model 4001, serial 1. With both present, that tuner is
			// expected to show LiveTv rather than RecordingTv.
			string recording = "<Lease key=\"7001\" pid=\"{0}\" model=\"4001\" serial=\"1\" tuner=\"1\" sourceId=\"1\" use=\"Recording\" renewed=\"{1:o}\"/>";
			string live = "<Lease key=\"7002\" pid=\"{0}\" model=\"4001\" serial=\"1\" tuner=\"1\" sourceId=\"2\" use=\"Live TV\" renewed=\"{1:o}\"/>";
			WriteLeases(recording);
			Assert.Equal(new[] { "Available", "RecordingTv" }, new ServerManager().GetTunerInfos(dual.BoardID).Select(t => t.Status.ToString()));
			WriteLeases(recording, live);
			Assert.Equal(new[] { "Available", "LiveTv" }, new ServerManager().GetTunerInfos(dual.BoardID).Select(t => t.Status.ToString()));
			// null asks for every board's tuners. Exactly three are expected on boards whose names
			// start with "Test ".
			Assert.Equal(3, new ServerManager().GetTunerInfos(null).Count(t => t.Name.StartsWith("Test ")));
			// Writing no leases clears this test's leases for later tests.
			WriteLeases();
		}

		[Fact]
		public void LiveTVControllerHoldsATunerWhileItStreams()
		{
			LiveTVController controller = new LiveTVController();
			Assert.True(controller.StartLiveTV(atsc, true));
			string file = controller.GetFilename();
			long size = new FileInfo(file).Length;
			Thread.Sleep(1200);
			Assert.True(new FileInfo(file).Length > size);
			// RenewLease returns null while the lease is held and a non-null value after Stop.
			Assert.Null(controller.RenewLease());
			// A second controller cannot start the same channel while this one holds the ATSC
			// board's only tuner.
			Assert.False(new LiveTVController().StartLiveTV(atsc, true));

			WinTVPublic.IProcAmpControl procAmp = new WinTVPublic.Internal.ProcAmpImpl(controller);
			procAmp.SetControlValue("Hue", 70);
			procAmp.SetControlValue("Contrast", 80);
			procAmp.SetControlDefaultValue("Contrast");
			// Contrast is set to 80 and then reset to its default, 50, which matches the never-set
			// Sharpness. Hue keeps 70.
			Assert.Equal(new[] { 70, 50, 50 }, new[] { procAmp.GetControlValue("Hue"), procAmp.GetControlValue("Contrast"), procAmp.GetControlValue("Sharpness") });

			// Starting the DVB-T channel moves the controller off the ATSC tuner, which is
			// expected to be free again right after.
			Assert.True(controller.StartLiveTV(one, false, true));
			Assert.Equal(new[] { "Available" }, TunerStatus(single));
			controller.Stop();
			Assert.NotNull(controller.RenewLease());
			Assert.Equal(new[] { "Available", "Available" }, TunerStatus(dual));
		}
	}
}
