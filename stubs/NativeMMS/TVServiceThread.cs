// Stand-in for the TV service that drives the tuner hardware, which does not exist here. One
// service per process; it keeps the tuners' state in files of the data directory, so that every
// process sees the same devices, broadcast and leases:
//
// devices.xml - the tuner devices plugged in; a board row follows each (TVServer.InitMivoLin):
//   <Devices><Device name="..." model="uint" serial="uint" description="..." tuners="2"
//       [address="host[:port]" of a network tuner] [ci="true" with a CI module]>
//     <Source type="DVB-T2|DVB-T|DVB-C|DVB-S|ATSC|ATSC-MH|QAM|Analog Tuner|FM|Composite1|S-Video1|DCR|DLNA..." [id="n", else its position from 1]/>*
//   </Device>*</Devices>
// air.xml - what the sources receive, one Mux per frequency (or physical channel or transponder):
//   <Air><Mux source="board source type" frequency="kHz (DVB-T/C/S), Hz (FM, analogue)"
//       channel="physical channel (ATSC, ATSC-MH, QAM, Analog Tuner)" satellite="name" polarization="H|V|L|R"
//       symbolRate="kS/s" modulation="BDA code" quality="0-100" tsid="" onid="" name="mux name">
//     <Service sid="" name="" type="DVB service type" [lcn=""] [encrypted="1"] [running="0-4", default 4] [major="" minor=""]>
//       <Stream pid="" type="MPEG stream type" [lang="eng"]/>*</Service>*
//     <Event sid="" start="HH:mm, every day, UTC" minutes="" title="" [description=""]/>*
//     [<RRT>...</RRT>, the rating region table sent on the mux]
//   </Mux>*</Air>
//   A DVB-T mux is received where the tuning (frequency + offset) equals its frequency; DVB-C and FM
//   at its frequency; DVB-S at its frequency, polarization and satellite; the others on its channel.
// tuners.state - the leases on the tuners (live TV, recording, scanning), under tuners.state.lock:
//   <Leases><Lease key="" pid="holder process" model="" serial="" tuner="0.." sourceId="" source=""
//     use="Live TV|Recording|Scanning" channel="" file="stream file" scheduled="recording id"
//     renewed="UTC" [lost="why the lease was lost"]/>*</Leases>
//   A lease holds while its process lives, it is renewed within a minute and its device is plugged
//   in; a recording or a scan takes the tuner of a live TV lease when no tuner is free. The holder
//   process appends to the stream file (a plain transport stream: PAT, PMT and PCR every 0.5 s).
//   The process that called InitMivoLin also runs the schedule of recordings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using MivoLin.Core;

namespace NativeMMS
{
	public class TVServiceThread
	{
		internal const string LiveTV = "Live TV";
		internal const string Recording = "Recording";
		internal const string Scanning = "Scanning";
		const int LeaseSeconds = 60;

		internal static readonly TVServiceThread Current = new TVServiceThread();
		static readonly object sync = new object();
		static readonly Random random = new Random();
		static readonly int processId = Process.GetCurrentProcess().Id;

		Thread thread;
		volatile bool running;
		internal volatile bool serving;
		internal volatile bool reload;
		int ticks;
		readonly Dictionary<uint, StreamFile> streams = new Dictionary<uint, StreamFile>();

		internal void Start()
		{
			lock (sync)
			{
				if (thread != null)
					return;
				running = true;
				thread = new Thread(Run);
				thread.IsBackground = true;
				thread.Name = "TV service";
				thread.Start();
			}
		}

		/// <summary>
		/// Stops the service of this process and ends the leases it holds.
		/// </summary>
		public void Stop2()
		{
			Thread stopped;
			lock (sync)
			{
				stopped = thread;
				thread = null;
				running = false;
				serving = false;
			}
			if (stopped != null)
				stopped.Join(5000);
			UpdateLeases(leases => leases.RemoveAll(l => l.Pid == processId));
		}

		void Run()
		{
			while (running)
			{
				try
				{
					Tick();
				}
				catch (Exception ex)
				{
					Logger.Error("TV service: " + ex.ToString());
				}
				Thread.Sleep(500);
			}
		}

