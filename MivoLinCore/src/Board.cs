/*
 * Reads every tuner board and its sources from the database and answers what kinds of input each
 * board has. GetAllBoards builds the boards from one query, then attaches sources from a second
 * query by board ID, and finally loads LNB data for DVB-S sources. The Supports properties all go
 * through HasSource, and the _C methods pass the same answers to native callers as 1 or 0. Only
 * the wizard_shown flag is written back, by Save.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace MivoLin.Core
{
	/// <summary>
	/// One tuner device known to the TV server (table privitiaBoards), with its sources
	/// (privitiaBoardSources). The TV server keeps the rows in step with the devices present.
	/// </summary>
	public class Board : IBoard
	{
		/// <summary>
		/// Database id; Save uses it to find the row to update.
		/// </summary>
		private int boardID;
		private string friendlyName = "";
		private string description = "";
		/// <summary>
		/// Model and serial numbers are read from 64-bit columns and narrowed to uint.
		/// </summary>
		private uint modelNo;
		private uint serialNo;
		private bool present;
		private bool wizardShown;
		private List<BoardSource> sources = new List<BoardSource>();

		public int BoardID { get { return boardID; } }
		public string FriendlyName { get { return friendlyName; } }
		public string Description { get { return description; } }
		public uint ModelNo { get { return modelNo; } }
		public uint SerialNo { get { return serialNo; } }
		public bool Present { get { return present; } }
		/// <summary>
		/// The only property with a setter; Save writes its value back.
		/// </summary>
		public bool WizardShown { get { return wizardShown; } set { wizardShown = value; } }
		public List<BoardSource> Sources { get { return sources; } }

		/// <summary>
		/// HasSource("DVB-T") alone already matches a "DVB-T2" source, since the character after
		/// "DVB-T" is the digit 2.
		/// </summary>
		public bool SupportsDVBT { get { return HasSource("DVB-T") || HasSource("DVB-T2"); } }
		public bool SupportsDVBT2 { get { return HasSource("DVB-T2"); } }
		public bool SupportsDVBC { get { return HasSource("DVB-C"); } }
		public bool SupportsDVBS { get { return HasSource("DVB-S"); } }
		public bool SupportsATSC { get { return HasSource("ATSC"); } }
		public bool SupportsATSCMH { get { return HasSource("ATSC-MH"); } }
		public bool SupportsQAM { get { return HasSource("QAM") || HasSource("Clear QAM"); } }
		public bool SupportsAnalogTuner { get { return HasSource("Analog Tuner"); } }
		public bool SupportsFMRadio { get { return HasSource("FM"); } }
		public bool SupportsAnalog { get { return HasSource("Composite") || HasSource("S-Video") || HasSource("Component") || HasSource("HDMI"); } }
		public bool SupportsDCR { get { return HasSource("DCR"); } }
		public bool SupportsDLNA { get { return HasSource("DLNA"); } }

		/// <summary>
		/// A source matches its type exactly, or with an input number after it ("Composite1").
		/// </summary>
		private bool HasSource(string sourceType)
		{
			// For sourceType "Composite", both "Composite" and "Composite1" match but "CompositeX"
			// does not; "ATSC-MH" does not match "ATSC" because '-' is not a digit, which keeps
			// ATSC and ATSC-MH apart.
			return sources.Exists(s => s.SourceType == sourceType || (s.SourceType.StartsWith(sourceType) && s.SourceType.Length > sourceType.Length && char.IsDigit(s.SourceType[sourceType.Length])));
		}

		/// <summary>
		/// Any exception is logged and the boards read so far are returned, possibly without
		/// sources; the method does not throw and returns an empty list at worst.
		/// </summary>
		public static List<Board> GetAllBoards()
		{
			List<Board> boards = new List<Board>();
			try
			{
				DbConnection cnn = DatabaseHelper.GetInstance().GetDatabaseConnection();
				DbCommand cmd = cnn.CreateCommand();
				cmd.CommandText = "select * from privitiaBoards order by id";
				DbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					Board board = new Board();
					board.boardID = reader.GetInt32(reader.GetOrdinal("id"));
					board.friendlyName = reader.GetString(reader.GetOrdinal("friendly_name"));
					board.description = reader.GetString(reader.GetOrdinal("description"));
					board.modelNo = (uint)reader.GetInt64(reader.GetOrdinal("model_no"));
					board.serialNo = (uint)reader.GetInt64(reader.GetOrdinal("serial_no"));
					board.present = reader.GetBoolean(reader.GetOrdinal("present"));
					board.wizardShown = reader.GetBoolean(reader.GetOrdinal("wizard_shown"));
					boards.Add(board);
				}
				reader.Close();

				cmd.CommandText = "select * from privitiaBoardSources order by board_id, device_source_id";
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					int boardID = reader.GetInt32(reader.GetOrdinal("board_id"));
					// Sources whose board_id matches no loaded board are skipped.
					Board board = boards.Find(b => b.boardID == boardID);
					if (board == null)
						continue;
					string sourceType = reader.GetString(reader.GetOrdinal("source_type"));
					int deviceSourceID = reader.GetInt32(reader.GetOrdinal("device_source_id"));
					// DVB-S sources get the subclass that holds LNBs; every other type becomes a
					// plain BoardSource.
					BoardSource source = sourceType == "DVB-S" ? new BoardSourceDVBS(boardID, deviceSourceID) : new BoardSource(boardID, deviceSourceID, sourceType);
					board.sources.Add(source);
				}
				reader.Close();
				DatabaseHelper.GetInstance().FreeDatabaseConnection(cnn);

				// LNBs are loaded only after the source reader is closed and the connection freed.
				foreach (Board board in boards)
				{
					foreach (BoardSource source in board.sources)
					{
						if (source is BoardSourceDVBS)
							((BoardSourceDVBS)source).LoadLNBs();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error loading boards: " + ex.ToString());
			}
			return boards;
		}

		/// <summary>
		/// Writes what the program may change on a board: whether its setup wizard has been shown.
		/// </summary>
		public void Save()
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				// The values bind in order to the two placeholders: wizard_shown first, then id.
				helper.CreateCommand(cnn, "update privitiaBoards set wizard_shown = ? where id = ?", wizardShown, boardID).ExecuteNonQuery();
				helper.FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving board: " + ex.ToString());
			}
		}

		public bool HasChannelMapping(Channel channel)
		{
			return channel.HasMapping(this);
		}

		#region IBoard exported
		/// <summary>
		/// Marshal.StringToBSTR allocates a new BSTR, which the native caller owns and must free.
		/// </summary>
		public IntPtr GetFriendlyName_C() { return Marshal.StringToBSTR(friendlyName); }
		/// <summary>
		/// The exported flags are ints, 1 for true and 0 for false, for native callers.
		/// </summary>
		public int SupportsDVBT_C() { return SupportsDVBT ? 1 : 0; }
		public int SupportsDVBC_C() { return SupportsDVBC ? 1 : 0; }
		public int SupportsDVBS_C() { return SupportsDVBS ? 1 : 0; }
		public int SupportsATSC_C() { return SupportsATSC ? 1 : 0; }
		public int SupportsATSCMH_C() { return SupportsATSCMH ? 1 : 0; }
		public int SupportsQAM_C() { return SupportsQAM ? 1 : 0; }
		public int SupportsAnalogTuner_C() { return SupportsAnalogTuner ? 1 : 0; }
		public int SupportsFMRadio_C() { return SupportsFMRadio ? 1 : 0; }
		public int SupportsAnalog_C() { return SupportsAnalog ? 1 : 0; }
		public int SupportsDCR_C() { return SupportsDCR ? 1 : 0; }
		public int IsPresent_C() { return present ? 1 : 0; }
		#endregion
	}
}
