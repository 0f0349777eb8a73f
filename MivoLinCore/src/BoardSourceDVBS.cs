/*
 * Keeps a satellite input's LNBs in one list that LoadLNBs fills from privitiaLNBs and SaveLNBs
 * writes back. LoadLNBs appends this board and device source's rows, in position order, to the
 * list as it stands, and callers then edit LNBs in place. SaveLNBs makes the table match the list.
 * Each entry's list index becomes its position, entries with lnbID 0 are inserted and given their
 * new id, and stored rows whose ids are no longer listed are deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace MivoLin.Core
{
	/// <summary>
	/// A satellite input with its LNBs (table privitiaLNBs, in DiSEqC port order). An LNB's id is
	/// the satellite_source_id that satellite channels keep.
	/// </summary>
	public class BoardSourceDVBS : BoardSource
	{
		public enum DiseqcType
		{
			None = 0,
			SimpleA = 1,
			SimpleB = 2
		}

		/// <summary>
		/// An lnbID of 0 marks an entry not yet stored; SaveLNBs inserts it and writes the new row
		/// id back here.
		/// </summary>
		public class LNB
		{
			public int lnbID;
			public string SatelliteName { get; set; } = "";
			public string FriendlyName { get; set; } = "";
			public int LowOsc { get; set; }
			public int HighOsc { get; set; }
			public int LnbSwitch { get; set; }
			public bool Enabled { get; set; }
		}

		private readonly List<LNB> lnbs = new List<LNB>();

		public BoardSourceDVBS(int boardID, int deviceSourceID)
			: base(boardID, deviceSourceID, "DVB-S")
		{
		}

		public List<LNB> LNBs { get { return lnbs; } }

		internal void LoadLNBs()
		{
			DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
			// The two values bind to the '?' placeholders in order, and sorting by position
			// returns the LNBs in the order SaveLNBs stored them.
			DbCommand cmd = DatabaseHelper.GetInstance().CreateCommand(cnn, "select * from privitiaLNBs where board_id = ? and device_source_id = ? order by position", boardID, DeviceSourceID);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				LNB lnb = new LNB();
				lnb.lnbID = reader.GetInt32(reader.GetOrdinal("id"));
				lnb.SatelliteName = reader.GetString(reader.GetOrdinal("satellite_name"));
				lnb.FriendlyName = reader.GetString(reader.GetOrdinal("friendly_name"));
				lnb.LowOsc = reader.GetInt32(reader.GetOrdinal("low_osc"));
				lnb.HighOsc = reader.GetInt32(reader.GetOrdinal("high_osc"));
				lnb.LnbSwitch = reader.GetInt32(reader.GetOrdinal("lnb_switch"));
				lnb.Enabled = reader.GetBoolean(reader.GetOrdinal("enabled"));
				lnbs.Add(lnb);
			}
			reader.Close();
			DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);
		}

		/// <summary>
		/// Stores the list in its order: stored LNBs are updated, new ones (id 0) get an id, and
		/// rows no longer in the list are removed.
		/// </summary>
		public void SaveLNBs()
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				List<int> kept = new List<int>();
				for (int position = 0; position < lnbs.Count; position++)
				{
					LNB lnb = lnbs[position];
					// The values follow the update's placeholders. The insert takes only the first
					// nine, leaving out lnbID, so one array serves both. The third entry, for
					// example, is stored with position 2.
					object[] values = { position, lnb.SatelliteName ?? "", lnb.FriendlyName ?? "", lnb.LowOsc, lnb.HighOsc, lnb.LnbSwitch, lnb.Enabled, boardID, DeviceSourceID, lnb.lnbID };
					DbCommand cmd = lnb.lnbID == 0
						? helper.CreateCommand(cnn, "insert into privitiaLNBs (position, satellite_name, friendly_name, low_osc, high_osc, lnb_switch, enabled, board_id, device_source_id) values (?, ?, ?, ?, ?, ?, ?, ?, ?)", values.Take(9).ToArray())
						: helper.CreateCommand(cnn, "update privitiaLNBs set position = ?, satellite_name = ?, friendly_name = ?, low_osc = ?, high_osc = ?, lnb_switch = ?, enabled = ? where board_id = ? and device_source_id = ? and id = ?", values);
					cmd.ExecuteNonQuery();
					// select @@identity answers the last insert on this connection, so it runs on
					// the same cnn right after the insert.
					if (lnb.lnbID == 0)
					{
						cmd = cnn.CreateCommand();
						cmd.CommandText = "select @@identity";
						lnb.lnbID = Convert.ToInt32(cmd.ExecuteScalar());
					}
					kept.Add(lnb.lnbID);
				}
				List<int> stored = new List<int>();
				DbDataReader reader = helper.CreateCommand(cnn, "select id from privitiaLNBs where board_id = ? and device_source_id = ?", boardID, DeviceSourceID).ExecuteReader();
				while (reader.Read())
					stored.Add(reader.GetInt32(0));
				reader.Close();
				// Only rows of this board and source are compared. For example, stored ids {4, 5,
				// 7} with kept {4, 7, 9} delete row 5.
				foreach (int id in stored.Except(kept))
					helper.CreateCommand(cnn, "delete from privitiaLNBs where id = ?", id).ExecuteNonQuery();
				helper.FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving LNBs: " + ex.ToString());
			}
		}
	}
}
