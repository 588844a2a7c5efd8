using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using SelraNix.ML.QSS;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// Runs requests through ASP.NET in the web application's own domain, as the HTTP host hands
	/// them over.
	/// </summary>
	public class WebAppHost : MarshalByRefObject
	{
		class Request : SimpleWorkerRequest
		{
			public int Status = 200;
			public ManualResetEvent Done = new ManualResetEvent(false);
			string path;
			public Request(string page, string query, TextWriter output) : base(page, query, output) { path = HttpRuntime.AppDomainAppVirtualPath + "/" + page; }
			public override string GetUriPath() { return path; }
			public override string GetFilePath() { return path; }
			public override string GetPathInfo() { return ""; }
			public override string GetFilePathTranslated() { return MapPath(path); }
			public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
			public override void EndOfRequest() { Done.Set(); }
		}

		public string Get(string page, string query, out int status)
		{
			StringWriter output = new StringWriter();
			Request request = new Request(page, query, output);
			HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne(60000);
			status = request.Status;
			return output.ToString();
		}
	}

	/// <summary>
	/// The web application (WwwConf: web.config, FEConfig.xml, the example pages, its bin) in a copy
	/// that the tests may change, with the quarantine store and configuration service of the
	/// Remoting Host fixture behind its dynamic nodes.
	/// </summary>
	[Collection("RemotingHost")]
	public class WebAppTests
	{
		static string App = CopyApp();
		static WebAppHost Host = (WebAppHost)ApplicationHost.CreateApplicationHost(typeof(WebAppHost), "/WwwConf", App);

		static string CopyApp()
		{
			string tests = Path.GetDirectoryName(typeof(WebAppTests).Assembly.Location);
			string source = Path.GetFullPath(Path.Combine(tests, "../../../../WwwConf"));
			string app = TestServiceHost.NewFolder();
			foreach(string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) {
				string relative = file.Substring(source.Length + 1);
				if(relative.StartsWith("obj") || relative.EndsWith(".log")) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(app + relative));
				File.Copy(file, app + relative);
			}
			File.Copy(typeof(WebAppHost).Assembly.Location, app + "bin/" + Path.GetFileName(typeof(WebAppHost).Assembly.Location));
			return app;
		}

		static string Get(string path, int expected, string query = "")
		{
			int status;
			string page = Host.Get(path, query, out status);
			Assert.Equal(expected, status);
			return page;
		}

		/// <summary>
		/// The node tree a page shows
		/// </summary>
		static XmlDocument Tree(string path)
		{
			string page = Get(path, 200);
			int start = page.IndexOf("<pre id=\"tree\">") + 15;
			XmlDocument tree = new XmlDocument();
			tree.LoadXml(HttpUtility.HtmlDecode(page.Substring(start, page.IndexOf("</pre>", start) - start)));
			return tree;
		}

		[Fact]
		public void RequestsAreRewrittenRefusedOrPassedAsTheyAre()
		{
			string about = Get("mailsecurity/quarantine/about.aspx", 200);
			Assert.Contains("<td id=\"originalPath\">/WwwConf/mailsecurity/quarantine/about.aspx</td>", about);
			Assert.Contains("<td id=\"newPath\">/WwwConf/Pages/about.aspx</td>", about);
			Assert.Contains("<tr><td>RemotingURI</td><td>tcp://localhost:8013/QuarantineStore</td></tr>", about);
			Assert.Contains("<h1>Virus scanning avx</h1>", Get("mailsecurity/virusscan/virusscan.aspx", 200, "engine=avx"));

			Get("mailsecurity/nothere.aspx", 404);
			Get("nofolder/about.aspx", 404);

			Assert.Contains("not reached through the tree", Get("Pages/about.aspx", 200));
			Get("unauthorized.htm", 200);
		}

		[Fact]
		public void DynamicNodesListUserFiltersAndScanEnginesWhileTheHostRuns()
		{
			IQuarFilterManager filters = ((IQuarantineStore)Activator.GetObject(typeof(IQuarantineStore), "tcp://localhost:8013/QuarantineStore")).getQuarFilterManager();
			IQuarFilterDef def = null;
			filters.createFilterDef(ref def);
			def.FilterDisplayName = "Bills & <invoices>";
			filters.saveFilterDef(def);

			XmlDocument quarantine = Tree("mailsecurity/quarantine/quarantine.aspx");
			XmlElement folder = (XmlElement)quarantine.SelectSingleNode("Node/Node[@Page='quarantine.aspx?folderID=" + def.FilterId + "']");
			Assert.Equal("Bills &amp; &lt;invoices&gt;", folder.GetAttribute("Name"));
			Assert.Equal("tcp://localhost:8013/ConfigurationServices", folder.SelectSingleNode("Params/ConfigURI").InnerText);
			Assert.Equal("editfilter.aspx", folder.SelectSingleNode("Params/editFilter").InnerText);
			foreach(string builtIn in new[] { "allitems", "today", "yesterday", "thisweek" })
				Assert.Null(quarantine.SelectSingleNode("Node/Node[@Page='quarantine.aspx?folderID=" + builtIn + "']"));
			Assert.Null(quarantine.SelectSingleNode("//Node[@isDynamic]"));

			XmlNodeList engines = Tree("mailsecurity/virusscan/virusscan.aspx").SelectNodes("Node/Node");
			Assert.Equal(2, engines.Count);
			Assert.Equal("virusscan.aspx?engine=avx", engines[0].Attributes["Page"].Value);
			Assert.Equal("Norman", engines[1].Attributes["Name"].Value);
			Assert.Equal("Rule://virusscan/<Virus Scan>", engines[1].SelectSingleNode("Params/Params/ScanEngineID").InnerText);

			// With nothing listening where the nodes point, they stay as they are
			string config = App + "FEConfig.xml", text = File.ReadAllText(config);
			File.WriteAllText(config, text.Replace(":8013/", ":8014/"));
			try {
				Assert.NotNull(Tree("mailsecurity/quarantine/quarantine.aspx").SelectSingleNode("Node/Node[@isDynamic='true']"));
				Assert.NotNull(Tree("mailsecurity/virusscan/virusscan.aspx").SelectSingleNode("Node/Node[@isDynamic='true']"));
			}
			finally {
				File.WriteAllText(config, text);
			}
		}
	}
}
