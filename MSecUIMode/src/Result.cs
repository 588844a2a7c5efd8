/*
 * Applies a change of UI mode and tracing settings on a worker thread while a small dialog reports
 * progress. Result's Load handler starts StartSwitch, which calls the static helpers in Switch to
 * swap web.config files, recreate IIS virtual directories, rewrite authorization rules, plugin
 * flags and a shortcut file, then writes registry values and restarts services. Most Switch
 * helpers report failure as a false return plus an out exception, which StartSwitch traces before
 * carrying on. The label and progress bar are updated through Invoke, and the OK button is enabled
 * only at the end, after success or failure.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.ServiceProcess;
using System.Xml;

namespace MSecUIMode
{
	/// <summary>
	/// Progress dialog for one mode switch; it holds the new and old registry values and tracing
	/// options handed in by the caller and applies them once, when the form loads.
	/// </summary>
	public class Result : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button BTN_Close;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Target settings; the virtual directories, shortcut, files and registry entries are all
		/// written from these values.
		/// </summary>
		private RegistryValues RegValues;
		/// <summary>
		/// Read only to find the virtual directories to delete, by the web site number and names
		/// the old settings held.
		/// </summary>
		private RegistryValues OldRegValues;
		private System.Windows.Forms.ProgressBar SwitchProgress;
		/// <summary>
		/// Target UI mode; 0 and 1 have switch cases, and any other value runs neither case but
		/// still writes registry entries and restarts services.
		/// </summary>
		private int switchingto;
		private System.Windows.Forms.Label LBL_Progress;
		/// <summary>
		/// Maps list names to ArrayLists of UserObject; WriteUsers reads the configUsers and
		/// quarUsers keys and WriteRSSUsers reads rssUsers.
		/// </summary>
		private System.Collections.Hashtable users = new Hashtable(2);
		private TracingOptions tracingOptions;
		/// <summary>
		/// Compared with tracingOptions in StartSwitch; a nonzero CompareTo result saves the new
		/// options and adds restarts of two more services.
		/// </summary>
		private TracingOptions oldTracingOptions;
		private const string TRACECATEGORY = "SwitchBoard";

		/// <summary>
		/// This constructor leaves users as the empty table from the field initializer.
		/// </summary>
		public Result(int switchto, RegistryValues _RegValues, RegistryValues _OldRegValues, TracingOptions _tracingOptions, TracingOptions _oldTracingOptions)
		{
			this.RegValues = _RegValues;
			this.OldRegValues = _OldRegValues;
			this.switchingto = switchto;
			this.tracingOptions = _tracingOptions;
			this.oldTracingOptions = _oldTracingOptions;

			InitializeComponent();
		}
		
		/// <summary>
		/// Used when access rules are to be written; _users must carry the list keys the Switch
		/// writers look up.
		/// </summary>
		public Result(int switchto, RegistryValues _RegValues, RegistryValues _OldRegValues, Hashtable _users, TracingOptions _tracingOptions, TracingOptions _oldTracingOptions)
		{
			this.RegValues = _RegValues;
			this.OldRegValues = _OldRegValues;
			this.users = _users;
			this.tracingOptions = _tracingOptions;
			this.oldTracingOptions = _oldTracingOptions;
			this.switchingto = switchto;
			
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the three controls. The OK button is both accept and cancel button and carries
		/// DialogResult.Cancel, so Enter and Escape act on it once it is enabled. With the default
		/// Step of 10, twelve StepProgress calls fill the 120 maximum; a full switch makes 13 calls
		/// to mode 0 and 14 to mode 1, and PerformStep stops at Maximum, so the bar is full before
		/// the last service restart.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Result));
			this.BTN_Close = new System.Windows.Forms.Button();
			this.SwitchProgress = new System.Windows.Forms.ProgressBar();
			this.LBL_Progress = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// BTN_Close
			// 
			this.BTN_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BTN_Close.Enabled = false;
			this.BTN_Close.Location = new System.Drawing.Point(142, 56);
			this.BTN_Close.Name = "BTN_Close";
			this.BTN_Close.TabIndex = 1;
			this.BTN_Close.Text = "&OK";
			this.BTN_Close.Click += new System.EventHandler(this.BTN_Close_Click);
			// 
			// SwitchProgress
			// 
			this.SwitchProgress.Location = new System.Drawing.Point(5, 28);
			this.SwitchProgress.Maximum = 120;
			this.SwitchProgress.Name = "SwitchProgress";
			this.SwitchProgress.Size = new System.Drawing.Size(348, 23);
			this.SwitchProgress.TabIndex = 2;
			// 
			// LBL_Progress
			// 
			this.LBL_Progress.Location = new System.Drawing.Point(4, 8);
			this.LBL_Progress.Name = "LBL_Progress";
			this.LBL_Progress.Size = new System.Drawing.Size(348, 16);
			this.LBL_Progress.TabIndex = 3;
			// 
			// Result
			// 
			this.AcceptButton = this.BTN_Close;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.BTN_Close;
			this.ClientSize = new System.Drawing.Size(358, 84);
			this.ControlBox = false;
			this.Controls.Add(this.LBL_Progress);
			this.Controls.Add(this.SwitchProgress);
			this.Controls.Add(this.BTN_Close);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Result";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LANDETRO MailSecurity SwitchBoard";
			this.Load += new System.EventHandler(this.Result_Load);
			this.Activated += new System.EventHandler(this.Result_Activated);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Order of work: tracing settings, then mode-specific file, web and database changes, then
		/// registry entries, then service restarts. A step whose helper returns false is traced and
		/// the next step still runs, except where noted below. Only an exception escaping a helper,
		/// such as one thrown by SetUIMode, reaches the catch and skips every remaining step.
		/// </summary>
		private void StartSwitch()
		{
			// The current mode comes from the owner form, so the dialog must be shown with a
			// UiMode owner; this read sits outside the try block.
			int currentUiMode = ((UiMode)(this.Owner)).UIMode;

			try
			{
				Exception exception_thrown;
				// The same value decides later whether the two extra services are restarted.
				int tracingChanged = tracingOptions.CompareTo(oldTracingOptions);

				if (tracingChanged != 0)
				{
					ShowProgress("Writing tracing settings");
					tracingOptions.Save();
					StepProgress();
				}
				else
				{
					// Stepping on both branches keeps the bar's count the same whether or not
					// settings were saved.
					StepProgress();
				}

				// Each case checks the current mode: coming from the other mode moves config files
				// and virtual directories, while staying in the same mode refreshes only part of
				// them.
				switch (this.switchingto)
				{
					case 0:
						// Coming from mode 1 the config files are swapped first, because the later
						// steps edit the web.config that the swap puts in place.
						if (currentUiMode == 1)
						{
							ShowProgress("Switching config files... ");
							if (!Switch.SwitchConfigfiles(RegValues.SelraNixFolder, 0, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								// A failed swap leaves case 0 here, skipping the directories,
								// plugin flags, shortcut, access rules and database mode; registry
								// writes and service restarts below still run.
								break;
							}
							else
							{
								Trace.WriteLine("Switched config files", TRACECATEGORY);
							}
							StepProgress();

							ShowProgress("Creating virtual directory...");
							if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.VirtualDirectory, RegValues.SelraNixFolder + "WwwConf", out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Created virtual directory", TRACECATEGORY);
							}

							// The RSS directory is deleted by its old site and name and then
							// created from the new ones, so a changed site number or name takes
							// effect.
							if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.RssVirtualDirectory, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Deleted RSS virtual directory", TRACECATEGORY);
							}
							if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.RssVirtualDirectory, RegValues.MailSecurityFolder + "WwwRss", out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Created RSS virtual directory", TRACECATEGORY);
							}

							StepProgress();

							ShowProgress("Modifying ASettings.xml...");
							// false sets Enabled to false on every PlugIn element; the mode 1 path
							// passes true.
							if (!Switch.ModifyASettings(RegValues.SelraNixFolder, false, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Modified ASettings", TRACECATEGORY);
							}
							StepProgress();

							ShowProgress("Modifying start menu shortcut...");
						}
						// Already in mode 0: both directories are removed by the old settings and
						// recreated from the new ones, so site number or name changes take effect.
						if (currentUiMode == 0)
						{
							ShowProgress("Deleting old virtual directory...");
							if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.VirtualDirectory, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Deleted virtual directory", TRACECATEGORY);
							}
							if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.RssVirtualDirectory, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Deleted RSS virtual directory", TRACECATEGORY);
							}
							ShowProgress("Creating new virtual directory...");
							StepProgress();
							if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.VirtualDirectory, RegValues.SelraNixFolder + "WwwConf", out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Created virtual directory", TRACECATEGORY);
							}
							if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.RssVirtualDirectory, RegValues.MailSecurityFolder + "WwwRss", out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Created RSS virtual directory", TRACECATEGORY);
							}
							// Together with the step above, these stand in for the three steps of
							// the mode 1 path, keeping both paths at six steps through the end of
							// case 0.
							StepProgress();
							StepProgress();

							ShowProgress("Modifying start menu shortcut...");
						}
						// Both mode 0 paths meet here; the shortcut's URL becomes the IIS address
						// from the new settings.
						if (!Switch.EditShortcut(RegValues.SelraNixFolder, RegValues.MailSecurityFolder, RegValues.IISAddress, out exception_thrown))
						{
							Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
						}
						else
						{
							Trace.WriteLine("Edited start menu shortcut", TRACECATEGORY);
						}
						StepProgress();

						ShowProgress("Writing user access rules...");
						// Writes the configUsers and quarUsers rules into web.config under
						// WwwConf, the second set under location elements, then the RSS rules
						// through WriteRSSUsers.
						if (!Switch.WriteUsers(users, "//configuration/system.web/authorization", "//configuration/location/system.web/authorization", RegValues.SelraNixFolder, out exception_thrown))
						{
							Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
						}
						else
						{
							Trace.WriteLine("User access rules written", TRACECATEGORY);
						}
						StepProgress();

						ShowProgress("Setting UI mode in database...");
						// SetUIMode returns true or throws, so an error here goes to the outer
						// catch rather than to this branch.
						if (!Switch.SetUIMode(0, ((UiMode)(this.Owner)).m_cs))
						{
							Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
						}
						else
						{
							Trace.WriteLine("Switched UI mode in database", TRACECATEGORY);
						}
						
						StepProgress();
						break;
					case 1:
						// Unlike case 0, every later step here is nested under a successful config
						// swap, so a failed swap skips them all and adds no progress steps.
						if (currentUiMode == 0)
						{
							ShowProgress("Switching config files...");
							
							if (!Switch.SwitchConfigfiles(RegValues.SelraNixFolder, 1, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Switched config files", TRACECATEGORY);
								StepProgress();

								ShowProgress("Deleting virtual directory...");
								// Mode 1 deletes the config virtual directory without recreating
								// it; only the RSS directory is recreated, from the new settings.
								if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.VirtualDirectory, out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Deleted virtual directory", TRACECATEGORY);
								}
								if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.RssVirtualDirectory, out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Deleted RSS virtual directory", TRACECATEGORY);
								}

								StepProgress();
								if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.RssVirtualDirectory, RegValues.MailSecurityFolder + "WwwRss", out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Created RSS virtual directory", TRACECATEGORY);
								}
								StepProgress();

								ShowProgress("Modifying ASettings.xml...");
								if (!Switch.ModifyASettings(RegValues.SelraNixFolder, true, out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Modified ASettings", TRACECATEGORY);
								}
								StepProgress();
								
								ShowProgress("Modifying start menu shortcut...");
								// The shortcut URL is set to a launcher executable path under the
								// selranix folder instead of a web address.
								if (!Switch.EditShortcut(RegValues.SelraNixFolder, RegValues.MailSecurityFolder, RegValues.SelraNixFolder + "WwwLauncher\\SelraNix.ML.Cassini.Launcher.exe", out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Modified start menu shortcuts", TRACECATEGORY);
								}
								StepProgress();

								// Only the RSS access rules are written in mode 1; WriteUsers is
								// not called on this path.
								if (!Switch.WriteRSSUsers(users, "//configuration/system.web/authorization", RegValues.SelraNixFolder, out exception_thrown))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("User access rules written", TRACECATEGORY);
								}
								StepProgress();

								ShowProgress("Setting UI mode in database...");
								if (!Switch.SetUIMode(1, ((UiMode)(this.Owner)).m_cs))
								{
									Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
								}
								else
								{
									Trace.WriteLine("Switched UI mode in database", TRACECATEGORY);
								}
								StepProgress();
							}
						}
						else
						{
							// Already in mode 1: only the RSS rules and the RSS virtual directory
							// are refreshed, and the four extra steps below pad the count to the
							// seven that the switching path adds.
							if (!Switch.WriteRSSUsers(users, "//configuration/system.web/authorization", RegValues.SelraNixFolder, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("User access rules written", TRACECATEGORY);
							}
							StepProgress();

							if (!IIS.DeleteVirtualDirectory(OldRegValues.WebSiteNumber, OldRegValues.RssVirtualDirectory, out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Deleted RSS virtual directory", TRACECATEGORY);
							}
							StepProgress();

							if (!IIS.CreateVirtualDirectory(RegValues.WebSiteNumber, RegValues.RssVirtualDirectory, RegValues.MailSecurityFolder + "WwwRss", out exception_thrown))
							{
								Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
							}
							else
							{
								Trace.WriteLine("Created RSS virtual directory", TRACECATEGORY);
							}
							StepProgress();
							
							// Skip other SwitchProgress steps
							StepProgress();
							StepProgress();
							StepProgress();
							StepProgress();
						}
						break;
				}

				ShowProgress("Writing registry entries...");
				// Reached after either case, after an unknown target mode and after a failed
				// config swap, so registry entries are written on each of these paths.
				if (!RegValues.WriteRegistryEntries(out exception_thrown))
				{
					Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
				}
				else
				{
					Trace.WriteLine("Registry entries written", TRACECATEGORY);
				}
				StepProgress();

				ShowProgress("Restarting MailSecurity Attendant service...");
				// The result is not checked; a failure only leaves exception_thrown set and writes
				// no trace.
				Switch.RestartService("msecmlhost", out exception_thrown);
				StepProgress();

				// The scan engine and updater services are restarted only when the tracing options
				// changed.
				if (tracingChanged != 0)
				{
					ShowProgress("Restarting LANDETRO Scan Engine service...");
					Switch.RestartService("gfiscanm", out exception_thrown);
					StepProgress();

					ShowProgress("Restarting AutoUpdater service...");
					Switch.RestartService("updatersvc", out exception_thrown);
					StepProgress();
				}
				else
				{
					StepProgress();
					StepProgress();
					StepProgress();
				}
				
				ShowProgress("Restarting SelraNix Attendant service...");
				// ServiceRestart uses its own fixed service name and, unlike RestartService, does
				// not start dependent services again.
				if (!Switch.ServiceRestart(out exception_thrown))
				{
					Trace.WriteLine("error:" + exception_thrown.Message, TRACECATEGORY);
				}
				else
				{
					Trace.WriteLine("SelraNix Attendant service successfully restarted", TRACECATEGORY);
				}
				StepProgress();

				Trace.WriteLine("Finished", TRACECATEGORY);
				ShowProgress("New settings applied successfully.");
				// Shown through the form's Invoke so the message box runs on the UI thread, owned
				// by this dialog, and the worker waits until it is dismissed.
				if (switchingto == 1)
				{
					this.Invoke((MethodInvoker)delegate { MessageBox.Show(this, "Please make sure that http://127.0.0.1 is present in the Internet Explorer list of Trusted Sites before accessing the LANDETRO MailSecurity Configuration in local user interface mode.", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Warning); });
				}
			}
			catch (Exception exc)
			{
				ShowProgress("Failed to apply new settings.");
				// 80 of the 120 maximum, so a failure leaves the bar short of full even if it had
				// filled.
				SwitchProgress.Invoke((MethodInvoker)delegate { SwitchProgress.Value = 80; });
				Trace.WriteLine("error: " + exc.Message, TRACECATEGORY);
			}
			// Runs after success and after a caught failure; enabling this button is what lets the
			// user close the dialog.
			BTN_Close.Invoke((MethodInvoker)delegate { BTN_Close.Enabled = true; });
		}

		/// <summary>
		/// StartSwitch runs on its own thread; each control is changed through its own Invoke, on
		/// the thread that made it. Under Mono the dialog itself takes its thread only once Load
		/// has returned, so its own Invoke would run at once on the switch's thread.
		/// </summary>
		private void ShowProgress(string text)
		{
			LBL_Progress.Invoke((MethodInvoker)delegate { LBL_Progress.Text = text; });
		}

		private void StepProgress()
		{
			// Invoke is synchronous, so the worker waits until the bar has advanced by its Step,
			// which InitializeComponent leaves at the default.
			SwitchProgress.Invoke(new MethodInvoker(SwitchProgress.PerformStep));
		}

		private void Result_Load(object sender, System.EventArgs e)
		{
			// The switch runs on its own thread so Load returns and the dialog can show progress
			// while files, IIS and services are changed; it changes the controls through Invoke.
			// Because BTN_Close starts disabled and the form has no control box, the dialog can
			// only be closed after StartSwitch finishes.
			ThreadStart _switch = new ThreadStart(this.StartSwitch);
			Thread th_switch = new Thread(_switch);
			// The thread is a foreground thread, so the process keeps running until StartSwitch
			// returns.
			th_switch.Start();
		}

		private void Result_Activated(object sender, System.EventArgs e)
		{
		}

		private void BTN_Close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
	
	/// <summary>
	/// Implements the necessary functionality to switch between UI Modes
	/// </summary>
	public class Switch
    {
		public Switch()
		{
		}

		/// <summary>
		/// Swaps the live web.config in the WwwConf folder with the stored copy for the target
		/// mode. The live file is renamed to the other mode's name, then the stored copy becomes
		/// web.config. A leftover file under the name being freed is deleted first, because
		/// File.Move throws when the destination exists. Example: target 1 moves web.config to
		/// web.config.iis and the mode 1 copy to web.config. Any other mode value changes nothing
		/// and returns true.
		/// </summary>
		internal static bool SwitchConfigfiles(string selranixfolder, int convertToUiMode, out Exception exc)
		{
			exc = null;
			try
			{
				if (convertToUiMode == 1)
				{
					if (File.Exists(selranixfolder + "WwwConf\\web.config.iis"))
					{
						File.Delete(selranixfolder + "WwwConf\\web.config.iis");
					}
					File.Move(selranixfolder + "WwwConf\\web.config", selranixfolder + "WwwConf\\web.config.iis");
					File.Move(selranixfolder + "WwwConf\\web.config.cassini", selranixfolder + "WwwConf\\web.config");
				}

				if (convertToUiMode == 0)
				{
					if (File.Exists(selranixfolder + "WwwConf\\web.config.cassini"))
					{
						File.Delete(selranixfolder + "WwwConf\\web.config.cassini");
					}
					File.Move(selranixfolder + "WwwConf\\web.config", selranixfolder + "WwwConf\\web.config.cassini");
					File.Move(selranixfolder + "WwwConf\\web.config.iis", selranixfolder + "WwwConf\\web.config");
				}

				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}

		/// <summary>
		/// StreamWriter creates or truncates the file in mailsecurityfolder, so the shortcut always
		/// holds just the section header and one URL line set to newshortcut.
		/// </summary>
		internal static bool EditShortcut(string selranixfolder, string mailsecurityfolder, string newshortcut, out Exception exc)
		{
			exc = null;
			try
			{
				StreamWriter sw = new StreamWriter(mailsecurityfolder + "LANDETROMailSecurity.url");

				sw.WriteLine("[InternetShortcut]");
				sw.WriteLine("URL=" + newshortcut);

				sw.Close();
				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}

		/// <summary>
		/// Loads Data\asettings.xml under selranixfolder, sets the Enabled attribute to true or
		/// false on every PlugIn element at any depth and saves over the same file; a file with no
		/// PlugIn elements is saved unchanged.
		/// </summary>
		internal static bool ModifyASettings (string selranixfolder, bool pEnabled, out Exception exc) 
		{
			exc = null;
			try
			{
				XmlDocument myXmlDocument = new XmlDocument();
				XmlTextReader xr = new XmlTextReader(selranixfolder + "Data\\asettings.xml");
				// With no resolver, external DTDs and entities named in the file are not fetched
				// while loading.
				xr.XmlResolver = null;
				// The reader is closed once the document is read, also when that fails, because
				// it holds the file that is saved over below.
				try
				{
					myXmlDocument.Load(xr);
				}
				finally
				{
					xr.Close();
				}
				XmlNodeList xnl = myXmlDocument.SelectNodes("//PlugIn");
				foreach(XmlElement xe in xnl)
				{
					xe.SetAttribute("Enabled", (pEnabled)?"true":"false");
				}
									
				myXmlDocument.Save(selranixfolder + "Data\\asettings.xml");
				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}
		
		/// <summary>
		/// Stops the fixed service, waits up to 300 seconds for Stopped, starts it and waits up to
		/// 300 seconds for Running; a timeout or a service that is not running makes a call throw,
		/// which returns false.
		/// </summary>
		internal static bool ServiceRestart(out Exception exc)
		{
			exc = null;
			try
			{
				System.ServiceProcess.ServiceController cs = new System.ServiceProcess.ServiceController();
				cs.ServiceName = "csecmlhost";
				cs.Stop();
				cs.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 300));
				cs.Start();
				cs.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 300));
				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}
	
		/// <summary>
		/// Same stop, wait, start, wait sequence for any named service, then starts each dependent
		/// service, because stopping a service also stops the services that depend on it.
		/// </summary>
		internal static bool RestartService(string servicename, out Exception exc)
		{
			exc = null;
			try
			{
				System.ServiceProcess.ServiceController cs = new System.ServiceProcess.ServiceController();
				cs.ServiceName = servicename;
				cs.Stop();
				cs.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 300));
				cs.Start();
				cs.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 300));
				foreach(System.ServiceProcess.ServiceController dependent in cs.DependentServices)
				{
					dependent.Start();
					dependent.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 300));
				}
				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}

		internal static bool SetUIMode(int uimode, SelraNix.ML.CS.ConfigurationService m_cs)
		{
			// Reads the general rule, sets its UIMODE value and writes it back; there is no try
			// block, so any failure throws to the caller.
			SelraNix.ML.CS.IRule rule = m_cs.Read("Rule://general/<General>");
			rule.SetValue("UIMODE", uimode);
			m_cs.Write(rule, false);
			rule.Close();
			return true;
		}

		internal static bool WriteUsers(Hashtable users, string xpath, string quarxpath,  string selranixfolder, out Exception exc)
		{
			exc = null;
			try
			{
				XmlDocument myXmlDocument = new XmlDocument();
				XmlTextReader xr = new XmlTextReader(selranixfolder + "WwwConf\\web.config");
				xr.XmlResolver = null;
				try
				{
					myXmlDocument.Load(xr);
				}
				finally
				{
					xr.Close();
				}
				XmlNodeList xnl = myXmlDocument.SelectNodes(xpath);

				// Pass 1 rebuilds the nodes matched by xpath from configUsers; at the end of pass
				// 1 xnl is reselected with quarxpath, so pass 2 rebuilds those nodes from
				// quarUsers.
				for (int loop = 1; loop < 3; loop++)
				{
					string ht = "";
					if (loop == 1) ht = "configUsers";
					if (loop == 2) ht = "quarUsers";

					foreach(XmlNode myNode in xnl)
					{
						// RemoveAll drops the node's attributes as well as its children, so each
						// matched authorization element is rebuilt from the list alone.
						myNode.RemoveAll();
						// users[ht] must be an ArrayList of UserObject; a missing key gives null,
						// and the foreach then throws into the catch, which returns false, but
						// only when some node matched.
						foreach(UserObject uo in (System.Collections.ArrayList)users[ht])
						{
							XmlNode xn;
							if (uo.Access)
							{
								xn = myXmlDocument.CreateNode(XmlNodeType.Element, "allow", "");
							}
							else
							{
								xn = myXmlDocument.CreateNode(XmlNodeType.Element, "deny", "");
							}
							// The attribute name comes from uo.Type, so an entry with Access true,
							// Type roles and Name admins becomes an allow element with
							// roles="admins".
							XmlAttribute xa = myXmlDocument.CreateAttribute(uo.Type);
							xa.Value = uo.Name;
							xn.Attributes.Append(xa);
							myNode.AppendChild(xn);
						}
						// ASP.NET applies authorization rules in order, so this closing deny
						// covers only users that no listed rule matched.
						XmlNode newNode = myXmlDocument.CreateNode(XmlNodeType.Element, "deny", "");
						XmlAttribute newAtt = myXmlDocument.CreateAttribute("users");
						// * denies every user not matched earlier; ? in pass 2 denies only
						// anonymous users.
						if (loop == 1) newAtt.Value = "*";
						if (loop == 2) newAtt.Value = "?";
						newNode.Attributes.Append(newAtt);
						myNode.AppendChild(newNode);
					}
					xnl = myXmlDocument.SelectNodes(quarxpath);
				}
				// Saved before the RSS rules are written, so a failure in WriteRSSUsers returns
				// false with these changes already on disk.
				myXmlDocument.Save(selranixfolder + "WwwConf\\web.config");

				return WriteRSSUsers(users, xpath, selranixfolder, out exc);
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}

		/// <summary>
		/// Same rebuild as one pass of WriteUsers, on the RSS web.config, using the rssUsers list
		/// and a closing deny for anonymous users.
		/// </summary>
		internal static bool WriteRSSUsers(Hashtable users, string xpath, string selranixfolder, out Exception exc)
		{
			exc = null;
			try
			{
				XmlDocument myXmlDocument = new XmlDocument();
				// This path is built from the selranix folder, not from
				// MailSecurityFolder.
				XmlTextReader xr = new XmlTextReader(selranixfolder + "MailSecurity\\WwwRss\\web.config");
				xr.XmlResolver = null;
				try
				{
					myXmlDocument.Load(xr);
				}
				finally
				{
					xr.Close();
				}
				XmlNodeList xnl = myXmlDocument.SelectNodes(xpath);

				string HT = "";
				HT = "rssUsers";
				foreach(XmlNode myNode in xnl)
				{
					myNode.RemoveAll();
					foreach(UserObject uo in (System.Collections.ArrayList)users[HT])
					{
						XmlNode xn;
						if (uo.Access)
						{
							xn = myXmlDocument.CreateNode(XmlNodeType.Element, "allow", "");
						}
						else
						{
							xn = myXmlDocument.CreateNode(XmlNodeType.Element, "deny", "");
						}
						XmlAttribute xa = myXmlDocument.CreateAttribute(uo.Type);
						xa.Value = uo.Name;
						xn.Attributes.Append(xa);
						myNode.AppendChild(xn);
					}
					XmlNode newNode = myXmlDocument.CreateNode(XmlNodeType.Element, "deny", "");
					XmlAttribute newAtt = myXmlDocument.CreateAttribute("users");
					newAtt.Value = "?";
					newNode.Attributes.Append(newAtt);
					myNode.AppendChild(newNode);
				}
				myXmlDocument.Save(selranixfolder + "MailSecurity\\WwwRss\\web.config");
				return true;
			}
			catch (Exception e)
			{
				exc = e;
				return false;
			}
		}
	}
}
