/*
 * Runs one compaction through the maintenance object on a worker thread and reports the outcome
 * through the event array it was given: slot 1 on success, slot 2 on failure, slot 3 when the
 * thread is aborted. The caller must call init before starting runJob and uninit after an outcome
 * is signalled. terminateRunningJob is called from the waiting thread.
 */
using System;
using System.Threading;

namespace SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters
{
	/// <summary>
	/// Summary description for AsynchCompactionJob.
	/// </summary>
	public class AsynchCompactionJob
	{
		/// <summary>
		/// Shared with the caller, which waits on it; the slot indices must match the caller's
		/// switch.
		/// </summary>
		private ManualResetEvent[]						m_jobEvents;

		private string									m_strProvider;
		private string									m_strDataSource;

		private LANDETRO.Common.JetMaintenance.JetManClass	m_jetMan;

		public AsynchCompactionJob(ManualResetEvent[] jobEvents,string strProvider,string strDataSource)
		{
			m_jobEvents			= jobEvents;

			m_strProvider		= strProvider;
			m_strDataSource		= strDataSource;
			
			m_jetMan			= new LANDETRO.Common.JetMaintenance.JetManClass();
		}

		public void init()
		{
			LANDETRO.Common.JetMaintenance.IJetMan jetMan = m_jetMan;
			jetMan.init("");
		}

		public void uninit()
		{
			LANDETRO.Common.JetMaintenance.IJetMan jetMan = m_jetMan;
			jetMan.uninit();
		}

		public void terminateRunningJob()
		{
			LANDETRO.Common.JetMaintenance.IJetManAsynchCompact jetMan = m_jetMan;
			jetMan.terminateCompact();
		}

		[MTAThread]
		public void runJob()
		{
			try
			{
				LANDETRO.Common.JetMaintenance.IJetManAsynchCompact jetMan = m_jetMan;

				System.Diagnostics.Trace.WriteLine("Compacting database...");

				// Waits ten seconds before starting; an abort during this wait is also reported as
				// abandoned.
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));

				jetMan.startCompact(m_strProvider,m_strDataSource);
				System.Diagnostics.Trace.WriteLine("Compacting database...ok");

				m_jobEvents[1].Set();	// Success
			}
			catch(ThreadAbortException tae)
			{
				System.Diagnostics.Trace.WriteLine("ThreadAbortException..." + tae.Message);
				m_jobEvents[3].Set();	// Abandoned
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error:Compacting database..." + e.Message);
				m_jobEvents[2].Set();	// Failure
			}
		}
	}
}