		void Tick()
		{
			List<Lease> own = UpdateLeases(leases =>
			{
				foreach (Lease lease in leases)
				{
					if (lease.Pid == processId && lease.Lost == null && lease.Scheduled != 0)
						lease.Renewed = DateTime.UtcNow;
				}
				return leases.FindAll(l => l.Pid == processId && l.Lost == null);
			});
			lock (streams)
			{
				foreach (uint key in new List<uint>(streams.Keys))
				{
					if (own.Exists(l => l.Key == key))
						streams[key].Append();
					else
						streams.Remove(key);
				}
			}
			if (serving && (reload || ++ticks % 10 == 0))
			{
				reload = false;
				RunSchedule();
			}
		}

		#region devices and air

		internal class Device
		{
			public string Name, Description, Address;
			public uint Model, Serial;
			public int Tuners;
			public bool CI;
			public List<KeyValuePair<int, string>> Sources = new List<KeyValuePair<int, string>>();
		}

		internal static string DataPath(string name)
		{
			string directory = SystemSettings.GetInstance().GetDataDirectory().Replace('\\', Path.DirectorySeparatorChar);
			return Path.GetFullPath(Path.Combine(directory, name));
		}

		internal static XmlDocument LoadData(string name)
		{
			string path = DataPath(name);
			if (!File.Exists(path))
				return null;
			XmlDocument doc = new XmlDocument();
			// Shared for writing: the user may replace the file (plug a device in) while it is read.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				doc.Load(stream);
			return doc;
		}

		internal static List<Device> LoadDevices()
		{
			List<Device> devices = new List<Device>();
			XmlDocument doc = LoadData("devices.xml");
			if (doc == null)
				return devices;
			foreach (XmlElement node in doc.SelectNodes("/Devices/Device"))
			{
				Device device = new Device();
				device.Name = node.GetAttribute("name");
				device.Description = node.GetAttribute("description");
				device.Address = node.HasAttribute("address") ? node.GetAttribute("address") : "127.0.0.1";
				device.Model = (uint)Number(node, "model");
				device.Serial = (uint)Number(node, "serial");
				device.Tuners = node.HasAttribute("tuners") ? (int)Number(node, "tuners") : 1;
				device.CI = node.GetAttribute("ci") == "true";
				foreach (XmlElement source in node.SelectNodes("Source"))
				{
					int id = source.HasAttribute("id") ? (int)Number(source, "id") : device.Sources.Count + 1;
					device.Sources.Add(new KeyValuePair<int, string>(id, source.GetAttribute("type")));
				}
				devices.Add(device);
			}
			return devices;
		}

