/*
 * Drives the troubleshooter program against a scratch installation, both through its whole wizard
 * and one collector at a time. Install writes product and suite folders, HKLM keys and a
 * troublecfg.xml. RunMain starts the program's non-public static Main through WinFormsHarness,
 * with the working directory moved to the test folder. Collect calls the SystemInformation
 * collectors by reflection and writes their sections into a memory stream. The WMI tests borrow a
 * TroubleshooterTests instance for its folder and helpers. Both classes sit in the
 * WorkingDirectory collection, so xUnit never runs them side by side while one has changed the
 * current directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ProductSpecific;
using Troubleshooter;
using Wizard.UI;
using SystemInformation = Troubleshooter.SystemInformation;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// The Troubleshooter on a troublecfg.xml, installation and registry keys that the test makes.
	/// </summary>
	[Collection("WorkingDirectory")]
	public class TroubleshooterTests
	{
		/// <summary>
		/// Main is non-public, so it is looked up by reflection and handed to WinFormsHarness as a
		/// MethodInfo.
		/// </summary>
		static MethodInfo Main = typeof(program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

		/// <summary>
		/// A fresh folder for each instance; the startup test reassigns it so each run of Main
		/// finds a troublecfg.xml of its own. Every path below is built by concatenation, so the
		/// folder name must end in a separator.
		/// </summary>
		internal string dir = TestServiceHost.NewFolder();

		/// <summary>
		/// A product folder in a suite folder, named by two registry keys, and a troublecfg.xml
		/// with the given classes; the product's path value ends in a backslash, as install.sh writes it.
		/// </summary>
		internal string Install(string classes, string productKey = @"SOFTWARE\MailSecurityTests\Product")
		{
			// Creating Logs also creates suite and product above it.
			Directory.CreateDirectory(dir + "suite/product/Logs");
			File.WriteAllText(dir + "suite/settings.xml", "<settings />");
			File.WriteAllText(dir + "suite/product/product.config", "<configuration />");
			File.WriteAllText(dir + "suite/product/Logs/product.log", "started");
			// This key is always the Product key, whatever productKey says. Passing a key that
			// isn't created leaves usekey pointing nowhere, which is how the startup test gets its
			// "not installed" message.
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MailSecurityTests\Product").SetValue("path", dir + @"suite/product\");
			// The registry section test expects this value in the dump of the Config subkey.
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MailSecurityTests\Product\Config").SetValue("TraceLevel", 3);
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MailSecurityTests\Suite").SetValue("path", dir + "suite/");
			// classes is spliced in as it stands, so it must already be well-formed XML; only
			// usekey varies, suitekey is fixed.
			File.WriteAllText(dir + "troublecfg.xml", "<Classes><usekey>" + productKey + @"</usekey><suitekey>SOFTWARE\MailSecurityTests\Suite</suitekey>" + classes + "</Classes>");
			return dir + "troublecfg.xml";
		}

		/// <summary>
		/// One Class per collector, and the Heading picks the method that Collect calls, e.g. "EI"
		/// runs CollectEI. HOME is unchecked and must not be reported, MS_TEST_UNSET is cleared to
		/// get the failure text, and the IIS item reads WebSiteNum from the product key, which
		/// holds none.
		/// </summary>
		const string Sections =
			"<Class><Heading>EI</Heading><item><key checked=\"1\">PATH</key><key checked=\"0\">HOME</key><key checked=\"1\">MS_TEST_UNSET</key></item></Class>" +
			"<Class><Heading>NI</Heading><item><app>echo</app><params>network ok</params></item></Class>" +
			"<Class><Heading>CF</Heading><item><path checked=\"1\" filename=\"settings.xml\" wildcard=\"\" destination=\"Suite\">[$suiteRoot$]settings.xml</path></item>" +
				"<item><path checked=\"1\" filename=\"product.config\" wildcard=\"\" destination=\"Product\">[$prodRoot$]product.config</path></item></Class>" +
			"<Class><Heading>CRS</Heading><item><subKey checked=\"1\" recursive=\"1\" rootKey=\"HKEY_LOCAL_MACHINE\">[$prodRoot$]</subKey></item></Class>" +
			"<Class><Heading>PLI</Heading><item><path checked=\"1\" recursive=\"1\">[$prodRoot$]</path></item></Class>" +
			"<Class><Heading>IIS</Heading><item><path checked=\"1\" displaylabel=\"Web site\" recursive=\"0\">IIS://localhost/W3SVC/[$WebsiteNum$]</path><WebsiteNum location=\"[$prodRoot$]\" value=\"WebSiteNum\" /></item></Class>" +
			"<Class><Heading>DNFI</Heading><item /></Class>";

		static string Report(string dir)
		{
			// Takes the folder as a parameter so callers can read the report after dir has been
			// reassigned.
			return File.ReadAllText(dir + "support/troubleshooter.txt");
		}

		internal T RunMain<T>(Func<WinFormsHarness, T> work)
		{
			// The program finds troublecfg.xml and makes its support folder relative to the
			// current directory, so the test folder is made current for the run.
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				// Main runs under the harness; work must close the wizard itself, or WaitForExit
				// only returns when its wait runs out.
				WinFormsHarness h = new WinFormsHarness(Main);
				T result = work(h);
				h.WaitForExit(60);
				return result;
			}
			finally
			{
				// Restored in finally so a failed assertion inside work doesn't leave later tests
				// in this folder.
				Environment.CurrentDirectory = cwd;
			}
		}

		[Fact]
		public void StartEmptiesTheSupportFolderOrShowsWhyItCannotStart()
		{
			// Classes are empty because this test only checks startup.
			Install("");
			Directory.CreateDirectory(dir + "support");
			File.WriteAllText(dir + "support/old.txt", "old");
			RunMain(h =>
			{
				WizardSheet sheet = h.WaitFor<WizardSheet>();
				Assert.Equal("LANDETRO MailSecurity Troubleshooter", sheet.Text);
				// The stale old.txt is already gone once the sheet exists, so the emptying happens
				// before the wizard is shown.
				Assert.Empty(Directory.GetFiles(dir + "support"));
				// Close has to run on the form's own thread, which On provides.
				WinFormsHarness.On(sheet, sheet.Close);
				return 0;
			});

			// each start reads a troublecfg.xml of its own
			dir = TestServiceHost.NewFolder();
			// An unclosed usekey makes the file unreadable XML. Both messages are expected, so the
			// installation check still runs after the load fails.
			File.WriteAllText(dir + "troublecfg.xml", "<Classes><usekey>");
			// RunMain(h => h) returns the harness itself, whose Messages hold what the program
			// showed in place of the wizard.
			Assert.Equal(new[] { "The troubleshooter's configuration file, troublecfg.xml, could not be loaded.",
				"The product, or the suite it belongs to, is not installed on this machine." }, RunMain(h => h).Messages.ToArray());

			dir = TestServiceHost.NewFolder();
			Install("", @"SOFTWARE\MailSecurityTests\Missing");
			// A readable file that names an absent product key yields only the second message.
			Assert.Equal(new[] { "The product, or the suite it belongs to, is not installed on this machine." }, RunMain(h => h).Messages.ToArray());
		}

		[Fact]
		public void TheWizardWritesTheAnswersAndTheSystemInformationIntoTheReport()
		{
			// Installs every section so the report gets all seven headings.
			Install(Sections);
			RunMain(h =>
			{
				WizardSheet sheet = h.WaitFor<WizardSheet>();
				Control page = null;
				Action<string> shown = name => page = WinFormsHarness.WaitShown(sheet, name, 60);
				// Encodes the enabled buttons as letters in the order Back, Next, Finish, Cancel;
				// e.g. "BNC" means all but Finish. Each read is done on the UI thread.
				Func<string> buttons = () => { string b = ""; WinFormsHarness.On(sheet, () => b = (sheet.BackButton.Enabled ? "B" : "") +
					(sheet.NextButton.Enabled ? "N" : "") + (sheet.FinishButton.Enabled ? "F" : "") + (sheet.CancelButton.Enabled ? "C" : "")); return b; };
				Action<string, string> type = (name, text) => WinFormsHarness.On(sheet, () => WinFormsHarness.Find<TextBox>(sheet, name).Text = text);
				Action next = () => WinFormsHarness.On(sheet, sheet.NextButton.PerformClick);

				shown("WelcomeMessageOne");
				Assert.Equal("Welcome to the LANDETRO Troubleshooter Wizard", page.Text);
				Assert.Equal("NC", buttons());

				next();
				shown("txtName");
				// Name alone keeps Next disabled; Next only appears once Company is also filled.
				Assert.Equal("BC", buttons());
				type("txtName", "Ann Smith");
				Assert.Equal("BC", buttons());
				type("txtCompany", "Acme Ltd");
				Assert.Equal("BNC", buttons());
				next();

				shown("txtProblemDescription");
				// Next waits for the problem description; the steps box is filled too but is not
				// what turns Next on.
				Assert.Equal("BC", buttons());
				type("txtProblemDescription", "Mail is held");
				type("txtStepsToReproduce", "Send an offer");
				Assert.Equal("BNC", buttons());
				next();

				shown("txtMoreInformation");
				// The answers are already in the report when the last question page appears,
				// before any collection runs.
				string answers = Report(dir);
				Assert.StartsWith("LANDETRO MailSecurity Troubleshooter - ", answers);
				// Each label is padded to 24 characters inside brackets, and lines end in CRLF.
				Assert.Contains("[Name                    ] :: Ann Smith\r\n[Company                 ] :: Acme Ltd\r\n", answers);
				Assert.Contains("Problem description\r\n==============================================================================\r\n\r\nMail is held", answers);
				Assert.Contains("Steps to reproduce\r\n==============================================================================\r\n\r\nSend an offer", answers);
				type("txtMoreInformation", "Exchange in front");
				CheckedListBox classes = WinFormsHarness.Find<CheckedListBox>(sheet, "DataCollectionList");
				// the collection runs on a thread of its own and touches the page's controls through Invoke
				Control.CheckForIllegalCrossThreadCalls = true;
				// The cross-thread check is static, so it is switched off again in finally or it
				// would stay on for other tests.
				try
				{
					next();
					shown("txtSupportFolder");
				}
				finally
				{
					Control.CheckForIllegalCrossThreadCalls = false;
				}
				// Backslashes are turned into slashes so the shown path can be compared with dir.
				Assert.Equal(dir + "support", page.Text.Replace('\\', '/'));
				WinFormsHarness.On(sheet, () => Assert.StartsWith("Send the archive by e-mail", WinFormsHarness.Find<TextBox>(sheet, "txtUploadInstructions").Text));
				// After collection only Back and Finish remain enabled.
				Assert.Equal("BF", buttons());
				// All seven classes of Sections are ticked by default.
				Assert.Equal(7, classes.CheckedItems.Count);
				WinFormsHarness.On(sheet, sheet.FinishButton.PerformClick);
				return 0;
			});

			string report = Report(dir);
			foreach(string heading in new[] { "Environment Information", "Network Information", "Important Product Files Copied", "Registry Settings",
				"Product listing information", "IIS Information", ".NET Framework Information" })
				Assert.Contains("\r\n" + heading + "\r\n", report);
			// The last question page's text closes the report, after every collected section.
			Assert.EndsWith("User Provided Information\r\n==============================================================================\r\n\r\nExchange in front\r\n", report);
		}

		[Fact]
		public void QuestionPagesRefuseNextWithoutTheRequiredFields()
		{
			// Builds the two question pages without running Main, with the resources the program's
			// assembly carries.
			GlobalData data = new GlobalData();
			data.MyManager = new ResourceManager("Troubleshooter.resources", typeof(program).Assembly);
			QuestionsManager questions = new QuestionsManager(ref data);
			foreach(string[] page in new[] { new[] { "txtName", "txtCompany" }, new[] { "txtProblemDescription" } })
			{
				// The two-box list selects the first question page, the one-box list the second.
				InternalWizardPage p = (InternalWizardPage)questions.QuestionPages[page.Length == 2 ? 0 : 1];
				// The private handler is named after the page's type, e.g. a type X has
				// X_WizardNext.
				MethodInfo wizardNext = p.GetType().GetMethod(p.GetType().Name + "_WizardNext", BindingFlags.NonPublic | BindingFlags.Instance);
				for(int filled = 0; filled <= page.Length; filled++)
				{
					// Each pass clears every box and then fills the first filled ones. On the
					// first page, filled = 1 gives Name "x" and Company "", so Next is cancelled.
					foreach(string box in page) WinFormsHarness.Find<TextBox>(p, box).Text = "";
					for(int i = 0; i < filled; i++) WinFormsHarness.Find<TextBox>(p, page[i]).Text = "x";
					WizardPageEventArgs e = new WizardPageEventArgs();
					wizardNext.Invoke(p, new object[] { p, e });
					Assert.Equal(filled < page.Length, e.Cancel);
					// A cancelled Next leaves OutputInformation empty; it is only set once every
					// required box is filled.
					Assert.Equal(filled < page.Length, p.OutputInformation == "");
				}
			}
		}

		/// <summary>
		/// The report sections that SystemInformation's collectors write for each Class.
		/// </summary>
		internal string Collect(XmlDocument cfg, SystemInformation page = null)
		{
			// The same GlobalData paths as Install creates, set by hand because Main isn't
			// running.
			GlobalData data = new GlobalData();
			data.MyManager = new ResourceManager("Troubleshooter.resources", typeof(program).Assembly);
			data.SupportFolderPath = dir + "support";
			data.ProductPath = dir + "suite/product/";
			data.SuitePath = dir + "suite/";
			Directory.CreateDirectory(data.SupportFolderPath);
			// A page passed in keeps the data Main gave it, which the COM test relies on.
			SystemInformation si = page ?? new SystemInformation(ref data);
			// the collectors step the page's progress bar through Invoke, as on the wizard's worker
			IntPtr handle = si.Handle;
			MemoryStream ms = new MemoryStream();
			StreamWriter sw = new StreamWriter(ms);
			// A Heading with no matching Collect method makes GetMethod return null, and the
			// Invoke call then throws.
			foreach(XmlNode c in cfg.SelectNodes("//Class"))
				typeof(SystemInformation).GetMethod("Collect" + c.SelectSingleNode("Heading").InnerText, BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(si, new object[] { c, sw });
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		internal string Collect(string classes)
		{
			XmlDocument cfg = new XmlDocument();
			cfg.Load(Install(classes));
			return Collect(cfg);
		}

		[Fact]
		public void ReportSectionsComeFromTheConfigurationFoldersAndRegistry()
		{
			XmlDocument cfg = new XmlDocument();
			cfg.Load(Install(Sections));
			// InstallRoot points the .NET section at a folder made here. The policy value "30319"
			// under v4.0 leads to the v4.0.30319 folder whose machine.config is expected in the
			// support folder.
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework").SetValue("InstallRoot", dir + "fw/");
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy\v4.0").SetValue("30319", "30319-30319");
			Directory.CreateDirectory(dir + "fw/v4.0.30319/config");
			File.WriteAllText(dir + "fw/v4.0.30319/config/machine.config", "<configuration />");
			// Ensures the variable is unset so its lookup reports the failure text.
			Environment.SetEnvironmentVariable("MS_TEST_UNSET", null);

			string r = Collect(cfg);

			// Names are left-aligned in 26 columns and values are bracketed.
			Assert.Contains(string.Format("[{0,-26}] :: [{1}]\r\n", "PATH", Environment.GetEnvironmentVariable("PATH")), r);
			Assert.DoesNotContain("[HOME", r);
			Assert.Contains(string.Format("[{0,-26}] :: [Environment information lookup failed]\r\n", "MS_TEST_UNSET"), r);
			// The echo output keeps its own line ending, a bare LF.
			Assert.Contains("network ok\n", r);
			Assert.Equal("<settings />", File.ReadAllText(dir + "support/Suite/settings.xml"));
			Assert.Equal("<configuration />", File.ReadAllText(dir + "support/Product/product.config"));
			// The key path is lowercased in the report before matching, so the expected lowercase
			// form matches whatever case the collector writes.
			Assert.Contains("[HKEY_LOCAL_MACHINE\\software\\mailsecuritytests\\product\\config]\r\n\r\nTraceLevel                       :: 3\r\n", r.Replace("SOFTWARE\\MailSecurityTests\\Product\\Config", "software\\mailsecuritytests\\product\\config"));
			// Logs holds no folders and one file, in columns of 48 and 6.
			Assert.Contains(string.Format("\t{0,-48} - {1,6} dirs {2,6} files - ", "Logs", 0, 1), r);
			// "<configuration />" is 17 bytes and "started" is 7.
			Assert.Contains(string.Format("\t{0,-48} - {1,18} bytes - ", "product.config", 17), r);
			Assert.Contains(string.Format("\t{0,-48} - {1,18} bytes - ", "product.log", 7), r);
			Assert.Equal("<configuration />", File.ReadAllText(dir + "support/v4.0.30319/config/machine.config"));
			// the product's key holds no site number
			Assert.Contains("Web site [IIS://localhost/W3SVC/] \r\n\r\n", r);
		}
	}

	/// <summary>
	/// The sections that query WMI, answered by the WMI stand-in from this machine.
	/// </summary>
	[Collection("WorkingDirectory")]
	public class TroubleshooterWmiTests
	{
		/// <summary>
		/// Each WMI test gets a new instance and with it a new folder.
		/// </summary>
		TroubleshooterTests ts = new TroubleshooterTests();

		/// <summary>
		/// The query is also used as the item's key; each property given adds one property element.
		/// </summary>
		static string Item(string key, params string[] properties)
		{
			string item = "<item><displaylabel>Label</displaylabel><namespace>root\\cimv2</namespace><key>" + key + "</key><query>" + key +
				"</query><checked>1</checked><numRows>0</numRows>";
			foreach(string p in properties) item += "<property>" + p + "</property>";
			return item + "</item>";
		}

		[Fact]
		public void OperatingSystemSection()
		{
			// The second item queries a class that doesn't exist, so its label is followed by the
			// failure text.
			string r = ts.Collect("<Class><Heading>OSI</Heading>" + Item("SELECT Caption, Version, TotalVisibleMemorySize FROM Win32_OperatingSystem", "Caption", "Version", "TotalVisibleMemorySize") +
				Item("SELECT * FROM Win32_NoSuchClass", "Caption") + "</Class>");
			// The version is expected to match the kernel release that Linux exposes in /proc.
			Assert.Contains(string.Format("[{0,-26}] :: [{1}]\r\n", "Version", File.ReadAllText("/proc/sys/kernel/osrelease").Trim()), r);
			Assert.Matches(@"\[TotalVisibleMemorySize\s*\] :: \[[1-9]\d*\]", r);
			Assert.Contains("Label\r\n\r\nWMI Query failed.", r);
		}

		[Fact]
		public void RunningProcessesSection()
		{
			int me = System.Diagnostics.Process.GetCurrentProcess().Id;
			// The query is limited to this test process, run under mono.
			string r = ts.Collect("<Class><Heading>RPI</Heading>" + Item("SELECT Name, ProcessId, CommandLine FROM Win32_Process WHERE ProcessId = " + me + " AND Name LIKE 'mono%'",
				"Name", "ProcessId", "CommandLine") + "</Class>");
			Assert.Contains(string.Format("{0,19}{1,19}\r\n", "Name", "ProcessId"), r);
			Assert.Matches(string.Format(@"\s+mono\S*\s+{0}\r\n", me), r);
			Assert.Contains("CommandLine           :: ", r);
			// The command line is that of the xunit console runner hosting the test.
			Assert.Contains("xunit.console.exe", r);
		}

		[Fact]
		public void EventLogSection()
		{
			// MONO_EVENTLOG_TYPE with local: makes Mono keep the event log in a fresh folder.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + TestServiceHost.NewFolder());
			System.Diagnostics.EventLog.WriteEntry("MailSecurityTests", "Quarantine store started", System.Diagnostics.EventLogEntryType.Warning, 4102);
			string r = ts.Collect("<Class><Heading>CEL</Heading>" + Item("SELECT Logfile, EventCode, SourceName, Type, Message FROM Win32_NTLogEvent WHERE Logfile = 'Application'",
				"EventCode", "SourceName", "Type", "Message") + "</Class>");
			Assert.Contains(string.Format("{0,-16}{1,-16}{2,-16}\r\n\r\n", "EventCode", "SourceName", "Type"), r);
			// Event code, source and type fill 16 columns each, and the message goes on the next
			// line.
			Assert.Contains(string.Format("{0,-16}{1,-16}{2,-16}\r\nQuarantine store started\r\n", 4102, "MailSecurityTests", "Warning"), r);
		}

		[Fact]
		public void ComObjectsSection()
		{
			// a class registered in the product folder as install.sh registers it, found by the product
			// path that Main forms from the registry
			string clsid = "{" + Guid.NewGuid() + "}";
			// The server path ends in a backslash after the product folder, matching the product
			// path Main reads from the registry.
			Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid + @"\InprocServer32").SetValue("", ts.dir + @"suite/product\dlelib.dll");
			// A class outside the product folder that the prodRoot filter must leave out.
			Registry.ClassesRoot.CreateSubKey(@"CLSID\{00000000-0000-0000-0000-0000000000AA}\InprocServer32").SetValue("", "/elsewhere/other.dll");
			XmlDocument cfg = new XmlDocument();
			cfg.Load(ts.Install("<Class><Heading>COI</Heading>" + Item("SELECT ComponentId, InprocServer32 FROM Win32_ClassicCOMClassSetting WHERE InprocServer32 LIKE '[$prodRoot$]%'",
				"ComponentId", "InprocServer32") + "</Class>"));
			string r = ts.RunMain(h =>
			{
				WizardSheet sheet = h.WaitFor<WizardSheet>();
				SystemInformation p = null;
				string collected = null;
				// The wizard's SystemInformation page is found among the sheet's pages and
				// collected on the UI thread, so [$prodRoot$] takes Main's product path; the sheet
				// is then closed so Main can exit.
				WinFormsHarness.On(sheet, () => { foreach(object o in sheet.Pages) p = o as SystemInformation ?? p; collected = ts.Collect(cfg, p); sheet.Close(); });
				return collected;
			});
			// The expected row shows the server path without its .dll ending.
			Assert.Contains(string.Format("{0,-40}{1,-64}\r\n\r\n{2,-40}{3,-64}\r\n", "ComponentId", "InprocServer32", clsid, ts.dir + @"suite/product\dlelib"), r);
			Assert.DoesNotContain("other", r);
		}
	}

	/// <summary>
	/// Both troubleshooter classes belong to this collection, so xUnit runs their tests one after
	/// another.
	/// </summary>
	[CollectionDefinition("WorkingDirectory")]
	public class WorkingDirectoryCollection { }
}
