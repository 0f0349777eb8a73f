using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using MivoLin.MultiMedia.Wizard;
using NativeMMS;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// The analog wizard's rules: where external inputs are numbered, and how the FM scan merges
	/// neighbouring steps of one station.
	/// </summary>
	[Collection("install")]
	public class AnalogWizardTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the install is ensured before every test.
		/// </summary>
		public AnalogWizardTests()
		{
			TestInstall.Ensure();
		}

		/// <summary>
		/// A board of the stand-in TV server, plugged in through devices.xml, receiving the given air.
		/// </summary>
		private static Board PlugIn(string sources, string air)
		{
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), "<Devices><Device name=\"Analog Test\" model=\"88\" serial=\"89\" tuners=\"1\">" + sources + "</Device></Devices>");
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air>" + air + "</Air>");
			// The TV server is initialised again so it reads the two files just written and lists
			// the board.
			new TVServer().InitMivoLin();
			// Clearing every channel makes the expected numbers in each test independent of what
			// earlier tests left.
			Channel.DeleteList(Channel.GetAllChannels());
			// Serial 89 matches the serial written into devices.xml above.
			return Board.GetAllBoards().Find(b => b.SerialNo == 89);
		}

		/// <summary>
		/// Shows the external inputs page as the wizard would, presses Next, and returns the numbers
		/// of the inputs it saved (Composite, S-Video).
		/// </summary>
		private static int[] SaveExternalInputs(Board board)
		{
			// IDs are taken before the page runs, so only the channels that pressing Next adds are
			// returned.
			List<int> before = Channel.GetAllChannels().Select(c => c.ID).ToList();
			using (Form form = new Form())
			{
				AnalogExternalInputsPage1 page = new AnalogExternalInputsPage1(board);
				form.Controls.Add(page);
				form.Show();
				// Lets the form process its pending messages before the page is driven.
				Application.DoEvents();
				page.NextPage();
			}
			// Ordered by source type, so Composite comes before S-Video in the result.
			return Channel.GetAllChannels().Where(c => !before.Contains(c.ID)).OrderBy(c => c.SourceType).Select(c => c.PreferredNumber).ToArray();
		}

		[Fact]
		public void ExternalInputsTakeTheFirstNumbersUnlessTakenThenFollowTheLastChannel()
		{
			Board board = PlugIn("<Source type=\"Analog Tuner\"/><Source type=\"Composite1\"/><Source type=\"S-Video1\"/>", "");

			// With no channels at all, the two inputs take 0 and 1.
			Assert.Equal(new[] { 0, 1 }, SaveExternalInputs(board));
			Channel composite = Channel.GetAllChannels().Single(c => c.PreferredNumber == 0);
			Assert.Equal(new object[] { "Composite", "Composite (NTSC)", 1 }, new object[] { composite.SourceType, composite.PreferredName, composite.VideoFormat });
			Assert.True(composite.HasMapping(board));

			// Saving again finds 0 and 1 taken, so the new inputs follow the last channel: 2 and
			// 3.
			Assert.Equal(new[] { 2, 3 }, SaveExternalInputs(board));
		}

		[Fact]
		public void StickExternalsAtEndPlacesInputsAfterTheLastChannel()
		{
			Board board = PlugIn("<Source type=\"Analog Tuner\"/><Source type=\"Composite1\"/><Source type=\"S-Video1\"/>", "");
			// An analog channel at 10 makes 10 the last number, so the inputs are expected at 11
			// and 12.
			new Channel { SourceType = "Analog", PreferredName = "Ch 10", Description = "Analog", ChannelNumber = 10, PreferredNumber = 10 }.Save(board);
			SystemSettings.GetInstance().SetSetting("/Settings/StickExternalsAtEnd", "true");
			try
			{
				Assert.Equal(new[] { 11, 12 }, SaveExternalInputs(board));
			}
			finally
			{
				// Set back so later tests see the setting off.
				SystemSettings.GetInstance().SetSetting("/Settings/StickExternalsAtEnd", "false");
			}
		}

		[Fact]
		public void FMSmartScanKeepsOneStepOfEachRunOfNeighbouringSteps()
		{
			// Runs of 3, 1, 2 and 4 steps of 100 kHz.
			int[] present = { 98000000, 98100000, 98200000, 100000000, 101000000, 101100000, 103000000, 103100000, 103200000, 103300000 };
			// Each present frequency becomes one multiplex of quality 70 on the FM source.
			Board board = PlugIn("<Source type=\"FM\"/>", string.Concat(present.Select(f => "<Mux source=\"FM\" frequency=\"" + f + "\" quality=\"70\"/>")));
			string fmFile = Path.Combine(TestInstall.DataDirectory, "fm.xml");
			// The shipped fm.xml, if any, is kept so the finally block can put it back.
			string shipped = File.Exists(fmFile) ? File.ReadAllText(fmFile) : null;
			// The scan runs from 97.9 to 103.5 MHz in 100 kHz steps, which covers every present
			// frequency.
			File.WriteAllText(fmFile, "<FM><country name=\"Default\" startFrequency=\"97900000\" stopFrequency=\"103500000\" stepSize=\"100000\"/></FM>");
			// The wait is shortened for the test and set back to 125 after it.
			SystemSettings.GetInstance().SetSetting("/Settings/ScanWaitFM", "40");
			List<Channel> found = new List<Channel>();
			try
			{
				ScanFM scanner = new ScanFM(board, "Nowhere", 0, 0, 0);
				scanner.Start();
				// Channels are collected while the scan runs, polling every 15 ms until it reports
				// it has stopped.
				while (scanner.StillScanning())
				{
					found.AddRange(scanner.CheckForChannels());
					Thread.Sleep(15);
				}
				scanner.Stop();
			}
			finally
			{
				SystemSettings.GetInstance().SetSetting("/Settings/ScanWaitFM", "125");
				if (shipped != null)
					File.WriteAllText(fmFile, shipped);
				else
					File.Delete(fmFile);
			}

			// From the runs 98.0–98.2, 100.0, 101.0–101.1 and 103.0–103.3 MHz, the scan is
			// expected to keep 98.1, 100.0, 101.0 and 103.3 MHz, one for each run.
			Assert.Equal(new[] { 98100000, 100000000, 101000000, 103300000 }, found.Select(c => c.Frequency).ToArray());
			// The number is the frequency over 10000: 98100000 / 10000 = 9810.
			Assert.Equal(new object[] { "FM", "FM 98.10 MHz", 9810 }, new object[] { found[0].SourceType, found[0].PreferredName, found[0].PreferredNumber });
		}
	}
}
