/*
 * Loads all rows of privitiaRecurringRecordings, in id order, into objects whose properties other
 * than RecurringStartDate can be set only inside the class. A failure partway is logged, and the
 * rows read so far are still returned. An empty list can therefore mean either no rows or an error
 * before the first row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace MivoLin.Core
{
	/// <summary>
	/// A recording repeated on the days of DayMask (privitiaRecurringRecordings); its instances are
	/// scheduled recordings whose RECURRENCE_PARENT_ID is its ID. Channel is a preferred number.
	/// </summary>
	public class RecurringRecording
	{
		/// <summary>
		/// RecurrenceType is kept as a plain int, so a stored value outside this enum is loaded as
		/// it is.
		/// </summary>
		public enum RecurrenceTypeEnum
		{
			DATE_BOUNDED = 1
		}

		/// <summary>
		/// Each day is one bit, so DayMask is their sum: Monday, Wednesday and Friday give 2 + 8 +
		/// 32 = 42. Inside this class, DayOfWeek names this enum rather than System.DayOfWeek,
		/// whose Sunday is 0.
		/// </summary>
		[Flags]
		public enum DayOfWeek
		{
			Sunday = 1,
			Monday = 2,
			Tuesday = 4,
			Wednesday = 8,
			Thursday = 16,
			Friday = 32,
			Saturday = 64
		}

		public int ID { get; private set; }
		public int RecurrenceType { get; private set; }
		public int Channel { get; private set; }
		public string Name { get; private set; }
		public int DayMask { get; private set; }
		public DateTime StartTime { get; private set; }
		public DateTime EndTime { get; private set; }
		public DateTime RecurringStartDate { get; set; }
		public DateTime RecurringEndDate { get; private set; }

		public static List<RecurringRecording> LoadAll()
		{
			List<RecurringRecording> list = new List<RecurringRecording>();
			try
			{
				DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();
				cmd.CommandText = "select * from privitiaRecurringRecordings order by id";
				DbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					RecurringRecording recurring = new RecurringRecording();
					recurring.ID = reader.GetInt32(reader.GetOrdinal("id"));
					recurring.Channel = reader.GetInt32(reader.GetOrdinal("channel"));
					recurring.Name = reader.GetString(reader.GetOrdinal("name"));
					recurring.RecurrenceType = reader.GetInt32(reader.GetOrdinal("recurrence_type"));
					recurring.DayMask = reader.GetInt32(reader.GetOrdinal("day_mask"));
					recurring.StartTime = reader.GetDateTime(reader.GetOrdinal("start_time"));
					recurring.EndTime = reader.GetDateTime(reader.GetOrdinal("end_time"));
					recurring.RecurringStartDate = reader.GetDateTime(reader.GetOrdinal("recurring_start_date"));
					recurring.RecurringEndDate = reader.GetDateTime(reader.GetOrdinal("recurring_end_date"));
					list.Add(recurring);
				}
				reader.Close();
				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error loading recurring recordings: " + ex.ToString());
			}
			return list;
		}
	}
}
