using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using JetStandIn;

namespace MivoLin.Core
{
	/// <summary>
	/// Hands out connections to the product's database, mivolin.db in the data directory, through
	/// the Jet stand-in. A new file gets the tables of schema.sql from the data directory. Freed
	/// connections are kept open for the next caller.
	/// </summary>
	public class DatabaseHelper
	{
		private static DatabaseHelper instance;
		private static readonly object sync = new object();

		private readonly Stack<DbConnection> pool = new Stack<DbConnection>();
		private readonly string databaseFile;

		private DatabaseHelper()
		{
			string dataDirectory = SystemSettings.GetInstance().GetDataDirectory().Replace('\\', Path.DirectorySeparatorChar);
			databaseFile = Path.GetFullPath(Path.Combine(dataDirectory, "mivolin.db"));
		}

		public static DatabaseHelper GetInstance()
		{
			lock (sync)
			{
				if (instance == null)
					instance = new DatabaseHelper();
				return instance;
			}
		}

		public DbConnection GetDatabaseConnection()
		{
			DbConnection cnn = null;
			lock (sync)
			{
				if (pool.Count > 0)
					cnn = pool.Pop();
			}
			if (cnn == null)
			{
				bool created = !File.Exists(databaseFile);
				JetConnection jet = new JetConnection(databaseFile);
				jet.Open();
				if (created)
				{
					string schemaFile = Path.Combine(Path.GetDirectoryName(databaseFile), "schema.sql");
					jet.ExecuteScript(File.ReadAllText(schemaFile));
				}
				cnn = jet;
			}
			else if (cnn.State != ConnectionState.Open)
			{
				cnn.Open();
			}
			return cnn;
		}

		public void FreeDatabaseConnection(DbConnection cnn)
		{
			lock (sync)
			{
				pool.Push(cnn);
			}
		}

		public DbParameter GetDatabaseParameter(string name, DbType type)
		{
			return new JetParameter { ParameterName = name, DbType = type };
		}

		/// <summary>
		/// A command whose '?' placeholders take the values given, in order.
		/// </summary>
		public DbCommand CreateCommand(DbConnection cnn, string sql, params object[] values)
		{
			DbCommand cmd = cnn.CreateCommand();
			cmd.CommandText = sql;
			foreach (object value in values)
			{
				DbParameter p = GetDatabaseParameter("@p" + cmd.Parameters.Count, DbType.Object);
				p.Value = value;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}
	}
}
