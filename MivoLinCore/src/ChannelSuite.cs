using System;
using System.Collections.Generic;
using System.Data.Common;

namespace MivoLin.Core
{
	/// <summary>
	/// A named set of channels (privitiaSuites), its members kept in privitiaSuiteSet. Suite 1 holds
	/// every channel; -1 stands for it too, and -2 is the Extend server's list.
	/// </summary>
	public class ChannelSuite
	{
		private int id;
		private string name;

		public int ID { get { return id; } }
		public List<Channel> Channels { get; set; }

		public static ChannelSuite GetSuiteDigitalTV()
		{
			return GetSuiteByName("Digital TV", true);
		}

		public static ChannelSuite GetSuiteDigitalRadio()
		{
			return GetSuiteByName("Digital Radio", true);
		}

		public static ChannelSuite GetSuiteAnalogTV()
		{
			return GetSuiteByName("Analog TV", true);
		}

		public static ChannelSuite GetSuiteByName(string name, bool create)
		{
			return GetSuiteByName(name, create, true);
		}

		/// <summary>
		/// Finds the suite of that name, making it when create is set (null otherwise). With
		/// loadChannels its current channels are read in; without, it starts empty.
		/// </summary>
		public static ChannelSuite GetSuiteByName(string name, bool create, bool loadChannels)
		{
			ChannelSuite suite = null;
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				object result = helper.CreateCommand(cnn, "select id from privitiaSuites where name = ?", name).ExecuteScalar();
				if (Convert.IsDBNull(result) && create)
				{
					helper.CreateCommand(cnn, "insert into privitiaSuites (name) values (?)", name).ExecuteNonQuery();
					result = helper.CreateCommand(cnn, "select @@identity").ExecuteScalar();
				}
				helper.FreeDatabaseConnection(cnn);
				if (!Convert.IsDBNull(result))
				{
					suite = new ChannelSuite();
					suite.id = Convert.ToInt32(result);
					suite.name = name;
					suite.Channels = loadChannels ? Channel.GetAllChannels(false, suite) : new List<Channel>();
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error loading channel suite " + name + ": " + ex.ToString());
			}
			return suite;
		}

		/// <summary>
		/// Makes each suite's membership its Channels list. Channels not yet saved (id 0) are left
		/// out; a channel that stays keeps its enabled flag.
		/// </summary>
		public static void SaveSuites(List<ChannelSuite> suites, bool notUsed)
		{
			try
			{
				DatabaseHelper helper = DatabaseHelper.GetInstance();
				DbConnection cnn = helper.GetDatabaseConnection();
				foreach (ChannelSuite suite in suites)
				{
					if (suite == null || suite.id <= 1)
						continue;
					List<int> members = new List<int>();
					foreach (Channel channel in suite.Channels)
					{
						if (channel.ID != 0 && !members.Contains(channel.ID))
							members.Add(channel.ID);
					}
					List<int> stored = new List<int>();
					DbDataReader reader = helper.CreateCommand(cnn, "select channel_id from privitiaSuiteSet where suite_id = ?", suite.id).ExecuteReader();
					while (reader.Read())
						stored.Add(reader.GetInt32(0));
					reader.Close();
					foreach (int channelID in stored)
					{
						if (!members.Contains(channelID))
							helper.CreateCommand(cnn, "delete from privitiaSuiteSet where suite_id = ? and channel_id = ?", suite.id, channelID).ExecuteNonQuery();
					}
					foreach (int channelID in members)
					{
						if (!stored.Contains(channelID))
							helper.CreateCommand(cnn, "insert into privitiaSuiteSet (suite_id, channel_id) values (?, ?)", suite.id, channelID).ExecuteNonQuery();
					}
				}
				helper.FreeDatabaseConnection(cnn);
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected error saving channel suites: " + ex.ToString());
			}
		}
	}
}
