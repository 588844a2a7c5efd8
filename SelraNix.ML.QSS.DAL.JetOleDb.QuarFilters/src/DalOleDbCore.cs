/*
 * Keeps one shared OLE DB connection to a Jet database and runs periodic compaction of that
 * database in the background. initQssDal reads the provider, file paths and timer settings, builds
 * the connection string, opens the connection and starts the maintenance timer. Each data call
 * first takes a reader lock, waiting at most 2.5 s and returning QSS_OPERATION_BUSY if it cannot
 * get it, and then locks the connection object so only one command runs on it at a time.
 * Compaction and uninitQssDal take the writer lock, so they wait for running calls to finish and
 * keep new calls out while the connection is closed or replaced. Compaction runs on a worker
 * thread that signals an event. The control thread waits for that event or for shutdown, may then
 * archive the old file and install the compacted one, and reopens the connection.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

using System.Collections;
using System.Threading;
using System.Timers;
using System.Configuration;

using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters
{
	/// <summary>
	/// Summary description for DalOleDbCore.
	/// </summary>
	public class DalOleDbCore
	{
		/// <summary>
		/// Logging context, created and initialised in the constructor and used for debug output by
		/// init, uninit and maintenance.
		/// </summary>
		private IMcx					m_mcx;

		/// <summary>
		/// Set by initQssDal; compaction passes both values to the job and builds the .bak, .new
		/// and archive paths from the data source.
		/// </summary>
		string							m_strProvider;
		string							m_strDataSource;

		/// <summary>
		/// Full connection string built by initQssDal; every reopen after compaction reads it back
		/// through the property.
		/// </summary>
		private string					m_strConnection;

		public string strConnection
		{
			get
			{
				return m_strConnection;
			}
			set
			{
				m_strConnection = value;
			}
		}

		/// <summary>
		/// The single connection shared by all data calls. Compaction and uninitQssDal may replace
		/// it or set it to null, so other code only touches it while holding the reader lock.
		/// </summary>
		private OleDbConnection			m_connection;
		/// <summary>
		/// Data calls are readers, so several can hold it at once; the lock on the connection then
		/// runs them one at a time. Closing or replacing the connection needs the writer lock.
		/// </summary>
		private ReaderWriterLock		m_connection_rwl;

		/// <summary>
		/// Raises onMaintenanceInterval on a thread-pool thread, so compaction runs alongside data
		/// calls; initQssDal sets it up and starts it.
		/// </summary>
		private System.Timers.Timer		m_timer;
		/// <summary>
		/// Set once by uninitQssDal. It is slot 0 of the wait array in doDatabaseCompaction, so a
		/// compaction that is waiting on its worker stops waiting.
		/// </summary>
		private ManualResetEvent		m_evtShutdown;

		/// <summary>
		/// Signalled means no compaction is running, so it starts set. doDatabaseMaintenance resets
		/// it to claim a run and sets it again when the run ends.
		/// </summary>
		private ManualResetEvent		m_evtCompactionInProgress;

		public DalOleDbCore()
		{
			m_mcx			= new LANDETRO.Common.ModuleContext.McxImpl();
			m_mcx.initContext(TRACERTYPE.TRACER_SELF);
			m_strProvider		= null;
			m_strDataSource		= null;

			// Created with no connection string; initQssDal must be called before any data call so
			// it is configured and opened.
			m_connection		= new OleDbConnection();

			m_connection_rwl	= new ReaderWriterLock();

			m_evtCompactionInProgress
								= new ManualResetEvent(true);

			m_timer				= new System.Timers.Timer();
			m_evtShutdown		= new ManualResetEvent(false);
		}

		/// <summary>
		/// Returns QSS_OPERATION_FAILED if any of the four required keys is missing. The provider
		/// and data source fields may already be set when a later key turns out to be missing.
		/// Exceptions from File.Delete or Open are not caught.
		/// </summary>
		public QSSRESULT initQssDal(IDictionary dalProps)
		{
			string strProvider,strDataSource,strMetaDataDir,strMetaDataLockFilename;
			string strFullLockFilename;
			string strConnection;

			// The timer period is interval × multiplier milliseconds. With the defaults this is 4
			// × 3,600,000 = 14,400,000 ms, which is four hours.
			int nMaintenanceInterval							= 4;

			const int millisInMinute						= 60000;
			int nMaintenanceMultiplier						= 1 * 60 * millisInMinute;	// Hourly

			try
			{
				// A missing setting passes null to int.Parse, which throws, as does non-numeric
				// text. Both cases fall back to the default.
				nMaintenanceMultiplier						= int.Parse(ConfigurationSettings.AppSettings["DalOleDbMaintenanceIntervalMultiplier"]);
			}
			catch(Exception)
			{
				nMaintenanceMultiplier						= 1 * 60 * millisInMinute;	// Hourly
			}

			try
			{
				nMaintenanceInterval						= int.Parse(ConfigurationSettings.AppSettings["DalOleDbMaintenanceInterval"]);
			}
			catch(Exception)
			{
				nMaintenanceInterval						= 4;	// Quarterly
			}

			// Clamped so the shortest period is 1 × 60,000 ms. For example, settings of 0 and 500
			// become 1 and 60,000.
			if(nMaintenanceInterval < 1)
			{
				nMaintenanceInterval						= 1;
			}
			if(nMaintenanceMultiplier < millisInMinute)
			{
				nMaintenanceMultiplier						= millisInMinute;
			}

			System.Diagnostics.Trace.WriteLine("Maintenance interval: " + nMaintenanceInterval.ToString());
			System.Diagnostics.Trace.WriteLine("Maintenance interval multiplier: " + nMaintenanceMultiplier.ToString());

			// Obtain provider
			if(dalProps.Contains("http://qss/dal/provider"))
			{
				strProvider				= (string)dalProps["http://qss/dal/provider"];
				m_strProvider			= strProvider;
			}
			else
				return QSSRESULT.QSS_OPERATION_FAILED;

			// Obtain data source
			if(dalProps.Contains("http://qss/dal/datasource"))
			{
				strDataSource			= (string)dalProps["http://qss/dal/datasource"];
				m_strDataSource			= strDataSource;
			}
			else
				return QSSRESULT.QSS_OPERATION_FAILED;

			// Obtain metadata directory
			if(dalProps.Contains("http://qss/dal/metadatadir"))
			{
				strMetaDataDir			= (string)dalProps["http://qss/dal/metadatadir"];
			}
			else
				return QSSRESULT.QSS_OPERATION_FAILED;

			// Obtain metadata lock filename
			if(dalProps.Contains("http://qss/dal/metadatalockfilename"))
			{
				strMetaDataLockFilename	= (string)dalProps["http://qss/dal/metadatalockfilename"];
			}
			else
				return QSSRESULT.QSS_OPERATION_FAILED;

			// The directory and file name are joined with a backslash. File.Delete does not throw
			// when the file itself is absent.
			strFullLockFilename			= strMetaDataDir + "\\" + strMetaDataLockFilename;
			File.Delete(strFullLockFilename);	// Delete zombie .ldb files left after a system crash

			// Only the provider value is quoted; the data source is inserted as given. Share Deny
			// None leaves the file open to other connections.
			strConnection				= "Provider=\"" + strProvider + "\";" +
											"Data Source=" + strDataSource + ";" +
											"Mode=Share Deny None;" +
											"persist security info=False;" +
											"Extended Properties=;" +
											"Jet OLEDB:Engine Type=5;" +
											"Jet OLEDB:Database Locking Mode=1;" +
											"Jet OLEDB:Global Bulk Transactions=1;" +
											"Jet OLEDB:Global Partial Bulk Ops=2;" +
											"Jet OLEDB:Encrypt Database=False;" +
											"Jet OLEDB:Create System Database=False;" +
											"Jet OLEDB:Don't Copy Locale on Compact=False;" +
											"Jet OLEDB:Compact Without Replica Repair=False;" +
											"Jet OLEDB:SFP=False;" +
											"Jet OLEDB:System database=;" +
											"Jet OLEDB:Registry Path=;";

			// Stored through the property so the compaction code can reopen with the same
			// settings.
			this.strConnection			= strConnection;

			m_connection.ConnectionString
										= strConnection;
			m_connection.Open();

			// The handler is attached on every call to initQssDal.
			m_timer.Elapsed				+= new System.Timers.ElapsedEventHandler(this.onMaintenanceInterval);
			// For example, 4 × 3,600,000 = 14,400,000 ms.
			m_timer.Interval			= nMaintenanceInterval * nMaintenanceMultiplier;	// milliseconds
			m_timer.Enabled				= true;
			m_timer.Start();	

			m_mcx.logDebugInfo(string.Format("CLR Version {0}",Environment.Version.ToString()));
			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/// <summary>
		/// The timer is stopped first so no new maintenance starts. The shutdown event then
		/// releases a compaction that is waiting, and its writer lock must be released before this
		/// method can proceed. Afterwards the connection field is null.
		/// </summary>
		public QSSRESULT uninitQssDal()
		{
			m_mcx.logDebugInfo("Dal::uninitQssDal...");

			m_timer.Stop();
			m_timer.Enabled				= false;

			// Request service shut down
			m_evtShutdown.Set();

			// Obtain write access to the database connection
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting...");
			// The writer lock waits for the readers still using the connection and keeps new ones
			// out while it is closed.
			m_connection_rwl.AcquireWriterLock(-1);
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting...ok");

			// Compaction may have left the field null when reopening failed.
			if(m_connection != null)
			{
				if(m_connection.State != ConnectionState.Closed)
				{
					m_connection.Close();
				}
				m_connection.Dispose();
				m_connection			= null;
			}
			m_connection_rwl.ReleaseWriterLock();

			m_mcx.logDebugInfo("Dal::uninitQssDal...ok");
			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}
        
#region	---	---	BEGIN --- General interface --- ---	---
		/// <summary>
		/// Returns BUSY with a null DataSet if the reader lock is not granted within 2500 ms.
		/// Exceptions from Fill propagate after the command and adapter are disposed and the reader
		/// lock is released.
		/// </summary>
		public QSSRESULT getDataSetFromQuery(string strSelectQuery,out DataSet dataSet)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				dataSet					= null;
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			// Procure a new DataAdapter and DataSet
			OleDbCommand	selectCommand	= new OleDbCommand();
			OleDbDataAdapter
							dataAdapter		= new OleDbDataAdapter();
			dataSet							= new DataSet();

			// Assemble the query
			selectCommand.CommandText	= strSelectQuery;
			dataAdapter.SelectCommand	= selectCommand;
			selectCommand.Connection	= m_connection;

			try
			{
				// The reader lock lets several calls in at once; locking the connection object
				// makes their commands run one at a time. If compaction left the field null, lock
				// throws and the finally still releases the reader lock.
				lock(m_connection)
				{
					dataAdapter.Fill(dataSet);
				}
			}
			finally
			{
				dataAdapter.Dispose();
				selectCommand.Dispose();

				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/// <summary>
		/// The caller's command has its Connection replaced with the shared one and is cast to
		/// OleDbCommand. Results land in a table named "Table". The command is not disposed here,
		/// so the caller still owns it.
		/// </summary>
		public QSSRESULT getDataSetFromCommand(IDbCommand command,out DataSet dataSet)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				dataSet						= null;
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			// Procure a new OleDbDataAdapter and DataSet
			OleDbDataAdapter	dataAdapter	= new OleDbDataAdapter();
			dataSet							= new DataSet();

			dataAdapter.SelectCommand		= (OleDbCommand)command;
			command.Connection				= m_connection;

			try
			{
				lock(m_connection)
				{
					dataAdapter.Fill(dataSet,"Table");
				}
			}
			finally
			{
				dataAdapter.Dispose();

				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/// <summary>
		/// The affected-row count from ExecuteNonQuery is discarded; success only means no
		/// exception was thrown.
		/// </summary>
		public QSSRESULT executeNonQuery(string strCommandText)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			// Procure a new command
			OleDbCommand	command		= new OleDbCommand();

			// Assemble the query
			command.CommandText			= strCommandText;
			command.Connection			= m_connection;

			try
			{
				lock(m_connection)
				{
					command.ExecuteNonQuery();
				}
			}
			finally
			{
				command.Dispose();

				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/// <summary>
		/// Unlike getDataSetFromCommand, this disposes the caller's command in the finally block,
		/// so the caller must not reuse it.
		/// </summary>
		public QSSRESULT executeNonQueryCommand(OleDbCommand command)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			command.Connection			= m_connection;

			try
			{
				lock(m_connection)
				{
					command.ExecuteNonQuery();
				}
			}
			finally
			{
				command.Dispose();
				
				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}
#endregion	---	---	END	--- General interface --- ---	---

#region	---	---	BEGIN --- QuarFilterProps interface --- ---	---
		/*
		 *	GET QuarFilterProps base table
		 */
		public QSSRESULT getDataSetQuarFilterProps(out DataSet dsQuarFilterProps)
		{
			// Returns an empty typed DataSet without touching the database or any lock. Callers
			// fill it and pass it to the insert or update method.
			dsQuarFilterProps				= new SelraNix.ML.QSS.DAL.JET.QuarFilters.DataSetQuarFilterProps();
			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/*
		 *	INSERT QuarFilterProps
		 */
		private OleDbDataAdapter getInsertDataAdapterQuarFilterProps()
		{
			// OLE DB binds '?' markers by position, so the order of the Parameters.Add calls must
			// match the column list. Each parameter takes its value from the DataRow column named
			// as its source column.
			OleDbCommand			insertCommand	= new OleDbCommand();
			OleDbDataAdapter		dataAdapter		= new OleDbDataAdapter();

			insertCommand.CommandText				= "INSERT INTO quarfilterprops(" +
															"fltrssprivguidflag, " +
															"fltrssprivguid, " +
															"fltrssflag, " +
															"fltrssupdateinterval, " +
															"fltrssmaxitems, " +
															"fltautprgflag, " +
															"fltautprginterval, " +
															"fltdefstring, " +
															"fltsysflag, " +
															"fltdisplayname, " +
															"fltid) " +
														"VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
			insertCommand.Connection				= m_connection;

			// Boolean parameters get size 2 and fltid gets 255. Size 0 on the integer and text
			// parameters leaves the length to the value.
			insertCommand.Parameters.Add(new OleDbParameter("fltrssprivguidflag",OleDbType.Boolean,2,"fltrssprivguidflag"));
			insertCommand.Parameters.Add(new OleDbParameter("fltrssprivguid",OleDbType.VarWChar,255,"fltrssprivguid"));
			insertCommand.Parameters.Add(new OleDbParameter("fltrssflag",OleDbType.Boolean,2,"fltrssflag"));
			insertCommand.Parameters.Add(new OleDbParameter("fltrssupdateinterval",OleDbType.Integer,0,"fltrssupdateinterval"));
			insertCommand.Parameters.Add(new OleDbParameter("fltrssmaxitems",OleDbType.Integer,0,"fltrssmaxitems"));
			insertCommand.Parameters.Add(new OleDbParameter("fltautprgflag",OleDbType.Boolean,2,"fltautprgflag"));
			insertCommand.Parameters.Add(new OleDbParameter("fltautprginterval",OleDbType.Integer,0,"fltautprginterval"));
			insertCommand.Parameters.Add(new OleDbParameter("fltdefstring",OleDbType.VarWChar,0,"fltdefstring"));
			insertCommand.Parameters.Add(new OleDbParameter("fltsysflag",OleDbType.Boolean,2,"fltsysflag"));
			insertCommand.Parameters.Add(new OleDbParameter("fltdisplayname",OleDbType.VarWChar,0,"fltdisplayname"));
			insertCommand.Parameters.Add(new OleDbParameter("fltid",OleDbType.VarWChar,255,"fltid"));
			
			// Only InsertCommand is set, so DataAdapter.Update throws if the DataSet holds
			// modified or deleted rows.
			dataAdapter.InsertCommand				= insertCommand;

			// Table/column names that differ in destination database
			dataAdapter.TableMappings.AddRange(new DataTableMapping[]
												{
													new DataTableMapping("Table","quarfilterprops",new DataColumnMapping[]
																					{
																					new DataColumnMapping("fltautprgflag",		"fltautprgflag"),
																					new DataColumnMapping("fltautprginterval",	"fltautprginterval"),
																					new DataColumnMapping("fltrssflag",			"fltrssflag"),
																					new DataColumnMapping("fltrssupdateinterval","fltrssupdateinterval"),
																					new DataColumnMapping("fltrssmaxitems",		"fltrssmaxitems"),
																					new DataColumnMapping("fltrssprivguidflag",	"fltrssprivguidflag"),
																					new DataColumnMapping("fltrssprivguid",		"fltrssprivguid"),
																					new DataColumnMapping("fltdefstring",		"fltdefstring"),
																					new DataColumnMapping("fltsysflag",			"fltsysflag"),
																					new DataColumnMapping("fltdisplayname",		"fltdisplayname"),
																					new DataColumnMapping("fltid",				"fltid")
																					})
												});

			return dataAdapter;
		}

		/// <summary>
		/// Builds the adapter after the reader lock is granted, so the connection it captures
		/// cannot be replaced by compaction before Update runs. Each added row becomes one INSERT.
		/// </summary>
		public QSSRESULT insertQuarFilterProps(DataSet dsQuarFilterProps)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			// Obtain a DataAdapter
			OleDbDataAdapter		dataAdapter		= getInsertDataAdapterQuarFilterProps();

			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarFilterProps);
				}
			}
			finally
			{
				// The reader lock is released before the adapter is disposed.
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/*
		 *	UPDATE QuarFilterProps
		 */
		private OleDbDataAdapter getUpdateDataAdapterQuarFilterProps()
		{
			// fltid is the last parameter because it feeds the WHERE marker, which comes last in
			// the statement text.
			OleDbCommand	updateCommand	= new OleDbCommand();
			OleDbDataAdapter dataAdapter	= new OleDbDataAdapter();

			updateCommand.CommandText		= "UPDATE quarfilterprops SET "	+
													"fltrssprivguidflag = ?," +
													"fltrssprivguid = ?," +
													"fltrssflag = ?," +
													"fltrssupdateinterval = ?," +
													"fltrssmaxitems = ?," +
													"fltautprgflag = ?," +
													"fltautprginterval = ?," +
													"fltdefstring = ?," +
													"fltsysflag = ?," +
													"fltdisplayname = ? " +
											"WHERE (fltid = ?)";

			updateCommand.Connection		= m_connection;

			updateCommand.Parameters.Add(new OleDbParameter("fltrssprivguidflag",OleDbType.Boolean,2,"fltrssprivguidflag"));
			updateCommand.Parameters.Add(new OleDbParameter("fltrssprivguid",OleDbType.VarWChar,255,"fltrssprivguid"));
			updateCommand.Parameters.Add(new OleDbParameter("fltrssflag",OleDbType.Boolean,2,"fltrssflag"));
			updateCommand.Parameters.Add(new OleDbParameter("fltrssupdateinterval",OleDbType.Integer,0,"fltrssupdateinterval"));
			updateCommand.Parameters.Add(new OleDbParameter("fltrssmaxitems",OleDbType.Integer,0,"fltrssmaxitems"));
			updateCommand.Parameters.Add(new OleDbParameter("fltautprgflag",OleDbType.Boolean,2,"fltautprgflag"));
			updateCommand.Parameters.Add(new OleDbParameter("fltautprginterval",OleDbType.Integer,0,"fltautprginterval"));
			updateCommand.Parameters.Add(new OleDbParameter("fltdefstring",OleDbType.VarWChar,0,"fltdefstring"));
			updateCommand.Parameters.Add(new OleDbParameter("fltsysflag",OleDbType.Boolean,2,"fltsysflag"));
			updateCommand.Parameters.Add(new OleDbParameter("fltdisplayname",OleDbType.VarWChar,0,"fltdisplayname"));
			updateCommand.Parameters.Add(new OleDbParameter("fltid",OleDbType.VarWChar,255,"fltid"));
			
			// The same UPDATE serves as both insert and update command. Rows in the Added state
			// are therefore also sent as an UPDATE matched by fltid.
			dataAdapter.InsertCommand		= updateCommand;
			dataAdapter.UpdateCommand		= updateCommand;

			// Table/column names that differ in destination database
			dataAdapter.TableMappings.AddRange(new DataTableMapping[]
				{
					new DataTableMapping("Table","quarfilterprops",new DataColumnMapping[]
					{
					new DataColumnMapping("fltautprgflag",		"fltautprgflag"),
					new DataColumnMapping("fltautprginterval",	"fltautprginterval"),
					new DataColumnMapping("fltrssflag",			"fltrssflag"),
					new DataColumnMapping("fltrssupdateinterval","fltrssupdateinterval"),
					new DataColumnMapping("fltrssmaxitems",		"fltrssmaxitems"),
					new DataColumnMapping("fltrssprivguidflag",	"fltrssprivguidflag"),
					new DataColumnMapping("fltrssprivguid",		"fltrssprivguid"),
					new DataColumnMapping("fltdefstring",		"fltdefstring"),
					new DataColumnMapping("fltsysflag",			"fltsysflag"),
					new DataColumnMapping("fltdisplayname",		"fltdisplayname"),
					new DataColumnMapping("fltid",				"fltid")
					})
				});

			return dataAdapter;
		}
		/// <summary>
		/// Same locking pattern as insertQuarFilterProps, using the adapter with the UPDATE
		/// command.
		/// </summary>
		public QSSRESULT updateQuarFilterProps(DataSet dsQuarFilterProps)
		{
			/*
			 *	STEP 1: Synchronise with the ReaderWriterLock
			 */
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch(Exception)
			{
				return QSSRESULT.QSS_OPERATION_BUSY;
			}

			// Obtain a DataAdapter
			OleDbDataAdapter		dataAdapter		= getUpdateDataAdapterQuarFilterProps();

			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarFilterProps);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}
