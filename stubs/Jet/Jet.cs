// Stand-in for the Access/Jet database that the product reaches through OleDb (not available off
// Windows). It runs the product's own Jet SQL unchanged on one SQLite file through Mono.Data.Sqlite:
// '?' and '@name' placeholders are bound by position whatever the parameter's name, "select
// @@identity" answers the connection's last insert id, "alias.column" result names resolve for
// duplicate column names, and the typed getters hand back the type they ask for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace JetStandIn
{
	public class JetConnection : DbConnection
	{
		internal readonly SqliteConnection Inner;

		public JetConnection(string fileName)
		{
			Inner = new SqliteConnection("Data Source=" + fileName + ";Version=3;Default Timeout=30");
		}

		public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
		public override string Database { get { return Inner.Database; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }
		public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
		public override void Close() { Inner.Close(); }

		public override void Open()
		{
			Inner.Open();
			using (SqliteCommand pragma = new SqliteCommand("pragma busy_timeout = 30000", Inner))
			{
				pragma.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The requested isolation level is dropped and SQLite's default applies, whereas
		/// OleDbConnection.BeginTransaction passes the level to the provider.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new JetTransaction(this, Inner.BeginTransaction());
		}

		protected override DbCommand CreateDbCommand()
		{
			return new JetCommand(this);
		}

		/// <summary>Runs a script of plain SQLite statements (the schema).</summary>
		public void ExecuteScript(string sql)
		{
			using (SqliteCommand cmd = new SqliteCommand(sql, Inner))
			{
				cmd.ExecuteNonQuery();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public class JetTransaction : DbTransaction
	{
		private readonly JetConnection connection;
		internal readonly SqliteTransaction Inner;

		internal JetTransaction(JetConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }
	}

	public class JetParameter : DbParameter
	{
		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; } = true;
		public override string ParameterName { get; set; } = "";
		public override string SourceColumn { get; set; } = "";
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }
		public override int Size { get; set; }
		public override void ResetDbType() { DbType = DbType.String; }
	}

	public class JetParameterCollection : DbParameterCollection
	{
		private readonly List<DbParameter> items = new List<DbParameter>();

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
		public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
		public override void AddRange(Array values) { foreach (object value in values) Add(value); }
		public override void Clear() { items.Clear(); }
		public override bool Contains(object value) { return items.Contains((DbParameter)value); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
		public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
		public override void Remove(object value) { items.Remove((DbParameter)value); }
		public override void RemoveAt(int index) { items.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
		protected override DbParameter GetParameter(int index) { return items[index]; }
		protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
		protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
	}

	public class JetCommand : DbCommand
	{
		private JetConnection connection;
		private JetTransaction transaction;
		private readonly JetParameterCollection parameters = new JetParameterCollection();

		public JetCommand(JetConnection connection)
		{
			this.connection = connection;
		}

		public override string CommandText { get; set; }
		/// <summary>
		/// This value is stored but never given to the SQLite command, and only the busy timeout
		/// set in Open limits waits. OleDbCommand applies CommandTimeout itself.
		/// </summary>
		public override int CommandTimeout { get; set; } = 30;
		/// <summary>
		/// CommandType is ignored and CommandText always runs as SQL text, while OleDbCommand
		/// handles StoredProcedure and TableDirect differently.
		/// </summary>
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get { return connection; } set { connection = (JetConnection)value; } }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
		protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (JetTransaction)value; } }
		/// <summary>
		/// Cancel does nothing in this stub; OleDbCommand.Cancel tries to stop the running command.
		/// </summary>
		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new JetParameter(); }

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = Translate())
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public override object ExecuteScalar()
		{
			using (SqliteCommand cmd = Translate())
			{
				object result = cmd.ExecuteScalar();
				// A query that returns no rows gives DBNull.Value in this stub, where
				// OleDbCommand.ExecuteScalar returns null.
				return result ?? DBNull.Value;
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			SqliteCommand cmd = Translate();
			return new JetDataReader(cmd.ExecuteReader(behavior), CommandText, connection);
		}

		/// <summary>
		/// Builds the SQLite command: every placeholder becomes an unnamed '?', bound in the order
		/// the parameters were added, and @@identity becomes last_insert_rowid().
		/// </summary>
		private SqliteCommand Translate()
		{
			SqliteCommand cmd = new SqliteCommand(TranslateSql(CommandText), connection.Inner);
			// With no transaction assigned, the command still runs inside any transaction open on
			// the connection. OleDbCommand throws InvalidOperationException in that case.
			if (transaction != null)
				cmd.Transaction = transaction.Inner;
			foreach (DbParameter p in parameters)
			{
				// Only each parameter's value is bound. Its DbType and Size are not passed on, so
				// the value is not converted to the declared type as OleDb does.
				cmd.Parameters.Add(new SqliteParameter { Value = ToSqliteValue(p.Value) });
			}
			return cmd;
		}

		internal static string TranslateSql(string sql)
		{
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				if (c == '\'')
				{
					int end = i + 1;
					while (end < sql.Length)
					{
						if (sql[end] == '\'' && end + 1 < sql.Length && sql[end + 1] == '\'')
							end += 2;
						else if (sql[end] == '\'')
							break;
						else
							end++;
					}
					end = Math.Min(end, sql.Length - 1);
					sb.Append(sql, i, end - i + 1);
					i = end + 1;
				}
				else if (string.Compare(sql, i, "@@identity", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
				{
					sb.Append("last_insert_rowid()");
					i += 10;
				}
				else if (c == '@')
				{
					sb.Append('?');
					i++;
					while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
						i++;
				}
				else
				{
					sb.Append(c);
					i++;
				}
			}
			return sb.ToString();
		}

		internal static object ToSqliteValue(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (value is bool)
				return (bool)value ? 1 : 0;
			if (value is Enum)
				return Convert.ToInt32(value);
			return value;
		}
	}

	public class JetDataReader : DbDataReader
	{
		private readonly SqliteDataReader inner;
		private readonly string sql;
		private readonly JetConnection connection;
		private string[] origins;

		internal JetDataReader(SqliteDataReader inner, string sql, JetConnection connection)
		{
			this.inner = inner;
			this.sql = sql;
			this.connection = connection;
		}

		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }
		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override void Close() { inner.Close(); }
		public override bool NextResult() { return inner.NextResult(); }
		public override bool Read() { return inner.Read(); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
		public override IEnumerator GetEnumerator() { return ((IEnumerable)inner).GetEnumerator(); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
		public override int GetValues(object[] values) { return inner.GetValues(values); }

		public override object GetValue(int ordinal)
		{
			object value = inner.GetValue(ordinal);
			return value ?? DBNull.Value;
		}

		private object NotNull(int ordinal)
		{
			object value = GetValue(ordinal);
			if (value is DBNull)
				throw new InvalidCastException("Column " + GetName(ordinal) + " is null");
			return value;
		}

		/// <summary>
		/// These getters convert whatever SQLite stored, so an integer 1 read with GetBoolean gives
		/// true. OleDbDataReader's getters do no conversion and throw InvalidCastException when the
		/// stored type differs.
		/// </summary>
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override char GetChar(int ordinal) { return Convert.ToChar(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override Guid GetGuid(int ordinal) { return new Guid(Convert.ToString(NotNull(ordinal), CultureInfo.InvariantCulture)); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(NotNull(ordinal), CultureInfo.InvariantCulture); }
		public override string GetString(int ordinal) { return Convert.ToString(NotNull(ordinal), CultureInfo.InvariantCulture); }

		public override DateTime GetDateTime(int ordinal)
		{
			object value = NotNull(ordinal);
			if (value is DateTime)
				return (DateTime)value;
			return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }

		/// <summary>
		/// "alias.column" finds the column that the select list takes from that alias (Jet's name
		/// for a duplicated column); a bare name finds the first column of that name, ignoring case.
		/// </summary>
		public override int GetOrdinal(string name)
		{
			string alias = null;
			string column = name;
			int dot = name.IndexOf('.');
			if (dot >= 0)
			{
				alias = name.Substring(0, dot);
				column = name.Substring(dot + 1);
				if (origins == null)
					origins = ColumnOrigins();
			}
			for (int i = 0; i < inner.FieldCount; i++)
			{
				if (!string.Equals(inner.GetName(i), column, StringComparison.OrdinalIgnoreCase))
					continue;
				if (alias == null || (i < origins.Length && string.Equals(origins[i], alias, StringComparison.OrdinalIgnoreCase)))
					return i;
			}
			throw new IndexOutOfRangeException(name);
		}

		private static readonly HashSet<string> keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "from", "join", "inner", "left", "right", "outer", "on", "where", "and", "or", "not", "exists", "select", "order", "by", "group", "as", "in" };

		/// <summary>The alias that each result column comes from, by expanding the select list.</summary>
		private string[] ColumnOrigins()
		{
			// The select list is split at every comma, and only items written alias.* or
			// alias.column get an origin. A bare *, an expression, or a comma inside a function
			// call leaves null or shifted entries, so an alias.column lookup on such a query can
			// throw IndexOutOfRangeException.
			List<string> result = new List<string>();
			Match m = Regex.Match(sql, @"^\s*select\s+(.*?)\s+from\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success)
				return result.ToArray();
			List<string> tokens = new List<string>();
			foreach (Match t in Regex.Matches(m.Groups[2].Value, @"\w+|\S"))
				tokens.Add(t.Value);
			foreach (string item in m.Groups[1].Value.Split(','))
			{
				Match star = Regex.Match(item.Trim(), @"^(\w+)\.\*$");
				Match qualified = Regex.Match(item.Trim(), @"^(\w+)\.\w+$");
				if (star.Success)
				{
					string table = TableOfAlias(tokens, star.Groups[1].Value);
					int count = CountColumns(table);
					for (int i = 0; i < count; i++)
						result.Add(star.Groups[1].Value);
				}
				else if (qualified.Success)
					result.Add(qualified.Groups[1].Value);
				else
					result.Add(null);
			}
			return result.ToArray();
		}

		private static string TableOfAlias(List<string> tokens, string alias)
		{
			for (int i = 1; i < tokens.Count; i++)
			{
				if (!string.Equals(tokens[i], alias, StringComparison.OrdinalIgnoreCase))
					continue;
				if (i + 1 < tokens.Count && tokens[i + 1] == ".")
					continue;
				int t = i - 1;
				if (string.Equals(tokens[t], "as", StringComparison.OrdinalIgnoreCase) && t > 0)
					t--;
				if (!keywords.Contains(tokens[t]) && Regex.IsMatch(tokens[t], @"^\w+$"))
					return tokens[t];
			}
			return alias;
		}

		private int CountColumns(string table)
		{
			int count = 0;
			using (SqliteCommand cmd = new SqliteCommand("pragma table_info(" + table + ")", connection.Inner))
			using (SqliteDataReader r = cmd.ExecuteReader())
			{
				while (r.Read())
					count++;
			}
			return count;
		}
	}
}
