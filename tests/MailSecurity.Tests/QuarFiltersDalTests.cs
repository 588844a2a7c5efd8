/*
 * Drives the quarantine filter DAL against a database file built fresh for each test. The file is
 * made by running quarfilterprops.sql, which holds four built-in filters: today, yesterday,
 * thisweek and allitems. NewDatabase returns the four properties the DAL requires. Open
 * initialises a DalOleDbQuarFilters on that file, and Field reads private instance fields by
 * reflection to inspect DalOleDbCore's timer, connection and core object. The tests cover init and
 * uninit, saving, loading and purging, built-in filters generated from the current date, mask
 * queries, and maintenance that compacts the file while other callers get QSS_OPERATION_BUSY.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Mono.Data.Sqlite;
using SelraNix.ML.QSS;
using SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// The Jet DAL of the filter definitions, on a database made from the shipped schema.
	/// </summary>
	public class QuarFiltersDalTests
	{
		/// <summary>
		/// A new database from quarfilterprops.sql; returns the DAL properties that name it.
		/// </summary>
		public static Hashtable NewDatabase(string dir = null)
		{
			TestEnvironment.KeepAppSettings();
			// dir must end in '/': the file name is appended to it directly, and metadatadir
			// strips the slash. For example, "/tmp/x/" gives the file "/tmp/x/quarfilters.mdb" and
			// metadatadir "/tmp/x".
			dir = dir ?? TestServiceHost.NewFolder();
			string file = dir + "quarfilters.mdb";
			using(SqliteConnection c = new SqliteConnection("Data Source=" + file))
			{
				c.Open();
				SqliteCommand cmd = c.CreateCommand();
				// The script is read from the test assembly's folder, so the working directory
				// does not matter. The whole script runs as a single command.
				cmd.CommandText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(QuarFiltersDalTests).Assembly.Location), "quarfilterprops.sql"));
				cmd.ExecuteNonQuery();
			}
			Hashtable props = new Hashtable();
			props["http://qss/dal/provider"] = "Microsoft.Jet.OLEDB.4.0";
			props["http://qss/dal/datasource"] = file;
			props["http://qss/dal/metadatadir"] = dir.TrimEnd('/');
			// The lock file name is relative to metadatadir, as the first test shows by joining
			// them.
			props["http://qss/dal/metadatalockfilename"] = "quarfilters.ldb";
			return props;
		}

		static DalOleDbQuarFilters Open()
		{
			DalOleDbQuarFilters dal = new DalOleDbQuarFilters();
			Assert.Equal(QSSRESULT.S_OK, dal.initDalQuarFilters(NewDatabase()));
			return dal;
		}

		static object Field(object o, string name)
		{
			// Finds only fields declared on the object's runtime type. A wrong name makes GetField
			// return null, and the GetValue call then throws.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static IQuarFilterDef Saved(DalOleDbQuarFilters dal, string name, bool autopurge, bool rss)
		{
			IQuarFilterDef def;
			dal.createFilterDef(out def);
			def.FilterDisplayName = name;
			def.AutoPurgeEnabled = autopurge;
			def.RssFeedEnabled = rss;
			// The definition string contains the name, so each saved filter has a different
			// definition.
			def.FilterDefString = "<filter field=\"Subject\" operator=\"LIKE\" value=\"" + name + "\" />";
			Assert.Equal(QSSRESULT.S_OK, dal.saveFilterDef(def));
			return def;
		}

		static string Day(DateTime d)
		{
			// Invariant culture keeps the '/' separators whatever the current culture, giving
			// two-digit month and day and a four-digit year.
			return d.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
		}

		[Fact]
		public void InitOpensTheDatabaseAndStartsMaintenance()
		{
			Hashtable props = NewDatabase();
			string lockFile = props["http://qss/dal/metadatadir"] + "/quarfilters.ldb";
			// A leftover lock file is planted to check that init deletes it.
			File.WriteAllText(lockFile, "stale");
			DalOleDbCore core = new DalOleDbCore();
			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, core.initQssDal(props));
			Assert.False(File.Exists(lockFile));
			System.Timers.Timer timer = (System.Timers.Timer)Field(core, "m_timer");
			Assert.True(timer.Enabled);
			// The maintenance timer is enabled by init and fires every 120000 ms, which is two
			// minutes.
			Assert.Equal(120000, timer.Interval);
			DataSet ds;
			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, core.getDataSetFromQuery("SELECT * FROM quarfilterprops", out ds));
			// The four rows are the built-in filters from the schema script.
			Assert.Equal(4, ds.Tables[0].Rows.Count);

			core.uninitQssDal();
			Assert.False(timer.Enabled);
			Assert.Null(Field(core, "m_connection"));

			foreach(string key in new string[] { "http://qss/dal/provider", "http://qss/dal/datasource", "http://qss/dal/metadatadir", "http://qss/dal/metadatalockfilename" })
			{
				// Each of the four properties is removed in turn, each time from a fresh database.
				// Any one of them missing makes init fail.
				Hashtable partial = NewDatabase();
				partial.Remove(key);
				Assert.Equal(QSSRESULT.QSS_OPERATION_FAILED, new DalOleDbCore().initQssDal(partial));
			}
		}

		[Fact]
		public void FilterDefinitionsAreCreatedSavedUpdatedLoadedAndPurged()
		{
			DalOleDbQuarFilters dal = Open();
			IQuarFilterDef def = Saved(dal, "Offers", false, false);
			Guid id;
			// The first save gives the definition a GUID string as its id.
			Assert.True(Guid.TryParse(def.FilterId, out id));

			def.FilterDisplayName = "Special offers";
			def.AutoPurgeInterval = 48;
			def.RssPrivacyGuidEnabled = true;
			def.RssPrivacyGuid = "abc";
			Assert.Equal(QSSRESULT.S_OK, dal.saveFilterDef(def));

			IQuarFilterDef loaded;
			Assert.Equal(QSSRESULT.S_OK, dal.loadFilterDef(def.FilterId, out loaded));
			Assert.Equal("Special offers", loaded.FilterDisplayName);
			Assert.Equal(48, loaded.AutoPurgeInterval);
			Assert.True(loaded.RssPrivacyGuidEnabled);
			Assert.Equal("abc", loaded.RssPrivacyGuid);
			Assert.False(loaded.SysFilter);
			Assert.Equal(def.FilterDefString, loaded.FilterDefString);
			Assert.Equal(QSSRESULT.E_FAIL, dal.loadFilterDef("missing", out loaded));
			Assert.Null(loaded);
			ArrayList ids;
			dal.getFilterIdListByMask(0, out ids);
			// Five ids means the second save updated the filter in place: four built-in filters
			// plus this one.
			Assert.Equal(5, ids.Count);

			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, dal.purgeFilterDef(def.FilterId));
			dal.getFilterIdListByMask(0, out ids);
			Assert.Equal(4, ids.Count);
			// Built-in filters cannot be purged. The call returns a distinct code, and "today"
			// stays in the list.
			Assert.Equal(QSSRESULT.QSS_E_QUARFILTER_PURGE_DEFAULT_FILTER, dal.purgeFilterDef("today"));
			dal.getFilterIdListByMask(0, out ids);
			Assert.Contains("today", ids.ToArray());
		}

		[Fact]
		public void BuiltInFiltersAreGeneratedForTodayAndSavedWithoutTheirDefinition()
		{
			DalOleDbQuarFilters dal = Open();
			IQuarFilterDef today, yesterday, week, all;
			dal.loadFilterDef("today", out today);
			dal.loadFilterDef("yesterday", out yesterday);
			dal.loadFilterDef("thisweek", out week);
			dal.loadFilterDef("allitems", out all);
			// (DayOfWeek + 6) % 7 counts days since Monday. Monday (1) gives 0, Wednesday (3)
			// gives 2, Sunday (0) gives 6.
			DateTime monday = DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7));

			Assert.True(today.SysFilter);
			// Built-in definitions are generated from today's date on load. The table itself holds
			// only "<xml></xml>", as the end of this test checks.
			Assert.Equal("<filter field=\"ItemDeliveryDatePart\" operator=\"THE_SAME_DAY\" value=\"" + Day(DateTime.Now) + "\" />", today.FilterDefString);
			Assert.Equal("<filter field=\"ItemDeliveryDatePart\" operator=\"THE_SAME_DAY\" value=\"" + Day(DateTime.Now.AddDays(-1)) + "\" />", yesterday.FilterDefString);
			Assert.Equal("<filterPack operator=\"AND\"><filter field=\"ItemDeliveryDatePart\" operator=\"AFTER_OR_SAME_DAY\" value=\"" + Day(monday) +
				"\" /><filter field=\"ItemDeliveryDatePart\" operator=\"BEFORE_OR_SAME_DAY\" value=\"" + Day(DateTime.Now) + "\" /></filterPack>", week.FilterDefString);
			Assert.Equal("<filterPack operator=\"OR\" />", all.FilterDefString);

			today.AutoPurgeEnabled = true;
			today.FilterDefString = "<changed />";
			dal.saveFilterDef(today);
			Hashtable autopurged;
			// Mask 4 selects filters with auto-purge on. Only "today" matches, so the save kept
			// the flag.
			dal.getFilterDefListByMask(4, out autopurged);
			Assert.Equal(new object[] { "today" }, new ArrayList(autopurged.Keys).ToArray());
			// Takes the file path from the core's connection string, from the text after "Data
			// Source=" up to the next ';'. It then reads the stored column directly.
			using(SqliteConnection c = new SqliteConnection("Data Source=" + ((DalOleDbCore)Field(dal, "m_OleDbCore")).strConnection.Split(new[] { "Data Source=" }, StringSplitOptions.None)[1].Split(';')[0]))
			{
				c.Open();
				SqliteCommand cmd = c.CreateCommand();
				cmd.CommandText = "SELECT fltdefstring FROM quarfilterprops WHERE fltid='today'";
				Assert.Equal("<xml></xml>", cmd.ExecuteScalar());
			}
		}

		[Fact]
		public void MasksSelectAllOrJoinTheirFlagsOrderedByName()
		{
			DalOleDbQuarFilters dal = Open();
			string zeta = Saved(dal, "Zeta", true, true).FilterId;
			string alpha = Saved(dal, "Alpha", true, false).FilterId;
			string beta = Saved(dal, "Beta", false, true).FilterId;
			ArrayList ids;

			dal.getFilterIdListByMask(0, out ids);
			// Ids come back in order of filter name, so the user filters interleave with the
			// built-in ones.
			Assert.Equal(new object[] { "allitems", alpha, beta, "thisweek", "today", "yesterday", zeta }, ids.ToArray());
			// With bit 1 set, every filter is returned whatever the other bits are.
			dal.getFilterIdListByMask(1 | 4, out ids);
			Assert.Equal(7, ids.Count);
			// Mask 2 selects the built-in filters.
			dal.getFilterIdListByMask(2, out ids);
			Assert.Equal(new object[] { "allitems", "thisweek", "today", "yesterday" }, ids.ToArray());
			dal.getFilterIdListByMask(4, out ids);
			Assert.Equal(new object[] { alpha, zeta }, ids.ToArray());
			dal.getFilterIdListByMask(8, out ids);
			Assert.Equal(new object[] { beta, zeta }, ids.ToArray());
			// Flags are combined with AND: only Zeta has both auto-purge (4) and RSS (8). No
			// built-in filter auto-purges, so 2|4 returns nothing.
			dal.getFilterIdListByMask(4 | 8, out ids);
			Assert.Equal(new object[] { zeta }, ids.ToArray());
			dal.getFilterIdListByMask(2 | 4, out ids);
			Assert.Empty(ids);

			Hashtable defs;
			dal.getFilterDefList(out defs);
			Assert.Equal(7, defs.Count);
			Assert.Equal("Alpha", ((IQuarFilterDef)defs[alpha]).FilterDisplayName);
			dal.getFilterIdList(out ids);
			Assert.Equal(7, ids.Count);
		}

		[Fact]
		public void MaintenanceCompactsWhileReadersAreTurnedAwayThenReopens()
		{
			Hashtable props = NewDatabase();
			DalOleDbCore core = new DalOleDbCore();
			core.initQssDal(props);
			Thread tick = new Thread(() => core.doDatabaseMaintenance(null));
			tick.Start();
			// The pause lets the first maintenance run get underway before the concurrent calls
			// below.
			Thread.Sleep(1000);

			DateTime second = DateTime.Now;
			// A second maintenance call during a run returns success at once rather than waiting.
			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, core.doDatabaseMaintenance(null));
			Assert.True(DateTime.Now - second < TimeSpan.FromSeconds(1));
			QuarFilterDefTDG tdg = new QuarFilterDefTDG(core);
			QSSRESULT saved = QSSRESULT.S_OK;
			// The save runs on another thread. It, the query and the load are all turned away with
			// BUSY while compaction runs.
			Thread save = new Thread(() => saved = tdg.SaveFilterDef("new", "New", false, false, 0, false, 0, 0, false, "", "<xml></xml>"));
			save.Start();
			DataSet ds;
			Assert.Equal(QSSRESULT.QSS_OPERATION_BUSY, core.getDataSetFromQuery("SELECT * FROM quarfilterprops", out ds));
			DataRow row;
			Assert.Equal(QSSRESULT.QSS_OPERATION_BUSY, tdg.LoadFilterDef("today", out row));
			save.Join();
			Assert.Equal(QSSRESULT.QSS_OPERATION_BUSY, saved);

			Assert.True(tick.Join(30000));
			// After the run, the compacted copy with the ".new" suffix is left beside the
			// database. The reopened database still holds its four rows.
			Assert.True(File.Exists(props["http://qss/dal/datasource"] + ".new"));
			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, core.getDataSetFromQuery("SELECT * FROM quarfilterprops", out ds));
			Assert.Equal(4, ds.Tables[0].Rows.Count);
			core.uninitQssDal();
		}

		[Fact]
		public void FailedCompactionOfALargeDatabaseKeepsItAndReopens()
		{
			Hashtable props = NewDatabase();
			string file = (string)props["http://qss/dal/datasource"];
			using(FileStream f = File.OpenWrite(file))
				f.SetLength(1900000000);
			// A non-empty directory takes the ".new" path, so the compacted copy cannot be written
			// there.
			Directory.CreateDirectory(file + ".new/busy");
			DalOleDbCore core = new DalOleDbCore();
			core.initQssDal(props);

			core.doDatabaseMaintenance(null);
			// The original file keeps its size, and the DAL still answers queries afterwards.
			Assert.Equal(1900000000, new FileInfo(file).Length);
			DataSet ds;
			Assert.Equal(QSSRESULT.QSS_OPERATION_SUCCEEDED, core.getDataSetFromQuery("SELECT * FROM quarfilterprops", out ds));
			Assert.Equal(4, ds.Tables[0].Rows.Count);
			core.uninitQssDal();
		}
	}
}
