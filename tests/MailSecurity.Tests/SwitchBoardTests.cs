/*
 * Tests the UI mode switcher against an installation laid down fresh for each test. Each test gets
 * a temporary root with configuration files copied from the test folder, and environment variables
 * that point to that root's directory and services files. Registry values are written under a test
 * key, and the general rule's UIMODE is set to 1 through the fixture's configuration service. The
 * main form runs on its own thread started by WinFormsHarness. Tests act on controls through
 * harness calls, then wait for dialogs and message boxes and check what Apply wrote to files,
 * registry and rule. Some private static helpers of the switcher are called directly by
 * reflection. The constructor rewrites every registry value and the UIMODE that tests change, so a
 * value that one test deletes or alters is restored for the next test.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using MSecUIMode;
using SelraNix.ML.CS;
using Xunit;
using H = MailSecurity.Tests.WinFormsHarness;

namespace MailSecurity.Tests
{
	/// <summary>
	/// SwitchBoard on an installation the test lays down as stubs/install does, in local mode,
	/// with the configuration service of the Remoting Host fixture.
	/// </summary>
	[Collection("RemotingHost")]
	public class SwitchBoardTests
	{
		// SwitchBoard's registry keys, spelled as App.config names them: Mono keeps one handle for
		// each spelling of a key
		const string MailSecurityKey = @"SOFTWARE\MailSecurityTests\SB\MailSecurity\";
		const string SelraNixKey = @"SOFTWARE\MailSecurityTests\SB\SelraNix\";
		/// <summary>
		/// xUnit builds a new class instance for each test, so each test gets its own root folder.
		/// </summary>
		string root = TestServiceHost.NewFolder();
		/// <summary>
		/// Ends with "/" so that file names can be appended directly.
		/// </summary>
		static string tests = Path.GetDirectoryName(typeof(SwitchBoardTests).Assembly.Location) + "/";
		/// <summary>
		/// A proxy to the fixture's configuration service, used to set UIMODE and to check what
		/// Apply stored there.
		/// </summary>
		ConfigurationService cs = (ConfigurationService)Activator.GetObject(typeof(ConfigurationService), "tcp://localhost:8013/ConfigurationServices");

		public SwitchBoardTests(RemotingHostFixture fixture)
		{
			TestEnvironment.KeepAppSettings();
			foreach(string dir in new[] { "WwwConf", "Data", "MailSecurity/WwwRss", "MiddleLayer" })
				Directory.CreateDirectory(root + dir);
			File.Copy(tests + "WwwConf/web.config", root + "WwwConf/web.config");
			File.Copy(tests + "web.config.iis", root + "WwwConf/web.config.iis");
			File.Copy(tests + "asettings.xml", root + "Data/asettings.xml");
			File.Copy(tests + "WwwRss.web.config", root + "MailSecurity/WwwRss/web.config");
			File.Copy(tests + "Attendant.exe.config", root + "SelraNix.Autoupdater.service.exe.config");
			File.Copy(tests + "Attendant.exe.config", root + "MiddleLayer/SelraNix.ML.SVC.Attendant.exe.config");
			File.Copy(tests + "services.xml", root + "services.xml");
			// @ROOT@ receives the root without its trailing slash, and @MACHINE@ receives this
			// machine's name.
			File.WriteAllText(root + "directory.xml", File.ReadAllText(tests + "directory.xml").Replace("@ROOT@", root.TrimEnd('/')).Replace("@MACHINE@", Environment.MachineName));
			// These are process-wide variables, and each test overwrites them with its own root.
			Environment.SetEnvironmentVariable("DIRECTORY_FILE", root + "directory.xml");
			Environment.SetEnvironmentVariable("SERVICES_FILE", root + "services.xml");

			RegistryKey ms = Registry.LocalMachine.CreateSubKey(MailSecurityKey);
			ms.SetValue("Path", root + "MailSecurity/");
			ms.SetValue("VirtualDir", "MailSecurity");
			ms.SetValue("RssVirtualDir", "MailSecurityRss");
			ms.SetValue("WebAddress", "http://mail.localhost:8080/MailSecurity");
			ms.SetValue("RssWebAddress", "http://mail.localhost:8080/MailSecurityRss");
			// Rewritten for every test, because two tests delete or change this value.
			ms.SetValue("WebSiteNum", 1);
			Registry.LocalMachine.CreateSubKey(MailSecurityKey + @"Config\").SetValue("Debug", 0);
			Registry.LocalMachine.CreateSubKey(SelraNixKey).SetValue("Path", root);
			Registry.LocalMachine.CreateSubKey(SelraNixKey + @"Config\").SetValue("Debug", 0);
			// Debug starts at 0 under both Config keys, so the tracing test can see Apply turn
			// them into 1.
			Registry.LocalMachine.CreateSubKey(SelraNixKey + @"WwwConf\Config").SetValue("Debug", 1);
			// 1 is local mode: the start test expects the local radio button checked, and
			// switching to IIS mode stores 0.
			SetUIMode(1);
		}

		void SetUIMode(int mode)
		{
			// Read, change and write back through the proxy, so the whole rule is stored with the
			// new value.
			IRule general = cs.Read("Rule://general/<General>");
			general.SetValue("UIMODE", mode);
			cs.Write(general, false);
		}

		static object Call(Type type, string method, params object[] args)
		{
			// Only non-public static methods are searched; a wrong name gives null, and Invoke
			// then throws NullReferenceException.
			return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
		}

		static string Users(string file, string xpath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			string rules = "";
			foreach(XmlElement e in doc.SelectSingleNode(xpath).ChildNodes)
				rules += e.Name + " " + e.Attributes[0].Name + "=" + e.Attributes[0].Value + "; ";
			return rules;
		}

		/// <summary>
		/// Selects the named rows and presses the button on the dialog's thread
		/// </summary>
		static void Move(Form dlg, ListView lv, string button, params string[] names)
		{
			H.On(dlg, () =>
			{
				// Every row is set, so rows that are not named lose any earlier selection.
				foreach(ListViewItem li in lv.Items) li.Selected = Array.IndexOf(names, li.Text) >= 0;
				H.Find<Button>(dlg, button).PerformClick();
			});
		}

		static string Names(ListView lv)
		{
			string names = "";
			foreach(ListViewItem li in lv.Items) names += li.Text + ";";
			return names;
		}

		/// <summary>
		/// Starts SwitchBoard's main form and waits until it has loaded and shown.
		/// </summary>
		H Start(out UiMode ui)
		{
			// Set from the form's Shown handler, so the test only goes on once the form has loaded
			// and is visible.
			ManualResetEvent shown = new ManualResetEvent(false);
			UiMode form = null;
			H h = new H(() =>
			{
				form = new UiMode();
				form.Shown += delegate { shown.Set(); };
				Application.Run(form);
			});
			// On timeout the failure message includes any message box text, such as a load error
			// the form showed instead.
			if(!shown.WaitOne(20000))
				Assert.True(false, "SwitchBoard did not show: " + h.WaitForMessage(1));
			ui = form;
			return h;
		}

		/// <summary>
		/// Opens a users dialog with its button. Under Mono, a list view being laid out as the
		/// dialog loads now and then throws inside Windows Forms; the dialog then does not open,
		/// and the button is pressed again.
		/// </summary>
		static T Open<T>(H h, Button b) where T : Form
		{
			// Up to three presses, waiting up to 10 for the dialog after each.
			for(int attempt = 0; attempt < 3; attempt++)
			{
				Settle(b.FindForm());
				H.Press(b);
				try { return h.WaitFor<T>(10); }
				catch(TimeoutException) { }
			}
			throw new TimeoutException("No " + typeof(T).Name + " was shown");
		}

		static void Close(H h, UiMode ui)
		{
			H.On(ui, ui.Close);
			h.WaitForExit();
		}

		/// <summary>
		/// Clicks Apply and waits for the Result dialog to finish, and for the warning it shows
		/// when it applies local mode, and closes it. A control touched from another thread than
		/// its own throws meanwhile.
		/// </summary>
		static void Apply(H h, UiMode ui)
		{
			// This is a static flag shared by every control; the finally resets it even when
			// waiting fails.
			Control.CheckForIllegalCrossThreadCalls = true;
			try { ApplyAndWait(h, ui); }
			finally { Control.CheckForIllegalCrossThreadCalls = false; }
		}

		static void ApplyAndWait(H h, UiMode ui)
		{
			bool local = false;
			// Read before pressing, because only local mode ends with the extra warning message.
			H.On(ui, () => local = H.Find<RadioButton>(ui, "RB_Local").Checked);
			H.Press(H.Find<Button>(ui, "BTN_Apply"));
			Result result = h.WaitFor<Result>();
			Label progress = H.Find<Label>(result, "LBL_Progress");
			DateTime end = DateTime.Now.AddSeconds(60);
			string text = "";
			// Polls the progress label every 200 ms, reading it on the Result dialog's thread, for
			// up to 60 seconds.
			while(text != "New settings applied successfully." && DateTime.Now < end)
			{
				Thread.Sleep(200);
				H.On(result, () => text = progress.Text);
			}
			Assert.Equal("New settings applied successfully.", text);
			if(local) Assert.StartsWith("Please make sure that http://127.0.0.1 is present", h.WaitForMessage());
			Button close = H.Find<Button>(result, "BTN_Close");
			while(!close.Enabled) Thread.Sleep(100);
			H.Press(close);
			while(result.Visible) Thread.Sleep(100);
			Settle(ui);
		}

		/// <summary>
		/// Lets the form handle what the dialogs left it, painting included, before the next step.
		/// </summary>
		static void Settle(Form form)
		{
			// The pause lets pending dialog work reach the form; DoEvents then handles the queued
			// messages on the form's own thread.
			Thread.Sleep(300);
			H.On(form, Application.DoEvents);
		}

		[Fact]
		public void StartReadsTheInstallationAndRefusesAnIncompleteOne()
		{
			UiMode ui;
			H h = Start(out ui);
			H.On(ui, () =>
			{
				Assert.True(H.Find<RadioButton>(ui, "RB_Local").Checked);
				ComboBox sites = H.Find<ComboBox>(ui, "CMB_Sites");
				// The three entries match the three sites that EnumWebSites reports in the last
				// test.
				Assert.Equal(3, sites.Items.Count);
				Assert.Equal("Default Web Site (http://mail.localhost:8080)", sites.Text);
				Assert.Equal("MailSecurity", H.Find<TextBox>(ui, "TXB_VirtualDirAlias").Text);
				Assert.Equal("LANDETRO SelraNix AutoUpdater;LANDETRO SelraNix Attendant;LANDETRO MailSecurity Scan Engine;LANDETRO MailSecurity Configuration;",
					Names(H.Find<ListView>(ui, "LV_Tracing")));
				// The users table is a private field, keyed by configUsers, quarUsers and
				// rssUsers.
				Hashtable users = (Hashtable)typeof(UiMode).GetField("users", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
				Assert.Equal("CORP\\asmith", ((UserObject)((ArrayList)users["configUsers"])[1]).Name);
				Assert.Equal("CORP\\bjones", ((UserObject)((ArrayList)users["quarUsers"])[0]).Name);
				Assert.Equal("CORP\\asmith", ((UserObject)((ArrayList)users["rssUsers"])[0]).Name);
			});
			Close(h, ui);

			// Without the stored IIS-mode web.config, loading fails and the form exits after its
			// message.
			File.Delete(root + "WwwConf/web.config.iis");
			h = new H(() => Application.Run(new UiMode()));
			Assert.Equal("Could not load configuration settings. Application will now exit", h.WaitForMessage());
			h.WaitForExit();

			// A missing site number is reported as a registry failure instead.
			Registry.LocalMachine.OpenSubKey(MailSecurityKey, true).DeleteValue("WebSiteNum");
			h = new H(() => Application.Run(new UiMode()));
			Assert.Equal("Could not load registry entries", h.WaitForMessage());
			h.WaitForExit();
		}

		[Fact]
		public void SwitchingToIISAndBackWritesTheInstallation()
		{
			UiMode ui;
			H h = Start(out ui);
			H.On(ui, () => H.Find<RadioButton>(ui, "RB_IIS").Checked = true);
			Apply(h, ui);

			// The IIS-mode file became web.config; the local-mode file is kept beside it under
			// another name, and the .iis copy is gone.
			Assert.Contains("<add key=\"uiMode\" value=\"IIS\" />", File.ReadAllText(root + "WwwConf/web.config"));
			Assert.Contains("<add key=\"uiMode\" value=\"local\" />", File.ReadAllText(root + "WwwConf/web.config.cassini"));
			Assert.False(File.Exists(root + "WwwConf/web.config.iis"));
			XmlDocument dir = new XmlDocument();
			dir.Load(root + "directory.xml");
			// Site 1 now has the MailSecurity virtual directory pointing at WwwConf, and also the
			// RSS one.
			Assert.Equal(root + "WwwConf", dir.SelectSingleNode("//Entry[@Name='1']/Entry[@Name='Root']/Entry[@Name='MailSecurity']/Property[@Name='Path']/Value").InnerText);
			Assert.Equal(1, dir.SelectNodes("//Entry[@Name='1']/Entry[@Name='Root']/Entry[@Name='MailSecurityRss']").Count);
			Assert.DoesNotContain("Enabled=\"true\"", File.ReadAllText(root + "Data/asettings.xml"));
			Assert.Contains("http://mail.localhost:8080/MailSecurity", File.ReadAllText(root + "MailSecurity/LANDETROMailSecurity.url"));
			Assert.Equal("allow roles=CORP\\Mail Admins; allow users=CORP\\asmith; deny users=*; ", Users(root + "WwwConf/web.config", "//configuration/system.web/authorization"));
			Assert.Equal("allow users=CORP\\bjones; deny users=?; ", Users(root + "WwwConf/web.config", "//configuration/location/system.web/authorization"));
			// The switch was also stored in the configuration rule.
			Assert.Equal("0", cs.Read("Rule://general/<General>").GetValue("UIMODE"));
			Assert.DoesNotContain("Stopped", File.ReadAllText(root + "services.xml"));
			Close(h, ui);

			// back to local mode with another site chosen: the installed site loses both its virtual
			// directories and the chosen one gets the RSS feeds'
			h = Start(out ui);
			H.On(ui, () =>
			{
				H.Find<RadioButton>(ui, "RB_Local").Checked = true;
				// Index 2 is the third site listed, whose ID is 2, as the RSS check below expects.
				H.Find<ComboBox>(ui, "CMB_Sites").SelectedIndex = 2;
			});
			Apply(h, ui);
			dir.Load(root + "directory.xml");
			Assert.Equal(0, dir.SelectNodes("//Entry[@Name='1']/Entry[@Name='Root']/Entry[starts-with(@Name, 'MailSecurity')]").Count);
			Assert.Equal(1, dir.SelectNodes("//Entry[@Name='2']/Entry[@Name='Root']/Entry[@Name='MailSecurityRss']").Count);
			Assert.Contains("<add key=\"uiMode\" value=\"local\" />", File.ReadAllText(root + "WwwConf/web.config"));
			Close(h, ui);
		}

		[Fact]
		public void VirtualDirectoryNamesAreChecked()
		{
			string before = File.ReadAllText(root + "WwwConf/web.config");
			// a site that is not there any more: none is selected, and the first one is checked
			Registry.LocalMachine.OpenSubKey(MailSecurityKey, true).SetValue("WebSiteNum", 3);
			UiMode ui;
			H h = Start(out ui);
			H.On(ui, () =>
			{
				H.Find<RadioButton>(ui, "RB_IIS").Checked = true;
				Assert.Equal(-1, H.Find<ComboBox>(ui, "CMB_Sites").SelectedIndex);
			});
			H.Press(H.Find<Button>(ui, "BTN_Apply"));
			Assert.Equal("The virtual directory selected already exists", h.WaitForMessage());
			// Each case gives the main alias, the RSS alias and the expected message: equal names,
			// a name with a space, an empty name, and a name that already exists on the chosen
			// site.
			foreach(string[] names in new[] { new[] { "Same", "Same", "Virtual directories cannot be named the same. Please change the virtual directory names and try again." },
				new[] { "Mail Security", "MailSecurityRss", "Invalid virtual directory. Please change virtual directory name and try again." },
				new[] { "", "MailSecurityRss", "Invalid virtual directory. Please change virtual directory name and try again." },
				new[] { "Wiki", "MailSecurityRss", "The virtual directory selected already exists" } })
			{
				H.On(ui, () =>
				{
					H.Find<TextBox>(ui, "TXB_VirtualDirAlias").Text = names[0];
					H.Find<TextBox>(ui, "TXB_RssVirtualDir").Text = names[1];
					// "Wiki" is checked on the third site, where it exists; the other cases use
					// the second site.
					H.Find<ComboBox>(ui, "CMB_Sites").SelectedIndex = names[0] == "Wiki" ? 2 : 1;
				});
				H.Press(H.Find<Button>(ui, "BTN_Apply"));
				Assert.Equal(names[2], h.WaitForMessage());
			}
			// OK applies as well, and stays open on a refused name
			H.Press(H.Find<Button>(ui, "BTN_OK"));
			Assert.Equal("The virtual directory selected already exists", h.WaitForMessage());
			Settle(ui);
			H.On(ui, () => Assert.True(ui.Visible));
			// None of the refused attempts wrote anything: web.config is byte-for-byte unchanged
			// and UIMODE is still local.
			Assert.Equal(before, File.ReadAllText(root + "WwwConf/web.config"));
			Assert.Equal("1", cs.Read("Rule://general/<General>").GetValue("UIMODE"));
			Close(h, ui);
		}

		/// <summary>
		/// Picks the named directory objects in the object picker and closes it with OK.
		/// </summary>
		static void Pick(H h, params string[] names)
		{
			// The picker is found by its title; its first control is the list of directory
			// objects, and its AcceptButton confirms the choice.
			Form picker = h.WaitFor("Select Users or Groups");
			H.On(picker, () =>
			{
				foreach(ListViewItem li in ((ListView)picker.Controls[0]).Items)
					li.Selected = Array.IndexOf(names, li.Text) >= 0;
			});
			Settle(picker);
			H.Press((Button)picker.AcceptButton);
		}

		[Fact]
		public void AccessListsAreEditedAndWritten()
		{
			// Starts in IIS mode by doing by hand what an IIS apply leaves behind: UIMODE 0 and
			// the two files swapped.
			SetUIMode(0);
			File.Move(root + "WwwConf/web.config", root + "WwwConf/web.config.cassini");
			File.Move(root + "WwwConf/web.config.iis", root + "WwwConf/web.config");
			UiMode ui;
			H h = Start(out ui);

			UsersAndGroups dlg = Open<UsersAndGroups>(h, H.Find<Button>(ui, "BTN_Permissions"));
			ListViewEx config = H.Find<ListViewEx>(dlg, "LV_ConfigUsers3");
			Settle(dlg);
			H.Press(H.Find<Button>(dlg, "BTN_AddConfigUsers"));
			Pick(h, "Carol White", "Administrators");
			string machine = Environment.MachineName;
			DateTime end = DateTime.Now.AddSeconds(10);
			while(config.Items.Count < 4 && DateTime.Now < end) Thread.Sleep(100);
			H.On(dlg, () =>
			{
				// A picked local group is listed with this machine's name as its domain.
				Assert.Equal("CORP\\Mail Admins;CORP\\asmith;CORP\\cwhite;" + machine + "\\Administrators;", Names(config));
				foreach(ListViewItem li in config.Items) li.Selected = li.Text == "CORP\\asmith";
				H.Find<Button>(dlg, "BTN_RemoveConfigUsers").PerformClick();
				foreach(ListViewItem li in config.Items) li.Selected = li.Text == "CORP\\cwhite";
				H.Find<Button>(dlg, "BTN_ConfigUp").PerformClick();
				Assert.Equal("CORP\\cwhite;CORP\\Mail Admins;" + machine + "\\Administrators;", Names(config));
			});
			// Selected rows that cannot all move keep their order
			Move(dlg, config, "BTN_ConfigUp", "CORP\\cwhite", "CORP\\Mail Admins");
			Move(dlg, config, "BTN_ConfigDown", "CORP\\Mail Admins", machine + "\\Administrators");
			ListViewEx quar = H.Find<ListViewEx>(dlg, "LV_QuarUsers3");
			H.Press(H.Find<Button>(dlg, "BTN_AddQuarUsers"));
			Pick(h, "Carol White");
			end = DateTime.Now.AddSeconds(10);
			while(quar.Items.Count < 2 && DateTime.Now < end) Thread.Sleep(100);
			Move(dlg, quar, "BTN_QuarUp", "CORP\\bjones", "CORP\\cwhite");
			Move(dlg, quar, "BTN_QuarDown", "CORP\\bjones", "CORP\\cwhite");
			H.On(dlg, () =>
			{
				Assert.Equal("CORP\\cwhite;CORP\\Mail Admins;" + machine + "\\Administrators;", Names(config));
				Assert.Equal("CORP\\bjones;CORP\\cwhite;", Names(quar));
				foreach(ListViewItem li in config.Items) li.Selected = false;
				// GetEmbeddedControl takes the column first, then the row: this clicks column 3 on
				// the first row, which clears its column 2 box and makes that row a deny entry.
				H.Click((CheckBox)config.GetEmbeddedControl(3, 0));
				Assert.False(((CheckBox)config.GetEmbeddedControl(2, 0)).Checked);
			});
			H.Press(H.Find<Button>(dlg, "BTN_OK"));
			while(dlg.Visible) Thread.Sleep(100);
			Apply(h, ui);
			// After Apply the first row is written as a deny, groups are written as roles, and a
			// closing deny for everyone is added.
			Assert.Equal("deny users=CORP\\cwhite; allow roles=CORP\\Mail Admins; allow roles=" + machine + "\\Administrators; deny users=*; ",
				Users(root + "WwwConf/web.config", "//configuration/system.web/authorization"));

			UsersAndGroupsRss rss = Open<UsersAndGroupsRss>(h, H.Find<Button>(ui, "button1"));
			Settle(rss);
			H.Press(H.Find<Button>(rss, "BTN_AddConfigUsers"));
			Pick(h, "Bob Jones");
			end = DateTime.Now.AddSeconds(10);
			while(H.Find<ListView>(rss, "LV_ConfigUsers3").Items.Count < 2 && DateTime.Now < end) Thread.Sleep(100);
			Move(rss, H.Find<ListView>(rss, "LV_ConfigUsers3"), "BTN_ConfigUp", "CORP\\asmith", "CORP\\bjones");
			Move(rss, H.Find<ListView>(rss, "LV_ConfigUsers3"), "BTN_ConfigDown", "CORP\\asmith", "CORP\\bjones");
			H.Press(H.Find<Button>(rss, "BTN_OK"));
			while(rss.Visible) Thread.Sleep(100);
			Apply(h, ui);
			// The RSS list order after the moves is the order in which the entries are written to
			// the RSS web.config.
			Assert.Equal("allow users=CORP\\asmith; allow users=CORP\\bjones; deny users=?; ", Users(root + "MailSecurity/WwwRss/web.config", "//configuration/system.web/authorization"));
			Close(h, ui);
		}

		[Fact]
		public void TracingIsSwitchedInItsFilesAndRegistry()
		{
			UiMode ui;
			H h = Start(out ui);
			H.On(ui, () =>
			{
				ListViewEx lv = H.Find<ListViewEx>(ui, "LV_Tracing");
				// Column 1 is clicked on rows 0 and 2; clicking it on row 0 also clears that row's
				// column 2 box.
				H.Click((CheckBox)lv.GetEmbeddedControl(1, 0));
				H.Click((CheckBox)lv.GetEmbeddedControl(1, 2));
				Assert.False(((CheckBox)lv.GetEmbeddedControl(2, 0)).Checked);
			});
			Apply(h, ui);
			XmlDocument updater = new XmlDocument();
			updater.Load(root + "SelraNix.Autoupdater.service.exe.config");
			// The updater's config gains a listener that writes to debug.log.
			Assert.NotNull(updater.SelectSingleNode("//listeners/add[@initializeData='debug.log']"));
			Assert.Equal(1, Registry.LocalMachine.OpenSubKey(MailSecurityKey + @"Config\").GetValue("Debug"));
			Assert.Equal(1, Registry.LocalMachine.OpenSubKey(SelraNixKey + @"Config\").GetValue("Debug"));
			// The Attendant file, whose row was not clicked, still holds a commented-out listener.
			Assert.Contains("<!--<add", File.ReadAllText(root + "MiddleLayer/SelraNix.ML.SVC.Attendant.exe.config"));
			Close(h, ui);
		}

		[Fact]
		public void SitesDirectoriesAndAccessRules()
		{
			Type iis = typeof(IIS);
			ArrayList sites = (ArrayList)Call(iis, "EnumWebSites");
			// Each site is reported as ID, name and address; a site with two bindings appears once
			// per binding, as site 1 does here.
			Assert.Equal(new[] { "1", "Default Web Site", "http://" + Environment.MachineName + ":80" }, (string[])sites[0]);
			Assert.Equal(new[] { "1", "Default Web Site", "http://mail.localhost:8080" }, (string[])sites[1]);
			Assert.Equal(new[] { "2", "Intranet", "http://intranet:8081" }, (string[])sites[2]);

			Assert.True((bool)Call(iis, "VirtualDirExists", 2, "Wiki", "MailSecurity", 1));
			Assert.False((bool)Call(iis, "VirtualDirExists", 1, "MailSecurityRss", "MailSecurityRss", 1));
			Assert.True((bool)Call(iis, "VirtualDirExists", 1, "MailSecurityRss", "Feeds", 1));
			Assert.False((bool)Call(iis, "VirtualDirExists", 1, "Wiki", "MailSecurity", 1));

			Func<int, bool, string> read = (mode, rss) =>
			{
				string s = "";
				// Each user becomes Name, then + for allow or - for deny, then the entry type,
				// e.g. "CORP\\asmith+users;".
				foreach(UserObject u in (ArrayList)Call(typeof(UsersAndGroups), "ReadCurrentUsers", "//configuration/system.web/authorization", root, mode, rss))
					s += u.Name + (u.Access ? "+" : "-") + u.Type + ";";
				return s;
			};
			// Mode 0 reads web.config, whose authorization section has no entries in this
			// installation.
			Assert.Equal("", read(0, false));
			File.WriteAllText(root + "WwwConf/web.config.iis", File.ReadAllText(root + "WwwConf/web.config.iis").Replace("<authorization>", "<authorization><!-- administrators -->"));
			// Mode 1 reads web.config.iis; the comment inserted as the first child is skipped
			// rather than read as a user.
			Assert.Equal("CORP\\Mail Admins+roles;CORP\\asmith+users;", read(1, false));
			Assert.Equal("CORP\\asmith+users;", read(0, true));

			Hashtable users = new Hashtable();
			UserObject denied = new UserObject();
			denied.Name = "CORP\\cwhite";
			denied.Type = "users";
			// Access is left unset and is written as deny; the empty quarantine and RSS lists
			// leave only the closing deny rules in their sections.
			users["configUsers"] = new ArrayList { denied };
			users["quarUsers"] = new ArrayList();
			users["rssUsers"] = new ArrayList();
			object[] args = { users, "//configuration/system.web/authorization", "//configuration/location/system.web/authorization", root, null };
			// WriteUsers is private and static; the last argument is passed as null.
			Assert.True((bool)typeof(Switch).GetMethod("WriteUsers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args));
			Assert.Equal("deny users=CORP\\cwhite; deny users=*; ", Users(root + "WwwConf/web.config", "//configuration/system.web/authorization"));
			Assert.Equal("deny users=?; ", Users(root + "WwwConf/web.config", "//configuration/location/system.web/authorization"));
			Assert.Equal("deny users=?; ", Users(root + "MailSecurity/WwwRss/web.config", "//configuration/system.web/authorization"));
		}
	}
}
