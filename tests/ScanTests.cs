/*
 * Each scan test rewrites the device and broadcast XML files, restarts the TV server so it reads
 * them, runs one scanner to completion, and checks the status texts, the channels found and the
 * rows saved to the database. Two helpers drive the scans: RunExported polls the exported "_C"
 * calls and lets the scan object save, and RunScanner polls a ScanBase directly and saves each
 * channel itself. Board clears a board's channels first, so the Saved and HiddenServices checks
 * see only what the current test added. Settings changed here live in memory and are reloaded from
 * the settings file when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using NativeMMS;
using WinTVPublic;
using WinTVPublic.Scanner;
using Xunit;

namespace MivoLin.Tests
{
	/// <summary>
	/// Channel scans, through the public scanner API and the scanners, against an air file of the
	/// test data directory, with the stand-in TV server.
	/// </summary>
	[Collection("install")]
	public class ScanTests : IDisposable
	{
		/// <summary>
		/// Three boards with one tuner each, found by serial: 5001 for the DVB-T2, DVB-C and FM
		/// tests, 5002 for ATSC, ATSC-MH, QAM and analog, and 5003 for DVB-S.
		/// </summary>
		const string Devices = @"<Devices>
  <Device name='Scan TC' model='501' serial='5001' tuners='1'><Source type='DVB-T2'/><Source type='DVB-C'/><Source type='FM'/></Device>
  <Device name='Scan AQ' model='502' serial='5002' tuners='1'><Source type='ATSC'/><Source type='ATSC-MH'/><Source type='QAM'/><Source type='Analog Tuner'/><Source type='Composite1'/></Device>
  <Device name='Scan S' model='503' serial='5003' tuners='1'><Source type='DVB-S'/></Device>
</Devices>";

		// Sydney's DVB-T frequencies are 177.5, 191.5, 219.5 (nothing), 226.5 and 571.5 MHz; Nine is
		// received 125 kHz above 191.5, and 571.5 repeats the 177.5 stream, weaker.
		const string Air = @"<Air>
  <Mux source='DVB-T' frequency='177500' quality='80' tsid='257' onid='4114' name='Seven'>
    <Service sid='1' name='Seven' type='1' lcn='7'><Stream pid='101' type='27'/></Service>
    <Service sid='3' name='Seven Radio' type='2'><Stream pid='301' type='3'/></Service>
  </Mux>
  <Mux source='DVB-T' frequency='191625' quality='70' tsid='258' onid='4114' name='Nine'>
    <Service sid='10' name='Nine' type='1' lcn='9'><Stream pid='111' type='2'/></Service>
    <Service sid='11' name='Nine Plus' type='1' lcn='99' encrypted='1'><Stream pid='121' type='2'/></Service>
  </Mux>
  <Mux source='DVB-T' frequency='226500' quality='90' tsid='259' onid='4114' name='ABC'>
    <Service sid='20' name='ABC &amp; Kids' type='1' lcn='2'><Stream pid='201' type='2'/></Service>
  </Mux>
  <Mux source='DVB-T' frequency='571500' quality='40' tsid='257' onid='4114' name='Seven'>
    <Service sid='1' name='Seven' type='1' lcn='7'><Stream pid='101' type='27'/></Service>
    <Service sid='3' name='Seven Radio' type='2'><Stream pid='301' type='3'/></Service>
  </Mux>
  <Mux source='DVB-T' frequency='506000' quality='55' tsid='300' onid='4114' name='Rules'>
    <Service sid='1' name='Avc' type='1'><Stream pid='11' type='27'/></Service>
    <Service sid='2' name='Hevc' type='1'><Stream pid='21' type='27'/><Stream pid='22' type='36'/></Service>
    <Service sid='3' name='Aac Radio' type='10'><Stream pid='31' type='15'/></Service>
    <Service sid='4' name='Shop (Internet)' type='1'/>
    <Service sid='5' name='Paused' type='1' running='3'/>
    <Service sid='6' name='Data' type='12'/>
    <Service sid='7' name='Pay' type='1' encrypted='1'/>
    <Service sid='8' name='Free By Setting' type='1' encrypted='1'/>
  </Mux>
  <Mux source='DVB-C' frequency='346000' symbolRate='6900' modulation='11' tsid='1051' onid='61441' name='C1'>
    <Service sid='28106' name='Erste' type='1' lcn='1'><Stream pid='101' type='27'/><Stream pid='102' type='36'/></Service>
    <Service sid='28107' name='Kabel Radio' type='2'><Stream pid='201' type='3'/></Service>
  </Mux>
  <Mux source='DVB-C' frequency='370000' symbolRate='6900' modulation='11' tsid='1052' onid='61441' name='C2'>
    <Service sid='28200' name='Kino' type='25' encrypted='1'><Stream pid='301' type='27'/></Service>
  </Mux>
  <Mux source='DVB-S' satellite='Optus D1' frequency='12407000' polarization='H' symbolRate='22500' tsid='2' onid='4096'>
    <Service sid='1001' name='Sat Sport' type='1'><Stream pid='1011' type='27'/></Service>
    <Service sid='1002' name='Sat Radio' type='10'><Stream pid='1021' type='15'/></Service>
  </Mux>
  <Mux source='DVB-S' satellite='Astra 19.2E' frequency='11836000' polarization='H' symbolRate='27500' tsid='1101' onid='1'>
    <Service sid='28721' name='Astra News' type='1'><Stream pid='101' type='2'/></Service>
    <Service sid='28722' name='Astra Pay' type='1' encrypted='1'><Stream pid='111' type='2'/></Service>
  </Mux>
  <Mux source='DVB-S' satellite='Astra 19.2E' frequency='11836000' polarization='V' tsid='1102' onid='1'>
    <Service sid='5' name='Wrong Polarization' type='1'/>
  </Mux>
  <Mux source='ATSC' channel='27' tsid='1793'>
    <Service sid='3' name='KNRX-DT' type='1' major='7' minor='1'><Stream pid='49' type='2'/></Service>
    <Service sid='4' name='KNRX-AU' type='2' major='7' minor='2'><Stream pid='65' type='129'/></Service>
  </Mux>
  <Mux source='ATSC-MH' channel='30' tsid='1800'>
    <Service sid='1' name='KNRX-M' type='1' major='7' minor='11'/>
  </Mux>
  <Mux source='QAM' channel='84' tsid='601'>
    <Service sid='1' name='City Access' type='1' major='84' minor='1'><Stream pid='33' type='2'/></Service>
    <Service sid='2' name='Stopped' type='1' running='3'/>
  </Mux>
  <Mux source='DCR' channel='10'>
    <Service sid='3' name='Cable One' type='1' lcn='702'/>
    <Service sid='4' name='Premium' type='1' lcn='750' encrypted='1'/>
  </Mux>
  <Mux source='Analog Tuner' channel='3' frequency='61250000' quality='60'/>
  <Mux source='FM' frequency='98100000' quality='70'/>
  <Mux source='FM' frequency='101500000' quality='50'/>
  <Mux source='FM' frequency='107900000' quality='50'/>
</Air>";

		/// <summary>
		/// xUnit builds a fresh instance for every test, so this setup and Dispose run around each
		/// one, and every test starts from the same files and region settings.
		/// </summary>
		public ScanTests()
		{
			TestInstall.Ensure();
			Write("devices.xml", Devices);
			Write("air.xml", Air);
			// Restarting the server makes it read the device and air files just written; the
			// region settings below choose the frequency lists the DVB-T and DVB-C scans step
			// through.
			new TVServer().InitMivoLin();
			SystemSettings settings = SystemSettings.GetInstance();
			settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTCountry", "Australia");
			settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTRegion", "Sydney");
			settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCCountry", "Germany");
			settings.SetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBCRegion", "All Regions");
			settings.SetSetting("/Settings/CheckQualityDuringScan", "true");
			// A 20 ms wait per source keeps each scan short, because the air file answers as soon
			// as a frequency is tuned.
			foreach (string wait in new[] { "DVBT", "DVBC", "DVBS", "LCN", "ATSC", "Analog", "FM" })
				settings.SetSetting("/Settings/ScanWait" + wait, "20");
			// QAM reads nothing in the first second after tuning.
			settings.SetSetting("/Settings/ScanWaitQAM", "1100");
		}

		/// <summary>
		/// The settings set here were not saved: back to those of the settings file.
		/// </summary>
		public void Dispose()
		{
			// Reload discards the in-memory changes, including ScanWaitLCN, CheckQualityDuringScan
			// and any node added to the backing document.
			SystemSettings.GetInstance().Reload();
		}

		/// <summary>
		/// Writes a file of the data directory unless it holds the text already; the TV service
		/// thread may be reading it.
		/// </summary>
		static void Write(string name, string text)
		{
			// The loop exits only once the file exists and holds exactly this text, so an
			// unchanged file is never rewritten.
			string path = Path.Combine(TestInstall.DataDirectory, name);
			// An IOException is caught only while attempt is under 50; on the 51st failure the
			// filter is false and the exception reaches the test, after about a second of 20 ms
			// sleeps.
			for (int attempt = 0; !File.Exists(path) || File.ReadAllText(path) != text; attempt++)
			{
				try
				{
					File.WriteAllText(path, text);
				}
				catch (IOException) when (attempt < 50)
				{
					System.Threading.Thread.Sleep(20);
				}
			}
		}

		/// <summary>
		/// Deleting every channel already mapped to the board lets the tests compare the full saved
		/// list regardless of what earlier tests saved there.
		/// </summary>
		static Board Board(uint serial)
		{
			Board board = MivoLin.Core.Board.GetAllBoards().Find(b => b.SerialNo == serial);
			Channel.DeleteList(Channel.GetAllChannels().FindAll(c => c.HasMapping(board)));
			return board;
		}

		/// <summary>
		/// A NULL result, as from an aggregate over no rows, comes back as 0; any other value is
		/// converted to a long.
		/// </summary>
		static long Scalar(string sql)
		{
			DatabaseHelper helper = DatabaseHelper.GetInstance();
			System.Data.Common.DbConnection cnn = helper.GetDatabaseConnection();
			System.Data.Common.DbCommand cmd = cnn.CreateCommand();
			cmd.CommandText = sql;
			object value = cmd.ExecuteScalar();
			helper.FreeDatabaseConnection(cnn);
			return Convert.IsDBNull(value) ? 0 : Convert.ToInt64(value);
		}

		/// <summary>
		/// The hidden services of scans: service rows that no channel uses.
		/// </summary>
		static long HiddenServices()
		{
			// A service row counts as hidden when no channel row points to it through service_id.
			return Scalar("select count(*) from privitiaServices where id not in (select service_id from privitiaChannels)");
		}

		/// <summary>
		/// Runs a scan through the exported calls as a caller of the public API would, saves what it
		/// found and returns the status texts it showed.
		/// </summary>
		static List<string> RunExported(ChannelScan scan)
		{
			// The do/while polls at least once, so the list always holds a status text, and its
			// last entry is the text shown once StillScanning_C stops returning 1.
			List<string> statuses = new List<string>();
			// Start_C returns 1 when the scan has started; any other value fails the test before
			// polling.
			Assert.Equal(1, scan.Start_C());
			Stopwatch watch = Stopwatch.StartNew();
			do
			{
				// The count is read on each poll the same way a caller of the API would, but its
				// value is not checked.
				scan.GetChannelCount_C();
				IntPtr status = scan.GetStatusDescription_C();
				// The status arrives as a BSTR the caller owns, so it is copied into a managed
				// string and then freed.
				statuses.Add(Marshal.PtrToStringBSTR(status));
				Marshal.FreeBSTR(status);
				Assert.True(watch.Elapsed.TotalSeconds < 60, "the scan does not end");
				System.Threading.Thread.Sleep(10);
			}
			while (scan.StillScanning_C() == 1);
			scan.SaveAllChannels_C();
			return statuses;
		}

		/// <summary>
		/// Runs a scanner as the wizard's pages do, until it ends by itself, and saves what it found.
		/// </summary>
		internal static List<Channel> RunScanner(ScanBase scanner, Board board, List<string> statuses = null)
		{
			List<Channel> found = new List<Channel>();
			// Channels come back in batches from CheckForChannels across polls, so they are
			// collected into one list and only saved after Stop.
			scanner.Start();
			Stopwatch watch = Stopwatch.StartNew();
			do
			{
				found.AddRange(scanner.CheckForChannels());
				if (statuses != null)
					statuses.Add(scanner.GetStatus1());
				Assert.True(watch.Elapsed.TotalSeconds < 60, "the scan does not end");
				System.Threading.Thread.Sleep(10);
			}
			while (scanner.StillScanning());
			scanner.Stop();
			// Each found channel is saved against the given board, which creates the mapping that
			// Saved and HiddenServices later see.
			foreach (Channel channel in found)
				channel.Save(board);
			return found;
		}

		/// <summary>
		/// The board's saved channels, "name number" (or their names only) sorted.
		/// </summary>
		static string[] Saved(Board board, bool numbers = true)
		{
			// Ordinal ordering puts uppercase before lowercase and compares digits character by
			// character, so "FM 101.50 MHz" sorts ahead of "FM 98.10 MHz".
			return Channel.GetAllChannels().FindAll(c => c.HasMapping(board)).Select(c => c.PreferredName + (numbers ? " " + c.FormattedPreferredNumber : "")).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void DvbtScanOfTheRegionFindsEachServiceOnceWithItsOffsetAndSavesIt()
		{
			// On this board's region list, a scan covers 177.5, 191.5, 219.5, 226.5 and 571.5 MHz,
			// the (n/5) of the status texts.
			Board board = Board(5001);
			long hidden = HiddenServices();
			ChannelScanDVBT scan = new ChannelScanDVBT(board);
			// Building the scan is expected to add 15 service rows that no channel uses yet; after
			// the run and SaveAllChannels_C the count is back where it was, so every one was
			// either used or removed.
			Assert.Equal(hidden + 15, HiddenServices());

			List<string> statuses = RunExported(scan);

			// Nine's mux sits at 191625 kHz, so it is found on the second step with a +125 kHz
			// offset, and the channel keeps the list frequency 191500 with Offset 125.
			Assert.Contains("Scanning (2/5) 191.500 MHz +125KHz", statuses);
			Assert.Equal("Scan Complete", statuses.Last());
			Assert.Equal(hidden, HiddenServices());
			// Seven and Seven Radio are broadcast on both 177.5 and 571.5 MHz, yet each name is
			// saved once; 219.5 MHz carries nothing.
			Assert.Equal(new[] { "ABC & Kids", "Nine", "Nine Plus", "Seven", "Seven Radio" }, Saved(board, false));
			Channel nine = Channel.GetAllChannels().Find(c => c.PreferredName == "Nine" && c.HasMapping(board));
			Assert.Equal(191500, nine.Frequency);
			Assert.Equal(125, nine.Offset);
			// SymbolRate is expected to be 7 for a channel of this scan; the single-frequency scan
			// at 506000 expects 8.
			Assert.Equal(7, nine.SymbolRate);
			// Seven's only stream has type 27, and its service type is expected as 25 rather than
			// the 1 it is broadcast with.
			Assert.Equal(25, Channel.GetAllChannels().Find(c => c.PreferredName == "Seven" && c.HasMapping(board)).ServiceType);
		}

		[Fact]
		public void DvbtScanOfOneFrequencyFindsOnlyItsMux()
		{
			Board board = Board(5001);
			// Given one frequency, the scan tunes only 226500, so the other muxes are never
			// reached.
			RunExported(new ChannelScanDVBT(board, 226500));
			Assert.Equal(new[] { "ABC & Kids" }, Saved(board, false));
		}

		[Fact]
		public void DvbsScanGoesThroughTheConfiguredLnbsSatellites()
		{
			Board board = Board(5003);
			ChannelScanDVBS scan = new ChannelScanDVBS(board);
			// The satellite names come back both as strings and as BSTR pointers; the two lists
			// must match item for item.
			Assert.Contains("Astra 19.2E", scan.GetSatelliteNames());
			IntPtr[] names = scan.GetSatelliteNames_C();
			Assert.Equal(scan.GetSatelliteNames(), names.Select(Marshal.PtrToStringBSTR));
			// Four LNB slots are set, the second from names[1] through the exported call; the
			// assertions below show that slot holding the services of the mux found at 11836 MHz.
			Assert.Equal(0, scan.Configure_LNB(0, "Optus D1", 11300, 11300, 11300, 1));
			Assert.Equal(0, scan.Configure_LNB_C(1, names[1], 9750, 11700, 10600, 1));
			Assert.Equal(0, scan.Configure_LNB(2, "Hotbird 13.0E", 9750, 11700, 10600, 1));
			// Configure_LNBs_C applies the DiSEqC type to the LNBs configured above and returns 0
			// when that works.
			Assert.Equal(0, scan.Configure_LNBs_C((int)BoardSourceDVBS.DiseqcType.SimpleA));

			List<string> statuses = RunExported(scan);

			// Eight transponders are stepped through in all; the horizontal one at 11836 MHz is
			// the sixth, and the vertical mux on the same frequency adds no services.
			Assert.Contains("Scanning (6/8) 'Astra 19.2E' 11836MHz (H)", statuses);
			// The third LNB's satellite never shows in the statuses, and its LNB ends up disabled
			// along with the unset fourth.
			Assert.DoesNotContain(statuses, s => s.Contains("Hotbird"));
			Assert.Equal(new[] { "Astra News", "Astra Pay", "Sat Radio", "Sat Sport" }, Saved(board, false));
			BoardSourceDVBS source = (BoardSourceDVBS)MivoLin.Core.Board.GetAllBoards().Find(b => b.SerialNo == 5003).Sources[0];
			Assert.Equal(new[] { true, true, false, false }, source.LNBs.Select(l => l.Enabled));
			// Saved channels record the ID of the LNB they were found through, here the second
			// one.
			Assert.Equal(source.LNBs[1].lnbID, Channel.GetAllChannels().Find(c => c.PreferredName == "Astra News").LNBID);
		}

		[Fact]
		public void DvbsScanTunesTheMatchedLnbAndPassesLnbsWithoutTransponders()
		{
			Board board = Board(5003);
			// A second Board object is read for the same serial and its LNB list is cleared only
			// in memory, so Start fails without changing board's saved LNBs.
			Board noLnbs = MivoLin.Core.Board.GetAllBoards().Find(b => b.SerialNo == 5003);
			((BoardSourceDVBS)noLnbs.Sources[0]).LNBs.Clear();
			ScanDVBS none = new ScanDVBS(noLnbs);
			Assert.False(none.Start());
			Assert.Equal("No satellites to scan", none.GetStatus1());

			// Unknown, without transponders, unknown, then Astra.
			BoardSourceDVBS source = (BoardSourceDVBS)board.Sources[0];
			// The LNBs are renamed and enabled in order; the XML list below has transponders only
			// for the fourth, so the scan must pass the unknown names and the empty satellite and
			// still reach it.
			string[] satellites = { "Nowhere", "Empty", "Elsewhere", "Astra 19.2E" };
			for (int i = 0; i < 4; i++)
			{
				source.LNBs[i].SatelliteName = satellites[i];
				source.LNBs[i].Enabled = true;
			}
			source.SaveLNBs();
			string xml = "<satellites><sat name='Empty'/><sat name='Astra 19.2E'><transponder frequency='11836000' symbol_rate='27500000' polarization='H' fec_inner='3/4'/></sat></satellites>";
			// The scanner is given its own satellites XML in place of the installed list.
			List<Channel> found = RunScanner(new ScanDVBS(board, xml), board);
			Assert.Equal(new[] { "Astra News", "Astra Pay" }, found.Select(c => c.PreferredName));
			Assert.Equal(source.LNBs[3].lnbID, found[0].LNBID);

			// One transponder, tuned through its satellite's LNB.
			ScanDVBS single = new ScanDVBS(board, xml);
			single.Start();
			// StartTransponderScan tunes one transponder by satellite name, frequency, symbol rate
			// and polarization; the found channels still carry the fourth LNB's ID, so the tuner
			// goes through the LNB whose satellite matches.
			single.StartTransponderScan("Astra 19.2E", 11836000, 27500, 1);
			found = single.CheckForChannels();
			single.Stop();
			Assert.Equal(new[] { "Astra News", "Astra Pay" }, found.Select(c => c.PreferredName));
			Assert.Equal(source.LNBs[3].lnbID, found[0].LNBID);
		}

		[Fact]
		public void QamScanFindsTheRunningServicesOfThePhysicalChannels()
		{
			Board board = Board(5002);
			// Physical channels 83 through 85 are scanned; only 84 carries a mux, and its service
			// with running='3' is not kept.
			List<string> statuses = RunExported(new ChannelScanQAM(board, 83, 85));
			Assert.Contains("Scanning physical channel 84", statuses);
			Assert.Equal(new[] { "City Access 2841" }, Saved(board));
			// Zero hidden services means no service row is left behind without a channel.
			Assert.Equal(0, HiddenServices());
		}

		[Fact]
		public void AtscScanFindsTheVirtualChannelsOfTheRange()
		{
			Board board = Board(5002);
			// The range 26 to 28 gives three steps, with the mux on channel 27 second.
			List<string> statuses = RunExported(new ChannelScanATSC(board, 26, 28));
			Assert.Contains("Scanning (2/3) Channel 27", statuses);
			Assert.Equal("Scan Complete", statuses.Last());
			// Saved names carry the major.minor virtual number, while ChannelNumber keeps the
			// physical channel 27.
			Assert.Equal(new[] { "KNRX-AU 7.2", "KNRX-DT 7.1" }, Saved(board));
			Channel radio = Channel.GetAllChannels().Find(c => c.PreferredName == "KNRX-AU");
			Assert.Equal(2, radio.ServiceType);
			Assert.Equal(27, radio.ChannelNumber);
			Assert.Equal(0, HiddenServices());
		}

		[Fact]
		public void AtscMhScanOfAnRfListFindsTheMobileChannels()
		{
			Board board = Board(5002);
			// Channel 27 carries only an ATSC mux, so the mobile scan finds services on 30 alone,
			// "SourceType:SID:ChannelNumber" giving "ATSC-MH:1:30".
			List<Channel> found = RunScanner(new ScanATSCMH(board, new List<int> { 27, 30 }), board);
			Assert.Equal("ATSC-MH:1:30", string.Join(",", found.Select(c => c.SourceType + ":" + c.SID + ":" + c.ChannelNumber)));
			Assert.Equal(new[] { "KNRX-M 7.11" }, Saved(board));
		}

		[Fact]
		public void AnalogScanFindsTheChannelsWithSignalAndMakesInputAndFixedChannels()
		{
			Board board = Board(5002);
			ChannelScanAnalog scan = new ChannelScanAnalog(board, 1, AnalogTuningType.Antenna);
			// Only channel 3 has an analog signal in the air file, so the scan saves one channel
			// named after its number.
			List<string> statuses = RunExported(scan);
			Assert.Contains("Scanning Channel 3", statuses);
			// External input and fixed frequency channels are created by the scan object without
			// tuning and must be saved explicitly; the RCA1 audio input comes out as AudioInput 2.
			scan.CreateExternalInputChannel(90, "Composite", ChannelScanAnalog.ExternalInput.Composite1, ChannelScanAnalog.ExternalAudioInput.RCA1).Save(board);
			scan.CreateFixedFrequencyChannel(12, "Fixed 12", 12).Save(board);

			Assert.Equal(new[] { "Channel 3 3", "Composite 90", "Fixed 12 12" }, Saved(board));
			List<Channel> saved = Channel.GetAllChannels().FindAll(c => c.HasMapping(board));
			Assert.Equal("Analog:3:0", saved.Where(c => c.PreferredName == "Channel 3").Select(c => c.SourceType + ":" + c.ChannelNumber + ":" + c.BroadcastSource).Single());
			Assert.Equal("Composite:2", saved.Where(c => c.PreferredName == "Composite").Select(c => c.SourceType + ":" + c.AudioInput).Single());
			Assert.Equal(0, HiddenServices());

			// Entered by hand on another board, channel 3 is the scanned one mapped there.
			Board other = Board(5001);
			// The manual setup page is hosted in a shown form so its controls exist and can be
			// found by name; entering number 3 on board 5001 is expected to map the scanned
			// channel 3 there rather than save the typed name.
			MivoLin.MultiMedia.Wizard.AnalogTunerManualSetup manual = new MivoLin.MultiMedia.Wizard.AnalogTunerManualSetup(other, 1, 0, 0, false);
			using (System.Windows.Forms.Form host = new System.Windows.Forms.Form())
			{
				host.Controls.Add(manual);
				host.Show();
				manual.Controls.Find("textBoxNumber", true)[0].Text = "3";
				manual.Controls.Find("textBoxName", true)[0].Text = "Three";
				((System.Windows.Forms.Button)manual.Controls.Find("buttonAdd", true)[0]).PerformClick();
				manual.NextPage();
			}
			Assert.Equal(new[] { "Channel 3 3" }, Saved(other));
		}

		[Fact]
		public void DvbcScanOfTheRegionFindsTheCableServices()
		{
			Board board = Board(5001);
			// The muxes carry their network information table: no mux waits for LCNs.
			SystemSettings.GetInstance().SetSetting("/Settings/ScanWaitLCN", "60000");
			List<string> statuses = new List<string>();
			List<Channel> found = RunScanner(new ScanDVBC(board), board, statuses);
			// The Germany list covers 18 frequencies, with 346 MHz the third.
			Assert.Contains("Scanning (3/18) 346.000 MHz", statuses);
			Assert.Equal(new[] { "Erste", "Kabel Radio", "Kino" }, found.Select(c => c.PreferredName));
			// Erste, carrying stream types 27 and 36, is expected as type 31; Kabel Radio keeps 2
			// and the encrypted Kino keeps 25, described as "H.264 HD - encrypted".
			Assert.Equal(new[] { 31, 2, 25 }, found.Select(c => c.ServiceType));
			Assert.Equal("H.264 HD - encrypted", found[2].Description);
			Assert.Equal(6900, found[0].SymbolRate);
			Assert.Equal(3, Saved(board).Length);
			Assert.Equal(0, HiddenServices());
		}

		[Fact]
		public void FmScanFindsTheStationsOfTheCountrysBand()
		{
			Board board = Board(5001);
			List<string> statuses = new List<string>();
			// Stations are found at 98.1, 101.5 and 107.9 MHz in the United States band.
			List<Channel> found = RunScanner(new ScanFM(board, "United States", 1, 0, 0), board, statuses);
			Assert.Contains("Scanning 98.10 MHz", statuses);
			// 107.9 MHz is the band's last step.
			Assert.Equal(new[] { 98100000, 101500000, 107900000 }, found.Select(c => c.Frequency));
			// The numbers match each frequency divided by 10 000, so 98100000 Hz is 9810; ordinal
			// sort puts 101.50 first.
			Assert.Equal(new[] { "FM 101.50 MHz 10150", "FM 107.90 MHz 10790", "FM 98.10 MHz 9810" }, Saved(board));
			Assert.Equal(0, HiddenServices());
		}

		[Fact]
		public void DcrScanTakesTheNetworkTunersLineupFromItsAddress()
		{
			// Binding to port 0 has the system pick a free port, which is read and released so the
			// server process can listen on it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestInstall.RepoRoot, "build", "bin", "StandInServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
			try
			{
				// The added DCR device points at that port, and the server is restarted to read
				// the new device list; the constructor of the next test writes the three-device
				// list back.
				Write("devices.xml", Devices.Replace("</Devices>", "<Device name='Scan DCR' model='504' serial='5004' address='127.0.0.1:" + port + "'><Source type='DCR'/></Device></Devices>"));
				new TVServer().InitMivoLin();
				// Startup output is read until the server reports it is listening, up to 100
				// lines, so the scan does not query it too early.
				for (int i = 0; i < 100 && !server.StandardOutput.ReadLine().StartsWith("Stand-in web server"); i++)
				{
				}
				Board board = Board(5004);
				List<string> statuses = new List<string>();
				List<Channel> found = RunScanner(new ScanDCR(board), board, statuses);
				// The lineup is taken in one step, so the first poll already shows "Scan
				// Complete".
				Assert.Equal(new[] { "Scan Complete" }, statuses);
				// The lineup's lcn values become the SIDs, 702 and 750, and its encrypted flag is
				// carried over to Premium.
				Assert.Equal(new[] { "Cable One 702 False", "Premium 750 True" }, found.Select(c => c.PreferredName + " " + c.SID + " " + c.Encrypted));
				Assert.Equal(new[] { "Cable One 702", "Premium 750" }, Saved(board));
			}
			finally
			{
				server.Kill();
			}
		}

		[Fact]
		public void DvbtServicesAreTypedByTheirStreamsAndFilteredByNameRunningStatusAndType()
		{
			Board board = Board(5001);
			// The special case is added to the in-memory settings only; it matches the SID, TSID
			// and ONID of "Free By Setting" and sets Encrypted to 0.
			XmlDocument settings = SystemSettings.GetInstance().GetBackingDocument();
			XmlElement special = settings.CreateElement("SpecialCaseService");
			special.InnerXml = "<Service SID='8' TSID='300' ONID='4114'><Encrypted>0</Encrypted></Service>";
			settings.DocumentElement.AppendChild(special);
			ScanDVBT scanner = new ScanDVBT(board, 506000);
			List<Channel> found = new List<Channel>();
			int quality = 0;
			scanner.Start();
			// Polls without sleeping; quality keeps the value from the last CheckForChannels call,
			// the 55 of the mux at 506000.
			while (scanner.StillScanning())
				found.AddRange(scanner.CheckForChannels(out quality));
			scanner.Stop();
			settings.DocumentElement.RemoveChild(special);

			Assert.Equal(55, quality);
			// Services named "(Internet)", with running='3', or of type 12 are dropped; Avc is
			// typed 25 and Hevc, which adds a type 36 stream, 31, while Aac Radio keeps 10.
			Assert.Equal(new[] { "Avc 25 H.264 HD", "Hevc 31 HEVC", "Aac Radio 10 Digital Radio (AAC)", "Pay 1 MPEG2 SD - encrypted", "Free By Setting 1 MPEG2 SD - encrypted" },
				found.Select(c => c.PreferredName + " " + c.ServiceType + " " + c.Description));
			// Only "Pay" stays encrypted: the special case clears the flag for "Free By Setting",
			// though its description still ends in "- encrypted".
			Assert.Equal(new[] { false, false, false, true, false }, found.Select(c => c.Encrypted));
			Assert.Equal(new[] { 8 }, found.Select(c => c.SymbolRate).Distinct());
		}

		[Fact]
		public void ADvbtServiceOnAnotherMuxIsReportedAgainOnlyForTheQualityCheck()
		{
			Board board = Board(5001);
			foreach (string check in new[] { "true", "false" })
			{
				SystemSettings.GetInstance().SetSetting("/Settings/CheckQualityDuringScan", check);
				ScanDVBT scanner = new ScanDVBT(board);
				List<string> sevens = new List<string>();
				int quality;
				scanner.Start();
				while (scanner.StillScanning())
					sevens.AddRange(scanner.CheckForChannels(out quality).Where(c => c.PreferredName == "Seven").Select(c => c.Frequency + "@" + quality));
				scanner.Stop();
				// With the quality check on, Seven is reported on both muxes with each mux's
				// quality, 80 and 40; with it off, it is reported once, with quality 0.
				Assert.Equal(check == "true" ? new[] { "177500@80", "571500@40" } : new[] { "177500@0" }, sevens);
			}
		}

		[Fact]
		public void ChannelNumbersTakeTheLcnWhenFreeElseTheNextFreeNumberAndStayTheSame()
		{
			Board board = Board(5001);
			// A saved channel holds 801, so the LCN 801 below cannot be used.
			new Channel { SourceType = "DVB-T", PreferredName = "Taken", Description = "", SID = 9000, TSID = 900, ONID = 900, PreferredNumber = 801 }.Save(board);
			ChannelNumberHelper helper = ChannelNumberHelper.GetInstance();
			// Channels without a usable LCN are numbered from 850 upward.
			helper.SetRecommendedStartingNumber(850);
			Channel clash = new Channel { SourceType = "DVB-T", SID = 9001, TSID = 900, ONID = 900, LCN = 801 };
			Channel free = new Channel { SourceType = "DVB-T", SID = 9002, TSID = 900, ONID = 900, LCN = 802, PreferredNumber = 5 };
			Channel none = new Channel { SourceType = "DVB-T", SID = 9003, TSID = 900, ONID = 900 };
			Channel[] channels = { clash, free, none };
			for (int pass = 0; pass < 2; pass++)
			{
				foreach (Channel channel in channels)
					helper.CheckChannelNumber(channel);
				// clash gets 850 as its LCN is taken, free takes its LCN 802 over its preferred 5,
				// and none gets 851; the second pass must give the same numbers, so checking again
				// does not move them.
				Assert.Equal(new[] { 850, 802, 851 }, channels.Select(c => c.PreferredNumber));
			}
			// Same SID, TSID and ONID as free but on another frequency; it is still expected to
			// get 802.
			Channel again = new Channel { SourceType = "DVB-T", SID = 9002, TSID = 900, ONID = 900, LCN = 802, Frequency = 226500 };
			helper.CheckChannelNumber(again);
			Assert.Equal(802, again.PreferredNumber);
			// The starting number goes back to 1 so later tests number channels from the start.
			helper.SetRecommendedStartingNumber(1);
		}
	}
}
