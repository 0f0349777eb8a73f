/*
 * Maps a channel between this object and a group of related database rows: a services row, a
 * channels row, a suite membership row, an optional board link, and either an analog or a digital
 * detail row plus PID rows. Save and SaveChannels insert an unsaved channel (id 0) by writing the
 * service row first and reading back its generated id, then the channel row and the rest; for a
 * stored channel they update name, number, EPG source, enabled flag and service data.
 * GetAllChannels and its wrappers rebuild channels from one joined query, infer the source type
 * from the stored source name, then add analog details from a second query. Delete and DeleteList
 * remove each stored channel's rows, and the BSTR methods hand the number and name to native
 * callers. Every method takes its connection from DatabaseHelper and hands it back on the success
 * path.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;

namespace MivoLin.Core
{
	/// <summary>
	/// A channel with id 0 has not been stored yet. Save, SaveChannels, Delete and DeleteList all
	/// branch on that, and the insert paths set id only after the channel row is written.
	/// </summary>
	public class Channel : IChannel
	{
		/// <summary>
		/// Id of the privitiaChannels row; 0 until an insert reads back the generated identity.
		/// </summary>
		private int id;
		/// <summary>
		/// Id of the privitiaServices row. The PID, digital and analog rows point back to it
		/// through parent_id, and the channel row through service_id.
		/// </summary>
		private int serviceID;
		/// <summary>
		/// GetAllChannels sets this from the digital row's service_ID, or from the preferred number
		/// when no digital row was joined.
		/// </summary>
		private int sid;
		private int tsid;
		private int onid;
		private int country;
		private int broadcastSource;
		private int tunerFormat;
		private int videoFormat;
		private string description;
		private string preferredName;
		private string sourceType;
		private int serviceType;
		private int preferredNumber;
		private int preferredMinor;
		private int lcn;
		private bool encrypted;
		private bool useBlaster;
		private int frequency;
		/// <summary>
		/// Stored in and read from the freq_nominal column.
		/// </summary>
		private int offset;
		private int symbolRate;
		private int channelNumber;
		private int polarization;
		private int innerFEC;
		/// <summary>
		/// Written as satellite_source_id in the digital detail row and read back from it.
		/// </summary>
		private int lnbID;

		private int pilot;
		private int rollOff;
		private int modulation;
		private int audioInput;

		/// <summary>
		/// Board to link on the first Save(). Save(Board) and SaveChannels clear it once the board
		/// link row is inserted.
		/// </summary>
		private Board impliedMapping;

		/// <summary>
		/// These defaults are non-null because the insert code reads epgSource.Length and
		/// provider.Length. A null there throws, and the save ends in its catch.
		/// </summary>
		private string epgSource = "default";
		private string provider = "";
		private bool enabled = true;

		/// <summary>
		/// Stays null until PIDs or AddPID touches it. The insert paths write only what this list
		/// holds in memory.
		/// </summary>
		private List<PID> pids;
		public List<PID> PIDs 
		{
			get
			{
				// Loading runs at most once. The list is created before the query, so after a
				// failed load it stays empty and later calls don't retry.
				if (pids == null)
				{
					pids = new List<PID>();
					try
					{
						DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
						DbCommand cmd = cnn.CreateCommand();

						// PID rows hang off the service row, so they are matched on serviceID
						// rather than on the channel id. An unsaved channel (serviceID 0) normally
						// gets an empty list.
						cmd.CommandText = "select * from privitiaServicePids where parent_id=" + serviceID;

						DbDataReader reader = cmd.ExecuteReader();
						while (reader.Read())
						{
							int pid = reader.GetInt32(reader.GetOrdinal("pid"));
							int streamType = reader.GetInt32(reader.GetOrdinal("stream_type"));

							pids.Add(new PID(pid, streamType));
						}

						reader.Close();

						DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
					}
					catch (Exception ex)
					{
						Logger.Error("Unexpected error loading channel PIDs: " + ex.ToString());
					}
				}

				return pids;
			}
		}

		/// <summary>
		/// Creates the list on first use without reading the database. On a stored channel, calling
		/// this before PIDs means this object never loads the stored PIDs.
		/// </summary>
		public void AddPID(PID pid)
		{
			if (pids == null)
				pids = new List<PID>();

			pids.Add(pid);
		}
		
		public int ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		
		public Board ImpliedMapping
		{
			get
			{
				return impliedMapping;
			}
			set
			{
				impliedMapping = value;
			}
		}

		/// <summary>
		/// Backed by innerFEC and stored in the fec column of the digital row.
		/// </summary>
		public int FEC
		{
			get
			{
				return innerFEC;
			}
			set
			{
				innerFEC = value;
			}
		}
		
		public int LNBID
		{
			get
			{
				return lnbID;
			}
			set
			{
				lnbID = value;
			}
		}

		public int AudioInput
		{
			get
			{
				return audioInput;
			}
			set
			{
				audioInput = value;
			}
		}
	
		public int SID
		{
			get
			{
				return sid;
			}
			set
			{
				sid = value;
			}
		}

		public int TSID
		{
			get
			{
				return tsid;
			}
			set
			{
				tsid = value;
			}
		}

		public int ONID
		{
			get
			{
				return onid;
			}
			set
			{
				onid = value;
			}
		}

		public int PreferredNumber
		{
			get
			{
				return preferredNumber;
			}
			set
			{
				preferredNumber = value;
			}
		}

		public int PreferredMinor
		{
			get
			{
				return preferredMinor;
			}
			set
			{
				preferredMinor = value;
			}
		}

		/// <summary>
		/// Adds the minor number only when it is nonzero: 5 and 0 give "5", while 5 and 2 give
		/// "5.2".
		/// </summary>
		public string FormattedPreferredNumber
		{
			get
			{
				if (preferredMinor == 0)
					return preferredNumber.ToString();

				return preferredNumber.ToString() + "." + preferredMinor;
			}
		}

		public int LCN
		{
			get
			{
				return lcn;
			}
			set
			{
				lcn = value;
			}
		}

		public int ServiceType
		{
			get
			{
				return serviceType;
			}
			set
			{
				serviceType = value;
			}
		}

		/// <summary>
		/// Stored as freq_actual. GetAllChannels reads it as a double and truncates it to an int.
		/// </summary>
		public int Frequency
		{
			get
			{
				return frequency;
			}
			set
			{
				frequency = value;
			}
		}

		public int Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}

		public int SymbolRate
		{
			get
			{
				return symbolRate;
			}
			set
			{
				symbolRate = value;
			}
		}

		public int Polarization
		{
			get
			{
				return polarization;
			}
			set
			{
				polarization = value;
			}
		}

		public int Modulation
		{
			get
			{
				return modulation;
			}
			set
			{
				modulation = value;
			}
		}

		public int Pilot
		{
			get
			{
				return pilot;
			}
			set
			{
				pilot = value;
			}
		}

		public int RollOff
		{
			get
			{
				return rollOff;
			}
			set
			{
				rollOff = value;
			}
		}

		public int ChannelNumber
		{
			get
			{
				return channelNumber;
			}
			set
			{
				channelNumber = value;
			}
		}
		
		public string Provider
		{
			get
			{
				return provider;
			}
			set
			{
				provider = value;
			}
		}

		public string SourceType
		{
			get
			{
				return sourceType;
			}
			set
			{
				sourceType = value;
			}
		}

		public string EpgSource
		{
			get
			{
				return epgSource;
			}
			set
			{
				epgSource = value;
			}
		}

		public int Country
		{
			get
			{
				return country;
			}
			set
			{
				country = value;
			}
		}

		public int BroadcastSource
		{
			get
			{
				return broadcastSource;
			}
			set
			{
				broadcastSource = value;
			}
		}

		public int TunerFormat
		{
			get
			{
				return tunerFormat;
			}
			set
			{
				tunerFormat = value;
			}
		}

		public int VideoFormat
		{
			get
			{
				return videoFormat;
			}
			set
			{
				videoFormat = value;
			}
		}

		public string PreferredName
		{
			get
			{
				return preferredName;
			}
			set
			{
				preferredName = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public bool Encrypted
		{
			get
			{
				return encrypted;
			}
			set
			{
				encrypted = value;
			}
		}

		public bool UseBlaster
		{
			get
			{
				return useBlaster;
			}
			set
			{
				useBlaster = value;
			}
		}


		/// <summary>
		/// Does nothing for an unsaved channel (id 0). It removes PIDs and digital details by
		/// serviceID, suite and board links by id, and then the channel and service rows. No
		/// transaction is used and exceptions are only logged, so a failure partway leaves the
		/// earlier deletions in place.
		/// </summary>
		public void Delete()
		{
			try 
			{
				if (id != 0)
				{
					DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
					DbCommand cmd = cnn.CreateCommand();

					cmd.CommandText = "delete from privitiaServicePids where parent_id = " + serviceID;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaSuiteSet where channel_id = " + id;
					cmd.ExecuteNonQuery();

					// This sweep covers the whole table, not just this channel: it removes every
					// suite row whose channel id is missing from privitiaChannels.
					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaSuiteSet where channel_id not in (select id from privitiaChannels)";
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaServiceDigital where parent_id = " + serviceID;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaBoardChannels where channel_id = " + id;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaChannels where service_id = " + serviceID;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					cmd.CommandText = "delete from privitiaServices where id = " + serviceID;
					cmd.ExecuteNonQuery();
	
					DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
				}				
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error deleting channel: " + ex.ToString());
			}
		}

		/// <summary>
		/// A board link is passed only for an unsaved channel that has an implied mapping. Stored
		/// channels always go through Save(null).
		/// </summary>
		public void Save()
		{
			if (id == 0 && impliedMapping != null)
				Save(impliedMapping);
			else
				Save(null);
		}

		/// <summary>
		/// Inserts a board link only when a count query finds none, so repeated calls leave a
		/// single row. A failed insert is logged as an error, while other failures are logged only
		/// at debug level.
		/// </summary>
		public void CreateMapping(Board board)
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();
				
				// ExecuteScalar may return DBNull, which leaves the count at 0 and leads to an
				// insert.
				cmd.CommandText = "select count(*) from privitiaBoardChannels where channel_id=" + id + " and board_id=" + board.BoardID;
				object result = cmd.ExecuteScalar();
				int count = 0;
				if (!Convert.IsDBNull(result))
					count = Convert.ToInt32(result);

				cmd.Dispose();

				if (count == 0)
				{
					try
					{
						cmd = cnn.CreateCommand();
						cmd.CommandText = "insert into privitiaBoardChannels (board_id, channel_id) values (" + board.BoardID + ", " + id + ")";
						cmd.ExecuteNonQuery();
					}
					catch(Exception privitiaBdChException)
					{
						Logger.Error("Unexpected error saving privitiaBoardChannels relationship: " + privitiaBdChException.ToString());
					}
				}

				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Debug("Unexpected error creating channel mapping: " + ex.ToString());
			}
		}

		/// <summary>
		/// Returns true when at least one board link row exists for this id. Any exception is
		/// logged and yields false, the same answer as "no link".
		/// </summary>
		public bool HasMapping(Board board)
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();
				
				cmd.CommandText = "select count(*) from privitiaBoardChannels where board_id=" + board.BoardID + " and channel_id=" + id;
				object result = cmd.ExecuteScalar();
				int count = 0;
				if (!Convert.IsDBNull(result))
					count = Convert.ToInt32(result);

				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);

				if (count > 0)
					return true;
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving channel: " + ex.ToString());
			}

			return false;
		}

		/// <summary>
		/// For an unsaved channel, inserts the service row, channel row, suite 1 membership, an
		/// optional board link and an analog or digital detail row. For a stored channel, updates
		/// the suite flag, channel row and service row; board is ignored on that path. No
		/// transaction wraps these statements, so an exception partway leaves the rows already
		/// written and is only logged.
		/// </summary>
		public void Save(Board board)
		{
			// Channels whose id is above 100000 are never written; the method returns before
			// opening a connection.
			if (id > 100000)
				return;

			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				DbCommand cmd;

				if (id == 0)
				{
					// Only a zero preferred number is assigned automatically, as one above the
					// current maximum: a maximum of 12 gives 13. An empty table gives 1, or 0 for
					// a Composite source.
					if (preferredNumber == 0)
					{
						cmd = cnn.CreateCommand();
						cmd.CommandText = "select max(preferred_number) from privitiaChannels";
						object maxResult = cmd.ExecuteScalar();
						preferredNumber = 1;
                        if (sourceType == "Composite") preferredNumber = 0;
						if (!Convert.IsDBNull(maxResult))
							preferredNumber = Convert.ToInt32(maxResult) + 1;

						cmd.Dispose();
					}

					cmd = cnn.CreateCommand();
					// auxiliary_data gets serviceType as text. GetAllChannels parses it back into
					// ServiceType.
					cmd.CommandText = "insert into privitiaServices (source_friendly_name, service_type, freq_actual, freq_nominal, country, channel, auxiliary_data, last_used) values (?, ?, ?, ?, ?, ?, '" + serviceType + "', ?)";
					cmd.Parameters.Add(helper.GetDatabaseParameter("@source_friendly_name", System.Data.DbType.String));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@service_type", System.Data.DbType.String));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@freq_actual", System.Data.DbType.Int32));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@freq_nominal", System.Data.DbType.Int32));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@country", System.Data.DbType.Int32));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@channel", System.Data.DbType.Int32));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));

					DateTime now = System.DateTime.Now;
					// source_friendly_name is the source type plus " Source", for example "DVB-T
					// Source". GetAllChannels recovers the source type from it by substring.
					cmd.Parameters[0].Value = sourceType + " Source";
					cmd.Parameters[0].DbType = System.Data.DbType.String;
					cmd.Parameters[1].Value = sourceType ?? "";
					cmd.Parameters[1].DbType = System.Data.DbType.String;
					cmd.Parameters[2].Value = frequency;
					cmd.Parameters[2].DbType = System.Data.DbType.Int32;
					cmd.Parameters[3].Value = offset;
					cmd.Parameters[3].DbType = System.Data.DbType.Int32;
					cmd.Parameters[4].Value = country;
					cmd.Parameters[4].DbType = System.Data.DbType.Int32;
					cmd.Parameters[5].Value = channelNumber;
					cmd.Parameters[5].DbType = System.Data.DbType.Int32;
					// last_used keeps whole seconds only, so 12:30:45.678 is stored as 12:30:45.
					// The same trimmed value is used for every row this save writes.
					cmd.Parameters[6].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
					cmd.Parameters[6].DbType = System.Data.DbType.DateTime;
					cmd.ExecuteNonQuery();

					DbCommand idCmd = cnn.CreateCommand();
					// @@identity returns the last identity generated on this connection. It must
					// run straight after the service insert, and again after the channel insert,
					// before any other insert; idCmd is reused for both reads.
					idCmd.CommandText = "select @@identity";
					object result = idCmd.ExecuteScalar();
					serviceID = Convert.ToInt32(result);

					// Becomes the channel's description column. For example, an encrypted ATSC
					// channel named News gets "ATSC Source News (encrypted)". DLNA channels store
					// their own description instead.
					string extraInfo = sourceType + " Source " + preferredName;
					if (encrypted)
						extraInfo += " (encrypted)";

					if (sourceType == "DLNA")
						extraInfo = description;

					cmd = cnn.CreateCommand();
					cmd.CommandText = "insert into privitiaChannels (service_id, preferred_name, preferred_number, preferred_minor, description, channel_type, epg_source, last_used) values (" + serviceID + ", ?, " + preferredNumber + ", " + preferredMinor + ", ?, 'TV', ?, ?)";
					cmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_name", System.Data.DbType.String));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@description", System.Data.DbType.String));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@epg_source", System.Data.DbType.String));

					cmd.Parameters[0].Value = preferredName;
					cmd.Parameters[0].DbType = System.Data.DbType.String;
					// Sizes come from the string lengths, so a null preferredName or epgSource, or
					// a null description on a DLNA channel, throws here after the service row
					// already exists.
					cmd.Parameters[0].Size = preferredName.Length;
					cmd.Parameters[1].Value = extraInfo;
					cmd.Parameters[1].DbType = System.Data.DbType.String;
					cmd.Parameters[1].Size = extraInfo.Length;
					cmd.Parameters[2].Value = epgSource;
					cmd.Parameters[2].DbType = System.Data.DbType.String;
					cmd.Parameters[2].Size = epgSource.Length;
					cmd.Parameters[3].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
					cmd.Parameters[3].DbType = System.Data.DbType.DateTime;
					cmd.ExecuteNonQuery();

					result = idCmd.ExecuteScalar();
					// The second identity read gives the channel id. From here on the object
					// counts as stored, even if a later step fails.
					id = Convert.ToInt32(result);

					cmd = cnn.CreateCommand();
					// Every new channel joins suite 1. GetAllChannels inner-joins privitiaSuiteSet,
					// so a channel without this row would never load.
					cmd.CommandText = "insert into privitiaSuiteSet (suite_id, channel_id) values (1, " + id + ")";
					cmd.ExecuteNonQuery();

					// A failed board link is logged without stopping the save. impliedMapping is
					// cleared only when the insert succeeds.
					if (board != null)
					{
						try
						{
							cmd = cnn.CreateCommand();
							cmd.CommandText = "insert into privitiaBoardChannels (board_id, channel_id) values (" + board.BoardID + ", " + id + ")";
							cmd.ExecuteNonQuery();
							impliedMapping = null;
						}
						catch(Exception privitiaBdCsException)
						{
							Logger.Error("Unexpected error saving privitiaBoardChannels relationship: " + privitiaBdCsException.ToString());
						}
					}

					// Analog (exact match) and the S-Video, Composite, Component and HDMI prefixes
					// get an analog detail row. Every other source type, including FM and DLNA,
					// gets a digital row plus PIDs. StartsWith needs a non-null sourceType; a null
					// one throws here and the save ends in the catch.
					if (sourceType == "Analog" || sourceType.StartsWith("S-Video") || sourceType.StartsWith("Composite") || sourceType.StartsWith("Component") || sourceType.StartsWith("HDMI"))
					{
						cmd = cnn.CreateCommand();
						// privitiaServiceAnalogue ids are assigned here as max+1 rather than read
						// back after the insert. Example: a maximum of 7 gives 8, and an empty
						// table gives 1.
						cmd.CommandText = "select max(id) from privitiaServiceAnalogue";
						result = cmd.ExecuteScalar();
						int nextID = 1;
						if (!Convert.IsDBNull(result))
							nextID = Convert.ToInt32(result) + 1;

						idCmd.Dispose();

						// With the blaster on, the video_format column holds the preferred number
						// instead of the video format, and use_blaster is written as 1; otherwise
						// it is 0.
						int videoSource = videoFormat;
						if (useBlaster) videoSource = preferredNumber;

						int blaster = 0;
						if (useBlaster) blaster = 1;

						cmd = cnn.CreateCommand();
						cmd.CommandText = "insert into privitiaServiceAnalogue (id, parent_id, broadcast_source, video_format, tuner_format, use_blaster, audio_input, last_used) values (" + nextID + ", " + serviceID + ", " + broadcastSource + ", " + videoSource + ", " + tunerFormat + ", " + blaster + ", " + audioInput + ", ?)";
						cmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));

						cmd.Parameters[0].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
						cmd.Parameters[0].DbType = System.Data.DbType.DateTime;
						cmd.ExecuteNonQuery();
					}
					else if (sourceType != "Analog")
					{
						cmd = cnn.CreateCommand();
						// The tuning fields are concatenated into the SQL, while provider,
						// polarization and last_used go in as parameters. spectral_inversion is
						// always '0'.
						cmd.CommandText = "insert into privitiaServiceDigital (parent_id, service_id, transport_id, orig_network_id, satellite_source_id, spectral_inversion, provider, symbol_rate, signal_polarization, fec, modulation, roll_off, pilot, last_used) values (" + serviceID + ", " + sid + ", " + tsid + ", " + onid + ", " + lnbID + ", '0', ?, " + symbolRate + ", ?, " + innerFEC + ", " + modulation + ", " + rollOff + ", " + pilot + ", ?)";

						cmd.Parameters.Add(helper.GetDatabaseParameter("@provider", System.Data.DbType.String));
						cmd.Parameters.Add(helper.GetDatabaseParameter("@polarization", System.Data.DbType.Byte));
						cmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));
						cmd.Parameters[0].DbType = System.Data.DbType.String;
						cmd.Parameters[0].Value = provider;
						cmd.Parameters[0].Size = provider.Length;
						cmd.Parameters[1].Value = polarization;
						cmd.Parameters[1].DbType = System.Data.DbType.Byte;
						cmd.Parameters[2].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
						cmd.Parameters[2].DbType = System.Data.DbType.DateTime;
						cmd.ExecuteNonQuery();

						// Now create the PIDS
						cmd = cnn.CreateCommand();
						cmd.CommandText = "insert into privitiaServicePids (parent_id, pid, stream_type) values (?,?,?)";
						cmd.Parameters.Add(helper.GetDatabaseParameter("@parent_id", System.Data.DbType.Int16));
						cmd.Parameters.Add(helper.GetDatabaseParameter("@pid", System.Data.DbType.Int16));
						cmd.Parameters.Add(helper.GetDatabaseParameter("@stream_type", System.Data.DbType.Int16));

						// Writes only PIDs already in the in-memory list. If nothing ever loaded
						// or added PIDs, no PID rows are created.
						if(pids!=null) foreach (PID pidInfo in pids)
						{
							cmd.Parameters[0].Value = serviceID;
							cmd.Parameters[0].DbType = System.Data.DbType.Int16;
							cmd.Parameters[1].Value = pidInfo.pid;
							cmd.Parameters[1].DbType = System.Data.DbType.Int16;
							cmd.Parameters[2].Value = pidInfo.streamType;
							cmd.Parameters[2].DbType = System.Data.DbType.Int16;

							cmd.ExecuteNonQuery();
						}
					}
				}
				else
				{
					// The enabled flag is concatenated as a .NET bool, so the SQL reads
					// enabled_flag=True or enabled_flag=False. Only the suite 1 row for this
					// channel changes.
					cmd = cnn.CreateCommand();
					cmd.CommandText = "update privitiaSuiteSet set enabled_flag=" + enabled + " where suite_id = 1 and channel_id = " + id;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					// preferred_minor and description are left as stored; SaveChannels also writes
					// the minor number.
					cmd.CommandText = "update privitiaChannels set preferred_number=" + preferredNumber + ", preferred_name=?, epg_source=? where id = " + id;
					cmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_name", System.Data.DbType.String));
					cmd.Parameters.Add(helper.GetDatabaseParameter("@epg_source", System.Data.DbType.String));
					cmd.Parameters[0].Value = preferredName;
					cmd.Parameters[0].DbType = System.Data.DbType.String;
					cmd.Parameters[1].Value = epgSource;
					cmd.Parameters[1].DbType = System.Data.DbType.String;
					cmd.ExecuteNonQuery();

					cmd = cnn.CreateCommand();
					// Writes serviceType back as text into auxiliary_data, and frequency and
					// offset into freq_actual and freq_nominal.
					cmd.CommandText = "update privitiaServices set auxiliary_data='" + serviceType + "', freq_actual=" + frequency + ", freq_nominal=" + offset + " where id = " + serviceID;
					cmd.ExecuteNonQuery();

					if (sourceType == "FM")
					{
						cmd = cnn.CreateCommand();
						cmd.CommandText = "update privitiaServices set freq_actual=" + frequency + " where id = " + serviceID;
						cmd.ExecuteNonQuery();
					}
				}

				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving channel: " + ex.ToString());
			}
		}

		/// <summary>
		/// Batch form of Save(Board) for a list, built on one set of reusable commands. New
		/// channels are numbered upward from one past the stored maximum, in list order; a channel
		/// that already has a nonzero preferred number keeps it and doesn't advance the counter.
		/// For example, with a maximum of 12 and three new channels at 0, they get 13, 14 and 15.
		/// Unlike Save, it has no id above 100000 check and adds no " (encrypted)" suffix.
		/// </summary>
		public static void SaveChannels(Board board, List<Channel> channels)
		{
			DbConnection cnn = null;
			DbTransaction transaction = null;
			// Records every channel given an id in this call, so the catch can reset those ids to
			// 0 after the rollback.
			List<Channel> inserted = new List<Channel>();
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				cnn = helper.GetDatabaseConnection();
				// All inserts and updates for the list share one transaction. On an exception,
				// it is rolled back, the new channels lose their ids and the error is logged.
				transaction = cnn.BeginTransaction();

				DbCommand svcCmd = cnn.CreateCommand();
				svcCmd.Transaction = transaction;

				svcCmd.CommandText = "insert into privitiaServices (source_friendly_name, service_type, freq_actual, freq_nominal, country, channel, auxiliary_data, last_used) values (?, ?, ?, ?, ?, ?, ?, ?)";
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@source_type", System.Data.DbType.String));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@service_type", System.Data.DbType.String));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@freq_actual", System.Data.DbType.Int32));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@freq_nominal", System.Data.DbType.Int32));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@country", System.Data.DbType.Int32));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@channel", System.Data.DbType.Int32));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@auxiliary_data", System.Data.DbType.Int32));
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));

				DbCommand chCmd = cnn.CreateCommand();
				chCmd.Transaction = transaction;
				chCmd.CommandText = "insert into privitiaChannels (service_id, preferred_name, preferred_number, preferred_minor, description, channel_type, epg_source, last_used) values (?, ?, ?, ?, ?, 'TV', ?, ?)";
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@service_id", System.Data.DbType.Int32));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_name", System.Data.DbType.String));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_number", System.Data.DbType.Int32));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_minor", System.Data.DbType.Int32));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@description", System.Data.DbType.String));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@epg_source", System.Data.DbType.String));

				DbCommand boardCmd = cnn.CreateCommand();
				boardCmd.Transaction = transaction;
				boardCmd.CommandText = "insert into privitiaBoardChannels (board_id, channel_id) values (?,?)";
				boardCmd.Parameters.Add(helper.GetDatabaseParameter("@board_id", System.Data.DbType.Int32));
				boardCmd.Parameters.Add(helper.GetDatabaseParameter("@channel_id", System.Data.DbType.Int32));

				DbCommand suiteCmd = cnn.CreateCommand();
				suiteCmd.Transaction = transaction;
				suiteCmd.CommandText = "insert into privitiaSuiteSet (suite_id, channel_id) values (1, ?)";
				suiteCmd.Parameters.Add(helper.GetDatabaseParameter("@channel_id", System.Data.DbType.Int32));

				DbCommand infoCmd = cnn.CreateCommand();
				infoCmd.Transaction = transaction;
				infoCmd.CommandText = "select max(preferred_number) from privitiaChannels";
				// Read once before the loop. After this, numbers come from the local counter, not
				// from the database.
				object result = infoCmd.ExecuteScalar();
				int startingPreferredNumber = 1;
				if (!Convert.IsDBNull(result))
					startingPreferredNumber = Convert.ToInt32(result) + 1;

				DbCommand idCmd = cnn.CreateCommand();
				idCmd.Transaction = transaction;
				idCmd.CommandText = "select @@identity";

				foreach (Channel channel in channels)
				{
					if (channel.id == 0)
					{
						if (channel.preferredNumber == 0)
						{
							channel.preferredNumber = 1;
                            // As in Save, a Composite channel takes 0 only while no channel is
                            // stored; the counter then goes on from 1.
                            if (channel.sourceType == "Composite" && Convert.IsDBNull(infoCmd.ExecuteScalar())) startingPreferredNumber = 0;

							// The counter moves on after each auto-numbered channel, so new
							// channels in one call never share an assigned number.
							channel.preferredNumber = startingPreferredNumber;
							startingPreferredNumber++;
						}

						DateTime now = System.DateTime.Now;
						svcCmd.Parameters[0].Value = channel.sourceType + " Source";
						svcCmd.Parameters[0].DbType = System.Data.DbType.String;
						svcCmd.Parameters[1].Value = channel.sourceType;
						svcCmd.Parameters[1].DbType = System.Data.DbType.String;
						svcCmd.Parameters[2].Value = channel.frequency;
						svcCmd.Parameters[2].DbType = System.Data.DbType.Int32;
						svcCmd.Parameters[3].Value = channel.offset;
						svcCmd.Parameters[3].DbType = System.Data.DbType.Int32;
						svcCmd.Parameters[4].Value = channel.country;
						svcCmd.Parameters[4].DbType = System.Data.DbType.Int32;
						svcCmd.Parameters[5].Value = channel.channelNumber;
						svcCmd.Parameters[5].DbType = System.Data.DbType.Int32;
						// serviceType is passed as a string, matching the text that Save stores in
						// auxiliary_data.
						svcCmd.Parameters[6].Value = channel.serviceType.ToString();
						svcCmd.Parameters[6].DbType = System.Data.DbType.String;
						svcCmd.Parameters[7].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
						svcCmd.Parameters[7].DbType = System.Data.DbType.DateTime;
						
						svcCmd.ExecuteNonQuery();

						// Runs inside the same transaction right after the insert, so the identity
						// belongs to the service row just written.
						result = idCmd.ExecuteScalar();
						channel.serviceID = Convert.ToInt32(result);

						string extraInfo = channel.sourceType + " Source " + channel.preferredName;
						if (channel.sourceType == "DLNA")
							extraInfo = channel.description;

						chCmd.CommandText = "insert into privitiaChannels (service_id, preferred_name, preferred_number, preferred_minor, description, channel_type, epg_source, last_used) values (?, ?, ?, ?, ?, 'TV', ?, ?)";
						chCmd.Parameters[0].Value = channel.serviceID;
						chCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						chCmd.Parameters[1].Value = channel.preferredName;
						chCmd.Parameters[1].DbType = System.Data.DbType.String;
						chCmd.Parameters[1].Size = channel.preferredName.Length;
						chCmd.Parameters[2].Value = channel.preferredNumber;
						chCmd.Parameters[2].DbType = System.Data.DbType.Int32;
						chCmd.Parameters[3].Value = channel.preferredMinor;
						chCmd.Parameters[3].DbType = System.Data.DbType.Int32;
						chCmd.Parameters[4].Value = extraInfo;
						chCmd.Parameters[4].DbType = System.Data.DbType.String;
						chCmd.Parameters[4].Size = extraInfo.Length;
						chCmd.Parameters[5].Value = channel.epgSource;
						chCmd.Parameters[5].DbType = System.Data.DbType.String;
						chCmd.Parameters[5].Size = channel.epgSource.Length;
						chCmd.Parameters[6].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
						chCmd.Parameters[6].DbType = System.Data.DbType.DateTime;
						chCmd.ExecuteNonQuery();

						result = idCmd.ExecuteScalar();
						channel.id = Convert.ToInt32(result);
						// The channel is recorded right after it gets its id, so a failure later
						// in its own inserts still resets that id in the catch.
						inserted.Add(channel);

						suiteCmd.Parameters[0].Value = channel.id;
						suiteCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						suiteCmd.ExecuteNonQuery();

						// A failed board link is logged and the loop goes on with this channel's
						// remaining rows.
						if (board != null)
						{
							try
							{
								boardCmd.Parameters[0].Value = board.BoardID;
								boardCmd.Parameters[0].DbType = System.Data.DbType.Int32;
								boardCmd.Parameters[1].Value = channel.id;
								boardCmd.Parameters[1].DbType = System.Data.DbType.Int32;
								boardCmd.ExecuteNonQuery();
								channel.impliedMapping = null;
							}
							catch(Exception privitiaBCsException)
							{
								Logger.Error("Unexpected error saving privitiaBoardChannels relationship: " + privitiaBCsException.ToString());
							}
						}

						// Same classification as Save. Analog-style sources get an analog row
						// whose id is max(id)+1, read inside the transaction; all others get a
						// digital row and PIDs.
						if (channel.sourceType == "Analog" || channel.sourceType.StartsWith("S-Video") || channel.sourceType.StartsWith("Composite") || channel.sourceType.StartsWith("Component") || channel.sourceType.StartsWith("HDMI"))
						{
							DbCommand cmd = cnn.CreateCommand();
							cmd.Transaction = transaction;
							cmd.CommandText = "select max(id) from privitiaServiceAnalogue";
							result = cmd.ExecuteScalar();
							int nextID = 1;
							if (!Convert.IsDBNull(result))
								nextID = Convert.ToInt32(result) + 1;

							cmd.Dispose();

							int videoSource = channel.videoFormat;
							if (channel.useBlaster) videoSource = channel.preferredNumber;

							int blaster = 0;
							if (channel.useBlaster) blaster = 1;

							cmd = cnn.CreateCommand();
							cmd.Transaction = transaction;
							cmd.CommandText = "insert into privitiaServiceAnalogue (id, parent_id, broadcast_source, video_format, tuner_format, use_blaster, audio_input, last_used) values (" + nextID + ", " + channel.serviceID + ", " + channel.broadcastSource + ", " + videoSource + ", " + channel.tunerFormat + ", " + blaster + ", " + channel.audioInput + ", ?)";
							cmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));

							cmd.Parameters[0].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
							cmd.Parameters[0].DbType = System.Data.DbType.DateTime;
							cmd.ExecuteNonQuery();
						}
						else if (channel.sourceType != "Analog")
						{
							DbCommand dvbcmd = cnn.CreateCommand();
							dvbcmd.Transaction = transaction;
							dvbcmd.CommandText = "insert into privitiaServiceDigital (parent_id, service_id, transport_id, orig_network_id, satellite_source_id, spectral_inversion, provider, symbol_rate, signal_polarization, fec, modulation, roll_off, pilot, last_used) values (" + channel.serviceID + ", " + channel.SID + ", " + channel.TSID + ", " + channel.ONID + ", " + channel.lnbID + ", '0', ?, " + channel.symbolRate + ", ?, " + channel.innerFEC + ", " + channel.modulation + ", " + channel.rollOff + ", " + channel.pilot + ", ?)";

							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@provider", System.Data.DbType.String));
							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@polarization", System.Data.DbType.Byte));
							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@last_used", System.Data.DbType.DateTime));
							dvbcmd.Parameters[0].DbType = System.Data.DbType.String;
							dvbcmd.Parameters[0].Value = channel.provider;
							dvbcmd.Parameters[0].Size = channel.provider.Length;
							dvbcmd.Parameters[1].Value = channel.polarization;
							dvbcmd.Parameters[1].DbType = System.Data.DbType.Byte;
							dvbcmd.Parameters[2].Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
							dvbcmd.Parameters[2].DbType = System.Data.DbType.DateTime;
							dvbcmd.ExecuteNonQuery();

							// Now create the PIDS
							dvbcmd = cnn.CreateCommand();
							dvbcmd.Transaction = transaction;
							dvbcmd.CommandText = "insert into privitiaServicePids (parent_id, pid, stream_type) values (?,?,?)";
							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@parent_id", System.Data.DbType.Int16));
							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@pid", System.Data.DbType.Int16));
							dvbcmd.Parameters.Add(helper.GetDatabaseParameter("@stream_type", System.Data.DbType.Int16));
							// Unlike Save, DbType is left as set when the parameters were created,
							// and only the values change for each PID.
							if (channel.pids != null) foreach (PID pidInfo in channel.pids)
							{
								dvbcmd.Parameters[0].Value = channel.serviceID;
								dvbcmd.Parameters[1].Value = pidInfo.pid;
								dvbcmd.Parameters[2].Value = pidInfo.streamType;
								dvbcmd.ExecuteNonQuery();
							}
						}
					}
					else
					{
						// Update path for a stored channel. Unlike Save, this also writes
						// preferred_minor. freq_nominal is always updated, but freq_actual only
						// for FM sources.
						DbCommand anotherCmd = cnn.CreateCommand();
						anotherCmd.Transaction = transaction;
						anotherCmd.CommandText = "update privitiaSuiteSet set enabled_flag=" + channel.enabled + " where suite_id = 1 and channel_id = " + channel.id;
						anotherCmd.ExecuteNonQuery();

						anotherCmd = cnn.CreateCommand();
						anotherCmd.Transaction = transaction;
						anotherCmd.CommandText = "update privitiaChannels set preferred_number=" + channel.preferredNumber + ", preferred_minor=" + channel.preferredMinor + ", preferred_name=?, epg_source=? where id = " + channel.id;
						anotherCmd.Parameters.Add(helper.GetDatabaseParameter("@preferred_name", System.Data.DbType.String));
						anotherCmd.Parameters.Add(helper.GetDatabaseParameter("@epg_source", System.Data.DbType.String));
						anotherCmd.Parameters[0].Value = channel.preferredName;
						anotherCmd.Parameters[0].DbType = System.Data.DbType.String;
						anotherCmd.Parameters[1].Value = channel.epgSource;
						anotherCmd.Parameters[1].DbType = System.Data.DbType.String;
						anotherCmd.ExecuteNonQuery();

						anotherCmd = cnn.CreateCommand();
						anotherCmd.Transaction = transaction;
						anotherCmd.CommandText = "update privitiaServices set auxiliary_data='" + channel.serviceType + "', freq_nominal=" + channel.offset + " where id = " + channel.serviceID;
						anotherCmd.ExecuteNonQuery();

						if (channel.sourceType == "FM")
						{
							anotherCmd = cnn.CreateCommand();
							anotherCmd.Transaction = transaction;
							anotherCmd.CommandText = "update privitiaServices set freq_actual=" + channel.frequency + " where id = " + channel.serviceID;
							anotherCmd.ExecuteNonQuery();
						}
					}
				}

				// The connection is handed back only after a successful commit; the catch hands it
				// back on failure.
				transaction.Commit();

				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving channel: " + ex.ToString());
				// After the rollback only id is reset. serviceID and preferredNumber values
				// assigned during the failed attempt stay on the channel objects.
				if (transaction != null) transaction.Rollback();
				foreach (Channel channel in inserted) channel.id = 0;
				if (cnn != null) DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
		}

		/// <summary>
		/// Finds a channel in suite 1 by its privitiaChannels id. Returns null when nothing matches
		/// or loading fails, since GetAllChannels then returns an empty list.
		/// </summary>
		public static Channel GetChannelByOID(int oid)
		{
			List<Channel> channels = GetAllChannels("c.id=" + oid + " ", false, null);
			if (channels.Count > 0)
				return channels[0];

			return null;
		}

		/// <summary>
		/// Same lookup by preferred number. When several channels share that number, the one with
		/// the lowest preferred_minor comes first because of the query's ordering.
		/// </summary>
		public static Channel GetChannelByPreferenceNumber(int preferenceNumber)
		{
			List<Channel> channels = GetAllChannels("c.preferred_number=" + preferenceNumber + " ", false, null);
			if (channels.Count > 0)
				return channels[0];

			return null;
		}

		/// <summary>
		/// Returns every channel in suite 1, enabled or not.
		/// </summary>
		public static List<Channel> GetAllChannels()
		{
			return GetAllChannels(false);
		}

		public static List<Channel> GetAllChannels(bool enabledOnly)
		{
			return GetAllChannels(enabledOnly, null);
		}

		public static List<Channel> GetAllChannels(bool enabledOnly, ChannelSuite channelSuite)
		{
			return GetAllChannels("", enabledOnly, channelSuite);
		}

		/// <summary>
		/// Builds a filter, runs one joined query ordered by preferred number and minor, and
		/// creates a Channel from each row. A second query then adds analog details to channels
		/// without a digital row. Errors go to the console and the log, and any channels read
		/// before the error are still returned.
		/// </summary>
		private static List<Channel> GetAllChannels(string extraClause, bool enabledOnly, ChannelSuite channelSuite)
		{
			List<Channel> channelList = new List<Channel>();
			// Set only when the registry value PRIVITIA.xcodeprofile is present and non-empty. It
			// changes only how DLNA channels are loaded below.
			bool DLNAHackEnabled = false;
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", false);
			// A missing key or a missing value both give "".
			string profile = key == null ? "" : (string)key.GetValue("PRIVITIA.xcodeprofile", "");
			if (profile != "")
			{
				DLNAHackEnabled = true;
			}
			if (key != null) key.Close();

			try
			{
				// Check for extend channels
				if (channelSuite != null && channelSuite.ID == -2)
				{
					// Suite id -2 is answered entirely by ExtendClient, and none of the database
					// work below runs.
					return ExtendClient.GetAllChannels(channelSuite);
				}

				// Suite 1 is the default. A null suite or suite id -1 keeps it.
				string whereClause = "suite_id = 1 ";
				
				if (channelSuite != null && channelSuite.ID != -1)
					whereClause = "suite_id = " + channelSuite.ID + " ";

				if (enabledOnly)
					whereClause += " and enabled_flag = true ";

				// For suites above 1 with enabledOnly, a channel must be enabled both in the
				// requested suite and in suite 1. Suite 3, for example, gives "suite_id = 3  and
				// enabled_flag = true  and exists (... su2.suite_id = 1 ...)".
				if (channelSuite != null && channelSuite.ID > 1)
				{
					if (enabledOnly)
						whereClause += " and exists (select * from privitiaSuiteSet su2 where su2.suite_id = 1 and su2.channel_id = c.id and enabled_flag = true) ";
				}
				
				// extraClause is appended as given. The GetChannelBy methods pass a condition on
				// the c alias.
				if (extraClause != "")
					whereClause += " and " + extraClause + " ";

				DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();

				// The inner join drops channels that have no suite row; the left joins keep
				// channels that have no service row or no digital row.
				string sql = "select c.*, d.*, s.*, su.enabled_flag from ((privitiaChannels c " +
					"    inner join privitiaSuiteSet su on c.id = su.channel_id) " +
					"    left join privitiaServices s on s.id = c.service_id) " +
					"    left join privitiaServiceDigital d on d.parent_id = c.service_id where " +
					"    " + whereClause;
				sql += " order by preferred_number, preferred_minor";

				cmd.CommandText = sql;

				// Keyed by service id for each channel loaded without a digital row. The second
				// query fills in these channels.
				Dictionary<int, Channel> analogChannelLookup = new Dictionary<int, Channel>();
				DbDataReader reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					Channel channel = new Channel();

					// Both privitiaChannels and privitiaServiceDigital have a service_ID column,
					// so those reads use table-qualified names.
					channel.id = reader.GetInt32(reader.GetOrdinal("c.id"));
					channel.serviceID = reader.GetInt32(reader.GetOrdinal("c.service_ID"));
					channel.preferredName = reader.GetString(reader.GetOrdinal("preferred_name"));
					channel.description = reader.GetString(reader.GetOrdinal("description"));
					// provider is optional: a missing column or a null value keeps the "" default.
					try
					{
						int providerPosition = reader.GetOrdinal("provider");
						if (!reader.IsDBNull(providerPosition))
							channel.provider = reader.GetString(providerPosition);
					}
					catch (Exception) { }
					channel.preferredNumber = reader.GetInt32(reader.GetOrdinal("preferred_number"));
					// A null preferred_minor keeps the field at 0.
					int prefMinorPosition = reader.GetOrdinal("preferred_minor");
					if (!reader.IsDBNull(prefMinorPosition))
						channel.preferredMinor = reader.GetInt32(reader.GetOrdinal("preferred_minor"));
					channel.enabled = reader.GetBoolean(reader.GetOrdinal("enabled_flag"));
					channel.channelNumber = reader.GetInt16(reader.GetOrdinal("channel"));
					try
					{
						// Any failure reading epg_source keeps the "default" value.
						channel.epgSource = reader.GetString(reader.GetOrdinal("epg_source"));
					}
					catch (Exception) { }

					try
					{
						// auxiliary_data holds the service type as text. An unparsable or missing
						// value leaves ServiceType at 0.
						channel.serviceType = Int32.Parse(reader.GetString(reader.GetOrdinal("auxiliary_data")), NumberFormatInfo.InvariantInfo);
					}
					catch (Exception) { }

					// A non-null digital service_ID means a privitiaServiceDigital row was joined;
					// only then are the tuning fields read.
					if(!reader.IsDBNull(reader.GetOrdinal("d.service_ID")))
					{
						// The frequency columns are read as doubles and truncated toward zero, so
						// 573.9 becomes 573.
						channel.frequency = (int) reader.GetDouble(reader.GetOrdinal("freq_actual"));
						channel.offset = (int) reader.GetDouble(reader.GetOrdinal("freq_nominal"));

						channel.SID = reader.GetInt32(reader.GetOrdinal("d.service_ID"));
						channel.TSID = reader.GetInt32(reader.GetOrdinal("transport_id"));
						channel.ONID = reader.GetInt32(reader.GetOrdinal("orig_network_id"));
						channel.symbolRate = reader.GetInt32(reader.GetOrdinal("symbol_rate"));
						channel.polarization = reader.GetByte(reader.GetOrdinal("signal_polarization"));
						channel.lnbID = reader.GetInt32(reader.GetOrdinal("satellite_source_id"));
						channel.FEC = reader.GetInt16(reader.GetOrdinal("fec"));
						channel.modulation = reader.GetInt16(reader.GetOrdinal("modulation"));
						channel.rollOff = reader.GetInt32(reader.GetOrdinal("roll_off"));
						channel.pilot = reader.GetInt32(reader.GetOrdinal("pilot"));
					}
					else
					{
						// Channels without a digital row get only frequency and SID here; their
						// analog fields come from the second query.
						analogChannelLookup[channel.serviceID] = channel;
						channel.frequency = (int) reader.GetDouble(reader.GetOrdinal("freq_actual"));
						channel.SID = channel.preferredNumber;
					}


					// The checks run in this order and the first match wins, which is why
					// "ATSC-MH" must come before "ATSC". For example, "Clear QAM Source" yields
					// "Clear QAM" and "ATSC-MH Source" yields "ATSC-MH". A name that matches none
					// of them leaves sourceType null.
					string srcName = reader.GetString(reader.GetOrdinal("source_friendly_name"));
					if (srcName.Contains("Analog"))
						channel.sourceType = "Analog";
					else if (srcName.Contains("S-Video"))
						channel.sourceType = "S-Video";
					else if (srcName.Contains("Composite"))
						channel.sourceType = "Composite";
					else if (srcName.Contains("Component"))
						channel.sourceType = "Component";
					else if (srcName.Contains("HDMI"))
						channel.sourceType = "HDMI";
					else if (srcName.Contains("QAM"))
						channel.sourceType = "Clear QAM";
					else if (srcName.Contains("DCR"))
						channel.sourceType = "DCR";
					else if (srcName.Contains("DVB-S"))
						channel.sourceType = "DVB-S";
					else if (srcName.Contains("DVB-C"))
						channel.sourceType = "DVB-C";
					else if (srcName.Contains("DVB-T"))
						channel.sourceType = "DVB-T";
					else if (srcName.Contains("ATSC-MH"))
						channel.sourceType = "ATSC-MH";
					else if (srcName.Contains("ATSC"))
						channel.sourceType = "ATSC";
					else if (srcName.Contains("FM"))
						channel.sourceType = "FM";
					else if (srcName.Contains("DLNA"))
					{
						channel.sourceType = "DLNA";
						if (DLNAHackEnabled)
						{
                            // When the registry profile is set, DLNA channels get this fixed
                            // service type in place of the one parsed from auxiliary_data.
                            channel.serviceType = 4121;
						}
					}


					channelList.Add(channel);
				}
				reader.Close();

				// Reads the whole analog table and matches rows in memory by parent_id. Rows for
				// services without a loaded channel are skipped.
				sql = "select * from privitiaServiceAnalogue";
				cmd.CommandText = sql;

				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					Int16 serviceID = reader.GetInt16(reader.GetOrdinal("parent_id"));
					if (analogChannelLookup.ContainsKey(serviceID))
					{
						analogChannelLookup[serviceID].AudioInput = reader.GetInt16(reader.GetOrdinal("audio_input"));
						analogChannelLookup[serviceID].BroadcastSource = reader.GetInt16(reader.GetOrdinal("broadcast_source"));
						analogChannelLookup[serviceID].VideoFormat = reader.GetInt16(reader.GetOrdinal("video_format"));
					}
				}
				reader.Close();

				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Unexpected error loading channels: " + ex.ToString());
				Logger.Error("Unexpected error loading channels: " + ex.ToString());
			}

			return channelList;
		}

		/// <summary>
		/// Deletes each stored channel in the list (id nonzero) using prepared commands: PIDs,
		/// digital and analog rows, suite and board links, then the channel and service rows. There
		/// is no transaction, so an exception stops the loop and is logged, leaving earlier
		/// channels deleted. The connection is closed and disposed here rather than returned
		/// through FreeDatabaseConnection.
		/// </summary>
		public static void DeleteList(List<Channel> channels)
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();

				cmd.CommandText = "delete from privitiaServicePids where parent_id = ?";
				cmd.Parameters.Add(helper.GetDatabaseParameter("@service_id", System.Data.DbType.Int32));
				cmd.Prepare();

				DbCommand suiteCmd = cnn.CreateCommand();
				suiteCmd.CommandText = "delete from privitiaSuiteSet where channel_id = ?";
				suiteCmd.Parameters.Add(helper.GetDatabaseParameter("@channel_id", System.Data.DbType.Int32));
				suiteCmd.Prepare();

				DbCommand remCmd = cnn.CreateCommand();
				remCmd.CommandText = "delete from privitiaSuiteSet where channel_id not in (select id from privitiaChannels)";
				remCmd.Prepare();

				DbCommand svcCmd = cnn.CreateCommand();
				svcCmd.CommandText = "delete from privitiaServiceDigital where parent_id = ?";
				svcCmd.Parameters.Add(helper.GetDatabaseParameter("@parent_id", System.Data.DbType.Int32));
				svcCmd.Prepare();

                DbCommand analogCmd = cnn.CreateCommand();
                analogCmd.CommandText = "delete from privitiaServiceAnalogue where parent_id = ?";
                analogCmd.Parameters.Add(helper.GetDatabaseParameter("@parent_id", System.Data.DbType.Int32));
                analogCmd.Prepare();

				DbCommand bdCmd = cnn.CreateCommand();
				bdCmd.CommandText = "delete from privitiaBoardChannels where channel_id = ?";
				bdCmd.Parameters.Add(helper.GetDatabaseParameter("@channel_id", System.Data.DbType.Int32));
				bdCmd.Prepare();

				DbCommand chCmd = cnn.CreateCommand();
				chCmd.CommandText = "delete from privitiaChannels where service_id = ?";
				chCmd.Parameters.Add(helper.GetDatabaseParameter("@service_id", System.Data.DbType.Int32));
				chCmd.Prepare();

				DbCommand srvCmd = cnn.CreateCommand();
				srvCmd.CommandText = "delete from privitiaServices where id = ?";
				srvCmd.Parameters.Add(helper.GetDatabaseParameter("@service_id", System.Data.DbType.Int32));
				srvCmd.Prepare();


				foreach (Channel channel in channels)
				{
					if (channel.ID != 0)
					{
						// Unsaved channels in the list are skipped without a log entry.
						Logger.Debug("deleting: " + channel.preferredName);

						cmd.Parameters[0].Value = channel.serviceID;
						cmd.Parameters[0].DbType = System.Data.DbType.Int32;
						cmd.ExecuteNonQuery();

						svcCmd.Parameters[0].Value = channel.serviceID;
						svcCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						svcCmd.ExecuteNonQuery();

						analogCmd.Parameters[0].Value = channel.serviceID;
						analogCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						analogCmd.ExecuteNonQuery();

						suiteCmd.Parameters[0].Value = channel.ID;
						suiteCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						suiteCmd.ExecuteNonQuery();

						bdCmd.Parameters[0].Value = channel.ID;
						bdCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						bdCmd.ExecuteNonQuery();

						chCmd.Parameters[0].Value = channel.serviceID;
						chCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						chCmd.ExecuteNonQuery();

						srvCmd.Parameters[0].Value = channel.serviceID;
						srvCmd.Parameters[0].DbType = System.Data.DbType.Int32;
						srvCmd.ExecuteNonQuery();

					}
				}

				// A single sweep after the loop clears suite rows for every channel that no longer
				// exists.
				remCmd.ExecuteNonQuery();

				cmd.Dispose();
				chCmd.Dispose();
                analogCmd.Dispose();
				svcCmd.Dispose();
				bdCmd.Dispose();
				remCmd.Dispose();
				srvCmd.Dispose();
				suiteCmd.Dispose();

				cnn.Close();
				cnn.Dispose();
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error deleting channel: " + ex.ToString());
			}
		}


		/// <summary>
		/// Returns the preferred number as an int for native callers; no allocation is involved.
		/// </summary>
		public int GetPreferredNumber_C()
		{
			return this.PreferredNumber;
		}

		/// <summary>
		/// Each _Alloc_C method returns a BSTR from Marshal.StringToBSTR. The caller owns it and
		/// must free it, for example with Marshal.FreeBSTR or SysFreeString.
		/// </summary>
		public IntPtr GetPreferredNumber_Alloc_C()
		{
			return Marshal.StringToBSTR(this.PreferredNumber.ToString());
		}

		/// <summary>
		/// The channel name to put in the listchview
		/// </summary>
		/// <returns>system pointer to bstr</returns>
		public IntPtr GetPreferredName_Alloc_C()
		{
			return Marshal.StringToBSTR(this.PreferredName);
		}

		/// <summary>
		/// The channel number and name to put in the listchview
		/// </summary>
		/// <returns>system pointer to bstr</returns>
		public IntPtr GetPreferredNumberName_Alloc_C()
		{

			// Number 7 and name News give "7 - News". The minor number is not included.
			System.Text.StringBuilder nameBuilder = new StringBuilder();
			nameBuilder.Append(this.PreferredNumber);
			nameBuilder.Append(" - ");
			nameBuilder.Append(this.PreferredName);

			return Marshal.StringToBSTR(nameBuilder.ToString());
		}

		/// <summary>
		/// A stream PID paired with its stream type, as stored in privitiaServicePids and loaded by
		/// PIDs.
		/// </summary>
		public class PID
		{
			public int pid;
			public int streamType;

			public PID(int pid, int streamType)
			{
				this.pid = pid;
				this.streamType = streamType;
			}
		}

	}
}
