// Stand-in for LANDETRO.Common.JetMaintenance, the Jet compaction component, over the SQLite
// files of the OleDb stand-in beside it: the compacted copy of a database is left at its name
// plus ".new".
using System;
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace LANDETRO.Common.JetMaintenance
{
	public interface IJetMan
	{
		void init(string settings);
		void uninit();
	}

	public interface IJetManAsynchCompact
	{
		void startCompact(string provider, string dataSource);
		void terminateCompact();
	}

	public class JetManClass : IJetMan, IJetManAsynchCompact
	{
		private SqliteCommand m_running;

		public void init(string settings)
		{
		}

		public void uninit()
		{
		}

		public void startCompact(string provider, string dataSource)
		{
			OleDbConnection source = new OleDbConnection();
			source.ConnectionString = "Provider=" + provider + ";Data Source=" + dataSource;
			string compacted = source.DataSource + ".new";
			File.Delete(compacted);
			source.Open();
			try
			{
				m_running = source.sqlite.CreateCommand();
				m_running.CommandText = "VACUUM INTO @target";
				m_running.Parameters.Add(new SqliteParameter("@target", compacted));
				m_running.ExecuteNonQuery();
			}
			finally
			{
				m_running = null;
				source.Close();
			}
		}

		public void terminateCompact()
		{
			SqliteCommand running = m_running;
			if(running != null)
				running.Cancel();
		}
	}
}
