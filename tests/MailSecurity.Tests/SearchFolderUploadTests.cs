/*
 * Runs the search folder upload tool's entry point inside the test process against the quarantine
 * store published by the shared remoting host fixture, and captures what it prints. After a
 * successful run the test reads the filter definitions back through a store proxy. The error paths
 * are checked from their console messages alone. The tool's private parser for bracketed filter
 * strings is invoked by reflection, and the XML it saves is compared with the expected filter
 * tree.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using SelraNix.ML.QSS;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// searchFolderUploadTool's Main against the quarantine store of the Remoting Host fixture.
	/// </summary>
	[Collection("RemotingHost")]
	public class SearchFolderUploadTests
	{
		/// <summary>
		/// Loaded once per test run from the folder of the test assembly.
		/// </summary>
		static Assembly Tool = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(SearchFolderUploadTests).Assembly.Location), "searchFolderUploadTool.exe"));

		/// <summary>
		/// Console.SetOut is process-wide, so anything written to the console by any thread during
		/// the call lands in this capture.
		/// </summary>
		static string Run(params string[] args)
		{
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				// The argument array is wrapped in an object array so that it reaches Main as its
				// single string[] parameter rather than being spread out as separate arguments.
				Tool.EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				// Restored in finally so that an exception thrown by the tool, which arrives
				// wrapped in TargetInvocationException, does not leave the console redirected.
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void SearchFoldersBecomeUserFiltersInTheStore()
		{
			// The expected text uses "\n" line ends, which matches Console.WriteLine only where
			// Environment.NewLine is "\n".
			Assert.Equal("Successfully converted folder :: Offers & deals\nSuccessfully converted folder :: Large from outside\n" +
				"Successfully converted folder :: Unnamed\nProcess complete.\n", Run("tcp://localhost:8013/QuarantineStore", "feconfig.xml"));

			IQuarantineStore store = (IQuarantineStore)Activator.GetObject(typeof(IQuarantineStore), "tcp://localhost:8013/QuarantineStore");
			Hashtable defs;
			// The definitions come back through an out Hashtable; only its values are searched.
			store.getQuarFilterManager().getFilterDefList(out defs);
			IQuarFilterDef large = null;
			foreach(IQuarFilterDef def in defs.Values)
				if(def.FilterDisplayName == "Large from outside") large = def;
			Assert.NotNull(large);
			Assert.False(large.AutoPurgeEnabled);
			Assert.Equal(10, large.RssFeedUpdateInterval);
			Assert.Equal(100, large.RssFeedMaxItems);
			Assert.False(large.RssFeedEnabled);
			Assert.True(large.RssPrivacyGuidEnabled);
			Guid guid;
			Assert.True(Guid.TryParse(large.RssPrivacyGuid, out guid));
			Assert.StartsWith("<filterPack operator=\"AND\"><filter field=\"Size\"", large.FilterDefString);
		}

		[Fact]
		public void EachErrorPathHasItsMessage()
		{
			// A single argument triggers the parameter error; then a file that does not exist;
			// then a file with unclosed elements, written to the current directory.
			Assert.StartsWith("Error in parameters.", Run("tcp://localhost:8013/QuarantineStore"));
			Assert.StartsWith("Stopping process, specified feconfig file does not exist.", Run("tcp://localhost:8013/QuarantineStore", "missing.xml"));
			File.WriteAllText("malformed.xml", "<FEConfiguration><Nodes>");
			Assert.StartsWith("Stopping process, specified feconfig file is malformed.", Run("tcp://localhost:8013/QuarantineStore", "malformed.xml"));
			// Only the length is compared: three identical failure lines, one for each folder
			// converted in the successful run, followed by the completion line.
			Assert.Equal("Failed to communicate with QSS using specified remote URL\n".Length * 3 + "Process complete.\n".Length,
				Run("tcp://localhost:8014/QuarantineStore", "feconfig.xml").Length);
		}

		[Fact]
		public void BracketFiltersParseIntoTheFilterTree()
		{
			// An OR search holding one filter per operator word, then an AND pack that nests an OR
			// pack, then a last top-level filter.
			string s = "[search junctionJType = OR]";
			foreach(string word in new string[] { "equals", "less", "lessequal", "greater", "greaterequal", "contains", "unique", "near" })
				s += "[filter][field]F[/field][operator]" + word + "[/operator][value]" + word + "[/value][/filter]";
			s += "[filterPack junctionJType = AND][filter][field]G[/field][operator]equals[/operator][value]1[/value][/filter]" +
				"[filterPack junctionJType = OR][filter][field]K[/field][operator]equals[/operator][value]3[/value][/filter][/filterPack]" +
				"[filter][field]L[/field][operator]equals[/operator][value]4[/value][/filter][/filterPack]" +
				"[filter][field]H[/field][operator]less[/operator][value]2[/value][/filter][/search]";
			// getQuarfilter is private and static, so it is found by name with non-public binding
			// flags.
			QuarComplexFilter filter = (QuarComplexFilter)Tool.GetType("searchFolderUploadTool.FilterTool")
				.GetMethod("getQuarfilter", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { s });
			QuarFilterDef def = new QuarFilterDef("x");
			filter.SaveToFilterDef(def);

			string expected = "<filterPack operator=\"OR\">";
			// Each word maps to an operator name, while the value keeps the original word. Both
			// "contains" and "near" map to LIKE, and "unique" maps to NOT_UNIQUE_TO_QUERY.
			foreach(string[] op in new string[][] { new[] { "equals", "EQUAL" }, new[] { "less", "LESS_THAN" }, new[] { "lessequal", "LESS_THAN_EQUAL" },
				new[] { "greater", "GREATER_THAN" }, new[] { "greaterequal", "GREATER_THAN_EQUAL" }, new[] { "contains", "LIKE" },
				new[] { "unique", "NOT_UNIQUE_TO_QUERY" }, new[] { "near", "LIKE" } })
				expected += "<filter field=\"F\" operator=\"" + op[1] + "\" value=\"" + op[0] + "\" />";
			// The nesting is kept as written: K sits inside the inner OR pack, L after it in the
			// AND pack, and H back at the top level.
			expected += "<filterPack operator=\"AND\"><filter field=\"G\" operator=\"EQUAL\" value=\"1\" />" +
				"<filterPack operator=\"OR\"><filter field=\"K\" operator=\"EQUAL\" value=\"3\" /></filterPack>" +
				"<filter field=\"L\" operator=\"EQUAL\" value=\"4\" /></filterPack>" +
				"<filter field=\"H\" operator=\"LESS_THAN\" value=\"2\" /></filterPack>";
			Assert.Equal(expected, def.FilterDefString);
		}
	}
}