#endregion

#region	---	---	BEGIN --- Backend Logic --- ---	---
		/*
		 *	Wait until write access is permitted
		 */
		public QSSRESULT waitWriteClearance()
		{
			//
			//	N.B.	DEADLOCK POSSIBILITY
			//			THIS IS TWO LOCKING SEMANTICS USED FOR THE SAME RESOURCE
			//			BUT SEQUENTIALLY, NOT ALTERNATIVELY.
			//
			m_connection_rwl.AcquireReaderLock(-1);
			// Released at once: the blocking acquire only waits until no writer holds the lock.
			// Returning therefore means that any compaction or uninitQssDal running at the time
			// has finished.
			m_connection_rwl.ReleaseReaderLock();

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}

		/// <summary>
		/// Holds the writer lock for the whole run. Exceptions from the steps escape to the caller,
		/// but only after the finally blocks have tried to reopen the connection and released the
		/// lock.
		/// </summary>
		public void doDatabaseCompaction()
		{
			// For a data source "q.mdb", the backup path is "q.mdb.bak" and the compaction output
			// path is "q.mdb.new".
			string	strActiveFilename			= m_strDataSource;
			string	strBackupFilename			= strActiveFilename;
			strBackupFilename					= strBackupFilename + ".bak";

			string	strNewFilename				= m_strDataSource;
			strNewFilename						= strNewFilename + ".new";

			// Indices matter: WaitAny returns the slot index. Slot 0 is shutdown, and the job sets
			// 1 on success, 2 on failure and 3 when abandoned.
			ManualResetEvent[]	events			= new ManualResetEvent[4]{	this.m_evtShutdown,
																				new ManualResetEvent(false),
																				new ManualResetEvent(false),
																				new ManualResetEvent(false)};
			// -1 means no outcome yet; archiving needs exactly 1 (success).
			int		nResultIndex				= -1;
			bool	boolShutdown				= false;

			AsynchCompactionJob	jobCompact;
			Thread				threadCompact;

			/*
			 *	STEP 1:
			 *		Acquire write access to the database connection.
			 */
			m_connection_rwl.AcquireWriterLock(-1);
			// Ensures the worker's events are closed and the writer lock is released on every
			// path, including the early return.
			try
			{
				try
				{
					/*
					 *	STEP 2: 
					 *		Close the database connection forcefully
					 */
					if(m_connection != null && m_connection.State != ConnectionState.Closed)
					{
						// Close and dispose release this connection. ReleaseObjectPool and
						// GC.Collect then let pooled provider objects go, so nothing here keeps
						// the file open while it is compacted. A connection that is already closed
						// is left as it is and reopened in STEP 5.2.
						m_connection.Close();
						m_connection.Dispose();
						m_connection		= null;

						OleDbConnection.ReleaseObjectPool();
						GC.Collect();
					}

					/*
					 *	STEP 3: 
					 *		Initialise the background asynchronous compaction job object
					 */
					jobCompact				= null;
					try
					{
						// If the job cannot be created or initialised, the connection is reopened
						// at once and the method returns without compacting.
						jobCompact			= new AsynchCompactionJob(events,m_strProvider,m_strDataSource);
						jobCompact.init();
					}
					catch(Exception eException)
					{
						System.Diagnostics.Trace.WriteLine("Error:Initializing asynchJob..." + "EXCEPTION:" + eException.Message);

						// Create a new instance of m_connection
						try
						{
							System.Diagnostics.Trace.WriteLine("Opening fresh connection...");

							m_connection		= new OleDbConnection();

							m_connection.ConnectionString
												= strConnection;
							m_connection.Open();

							System.Diagnostics.Trace.WriteLine("Opening fresh connection...ok");
						}
						catch(Exception)
						{
							System.Diagnostics.Trace.WriteLine("Opening fresh connection...FAILED!!!");
							m_connection	= null;
						}
						// Returning here still runs the outer finally blocks. STEP 5.2 leaves the
						// connection opened here in place and the writer lock is released.
						return;
					}

					// A background thread does not keep the process alive at exit.
					threadCompact			= new Thread(new ThreadStart(jobCompact.runJob));
					threadCompact.ApartmentState
											= ApartmentState.MTA;
					threadCompact.IsBackground
											= true;

					/*
					 *	STEP 4: 
					 *		Initiate the compaction
					 */
					System.Diagnostics.Trace.WriteLine("Launching worker thread...");
					threadCompact.Start();
					System.Diagnostics.Trace.WriteLine("Launching worker thread...ok");

					System.Diagnostics.Trace.WriteLine("Control thread waiting...");
					// Blocks with no timeout until shutdown or one of the job's three outcome
					// events.
					nResultIndex			= WaitHandle.WaitAny(events);
					switch(nResultIndex)
					{
						case 0:		// ---	Shutdown
									System.Diagnostics.Trace.WriteLine("Control thread waiting...Shutdown event received.");
									boolShutdown= true;

									// The thread is aborted and the job is asked to stop. runJob
									// sets slot 3 when it catches the abort, which ends the second
									// wait.
									threadCompact.Abort();
									jobCompact.terminateRunningJob();

									// In this sub-array the indices shift down by one: 0 is
									// success, 1 failure, 2 abandoned.
									ManualResetEvent[] compactionEvents	= new ManualResetEvent[3]{	events[1],
																											events[2],
																											events[3]};

									System.Diagnostics.Trace.WriteLine("Control thread waiting...");
									int nJetResultIndex					= WaitHandle.WaitAny(compactionEvents);
									switch(nJetResultIndex)
									{
										case 0:		// ---	Job Success
													System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Success event received.");
													break;
										case 1:		// ---	Job Failure
													System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Failure event received.");
													break;
										case 2:		// ---	Job Abandoned
													System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Abandoned event received.");
													break;
										default:	// ---	?
													System.Diagnostics.Trace.WriteLine("Control thread waiting...Unrecognized event received.");
													break;
									}
									break;
						case 1:		// ---	Job Success
									System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Success event received.");
									break;
						case 2:		// ---	Job Failure
									System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Failure event received.");
									break;
						case 3:		// ---	Job Abandoned
									System.Diagnostics.Trace.WriteLine("Control thread waiting...Job Abandoned event received.");
									break;
						default:	// ---	?
									System.Diagnostics.Trace.WriteLine("Control thread waiting...Unrecognized event received.");
									break;
					}
					System.Diagnostics.Trace.WriteLine("Control thread waiting...ok");

					try
					{
						// Called only after an outcome event, so the job is no longer running when
						// it is torn down.
						jobCompact.uninit();
					}
					catch(Exception eException)
					{
						System.Diagnostics.Trace.WriteLine("Error:Uninitializing asynchJob..." + "EXCEPTION:" + eException.Message);
					}
				}
				finally
				{
					/*
					 *	STEP 5: 
					 *		Make sure the database connection is repaired.
					 */
					if(!boolShutdown)
					{
						/*
						 *	STEP 5.1: 
						 *		Archive the active database if it is big enough.
						 */
						FileInfo			finfoActive		= new FileInfo(strActiveFilename);

						// Archiving takes place only after a successful compaction, which left its
						// output at the ".new" path, and only when the active file is over
						// 1,825,361,100 bytes.
						if(nResultIndex == 1 && finfoActive.Length > 1825361100)	// 1.7 GB
						{
							/*
							 *	STEP 5.1.1:
							 *		Derive a date qualified name for the archive
							 */
							DateTime	dateNow				= DateTime.Now;
							// The year, zero-padded month and zero-padded day are joined into a
							// yyyyMMdd stamp; for example, month 3 and day 9 become "03" and "09".
							// The archive name is the active path plus "." plus that stamp.
							string		strNow				= dateNow.Year.ToString();
							string		strMonth			= dateNow.Month.ToString();
							string		strDay				= dateNow.Day.ToString();

							if(strMonth.Length == 1)
							{
								strMonth					= strMonth.Insert(0,"0");
							}
							if(strDay.Length == 1)
							{
								strDay						= strDay.Insert(0,"0");
							}

							strNow							= strNow + strMonth + strDay;

							string		strUnqualifiedName	= (strActiveFilename + ".") + strNow;
							string		strQualifiedName	= strUnqualifiedName;

							int			nIndex				= 0;
							// If the name is taken, "(1)", "(2)" and so on are appended to the
							// base stamp name until a free name is found.
							while(File.Exists(strQualifiedName))
							{
								nIndex						= nIndex + 1;
								strQualifiedName			= strUnqualifiedName + "(";
								strQualifiedName			= strQualifiedName + nIndex.ToString();
								strQualifiedName			= strQualifiedName + ")";
							}

							/*
							 *	STEP 5.1.2:
							 *		Rename the active database file
							 */
							finfoActive.MoveTo(strQualifiedName);

							/*
							 *	STEP 5.2: 
							 *		Install the newly compacted filename as the working database
							 */
							System.Diagnostics.Trace.WriteLine("Installing new active database from " + strNewFilename + "...");
							// File.Copy fails if the active path still exists, which the MoveTo
							// above prevents.
							File.Copy(strNewFilename,strActiveFilename);
							System.Diagnostics.Trace.WriteLine("Installing new active database from " + strNewFilename + "...ok");
						}
					}

					/*
					 *	STEP 5.2: 
					 *		Re-establish the connection which was closed (w.r.t. STEP 2)
					 */
					if(!boolShutdown && (m_connection == null || m_connection.State == ConnectionState.Closed))
					{
						// Runs whenever there was no shutdown and the connection is null or
						// closed, which is the state left by STEP 2. The early-return path already
						// opened a fresh connection, so it skips this unless that open failed.
						try
						{
							System.Diagnostics.Trace.WriteLine("Opening fresh connection...");

							m_connection			= new OleDbConnection();

							m_connection.ConnectionString
													= strConnection;
							m_connection.Open();

							System.Diagnostics.Trace.WriteLine("Opening fresh connection...ok");
						}
						catch(Exception)
						{
							try
							{
								// Failsafe action
								File.Delete(strActiveFilename);		// Across network mount points, its advisable to delete LAST
								// Fallback: the active file is replaced with the .bak copy and the
								// connection is opened once more. If any step fails, including a
								// missing .bak file, the connection stays null and later data
								// calls fail on it.
								File.Copy(strBackupFilename,strActiveFilename);

								// Create a new instance of m_connection
								m_connection		= new OleDbConnection();

								m_connection.ConnectionString
													= strConnection;
								m_connection.Open();
							}
							catch(Exception)
							{
								m_connection		= null;
							}
						}
					}
				}
			}
			/*
			 *	STEP 6: 
			 *		Relenquish write access on the database connection.
			 */
			finally
			{
				// After a shutdown an aborted worker may still set its slot, so they stay open then.
				if(!boolShutdown)
				{
					// Only the three events created in this method are closed; slot 0 belongs to
					// the class.
					events[1].Close();
					events[2].Close();
					events[3].Close();
				}

				System.Diagnostics.Trace.WriteLine("Releasing RWL...");
				m_connection_rwl.ReleaseWriterLock();
				System.Diagnostics.Trace.WriteLine("Releasing RWL...ok");
			}
		}

		/// <summary>
		/// The test and the reset are done under one lock, so two timer ticks cannot both claim a
		/// run. WaitOne(0) returns at once, and a skipped run still reports success. Compaction
		/// exceptions are logged rather than returned.
		/// </summary>
		public QSSRESULT doDatabaseMaintenance(IDictionary dalProps)
		{
			lock(m_evtCompactionInProgress)
			{
				if(!m_evtCompactionInProgress.WaitOne(0,false))
				{
					m_mcx.logDebugInfo("Database compaction already in progress.");
					return QSSRESULT.QSS_OPERATION_SUCCEEDED;
				}

				m_evtCompactionInProgress.Reset();
			}

			try
			{
				doDatabaseCompaction();
			}
			catch(Exception exception)
			{
				m_mcx.logDebugError("Exception thrown by database compaction: " + exception.Message);
			}
			finally
			{
				lock(m_evtCompactionInProgress)
				{
					m_evtCompactionInProgress.Set();
				}
			}

			return QSSRESULT.QSS_OPERATION_SUCCEEDED;
		}
		/// <summary>
		/// Because of the flag check, ticks that arrive during a long compaction return at once.
		/// </summary>
		public void onMaintenanceInterval(object source, ElapsedEventArgs args)
		{
			doDatabaseMaintenance(null);
		}
#endregion	---	---	END	--- Backend Logic --- ---	---
	}
}
