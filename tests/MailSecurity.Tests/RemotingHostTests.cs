/*
 * Tests the remoting host plugin end to end. A shared fixture lays down a fresh settings folder
 * with rule files, a database and a settings file naming two components, then inits and starts one
 * host for every test in the "RemotingHost" collection and stops it once when the collection is
 * done. One test reaches the published configuration service through the remoting channel. The
 * other tests build their own hosts from hand-written settings files. TestServiceHost records each
 * logged event ID in order, so those tests can compare the exact sequence of failures the host
 * reports.
 */
using System;
using System.Collections;
using System.IO;
using SelraNix.ML.CS;
using SelraNix.ML.Remoting;
using SelraNix.ML.SVC;
using SelraNix.Exceptions;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// An IServiceHost giving a settings folder of the test's own and keeping what is logged.
	/// </summary>
	public class TestServiceHost : IServiceHost
	{
		/// <summary>
		/// Folder handed out by GetConfigDir; it ends with a separator, so file names are appended
		/// by plain concatenation.
		/// </summary>
		public string ConfigDir;
		/// <summary>
		/// Event IDs in the order LogException received them.
		/// </summary>
		public ArrayList Logged = new ArrayList();

		public TestServiceHost(string configDir) { ConfigDir = configDir; }
		/// <summary>
		/// Only ExceptionsBase instances are expected: any other exception type fails this cast
		/// with InvalidCastException instead of being recorded.
		/// </summary>
		public void LogException(string plugin, Exception e) { Logged.Add(((ExceptionsBase)e).EventID); }
		public string GetConfigDir() { return ConfigDir; }

		public static string NewFolder()
		{
			// A new GUID per call gives each caller its own empty folder; the trailing separator
			// lets callers write dir + "Rules.xml".
			string dir = Path.Combine(Path.GetTempPath(), "mstest-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	public class CountingComponent : MarshalByRefObject, IRemotingComponent
	{
		/// <summary>
		/// Static, so the counts cover every instance the host creates; a test must reset them
		/// before counting.
		/// </summary>
		public static int Inits, UnInits;
		public bool Init(string configDir) { Inits++; return true; }
		public void UnInit() { UnInits++; }
	}
	public class RefusingComponent : MarshalByRefObject, IRemotingComponent
	{
		public bool Init(string configDir) { return false; }
		public void UnInit() { }
	}
	/// <summary>
	/// Derives from MarshalByRefObject but not from the component interface, while
	/// NotMarshalledComponent is the reverse; the host reports both as not supported.
	/// </summary>
	public class PlainObject : MarshalByRefObject { }
	public class NotMarshalledComponent : IRemotingComponent
	{
		public bool Init(string configDir) { return true; }
		public void UnInit() { }
	}

	/// <summary>
	/// The Remoting Host started once for the test run, publishing the configuration service on
	/// the channel of SelraNix.ML.Remoting.exe.config (tcp, port 8013).
	/// </summary>
	public class RemotingHostFixture : IDisposable
	{
		/// <summary>
		/// Field initialisers run before the constructor, so the folder exists when the files are
		/// copied into it.
		/// </summary>
		public TestServiceHost ServiceHost = new TestServiceHost(TestServiceHost.NewFolder());
		public IServicePlugin Host;

		public RemotingHostFixture()
		{
			string dir = ServiceHost.ConfigDir;
			string tests = Path.GetDirectoryName(typeof(RemotingHostFixture).Assembly.Location);
			File.Copy(Path.Combine(tests, "Rules.xml"), dir + "Rules.xml");
			File.Copy(Path.Combine(tests, "QSSSettings.xml"), dir + "QSSSettings.xml");
			QuarFiltersDalTests.NewDatabase(dir);
			File.WriteAllText(dir + "RSettings.xml", RemotingHostTests.Settings(
				RemotingHostTests.Component(true, "SelraNix.ML.CS.dll", "SelraNix.ML.CS.ConfigurationService", "ConfigurationServices") +
				RemotingHostTests.Component(true, "SelraNix.ML.QSS.dll", "SelraNix.ML.QSS.QuarantineStore", "QuarantineStore")));
			// Init must succeed before Start; a failed assertion here fails the fixture and with
			// it every test in the collection.
			Host = RemotingHostTests.NewHost();
			Assert.True(Host.Init(ServiceHost));
			Assert.True(Host.Start());
		}

		public void Dispose()
		{
			Host.Stop();
		}
	}

	/// <summary>
	/// xUnit builds one RemotingHostFixture for all classes tagged with this collection and runs
	/// them one after another, so they share one started host.
	/// </summary>
	[CollectionDefinition("RemotingHost")]
	public class RemotingHostCollection : ICollectionFixture<RemotingHostFixture> { }

	[Collection("RemotingHost")]
	public class RemotingHostTests
	{
		RemotingHostFixture fixture;

		public RemotingHostTests(RemotingHostFixture fixture)
		{
			this.fixture = fixture;
		}

		public static IServicePlugin NewHost()
		{
			// The host type is looked up by name in the assembly that defines RemotingSettings; a
			// name that does not resolve gives null, and CreateInstance then throws
			// ArgumentNullException.
			return (IServicePlugin)Activator.CreateInstance(typeof(RemotingSettings).Assembly.GetType("SelraNix.ML.Remoting.Host"));
		}

		public static string Component(bool enabled, string path, string type, string uri)
		{
			// Values are concatenated without escaping, so they must not contain XML special
			// characters.
			return "<Component><Enabled>" + (enabled ? "true" : "false") + "</Enabled><Path>" + path + "</Path><RemotableObject>" + type +
				"</RemotableObject><URI>" + uri + "</URI></Component>";
		}

		public static string Settings(string components)
		{
			return "<RemotingSettings><Remoting><ApplicationName>SelraNix</ApplicationName></Remoting>" + components + "</RemotingSettings>";
		}

		[Fact]
		public void ClientReadsWritesAndReadsBackARuleThroughTheChannel()
		{
			// GetObject only builds a proxy; the first call on it is what reaches the fixture's
			// host.
			ConfigurationService cs = (ConfigurationService)Activator.GetObject(typeof(ConfigurationService), "tcp://localhost:8013/ConfigurationServices");
			IRule rule = cs.Read("Rule://general/<General>");
			Assert.Equal(1, Convert.ToInt32(rule.GetValue("UIMODE")));
			rule.SetValue("UIMODE", 0);
			cs.Write(rule, false);
			rule.Close();
			// The read-back goes through the same remote service, which must return the value just
			// written.
			Assert.Equal(0, Convert.ToInt32(cs.Read("Rule://general/<General>").GetValue("UIMODE")));
			Assert.Equal(2, cs.Read("Rule://vse_plugins/plugins").GetValueEx("VSE_PLUGIN").Count);

			// the next start of the service finds the change
			ConfigurationService restarted = new ConfigurationService();
			// A separate in-process instance over the same folder only sees the change if Write
			// saved it to disk.
			Assert.True(restarted.Init(fixture.ServiceHost.ConfigDir));
			Assert.Equal("0", restarted.Read("Rule://general/<General>").GetValue("UIMODE"));
			// A rule path that names nothing throws ArgumentException rather than returning null.
			Assert.Throws<ArgumentException>(() => restarted.Read("Rule://none/none"));
		}

		[Fact]
		public void ComponentsThatCannotServeAreSkippedAndStopUnInitsTheRest()
		{
			string me = typeof(RemotingHostTests).Assembly.Location;
			TestServiceHost sh = new TestServiceHost(TestServiceHost.NewFolder());
			File.WriteAllText(sh.ConfigDir + "RSettings.xml", Settings(
				Component(true, me, "MailSecurity.Tests.CountingComponent", "Counting") +
				Component(false, me, "MailSecurity.Tests.CountingComponent", "Disabled") +
				Component(true, "/nowhere/missing.dll", "X.Y", "Missing") +
				Component(true, me, "MailSecurity.Tests.NoSuchType", "NoType") +
				Component(true, me, "MailSecurity.Tests.PlainObject", "Plain") +
				Component(true, me, "MailSecurity.Tests.NotMarshalledComponent", "NotMarshalled") +
				Component(true, me, "MailSecurity.Tests.RefusingComponent", "Refusing")));
			// Reset the shared static counters so that counts left by earlier runs do not leak
			// into the checks.
			CountingComponent.Inits = CountingComponent.UnInits = 0;

			IServicePlugin host = NewHost();
			Assert.True(host.Init(sh));
			// Only the first component inits; the disabled copy is skipped silently, since five
			// IDs are logged for the five failing entries.
			Assert.Equal(1, CountingComponent.Inits);
			// The IDs follow the order of the entries: missing assembly, unknown type, the two
			// unsupported types, then the component whose Init returned false. Init still returns
			// true despite these failures.
			Assert.Equal(new object[] { (int)RemotingErrors.RMT_ASSEMBLY_NOT_FOUND, (int)RemotingErrors.RMT_TYPE_NOT_FOUND,
				(int)RemotingErrors.RMT_COMPONENT_NOT_SUPPORTED, (int)RemotingErrors.RMT_COMPONENT_NOT_SUPPORTED,
				(int)RemotingErrors.RMT_CANNOT_INIT_COMPONENT }, sh.Logged.ToArray());

			host.Stop();
			// Stop uninits only the one component that was initialised.
			Assert.Equal(1, CountingComponent.UnInits);
		}

		[Fact]
		public void MissingOrEmptySettingsFailInit()
		{
			TestServiceHost sh = new TestServiceHost(TestServiceHost.NewFolder());
			// No settings file at all, then a root without a Remoting section: each makes Init
			// return false and logs one settings-loading error.
			Assert.False(NewHost().Init(sh));
			File.WriteAllText(sh.ConfigDir + "RSettings.xml", "<RemotingSettings />");
			Assert.False(NewHost().Init(sh));
			Assert.Equal(new object[] { (int)RemotingErrors.RMT_SETTINGS_LOADING, (int)RemotingErrors.RMT_SETTINGS_LOADING }, sh.Logged.ToArray());
		}
	}
}