		internal static long Number(XmlElement node, string attribute)
		{
			string text = node.GetAttribute(attribute);
			return text == "" ? 0 : long.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The kind of broadcast a source type receives, alike for boards, channels and the air:
		/// "DVB-T2" is "DVB-T", "Clear QAM" is "QAM", "Analog" is "Analog Tuner", "Composite1" is
		/// "Composite".
		/// </summary>
		internal static string Band(string type)
		{
			type = (type ?? "").TrimEnd("0123456789".ToCharArray());
			if (type == "Clear QAM")
				return "QAM";
			if (type == "Analog")
				return "Analog Tuner";
			return type;
		}

		/// <summary>
		/// The mux a tuner on the band receives at that tuning, or null.
		/// </summary>
		internal static XmlElement FindMux(string band, long frequency, int channel, string satellite, int polarization)
		{
			XmlDocument air = LoadData("air.xml");
			if (air == null)
				return null;
			foreach (XmlElement mux in air.SelectNodes("/Air/Mux"))
			{
				if (Band(mux.GetAttribute("source")) != band)
					continue;
				bool match;
				if (band == "ATSC" || band == "ATSC-MH" || band == "QAM" || band == "Analog Tuner")
					match = Number(mux, "channel") == channel;
				else if (band == "DVB-S")
					match = Number(mux, "frequency") == frequency && mux.GetAttribute("satellite") == satellite && polarization > 0 && polarization <= 4 && mux.GetAttribute("polarization") == "HVLR".Substring(polarization - 1, 1);
				else
					match = Number(mux, "frequency") == frequency;
				if (match)
					return mux;
			}
			return null;
		}

		/// <summary>
		/// The mux that carries the transport stream (tsid, onid; onid -1 for any network), or null.
		/// </summary>
		internal static XmlElement FindMux(int tsid, int onid)
		{
			XmlDocument air = LoadData("air.xml");
			if (air == null)
				return null;
			foreach (XmlElement mux in air.SelectNodes("/Air/Mux[@tsid]"))
			{
				if (Number(mux, "tsid") == tsid && (onid < 0 || Number(mux, "onid") == onid))
					return mux;
			}
			return null;
		}

		/// <summary>
		/// The guide events sent on the mux, each day's from yesterday to a week ahead.
		/// </summary>
		internal static List<EPGEvent> Events(XmlElement mux)
		{
			List<EPGEvent> events = new List<EPGEvent>();
			if (mux == null)
				return events;
			DateTime today = DateTime.UtcNow.Date;
			for (int day = -1; day < 7; day++)
			{
				foreach (XmlElement node in mux.SelectNodes("Event"))
				{
					EPGEvent e = new EPGEvent();
					e.tsid = (int)Number(mux, "tsid");
					e.onid = (int)Number(mux, "onid");
					e.sid = (int)Number(node, "sid");
					e.startTime = DateTime.SpecifyKind(today.AddDays(day).Add(TimeSpan.Parse(node.GetAttribute("start"), CultureInfo.InvariantCulture)), DateTimeKind.Utc);
					e.endTime = e.startTime.AddMinutes(Number(node, "minutes"));
					e.eventID = (int)(e.startTime.Ticks / TimeSpan.TicksPerMinute % 65536);
					e.name = node.GetAttribute("title");
					e.description = node.GetAttribute("description");
					events.Add(e);
				}
			}
			events.Sort((a, b) => a.startTime.CompareTo(b.startTime));
			return events;
		}

		#endregion

		#region leases

		internal class Lease
		{
			public uint Key, Model, Serial;
			public int Pid, Tuner, SourceId, Channel, Scheduled;
			public string Source, Use, File, Lost;
			public DateTime Renewed;
		}

		/// <summary>
		/// Runs the action on the leases of every process, under the state file's lock, after
		/// dropping those of ended processes and marking those expired or of removed devices as lost,
		/// and writes them back.
		/// </summary>
		internal static T UpdateLeases<T>(Func<List<Lease>, T> action)
		{
			lock (sync)
			{
				string path = DataPath("tuners.state");
				FileStream held = null;
				for (int attempt = 0; held == null; attempt++)
				{
					try
					{
						held = new FileStream(path + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
					}
					catch (IOException)
					{
						// A lock left by a process that ended while holding it is broken after 2 s.
						if (attempt == 100)
							File.Delete(path + ".lock");
						Thread.Sleep(20);
					}
				}
				try
				{
					List<Lease> leases = ReadLeases(path);
					List<Device> devices = LoadDevices();
					DateTime now = DateTime.UtcNow;
					leases.RemoveAll(l => !IsRunning(l.Pid) || (l.Lost != null && l.Renewed < now.AddMinutes(-10)));
					foreach (Lease lease in leases)
					{
						if (lease.Lost == null && lease.Renewed < now.AddSeconds(-LeaseSeconds))
							lease.Lost = "The tuner lease expired";
						else if (lease.Lost == null && !devices.Exists(d => d.Model == lease.Model && d.Serial == lease.Serial))
							lease.Lost = "The tuner's device was removed";
					}
					T result = action(leases);
					WriteLeases(path, leases);
					return result;
				}
				finally
				{
					held.Dispose();
				}
			}
		}

		static bool IsRunning(int pid)
		{
			if (pid == processId)
				return true;
			try
			{
				return !Process.GetProcessById(pid).HasExited;
			}
			catch (Exception)
			{
				return false;
			}
		}

		static List<Lease> ReadLeases(string path)
		{
			List<Lease> leases = new List<Lease>();
			if (!File.Exists(path) || new FileInfo(path).Length == 0)
				return leases;
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlElement node in doc.SelectNodes("/Leases/Lease"))
			{
				Lease lease = new Lease();
				lease.Key = (uint)Number(node, "key");
				lease.Pid = (int)Number(node, "pid");
				lease.Model = (uint)Number(node, "model");
				lease.Serial = (uint)Number(node, "serial");
				lease.Tuner = (int)Number(node, "tuner");
				lease.SourceId = (int)Number(node, "sourceId");
				lease.Source = node.GetAttribute("source");
				lease.Use = node.GetAttribute("use");
				lease.Channel = (int)Number(node, "channel");
				lease.File = node.HasAttribute("file") ? node.GetAttribute("file") : null;
				lease.Scheduled = (int)Number(node, "scheduled");
				lease.Renewed = DateTime.Parse(node.GetAttribute("renewed"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				lease.Lost = node.HasAttribute("lost") ? node.GetAttribute("lost") : null;
				leases.Add(lease);
			}
			return leases;
		}

		static void WriteLeases(string path, List<Lease> leases)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Leases");
			doc.AppendChild(root);
			foreach (Lease lease in leases)
			{
				XmlElement node = doc.CreateElement("Lease");
				node.SetAttribute("key", lease.Key.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("pid", lease.Pid.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("model", lease.Model.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("serial", lease.Serial.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("tuner", lease.Tuner.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("sourceId", lease.SourceId.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("source", lease.Source);
				node.SetAttribute("use", lease.Use);
				node.SetAttribute("channel", lease.Channel.ToString(CultureInfo.InvariantCulture));
				if (lease.File != null)
					node.SetAttribute("file", lease.File);
				node.SetAttribute("scheduled", lease.Scheduled.ToString(CultureInfo.InvariantCulture));
				node.SetAttribute("renewed", lease.Renewed.ToString("o", CultureInfo.InvariantCulture));
				if (lease.Lost != null)
					node.SetAttribute("lost", lease.Lost);
				root.AppendChild(node);
			}
			doc.Save(path);
		}

		/// <summary>
		/// Takes a tuner of the board's device for the source (first a free one, else, for a
		/// recording or a scan, one used for live TV, unless only a free one will do), after ending
		/// the caller's previous lease. Null when the device is not plugged in or every tuner is busy.
		/// </summary>
		internal static Lease Take(uint previousKey, Board board, BoardSource source, string use, int channel, string file, int scheduled, bool freeOnly = false)
		{
			Device device = LoadDevices().Find(d => d.Model == board.ModelNo && d.Serial == board.SerialNo);
			if (device == null)
				return null;
			return UpdateLeases(leases =>
			{
				leases.RemoveAll(l => l.Key == previousKey);
				List<Lease> onDevice = leases.FindAll(l => l.Lost == null && l.Model == device.Model && l.Serial == device.Serial);
				int tuner = 0;
				while (tuner < device.Tuners && onDevice.Exists(l => l.Tuner == tuner))
					tuner++;
				if (tuner == device.Tuners)
				{
					Lease taken = use == LiveTV || freeOnly ? null : onDevice.Find(l => l.Use == LiveTV);
					if (taken == null)
						return null;
					taken.Lost = "The tuner was taken for " + use.ToLower();
					tuner = taken.Tuner;
				}
				Lease lease = new Lease();
				lock (random)
				{
					while (lease.Key == 0 || leases.Exists(l => l.Key == lease.Key))
						lease.Key = (uint)random.Next(1, int.MaxValue);
				}
				lease.Pid = processId;
				lease.Model = device.Model;
				lease.Serial = device.Serial;
				lease.Tuner = tuner;
				lease.SourceId = source.DeviceSourceID;
				lease.Source = source.SourceType;
				lease.Use = use;
				lease.Channel = channel;
				lease.File = file;
				lease.Scheduled = scheduled;
				lease.Renewed = DateTime.UtcNow;
				leases.Add(lease);
				return lease;
			});
		}

		internal static void Release(uint key)
		{
			if (key != 0)
				UpdateLeases(leases => leases.RemoveAll(l => l.Key == key));
		}

		/// <summary>
		/// Tunes a tuner of a board mapped to the channel (a free one on any such board first) and
		/// starts its stream file.
		/// </summary>
		internal static Lease StartStream(uint previousKey, Channel channel, string use, string file, int scheduled, out string error)
		{
			error = "The channel is on no board with a free tuner";
			Release(previousKey);
			if (channel == null)
			{
				error = "No such channel";
				return null;
			}
			for (int pass = 0; pass < 2; pass++)
			foreach (Board board in Board.GetAllBoards())
			{
				BoardSource source = board.Sources.Find(s => Band(s.SourceType) == Band(channel.SourceType));
				if (!board.Present || source == null || !channel.HasMapping(board))
					continue;
				Lease lease = Take(0, board, source, use, channel.ID, file, scheduled, pass == 0);
				if (lease == null)
					continue;
				StreamFile stream = new StreamFile(file, channel);
				stream.Append();
				lock (Current.streams)
					Current.streams[lease.Key] = stream;
				Current.Start();
				return lease;
			}
			return null;
		}

		#endregion

		#region schedule

		/// <summary>
		/// Records the scheduled recordings whose time has come into their files, and ends them.
		/// </summary>
		void RunSchedule()
		{
			DateTime now = DateTime.UtcNow;
			List<Lease> mine = UpdateLeases(leases => leases.FindAll(l => l.Pid == processId && l.Scheduled != 0));
			List<ScheduledRecording> pending = ScheduledRecording.GetPendingRecordings();
			foreach (ScheduledRecording recording in pending)
			{
				Lease lease = mine.Find(l => l.Scheduled == recording.ID);
				if (lease == null && recording.StartTime <= now && now < recording.EndTime)
				{
					string error;
					if (StartStream(0, Channel.GetChannelByPreferenceNumber(recording.Channel), Recording, recording.Name, recording.ID, out error) != null)
					{
						recording.Status = ScheduledRecording.STATUS_RECORDING;
					}
					else
					{
						recording.Status = ScheduledRecording.STATUS_FAILED;
						recording.Reason = error;
					}
					recording.Save();
				}
				else if (lease != null && (now >= recording.EndTime || lease.Lost != null) || lease == null && recording.Status == ScheduledRecording.STATUS_RECORDING && now >= recording.EndTime)
				{
					Release(lease == null ? 0 : lease.Key);
					recording.Status = lease == null || lease.Lost == null ? ScheduledRecording.STATUS_COMPLETED : ScheduledRecording.STATUS_FAILED;
					if (lease != null && lease.Lost != null)
						recording.Reason = lease.Lost;
					recording.Save();
				}
			}
			foreach (Lease lease in mine)
			{
				if (!pending.Exists(r => r.ID == lease.Scheduled))
					Release(lease.Key);
			}
		}

		#endregion

		#region stream file

		/// <summary>
		/// The plain stream a tuner delivers: the channel's PAT and PMT (its streams as the air
		/// lists them) and a PCR that follows the clock, so that a player finds the service and
		/// the stream's duration.
		/// </summary>
		internal class StreamFile
		{
			readonly string file;
			readonly int sid, tsid, pcrPid = 0x100;
			readonly List<int[]> streams = new List<int[]>();
			readonly List<string> languages = new List<string>();
			readonly DateTime started = DateTime.UtcNow;
			readonly byte[] counters = new byte[8192];

			public StreamFile(string file, Channel channel)
			{
				this.file = file.Replace('\\', Path.DirectorySeparatorChar);
				sid = channel.SID;
				tsid = channel.TSID;
				XmlElement mux = FindMux(channel.TSID, channel.ONID);
				XmlElement service = mux == null ? null : (XmlElement)mux.SelectSingleNode("Service[@sid=" + channel.SID + "]");
				if (service == null)
					return;
				foreach (XmlElement stream in service.SelectNodes("Stream"))
				{
					streams.Add(new int[] { (int)Number(stream, "type"), (int)Number(stream, "pid") });
					languages.Add(stream.GetAttribute("lang"));
				}
				if (streams.Count > 0)
					pcrPid = streams[0][1];
			}

			public void Append()
			{
				string directory = Path.GetDirectoryName(Path.GetFullPath(file));
				Directory.CreateDirectory(directory);
				using (FileStream output = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
				{
					List<byte> pat = new List<byte> { 0, 0, 0xB0, 0, (byte)(tsid >> 8), (byte)tsid, 0xC1, 0, 0, (byte)(sid >> 8), (byte)sid, 0xF0, 0x00 };
					Write(output, 0, Section(pat));
					List<byte> pmt = new List<byte> { 0, 2, 0xB0, 0, (byte)(sid >> 8), (byte)sid, 0xC1, 0, 0, (byte)(0xE0 | pcrPid >> 8), (byte)pcrPid, 0xF0, 0 };
					for (int i = 0; i < streams.Count; i++)
					{
						pmt.AddRange(new byte[] { (byte)streams[i][0], (byte)(0xE0 | streams[i][1] >> 8), (byte)streams[i][1], 0xF0, 0 });
						if (languages[i].Length == 3)
						{
							pmt[pmt.Count - 1] = 6;
							pmt.AddRange(new byte[] { 0x0A, 4, (byte)languages[i][0], (byte)languages[i][1], (byte)languages[i][2], 0 });
						}
					}
					Write(output, 0x1000, Section(pmt));
					// An adaptation field alone, carrying the PCR: 27 MHz since the stream began.
					long pcr = (DateTime.UtcNow - started).Ticks * 27 / 10 + 27000000;
					byte[] packet = new byte[188];
					for (int i = 6; i < 188; i++)
						packet[i] = 0xFF;
					packet[0] = 0x47;
					packet[1] = (byte)(pcrPid >> 8);
					packet[2] = (byte)pcrPid;
					packet[3] = (byte)(0x20 | counters[pcrPid]);
					packet[4] = 183;
					packet[5] = 0x10;
					long pcrBase = pcr / 300;
					packet[6] = (byte)(pcrBase >> 25);
					packet[7] = (byte)(pcrBase >> 17);
					packet[8] = (byte)(pcrBase >> 9);
					packet[9] = (byte)(pcrBase >> 1);
					packet[10] = (byte)((pcrBase & 1) << 7 | 0x7E | (pcr % 300) >> 8);
					packet[11] = (byte)(pcr % 300);
					output.Write(packet, 0, 188);
				}
			}

			/// <summary>
			/// Completes a section that begins with the pointer field: its length and CRC.
			/// </summary>
			static byte[] Section(List<byte> section)
			{
				// What follows the length field, the CRC to come included.
				int length = section.Count;
				section[2] = (byte)(section[2] | length >> 8);
				section[3] = (byte)length;
				uint crc = 0xFFFFFFFF;
				for (int i = 1; i < section.Count; i++)
				{
					crc ^= (uint)section[i] << 24;
					for (int bit = 0; bit < 8; bit++)
						crc = (crc & 0x80000000) != 0 ? crc << 1 ^ 0x04C11DB7 : crc << 1;
				}
				section.AddRange(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
				return section.ToArray();
			}

			void Write(FileStream output, int pid, byte[] payload)
			{
				byte[] packet = new byte[188];
				for (int i = 0; i < 188; i++)
					packet[i] = 0xFF;
				packet[0] = 0x47;
				packet[1] = (byte)(0x40 | pid >> 8);
				packet[2] = (byte)pid;
				packet[3] = (byte)(0x10 | counters[pid]);
				counters[pid] = (byte)((counters[pid] + 1) & 0x0F);
				Array.Copy(payload, 0, packet, 4, Math.Min(payload.Length, 184));
				output.Write(packet, 0, 188);
			}
		}

		#endregion
	}
}
