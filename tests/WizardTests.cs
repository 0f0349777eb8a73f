/*
 * Drives the setup wizard on screen through its own buttons and controls, after writing
 * devices.xml (and, for scans, air.xml) into the test install so that boards and scan results come
 * from those files. Each test makes a fresh board with NewBoard, opens a WizardForm on it and
 * advances with ClickNext. Pump runs the Windows Forms message loop until a condition holds or a
 * timeout passes. Page picks the one visible WizardPage inside pagePanel, so each lookup on a page
 * searches only the current step. Results are checked afterwards in the product's data: channels
 * mapped to the board, the suites they joined, board sources and system settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.Wizard;
using NativeMMS;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// The setup wizard as the host opens it, driven through its own buttons (under xvfb-run).
	/// </summary>
	[Collection("install")]
	public class WizardTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test. The first
		/// call touches TestInstall, whose static constructor sets up the data directory and
		/// MONO_REGISTRY_PATH before any product code reads them.
		/// </summary>
		public WizardTests()
		{
			TestInstall.Ensure();
		}

		/// <summary>A device plugged in (the only one), as the TV server makes it a board.</summary>
		private static Board NewBoard(string name, params string[] sources)
		{
			// Random.Next(1, 1 << 30) gives a serial from 1 to 1073741823. This keeps each new
			// board apart from boards made earlier in the same install, because the lookup below
			// matches on serial and model 8.
			int serial = new Random().Next(1, 1 << 30);
			// devices.xml is overwritten, so it lists only this one device. Each source name
			// becomes one Source element: for example, NewBoard("x", "ATSC", "QAM") writes two.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), "<Devices><Device name=\"" + name + "\" model=\"8\" serial=\"" + serial + "\">"
				+ string.Concat(sources.Select(s => "<Source type=\"" + s + "\"/>")) + "</Device></Devices>");
			// The board is read back from the stored boards after the check. Single throws unless
			// the device became exactly one board.
			new TVServer().CheckAvailableBoards();
			return Board.GetAllBoards().Single(b => b.SerialNo == serial && b.ModelNo == 8);
		}

		/// <summary>
		/// Handles pending messages every 20 ms until the condition is true or the time runs out.
		/// The body always runs at least once, so Pump(() =&gt; false, 1) just lets the UI work for
		/// about a second. On timeout it returns without error, and the next assertions then see
		/// the page as it is.
		/// </summary>
		private static void Pump(Func<bool> until, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(20);
			} while (!until() && DateTime.Now < end);
		}

		/// <summary>
		/// Searches the whole control tree below root. Single throws unless exactly one control has
		/// the name, and the cast throws if that control is of another type.
		/// </summary>
		private static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		private static WizardPage Page(WizardForm form)
		{
			// Pages are children of pagePanel, and only the current one is visible. Cast throws on
			// a child that is not a WizardPage, and Single throws if no page or more than one page
			// is visible.
			return Find<Panel>(form, "pagePanel").Controls.Cast<WizardPage>().Single(p => p.Visible);
		}

		/// <summary>Ticks the offered types whose labels are given, then presses Next.</summary>
		private static WizardForm Open(Board board, params string[] types)
		{
			// Every check box whose text is not in types is cleared, so only the listed types are
			// chosen. The two one-second pumps let the first page, and then the page after Next,
			// load.
			WizardForm form = new WizardForm(board, true);
			form.Show();
			Pump(() => false, 1);
			foreach (CheckBox box in Page(form).Controls.OfType<CheckBox>())
				box.Checked = types.Contains(box.Text);
			form.ClickNext();
			Pump(() => false, 1);
			return form;
		}

		[Fact]
		public void NewDevicePageOffersEveryTypeOfTheBoard()
		{
			// The board gets one source of every kind the wizard is expected to offer, in the same
			// order as the setup types asserted below.
			Board board = NewBoard("Every Type", "DVB-T", "DVB-C", "DVB-S", "ATSC", "ATSC-MH", "QAM", "Analog Tuner", "Composite1", "FM", "DCR", "DLNA");
			WizardForm form = new WizardForm(board, true);
			form.Show();
			Pump(() => false, 1);
			NewDevicePage page = (NewDevicePage)Page(form);
			// Only visible boxes are ticked, so the assertion covers just what the page offers for
			// this board's sources.
			List<CheckBox> offered = page.Controls.OfType<CheckBox>().Where(c => c.Visible).ToList();
			offered.ForEach(c => c.Checked = true);

			// The Composite1 source is expected to come back as SETUP_ANALOG_EXTERNALS, and the
			// types are expected in the same order as the board's sources.
			Assert.Equal(new[] { NewDevicePage.SetupType.SETUP_DVBT, NewDevicePage.SetupType.SETUP_DVBC, NewDevicePage.SetupType.SETUP_DVBS, NewDevicePage.SetupType.SETUP_ATSC,
				NewDevicePage.SetupType.SETUP_ATSC_MH, NewDevicePage.SetupType.SETUP_QAM, NewDevicePage.SetupType.SETUP_ANALOG_TUNER, NewDevicePage.SetupType.SETUP_ANALOG_EXTERNALS,
				NewDevicePage.SetupType.SETUP_FM_RADIO, NewDevicePage.SetupType.SETUP_DCR, NewDevicePage.SetupType.SETUP_DLNA }, page.GetSetupTypes().ToArray());
			// The board is read again from the store, because opening the wizard is expected to
			// mark the stored board as shown, not just the object passed in.
			Assert.True(Board.GetAllBoards().Single(b => b.BoardID == board.BoardID).WizardShown);
			form.Close();
		}

		[Fact]
		public void ScanPagesSaveTheTickedChannelsInTheirSuitesAndTheWizardEnds()
		{
			// air.xml holds what a scan can find. It has an ATSC mux on channel 27 with two
			// services. It also has a QAM mux on channel 85 with a type 1 service and a type 2
			// service, and the type 2 one is later expected in the radio suite.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"ATSC\" channel=\"27\" tsid=\"51\"><Service sid=\"3\" name=\"WXYZ-DT\" type=\"1\" major=\"9\" minor=\"1\"/>"
				+ "<Service sid=\"4\" name=\"WXYZ-2\" type=\"1\" major=\"9\" minor=\"2\"/></Mux><Mux source=\"QAM\" channel=\"85\" tsid=\"52\"><Service sid=\"7\" name=\"Town TV\" type=\"1\" running=\"4\"/>"
				+ "<Service sid=\"8\" name=\"Town FM\" type=\"2\" running=\"4\"/></Mux></Air>");
			Board board = NewBoard("ATSC and QAM", "ATSC", "QAM");
			WizardForm form = Open(board, "Digital ATSC", "Digital QAM");
			// A range of 27 to 28 covers the ATSC mux, so the scan is expected to list exactly its
			// two services.
			Find<NumericUpDown>(form, "numericUpDownStartCh").Value = 27;
			Find<NumericUpDown>(form, "numericUpDownStopCh").Value = 28;
			form.ClickNext();
			Button next = Find<Button>(form, "buttonNext");
			// Waits up to 20 seconds for Next to be enabled again and for the page status to read
			// Scan Complete.
			Pump(() => next.Enabled && Find<Label>(Page(form), "labelStatus").Text == "Scan Complete");
			ListView found = Find<ListView>(Page(form), "listViewChannels");
			Assert.Equal(2, found.Items.Count);
			// Unticking the second row leaves WXYZ-2 out of the save, so only WXYZ-DT appears
			// among the saved ATSC channels below.
			found.Items[1].Checked = false;
			form.ClickNext();

			// Frequency list index 3 is chosen. The channel range 84 to 85 includes the QAM mux on
			// 85, and the QAMScanPage2 check confirms that Next reached the scan step.
			Find<ComboBox>(Page(form), "comboBoxFrequencies").SelectedIndex = 3;
			Find<NumericUpDown>(Page(form), "numericUpDownStartCh").Value = 84;
			Find<NumericUpDown>(Page(form), "numericUpDownStopCh").Value = 85;
			form.ClickNext();
			Assert.IsType<QAMScanPage2>(Page(form));
			Pump(() => next.Enabled && Find<Label>(Page(form), "labelStatus").Text == "Scan Complete");
			form.ClickNext();
			Assert.IsType<CompletedDevicePage>(Page(form));
			form.ClickNext();
			// Next on the completed page hides the form, which marks the end of the wizard.
			Assert.False(form.Visible);

			// Only channels mapped to this board count, which keeps channels that other tests
			// saved in the shared database out of the checks.
			List<Channel> saved = Channel.GetAllChannels().Where(c => c.HasMapping(board)).ToList();
			Assert.Equal(new[] { "Town FM", "Town TV", "WXYZ-DT" }, saved.Select(c => c.PreferredName).OrderBy(n => n));
			Channel town = saved.Single(c => c.PreferredName == "Town TV");
			// The QAM TV channel is expected to be stored with channel number 85, symbol rate 1
			// and modulation 23.
			Assert.Equal(new[] { 85, 1, 23 }, new[] { town.ChannelNumber, town.SymbolRate, town.Modulation });
			// Both TV services are expected in the digital TV suite and the type 2 service only in
			// the radio suite. The suites are filtered by this board's channel IDs because they
			// may also hold other tests' channels.
			Assert.Equal(new[] { "Town TV", "WXYZ-DT" }, ChannelSuite.GetSuiteDigitalTV().Channels.Where(c => saved.Exists(x => x.ID == c.ID)).Select(c => c.PreferredName).OrderBy(n => n));
			Assert.Equal(new[] { "Town FM" }, ChannelSuite.GetSuiteDigitalRadio().Channels.Where(c => saved.Exists(x => x.ID == c.ID)).Select(c => c.PreferredName));
		}

		[Fact]
		public void ChannelsOfOneNumberFromTwoStationsBothStayInTheSuite()
		{
			// Two muxes each carry a service with sid 1 and the same number 40.1. Both channels
			// are expected to be saved and to stay in the digital TV suite, not one replacing the
			// other.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"ATSC\" channel=\"30\" tsid=\"61\"><Service sid=\"1\" name=\"WONE-DT\" type=\"1\" major=\"40\" minor=\"1\"/></Mux>"
				+ "<Mux source=\"ATSC\" channel=\"31\" tsid=\"62\"><Service sid=\"1\" name=\"WTWO-DT\" type=\"1\" major=\"40\" minor=\"1\"/></Mux></Air>");
			Board board = NewBoard("Two Stations", "ATSC");
			WizardForm form = Open(board, "Digital ATSC");
			Find<NumericUpDown>(form, "numericUpDownStartCh").Value = 30;
			Find<NumericUpDown>(form, "numericUpDownStopCh").Value = 31;
			form.ClickNext();
			Button next = Find<Button>(form, "buttonNext");
			Pump(() => next.Enabled && Find<Label>(Page(form), "labelStatus").Text == "Scan Complete");
			form.ClickNext();
			// After Next saves the scan, the form is closed directly, without going through the
			// completed page.
			form.Close();

			List<int> saved = Channel.GetAllChannels().Where(c => c.HasMapping(board)).Select(c => c.ID).ToList();
			Assert.Equal(2, saved.Count);
			Assert.Equal(new[] { "WONE-DT", "WTWO-DT" }, ChannelSuite.GetSuiteDigitalTV().Channels.Where(c => saved.Contains(c.ID)).Select(c => c.PreferredName).OrderBy(n => n));
		}

		[Fact]
		public void DvbsFirstPageReopensInTheSavedModeAndTheManualScanRunsAgainAfterStop()
		{
			// A single transponder with one service, which the manual scan finds after frequency
			// index 1 is chosen.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"DVB-S\" satellite=\"Optus D1\" frequency=\"12436000\" polarization=\"H\" symbolRate=\"22500\" tsid=\"2\" onid=\"4096\">"
				+ "<Service sid=\"1001\" name=\"Sat Sport\" type=\"1\"/></Mux></Air>");
			Board board = NewBoard("Manual S", "DVB-S");
			WizardForm form = new WizardForm(board, true);
			form.Show();
			// DiSEqC 1.x with four satellites, then None, then the page opened again and left as it shows.
			foreach (string mode in new[] { "radioButtonDiseqc1x", "radioButtonDiseqcNone", null })
			{
				// Re-reading the board on each pass makes the new page start from what the
				// previous Next stored. The third pass, which sets no mode, relies on this.
				board = Board.GetAllBoards().Single(b => b.BoardID == board.BoardID);
				DVBSScanPage1 first = new DVBSScanPage1(board);
				form.SetPage(first);
				Pump(() => false, 1);
				if (mode != null)
					Find<RadioButton>(first, mode).Checked = true;
				if (mode == "radioButtonDiseqc1x")
					for (int i = 0; i < 3; i++)
						Find<ComboBox>(first, "comboBoxSat" + "BCD"[i]).SelectedIndex = i + 2;
				// Scan type index 1 is set on every pass. After the last Next, the visible page is
				// expected to be the manual scan page.
				Find<ComboBox>(first, "comboBoxTypeOfScan").SelectedIndex = 1;
				form.ClickNext();
			}
			BoardSourceDVBS source = (BoardSourceDVBS)Board.GetAllBoards().Single(b => b.BoardID == board.BoardID).Sources[0];
			// After None is saved and kept on reopening, only the first LNB is expected to be
			// enabled.
			Assert.Equal(new[] { true, false, false, false }, source.LNBs.Select(l => l.Enabled));

			// The user stops the manual scan of an empty transponder and scans the next one.
			DVBSManualScanPage manual = (DVBSManualScanPage)Page(form);
			Button start = Find<Button>(manual, "buttonStartScan");
			// buttonStop is on the form, not on the page, so it is searched from the form. The
			// Pump below waits until the running scan shows it.
			Button stop = Find<Button>(form, "buttonStop");
			start.PerformClick();
			Pump(() => stop.Visible);
			stop.PerformClick();
			// Stop is expected to re-enable Start at once, without any pumping.
			Assert.True(start.Enabled);
			Find<ComboBox>(manual, "comboBoxFrequency").SelectedIndex = 1;
			start.PerformClick();
			// The second scan is over when Start is enabled again. Each list item's Tag holds the
			// Channel that was found.
			Pump(() => start.Enabled);
			Assert.Equal(new[] { "Sat Sport" }, Find<ListView>(manual, "listViewChannels").Items.Cast<ListViewItem>().Select(i => ((Channel)i.Tag).PreferredName));
			form.Close();
		}

		[Fact]
		public void NextOnAZipWithoutProvidersEndsTheWizard()
		{
			SystemSettings settings = SystemSettings.GetInstance();
			// IEIT is turned on for this test and set back to false in finally, so later tests
			// read the setting as false even if an assertion here fails.
			settings.SetSetting("/Settings/IEIT", "true");
			try
			{
				// The wizard runs inside the GuideServer's using block, which disposes it whether
				// or not the assertions pass.
				using (new GuideServer())
				{
					WizardForm form = Open(NewBoard("No Provider DCR", "DCR"), "Digital Cable (CableCard)");
					// For zip 99999, Next is expected to show the providers page. Next on that
					// page is then expected to go straight to the completed page.
					Find<TextBox>(form, "textBoxZipCode").Text = "99999";
					form.ClickNext();
					Pump(() => false, 1);
					Assert.IsType<AnalogSTBPageProviders>(Page(form));
					form.ClickNext();
					Assert.IsType<CompletedDevicePage>(Page(form));
					form.Close();
				}
			}
			finally
			{
				settings.SetSetting("/Settings/IEIT", "false");
			}
		}

		[Fact]
		public void InternetAssistedAtscScanGivesTheChannelsTheGuideSourceOfTheZipsAntennaLineup()
		{
			// One ATSC mux with one service, so each board this test makes ends up with exactly
			// one mapped channel.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"ATSC\" channel=\"7\" tsid=\"2010\"><Service sid=\"1\" name=\"WAAA-DT\" type=\"1\" major=\"7\" minor=\"1\"/></Mux></Air>");
			SystemSettings settings = SystemSettings.GetInstance();
			// The ATSC scan wait is saved here and written back at the end of the test.
			string wait = settings.GetSetting("/Settings/ScanWaitATSC");
			settings.SetSetting("/Settings/ScanWaitATSC", "20");
			using (new GuideServer())
			using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				// The user presses OK on the message that tells how many channels the lookup found.
				answer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList().ForEach(f => f.Close());
				answer.Start();
				// Each case gives the IEIT value, the EPGSystem value and the guide source the
				// saved channel should get. GN:20101 is expected with IEIT on and the default
				// system, and VW:20101 with IEIT off and viaway.
				foreach (string[] guide in new[] { new[] { "true", "default", "GN:20101" }, new[] { "false", "viaway", "VW:20101" } })
				{
					settings.SetSetting("/Settings/IEIT", guide[0]);
					settings.SetSetting("/Settings/EPGSystem", guide[1]);
					// A new board for each case, so the Single below finds only this pass's
					// channel.
					Board board = NewBoard("Assisted ATSC", "ATSC");
					WizardForm form = Open(board, "Digital ATSC");
					Find<TextBox>(form, "textBoxZipCode").Text = "10001";
					Find<Button>(form, "buttonLookup").PerformClick();
					form.ClickNext();
					Button next = Find<Button>(form, "buttonNext");
					Pump(() => next.Enabled && Find<Label>(Page(form), "labelStatus").Text == "Scan Complete");
					form.ClickNext();
					form.Close();
					Channel saved = Channel.GetAllChannels().Single(c => c.HasMapping(board));
					Assert.Equal(guide[2], saved.EpgSource);
					// Deleting the channel keeps it out of the next case and out of later tests.
					saved.Delete();
				}
			}
			settings.SetSetting("/Settings/IEIT", "false");
			settings.SetSetting("/Settings/EPGSystem", "default");
			settings.SetSetting("/Settings/ScanWaitATSC", wait);
		}

		[Fact]
		public void TerrestrialAndCableFirstPagesStoreTheRegionAndQueueTheScan()
		{
			SystemSettings settings = SystemSettings.GetInstance();
			Board board = NewBoard("T and C", "DVB-T", "DVB-C");
			WizardForm form = new WizardForm(board, true);
			form.Show();
			foreach (string kind in new[] { "DVBT", "DVBC" })
			{
				// The same steps run on the DVB-T and DVB-C first pages. kind picks both the page
				// and the setting names checked below.
				WizardPage first = kind == "DVBT" ? (WizardPage)new DVBTScanPage1(board) : new DVBCScanPage1(board);
				form.SetPage(first);
				Pump(() => false, 1);
				ComboBox country = Find<ComboBox>(first, "comboBoxCountry");
				// The last country in the list is chosen. Next is expected to store it and the
				// shown region under the Default region, for example as DefaultDVBTCountry and
				// DefaultDVBTRegion.
				country.SelectedIndex = country.Items.Count - 1;
				form.ClickNext();

				Assert.IsType(kind == "DVBT" ? typeof(DVBTScanPage2) : typeof(DVBCScanPage2), Page(form));
				Assert.Equal(country.Text, settings.GetSetting("/Settings/Region[@name=\"Default\"]/Default" + kind + "Country"));
				Assert.Equal(Find<ComboBox>(first, "comboBoxRegion").Text, settings.GetSetting("/Settings/Region[@name=\"Default\"]/Default" + kind + "Region"));
				// Waits until the scan page status starts with Scanning. LeavePage is then called
				// on that page before the next pass replaces it.
				Pump(() => Find<Label>(Page(form), "labelStatus").Text.StartsWith("Scanning"));
				Page(form).LeavePage();
			}
			form.Close();
		}
	}
}
