/*
 * Builds a plain-text troubleshooting report in the support folder from the class and item lists
 * in troublecfg.xml, as one page of a wizard. Each time the page is shown, it fills the checklist
 * with one entry per Class, sets the progress bar maximum to the total number of items, and starts
 * a fresh troubleshooter.txt holding a header and the other pages' OutputInformation. The first
 * Next click starts a background thread that sends each Class, by its Heading text, to a
 * collector; the collector appends one section to the file and steps the bar once for each item it
 * handles. When every class is done, the thread sets WorkerThreadFinished and clicks Next itself,
 * so that second click appends the user's free text and lets the wizard move on.
 * WorkerThreadFinished, TroubleShooterQuiting and CollectingMSInfo are shared by the UI thread and
 * the worker, so Cancel can stop a running msinfo32 process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Management;
using Microsoft.Win32;
using Wizard.UI;

namespace Troubleshooter {
public partial class SystemInformation : InternalWizardPage
{

	/// <summary>
	/// Each string collects the text of one report section and is written to the file in one piece.
	/// It is filled only by the collector whose name ends in the same letters, and that collector
	/// resets it to empty on entry, so a second run never carries over text from the first.
	/// </summary>
	string EI; string OSI; string RPI; string SI; string NI; string CF; string CRS;
	string CEL; string COI; string PLI; string IIS; string DNFI;

	#region WhatOS
	/// <summary>
	/// WhatOS returns these values. CollectSI compares a member's name, as text, with an item's
	/// platform element, so renaming a member changes which items are run.
	/// </summary>
	private enum WinOSES {
		Win31,
		Win95,
		Win98,
		WinME,
		WinNT351,
		WinNT40,
		Win2K,
		WinXP,
		Win2K3,
		WinCE,
		Unknown
	};
	#endregion

	#region GUI Variables
	/// <summary>
	/// One entry per Class in the config, in file order; the worker ticks entries by that position.
	/// Because SelectionMode is None, the user cannot select entries and only code changes the
	/// checks.
	/// </summary>
	private System.Windows.Forms.CheckedListBox DataCollectionList;
	private System.Windows.Forms.Label lblInformationToCollect;
	private System.Windows.Forms.Label lblMoreInformation;
	private System.Windows.Forms.TextBox txtMoreInformation;
	/// <summary>
	/// Its Maximum is the sum of item elements over all classes, and each collector calls
	/// PerformStep once per item.
	/// </summary>
	private System.Windows.Forms.ProgressBar progressBar1;
	#endregion

	/// <summary>
	/// Shared wizard state: the resource manager used for every caption, plus the support folder,
	/// product path and suite path that collectors write to or substitute into the config.
	/// </summary>
	private GlobalData LocalWizardGlobalData;
	/// <summary>
	/// False until the worker has processed every class. WizardNext checks it to choose between
	/// starting collection and finishing the page.
	/// </summary>
	private bool WorkerThreadFinished;
	/// <summary>
	/// Set by QueryCancel when the user quits before collection has finished. CollectSI polls it to
	/// kill msinfo32 and stop running further items.
	/// </summary>
	private bool TroubleShooterQuiting;
	/// <summary>
	/// True while CollectSI is running its items. QueryCancel waits for it to become false before
	/// it lets the wizard close.
	/// </summary>
	private bool CollectingMSInfo;
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// The GlobalData arrives by ref, but only the reference is kept, so this page shares the
	/// caller's object. The banner and label texts are looked up by resource key.
	/// </summary>
	public SystemInformation(ref GlobalData WizardGlobalData)
	{
		InitializeComponent();

		LocalWizardGlobalData = WizardGlobalData;

		this.wizardBanner1.LogoGraphic = (Image)LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");
		this.wizardBanner1.Title = LocalWizardGlobalData.MyManager.GetString("System Information Title");
		this.wizardBanner1.Subtitle = LocalWizardGlobalData.MyManager.GetString("System Information Subtitle");

		this.lblInformationToCollect.Text = LocalWizardGlobalData.MyManager.GetString("Information To Collect Note");
		this.lblMoreInformation.Text = LocalWizardGlobalData.MyManager.GetString("More Information");

		// These flags are cleared again in SetActive, which runs each time the page is shown.
		WorkerThreadFinished = false;
		TroubleShooterQuiting = false;
		CollectingMSInfo = false;
	}

	protected override void Dispose(bool disposing)
	{
		if(disposing)
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. It also attaches the WizardNext, SetActive and QueryCancel handlers that
	/// drive the page. The progress bar Value of 50 set here is replaced in SetActive.
	/// </summary>
	private void InitializeComponent()
	{
		this.DataCollectionList = new System.Windows.Forms.CheckedListBox();
		this.lblInformationToCollect = new System.Windows.Forms.Label();
		this.lblMoreInformation = new System.Windows.Forms.Label();
		this.txtMoreInformation = new System.Windows.Forms.TextBox();
		this.progressBar1 = new System.Windows.Forms.ProgressBar();
		this.SuspendLayout();
		// 
		// wizardBanner1
		// 
		this.wizardBanner1.Name = "wizardBanner1";
		// 
		// DataCollectionList
		// 
		this.DataCollectionList.Location = new System.Drawing.Point(24, 88);
		this.DataCollectionList.Name = "DataCollectionList";
		this.DataCollectionList.SelectionMode = System.Windows.Forms.SelectionMode.None;
		this.DataCollectionList.Size = new System.Drawing.Size(448, 79);
		this.DataCollectionList.TabIndex = 2;
		this.DataCollectionList.TabStop = false;
		// 
		// lblInformationToCollect
		// 
		this.lblInformationToCollect.BackColor = System.Drawing.SystemColors.Control;
		this.lblInformationToCollect.Location = new System.Drawing.Point(24, 72);
		this.lblInformationToCollect.Name = "lblInformationToCollect";
		this.lblInformationToCollect.Size = new System.Drawing.Size(448, 16);
		this.lblInformationToCollect.TabIndex = 3;
		this.lblInformationToCollect.Text = "information collected";
		// 
		// lblMoreInformation
		// 
		this.lblMoreInformation.BackColor = System.Drawing.SystemColors.Control;
		this.lblMoreInformation.Location = new System.Drawing.Point(24, 200);
		this.lblMoreInformation.Name = "lblMoreInformation";
		this.lblMoreInformation.Size = new System.Drawing.Size(448, 32);
		this.lblMoreInformation.TabIndex = 4;
		this.lblMoreInformation.Text = "more configuration information";
		// 
		// txtMoreInformation
		// 
		this.txtMoreInformation.AcceptsReturn = true;
		this.txtMoreInformation.Location = new System.Drawing.Point(24, 232);
		this.txtMoreInformation.Multiline = true;
		this.txtMoreInformation.Name = "txtMoreInformation";
		this.txtMoreInformation.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.txtMoreInformation.Size = new System.Drawing.Size(448, 72);
		this.txtMoreInformation.TabIndex = 5;
		this.txtMoreInformation.Text = "";
		// 
		// progressBar1
		// 
		this.progressBar1.Location = new System.Drawing.Point(24, 176);
		this.progressBar1.Name = "progressBar1";
		this.progressBar1.Size = new System.Drawing.Size(448, 12);
		this.progressBar1.TabIndex = 6;
		this.progressBar1.Value = 50;
		// 
		// SystemInformation
		// 
		this.Controls.Add(this.progressBar1);
		this.Controls.Add(this.txtMoreInformation);
		this.Controls.Add(this.lblInformationToCollect);
		this.Controls.Add(this.DataCollectionList);
		this.Controls.Add(this.lblMoreInformation);
		this.Name = "SystemInformation";
		this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.SystemInformation_WizardNext);
		this.SetActive += new System.ComponentModel.CancelEventHandler(this.SystemInformation_SetActive);
		this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.SystemInformation_QueryCancel);
		this.Controls.SetChildIndex(this.wizardBanner1, 0);
		this.Controls.SetChildIndex(this.lblMoreInformation, 0);
		this.Controls.SetChildIndex(this.DataCollectionList, 0);
		this.Controls.SetChildIndex(this.lblInformationToCollect, 0);
		this.Controls.SetChildIndex(this.txtMoreInformation, 0);
		this.Controls.SetChildIndex(this.progressBar1, 0);
		this.ResumeLayout(false);
	}

	#region Moving between pages

	/// <summary>
	/// Asks Yes/No. On Yes during collection it raises TroubleShooterQuiting, and if msinfo32 is
	/// being waited on it sleeps on the UI thread in one-second steps until CollectSI clears
	/// CollectingMSInfo.
	/// </summary>
	private void SystemInformation_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
	{
		if(DialogResult.Yes == MessageBox.Show(LocalWizardGlobalData.MyManager.GetString("Want To Quit"), LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
		{
			if(false == WorkerThreadFinished)
			{
				TroubleShooterQuiting = true;
				if(true == CollectingMSInfo)
				{
					do
					{
						Thread.Sleep(1000);
					} while(true == CollectingMSInfo);
				}
			}
			// Lets the wizard close. The worker was started with IsBackground set, so it does not
			// keep the process running after the window is gone.
			e.Cancel = false;
		}
		else
		{
			// A No answer keeps the wizard on this page and leaves collection running.
			e.Cancel = true;
		}
	}

	/// <summary>
	/// Runs each time the page becomes active, including after Back. It resets every flag, the list
	/// and the bar, and rewrites the report file, so a later Next collects everything again from
	/// the start.
	/// </summary>
	private void SystemInformation_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Setup the wizard buttons
		this.SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel | WizardButtons.Next);

		// Setup the progress bar
		this.progressBar1.Visible = false;
		this.progressBar1.Value = 0;
		this.progressBar1.Step = 1;
		this.progressBar1.Minimum = 0;
		// The maximum starts at zero and grows by one per item below. For example, two classes
		// with 3 and 4 items give a maximum of 7.
		this.progressBar1.Maximum = 0;

		WorkerThreadFinished = false;
		TroubleShooterQuiting = false;
		CollectingMSInfo = false;
		// Cleared first so that repeated visits do not add the same classes twice.
		this.DataCollectionList.Items.Clear();

		// The relative name is resolved against the process's current directory. A missing or
		// malformed file throws out of this handler.
		XmlDocument RequestFile = ReadXmlFile("troublecfg.xml");

		foreach(XmlNode ClassNode in RequestFile.SelectNodes("//Classes//Class"))
		{
			// The list text is the resource string whose key is the Heading text, for example
			// "EI". A Class without a Heading child throws here.
			DataCollectionList.Items.Add(LocalWizardGlobalData.MyManager.GetString(ClassNode.SelectSingleNode("Heading").InnerText), CheckState.Unchecked);

			//Set up the range of the progress bar
			foreach(XmlNode ClassSubElement in ClassNode.SelectNodes("item"))
			{
				progressBar1.Maximum = progressBar1.Maximum + 1;
			}

		} //End of foreach - DataCollectionNode

		// OutputInformation is cleared so that, if this page falls within the page range copied
		// below, it contributes nothing.
		OutputInformation = "";
		// File.CreateText replaces any earlier report, so each visit to the page begins a new
		// file. The worker and FillTheOutputString later append to this same file.
		using (StreamWriter sw = File.CreateText(LocalWizardGlobalData.SupportFolderPath + "\\" + "troubleshooter.txt"))
		{
			string s;
			//Write the 'document' intro here
			s = String.Format("{0} - {1} {2}\r\n\r\n", LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString());
			sw.Write(s);

			// Skips the first page and the last page. With five pages, only indexes 1, 2 and 3 are
			// written, in wizard order.
			for(int i = 1; i < ((WizardSheet)ParentForm).Pages.Count - 1; i++)
			{
				sw.Write(((InternalWizardPage)((WizardSheet)ParentForm).Pages[i]).OutputInformation);
			} //end of for - Pages

			sw.Flush();

			// Close the writer and underlying file.
			sw.Close();
		} // End of using
	}

	/// <summary>
	/// The first click starts collection and blocks navigation. The worker clicks Next again after
	/// setting WorkerThreadFinished, and that second click takes the else branch and lets the
	/// wizard advance.
	/// </summary>
	private void SystemInformation_WizardNext(object sender, WizardPageEventArgs e)
	{
		if(false == WorkerThreadFinished)
		{
			ParentForm.Cursor = Cursors.WaitCursor;
			// Leaves only Next enabled, so Back and Cancel are off while the worker runs.
			// RestoreWizard turns them back on.
			this.SetWizardButtons(WizardButtons.Next);
			//Call a worker method to do all of the background work
			Thread TempWorkerThread;
			TempWorkerThread = new Thread(new ThreadStart(GatherSystemInformation));
			TempWorkerThread.IsBackground = true;
			TempWorkerThread.Start();
			// Cancelling the event keeps the wizard on this page while the worker runs.
			e.Cancel = true;
		}
		else
		{
			// Appends the user's text; the event is not cancelled, so the wizard moves to the next
			// page.
			FillTheOutputString();
		}
	}

	#endregion

	#region GatherSystemInformation and Worker Method

	/// <summary>
	/// Runs on the background thread. Every change to controls goes through Invoke, and the report
	/// file is held open by this thread alone until all classes are processed.
	/// </summary>
	private void GatherSystemInformation()
	{
		WorkerThreadFinished = false;
		// The controls are changed on the thread that owns them, as the list and the Next button
		// below are.
		this.Invoke(new MethodInvoker(ShowProgressBar));

		//Setup read and write page
		XmlDocument RequestFile = ReadXmlFile("troublecfg.xml");
		// Appends to the file that SetActive created, after its header and the other pages'
		// output.
		StreamWriter sw = File.AppendText(LocalWizardGlobalData.SupportFolderPath + "\\" + "troubleshooter.txt");
		sw.Write("\r\n");
		sw.Flush();

		#region Loop through the items in the xml file
		// Matches the list index because SetActive filled the list from the same XPath over the
		// same file, in document order.
		System.Int32 ClassCounter = 0;
		foreach(XmlNode ClassNode in RequestFile.SelectNodes("//Classes//Class"))
		{
			//Find the correct function to do the majority of the work
			// A collector that fails leaves a line in the report, and the others still run.
			try
			{
				// A Heading not listed here writes nothing and steps no progress, but its list
				// entry is still ticked below.
				switch(ClassNode.SelectSingleNode("Heading").InnerText)
				{
					case "EI":		CollectEI(ClassNode, sw);
						break;

					case "OSI":		CollectOSI(ClassNode, sw);
						break;

					case "RPI":		CollectRPI(ClassNode, sw);
						break;

					case "SI":		CollectSI(ClassNode, sw);
						break;

					case "NI":		CollectNI(ClassNode, sw);
						break;

					case "CF":		CollectCF(ClassNode, sw);
						break;

					case "CRS":		CollectCRS(ClassNode, sw);
						break;

					case "CEL":		CollectCEL(ClassNode, sw);
						break;

					case "COI":		CollectCOI(ClassNode, sw);
						break;

					case "PLI":		CollectPLI(ClassNode, sw);
						break;

					case "IIS":		CollectIIS(ClassNode, sw);
						break;

					case "DNFI":	CollectDNFI(ClassNode, sw);
						break;

				}
			}
			catch(Exception e)
			{
				// Records the heading and the full exception text. The failed collector's section
				// string is not written, so a class that fails partway loses everything it
				// gathered.
				sw.Write(String.Format("\r\n[{0}] :: [Information collection failed]\r\n{1}\r\n", ClassNode.SelectSingleNode("Heading").InnerText, e));
				sw.Flush();
			}

			// The list is scrolled and ticked on the thread that owns it, like the Next click below;
			// scrolling it from this thread can hang the window.
			DataCollectionList.Invoke(new CheckCollectedClassHandler(CheckCollectedClass), new object[] { ClassCounter });
			// Advanced for every class, handled or not, to keep it equal to the list position.
			ClassCounter++;

		} //End of for - DataCollectionNode

		#endregion

		// Closes the file before Next is clicked, so FillTheOutputString can open it again for
		// appending.
		sw.Flush();
		// Close the writer and underlying file.
		sw.Close();

		// Buttons and cursor are set back on the wizard's thread.
		this.Invoke(new MethodInvoker(RestoreWizard));

		//Set the flag so the Worker won't run again
		WorkerThreadFinished = true;

		// Invoke runs the click on the UI thread. WorkerThreadFinished is set first, so the click
		// reaches the FillTheOutputString branch instead of starting another worker.
		WizardSheet TempWizardSheet;
		TempWizardSheet = (WizardSheet)ParentForm;
		TempWizardSheet.NextButton.Invoke(new MethodInvoker(ClickTheNextButton));
	}
	#endregion

	/// <summary>
	/// For each item, reads every key child that has checked="1" and writes one "[name] :: [value]"
	/// line. The name is padded to 26 characters, so "PATH" is followed by 22 spaces before the
	/// closing bracket.
	/// </summary>
	private void CollectEI(XmlNode ClassSubElement, StreamWriter sw)
	{
		EI = "";
		EI = EI + "\r\n";
		EI = EI + "==============================================================================\r\n";
		EI = EI + "Environment Information\r\n";
		EI = EI + "==============================================================================\r\n";
		EI = EI + "\r\n";

		//Itterate through all the env values
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			foreach(XmlNode ClassSubElement2 in ClassSubElement1.SelectNodes("key"))
			{
				string EnvKey = ClassSubElement2.InnerText;
				// The checked attribute is parsed in base 10. If it is missing, the exception
				// escapes to GatherSystemInformation and the whole section is dropped.
				int CheckedValue = System.Convert.ToInt32(ClassSubElement2.Attributes["checked"].Value, 10);
				if(1 == CheckedValue)
				{
					try
					{
						// GetEnvironmentVariable returns null for an unset variable, so ToString
						// throws and the catch writes the lookup-failed line instead.
						string EnvValue = Environment.GetEnvironmentVariable(EnvKey).ToString();
						EI = EI + String.Format("[{0,-26}] :: [{1}]\r\n", EnvKey, EnvValue);
					}
					catch(Exception e)
					{
						EI = EI + String.Format("[{0,-26}] :: [Environment information lookup failed]\r\n", EnvKey);
					}
				}
			}
			// The bar belongs to the UI thread, so each step is marshalled there. It is one step
			// per item, however many keys the item holds.
			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}
		EI = EI + "\r\n";
		EI = EI + "\r\n";

		sw.Write(EI);
		sw.Flush();
	}

	/// <summary>
	/// Runs one WMI query per item against the item's namespace and writes each returned object as
	/// a block of "[property] :: [value]" lines. Every item ends with a separator line, whether or
	/// not it was checked.
	/// </summary>
	private void CollectOSI(XmlNode ClassSubElement, StreamWriter sw)
	{
		OSI = "";
		OSI = OSI + "\r\n";
		OSI = OSI + "==============================================================================\r\n";
		OSI = OSI + "Operating System Information\r\n";
		OSI = OSI + "==============================================================================\r\n";
		OSI = OSI + "\r\n";

		//Itterate through all the os subsystems
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			string DisplayLabel	= ClassSubElement1.SelectSingleNode("displaylabel").InnerText.ToString();

			string NameSpace = ClassSubElement1.SelectSingleNode("namespace").InnerText.ToString();
			string QueryString = ClassSubElement1.SelectSingleNode("key").InnerText.ToString();
			// The checked and numRows elements must exist and parse as integers; otherwise the
			// exception ends the whole section in the caller's catch.
			int CheckedValue = System.Int32.Parse(ClassSubElement1.SelectSingleNode("checked").InnerText.ToString());
			int NumberOfRows = System.Int32.Parse(ClassSubElement1.SelectSingleNode("numRows").InnerText.ToString());

			OSI=OSI + DisplayLabel + "\r\n\r\n";
			if(1 == CheckedValue)
			{
				try
				{
					ManagementScope MyMS = new ManagementScope();
					MyMS.Path = new ManagementPath(NameSpace);
					ObjectQuery MySelectQuery = new ObjectQuery(QueryString);
					ManagementObjectSearcher myMOS = new ManagementObjectSearcher(MyMS,MySelectQuery);

					// ReturnImmediately lets the enumeration below start before the query has
					// produced all its results.
					myMOS.Options.ReturnImmediately = true;

					ManagementObjectCollection myCollection = myMOS.Get();

					int ResultRows = 0;
					foreach(ManagementObject myOBJECT in myCollection)
					{
						ResultRows++;

						//See how to quit early
						if((NumberOfRows > 0) && (ResultRows > NumberOfRows))
						{
							break;
						}

						try
						{
							foreach(XmlNode ClassSubElement2 in ClassSubElement1.SelectNodes("property"))
							{
								OSI = OSI + String.Format("[{0,-26}] :: ", ClassSubElement2.InnerText);
								try
								{
									object WMIObject = myOBJECT[ClassSubElement2.InnerText];
									if(WMIObject != null)
									{
										// Only the value's type is checked. The value is passed as
										// its ToString text, so the F format leaves it exactly as
										// ToString gives it.
										System.DateTime TempDateTime = new System.DateTime(4545);
										System.Type MyDataTimeType = TempDateTime.GetType();
										if(WMIObject.GetType() == MyDataTimeType)
										{
											OSI = OSI + String.Format("[{0:F}]\r\n", WMIObject.ToString());
										}
										else
										{
											OSI = OSI + String.Format("[{0}]\r\n", WMIObject.ToString());
										}
									}
									else
									{
										OSI = OSI + String.Format("[Null value]\r\n");
									}
								}
								catch(Exception e1)
								{
									// The indexer throws for a property name the class does not
									// have, so that line reads n/a and the next property is still
									// tried.
									OSI = OSI + String.Format("[n/a]\r\n");
								}
							}
						}
						catch(Exception e2)
						{
							OSI = OSI + String.Format("[n/a]\r\n");
						}

						OSI = OSI + String.Format("\r\n");
					}
				}
				catch(Exception e3)
				{
					// Covers a bad namespace or query. It replaces all output for this item after
					// the label.
					OSI = OSI + String.Format("WMI Query failed.");
				}
			}
			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
			OSI = OSI + "==============================================================================\r\n\r\n";
		}
		OSI = OSI + "\r\n";
		OSI = OSI + "\r\n";

		sw.Write(OSI);
		sw.Flush();
	}

	/// <summary>
	/// Writes each item as a table. Ordinary properties become 19-character right-aligned columns,
	/// with the header taken from the property names. CommandLine and ExecutablePath are collected
	/// separately as "name :: value" lines and printed after the table. The query uses the default
	/// scope, because no namespace is set.
	/// </summary>
	private void CollectRPI(XmlNode ClassSubElement, StreamWriter sw)
	{
		RPI = "";
		RPI = RPI + "\r\n";
		RPI = RPI + "==============================================================================\r\n";
		RPI = RPI + "Running Processes Information\r\n";
		RPI = RPI + "==============================================================================\r\n";
		RPI = RPI + "\r\n";

		//Itterate through all the processes
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			string DisplayLabel	= ClassSubElement1.SelectSingleNode("displaylabel").InnerText.ToString();

			string QueryString = ClassSubElement1.SelectSingleNode("key").InnerText.ToString();
			int CheckedValue = System.Int32.Parse(ClassSubElement1.SelectSingleNode("checked").InnerText.ToString());
			int NumberOfRows = System.Int32.Parse(ClassSubElement1.SelectSingleNode("numRows").InnerText.ToString());

			if(1 == CheckedValue)
			{
				try
				{
					ManagementScope MyMS = new ManagementScope();
					ObjectQuery MySelectQuery = new ObjectQuery(QueryString);
					ManagementObjectSearcher myMOS = new ManagementObjectSearcher(MyMS,MySelectQuery);

					myMOS.Options.ReturnImmediately = true;

					ManagementObjectCollection myCollection = myMOS.Get();

					int ResultRows = 0;
					string PrintStringHeader = "";
					string PrintString = "";
					string PrintOutputMetaData = "";
					foreach(ManagementObject myOBJECT in myCollection)
					{
						ResultRows++;

						//See how to quit early
						if((NumberOfRows > 0) && (ResultRows > NumberOfRows))
						{
							break;
						}

						try
						{
							foreach(XmlNode ClassSubElement2 in ClassSubElement1.SelectNodes("property"))
							{
								// Long values such as command lines and paths are kept out of the
								// fixed-width columns so that the table stays readable.
								bool MetaData = false;
								if( (ClassSubElement2.InnerText == "CommandLine") ||
									(ClassSubElement2.InnerText == "ExecutablePath")
									)
								{
									MetaData = true;
								}

								// The header is built only while the first object is handled. If
								// the query returns nothing, the header and rows stay empty.
								if(1 == ResultRows)
								{
									if(false == MetaData)
									{
										// A name or value longer than 19 characters is not cut, so
										// it pushes the rest of that row to the right.
										PrintStringHeader = PrintStringHeader + String.Format("{0,19}", ClassSubElement2.InnerText);
									}
								}

								try
								{
									object WMIObject = myOBJECT[ClassSubElement2.InnerText];
									if(WMIObject != null)
									{
										System.DateTime TempDateTime = new System.DateTime(4545);
										System.Type MyDataTimeType = TempDateTime.GetType();
										if(WMIObject.GetType() == MyDataTimeType)
										{
											if(MetaData == true)
											{
												PrintOutputMetaData = PrintOutputMetaData + String.Format("{0,-21} :: {1:F}", ClassSubElement2.InnerText, WMIObject.ToString()) + "\r\n";
											}
											else
											{
												PrintString = PrintString + String.Format("{0,19:F}", WMIObject.ToString());
											}
										}
										else
										{
											if(MetaData == true)
											{
												PrintOutputMetaData = PrintOutputMetaData + String.Format("{0,-21} :: {1}", ClassSubElement2.InnerText, WMIObject.ToString()) + "\r\n";
											}
											else
											{
												PrintString = PrintString + String.Format("{0,19}", WMIObject.ToString());
											}
										}
									}
									else
									{
										if(MetaData == true)
										{
											PrintOutputMetaData = PrintOutputMetaData + String.Format("{0,-21} :: Null value", ClassSubElement2.InnerText) + "\r\n";
										}
										else
										{
											PrintString = PrintString + String.Format("{0,19}", "Null value");
										}
									}
								}
								catch(Exception e1)
								{
									if(MetaData == true)
									{
										PrintOutputMetaData = PrintOutputMetaData + String.Format("{0,-21} :: n/a", ClassSubElement2.InnerText) + "\r\n";
									}
									else
									{
										PrintString = PrintString + String.Format("{0,19}", "n/a");
									}
								}
							}
						}
						catch(Exception e2)
						{
							RPI = RPI + String.Format("[n/a]\r\n");
						}

						// Ends each object's row. The metadata lines for all objects are collected
						// in one block and printed after the whole table.
						PrintString = PrintString + String.Format("\r\n");
					}

					RPI = RPI + PrintStringHeader + "\r\n";
					RPI = RPI + PrintString + "\r\n";
					RPI = RPI + PrintOutputMetaData + "\r\n";
				}
				catch(Exception e3)
				{
					RPI = RPI + String.Format("WMI Query failed.");
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		RPI = RPI + "\r\n";
		RPI = RPI + "\r\n";
		sw.Write(RPI);
		sw.Flush();
	}

	#region WhatOS Method

	/// <summary>
	/// Maps Environment.OSVersion to WinOSES. For the Win32Windows platform it uses the minor
	/// version (0, 10, 90); for Win32NT it uses the major version 3 or 4, or major 5 with minor 0,
	/// 1 or 2. For example, Win32NT 5.1 gives WinXP, and any major version above 5 gives Unknown.
	/// </summary>
	private WinOSES WhatOS()
	{
		PlatformID MyPlatform = Environment.OSVersion.Platform;
		//Win 95-98-ME-NT - Major is 4
		int MyVersionMajor;
		int MyVersionMinor;
		switch (MyPlatform)
		{
			case PlatformID.Win32S:
				//Win 3.1
				return WinOSES.Win31;

			case PlatformID.Win32Windows:
				MyVersionMinor = Environment.OSVersion.Version.Minor;

				switch(MyVersionMinor)
				{
					case 0:
						//95
						return WinOSES.Win95;

					case 10:
						//98
						return WinOSES.Win98;

					case 90:
						//ME
						return WinOSES.WinME;

					default:
						return WinOSES.Unknown;
				}

			case PlatformID.Win32NT:
				MyVersionMajor = Environment.OSVersion.Version.Major;
				switch(MyVersionMajor)
				{
					case 3:
						//NT351
						return WinOSES.WinNT351;

					case 4:
						//NT40
						return WinOSES.WinNT40;

					case 5:
						MyVersionMinor = Environment.OSVersion.Version.Minor;
						switch(MyVersionMinor)
						{
							case 0:
								//2K
								return WinOSES.Win2K;

							case 1:
								//XP
								return WinOSES.WinXP;

							case 2:
								//2003
								return WinOSES.Win2K3;
						}
						// Major 5 with any minor value other than 0, 1 or 2 leaves the inner
						// switch and falls through to the final Unknown.
						break;

					default:
						return WinOSES.Unknown;
				}
				break;

			case PlatformID.WinCE:
				return WinOSES.WinCE;

			default:
				return WinOSES.Unknown;
			}

		// Reached only through the break paths above.
		return WinOSES.Unknown;
	}
	#endregion

	/// <summary>
	/// Runs msinfo32 once for each item that applies to this platform, then waits for that item's
	/// output file to appear in the support folder. Only a line per item is written to the report;
	/// the collected data stays in the file msinfo32 writes.
	/// </summary>
	private void CollectSI(XmlNode ClassSubElement, StreamWriter sw)
	{
		SI = "";
		SI = SI + "\r\n";
		SI = SI + "==============================================================================\r\n";
		SI = SI + "Microsoft System Information\r\n";
		SI = SI + "==============================================================================\r\n";
		SI = SI + "\r\n";

		#region Check the process tracker for msinfo32

		//Itterate through all the system information subsystems

		//Setup the tracker
		CollectingMSInfo = true;

		//Loop through the list of items
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			//Setup the required local variables
			string OutputFilename = ClassSubElement1.SelectSingleNode("output").InnerText.ToString();
			string ProcessArguments = ClassSubElement1.SelectSingleNode("params").InnerText.ToString();

			//TEST to see if the process will run on this platform
			bool RunThisProcess = true;
			try
			{
				// Without a platform element, SelectSingleNode returns null and InnerText throws.
				// The catch leaves RunThisProcess true, so the item runs everywhere. With one, the
				// text must equal a WinOSES name exactly, for example "WinXP".
				string PlatformListing = ClassSubElement1.SelectSingleNode("platform").InnerText.ToString();
				if(PlatformListing.CompareTo(WhatOS().ToString()) != 0)
				{
					RunThisProcess = false;
				}
			}
			catch(Exception e)
			{
				//An exception means the platform isn't listed in the requestor file. Run the process.
				string PlatformListing = "";
			}

			//Run the process if it matches the the current platform
			bool ProcessStartedSuccessfully = true;
			if(RunThisProcess)
			{
				try
				{
					// msinfo32 is started from the Microsoft Shared\MSInfo folder under Common
					// Program Files, with the item's params as its arguments.
					string ProcessLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\MSInfo\msinfo32";
					Process CollectMSInfo = new Process();
					CollectMSInfo.StartInfo.CreateNoWindow = true;
					// The working directory is the support folder, the same folder where the
					// output file is expected.
					CollectMSInfo.StartInfo.WorkingDirectory = LocalWizardGlobalData.SupportFolderPath;
					CollectMSInfo.StartInfo.FileName = ProcessLocation;
					CollectMSInfo.StartInfo.Arguments = ProcessArguments;
					CollectMSInfo.Start();
					bool TimeOutExpiredOrFileCreated = false;
					string SaveFileLocation = LocalWizardGlobalData.SupportFolderPath + @"\" + OutputFilename;
					int count = 0;
					// Checks every 5 seconds. Since count must exceed 48, the loop gives up after
					// 49 checks, about 245 seconds, if no file appears.
					while(false == TimeOutExpiredOrFileCreated)
					{
						//Count the iterations and timeout after 4 minutes
						count++;

						Thread.Sleep(5000);
						FileInfo myFileInfo = new FileInfo(SaveFileLocation);
						// A file that exists but is still empty does not end the wait.
						if(myFileInfo.Exists && myFileInfo.Length > 0)
						{
							TimeOutExpiredOrFileCreated = true;
						}
						//Kick out of the loop if 4 minutes have expired anyway
						if(count > 48)
						{
							TimeOutExpiredOrFileCreated = true;
						}
						// Cancel kills msinfo32 and clears CollectingMSInfo so that QueryCancel's
						// wait can end.
						if(TroubleShooterQuiting == true)
						{
							CollectMSInfo.Kill();
							TimeOutExpiredOrFileCreated = true;
							//Tracker logic
							CollectingMSInfo = false;
						}
					}
				}
				catch(Exception e)
				{
					// Only an exception counts as a failure. A run that times out without
					// producing the file is still reported as successfully executed.
					ProcessStartedSuccessfully = false;
				}

				if(TroubleShooterQuiting == true)
				{
					// After a quit, the remaining items are skipped without stepping the bar, and
					// the section built so far is still written.
					break;
				}

				//Write a message saying the msinfo32 process has been run
				if(ProcessStartedSuccessfully)
				{
					SI = SI + String.Format("\r\nSuccessfully executed [{0}]\r\nOutput file [{1}]\r\n", ProcessArguments, OutputFilename);
				}
				else
				{
					SI = SI + String.Format("\r\nFailed to execute [{0}]\r\nOutput file [{1}]\r\n", ProcessArguments, OutputFilename);
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));

		} //End of foreach - ClassSubElement
		CollectingMSInfo = false;
		//End of Check the process tracker for msinfo32
		#endregion

		SI = SI + "\r\n";
		SI = SI + "\r\n";

		sw.Write(SI);
		sw.Flush();
	}

	/// <summary>
	/// For each item, runs the app with its params and appends whatever it printed to standard
	/// output. Items have no checked flag, so every item runs.
	/// </summary>
	private void CollectNI(XmlNode ClassSubElement, StreamWriter sw)
	{
		NI = "";
		NI = NI + "\r\n";
		NI = NI + "==============================================================================\r\n";
		NI = NI + "Network Information\r\n";
		NI = NI + "==============================================================================\r\n";
		NI = NI + "\r\n";

		//Itterate through all the network utilities
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			// The app text is passed as-is to Process.Start without the shell, so it must name an
			// executable that can be found on the path or by its full path.
			string CommandLine = ClassSubElement1.SelectSingleNode("app").InnerText.ToString();
			string Arguments = ClassSubElement1.SelectSingleNode("params").InnerText.ToString();

			NI = NI + CallCommandLine(CommandLine, Arguments);

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		NI = NI + "\r\n";
		NI = NI + "\r\n";
		sw.Write(NI);
		sw.Flush();
	}

	/// <summary>
	/// Copies product files into folders under the support folder and writes one line per file. The
	/// path element's attributes choose the copy: an empty filename copies every file in the path
	/// that matches the wildcard, otherwise the path is a single source file copied under the given
	/// filename.
	/// </summary>
	private void CollectCF(XmlNode ClassSubElement, StreamWriter sw)
	{
		CF = "";
		CF = CF + "\r\n";
		CF = CF + "==============================================================================\r\n";
		CF = CF + "Important Product Files Copied\r\n";
		CF = CF + "==============================================================================\r\n";
		CF = CF + "\r\n";

		//Itterate through all the files
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			XmlNode PathNode = ClassSubElement1.SelectSingleNode("path");
			if(PathNode.Attributes["checked"].InnerText == "1")
			{
				string TempFilename = PathNode.Attributes["filename"].InnerText;
				string WildCard = PathNode.Attributes["wildcard"].InnerText;
				string TempDestination = PathNode.Attributes["destination"].InnerText;
				string AbsoluteDestination = LocalWizardGlobalData.SupportFolderPath + @"\" + TempDestination;
				// The placeholders are replaced by the product and suite paths held in GlobalData.
				string TempPath = PathNode.InnerText;
				TempPath = TempPath.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
				TempPath = TempPath.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);

				//Create destination path if it doesn't exist
				if(false == Directory.Exists(AbsoluteDestination))
				{
					// This call is outside the try, so a failure here ends the whole section
					// through the caller's catch.
					Directory.CreateDirectory(AbsoluteDestination);
				}
				//Now copy the files
				try
				{
					if(TempFilename.Length == 0)
					{
						CF = CF + String.Format("Copying from {0} all {1} files to {2} folder.\r\n\r\n", TempPath, WildCard, TempDestination);
						// Directory.GetFiles throws for a missing folder, and the catch below
						// records that for the item.
						String [] Filelist = Directory.GetFiles(TempPath, WildCard);
						for (int i = 0; i < Filelist.Length; i++)
						{
							int index = Filelist[i].LastIndexOf(@"\");
							// The name keeps its leading backslash, so C:\p\a.log gives \a.log,
							// and the destination is then joined with a second separator.
							string Filename = Filelist[i].Substring(index, Filelist[i].Length - index);
							// FileCopy catches its own errors and returns a line, so one failed
							// file does not stop the rest.
							CF = CF + FileCopy(Filelist[i], AbsoluteDestination + @"\" + Filename, true);
						}
						CF = CF + "\r\n";
					}
					else
					{
						CF = CF + String.Format("Copying {0} file from {1} to {2} folder.\r\n\r\n", TempFilename, TempPath, TempDestination);
						CF = CF + FileCopy(TempPath, AbsoluteDestination + @"\" + TempFilename, true);
						CF = CF + "\r\n";
					}
				}
				catch(Exception e)
				{
					CF = CF + String.Format("File copying failed\r\nException [{0}]\r\n", e);
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		CF = CF + "\r\n";
		CF = CF + "\r\n";
		sw.Write(CF);
		sw.Flush();
	}

	/// <summary>
	/// Lists registry keys named by the items, optionally with every subkey. The product and suite
	/// key names come from the usekey and suitekey children of the Class element's parent, and both
	/// must exist or the section fails in the caller.
	/// </summary>
	private void CollectCRS(XmlNode ClassSubElement, StreamWriter sw)
	{
		CRS = "";
		CRS = CRS + "\r\n";
		CRS = CRS + "==============================================================================\r\n";
		CRS = CRS + "Registry Settings\r\n";
		CRS = CRS + "==============================================================================\r\n";
		CRS = CRS + "\r\n";

		string prodRoot = ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText;
		string suiteRoot = ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText;

		//Itterate through all the registry entries
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			XmlNode SubKeyNode = ClassSubElement1.SelectSingleNode("subKey");
			if(SubKeyNode.Attributes["checked"].InnerText == "1")
			{
				bool Recursively = false;
				if(SubKeyNode.Attributes["recursive"].InnerText == "1")
				{
					Recursively = true;
				}
				string SubKey = SubKeyNode.InnerText;
				// Placeholders here are replaced with those registry key names, not with the
				// filesystem paths that CF and PLI use.
				SubKey = SubKey.Replace("[$prodRoot$]", prodRoot);
				SubKey = SubKey.Replace("[$suiteRoot$]", suiteRoot);

				CRS = CRS + String.Format("Listing registry entries for [{0}] Recursively [{1}]\r\n\r\n", SubKey, Recursively);
				try
				{
					RegistryKey WorkKey = null;
					// An unrecognised rootKey leaves WorkKey null, and so does a subkey that does
					// not exist. getKeyListing then throws on the null key, and the catch records
					// "Failed to enumerate" with the exception.
					switch(SubKeyNode.Attributes["rootKey"].InnerText)
					{
						case "HKEY_LOCAL_MACHINE":
							WorkKey = Registry.LocalMachine.OpenSubKey(SubKey);
							break;

						case "HKEY_CLASSES_ROOT":
							WorkKey = Registry.ClassesRoot.OpenSubKey(SubKey);
							break;

						case "HKEY_CURRENT_USER":
							WorkKey = Registry.CurrentUser.OpenSubKey(SubKey);
							break;

						case "HKEY_USERS":
							WorkKey = Registry.Users.OpenSubKey(SubKey);
							break;

						case "HKEY_CURRENT_CONFIG":
							WorkKey = Registry.CurrentConfig.OpenSubKey(SubKey);
							break;
					}

					CRS = CRS + getKeyListing(WorkKey, Recursively);
					CRS = CRS + String.Format("\r\n");
				}
				catch(Exception e)
				{
					CRS = CRS + String.Format("Failed to enumerate.\r\n{0}\r\n", e);
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		CRS = CRS + "\r\n";
		CRS = CRS + "\r\n";
		sw.Write(CRS);
		sw.Flush();
	}

	/// <summary>
	/// Runs each item's WMI query and writes the results as 16-character left-aligned columns. The
	/// Message property is not a column: its text starts a new line after the values that come
	/// before it in property order.
	/// </summary>
	private void CollectCEL(XmlNode ClassSubElement, StreamWriter sw)
	{
		CEL = "";
		CEL = CEL + "\r\n";
		CEL = CEL + "==============================================================================\r\n";
		CEL = CEL + "Event Log Information\r\n";
		CEL = CEL + "==============================================================================\r\n";
		CEL = CEL + "\r\n";

		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			string DisplayLabel = ClassSubElement1.SelectSingleNode("displaylabel").InnerText;
			string QueryString = ClassSubElement1.SelectSingleNode("key").InnerText;
			int NumberOfRows = System.Int32.Parse(ClassSubElement1.SelectSingleNode("numRows").InnerText);

			CEL = CEL + DisplayLabel + "\r\n";
			CEL = CEL + "------------------------------------------------------------------------------\r\n\r\n";

			// The checked text is compared with "1" as a string, so " 1" or "01" counts as
			// unchecked.
			if("1" == ClassSubElement1.SelectSingleNode("checked").InnerText)
			{
				try
				{
					ManagementScope MyMS = new ManagementScope();
					ObjectQuery MySelectQuery = new ObjectQuery(QueryString);
					ManagementObjectSearcher myMOS = new ManagementObjectSearcher(MyMS,MySelectQuery);

					myMOS.Options.ReturnImmediately = true;

					ManagementObjectCollection myCollection = myMOS.Get();

					int ResultRows = 0;
					string PrintStringHeader = "";
					string PrintString = "";
					foreach(ManagementObject myOBJECT in myCollection)
					{
						ResultRows++;

						//See how to quit early
						if((NumberOfRows > 0) && (ResultRows > NumberOfRows))
						{
							break;
						}

						try
						{
							foreach(XmlNode ClassSubElement2 in ClassSubElement1.SelectNodes("property"))
							{
								// The header is built from the first returned object. Message is
								// left out so the header lines up with the columns.
								if(1 == ResultRows)
								{
									if(ClassSubElement2.InnerText != "Message")
									{
										PrintStringHeader = PrintStringHeader + String.Format("{0,-16}", ClassSubElement2.InnerText);
									}
								}

								try
								{
									object WMIObject = myOBJECT[ClassSubElement2.InnerText];
									if(WMIObject != null)
									{
										if(ClassSubElement2.InnerText == "Message")
										{
											PrintString = PrintString + String.Format("\r\n{0}", WMIObject.ToString());
										}
										else
										{
											string TempString = WMIObject.ToString();
											// Text from the first '.' onward is cut when the dot
											// is past index 1. For example, "12.5" becomes "12",
											// while "1.5" is kept because its dot is at index 1.
											int ExtraInfoChar = TempString.IndexOf(".");
											if(ExtraInfoChar > 1)
											{
												TempString = TempString.Remove(ExtraInfoChar, TempString.Length - ExtraInfoChar);
											}
											PrintString = PrintString + String.Format("{0,-16}", TempString);
										}
									}
									else
									{
										PrintString = PrintString + String.Format("{0,-16}", "[Null value]");
									}
								}
								catch(Exception e1)
								{
									// Unlike the other cells, this one is not padded, so the
									// columns after it shift left.
									PrintString = PrintString + String.Format("[n/a]");
								}
							}
							PrintString = PrintString + "\r\n";
						}
						catch(Exception e2)
						{
							CEL = CEL + String.Format("[n/a]\r\n");
						}
					}

					CEL = CEL + PrintStringHeader + "\r\n\r\n";
					CEL = CEL + PrintString + "\r\n";
				}
				catch(Exception e3)
				{
					CEL = CEL + String.Format("WMI Query failed.");
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		CEL = CEL + "\r\n";
		CEL = CEL + "\r\n";
		sw.Write(CEL);
		sw.Flush();
	}

	/// <summary>
	/// Runs one WMI query per checked item and prints the chosen properties as a table with no row
	/// limit. InprocServer32 gets a 64-character column and every other property a 40-character
	/// one.
	/// </summary>
	private void CollectCOI(XmlNode ClassSubElement, StreamWriter sw)
	{
		COI = "";
		COI = COI + "\r\n";
		COI = COI + "==============================================================================\r\n";
		COI = COI + "COM Object Information\r\n";
		COI = COI + "==============================================================================\r\n";
		COI = COI + "\r\n";

		//Itterate through all the COM ojects
		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			string QueryString = ClassSubElement1.SelectSingleNode("query").InnerText;
			QueryString = QueryString.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
			QueryString = QueryString.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);
			// Every backslash is doubled after the paths are substituted, as WQL string literals
			// require. For example, C:\Prog becomes C:\\Prog inside the query.
			QueryString = QueryString.Replace(@"\", @"\\");

			if("1" == ClassSubElement1.SelectSingleNode("checked").InnerText)
			{
				try
				{
					ManagementScope MyMS = new ManagementScope();
					ObjectQuery MySelectQuery = new ObjectQuery(QueryString);
					ManagementObjectSearcher myMOS = new ManagementObjectSearcher(MyMS,MySelectQuery);

					myMOS.Options.ReturnImmediately = true;
					ManagementObjectCollection myCollection = myMOS.Get();

					int ResultRows = 0;
					string PrintStringHeader = "";
					string PrintFmtString = "";
					string PrintString = "";
					foreach(ManagementObject myOBJECT in myCollection)
					{
						ResultRows++;

						// The format is set again for each property, so the header and the values
						// share the same width for each column.
						PrintFmtString = "";
						try
						{
							foreach(XmlNode ClassSubElement2 in ClassSubElement1.SelectNodes("property"))
							{
								if(ClassSubElement2.InnerText == "InprocServer32")
								{
									PrintFmtString = "{0,-64}";
								}
								else
								{
									PrintFmtString = "{0,-40}";
								}

								if(1 == ResultRows)
								{
									PrintStringHeader = PrintStringHeader + String.Format(PrintFmtString, ClassSubElement2.InnerText);
								}

								try
								{
									object WMIObject = myOBJECT[ClassSubElement2.InnerText];
									if(WMIObject != null)
									{
										string TempString = WMIObject.ToString();
										// Uses the same dot rule as the event-log table: text from
										// a '.' beyond index 1 is removed.
										int ExtraInfoChar = TempString.IndexOf(".");
										if(ExtraInfoChar > 1)
										{
											TempString = TempString.Remove(ExtraInfoChar, TempString.Length - ExtraInfoChar);
										}
										PrintString = PrintString + String.Format(PrintFmtString, TempString);
									}
									else
									{
										PrintString = PrintString + String.Format(PrintFmtString, "[Null value]");
									}
								}
								catch(Exception e1)
								{
									PrintString = PrintString + String.Format("[n/a]");
								}
							}
							PrintString = PrintString + "\r\n";
						}
						catch(Exception e2)
						{
							COI = COI + String.Format("[n/a]\r\n");
						}
					}

					COI = COI + PrintStringHeader + "\r\n\r\n";
					COI = COI + PrintString + "\r\n";
				}
				catch(Exception e3)
				{
					COI = COI + String.Format("WMI Query failed.");
				}
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		COI = COI + "\r\n";
		COI = COI + "\r\n";
		sw.Write(COI);
		sw.Flush();
	}

	/// <summary>
	/// Lists folders and files under each checked path, one level deep or through all subfolders,
	/// into the PLI section.
	/// </summary>
	private void CollectPLI(XmlNode ClassSubElement, StreamWriter sw)
	{
		PLI = "";
		PLI = PLI + "\r\n";
		PLI = PLI + "==============================================================================\r\n";
		PLI = PLI + "Product listing information\r\n";
		PLI = PLI + "==============================================================================\r\n";
		PLI = PLI + "\r\n";

		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			//Listing of files
			XmlNode PathNode = ClassSubElement1.SelectSingleNode("path");
			if(PathNode.Attributes["checked"].InnerText == "1")
			{
				bool Recursively = false;
				if(PathNode.Attributes["recursive"].InnerText == "1")
				{
					Recursively = true;
				}
				string TempPath = PathNode.InnerText;
				TempPath = TempPath.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
				TempPath = TempPath.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);
				// This placeholder becomes the Common Program Files folder with a trailing
				// backslash added.
				TempPath = TempPath.Replace("[$LANDETROCommon$]", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\");
				// PLI is passed by reference, so every recursion level appends straight to the
				// section.
				RecursiveFileListing(TempPath, Recursively, ref PLI);
			}
			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}
		PLI = PLI + "\r\n";
		PLI = PLI + "\r\n";
		sw.Write(PLI);
		sw.Flush();
	}

	/// <summary>
	/// Dumps IIS configuration through ADSI for each checked path: the label and the resolved path,
	/// followed by the entries' properties and, if recursive, their children.
	/// </summary>
	private void CollectIIS(XmlNode ClassSubElement, StreamWriter sw)
	{
		IIS = "";
		IIS = IIS + "\r\n";
		IIS = IIS + "==============================================================================\r\n";
		IIS = IIS + "IIS Information\r\n";
		IIS = IIS + "==============================================================================\r\n";
		IIS = IIS + "\r\n";

		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			XmlNode PathNode = ClassSubElement1.SelectSingleNode("path");
			if(PathNode.Attributes["checked"].InnerText == "1")
			{
				//Read the values for the metabase query from the xml
				string DisplayLabel = PathNode.Attributes["displaylabel"].InnerText;
				bool Recursively = false;
				if(PathNode.Attributes["recursive"].InnerText == "1")
				{
					Recursively = true;
				}
				string IISDumpPath = PathNode.InnerText;

				XmlNode WebsiteNumNode;

				// These placeholders are filled with registry values read from HKEY_LOCAL_MACHINE
				// at paths given in the item. A missing key or value leaves the placeholder empty,
				// and the path is looked up as it then reads.
				if(IISDumpPath.IndexOf("[$WebsiteNum$]") > -1)
				{
					 // The item must have a WebsiteNum child with location and value attributes
					 // whenever the path uses this placeholder. Without it the exception escapes
					 // the item and ends the section.
					 WebsiteNumNode = ClassSubElement1.SelectSingleNode("WebsiteNum");
					string WebsiteNumLocation = WebsiteNumNode.Attributes["location"].InnerText;
					string WebsiteNumKeyName = WebsiteNumNode.Attributes["value"].InnerText;

					WebsiteNumLocation = WebsiteNumLocation.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);
					WebsiteNumLocation = WebsiteNumLocation.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);

					RegistryKey WebsiteNumKey = null;
					WebsiteNumKey = Registry.LocalMachine.OpenSubKey(WebsiteNumLocation);
					// A missing key, or a missing value inside it, becomes an empty string, so the
					// path is queried without that part.
					IISDumpPath = IISDumpPath.Replace("[$WebsiteNum$]", (WebsiteNumKey == null) ? "" : Convert.ToString(WebsiteNumKey.GetValue(WebsiteNumKeyName)));
					if(WebsiteNumKey != null)
						WebsiteNumKey.Close();
				}
				if(IISDumpPath.IndexOf("[$VirtualDir$]") > -1)
				{
					 // The same variable is reused to hold the VirtualDir node.
					 WebsiteNumNode = ClassSubElement1.SelectSingleNode("VirtualDir");
					string VirtualDirLocation = WebsiteNumNode.Attributes["location"].InnerText;
					string VirtualDirKeyName = WebsiteNumNode.Attributes["value"].InnerText;

					VirtualDirLocation = VirtualDirLocation.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);
					VirtualDirLocation = VirtualDirLocation.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);

					RegistryKey VirtualDirKey = null;
					VirtualDirKey = Registry.LocalMachine.OpenSubKey(VirtualDirLocation);
					IISDumpPath = IISDumpPath.Replace("[$VirtualDir$]", (VirtualDirKey == null) ? "" : Convert.ToString(VirtualDirKey.GetValue(VirtualDirKeyName)));
					if(VirtualDirKey != null)
						VirtualDirKey.Close();
				}


				IIS = IIS + DisplayLabel + " [" + IISDumpPath + "] " + "\r\n\r\n";
				try
				{
					// DirectoryEntry does not bind until it is first used, so a bad path fails
					// inside DumpADSIData and the catch below records it.
					DirectoryEntry MyIISEntries = new DirectoryEntry(IISDumpPath);
					DumpADSIData(MyIISEntries, ref IIS, 0, Recursively);
				}
				catch
				{
					// No line break follows this text until the one added after the try.
					IIS = IIS + "Error: n/a";
				}
				IIS = IIS + "\r\n";
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}

		IIS = IIS + "\r\n";
		IIS = IIS + "\r\n";
		sw.Write(IIS);
		sw.Flush();
	}

	/// <summary>
	/// For each item, reads the framework install root and copies machine.config for every policy
	/// version into a matching folder under the support folder. The item's content is never read,
	/// so each item repeats the same work and output.
	/// </summary>
	private void CollectDNFI(XmlNode ClassSubElement, StreamWriter sw)
	{
		DNFI = "";
		DNFI = DNFI + "\r\n";
		DNFI = DNFI + "==============================================================================\r\n";
		DNFI = DNFI + ".NET Framework Information\r\n";
		DNFI = DNFI + "==============================================================================\r\n";
		DNFI = DNFI + "\r\n";

		foreach(XmlNode ClassSubElement1 in ClassSubElement.SelectNodes("item"))
		{
			//Find the root for the framework
			try
			{
				RegistryKey TempKey = null;
				TempKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
				// Throws if the key or value is missing, and the outer catch writes "Failed to
				// enumerate" for the item.
				string FrameworkRoot = TempKey.GetValue("InstallRoot").ToString();
				DNFI = DNFI + String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework - InstallRoot [{0}]" + "\r\n", FrameworkRoot);

				//Find the each .Net framework version
				TempKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy");
				string [] FrameworkPolicy = TempKey.GetSubKeyNames();
				//Itterate through each version
				for (int i = 0; i < FrameworkPolicy.Length;  i++)
				{
					//Only keep going if the policy value starts with a 'v'
					if(FrameworkPolicy[i].StartsWith("v"))
					{
						TempKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy\" + FrameworkPolicy[i]);
						string [] PolicyArray = TempKey.GetValueNames();
						// The folder name is the subkey name, a dot, and the first value name. For
						// root C:\fw\, subkey v9.9 and value name 123, this gives
						// C:\fw\v9.9.123\config\machine.config. If the root has no trailing
						// separator, the parts run together.
						string SourceFile = FrameworkRoot + FrameworkPolicy[i] + "." + PolicyArray[0] + @"\config\machine.config";
						// The destination mirrors that version\config layout under the support
						// folder, so the copies from different versions do not overwrite one
						// another.
						string DestinationFolder = LocalWizardGlobalData.SupportFolderPath + @"\" + FrameworkPolicy[i] + "." + PolicyArray[0] + @"\config";

						//Create destination path if it doesn't exist
						if(false == Directory.Exists(DestinationFolder))
						{
							Directory.CreateDirectory(DestinationFolder);
						}
						try
						{
							DNFI = DNFI + String.Format("Copying {0} to {1}.\r\n", SourceFile, DestinationFolder);
							DNFI = DNFI + FileCopy(SourceFile, DestinationFolder + @"\machine.config", true);
							DNFI = DNFI + "\r\n";
						}
						catch(Exception e)
						{
							CF = CF + String.Format("File copying failed\r\nException [{0}]\r\n", e);
						}
					}
				}
				DNFI = DNFI + String.Format("\r\n");
			}
			catch(Exception e)
			{
				DNFI = DNFI + String.Format("Failed to enumerate.\r\n{0}\r\n", e);
			}

			progressBar1.Invoke(new MethodInvoker(progressBar1.PerformStep));
		}
		DNFI = DNFI + "\r\n";
		DNFI = DNFI + "\r\n";
		sw.Write(DNFI);
		sw.Flush();
	}

	#region Recursive ADSI Data Dump
	/// <summary>
	/// Writes the entry's name in brackets and then one line per property, listing every value. If
	/// Recursive is set, it goes through all children depth-first, each level indented five columns
	/// more.
	/// </summary>
	private void DumpADSIData(DirectoryEntry direntry, ref string OutputInformation, int TabLevel, bool Recursive)
	{
		// The doubled braces produce a format item. TabLevel 5 gives "{0,-5}", which pads the
		// empty first argument to five spaces, and TabLevel 0 gives no indent.
		string TabToken = String.Format("{{0,-{0}}}", TabLevel);

		//This is the first entry
		OutputInformation = OutputInformation + String.Format(TabToken + "[{1}]\r\n", "", direntry.Name);

		//Create a single string of all the property values
		try
		{
			foreach(string item in direntry.Properties.PropertyNames)
			{
				// The property name is padded to 32 characters after the indent and five spaces,
				// and each value follows as " - value".
				OutputInformation = OutputInformation + String.Format(TabToken + "     {1,-32}", "", item);

				//Each property can have multiple values
				foreach(object o2 in direntry.Properties[item])
				{
					OutputInformation = OutputInformation + String.Format(" - {0}", o2.ToString());
				}
				OutputInformation = OutputInformation + String.Format("\r\n");
			}
		}
		catch(Exception e)
		{
			// A failure while reading properties adds one n/a line. The children are still visited
			// if Recursive is set.
			OutputInformation = OutputInformation + String.Format(TabToken + "     [n/a]\r\n", "");
		}

		//Recursively process this data
		if(true == Recursive)
		{
			foreach(DirectoryEntry TempEntry in direntry.Children)
			{
				OutputInformation = OutputInformation + "\r\n";
				// The level is raised for the child and lowered again afterwards, so siblings
				// share the same indent.
				TabLevel = TabLevel + 5;
				DumpADSIData(TempEntry, ref OutputInformation, TabLevel, Recursive);
				TabLevel = TabLevel - 5;
			}
		}
	}
	#endregion

	#region Recursive File Listing Method
	/// <summary>
	/// Appends the folder path, then one line per subfolder (with its subfolder and file counts)
	/// and per file (with size, time and version), each followed by its reformatted cacls
	/// permissions. It then recurses into non-empty subfolders. Any exception at one level adds a
	/// single failure line and keeps the text appended so far. A failure in a subfolder is caught
	/// by its own call, so the parent's listing continues.
	/// </summary>
	private void RecursiveFileListing(string SourcePath, bool Recursive, ref string OutputInformation)
	{
		try
		{
			OutputInformation = OutputInformation + String.Format("{0}\r\n\r\n", SourcePath);
			DirectoryInfo d = new DirectoryInfo(SourcePath); 

			//Print folders with DIR, files with file size
			DirectoryInfo[] Dirs = d.GetDirectories();
			FileInfo[] Files = d.GetFiles();

			foreach (DirectoryInfo item in Dirs)
			{ 
				// The name is padded to 48 characters and the counts to 6. Counting reads each
				// subfolder, so an unreadable one throws and ends this level's listing.
				OutputInformation = OutputInformation + String.Format("\t{0,-48} - {1,6} dirs {2,6} files - ", item.Name, item.GetDirectories().Length, item.GetFiles().Length);
				// Nine attribute letters follow in the fixed order A C D E H N R S T, with a space
				// where a flag is absent, so the column stays nine characters wide.
				if((item.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
				{
					OutputInformation = OutputInformation + "A";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
				{
					OutputInformation = OutputInformation + "C";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					OutputInformation = OutputInformation + "D";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
				{
					OutputInformation = OutputInformation + "E";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
				{
					OutputInformation = OutputInformation + "H";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
				{
					OutputInformation = OutputInformation + "N";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					OutputInformation = OutputInformation + "R";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.System) == FileAttributes.System)
				{
					OutputInformation = OutputInformation + "S";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
				{
					OutputInformation = OutputInformation + "T";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				string CACLS1;
				string CACLS2 = "";

				// The full path is quoted so that paths with spaces reach cacls as one argument.
				CACLS1 = CallCommandLine("cacls", "\"" + item.FullName + "\"");
				CACLS1 = CACLS1.ToLower();
				// The output is lowercased first so that the path matches regardless of case. The
				// path is replaced by 15 spaces, and the code letters below can then be matched in
				// lower case.
				CACLS1 = CACLS1.Replace(item.FullName.ToLower(), "               ");
				if(CACLS1.Length > 0)
				{
					CACLS2 = CACLS1;
					CACLS2 = CACLS2.Replace(":n", " [None] ");
					CACLS2 = CACLS2.Replace(":r", " [Read] ");
					CACLS2 = CACLS2.Replace(":w", " [Write] ");
					CACLS2 = CACLS2.Replace(":c", " [Change] ");
					CACLS2 = CACLS2.Replace(":f", " [Full Control] ");

					CACLS2 = CACLS2.Replace(")n", ") [None] ");
					CACLS2 = CACLS2.Replace(")r", ") [Read] ");
					CACLS2 = CACLS2.Replace(")w", ") [Write] ");
					CACLS2 = CACLS2.Replace(")c", ") [Change] ");
					CACLS2 = CACLS2.Replace(")f", ") [Full Control] ");

					CACLS2 = CACLS2.Replace("(oi)", " (Object Inherit) ");
					CACLS2 = CACLS2.Replace("(ci)", " (Container Inherit) ");
					CACLS2 = CACLS2.Replace("(io)", " (Inherit Only) ");

					// Builds a run of spaces as long as the full path.
					string PrefixSpaces = "";
					for(int i=0; i<item.FullName.Length; i++)
					{
						PrefixSpaces = PrefixSpaces + " ";
					}
					int TempOffset = 0;

					// Shortens each such run by the path length minus 15, leaving the same
					// 15-column indent that replaced the path on the first line. For a
					// 20-character path, each 20-space run loses 5 spaces. Nothing is removed when
					// the path is 15 characters or shorter.
					for(;PrefixSpaces.Length > 15 && (TempOffset = CACLS2.IndexOf(PrefixSpaces)) > -1; CACLS2 = CACLS2.Remove(TempOffset, PrefixSpaces.Length - 15))
					{
					}

					OutputInformation = OutputInformation + "\r\n";
					OutputInformation = OutputInformation + CACLS2;
				}
				else
				{
					OutputInformation = OutputInformation + "\r\n";
				}
			}
			// Adds a blank line only when there was a folder listed.
			if(Dirs.Length > 0)
			{
				OutputInformation = OutputInformation + "\r\n";
			}

			foreach (FileInfo item in Files)
			{ 
				// The size is right-aligned in 18 characters after the 48-character name.
				OutputInformation = OutputInformation + String.Format("\t{0,-48} - {1,18} bytes - ", item.Name, item.Length);

				if((item.Attributes & FileAttributes.Archive) == FileAttributes.Archive)
				{
					OutputInformation = OutputInformation + "A";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
				{
					OutputInformation = OutputInformation + "C";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					OutputInformation = OutputInformation + "D";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
				{
					OutputInformation = OutputInformation + "E";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
				{
					OutputInformation = OutputInformation + "H";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Normal) == FileAttributes.Normal)
				{
					OutputInformation = OutputInformation + "N";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					OutputInformation = OutputInformation + "R";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.System) == FileAttributes.System)
				{
					OutputInformation = OutputInformation + "S";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				if((item.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
				{
					OutputInformation = OutputInformation + "T";
				}
				else
				{
					OutputInformation = OutputInformation + " ";
				}

				// The date and time use the current culture's short formats. getVersionInformation
				// supplies the text that ends the line.
				OutputInformation = OutputInformation + " - " + item.LastWriteTime.ToShortDateString() + " " + item.LastWriteTime.ToShortTimeString() + " - " + getVersionInformation(item.FullName);

				//Print CACLS for individual files
				string CACLS1;
				string CACLS2 = "";

				CACLS1 = CallCommandLine("cacls", "\"" + item.FullName + "\"");
				CACLS1 = CACLS1.ToLower();
				CACLS1 = CACLS1.Replace(item.FullName.ToLower(), "               ");
				if(CACLS1.Length > 0)
				{
					CACLS2 = CACLS1;
					CACLS2 = CACLS2.Replace(":n", " [None] ");
					CACLS2 = CACLS2.Replace(":r", " [Read] ");
					CACLS2 = CACLS2.Replace(":w", " [Write] ");
					CACLS2 = CACLS2.Replace(":c", " [Change] ");
					CACLS2 = CACLS2.Replace(":f", " [Full Control] ");

					CACLS2 = CACLS2.Replace(")n", ") [None] ");
					CACLS2 = CACLS2.Replace(")r", ") [Read] ");
					CACLS2 = CACLS2.Replace(")w", ") [Write] ");
					CACLS2 = CACLS2.Replace(")c", ") [Change] ");
					CACLS2 = CACLS2.Replace(")f", ") [Full Control] ");

					CACLS2 = CACLS2.Replace("(oi)", " (Object Inherit) ");
					CACLS2 = CACLS2.Replace("(ci)", " (Container Inherit) ");
					CACLS2 = CACLS2.Replace("(io)", " (Inherit Only) ");

					string PrefixSpaces = "";
					for(int i=0; i<item.FullName.Length; i++)
					{
						PrefixSpaces = PrefixSpaces + " ";
					}
					int TempOffset = 0;

					// Removes one run per pass at the first match until no run of that length is
					// left.
					for(;PrefixSpaces.Length > 15 && (TempOffset = CACLS2.IndexOf(PrefixSpaces)) > -1; CACLS2 = CACLS2.Remove(TempOffset, PrefixSpaces.Length - 15))
					{
						//Do the removal in the for loop
					}

					OutputInformation = OutputInformation + "\r\n";
					OutputInformation = OutputInformation + CACLS2;
				}
				else
				{
					OutputInformation = OutputInformation + "\r\n";
				}
			}
			if(Files.Length > 0)
			{
				OutputInformation = OutputInformation + "\r\n";
			}

			//Now process the contents of the next folder recursively
			if(Recursive == true)
			{
				foreach (DirectoryInfo item in Dirs)
				{ 
					// Empty subfolders are listed above but not descended into.
					if((item.GetDirectories().Length > 0) || (item.GetFiles().Length > 0))
					{
						RecursiveFileListing(item.FullName, Recursive, ref OutputInformation);
					}
				}
			}
		}
		catch
		{
			OutputInformation = OutputInformation + String.Format("Failed to get file listing.\r\n");
		}
	}
	#endregion

	#region Recursive Registry Listing Method
	/// <summary>
	/// Returns the key's name and a "name :: data" line for each value, with names padded to 32
	/// characters. A value of null prints as "No Value". When Recursively is set it descends
	/// through every subkey. Each call closes the key it was given, including the caller's. A
	/// subkey that cannot be opened makes this throw, and the text built so far is lost with it.
	/// </summary>
	public string getKeyListing(RegistryKey rk, bool Recursively)
	{
		string Output = "";

		Output = Output + String.Format("[{0}]\r\n\r\n", rk.Name);
		// The value names are fetched again on every pass and index.
		for(int i = 0; i < rk.GetValueNames().Length; i++)
		{
			string DataItem = "No Value";
			if(rk.GetValue(rk.GetValueNames()[i]) != null)
			{
				DataItem = rk.GetValue(rk.GetValueNames()[i]).ToString();
			}
			Output = Output + String.Format("{0,-32} :: {1}\r\n", rk.GetValueNames()[i], DataItem);
		}
		Output = Output + "\r\n";

		//Get the recursive values, if selected
		if(Recursively)
		{
			foreach ( string sub_key in rk.GetSubKeyNames())
			{
				// Each subkey is opened here and closed by the recursive call.
				Output = Output + getKeyListing(rk.OpenSubKey(sub_key), Recursively);
			}
		}

		rk.Close();
		return Output;
	}
	#endregion

	#region FileCopy Method
	/// <summary>
	/// Copies s to d, overwriting when over is true, and returns one report line. Errors are caught
	/// and returned as text, so callers never see an exception from here.
	/// </summary>
	public string FileCopy(string s, string d, bool over)
	{
		string Output = "";
		try
		{
			System.IO.File.Copy(s, d, over);
			Output = String.Format("{0} copied.\r\n", s);
		}
		catch(Exception e)
		{
			Output = String.Format("{0} failed. {1}\r\n", s, e);
		}
		return Output;
	}
	#endregion

	/// <summary>
	/// Lets the worker pass the class index through Control.Invoke.
	/// </summary>
	private delegate void CheckCollectedClassHandler(int ClassCounter);

	/// <summary>
	/// Runs on the UI thread. Once the index is past 3, the list scrolls so the ticked entry sits
	/// about four rows down. For example, index 5 sets TopIndex to 2.
	/// </summary>
	private void CheckCollectedClass(int ClassCounter)
	{
			//This puts the highlite near the bottom of the listbox
			if(ClassCounter > 3)
			{
				DataCollectionList.TopIndex = ClassCounter - 3;
			}

			//Check this completed item
			DataCollectionList.SetItemCheckState(ClassCounter, CheckState.Checked);
	}

	/// <summary>
	/// Called through Invoke from the worker, so the bar appears only once collection starts.
	/// </summary>
	private void ShowProgressBar()
	{
		this.progressBar1.Visible = true;
	}

	/// <summary>
	/// Called through Invoke after collection. It undoes the button and cursor changes made in
	/// WizardNext.
	/// </summary>
	private void RestoreWizard()
	{
		this.SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel | WizardButtons.Next);

		//Change wizard cursor
		ParentForm.Cursor = Cursors.Arrow;
	}

	/// <summary>
	/// PerformClick raises WizardNext again on the UI thread, so the page finishes as if the user
	/// had clicked.
	/// </summary>
	private void ClickTheNextButton()
	{
		WizardSheet TempWizardSheet;
		TempWizardSheet = (WizardSheet)ParentForm;
		TempWizardSheet.NextButton.PerformClick();
	}

	/// <summary>
	/// Loads the whole file into a DOM without validation. The XmlResolver is null so external
	/// references are not fetched, and entities are expanded. The reader is closed even when
	/// loading throws, and the exception is passed to the caller.
	/// </summary>
	private XmlDocument ReadXmlFile(string Filename)
	{
		//Open the requestor file
		XmlValidatingReader XmlReader = new XmlValidatingReader(new XmlTextReader(Filename));
		XmlReader.XmlResolver = null;
		XmlReader.ValidationType = System.Xml.ValidationType.None;
		XmlReader.EntityHandling = System.Xml.EntityHandling.ExpandEntities;

		XmlDocument RequestFile = new XmlDocument();
		try
		{
			RequestFile.Load(XmlReader);
		}
		finally
		{
			XmlReader.Close();
		}

		return RequestFile;
	}

	/// <summary>
	/// Runs the command without the shell, with its standard output redirected, and returns all of
	/// it. ReadToEnd waits until the process closes its output. Standard error is not captured. Any
	/// exception returns a short message naming the command and its arguments instead.
	/// </summary>
	private string CallCommandLine(string Command, string Arguments)
	{
		string Output = "";
		try
		{
			Process myprocess = new Process();
			myprocess.StartInfo.CreateNoWindow = true;
			myprocess.StartInfo.FileName = Command;
			myprocess.StartInfo.Arguments = Arguments;
			myprocess.StartInfo.UseShellExecute = false;
			myprocess.StartInfo.RedirectStandardOutput = true;

			myprocess.Start();

			Output = myprocess.StandardOutput.ReadToEnd();
			//Interesting, if you don't need to redirect the stdout,
			//don't set the flag to true, above, and skip the following block
			//If you do redirect the stdout, you must code a trap for it,
			//as below or the automatic cleanup in StartInfo will throw an
			//exception.
			myprocess.Close();
		}
		catch(Exception e)
		{
			Output = "Command line failed to execute:" + Environment.NewLine;
			Output = Output + "Command: " + Command + Environment.NewLine;
			Output = Output + "Arguments: " + Arguments + Environment.NewLine;
			Output = Output + Environment.NewLine;
		}
		return Output;
	}

	#region FillTheOutputString
	/// <summary>
	/// Appends a section holding the text box contents to the report. It runs on the second
	/// WizardNext call, after the worker has closed the file.
	/// </summary>
	private void FillTheOutputString()
	{
		using (StreamWriter sw = File.AppendText(LocalWizardGlobalData.SupportFolderPath + "\\" + "troubleshooter.txt"))
		{
			string tempString = "";
			tempString = tempString + "\r\n";
			tempString = tempString + "==============================================================================\r\n";
			tempString = tempString + "User Provided Information\r\n";
			tempString = tempString + "==============================================================================\r\n";
			tempString = tempString + "\r\n";

			tempString = tempString + this.txtMoreInformation.Text;

			tempString = tempString + "\r\n";

			sw.Write(tempString);
			sw.Flush();

			// Close the writer and underlying file.
			sw.Close();
		} // End of using
	}
	#endregion
}
}
