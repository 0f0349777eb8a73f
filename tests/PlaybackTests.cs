/*
 * Builds small MPEG transport streams that carry video, two audio tracks, DVB subtitles, CEA-608
 * captions and teletext. They are played through PlaybackServices or VideoController inside a
 * shared form, and screenshots are read pixel by pixel to check what appears. The helpers nest:
 * Segment builds subtitle segments, SubtitlePes and Pes wrap them, and Packets splits the result
 * into 188-byte packets that MakeFile writes out. Country writes a registry override that decides
 * whether the subtitle list offers the file's streams or only closed captions, and tests reset it
 * to "United States". The Feed-driven tests pass PES packets straight to DVBSubtitleRenderer, with
 * no playback involved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MivoLin.Core;
using MivoLin.MultiMedia;
using WinTVPublic;
using Xunit;

namespace MivoLin.Tests
{
	[Collection("install")]
	public class PlaybackTests
	{
		/// <summary>
		/// ARGB values that Pixels maps back to codes: White, Red and Dark are how CLUT entries 1,
		/// 2 and 3 render, and Clear is the OSD transparent colour.
		/// </summary>
		const uint White = 0xFFEBEBEB, Red = 0xFFEE0E0D, Dark = 0xFF101010, Clear = 0xFF030201;
		/// <summary>
		/// One form is created lazily and shared by every test. A test that resizes it must put the
		/// size back.
		/// </summary>
		static Form window;

		public PlaybackTests()
		{
			TestInstall.Ensure();
			// A subtitle delay of 0 makes a display set due as soon as the clock passes its PTS.
			SystemSettings.GetInstance().SetSetting("/Settings/VideoRenderer", "EVR");
			SystemSettings.GetInstance().SetSetting("/Settings/Subtitles/DVBSubtitleDelay", "0");
		}

		/// <summary>The video window: a form whose client area is the DVB subtitle display.</summary>
		static IntPtr Window()
		{
			if (window == null)
				window = new Form { ClientSize = new Size(720, 576) };
			return window.Handle;
		}

		static void Country(string name)
		{
			// The key must already exist and be writable, because OpenSubKey returns null when it
			// is missing.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", true))
				key.SetValue("CountryOverride", name);
		}

		static byte[] Join(params byte[][] parts)
		{
			return parts.SelectMany(p => p).ToArray();
		}

		/// <summary>A PES packet of the stream id with a PTS (90 kHz).</summary>
		static byte[] Pes(int streamId, long pts, byte[] data)
		{
			// The length field counts the 3 header bytes, the 5 PTS bytes and the data, so 3 data
			// bytes give 11. It holds 16 bits.
			int length = data.Length + 8;
			return Join(new byte[] { 0, 0, 1, (byte)streamId, (byte)(length >> 8), (byte)length, 0x80, 0x80, 5,
				(byte)(0x21 | (pts >> 29 & 0x0E)), (byte)(pts >> 22), (byte)(pts >> 14 | 1), (byte)(pts >> 7), (byte)(pts << 1 | 1) }, data);
		}

		/// <summary>A DVB subtitle PES: data identifier, stream id, the segments (page 1), end marker.</summary>
		static byte[] SubtitlePes(long pts, params byte[][] segments)
		{
			return Pes(0xBD, pts, Join(new byte[] { 0x20, 0x00 }, Join(segments), new byte[] { 0xFF }));
		}

		static byte[] Segment(int type, params byte[] data)
		{
			// Segment header: sync byte 0x0F, the type, page id 1 as two bytes, then a 16-bit data
			// length. Segment(0x80) therefore has length 0.
			return Join(new byte[] { 0x0F, (byte)type, 0, 1, (byte)(data.Length >> 8), (byte)data.Length }, data);
		}

		/// <summary>Page composition: time-out, version 0, the state, region 0 at (x, y) when y >= 0.</summary>
		static byte[] Page(int state, int x = 100, int y = 400)
		{
			// The state is shifted into bits 3..2, with version 0 above it. When y < 0 no region
			// entry follows, so the page lists no regions; otherwise region 0 gets a reserved byte
			// and 16-bit x and y.
			return Segment(0x10, y < 0 ? new byte[] { 5, (byte)(state << 2) } : new byte[] { 5, (byte)(state << 2), 0, 0xFF, (byte)(x >> 8), (byte)x, (byte)(y >> 8), (byte)y });
		}

		/// <summary>Region 0: 12x4, filled, 4-bit (or the depth given), CLUT 0, fill code, object 0 at (0,0).</summary>
		static byte[] Region(int fillCode, int depth = 2)
		{
			// Width 12 and height 4 are 16-bit values. The depth goes in bits 4..2 (1 for 2-bit, 2
			// for 4-bit, 3 for 8-bit, as the tests use it), and the fill code goes in the high
			// nibble.
			return Segment(0x11, 0, 0x08, 0, 12, 0, 4, (byte)(depth << 2), 0, 0, (byte)(fillCode << 4), 0, 0, 0, 0, 0, 0);
		}

		/// <summary>CLUT 0, full range: 1 white, 2 red, 3 (Y 16) dark.</summary>
		static readonly byte[] Clut = Segment(0x12, 0, 0, 1, 0x01, 235, 128, 128, 0, 2, 0x01, 81, 240, 90, 0, 3, 0x01, 16, 128, 128, 0);

		/// <summary>
		/// Object 0 in 4-bit/pixel code strings. Rows, top field then bottom field:
		/// 0: 1x6 2x6 (runs of 4-7); 2: 2,1 x6 (single pixels); 1: 1x12 (run of 9-24);
		/// 3: 0x2, 0x3, 2x7 (runs of pixel 0), each line ended by end-of-string and 0xF0.
		/// </summary>
		static readonly byte[] Object = Segment(0x13, 0, 0, 0x00, 0, 15, 0, 12,
			0x11, 0x0A, 0x10, 0xA2, 0x00, 0xF0, 0x11, 0x21, 0x21, 0x21, 0x21, 0x21, 0x21, 0x00, 0xF0,
			0x11, 0x0E, 0x31, 0x00, 0xF0, 0x11, 0x0D, 0x01, 0x0B, 0x20, 0x00, 0xF0);

		/// <summary>
		/// Expected rows top to bottom, in Pixels' codes. The object's top field supplies rows 0
		/// and 2 and its bottom field rows 1 and 3.
		/// </summary>
		static readonly string[] Rows = { "111111222222", "111111111111", "212121212121", "000002222222" };

		/// <summary>
		/// Page, region, CLUT and object, closed by an end-of-display-set segment with no data.
		/// </summary>
		static readonly byte[] DisplaySet = Join(Page(2), Region(0), Clut, Object, Segment(0x80));

		/// <summary>
		/// The same rows in a 2-bit region from 2-bit/pixel code strings: 0: runs of 3-10; 2: a
		/// 2-to-4-bit map table, then single pixels; 1: a run of 12-27; 3: one and two pixels 0, then
		/// a run of 3-10.
		/// </summary>
		static readonly byte[] TwoBitDisplaySet = Join(Page(2), Region(0, 1), Clut, Segment(0x13, 0, 0, 0x00, 0, 14, 0, 11,
			0x10, 0x2D, 0x2E, 0x00, 0xF0, 0x20, 0x07, 0x8F, 0x10, 0x99, 0x99, 0x99, 0x00, 0xF0,
			0x10, 0x08, 0x10, 0x00, 0xF0, 0x10, 0x10, 0x41, 0x32, 0x00, 0xF0), Segment(0x80));

		/// <summary>
		/// Splits a PES into 188-byte packets. Only the first sets payload_unit_start, and when pcr
		/// is given every packet carries it. For example, 400 bytes without a PCR give 184 + 184 +
		/// 32, and the last packet is padded with 0xFF. The do-while loop still emits one packet
		/// for an empty PES, which is how PCR-only packets are made.
		/// </summary>
		static List<byte[]> Packets(int pid, byte[] pes, long pcr = -1)
		{
			List<byte[]> packets = new List<byte[]>();
			int at = 0;
			do
			{
				byte[] packet = Enumerable.Repeat((byte)0xFF, 188).ToArray();
				packet[0] = 0x47;
				packet[1] = (byte)((at == 0 ? 0x40 : 0) | pid >> 8);
				packet[2] = (byte)pid;
				packet[3] = (byte)(pcr < 0 ? 0x10 : 0x30);
				int start = 4;
				if (pcr >= 0)
				{
					Array.Copy(new byte[] { 7, 0x10, (byte)(pcr >> 25), (byte)(pcr >> 17), (byte)(pcr >> 9), (byte)(pcr >> 1), (byte)(pcr << 7 | 0x7E), 0 }, 0, packet, 4, 8);
					start = 12;
				}
				// Each packet takes at most 184 payload bytes, or 176 when the adaptation field is
				// present.
				int count = Math.Min(188 - start, pes.Length - at);
				Array.Copy(pes, at, packet, start, count);
				at += count;
				packets.Add(packet);
			} while (at < pes.Length);
			return packets;
		}

		/// <summary>
		/// Ten seconds of a service: H.264 video (PID 0x101, the PCR) whose first picture carries the
		/// caption "HI" (CEA-608 pop-on), MPEG audio (eng) and AC-3 audio (deu), English DVB
		/// subtitles (0x103) with one display set at 0.2 s, and teletext (0x104) with a subtitle page
		/// 888 and an initial page 100.
		/// </summary>
		static string MakeFile(string name, byte[] displaySet = null)
		{
			const long start = 900000;
			byte[] pat = { 0, 0x00, 0xB0, 13, 0, 1, 0xC1, 0, 0, 0, 1, 0xE1, 0x00, 0, 0, 0, 0 };
			byte[] streams = {
				0x1B, 0xE1, 0x01, 0xF0, 0,
				0x03, 0xE1, 0x02, 0xF0, 6, 0x0A, 4, (byte)'e', (byte)'n', (byte)'g', 0,
				0x81, 0xE1, 0x05, 0xF0, 6, 0x0A, 4, (byte)'d', (byte)'e', (byte)'u', 0,
				0x06, 0xE1, 0x03, 0xF0, 10, 0x59, 8, (byte)'e', (byte)'n', (byte)'g', 0x10, 0, 1, 0, 1,
				0x06, 0xE1, 0x04, 0xF0, 12, 0x56, 10, (byte)'e', (byte)'n', (byte)'g', 0x10, 0x88, (byte)'e', (byte)'n', (byte)'g', 0x09, 0x00 };
			// section_length is 13 plus the stream loop: the 9 bytes after the length field up to
			// program_info_length, plus the 4-byte CRC slot filled by new byte[4].
			byte[] pmt = Join(new byte[] { 0, 0x02, 0xB0, (byte)(13 + streams.Length), 0, 1, 0xC1, 0, 0, 0xE1, 0x01, 0xF0, 0 }, streams, new byte[4]);
			byte[] captions = { 0, 0, 1, 0xB2, (byte)'G', (byte)'A', (byte)'9', (byte)'4', 3, 0x43, 0xFF, 0xFC, 0x94, 0x20, 0xFC, 0xC8, 0x49, 0xFC, 0x94, 0x2F, 0xFF };
			string file = Path.Combine(TestInstall.DataDirectory, "recordings", name);
			using (FileStream output = File.Create(file))
			{
				// Order: PAT, PMT, PCR at 10 s, the video PES 9000 ticks (0.1 s) later, the
				// subtitle PES at 0.2 s, and a final PCR at 20 s, which sets the 10 s duration.
				List<byte[]> packets = Packets(0, pat).Concat(Packets(0x100, pmt)).Concat(Packets(0x101, new byte[0], start))
					.Concat(Packets(0x101, Pes(0xE0, start + 9000, captions))).Concat(Packets(0x103, SubtitlePes(start + 18000, displaySet ?? DisplaySet)))
					.Concat(Packets(0x101, new byte[0], start + 10 * 90000)).ToList();
				foreach (byte[] packet in packets)
					output.Write(packet, 0, 188);
			}
			return file;
		}

		/// <summary>The code of each pixel of the 12x4 region at (x, y): 1 white, 2 red, 3 dark, 0 clear.</summary>
		static string[] Pixels(Bitmap image, int x, int y)
		{
			return Enumerable.Range(0, 4).Select(r => new string(Enumerable.Range(0, 12).Select(c =>
			{
				uint argb = (uint)image.GetPixel(x + c, y + r).ToArgb();
				// Any colour other than the four becomes '?', so a wrong pixel shows up in the
				// assert message.
				return argb == White ? '1' : argb == Red ? '2' : argb == Dark ? '3' : argb == Clear ? '0' : '?';
			}).ToArray())).ToArray();
		}

		/// <summary>Whether light caption text shows in the lower fifth of the picture.</summary>
		static bool Captioned(Bitmap image)
		{
			// Starts at four fifths of the height, so a 576-line image is scanned from row 460
			// (2304 / 5, truncated).
			for (int y = image.Height * 4 / 5; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
					if (image.GetPixel(x, y).GetBrightness() > 0.5)
						return true;
			return false;
		}

		static bool Wait(Func<bool> done)
		{
			// Polls up to 50 times at 100 ms intervals, about 5 s, then gives the result of one
			// last check.
			for (int i = 0; i < 50 && !done(); i++)
				Thread.Sleep(100);
			return done();
		}

		[Fact]
		public void PlaybackServicesPlaysTheFile()
		{
			PlaybackServices playback = new PlaybackServices(Window());
			Assert.True(playback.StartPlayback(MakeFile("play.ts")));
			Assert.Equal(10.0, playback.GetDuration(), 3);
			Thread.Sleep(300);
			Assert.InRange(playback.GetPosition(), 0.25, 2);
			playback.Pause();
			double paused = playback.GetPosition();
			Thread.Sleep(200);
			Assert.Equal(paused, playback.GetPosition());
			playback.SetPosition(5);
			playback.Play();
			// After SetPosition(5) and Play the position must lie between 5 and 6 s.
			Assert.InRange(playback.GetPosition(), 5, 6);

			// Audio descriptions follow the PMT's stream order.
			Assert.Equal(new[] { "MPEG Audio (eng)", "AC-3 (deu)" }, playback.GetAudioStreams().Select(a => a.Description));
			playback.SetMute(true);
			Assert.True(playback.IsMuted());
			XmlDocument metadata = new XmlDocument();
			metadata.LoadXml(playback.GetMetaData());
			Assert.Equal("H.264", metadata.SelectSingleNode("/MetaData/Playback/" + XmlConvert.EncodeLocalName("Video Codec")).InnerText);
			// XML element names cannot start with a digit, so the stream index is encoded the same
			// way the metadata names it.
			Assert.Equal("AC-3 (deu)", metadata.SelectSingleNode("/MetaData/AudioStreams/" + XmlConvert.EncodeLocalName("1")).InnerText);

			Assert.Equal(Color.FromArgb(unchecked((int)Clear)), playback.GetOSDTransparentColor());
			Bitmap osd = new Bitmap(720, 576);
			using (Graphics graphics = Graphics.FromImage(osd))
				graphics.Clear(Color.Blue);
			playback.SetOSD(osd);
			// The OSD bitmap covers the picture, so a corner pixel reads blue.
			Assert.Equal(Color.Blue.ToArgb(), playback.CaptureScreenshot().GetPixel(10, 10).ToArgb());
			playback.HideOSD();
			window.ClientSize = new Size(360, 288);
			// The screenshot width follows the window only after WindowResized is called.
			playback.WindowResized();
			Assert.Equal(360, playback.CaptureScreenshot().Width);
			window.ClientSize = new Size(720, 576);
			string shot = Path.Combine(TestInstall.DataDirectory, "shot.bmp");
			playback.CaptureScreenshot(shot);
			using (Bitmap saved = new Bitmap(shot))
				Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(10, 10).ToArgb());

			playback.Stop();
			Assert.Null(playback.CaptureScreenshot());

			PlaybackServices missing = new PlaybackServices(Window());
			Assert.False(missing.StartPlayback(Path.Combine(TestInstall.DataDirectory, "none.ts")));
			// With no file loaded, these calls still return: duration 1.0, null metadata, and a
			// subtitle list holding one entry.
			missing.Play();
			Assert.Equal(1.0, missing.GetDuration());
			Assert.Null(missing.GetMetaData());
			Assert.Single(missing.GetSubtitleStreams());
		}

		[Fact]
		public void VideoControllerReportsTheEndOfTheStream()
		{
			VideoController controller = ServiceFactory.GetInstance(Window()).PlayFile(Window(), MakeFile("end.ts"));
			Assert.False(controller.IsAudioOnly());
			int p1, p2;
			Assert.Equal(0, controller.GetEventCode(out p1, out p2));
			// Rate 50 brings the 10 s stream to its end well within Wait's 5 s.
			controller.SetPlayRate(50);
			Assert.True(Wait(() => controller.GetPosition() == 10));
			// End of stream is reported as event code 1 exactly once; the next read returns 0.
			Assert.Equal(1, controller.GetEventCode(out p1, out p2));
			Assert.Equal(0, controller.GetEventCode(out p1, out p2));
			controller.SetAudioStream(1);
			Assert.Equal(1, controller.GetAudioStream());
			controller.SetVolume(30);
			Assert.Equal(30, controller.GetVolume());
			// Only checks that the call returns without throwing.
			controller.HasCCAvailable();
			controller.Stop();
		}

		[Fact]
		public void SubtitlesAndCaptionsReachTheOSD()
		{
			// With this country the subtitle list offers the file's DVB stream.
			Country("United Kingdom");
			PlaybackServices playback = new PlaybackServices(Window());
			playback.StartPlayback(MakeFile("subtitles.ts"));
			SubtitleDescriptor dvb = playback.GetSubtitleStreams().Find(s => s.Description == "DVB Subtitle (PID=259 eng)");
			playback.SelectSubtitle(dvb);
			// Waits until row 0 at the region's position (100, 400) matches, then checks all four
			// rows.
			Assert.True(Wait(() => Pixels(playback.CaptureScreenshot(), 100, 400)[0] == Rows[0]));
			Assert.Equal(Rows, Pixels(playback.CaptureScreenshot(), 100, 400));

			// Entry 0 is "None", so the region area goes back to black video.
			playback.SelectSubtitle(playback.GetSubtitleStream(0));
			Assert.Equal(Color.Black.ToArgb(), playback.CaptureScreenshot().GetPixel(100, 400).ToArgb());

			playback.ShowClosedCaptions();
			Assert.True(Wait(() => Captioned(playback.CaptureScreenshot())));
			// Outside the caption the OSD stays the transparent colour.
			Assert.Equal(Clear, (uint)playback.CaptureScreenshot().GetPixel(10, 10).ToArgb());
			playback.HideClosedCaptions();
			Assert.False(Captioned(playback.CaptureScreenshot()));
			playback.Stop();
			Country("United States");
		}

		[Fact]
		public void TwoBitSubtitleShowsTheRowsOfItsFourBitTwinAndStopReturns()
		{
			Country("United Kingdom");
			PlaybackServices playback = new PlaybackServices(Window());
			playback.StartPlayback(MakeFile("twobit.ts", TwoBitDisplaySet));
			playback.SelectSubtitle(playback.GetSubtitleStreams().Find(s => s.Description == "DVB Subtitle (PID=259 eng)"));
			Assert.True(Wait(() => Pixels(playback.CaptureScreenshot(), 100, 400)[0] == Rows[0]));
			Assert.Equal(Rows, Pixels(playback.CaptureScreenshot(), 100, 400));
			// Stop runs on a task with a 5 s limit, so a hang fails the test instead of blocking
			// it.
			Assert.True(System.Threading.Tasks.Task.Run(() => playback.Stop()).Wait(5000));
			Country("United States");
		}

		[Fact]
		public void StopEndsTheSubtitlesSoTheNextFileShowsNone()
		{
			Country("United Kingdom");
			PlaybackServices playback = new PlaybackServices(Window());
			playback.StartPlayback(MakeFile("stopped.ts"));
			playback.SelectSubtitle(playback.GetSubtitleStreams().Find(s => s.Description == "DVB Subtitle (PID=259 eng)"));
			Assert.True(Wait(() => Pixels(playback.CaptureScreenshot(), 100, 400)[0] == Rows[0]));
			playback.Stop();
			playback.StartPlayback(MakeFile("next.ts"));
			// 700 ms is well past the new file's subtitle time at 0.2 s. Black there means the old
			// subtitle is gone and nothing was selected for the new file.
			Thread.Sleep(700);
			Assert.Equal(Color.Black.ToArgb(), playback.CaptureScreenshot().GetPixel(100, 400).ToArgb());
			playback.Stop();
			Country("United States");
		}

		[Fact]
		public void SubtitleListIsNoneThenTheStreamsOfTheFileOrCaptions()
		{
			PlaybackServices playback = new PlaybackServices(Window());
			playback.StartPlayback(MakeFile("list.ts"));
			// The country is read when the list is requested, not when playback starts.
			Country("Canada");
			Assert.Equal(new[] { "None", "ClosedCaption" }, playback.GetSubtitleStreams().Select(s => s.Description));
			Country("United Kingdom");
			List<SubtitleDescriptor> list = playback.GetSubtitleStreams();
			Assert.Equal(new[] { "None", "DVB Subtitle (PID=259 eng)", "Teletext Subtitle (PID=260 page=888 eng)" }, list.Select(s => s.Description));
			Assert.Contains("<Type>None</Type>", list[0].Xml);
			Assert.Contains("<PID>259</PID>", list[1].Xml);
			Assert.Equal(3, playback.GetSubtitleStreamCount());
			// Index 3 is past the three entries, so the result is null.
			Assert.Null(playback.GetSubtitleStream(3));
			playback.Stop();
			Country("United States");
		}

		/// <summary>
		/// Implements IDVBSubtitlesData over a queue: it records the PID it is asked for and
		/// returns queued PES packets in order, then null once the queue is empty.
		/// </summary>
		class Feed : IDVBSubtitlesData
		{
			public Queue<byte[]> Packets = new Queue<byte[]>();
			public int Pid;

			public bool EnableDVBSubtitles(int pid)
			{
				Pid = pid;
				return true;
			}

			public byte[] GetDVBSubtitlePES()
			{
				return Packets.Count > 0 ? Packets.Dequeue() : null;
			}
		}

		/// <summary>
		/// The image after the packets fed so far: a packet is due once its arrival time is before
		/// the clock (delay 0), which the next poll always finds.
		/// </summary>
		static Bitmap Image(WinTVPublic.Internal.DVBSubtitleRenderer renderer)
		{
			renderer.GetImage();
			return (Bitmap)renderer.GetImage();
		}

		[Fact]
		public void DVBSubtitleSegmentsFillResizeAndClearThePage()
		{
			Feed feed = new Feed();
			WinTVPublic.Internal.DVBSubtitleRenderer renderer = new WinTVPublic.Internal.DVBSubtitleRenderer(feed, 0x103, Color.FromArgb(unchecked((int)Clear)));
			Assert.Equal(0x103, feed.Pid);
			string[] filled = { "333333333333", "333333333333", "333333333333", "333333333333" };

			// A display definition of 1920x1080 and a region filled with code 3 without objects.
			feed.Packets.Enqueue(SubtitlePes(90000, Segment(0x14, 0, 0x07, 0x7F, 0x04, 0x37), Page(2, 1800, 1000), Region(3), Clut, Segment(0x80)));
			Bitmap image = Image(renderer);
			Assert.Equal(new Size(1920, 1080), image.Size);
			Assert.Equal(filled, Pixels(image, 1800, 1000));
			// The pixel just left of the region stays transparent.
			Assert.Equal(Clear, (uint)image.GetPixel(1799, 1000).ToArgb());

			// An acquisition point without regions 100 ms later clears the page at once.
			feed.Packets.Enqueue(SubtitlePes(99000, Page(1, 0, -1)));
			Assert.Equal(Clear, (uint)Image(renderer).GetPixel(1800, 1000).ToArgb());

			// One 500 ms later clears it when that time has passed.
			feed.Packets.Enqueue(SubtitlePes(108000, Page(2, 1800, 1000), Region(3), Segment(0x80)));
			// 153000 - 108000 = 45000 ticks, or 500 ms, so the filled region shows until that time
			// and the 600 ms sleep passes it.
			feed.Packets.Enqueue(SubtitlePes(153000, Page(1, 0, -1)));
			Assert.Equal(filled, Pixels(Image(renderer), 1800, 1000));
			Thread.Sleep(600);
			Assert.Equal(Clear, (uint)((Bitmap)renderer.GetImage()).GetPixel(1800, 1000).ToArgb());
		}

		[Fact]
		public void DVBSubtitleEightBitObjectAndTwoByteColourShowUntilAPageListsNoRegions()
		{
			Feed feed = new Feed();
			WinTVPublic.Internal.DVBSubtitleRenderer renderer = new WinTVPublic.Internal.DVBSubtitleRenderer(feed, 0x103, Color.FromArgb(unchecked((int)Clear)));
			// The rows of Object in 8-bit/pixel code strings (runs of a code, single pixels, a run of
			// pixel 0), the last row in code 3: dark, a two-byte CLUT entry (Y 4, Cr 8, Cb 8, T 0)
			// ahead of the full-range 1 and 2.
			byte[] top = { 0x12, 0x00, 0x86, 1, 0x00, 0x86, 2, 0x00, 0x00, 0xF0, 0x12, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 0x00, 0x00, 0xF0 };
			byte[] bottom = { 0x12, 0x00, 0x8C, 1, 0x00, 0x00, 0xF0, 0x12, 0x00, 0x05, 0x00, 0x87, 3, 0x00, 0x00, 0xF0 };
			// Entry 3 has flag 0x00 and two colour bytes; entries 1 and 2 use the full-range form.
			byte[] clut = Segment(0x12, 0, 0, 3, 0x00, 0x12, 0x20, 1, 0x01, 235, 128, 128, 0, 2, 0x01, 81, 240, 90, 0);
			// The field lengths are written as single bytes after a zero high byte, so each field
			// must stay under 256 bytes.
			byte[] eightBit = Segment(0x13, Join(new byte[] { 0, 0, 0x00, 0, (byte)top.Length, 0, (byte)bottom.Length }, top, bottom));
			feed.Packets.Enqueue(SubtitlePes(90000, Page(2), Region(0, 3), clut, eightBit, Segment(0x80)));
			// The last row differs from Rows[3] because this object uses code 3 where Object uses
			// code 2.
			Assert.Equal(new[] { Rows[0], Rows[1], Rows[2], "000003333333" }, Pixels(Image(renderer), 100, 400));

			// A normal-case page without regions 100 ms later takes the subtitle down at once.
			feed.Packets.Enqueue(SubtitlePes(99000, Page(0, 0, -1)));
			Assert.Equal(Clear, (uint)Image(renderer).GetPixel(100, 400).ToArgb());
		}

		[Fact]
		public void AspectRatioModesMapOntoTheRenderersNames()
		{
			PlaybackServices playback = new PlaybackServices(Window());
			playback.StartPlayback(MakeFile("aspect.ts"));
			Assert.Equal(AspectRatioMode.Auto, playback.GetAspectRatioMode());
			playback.SetAspectRatioMode(AspectRatioMode.Fill);
			Assert.Equal(AspectRatioMode.Fill, playback.GetAspectRatioMode());
			// The chosen mode is persisted by its name in the settings.
			Assert.Equal("Fill", SystemSettings.GetInstance().GetSetting("/Settings/LastAspectRatioMode"));
			playback.SetAspectRatioMode(AspectRatioMode.Auto);
			Assert.Equal("Auto", SystemSettings.GetInstance().GetSetting("/Settings/LastAspectRatioMode"));
			playback.Stop();
		}

		[Fact]
		public void RecordingServicesRecordsAChannelToAFile()
		{
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "devices.xml"), "<Devices><Device name=\"Record Stick\" model=\"91\" serial=\"92\" tuners=\"1\"><Source type=\"DVB-T\"/></Device></Devices>");
			File.WriteAllText(Path.Combine(TestInstall.DataDirectory, "air.xml"), "<Air><Mux source=\"DVB-T\" frequency=\"522000\" tsid=\"3\" onid=\"3\"><Service sid=\"6\" name=\"Six\" type=\"1\"><Stream pid=\"33\" type=\"2\"/></Service></Mux></Air>");
			// Initialisation reads the devices.xml and air.xml written just above.
			ServiceFactory.InitialiseMivoLin();
			Board board = Board.GetAllBoards().Find(b => b.SerialNo == 92);
			Channel channel = new Channel { SourceType = "DVB-T", PreferredName = "Six", Description = "", SID = 6, TSID = 3, ONID = 3, Frequency = 522000, ServiceType = 1, PreferredNumber = 91 };
			channel.Save(board);
			// Without a file name, StartRecording returns false.
			Assert.False(new RecordingServices(channel, null, null).StartRecording());

			string file = Path.Combine(TestInstall.DataDirectory, "recordings", "six.ts");
			RecordingServices recording = new RecordingServices(channel, file, null);
			Assert.True(recording.StartRecording());
			Assert.Contains("<Status>Recording</Status>", ServiceFactory.GetInstance(IntPtr.Zero).GetServerStatus());
			// About 10 s of recording before Tick, which must then report true with more than one
			// packet written.
			Thread.Sleep(10100);
			Assert.True(recording.Tick());
			Assert.True(new FileInfo(file).Length > 188);
			recording.Stop();
			Assert.DoesNotContain("<Status>Recording</Status>", ServiceFactory.GetInstance(IntPtr.Zero).GetServerStatus());
			// Shutdown follows Stop, so the status no longer shows a recording.
			ServiceFactory.ShutdownMivoLin();
		}
	}
}
