/*
 * Runs as a service plugin that periodically tells two DLE manager COM objects to transfer their
 * data. Init stores the host and initializes both managers from the same registrykey.ini path.
 * Init must run before Start, because the worker loop and every error path use `_host` and the
 * managers. Start launches MainThread, which waits on the shared `_stopEvent` between rounds and
 * calls QAS then ENG Transfer each round. Stop signals that event and joins the thread. Dispose
 * sets KillTransfer on each manager and releases its COM reference. Every failure is wrapped in a
 * DLETransException and passed to the host's LogException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DLELib;
using SelraNix.ML.SVC;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Configuration;

namespace SelraNix.ML.DLETrans 
{
    public class DLETrans : System.MarshalByRefObject, IServicePlugin, IDisposable
    {
        /// <summary>
        /// Milliseconds; used as the WaitOne timeout, so the first transfer runs one full interval
        /// after Start rather than immediately.
        /// </summary>
        private const int _processingInterval	                    = 300000;	// 5 minutes

        private   IServiceHost      _host                           = null;
        private   IDLEManage        _dleEng                         = null;
        private   IDLEManage        _dleQAS                         = null;

        /// <summary>
        /// Created unsignalled. Stop sets it, which both ends the current wait early and makes
        /// MainThread leave its loop.
        /// </summary>
        private   ManualResetEvent  _stopEvent                      = new ManualResetEvent(false);
        private   Thread            _mainThread                     = null;
        private   string            _cat                            = "DLETrans";

        private   bool              _bDisposed                      = false;

        public DLETrans()
        {
        }

        #region IServicePlugin Members
        /// <summary>
        /// Returns after launching the thread without waiting for any transfer, so true only means
        /// the thread started.
        /// </summary>
        public bool Start()
        {
            try
            {
                _mainThread = new Thread(new ThreadStart(MainThread));
                _mainThread.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: Start failed: " + e.Message, _cat);

                _host.LogException(this.GetPluginName(), new DLETransException(DLETransException.DLETransErrorsEnum.StartupFailure, e));

                return false;
            }

            return true;
        }

        /// <summary>
        /// A null lease makes this remoted object live until the process ends instead of expiring
        /// under the default lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return (null);
        }

        public bool Init(IServiceHost host)
        {
            Trace.WriteLine("Init: >>", _cat);

            _host                       = host;

            // Both managers are created before either is initialized. If the QAS initialize fails,
            // the ENG instance exists but is never initialized.
            _dleQAS                     = new DLEManageClass();
            _dleEng                     = new DLEManageClass();

            try
            {
                // The path is the ProductPath app setting with "\registrykey.ini" appended. The
                // two managers differ only in the second argument, 60 here and 61 below.
                _dleQAS.Initialize(ConfigurationSettings.AppSettings["ProductPath"] + @"\registrykey.ini", 60);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: failed to initialize DLEQAS: " + e.Message, _cat);

                _host.LogException(this.GetPluginName(), new DLETransException(DLETransException.DLETransErrorsEnum.DLEInitFailure, e));

                return false;
            }

            try
            {
                _dleEng.Initialize(ConfigurationSettings.AppSettings["ProductPath"] + @"\registrykey.ini", 61);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: failed to initialize DLEENG: " + e.Message, _cat);

                _host.LogException(this.GetPluginName(), new DLETransException(DLETransException.DLETransErrorsEnum.DLEInitFailure, e));

                return false;
            }

            Trace.WriteLine("Init: <<", _cat);

            return true;
        }
        	
        public void Stop()
        {
            _stopEvent.Set();

            try
            {
                // Waits at most 3000 ms. A Transfer still running past that leaves the thread
                // alive and only logs a warning. If Start never ran, `_mainThread` is null and
                // this throws into the catch below, which logs StopFailure.
                if (!_mainThread.Join(3000))
                {
                    Trace.WriteLine("Warning: Stop: Thread did not finish in a timely fashion", _cat);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: Stop: exception caught: " + e.Message, _cat);

                _host.LogException(this.GetPluginName(), new DLETransException(DLETransException.DLETransErrorsEnum.StopFailure, e));
            }
        }

        public string GetPluginName()
        {
            return "DLETrans";
        }
        #endregion

        #region private methods
        private void MainThread()
        {
            Trace.WriteLine("MainThread: started", _cat);

            while (true)
            {
                try
                {
                    // Returns true when Stop signals, which ends the loop. After the 300000 ms
                    // timeout it returns false and a transfer round runs.
                    if (_stopEvent.WaitOne(_processingInterval, false))
                    {
                        break;
                    }

                    Trace.WriteLine("MainThread: calling DLEQAS...", _cat);

                    // If this throws, the ENG transfer is skipped for this round. The catch logs
                    // the error and the loop waits for the next interval.
                    _dleQAS.Transfer();

                    Trace.WriteLine("MainThread: calling DLEQAS...ok", _cat);

                    Trace.WriteLine("MainThread: calling DLEENG...", _cat);

                    _dleEng.Transfer();

                    Trace.WriteLine("MainThread: calling DLEENG...ok", _cat);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("MainThread: exception caught: " + e.Message, _cat);

                    _host.LogException(this.GetPluginName(), new DLETransException(DLETransException.DLETransErrorsEnum.DLETransFailure, e));
                }
            }

            Trace.WriteLine("MainThread: stopped", _cat);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (!_bDisposed)
            {
                Trace.WriteLine("Dispose: >>", _cat);

                if (_dleQAS != null)
                {
                    // Sets KillTransfer to 1 before the COM reference is released, while the
                    // object is still reachable through the field.
                    _dleQAS.KillTransfer = 1;

                    Marshal.ReleaseComObject(_dleQAS);
                }

                _dleQAS = null;

                if (_dleEng != null)
                {
                    _dleEng.KillTransfer = 1;

                    Marshal.ReleaseComObject(_dleEng);
                }

                _bDisposed = true;

                _dleEng = null;

                Trace.WriteLine("Dispose: <<", _cat);
            }
        }
        #endregion
    }
}
