// Stand-in for the Jet engine behind System.Data.OleDb, which Mono does not implement: the
// provider's classes over SQLite (Mono.Data.Sqlite). It is compiled as source into the assembly
// that uses it, where its types take the place of Mono's (warning CS0436 there). "Data Source" of
// the connection string is the database file; the Jet SQL is read as Jet would read it: positional
// ? parameters, DELETE * FROM, and the literals yes and no.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// Each execution rewrites the Jet text through toSqlite into a new SqliteCommand on the
	/// connection's SqliteConnection, which Open creates over the Data Source file and Close
	/// disposes. Parameters are bound by their position in the collection.
	/// </summary>
	public enum OleDbType
	{
		Boolean,
		Integer,
		VarWChar
	}

	public class OleDbConnection : DbConnection
	{
		private string connectionString = "";
		internal SqliteConnection sqlite;

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		/// <summary>
		/// The Data Source value of the connection string: the database file.
		/// </summary>
		public override string DataSource
		{
			get
			{
				Match m = Regex.Match(connectionString, "(?:^|;)\\s*Data Source\\s*=\\s*(\"[^\"]*\"|[^;]*)", RegexOptions.IgnoreCase);
				return m.Groups[1].Value.Trim('"').Replace('\\', IO.Path.DirectorySeparatorChar);
			}
		}

		public override string Database { get { return ""; } }
		public override string ServerVersion { get { return "Jet 4.0 (SQLite " + SqliteConnection.SQLiteVersion + ")"; } }

		public override ConnectionState State
		{
			get { return sqlite == null ? ConnectionState.Closed : sqlite.State; }
		}

		public override void Open()
		{
			if(!IO.File.Exists(DataSource))
				throw new OleDbException("Could not find file '" + DataSource + "'.");
			sqlite = new SqliteConnection("Data Source=" + DataSource + ";Pooling=False");
			sqlite.Open();
		}

		public override void Close()
		{
			if(sqlite != null)
			{
				sqlite.Close();
				sqlite.Dispose();
				sqlite = null;
			}
		}

		public static void ReleaseObjectPool()
		{
			SqliteConnection.ClearAllPools();
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			// Jet through OleDb supports transactions; here BeginTransaction always throws
			// NotSupportedException.
			throw new NotSupportedException();
		}

		protected override DbCommand CreateDbCommand()
		{
			OleDbCommand command = new OleDbCommand();
			command.Connection = this;
			return command;
		}

		protected override void Dispose(bool disposing)
		{
			Close();
			base.Dispose(disposing);
		}
	}

	public class OleDbException : DbException
	{
		public OleDbException(string message) : base(message)
		{
		}
	}

	public class OleDbCommand : DbCommand
	{
		private OleDbParameterCollection parameters = new OleDbParameterCollection();
		private SqliteCommand running;

		public OleDbCommand()
		{
			CommandType = CommandType.Text;
			UpdatedRowSource = UpdateRowSource.None;
		}

		public override string CommandText { get; set; }
		/// <summary>
		/// This is never read and is 0 by default, whereas OleDbCommand defaults to 30 seconds.
		/// </summary>
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public new OleDbConnection Connection { get; set; }

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set { Connection = (OleDbConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		protected override DbTransaction DbTransaction { get; set; }

		/// <summary>
		/// The SQLite command for the Jet text: each ? outside a quoted literal becomes the next
		/// parameter, yes and no become 1 and 0, DELETE * FROM becomes DELETE FROM.
		/// </summary>
		private SqliteCommand toSqlite()
		{
			if(Connection == null || Connection.sqlite == null)
				throw new InvalidOperationException("The connection is not open.");
			SqliteCommand command = Connection.sqlite.CreateCommand();
			StringBuilder sql = new StringBuilder();
			int next = 0;
			foreach(Match m in Regex.Matches(Regex.Replace(CommandText, "^\\s*DELETE\\s+\\*\\s+FROM", "DELETE FROM", RegexOptions.IgnoreCase),
				"'[^']*'|\"[^\"]*\"|\\?|\\b[A-Za-z_]\\w*\\b|[^'\"?A-Za-z_]+"))
			{
				string token = m.Value;
				if(token == "?")
				{
					if(next >= parameters.Count)
						throw new OleDbException("No value given for one or more required parameters.");
					string name = "@p" + next;
					// Values are bound as they are, and OleDbType, Size and Direction are ignored,
					// whereas OleDb converts each value to its parameter's OleDbType.
					command.Parameters.Add(new SqliteParameter(name, parameters[next].Value ?? DBNull.Value));
					next++;
					token = name;
				}
				else if(string.Compare(token, "yes", true) == 0 || string.Compare(token, "true", true) == 0)
					token = "1";
				else if(string.Compare(token, "no", true) == 0 || string.Compare(token, "false", true) == 0)
					token = "0";
				sql.Append(token);
			}
			command.CommandText = sql.ToString();
			return command;
		}

		public override int ExecuteNonQuery()
		{
			using(SqliteCommand command = toSqlite())
			{
				running = command;
				try { return command.ExecuteNonQuery(); }
				finally { running = null; }
			}
		}

		public override object ExecuteScalar()
		{
			using(SqliteCommand command = toSqlite())
			{
				return command.ExecuteScalar();
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return toSqlite().ExecuteReader(behavior);
		}

		public override void Cancel()
		{
			// Only an ExecuteNonQuery in progress can be cancelled, because scalar and reader
			// executions never set running.
			SqliteCommand command = running;
			if(command != null)
				command.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new OleDbParameter();
		}
	}

	public class OleDbParameter : DbParameter
	{
		private OleDbType oleDbType = OleDbType.VarWChar;

		public OleDbParameter()
		{
			Direction = ParameterDirection.Input;
			SourceVersion = DataRowVersion.Current;
		}

		public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn) : this()
		{
			ParameterName = name;
			OleDbType = dataType;
			Size = size;
			SourceColumn = srcColumn;
		}

		public OleDbParameter(string parameterName, OleDbType dbType, int size, ParameterDirection direction, bool isNullable,
			byte precision, byte scale, string srcColumn, DataRowVersion srcVersion, object value)
			: this(parameterName, dbType, size, srcColumn)
		{
			Direction = direction;
			IsNullable = isNullable;
			SourceVersion = srcVersion;
			Value = value;
		}

		public OleDbType OleDbType
		{
			get { return oleDbType; }
			set { oleDbType = value; }
		}

		public override DbType DbType
		{
			get
			{
				switch(oleDbType)
				{
					case OleDbType.Boolean: return DbType.Boolean;
					case OleDbType.Integer: return DbType.Int32;
					default: return DbType.String;
				}
			}
			set
			{
				oleDbType = value == DbType.Boolean ? OleDbType.Boolean : value == DbType.Int32 ? OleDbType.Integer : OleDbType.VarWChar;
			}
		}

		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			oleDbType = OleDbType.VarWChar;
		}
	}

	public class OleDbParameterCollection : DbParameterCollection
	{
		private List<DbParameter> items = new List<DbParameter>();

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return items; } }

		/// <summary>
		/// Any DbParameter is accepted, even one already in this or another collection, which
		/// OleDbParameterCollection refuses.
		/// </summary>
		public override int Add(object value)
		{
			items.Add((DbParameter)value);
			return items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach(object value in values)
				Add(value);
		}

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

	/// <summary>
	/// This has only the members of DbDataAdapter, without the constructors taking a command, or a
	/// query and a connection, that OleDbDataAdapter has.
	/// </summary>
	public class OleDbDataAdapter : DbDataAdapter
	{
	}
}
