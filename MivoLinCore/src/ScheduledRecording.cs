/*
 * Holds one row of the privitiaScheduledRecording table and moves it to and from the database
 * through connections taken from DatabaseHelper. Save inserts the row when ID is 0 and reads back
 * the new identity; otherwise it updates the existing row. Delete removes the row and, for a
 * completed recording, the file named by Name. The static finders each pass a where clause to one
 * shared loader, which maps columns to fields, repoints completed records whose file now exists
 * with the other of the .ts and .mpg extensions, and saves those changes after reading.
 * CheckForOrphans scans the recording directory and adds completed records for large, unlocked
 * media files the table does not yet list.
 */
namespace MivoLin.Core
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Text;
	using System.IO;

	/// <summary>
	/// ScheduledRecording class.
	/// </summary>
	public class ScheduledRecording
	{
		#region constants

		/// <summary>
		/// Pending indicator
		/// </summary>
		public const int STATUS_PENDING = 0;

		/// <summary>
		/// Recording indicator
		/// </summary>
		public const int STATUS_RECORDING = 1;

		/// <summary>
		/// Completed indicator
		/// </summary>
		public const int STATUS_COMPLETED = 2;

		/// <summary>
		/// Failed indicator
		/// </summary>
		public const int STATUS_FAILED = 3;

		#endregion

		#region members

		/// <summary>
		/// Row key; 0 marks a recording not yet stored, which makes Save insert a new row and then
		/// replace this value with the database identity.
		/// </summary>
		int id;

		/// <summary>
		/// Channel ID written by Save; records created by CheckForOrphans start at 0 unless they
		/// copy it from a matching .ts recording.
		/// </summary>
		int channel;

		/// <summary>
		/// Name of recording.
		/// </summary>
		string recordingName = "";

		/// <summary>
		/// Status of recording.
		/// </summary>
		int status;

		/// <summary>
		/// Reason for current status.
		/// </summary>
		string reason = "";

		/// <summary>
		/// Pre-padding.
		/// </summary>
		int prePadding;

		/// <summary>
		/// Post-padding.
		/// </summary>
		int postPadding;

		/// <summary>
		/// Conversion explicitness.
		/// </summary>
		string conversion = "";

		/// <summary>
		/// Start time.
		/// </summary>
		DateTime startTime;

		/// <summary>
		/// End time.
		/// </summary>
		DateTime endTime;

		/// <summary>
		/// Parent recurring recording
		/// </summary>
		int recurrenceParentID;

		/// <summary>
		/// Quality
		/// </summary>
		int quality;

		/// <summary>
		/// Post-recording action
		/// </summary>
		int atCompletion;

		/// <summary>
		/// Cache parts of page from EPG
		/// </summary>
		string cachedDetails = "";

		#endregion

		#region properties

		/// <summary>
		/// ID.
		/// </summary>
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

		/// <summary>
		/// Channel ID.
		/// </summary>
		public int Channel
		{
			get
			{
				return channel;
			}
			set
			{
				channel = value;
			}
		}

		/// <summary>
		/// Name of recording.
		/// </summary>
		public string Name
		{
			// Name doubles as the recording's file path: Delete removes the file at this path, and
			// the loader may rewrite it to the same path with the other extension.
			get
			{
				return recordingName;
			}
			set
			{
				recordingName = value;
			}
		}

		/// <summary>
		/// Status of recording.
		/// </summary>
		public int Status
		{
			// Holds one of the STATUS_ constants; the finders compare it numerically, so pending
			// (0) and recording (1) sort below completed (2) and failed (3).
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}
		
		/// <summary>
		/// Reason for current status.
		/// </summary>
		public string Reason
		{
			get
			{
				return reason;
			}
			set
			{
				reason = value;
			}
		}

		/// <summary>
		/// Pre-padding.
		/// </summary>
		public int PrePadding
		{
			get
			{
				return prePadding;
			}
			set
			{
				prePadding = value;
			}
		}

		/// <summary>
		/// Post-padding.
		/// </summary>
		public int PostPadding
		{
			get
			{
				return postPadding;
			}
			set
			{
				postPadding = value;
			}
		}

		/// <summary>
		/// Conversion explicitness.
		/// </summary>
		public string Conversion
		{
			get
			{
				return conversion;
			}
			set
			{
				conversion = value;
			}
		}

		/// <summary>
		/// Cached Details (From EPG)
		/// </summary>
		public string CachedDetails
		{
			get
			{
				return cachedDetails;
			}
			set
			{
				cachedDetails = value;
			}
		}

		/// <summary>
		/// Start time.
		/// </summary>
		public DateTime StartTime
		{
			// Loaded times are tagged UTC without any conversion; Save writes them with sub-second
			// parts dropped, so a saved and reloaded time can differ by up to one second.
			get
			{
				return startTime;
			}
			set
			{
				startTime = value;
			}
		}

		/// <summary>
		/// End time.
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				endTime = value;
			}
		}

		/// <summary>
		/// Parent recurring recording
		/// </summary>
		public int RecurrenceParentID
		{
			// Links a child to its recurring recording; DeletePendingRecurring matches rows on
			// this value, and records created from stray files use 0.
			get
			{
				return recurrenceParentID;
			}
			set
			{
				recurrenceParentID = value;
			}
		}

		/// <summary>
		/// Quality
		/// </summary>
		public int Quality
		{
			get
			{
				return quality;
			}
			set
			{
				quality = value;
			}
		}

		/// <summary>
		/// Post-recording action
		/// </summary>
		public int AtCompletion
		{
			get
			{
				return atCompletion;
			}
			set
			{
				atCompletion = value;
			}
		}

		#endregion

		#region methods

        /// <summary>
        /// Hash function
        /// </summary>
        public string Hash()
        {
            // Builds a string key from ID, both times, channel and status, e.g.
            // "REC:5,<start>,<end>,3,0"; the times use DateTime.ToString, so the text follows the
            // current culture and changes when any of these five values change.
            return "REC:" + id.ToString() + "," + startTime.ToString() + "," + endTime.ToString() + "," + channel + "," + status;
        }

		/// <summary>
		/// Delete.
		/// </summary>
		public void Delete()
		{
            // Mantis #709 - delete the file
            try
            {
                // Only a completed recording has its file removed; a missing file or a failed
                // delete is ignored, so the row is still deleted afterwards.
                if (status == STATUS_COMPLETED && File.Exists(Name)) File.Delete(Name);
            }
            catch (Exception) { /* Ignore */ }

            // Remove entry from DB
			try
			{
                DatabaseHelper instance = DatabaseHelper.GetInstance();
                DbConnection conn = instance.GetDatabaseConnection();
                DbCommand command = conn.CreateCommand();
                // Matches the row by ID alone; for an unsaved recording (ID 0) this matches no row
                // unless some row has ID 0.
                command.CommandText = "delete from privitiaScheduledRecording where ID=" + id;
                command.ExecuteNonQuery();

                conn.Close();
                conn.Dispose();
			}
            catch (Exception e)
            {
                Logger.Error("Unexpected error saving ScheduledRecording: " + e.ToString());
            }
		}

		/// <summary>
		/// Save.
		/// </summary>
		public void Save()
		{
			// All database work sits in one try, so failures are logged and never thrown; if the
			// insert fails, ID stays 0 and a later Save tries to insert again.
			try
			{
				// Save object to DB
				DatabaseHelper instance = DatabaseHelper.GetInstance();
				DbConnection conn = instance.GetDatabaseConnection();

				// ID 0 means no row exists yet, so insert; any other value updates the row with
				// that ID.
				if (id == 0)
				{
					// Insert new
					DbCommand command = conn.CreateCommand();
					
					// Numeric fields are written into the SQL text, while the strings and times go
					// through "?" markers; the markers are filled by position, so the order of the
					// Parameters.Add calls below must match their order in the statement.
					command.CommandText = "insert into privitiaScheduledRecording " +
                        "(CHANNEL, RECORDING_NAME, STATUS, REASON, PRE_PADDING, POST_PADDING, START_TIME, END_TIME, CONVERSION, RECURRENCE_PARENT_ID, QUALITY, AT_COMPLETION, CACHED_DETAILS) values " +
                        "(" + channel + ", ?, " + status + ", ?, " + prePadding + ", " + postPadding + ", ?, ?, ?, " + recurrenceParentID + ", " + quality + ", " + AtCompletion + ",?)";
					command.Parameters.Add(instance.GetDatabaseParameter("@RECORDING_NAME", DbType.String));
					command.Parameters.Add(instance.GetDatabaseParameter("@REASON", DbType.String));
					command.Parameters.Add(instance.GetDatabaseParameter("@START_TIME", DbType.DateTime));
					command.Parameters.Add(instance.GetDatabaseParameter("@END_TIME", DbType.DateTime));
					command.Parameters.Add(instance.GetDatabaseParameter("@CONVERSION", DbType.String));
					command.Parameters.Add(instance.GetDatabaseParameter("@CACHED_DETAILS", DbType.String));

					command.Parameters[0].Value = recordingName;
					command.Parameters[0].DbType = DbType.String;
					command.Parameters[1].Value = reason;
					command.Parameters[1].DbType = DbType.String;
					// Rebuilding the value from its parts drops everything below a second, e.g.
					// 20:00:05.750 is stored as 20:00:05, and the result has an unspecified Kind.
					command.Parameters[2].Value = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second);
					command.Parameters[2].DbType = DbType.DateTime;
					command.Parameters[3].Value = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, endTime.Minute, endTime.Second);
					command.Parameters[3].DbType = DbType.DateTime;
					command.Parameters[4].Value = conversion;
					command.Parameters[4].DbType = DbType.String;
					command.Parameters[5].Value = cachedDetails;
					command.Parameters[5].DbType = DbType.String;

					command.ExecuteNonQuery();

					// Read back ID
					DbCommand command2 = conn.CreateCommand();
					// Runs on the same connection right after the insert, which is what ties the
					// returned identity to the row just added; it must run before the connection
					// is freed.
					command2.CommandText = "select @@identity";
					Object newId = command2.ExecuteScalar();

					// Storing the new key here makes later Save calls on this object update that
					// row instead of inserting another.
					id = Convert.ToInt32(newId);
				}
				else
				{
					DbCommand command = conn.CreateCommand();
					// Updates every column except ID and CACHED_DETAILS, matching the row by the
					// current ID; the "?" markers again follow the order of the parameters added
					// below.
					command.CommandText = "update privitiaScheduledRecording set " +
                        "CHANNEL=" + channel + ", " +
                        "RECORDING_NAME=?, " +
						"STATUS=" + status + ", " + 
						"REASON=?, " +
						"PRE_PADDING=" + prePadding + ", " +
                        "POST_PADDING=" + postPadding + ", " +
						"START_TIME=?, " +
                        "END_TIME=?, " +
                        "CONVERSION=?, " +
                        "RECURRENCE_PARENT_ID=" + recurrenceParentID + ", " +
                        "QUALITY=" + quality + ", " +
                        "AT_COMPLETION=" + AtCompletion + 
                        " where ID = " + id;

					command.Parameters.Add(instance.GetDatabaseParameter("@RECORDING_NAME", DbType.String));
					command.Parameters.Add(instance.GetDatabaseParameter("@REASON", DbType.String));
					command.Parameters.Add(instance.GetDatabaseParameter("@START_TIME", DbType.DateTime));
					command.Parameters.Add(instance.GetDatabaseParameter("@END_TIME", DbType.DateTime));
					command.Parameters.Add(instance.GetDatabaseParameter("@CONVERSION", DbType.String));

					command.Parameters[0].Value = recordingName;
					command.Parameters[0].DbType = DbType.String;
					command.Parameters[1].Value = reason;
					command.Parameters[1].DbType = DbType.String;
					command.Parameters[2].Value = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, startTime.Second);
					command.Parameters[2].DbType = DbType.DateTime;
					command.Parameters[3].Value = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, endTime.Minute, endTime.Second);
					command.Parameters[3].DbType = DbType.DateTime;
					command.Parameters[4].Value = conversion;
					command.Parameters[4].DbType = DbType.String;

					command.ExecuteNonQuery();
				}

				// Close connection (put back in pool)
				instance.FreeDatabaseConnection(conn);

			}
			catch (Exception e)
			{
                Logger.Error("Unexpected error saving ScheduledRecording: " + e.ToString());
			}

		}

        /// <summary>
        /// Deletes only the children of the given recurring recording that are still pending;
        /// recording, completed and failed children stay, and errors are logged rather than thrown.
        /// </summary>
        public static void DeletePendingRecurring(RecurringRecording recurring)
        {
            try
            { 
                // Remove pending children of the recurring recording
                DatabaseHelper instance = DatabaseHelper.GetInstance();
                DbConnection conn = instance.GetDatabaseConnection();
                DbCommand command = conn.CreateCommand();
                command.CommandText = "delete from privitiaScheduledRecording where RECURRENCE_PARENT_ID=" + recurring.ID + " and STATUS=" + STATUS_PENDING;
                command.ExecuteNonQuery();

                // Close connection (put back in pool)
                instance.FreeDatabaseConnection(conn);

            }
            catch (Exception e)
            {
                Logger.Error("Unexpected error saving ScheduledRecording: " + e.ToString());
            }
        }
        #endregion

        #region static

		/// <summary>
		/// Find all recording with either PENDING or RECORDING status
		/// </summary>
        public static List<ScheduledRecording> GetPendingRecordings()
        {
            // status < 2 selects pending (0) and recording (1) rows, ordered by start time
            // ascending.
            return GetAllScheduledRecordings("where status < " + STATUS_COMPLETED);
        }

		/// <summary>
		/// Find all recording with RECORDING status
		/// </summary>
        public static List<ScheduledRecording> GetCurrentlyRecordingRecordings()
        {
            // Selects only rows in the recording state (1), ordered by start time ascending.
            return GetAllScheduledRecordings("where status = " + STATUS_RECORDING);
        }

        /// <summary>
        /// Get recordings that are ready for processesing
        /// </summary>
        public static List<ScheduledRecording> GetReadyRecordings()
        {
            // status >= 1 selects recording, completed and failed rows, newest start time first
            // because the descending flag is set.
            return GetAllScheduledRecordings("where status >= " + STATUS_RECORDING, true);
        }

		/// <summary>
		/// Find by id
		/// </summary>
		public static ScheduledRecording GetByID(int ID)
		{
			// The where clause matches the key column, so the list has at most one entry when IDs
			// are unique.
			List<ScheduledRecording> ar = GetAllScheduledRecordings ("where ID = " + ID);
			if (ar.Count > 0)
			{
				return ar [0];
			}

			// No matching row, or a load error (which yields an empty list), returns null.
			return null;
		}

        /// <summary>
		/// Read all scheduled recordings from DB.
		/// </summary>
		/// <returns>List of ScheduledRecording.</returns>
		private static List<ScheduledRecording> GetAllScheduledRecordings(string clause)
		{
            // Passes the clause through with ascending START_TIME order.
            return GetAllScheduledRecordings(clause, false);
        }

        /// <summary>
        /// Runs "select * ... &lt;clause&gt; order by START_TIME [DESC]", e.g. clause "where status
        /// = 1" with descending false gives "select * from privitiaScheduledRecording where status
        /// = 1 order by START_TIME"; a null clause selects every row.
        /// </summary>
        private static List<ScheduledRecording> GetAllScheduledRecordings(string clause, bool decending)
        {
            Logger.Debug("GetAllScheduledRecordings");
			List<ScheduledRecording> ar = new List<ScheduledRecording> ();

			try 
			{
                List<ScheduledRecording> statusChanges = new List<ScheduledRecording>();

                DatabaseHelper instance = DatabaseHelper.GetInstance();
                DbConnection conn = instance.GetDatabaseConnection();
                DbCommand command = conn.CreateCommand();
                string query = "select * from privitiaScheduledRecording";
                if (clause != null)
                {
                    query += " " + clause;
                }
                query += " order by START_TIME";
                if (decending) query += " DESC";
                command.CommandText = query;
                DbDataReader reader = command.ExecuteReader();
                // Column positions are looked up once by name before the loop, so the select must
                // return every column listed here or GetOrdinal fails and the list stays empty.
                int ID = reader.GetOrdinal("ID");
                int Channel = reader.GetOrdinal("CHANNEL");
                int RecordingName = reader.GetOrdinal("RECORDING_NAME");
                int Status = reader.GetOrdinal("STATUS");
                int Reason = reader.GetOrdinal("REASON");
                int PrePadding = reader.GetOrdinal("PRE_PADDING");
                int PostPadding = reader.GetOrdinal("POST_PADDING");
                int Conversion = reader.GetOrdinal("CONVERSION");
                int StartTime = reader.GetOrdinal("START_TIME");
                int EndTime = reader.GetOrdinal("END_TIME");
                int RecurrenceParentID = reader.GetOrdinal("RECURRENCE_PARENT_ID");
                int Quality = reader.GetOrdinal("QUALITY");
                int AtCompletion = reader.GetOrdinal("AT_COMPLETION");
                int CachedDetails = reader.GetOrdinal("CACHED_DETAILS");
                while (reader.Read())
                {
                    ScheduledRecording sr = new ScheduledRecording();
                    sr.id = reader.GetInt32(ID);
                    sr.channel = reader.GetInt32(Channel);
                    sr.recordingName = reader.GetString(RecordingName);
                    sr.status = reader.GetInt32(Status);
                    sr.reason = reader.GetString(Reason);
                    sr.prePadding = reader.GetInt32(PrePadding);
                    sr.postPadding = reader.GetInt32(PostPadding);
                    sr.conversion = reader.GetString(Conversion);
                    // The stored values carry no Kind, so they are marked UTC as read, with no
                    // shift in the clock time.
                    sr.startTime = DateTime.SpecifyKind(reader.GetDateTime(StartTime), DateTimeKind.Utc);
                    sr.endTime = DateTime.SpecifyKind(reader.GetDateTime(EndTime), DateTimeKind.Utc);
                    sr.recurrenceParentID = reader.GetInt32(RecurrenceParentID);
                    sr.quality = reader.GetInt32(Quality);
                    sr.atCompletion = reader.GetInt32(AtCompletion);
                    // If CACHED_DETAILS can't be read as a string, for example when it is null,
                    // the field keeps its empty default and the row still loads.
                    try
                    {
                        sr.cachedDetails = reader.GetString(CachedDetails);
                    }
                    catch (Exception) { }

                    // For a completed recording whose file is gone, every pairing of .ts and .mpg
                    // is tried as a replacement: "show.ts" missing but "show.mpg" present makes
                    // Name "show.mpg" and queues the record for saving.
                    if (sr.Status == STATUS_COMPLETED)
                    {
                        try
                        {
                            if (!File.Exists(sr.Name))
                            {
                                string[] check1 ={".ts", ".mpg" };
                                string[] check2 ={ ".mpg", ".ts" };
                                foreach (string ext1 in check1)
                                {
                                    foreach (string ext2 in check2)
                                    {
                                        // Replace swaps every occurrence of the extension text in
                                        // the path, not just the ending; pairs with the same
                                        // extension give back the missing name, so they never
                                        // match.
                                        string test = sr.Name.Replace(ext1, ext2);
                                        if (File.Exists(test)) 
                                        { 
                                            sr.Name = test;  
                                            statusChanges.Add(sr);
                                            break;
                                        }
						            }
                                }
                            }
                        }
                        catch (Exception) { }
                    }
					// Each row is added whether or not its file was found, so callers get every
					// matching row.
					ar.Add(sr);
				}
				reader.Close();

				// Close connection
				instance.FreeDatabaseConnection(conn);

                // Do any sr.Save()'s that require it
                foreach (ScheduledRecording changed in statusChanges)
                {
                    // The queued records are saved only after the reader is closed and its
                    // connection freed; each Save opens its own connection and writes the new
                    // Name.
                    changed.Save();
                }
            }
			catch (Exception e) 
			{
                // An error is logged and whatever rows were read before it are still returned, so
                // callers may get a partial or empty list.
                Logger.Error("Unexpected error loading ScheduledRecording list: " + e.ToString());
			}
            Logger.Debug("GetAllScheduledRecordings@exit");
			return ar;
        }

        /// <summary>
        /// Mantis #3317 - detect orphaned TS files
        /// </summary>
        public static int CheckForOrphans()
        {
            // Returns how many new completed records were created from files in the recording
            // directory.
            Logger.Debug("Checking for orphaned TS files");
            int ret = 0;
            List<string> known = new List<string>();
            Dictionary<string, ScheduledRecording> completed_by_filename = new Dictionary<string, ScheduledRecording>();
            // Names of all recording, completed and failed records are lowered so that directory
            // paths match them regardless of case; the dictionary lets a new .mpg record borrow
            // details from its .ts record.
            foreach (ScheduledRecording sr in ScheduledRecording.GetReadyRecordings())
            {
                known.Add(sr.Name.ToLower());
                completed_by_filename[sr.Name.ToLower()] = sr;
            }

            try
            {
                List<ScheduledRecording> newies = new List<ScheduledRecording>();

                // Search recording directory for any ts/mpg files that are NOT in privitiaScheduledRecording
                List<string> alist = new List<string>();
                // Gathers both .ts and .mpg files from the configured recording directory, as full
                // paths in the same form Name holds.
                alist.AddRange(Directory.GetFiles(SystemSettings.GetInstance().GetSetting("/Settings/RecordingDirectory"), "*.ts"));
                alist.AddRange(Directory.GetFiles(SystemSettings.GetInstance().GetSetting("/Settings/RecordingDirectory"), "*.mpg"));
                foreach (string file in alist)
                {
                    if (!known.Contains(file.ToLower()))
                    {
                        known.Add(file.ToLower());      // ensure the tv and non-tv version are processed only once
                        // Files whose names begin with "livetv-" or "iphone-" (any case) are never
                        // added as records.
                        if (!Path.GetFileName(file).ToLower().StartsWith("livetv-") && !Path.GetFileName(file).ToLower().StartsWith("iphone-"))
                        {
                            bool fileReady = false;

                            // check to see if the file is open or not
                            try
                            {
                                // Opening with FileShare.None fails while another process has the
                                // file open, so only files that nothing else is using count as
                                // ready.
                                FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
                                if (fileStream != null)
                                {
                                    fileReady = true;
                                    fileStream.Close();
                                }
                            }
                            catch (Exception) { }

                            FileInfo fi = new FileInfo(file);
                            // Files of 1,000,000 bytes or less are skipped, e.g. a 800,000-byte
                            // file is ignored even when unlocked.
                            if (fileReady && fi.Length > 1000000)
                            {
                                Logger.Debug(" - adding: " + file);
                                ScheduledRecording sr = new ScheduledRecording();
                                sr.id = 0;
                                sr.channel = 0;
                                sr.recordingName = file;
                                sr.status = STATUS_COMPLETED;
                                sr.reason = "Extra file from directory";
                                // With no schedule to go on, the file's creation time serves as
                                // both start and end, so the record has zero duration.
                                sr.startTime = DateTime.SpecifyKind(fi.CreationTimeUtc, DateTimeKind.Utc);
                                sr.endTime = DateTime.SpecifyKind(fi.CreationTimeUtc, DateTimeKind.Utc);
                                sr.recurrenceParentID = 0;
                                // An .mpg whose same-named .ts belongs to a known recording copies
                                // that recording's channel, reason, times, parent and cached
                                // details; the suffix check is case-sensitive, so ".MPG" files
                                // keep the defaults.
                                if (file.EndsWith(".mpg"))
                                {
                                    string tsFile = file.Replace(".mpg", ".ts");
                                    if (completed_by_filename.ContainsKey(tsFile.ToLower()))
                                    {
                                        ScheduledRecording other = completed_by_filename[tsFile.ToLower()];
                                        sr.channel = other.channel;
                                        sr.reason = other.reason;
                                        sr.startTime = other.startTime;
                                        sr.endTime = other.endTime;
                                        sr.recurrenceParentID = other.recurrenceParentID;
                                        sr.cachedDetails = other.cachedDetails;
                                    }
                                }

                                // The counter grows for each record queued, before Save runs, so a
                                // save that fails and logs its error still counts.
                                newies.Add(sr);
                                ret++;
                            }
                        }
                    }
                }

                if (newies.Count > 0)
                {
                    foreach (ScheduledRecording sr in newies)
                    {
                        // Each new record has ID 0, so Save inserts it and stores the identity it
                        // gets back.
                        sr.Save();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected error loading 'ready' recordings: " + e.ToString());
            }
            // Returns 0 when nothing was added or when the directory scan failed and was logged.
            return ret;
        }

        #endregion
    }
}
