// Stand-in for the other half of NativeMMS's PlaybackVideoFile, the playback of a recorded file
// through a DirectShow graph, which does not exist here: no picture or sound is decoded. It plays
// an MPEG-TS file (188-byte packets) as far as callers look into it: the first program of the PAT
// and its PMT (streams, languages, subtitling and teletext descriptors), the duration from the
// span of its PCR (or PTS) clock, the DVB subtitle PES packets of a PID as the position reaches
// their PTS, and the closed captions (CEA-608 field 1, in the video's "GA94" user data) drawn into
// the caller's bitmap. The guide tables (events, rating regions) are those that the air file sends
// on the mux whose transport stream id the PAT gives. A PAT or PMT section is read from a single
// packet. Teletext pages are not decoded (no caller shows them): GetTeletextPageData returns null.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackVideoFile
	{
		const int EC_COMPLETE = 1;
		bool completeSent;
		TransportStream.PesReader subtitleReader;
		TransportStream.PesReader captionReader;
		string captionBuffer = "", captionShown = "", captionDrawn = "";
		bool captionRollUp;
		int lastCaptionControl;

		unsafe public void PlayFile(IntPtr hwnd, string filename)
		{
			this.hwnd = (HWND__*)hwnd.ToPointer();
			pGB = (IGraphBuilder*)Marshal.AllocHGlobal(1);
			videoRenderer = VideoRenderer.CreateVideoRendererHelper(pGB);
			videoRenderer.AddRendererToGraph(this.hwnd);
			stream = new TransportStream(filename);
			SID = stream.Sid;
			// The demux reads the tables sent with the stream: those of the mux its PAT names.
			pEPGCallback = (EPGCallback*)Marshal.AllocHGlobal(sizeof(EPGCallback));
			pEPGCallback->tsid = stream.Tsid;
			pEPGCallback->onid = -1;
			pEPGCallback->sid = SID;
			storedFourCC = stream.VideoCodec();
			clearColor = videoRenderer.GetClearColor();
			TransportStream.Stream audio = stream.Streams.Find(s => s.Kind == "audio");
			activeAudioPID = audio == null ? 0 : audio.Pid;
			lastVolumePercentage = 100;
			Play();
			videoRenderer.ShowVideo();
			videoRenderer.PostRun();
		}

		public double GetDuration()
		{
			return stream == null ? 0 : stream.Duration();
		}

		public double GetPosition()
		{
			return CurrentPosition();
		}

		public void SetPosition(double position)
		{
			this.position = Math.Max(0, position);
			clockStarted = DateTime.Now;
			completeSent = false;
			if (subtitleReader != null)
				subtitleReader = stream.Reader(subtitleReader.Pid, this.position);
			if (captionReader != null)
				captionReader = stream.Reader(captionReader.Pid, this.position);
			captionBuffer = captionShown = "";
		}

		public void SetPlayRate(double rate)
		{
			position = CurrentPosition();
			clockStarted = DateTime.Now;
			playRate = rate;
		}

		/// <summary>
		/// EC_COMPLETE once the position reaches the end of the stream, else 0.
		/// </summary>
		public int GetEventCode(out int p1, out int p2)
		{
			p1 = 0;
			p2 = 0;
			double duration = GetDuration();
			if (completeSent || duration <= 0 || CurrentPosition() < duration)
				return 0;
			completeSent = true;
			return EC_COMPLETE;
		}

		public bool HasVideoPin()
		{
			return stream != null && stream.Streams.Exists(s => s.Kind == "video");
		}

		/// <summary>
		/// The renderer's property pages: none in the stand-in.
		/// </summary>
		public void ShowRenderProperties()
		{
			Logger.Debug("ShowRenderProperties: the stand-in renderer has no property pages");
		}

		public bool DVBSubtitlesAreAvailable()
		{
			return stream != null && stream.Streams.Exists(s => s.Kind == "subtitle");
		}

		public bool EnableDVBSubtitles(int pid)
		{
			if (stream == null || !stream.Streams.Exists(s => s.Pid == pid))
				return false;
			subtitleReader = stream.Reader(pid, CurrentPosition());
			return true;
		}

		/// <summary>
		/// The next whole PES packet of the subtitle PID that the position has reached, or null.
		/// </summary>
		public byte[] GetDVBSubtitlePES()
		{
			return subtitleReader == null ? null : subtitleReader.Next(CurrentPosition());
		}

		public bool TeletextIsAvailable()
		{
			return stream != null && stream.Streams.Exists(s => s.Kind == "teletext");
		}

		public byte[] GetTeletextPageData(int page, int subPage, out int language, out int lastMagPage, out int maxSubPage)
		{
			language = 0;
			lastMagPage = 0;
			maxSubPage = 0;
			return null;
		}

		unsafe protected override void StopStream()
		{
			if (pGB != null)
				Marshal.FreeHGlobal((IntPtr)pGB);
			pGB = null;
			if (pEPGCallback != null)
				Marshal.FreeHGlobal((IntPtr)pEPGCallback);
			pEPGCallback = null;
		}

		unsafe public EPGEvent GetNow()
		{
			if (pGB != null && pEPGCallback != null)
				return GetNow(pEPGCallback);
			return null;
		}

		unsafe public EPGEvent GetNext()
		{
			if (pGB != null && pEPGCallback != null)
				return GetNext(pEPGCallback);
			return null;
		}

		/// <summary>
		/// Decodes the captions the position has reached and, when the text shown changed, draws
		/// it at the bottom of the bitmap (cleared to the clear colour) and returns true.
		/// </summary>
		public bool GetCCBitmap(Bitmap bitmap)
		{
			TransportStream.Stream video = stream == null ? null : stream.Streams.Find(s => s.Kind == "video");
			if (video == null)
				return false;
			if (captionReader == null)
				captionReader = stream.Reader(video.Pid, CurrentPosition());
			for (byte[] pes = captionReader.Next(CurrentPosition()); pes != null; pes = captionReader.Next(CurrentPosition()))
				DecodeCaptions(pes);
			if (captionShown == captionDrawn)
				return false;
			captionDrawn = captionShown;
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericMonospace, bitmap.Height / 24f, GraphicsUnit.Pixel))
			{
				graphics.Clear(Color.FromArgb((int)GetClearColor()));
				string[] lines = captionDrawn.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].Length == 0)
						continue;
					PointF at = new PointF(bitmap.Width / 10f, bitmap.Height * 0.9f - (lines.Length - i) * font.Height);
					SizeF size = graphics.MeasureString(lines[i], font);
					graphics.FillRectangle(Brushes.Black, at.X, at.Y, size.Width, size.Height);
					graphics.DrawString(lines[i], font, Brushes.White, at);
				}
			}
			return true;
		}

		/// <summary>
		/// CEA-608 field 1 byte pairs of the PES's cc_data: text, and the control codes that
		/// show (end of caption, roll-up) or erase it.
		/// </summary>
		void DecodeCaptions(byte[] pes)
		{
			for (int i = 0; i + 7 < pes.Length; i++)
			{
				if (pes[i] != 'G' || pes[i + 1] != 'A' || pes[i + 2] != '9' || pes[i + 3] != '4' || pes[i + 4] != 3)
					continue;
				int count = pes[i + 5] & 0x1F;
				for (int j = i + 7; j + 2 < pes.Length && j < i + 7 + count * 3; j += 3)
				{
					if ((pes[j] & 0x07) != 0x04)
						continue;
					int c1 = pes[j + 1] & 0x7F, c2 = pes[j + 2] & 0x7F;
					if (c1 >= 0x10 && c1 < 0x20)
					{
						int control = c1 << 8 | c2;
						if (control == lastCaptionControl)
							continue;
						lastCaptionControl = control;
						if ((c1 & 0x77) == 0x14 && c2 >= 0x20 && c2 <= 0x2F)
							CaptionCommand(c2);
						else if (c2 >= 0x40)
							CaptionText("\n");
						continue;
					}
					lastCaptionControl = 0;
					CaptionText((c1 >= 0x20 ? ((char)c1).ToString() : "") + (c2 >= 0x20 ? ((char)c2).ToString() : ""));
				}
			}
		}

		void CaptionCommand(int command)
		{
			if (command == 0x20)
				captionRollUp = false;
			else if (command >= 0x25 && command <= 0x27 || command == 0x29)
				captionRollUp = true;
			else if (command == 0x2C)
				captionShown = "";
			else if (command == 0x2E)
				captionBuffer = "";
			else if (command == 0x2D && captionRollUp)
				CaptionText("\n");
			else if (command == 0x2F)
			{
				captionShown = captionBuffer.Trim('\n');
				captionBuffer = "";
			}
		}

		void CaptionText(string text)
		{
			if (!captionRollUp)
			{
				captionBuffer += text;
				return;
			}
			string[] lines = (captionShown + text).Split('\n');
			captionShown = string.Join("\n", lines, Math.Max(0, lines.Length - 4), Math.Min(4, lines.Length)).TrimStart('\n');
		}
	}

	/// <summary>
	/// An MPEG-TS file as far as the stand-in player reads it. Clocks are in 90 kHz units.
	/// </summary>
	internal class TransportStream
	{
		const long ClockWrap = 1L << 33;

		internal class Stream
		{
			public int Type, Pid;
			public string Kind = "data", Language = "";
			public List<string> Pages = new List<string>();

			public string Description()
			{
				string name = Type == 0x0F || Type == 0x11 ? "AAC" : Type == 0x81 ? "AC-3" : Type == 0x87 ? "E-AC-3" : Type == 6 ? "Dolby Audio" : "MPEG Audio";
				return Language == "" ? name : name + " (" + Language + ")";
			}
		}

		readonly string file;
		public int Sid, Tsid, PcrPid = -1;
		public List<Stream> Streams = new List<Stream>();
		long firstClock = -1, lastClock = -1, measuredLength = -1;

		public TransportStream(string file)
		{
			this.file = file.Replace('\\', Path.DirectorySeparatorChar);
			int pmtPid = -1;
			bool pmtRead = false;
			foreach (byte[] packet in Packets(0, 8 << 20))
			{
				int pid = Pid(packet);
				int payload = Payload(packet);
				if (firstClock < 0)
					firstClock = Clock(packet, payload);
				if (payload < 0 || (packet[1] & 0x40) == 0)
					continue;
				int section = payload + 1 + packet[payload];
				if (pid == 0 && pmtPid < 0 && section + 8 < 188 && packet[section] == 0)
				{
					// The transport stream, and the first program of the PAT (program 0 names the NIT).
					Tsid = packet[section + 3] << 8 | packet[section + 4];
					int end = Math.Min(188 - 4, section + 3 + ((packet[section + 1] & 0x0F) << 8 | packet[section + 2]) - 4);
					for (int p = section + 8; p + 4 <= end && pmtPid < 0; p += 4)
					{
						int program = packet[p] << 8 | packet[p + 1];
						if (program != 0)
						{
							Sid = program;
							pmtPid = (packet[p + 2] & 0x1F) << 8 | packet[p + 3];
						}
					}
				}
				else if (pid == pmtPid && !pmtRead && section + 12 < 188 && packet[section] == 2)
				{
					pmtRead = true;
					ReadPMT(packet, section);
				}
				if (pmtRead && firstClock >= 0)
					break;
			}
		}

		void ReadPMT(byte[] packet, int section)
		{
			int end = Math.Min(188, section + 3 + ((packet[section + 1] & 0x0F) << 8 | packet[section + 2]) - 4);
			PcrPid = (packet[section + 8] & 0x1F) << 8 | packet[section + 9];
			int p = section + 12 + ((packet[section + 10] & 0x0F) << 8 | packet[section + 11]);
			while (p + 5 <= end)
			{
				Stream stream = new Stream();
				stream.Type = packet[p];
				stream.Pid = (packet[p + 1] & 0x1F) << 8 | packet[p + 2];
				int descriptorsEnd = Math.Min(end, p + 5 + ((packet[p + 3] & 0x0F) << 8 | packet[p + 4]));
				if (stream.Type == 1 || stream.Type == 2 || stream.Type == 0x10 || stream.Type == 0x1B || stream.Type == 0x24)
					stream.Kind = "video";
				else if (stream.Type == 3 || stream.Type == 4 || stream.Type == 0x0F || stream.Type == 0x11 || stream.Type == 0x81 || stream.Type == 0x87)
					stream.Kind = "audio";
				for (int d = p + 5; d + 2 <= descriptorsEnd; d += 2 + packet[d + 1])
				{
					int tag = packet[d], length = packet[d + 1];
					if (tag == 0x0A && length >= 3)
						stream.Language = Encoding.ASCII.GetString(packet, d + 2, 3);
					else if ((tag == 0x6A || tag == 0x7A || tag == 0x7C) && stream.Type == 6)
						stream.Kind = "audio";
					else if (tag == 0x59)
					{
						stream.Kind = "subtitle";
						for (int e = d + 2; e + 8 <= d + 2 + length; e += 8)
							stream.Pages.Add("<page lang=\"" + Language(packet, e) + "\" subtitling_type=\"" + packet[e + 3] + "\" composition_page_id=\"" + (packet[e + 4] << 8 | packet[e + 5]) + "\" ancillary_page_id=\"" + (packet[e + 6] << 8 | packet[e + 7]) + "\"/>");
					}
					else if (tag == 0x56)
					{
						stream.Kind = "teletext";
						for (int e = d + 2; e + 5 <= d + 2 + length; e += 5)
						{
							int magazine = packet[e + 3] & 0x07;
							stream.Pages.Add("<page teletext_type=\"" + (packet[e + 3] >> 3) + "\" lang=\"" + Language(packet, e) + "\" teletext_page_number=\"" + (magazine == 0 ? 8 : magazine) + packet[e + 4].ToString("X2") + "\"/>");
						}
					}
				}
				Streams.Add(stream);
				p = descriptorsEnd;
			}
		}

		static string Language(byte[] packet, int at)
		{
			return SecurityElement.Escape(Encoding.ASCII.GetString(packet, at, 3));
		}

		public string VideoCodec()
		{
			Stream video = Streams.Find(s => s.Kind == "video");
			if (video == null)
				return null;
			return video.Type == 0x1B ? "H.264" : video.Type == 0x24 ? "HEVC" : video.Type == 0x10 ? "MPEG-4" : video.Type == 1 ? "MPEG-1" : "MPEG-2";
		}

		/// <summary>
		/// The playback shape of the service description.
		/// </summary>
		public string Describe()
		{
			if (Streams.Count == 0)
				return null;
			StringBuilder xml = new StringBuilder("<ServiceInformation><Service><ServiceID>" + Sid + "</ServiceID><Streams>");
			foreach (Stream stream in Streams)
			{
				xml.Append("<Stream><PID>" + stream.Pid + "</PID><Type>" + stream.Type + "</Type>");
				if (stream.Language != "")
					xml.Append("<Language>" + SecurityElement.Escape(stream.Language) + "</Language>");
				if (stream.Kind == "subtitle" || stream.Kind == "teletext")
				{
					string tag = stream.Kind == "subtitle" ? "subtitling_descriptor" : "teletext_descriptor";
					xml.Append("<" + tag + ">" + string.Join("", stream.Pages.ToArray()) + "</" + tag + ">");
				}
				xml.Append("</Stream>");
			}
			return xml.Append("</Streams></Service></ServiceInformation>").ToString();
		}

		/// <summary>
		/// Seconds from the first to the last clock of the file, measured again when it grew.
		/// </summary>
		public double Duration()
		{
			long length = File.Exists(file) ? new FileInfo(file).Length : 0;
			if (length != measuredLength && firstClock >= 0)
			{
				measuredLength = length;
				long start = Math.Max(0, length - (4 << 20)) / 188 * 188;
				foreach (byte[] packet in Packets(start, length - start))
				{
					long clock = Clock(packet, Payload(packet));
					if (clock >= 0)
						lastClock = clock;
				}
			}
			return lastClock < 0 ? 0 : Math.Max(0, Since(lastClock)) / 90000.0;
		}

		/// <summary>
		/// A clock's distance from the file's first clock, across the 33-bit wrap.
		/// </summary>
		long Since(long clock)
		{
			long distance = (clock - firstClock + ClockWrap) % ClockWrap;
			return distance > ClockWrap / 2 ? distance - ClockWrap : distance;
		}

		IEnumerable<byte[]> Packets(long offset, long count)
		{
			if (!File.Exists(file))
				yield break;
			using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536))
			{
				input.Position = offset;
				for (long read = 0; read + 188 <= count; read += 188)
				{
					byte[] packet = new byte[188];
					if (input.Read(packet, 0, 188) < 188)
						yield break;
					yield return packet;
				}
			}
		}

		static int Pid(byte[] packet)
		{
			return (packet[1] & 0x1F) << 8 | packet[2];
		}

		/// <summary>
		/// Where the packet's payload begins, or -1 without one.
		/// </summary>
		static int Payload(byte[] packet)
		{
			if (packet[0] != 0x47)
				return -1;
			int control = packet[3] >> 4 & 3;
			int start = (control & 2) != 0 ? 5 + packet[4] : 4;
			return (control & 1) != 0 && start < 188 ? start : -1;
		}

		/// <summary>
		/// The packet's PCR, or the PTS of a PES that begins in it, or -1.
		/// </summary>
		static long Clock(byte[] packet, int payload)
		{
			if (packet[0] == 0x47 && (packet[3] & 0x20) != 0 && packet[4] >= 7 && (packet[5] & 0x10) != 0)
				return (long)packet[6] << 25 | (long)packet[7] << 17 | (long)packet[8] << 9 | (long)packet[9] << 1 | (long)packet[10] >> 7;
			if (payload >= 0 && (packet[1] & 0x40) != 0 && payload + 14 <= 188)
				return Pts(packet, payload);
			return -1;
		}

		static long Pts(byte[] pes, int at)
		{
			if (pes[at] != 0 || pes[at + 1] != 0 || pes[at + 2] != 1 || pes[at + 3] < 0xBD || pes[at + 3] >= 0xF0 || pes[at + 3] == 0xBE || pes[at + 3] == 0xBF || (pes[at + 7] & 0x80) == 0)
				return -1;
			return (long)(pes[at + 9] >> 1 & 7) << 30 | (long)pes[at + 10] << 22 | (long)(pes[at + 11] >> 1) << 15 | (long)pes[at + 12] << 7 | (long)pes[at + 13] >> 1;
		}

		/// <summary>
		/// Reads the PES packets of a PID from about the file offset of a position on.
		/// </summary>
		public PesReader Reader(int pid, double position)
		{
			double duration = Duration();
			long length = File.Exists(file) ? new FileInfo(file).Length : 0;
			long offset = duration > 0 ? (long)(Math.Min(1, position / duration) * length) / 188 * 188 : 0;
			return new PesReader(this, pid, offset);
		}

		internal class PesReader
		{
			public readonly int Pid;
			readonly TransportStream owner;
			long offset;
			MemoryStream current;
			byte[] ready;

			public PesReader(TransportStream owner, int pid, long offset)
			{
				this.owner = owner;
				Pid = pid;
				this.offset = offset;
			}

			/// <summary>
			/// The next whole PES packet whose PTS the position (seconds) has reached, or null. A
			/// packet is whole at its length, or when the PID's next one begins.
			/// </summary>
			public byte[] Next(double position)
			{
				bool reached = false;
				while (ready == null && !reached)
				{
					bool any = false;
					foreach (byte[] read in owner.Packets(offset, 188 * 1024))
					{
						any = true;
						offset += 188;
						int payload = Payload(read);
						// Nothing is read beyond a clock the position has not reached yet.
						long clock = Clock(read, payload);
						reached = clock >= 0 && owner.Since(clock) > position * 90000;
						if (Pid(read) == Pid && payload >= 0)
							Add(read, payload);
						if (ready != null || reached)
							break;
					}
					if (!any)
						break;
				}
				if (ready == null)
					return null;
				long pts = ready.Length >= 14 ? Pts(ready, 0) : -1;
				if (pts >= 0 && owner.Since(pts) > position * 90000)
					return null;
				byte[] next = ready;
				ready = null;
				return next;
			}

			void Add(byte[] packet, int payload)
			{
				if ((packet[1] & 0x40) != 0)
				{
					if (current != null && current.Length > 0)
						ready = current.ToArray();
					current = new MemoryStream();
				}
				if (current == null)
					return;
				current.Write(packet, payload, 188 - payload);
				byte[] data = current.GetBuffer();
				int length = current.Length >= 6 ? data[4] << 8 | data[5] : 0;
				if (length > 0 && current.Length >= length + 6)
				{
					ready = new byte[length + 6];
					Array.Copy(data, ready, length + 6);
					current = null;
				}
			}
		}
	}
}
