// Stand-in for the other half of NativeMMS's TVServer, the calls into the TV service that drives
// the tuners. The devices, the air and the leases are files of the data directory, described in
// TVServiceThread.cs.
//
// Boards: InitMivoLin and CheckAvailableBoards bring privitiaBoards and privitiaBoardSources in
// step with devices.xml (matched on model and serial; absent boards get present = false; a new
// DVB-S source gets four privitiaLNBs rows, the first set up from the Region settings).
// Scanning: a scanner saves a hidden service row holding the tuning (ScanBase.CreateFakeService)
// and StartScanningTransponder(board, id) reads these columns of it:
//   privitiaServices where id = id: service_type (the source type: "DVB-T", "DVB-C", "DVB-S",
//     "Clear QAM", "ATSC", "ATSC-MH", "Analog", "FM"), freq_actual (kHz for DVB-T/C/S, Hz for
//     FM), freq_nominal (the DVB-T offset in kHz, added to freq_actual), channel (the physical
//     channel of ATSC, ATSC-MH, QAM and the analogue tuner);
//   privitiaServiceDigital where parent_id = id, for DVB-S: satellite_source_id (the LNB's id in
//     privitiaLNBs, whose satellite_name is the satellite) and signal_polarization (1 H, 2 V, 3 L,
//     4 R).
// The scan takes a tuner of the board, and GetServiceDescription returns the mux received at that
// tuning in its scanner's shape (no XML declaration, names with a raw '&'), null when nothing is
// received: the ServiceInformation document (SDT services with their streams, and the NIT's LCNs)
// for DVB-T, DVB-S and QAM, wrapped in <DVBC> with the DetectedTuning for DVB-C; the
// TerrestrialVirtualChannelTable for ATSC and ATSC-MH; Present and Frequency for FM and the
// analogue tuner, with Present 0 where nothing is received.
// Streams: StartSlipStream (live TV, a channel's ID) and StartRecordingStreamToFile (a channel's
// preferred number) take a tuner of a present board mapped to the channel, and the stream file
// exists and grows (TVServiceThread.StreamFile) until the Stop call or the loss of the lease.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class TVServer
	{
		private TVServiceThread m_TVServiceThread = TVServiceThread.Current;

		string scanBand;
		long scanFrequency;
		XmlElement scanMux;

		public void InitMivoLin()
		{
			CheckAvailableBoards();
			m_TVServiceThread.serving = true;
			m_TVServiceThread.Start();
		}

		/// <summary>
		/// True when a device was plugged in since the last check.
		/// </summary>
		public bool CheckAvailableBoards()
		{
			bool found = false;
			try
			{
				List<TVServiceThread.Device> devices = TVServiceThread.LoadDevices();
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				List<long[]> boards = new List<long[]>();
				DbDataReader reader = Sql(cnn, "select id, model_no, serial_no, present from privitiaBoards").ExecuteReader();
				while (reader.Read())
					boards.Add(new long[] { Convert.ToInt64(reader.GetValue(0)), Convert.ToInt64(reader.GetValue(1)), Convert.ToInt64(reader.GetValue(2)), Convert.ToBoolean(reader.GetValue(3)) ? 1 : 0 });
				reader.Close();
				foreach (long[] board in boards)
				{
					if (board[3] == 1 && !devices.Exists(d => d.Model == board[1] && d.Serial == board[2]))
						Sql(cnn, "update privitiaBoards set present = ? where id = ?", false, board[0]).ExecuteNonQuery();
				}
				foreach (TVServiceThread.Device device in devices)
				{
					long[] board = boards.Find(b => b[1] == device.Model && b[2] == device.Serial);
					long id;
					if (board == null)
					{
						Sql(cnn, "insert into privitiaBoards (friendly_name, description, model_no, serial_no, present, wizard_shown) values (?, ?, ?, ?, ?, ?)", device.Name, device.Description, (long)device.Model, (long)device.Serial, true, false).ExecuteNonQuery();
						id = Convert.ToInt64(Sql(cnn, "select @@identity").ExecuteScalar());
						found = true;
					}
					else
					{
						id = board[0];
						found |= board[3] == 0;
						Sql(cnn, "update privitiaBoards set friendly_name = ?, description = ?, present = ? where id = ?", device.Name, device.Description, true, id).ExecuteNonQuery();
					}
					List<KeyValuePair<int, string>> stored = new List<KeyValuePair<int, string>>();
					reader = Sql(cnn, "select device_source_id, source_type from privitiaBoardSources where board_id = ?", id).ExecuteReader();
					while (reader.Read())
						stored.Add(new KeyValuePair<int, string>(Convert.ToInt32(reader.GetValue(0)), reader.GetString(1)));
					reader.Close();
					foreach (KeyValuePair<int, string> source in stored)
					{
						if (!device.Sources.Contains(source))
							Sql(cnn, "delete from privitiaBoardSources where board_id = ? and device_source_id = ?", id, source.Key).ExecuteNonQuery();
					}
					foreach (KeyValuePair<int, string> source in device.Sources)
					{
						if (stored.Contains(source))
							continue;
						Sql(cnn, "insert into privitiaBoardSources (board_id, device_source_id, source_type) values (?, ?, ?)", id, source.Key, source.Value).ExecuteNonQuery();
						if (source.Value != "DVB-S")
							continue;
						SystemSettings settings = SystemSettings.GetInstance();
						string region = "/Settings/Region[@name=\"Default\"]/";
						for (int position = 0; position < 4; position++)
						{
							Sql(cnn, "insert into privitiaLNBs (board_id, device_source_id, position, satellite_name, friendly_name, low_osc, high_osc, lnb_switch, enabled) values (?, ?, ?, ?, ?, ?, ?, ?, ?)",
								id, source.Key, position, position == 0 ? settings.GetSetting(region + "DefaultSatellite", "") : "", "LNB " + (char)('A' + position),
								int.Parse(settings.GetSetting(region + "DefaultLof1", "0")), int.Parse(settings.GetSetting(region + "DefaultLof2", "0")), int.Parse(settings.GetSetting(region + "DefaultLofSwitch", "0")), position == 0).ExecuteNonQuery();
						}
					}
				}
				helper.FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error updating the boards from the devices: " + ex.ToString());
			}
			return found;
		}

		static DbCommand Sql(DbConnection cnn, string sql, params object[] values)
		{
			return DatabaseHelper.GetInstance().CreateCommand(cnn, sql, values);
		}

		/// <summary>
		/// The server's names for the source types: DVBT, DVBC, ANALOG, FM, ATSC, QAM, DVBS...
		/// </summary>
		static string StatusType(string sourceType)
		{
			string band = TVServiceThread.Band(sourceType);
			if (band == "Analog Tuner")
				return "ANALOG";
			if (band == "DVB-T" || band == "QAM")
				sourceType = band;
			return sourceType.Replace("-", "").Replace(" ", "").ToUpperInvariant();
		}

		static string TunerStatus(List<TVServiceThread.Lease> leases, TVServiceThread.Device device, int tuner, int sourceId)
		{
			TVServiceThread.Lease lease = leases.Find(l => l.Lost == null && l.Model == device.Model && l.Serial == device.Serial && l.Tuner == tuner && l.SourceId == sourceId);
			return lease == null ? "Idle" : lease.Use;
		}

		/// <summary>
		/// The status of each tuner of the board, source by source: as many fields as tuners times
		/// sources.
		/// </summary>
		public string GetBoardStatus(Board board)
		{
			List<TVServiceThread.Lease> leases = TVServiceThread.UpdateLeases(l => l);
			TVServiceThread.Device device = TVServiceThread.LoadDevices().Find(d => d.Model == board.ModelNo && d.Serial == board.SerialNo);
			List<string> fields = new List<string>();
			for (int tuner = 0; tuner < (device == null ? 1 : device.Tuners); tuner++)
			{
				foreach (BoardSource source in board.Sources)
					fields.Add(device == null ? "Not present" : TunerStatus(leases, device, tuner, source.DeviceSourceID));
			}
			return string.Join(",", fields.ToArray());
		}

		/// <summary>
		/// One Device element a tuner of the devices plugged in, each source with its status.
		/// Names are written as they are.
		/// </summary>
		public string GetServerStatus()
		{
			List<TVServiceThread.Lease> leases = TVServiceThread.UpdateLeases(l => l);
			StringBuilder status = new StringBuilder("<Status>\n");
			foreach (TVServiceThread.Device device in TVServiceThread.LoadDevices())
			{
				for (int tuner = 0; tuner < device.Tuners; tuner++)
				{
					status.Append("  <Device>\n    <Name>" + device.Name + (device.Tuners > 1 ? " Tuner " + (tuner + 1) : "") + "</Name>\n");
					status.Append("    <Model>" + device.Model + "</Model>\n    <Serial>" + device.Serial + "</Serial>\n");
					foreach (KeyValuePair<int, string> source in device.Sources)
						status.Append("    <Source><Type>" + StatusType(source.Value) + "</Type><Status>" + TunerStatus(leases, device, tuner, source.Key) + "</Status></Source>\n");
					status.Append("  </Device>\n");
				}
			}
			return status.Append("</Status>\n").ToString();
		}

		/// <summary>
		/// Ends the recordings on that source of the device.
		/// </summary>
		public void CancelRecording(uint model, uint serial, uint source)
		{
			TVServiceThread.UpdateLeases(leases =>
			{
				foreach (TVServiceThread.Lease lease in leases.FindAll(l => l.Lost == null && l.Use == TVServiceThread.Recording && l.Model == model && l.Serial == serial && l.SourceId == source))
					lease.Lost = "The recording was cancelled";
				return 0;
			});
		}

		public void CancelRecording(ScheduledRecording scheduledRecording)
		{
			TVServiceThread.UpdateLeases(leases =>
			{
				foreach (TVServiceThread.Lease lease in leases.FindAll(l => l.Lost == null && (l.Scheduled == scheduledRecording.ID || l.Use == TVServiceThread.Recording && l.File == scheduledRecording.Name)))
					lease.Lost = "The recording was cancelled";
				return 0;
			});
		}

		/// <summary>
		/// Schedules the recurring recording's instances of the coming week that are not scheduled
		/// yet, each into a file of the recording directory.
		/// </summary>
		public void ProcessRecurring(RecurringRecording recurringRecording)
		{
			List<ScheduledRecording> scheduled = ScheduledRecording.GetPendingRecordings();
			scheduled.AddRange(ScheduledRecording.GetReadyRecordings());
			TimeSpan length = recurringRecording.EndTime - recurringRecording.StartTime;
			for (int day = 0; day < 7; day++)
			{
				DateTime date = DateTime.Today.AddDays(day);
				DateTime start = date.Add(recurringRecording.StartTime.TimeOfDay).ToUniversalTime();
				if (date < recurringRecording.RecurringStartDate.Date || (recurringRecording.DayMask & (1 << (int)date.DayOfWeek)) == 0 || start + length < DateTime.UtcNow)
					continue;
				if (recurringRecording.RecurrenceType == (int)RecurringRecording.RecurrenceTypeEnum.DATE_BOUNDED && date >= recurringRecording.RecurringEndDate.Date)
					continue;
				if (scheduled.Exists(r => r.RecurrenceParentID == recurringRecording.ID && r.StartTime == start))
					continue;
				string name = recurringRecording.Name + " " + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + recurringRecording.StartTime.ToString("HH-mm", CultureInfo.InvariantCulture);
				foreach (char c in Path.GetInvalidFileNameChars())
					name = name.Replace(c, '_');
				ScheduledRecording recording = new ScheduledRecording();
				recording.Channel = recurringRecording.Channel;
				recording.Name = SystemSettings.GetInstance().GetSetting("/Settings/RecordingDirectory", "") + name + ".ts";
				recording.Status = ScheduledRecording.STATUS_PENDING;
				recording.StartTime = start;
				recording.EndTime = start + length;
				recording.RecurrenceParentID = recurringRecording.ID;
				recording.Save();
			}
		}

		/// <summary>
		/// The process serving the TV (InitMivoLin) runs the schedule again at once.
		/// </summary>
		public void ReloadSchedule()
		{
			m_TVServiceThread.reload = true;
		}

		/// <summary>
		/// Null while the lease of this server's stream holds, else why it was lost.
		/// </summary>
		public string RenewLease()
		{
			uint key = leaseKey;
			string lost = TVServiceThread.UpdateLeases(leases =>
			{
				TVServiceThread.Lease lease = leases.Find(l => l.Key == key);
				if (lease == null)
					return "No tuner lease is held";
				if (lease.Lost != null)
				{
					leases.Remove(lease);
					return lease.Lost;
				}
				lease.Renewed = DateTime.UtcNow;
				return null;
			});
			// Without a lease, the reason the stream could not start is kept.
			if (lost != null && (key != 0 || renewFailureMessage == null))
				renewFailureMessage = lost;
			if (lost != null)
				leaseKey = 0;
			return lost == null ? null : renewFailureMessage;
		}

		public void StartRecordingStreamToFile(int channelNumber, string filename, string profile)
		{
			StartStream(Channel.GetChannelByPreferenceNumber(channelNumber), TVServiceThread.Recording, filename);
		}

		public void StopRecordingStream()
		{
			StopStream();
		}

		/// <summary>
		/// Starts live TV on the channel (its ID) into a stream file of the data directory, and
		/// returns that file's path; null when no tuner could be had.
		/// </summary>
		public string StartSlipStream(int channelID, string profileName, string p3)
		{
			string file = TVServiceThread.DataPath("livetv-" + Guid.NewGuid().ToString("N") + ".ts");
			return StartStream(Channel.GetChannelByOID(channelID), TVServiceThread.LiveTV, file) ? file : null;
		}

		internal void StopSlipStream()
		{
			StopStream();
		}

		unsafe bool StartStream(Channel channel, string use, string file)
		{
			string error;
			TVServiceThread.Lease lease = TVServiceThread.StartStream(leaseKey, channel, use, file, 0, out error);
			FreeStream();
			leaseKey = 0;
			if (lease == null)
			{
				renewFailureMessage = error;
				Logger.Error("No " + use + " stream: " + error);
				return false;
			}
			leaseKey = lease.Key;
			currentDeviceModel = lease.Model;
			currentDeviceSerial = lease.Serial;
			m_iStream = (IHCWStream*)Marshal.AllocHGlobal(sizeof(IHCWStream));
			m_iStream->leaseKey = leaseKey;
			return true;
		}

		unsafe void StopStream()
		{
			TVServiceThread.Release(leaseKey);
			leaseKey = 0;
			FreeStream();
		}

		unsafe void FreeStream()
		{
			if (m_iStream != null)
				Marshal.FreeHGlobal((IntPtr)m_iStream);
			m_iStream = null;
		}

		/// <summary>
		/// Tunes a tuner of the board to the tuning that the hidden service row holds.
		/// </summary>
		public void StartScanningTransponder(Board board, int serviceID)
		{
			scanMux = null;
			scanBand = null;
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				DbDataReader reader = Sql(cnn, "select service_type, freq_actual, freq_nominal, channel from privitiaServices where id = ?", serviceID).ExecuteReader();
				string type = null;
				long frequency = 0;
				int channel = 0, polarization = 0;
				string satellite = null;
				if (reader.Read())
				{
					type = Convert.ToString(reader.GetValue(0));
					frequency = (long)(Number(reader.GetValue(1)) + Number(reader.GetValue(2)));
					channel = (int)Number(reader.GetValue(3));
				}
				reader.Close();
				reader = Sql(cnn, "select d.signal_polarization, l.satellite_name from privitiaServiceDigital d left join privitiaLNBs l on l.id = d.satellite_source_id where d.parent_id = ?", serviceID).ExecuteReader();
				if (reader.Read())
				{
					polarization = (int)Number(reader.GetValue(0));
					satellite = Convert.ToString(reader.GetValue(1));
				}
				reader.Close();
				helper.FreeDatabaseConnection(cnn);

				BoardSource source = board.Sources.Find(s => TVServiceThread.Band(s.SourceType) == TVServiceThread.Band(type));
				if (source == null)
					StopStream();
				TVServiceThread.Lease lease = source == null ? null : TVServiceThread.Take(leaseKey, board, source, TVServiceThread.Scanning, 0, null, 0);
				leaseKey = lease == null ? 0 : lease.Key;
				if (lease == null)
					return;
				scanBand = TVServiceThread.Band(type);
				scanFrequency = frequency;
				scanMux = TVServiceThread.FindMux(scanBand, frequency, channel, satellite, polarization);
				if (scanMux != null && scanMux.HasAttribute("frequency"))
					scanFrequency = TVServiceThread.Number(scanMux, "frequency");
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error tuning to service " + serviceID + ": " + ex.ToString());
			}
		}

		static double Number(object value)
		{
			return value == null || value is DBNull ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public void StopScanningTransponder()
		{
			StopStream();
			scanMux = null;
			scanBand = null;
		}

		/// <summary>
		/// True while the scan's tuner is held (the scanners' polls keep the lease).
		/// </summary>
		bool ScanTuned()
		{
			uint key = leaseKey;
			return scanBand != null && TVServiceThread.UpdateLeases(leases =>
			{
				TVServiceThread.Lease lease = leases.Find(l => l.Key == key && l.Lost == null);
				if (lease != null)
					lease.Renewed = DateTime.UtcNow;
				return lease != null;
			});
		}

		public string GetServiceDescription()
		{
			if (!ScanTuned())
				return null;
			if (scanBand == "FM" || scanBand == "Analog Tuner")
				return "<ServiceInformation><Present>" + (GetSignalQuality() > 0 ? 1 : 0) + "</Present><Frequency>" + scanFrequency + "</Frequency></ServiceInformation>";
			if (scanMux == null)
				return null;
			int tsid = (int)TVServiceThread.Number(scanMux, "tsid");
			StringBuilder xml = new StringBuilder();
			if (scanBand == "DVB-C")
				xml.Append("<DVBC>\n<DetectedTuning><SymbolRate>" + TVServiceThread.Number(scanMux, "symbolRate") * 1000 + "</SymbolRate><Modulation>" + TVServiceThread.Number(scanMux, "modulation") + "</Modulation></DetectedTuning>\n");
			xml.Append("<ServiceInformation>\n");
			bool atsc = scanBand == "ATSC" || scanBand == "ATSC-MH";
			if (atsc)
				xml.Append("<TerrestrialVirtualChannelTable>\n<TransportStreamID>" + tsid + "</TransportStreamID>\n");
			else
				xml.Append("<ServiceDescriptorTable>\n<ServiceName>" + scanMux.GetAttribute("name") + "</ServiceName>\n<TransportStreamID>" + tsid + "</TransportStreamID>\n<OriginalNetworkID>" + TVServiceThread.Number(scanMux, "onid") + "</OriginalNetworkID>\n");
			StringBuilder nit = new StringBuilder();
			foreach (XmlElement service in scanMux.SelectNodes("Service"))
			{
				long sid = TVServiceThread.Number(service, "sid"), type = TVServiceThread.Number(service, "type");
				if (atsc)
					xml.Append("<Channel><ProgramNumber>" + sid + "</ProgramNumber><ServiceType>" + (type == 2 || type == 10 ? 3 : type == 31 || type == 4132 ? 7 : 2) + "</ServiceType><ShortName>" + service.GetAttribute("name") + "</ShortName>");
				else
					xml.Append("<Service><ServiceID>" + sid + "</ServiceID><ServiceName>" + service.GetAttribute("name") + "</ServiceName><StreamType>" + type + "</StreamType><RunningStatus>" + (service.HasAttribute("running") ? service.GetAttribute("running") : "4") + "</RunningStatus>");
				xml.Append("<Encrypted>" + (service.GetAttribute("encrypted") == "1" ? 1 : 0) + "</Encrypted>");
				if (service.HasAttribute("lcn"))
				{
					xml.Append("<LCN>" + service.GetAttribute("lcn") + "</LCN>");
					nit.Append("<LCN TSID=\"" + tsid + "\" ServiceID=\"" + sid + "\">" + service.GetAttribute("lcn") + "</LCN>\n");
				}
				if (service.HasAttribute("major"))
					xml.Append("<Major>" + service.GetAttribute("major") + "</Major><Minor>" + service.GetAttribute("minor") + "</Minor>");
				xml.Append("<Streams>");
				foreach (XmlElement stream in service.SelectNodes("Stream"))
					xml.Append("<Stream><PID>" + stream.GetAttribute("pid") + "</PID><Type>" + stream.GetAttribute("type") + "</Type></Stream>");
				xml.Append("</Streams>" + (atsc ? "</Channel>\n" : "</Service>\n"));
			}
			if (atsc)
				xml.Append("</TerrestrialVirtualChannelTable>\n");
			else
				xml.Append("</ServiceDescriptorTable>\n<NetworkInformationTable TSID=\"" + tsid + "\">\n" + nit + "</NetworkInformationTable>\n");
			xml.Append("</ServiceInformation>\n");
			if (scanBand == "DVB-C")
				xml.Append("</DVBC>\n");
			return xml.ToString();
		}

		/// <summary>
		/// The quality of the mux the scan is tuned to, 0 when nothing is received.
		/// </summary>
		public int GetSignalQuality()
		{
			return scanMux == null || !ScanTuned() ? 0 : (int)TVServiceThread.Number(scanMux, "quality");
		}
	}
}
