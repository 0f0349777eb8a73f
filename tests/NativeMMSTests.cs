/*
 * Plays a small hand-built MPEG transport stream through TVServer, checks which renderer class the
 * settings select, runs an LNB setup against a board inserted into the database, and makes live TV
 * and recordings compete for single-tuner devices. Every test first runs TestInstall.Ensure and
 * then works on the shared data directory, database and SystemSettings. xUnit does not run tests
 * in the same "install" collection in parallel, so settings changed in one test stay in place for
 * the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MivoLin.Core;
using NativeMMS;
using Xunit;

namespace MivoLin.Tests
{
	[Collection("install")]
	public class NativeMMSTests
	{
		public NativeMMSTests()
		{
			// xUnit builds a new instance for each test, so the install is checked before every
			// test.
			TestInstall.Ensure();
		}

		/// <summary>
		/// A 188-byte packet; a PCR (90 kHz) makes it carry an adaptation field.
		/// </summary>
		static byte[] Packet(int pid, byte[] payload, long pcr = -1)
		{
			// Filling with 0xFF makes every byte past the payload read as stuffing.
			byte[] packet = new byte[188];
			for (int i = 0; i < 188; i++)
				packet[i] = 0xFF;
			packet[0] = 0x47;
			// Bit 0x40 is payload_unit_start, and the PID's high bits go in the low five bits, so
			// PID 0x101 gives bytes 0x41 0x01. The shift binds tighter than the OR.
			packet[1] = (byte)(0x40 | pid >> 8);
			packet[2] = (byte)pid;
			// 0x10 means payload only and 0x30 means adaptation field then payload. The continuity
			// counter stays 0 in every packet.
			packet[3] = (byte)(pcr < 0 ? 0x10 : 0x30);
			int at = 4;
			if (pcr >= 0)
			{
				// Length 7 and flag 0x10 (PCR present) are followed by the 33-bit base: its top 32
				// bits fill four bytes, its lowest bit becomes bit 7 of the fifth byte beside the
				// six reserved ones (0x7E), and the extension is 0.
				byte[] field = { 7, 0x10, (byte)(pcr >> 25), (byte)(pcr >> 17), (byte)(pcr >> 9), (byte)(pcr >> 1), (byte)(pcr << 7 | 0x7E), 0 };
				Array.Copy(field, 0, packet, 4, 8);
				// The payload follows the 4 header bytes and the 8 adaptation-field bytes.
				at = 12;
			}
			// The payload is never split, so it must fit in the bytes left after `at`; anything
			// longer makes Array.Copy throw.
			Array.Copy(payload, 0, packet, at, payload.Length);
			return packet;
		}

		/// <summary>
		/// Ten seconds of a service with H.264 video (PID 0x101, the PCR), English audio (0x102)
		/// and English DVB subtitles (0x103), one subtitle PES at the start.
		/// </summary>
		static string MakeTransportStream()
		{
			// 900000 ticks of the 90 kHz clock is 10 s, so the stream's clock starts at 10 s, not
			// at zero.
			long start = 900000;
			byte[] pat = { 0, 0x00, 0xB0, 13, 0, 1, 0xC1, 0, 0, 0, 1, 0xE1, 0x00, 0, 0, 0, 0 };
			byte[] pmt = { 0, 0x02, 0xB0, 44, 0, 1, 0xC1, 0, 0, 0xE1, 0x01, 0xF0, 0,
				0x1B, 0xE1, 0x01, 0xF0, 0,
				0x03, 0xE1, 0x02, 0xF0, 6, 0x0A, 4, (byte)'e', (byte)'n', (byte)'g', 0,
				0x06, 0xE1, 0x03, 0xF0, 10, 0x59, 8, (byte)'e', (byte)'n', (byte)'g', 0x10, 0, 1, 0, 1,
				0, 0, 0, 0 };
			// Five-byte PTS: prefix 0010 with bits 32..30, then bits 29..15 and 14..0, each group
			// followed by a marker bit of 1.
			byte[] pts = { (byte)(0x21 | (start >> 29 & 0x0E)), (byte)(start >> 22), (byte)(start >> 14 | 1), (byte)(start >> 7), (byte)(start << 1 | 1) };
			// The PES length 11 counts the bytes after the length field: 3 header bytes, 5 PTS
			// bytes and 3 data bytes.
			byte[] subtitle = { 0, 0, 1, 0xBD, 0, 11, 0x80, 0x80, 5, pts[0], pts[1], pts[2], pts[3], pts[4], 0x20, 0x00, 0xFF };
			string file = Path.Combine(TestInstall.DataDirectory, "recordings", "test.ts");
			using (FileStream output = File.Create(file))
			{
				// The two PCR packets are 10 * 90000 ticks apart, which is the 10 s duration the
				// test expects.
				foreach (byte[] packet in new[] { Packet(0, pat), Packet(0x100, pmt), Packet(0x101, new byte[0], start), Packet(0x103, subtitle), Packet(0x101, new byte[0], start + 10 * 90000) })
					output.Write(packet, 0, 188);
			}
			return file;
		}

		[Fact]
		public void PlayFileReadsTheStreamAndKeepsItsClock()
		{
			SystemSettings.GetInstance().SetSetting("/Settings/VideoRenderer", "EVR");
			PlaybackVideoFile playback = new TVServer().PlayFile(IntPtr.Zero, MakeTransportStream());

			// (1800000 - 900000) / 90000 = 10.0, compared to three decimal places.
			Assert.Equal(10.0, playback.GetDuration(), 3);
			Assert.Equal("H.264", playback.GetMetadata()["Video Codec"]);
			// PID 259 is 0x103 written in decimal.
			Assert.Contains("<PID>259</PID><Type>6</Type><subtitling_descriptor><page lang=\"eng\"", playback.GetServiceDescription());
			Assert.Equal(new[] { "MPEG Audio (eng)" }, playback.GetAudioStreamDescriptions());
			Assert.True(playback.EnableDVBSubtitles(0x103));
			// The first call hands back the one subtitle PES (byte 3 is stream id 0xBD). The file
			// holds no second one, so the next call gives null.
			Assert.Equal(0xBD, playback.GetDVBSubtitlePES()[3]);
			Assert.Null(playback.GetDVBSubtitlePES());

			Thread.Sleep(300);
			playback.Pause();
			double paused = playback.GetPosition();
			Assert.InRange(paused, 0.25, 2);
			Thread.Sleep(200);
			// An unchanged position after 200 ms shows that the clock stops while paused.
			Assert.Equal(paused, playback.GetPosition());
			Assert.Equal(720, playback.CaptureFrame().Width);

			// Each toggle persists the new mode in LastAspectRatioMode, going Fill and then back
			// to Auto.
			playback.ToggleAspectRatio();
			Assert.Equal("Fill", SystemSettings.GetInstance().GetSetting("/Settings/LastAspectRatioMode"));
			playback.ToggleAspectRatio();
			Assert.Equal("Auto", SystemSettings.GetInstance().GetSetting("/Settings/LastAspectRatioMode"));
		}

		[Fact]
		public unsafe void RendererIsTheOneTheSettingsName()
		{
			SystemSettings settings = SystemSettings.GetInstance();
			settings.SetSetting("/Settings/VideoRenderer", "VMR9");
			settings.SetSetting("/Settings/UseVMR9CustomRenderer", "false");
			// The class is chosen by the VideoRenderer setting and, for VMR9, by
			// UseVMR9CustomRenderer.
			Assert.Equal("VideoRendererVMR9", VideoRenderer.CreateVideoRendererHelper(null).GetType().Name);
			settings.SetSetting("/Settings/UseVMR9CustomRenderer", "true");
			Assert.Equal("VideoRendererVMR9Custom", VideoRenderer.CreateVideoRendererHelper(null).GetType().Name);
			settings.SetSetting("/Settings/VideoRenderer", "Overlay");
			Assert.Equal("VideoRendererOverlay", VideoRenderer.CreateVideoRendererHelper(null).GetType().Name);
			// The other tests in this collection expect EVR, so it is put back.
			settings.SetSetting("/Settings/VideoRenderer", "EVR");
		}

		[Fact]
		public void LnbSetUpFillsASourceWithoutLnbsAndReturns()
		{
			// A random serial makes a clash with boards left by earlier runs unlikely.
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values ('Dish', 'Dish', 7, ?)", new Random().Next(1, 1 << 30));
			// The new board is taken to be the one with the highest BoardID.
			int id = Board.GetAllBoards().Max(b => b.BoardID);
			TestInstall.Sql("insert into privitiaBoardSources (board_id, device_source_id, source_type) values (?, 1, 'DVB-S')", id);
			WinTVPublic.Scanner.ChannelScanDVBS scan = new WinTVPublic.Scanner.ChannelScanDVBS(Board.GetAllBoards().Single(b => b.BoardID == id));
			scan.Configure_LNB(0, "Astra 19.2E", 9750, 11700, 10600, 1);
			// Running this on a task with a 5 s wait turns a hang into a test failure instead of a
			// blocked run.
			Assert.True(System.Threading.Tasks.Task.Run(() => scan.Configure_LNBs(BoardSourceDVBS.DiseqcType.None)).Wait(5000));
			BoardSourceDVBS source = (BoardSourceDVBS)Board.GetAllBoards().Single(b => b.BoardID == id).Sources[0];
			// Four LNB slots are read back from the database, and the ones left unset have empty
			// satellite names.
			Assert.Equal(new[] { "Astra 19.2E", "", "", "" }, source.LNBs.Select(l => l.SatelliteName));
		}

		[Fact]
		public void LiveTVHoldsTheTunerUntilARecordingFindsNoOtherTuner()
		{
			// Two DVB-T devices with one tuner each, serials 78 and 79, give exactly two tuners.
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), "<Devices><Device name=\"Test Stick\" model=\"77\" serial=\"78\" tuners=\"1\"><Source type=\"DVB-T\"/></Device>"
				+ "<Device name=\"Other Stick\" model=\"77\" serial=\"79\" tuners=\"1\"><Source type=\"DVB-T\"/></Device></Devices>");
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"DVB-T\" frequency=\"506000\" tsid=\"9\" onid=\"9\"><Service sid=\"5\" name=\"Five\" type=\"1\"><Stream pid=\"33\" type=\"2\"/></Service></Mux></Air>");
			TVServer server = new TVServer();
			server.InitMivoLin();
			Board board = Board.GetAllBoards().Find(b => b.SerialNo == 78);
			Channel channel = new Channel { SourceType = "DVB-T", PreferredName = "Five", Description = "", SID = 5, TSID = 9, ONID = 9, Frequency = 506000, ServiceType = 1, PreferredNumber = 77 };
			channel.Save(board);

			string stream = server.StartSlipStream(channel.ID, null);
			Assert.True(File.Exists(stream));
			Assert.Contains("<Status>Live TV</Status>", server.GetServerStatus());
			// A null lease result means live TV still holds its tuner.
			Assert.Null(server.RenewLease());
			// With the one tuner mapped for this channel in use, a second live request gets null.
			Assert.Null(new TVServer().StartSlipStream(channel.ID));

			TVServer recorder = new TVServer();
			string recording = Path.Combine(TestInstall.DataDirectory, "recordings", "five.ts");
			// Mapping the channel to board 79 frees a second tuner, so the first recording leaves
			// live TV alone.
			channel.CreateMapping(Board.GetAllBoards().Find(b => b.SerialNo == 79));
			recorder.StartRecordingStreamToFile(77, recording, null);
			Assert.True(File.Exists(recording));
			Assert.Null(server.RenewLease());
			// A second recording finds no free tuner and takes the live one, which the next lease
			// renewal reports.
			new TVServer().StartRecordingStreamToFile(77, recording + ".2", null);
			Assert.Equal("The tuner was taken for recording", server.RenewLease());
			Assert.Contains("<Status>Recording</Status>", server.GetServerStatus());
			server.ShutdownMivoLin();
			Assert.DoesNotContain("<Status>Recording</Status>", server.GetServerStatus());
		}
	}
}
