/*
 * Hosts a copy of the WwwConf web application in an ASP.NET domain made by ApplicationHost and
 * sends it requests through WebAppHost. That class crosses the domain boundary as a
 * MarshalByRefObject; its Get runs a SimpleWorkerRequest subclass through HttpRuntime and waits
 * for the request to end. The tests cover URL rewriting and refusal, and the node trees that pages
 * print in a pre element. They also cover the dynamic nodes filled from the RemotingHost
 * collection's services on port 8013, and the ItemListView control through postbacks that carry
 * its view state back. The copy and its host are static and shared; tests that edit FEConfig.xml
 * put it back in finally.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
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
		/// <summary>
		/// Paths are built from the application's virtual root, e.g.
		/// "/WwwConf/mailsecurity/quarantine/about.aspx". A non-null form turns the request into a
		/// POST whose body is supplied up front.
		/// </summary>
		class Request : SimpleWorkerRequest
		{
			/// <summary>
			/// Stays 200 unless ASP.NET reports another status through SendStatus.
			/// </summary>
			public int Status = 200;
			/// <summary>
			/// Set by EndOfRequest; Get waits on it before reading the output.
			/// </summary>
			public ManualResetEvent Done = new ManualResetEvent(false);
			string path;
			byte[] body;
			public Request(string page, string query, string form, TextWriter output) : base(page, query, output)
			{
				path = HttpRuntime.AppDomainAppVirtualPath + "/" + page;
				body = form == null ? null : Encoding.UTF8.GetBytes(form);
			}
			public override string GetUriPath() { return path; }
			public override string GetFilePath() { return path; }
			public override string GetPathInfo() { return ""; }
			/// <summary>
			/// MapPath maps the virtual path to the copy's folder.
			/// </summary>
			public override string GetFilePathTranslated() { return MapPath(path); }
			public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
			public override string GetKnownRequestHeader(int index)
			{
				if(body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
				// The length is the byte count of the UTF-8 body, not its character count.
				if(body != null && index == HeaderContentLength) return body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}
			public override byte[] GetPreloadedEntityBody() { return body; }
			/// <summary>
			/// The whole body comes from GetPreloadedEntityBody, so nothing more is read.
			/// </summary>
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
			public override void EndOfRequest() { Done.Set(); }
		}

		public string Get(string page, string query, string form, out int status)
		{
			StringWriter output = new StringWriter();
			Request request = new Request(page, query, form, output);
			HttpRuntime.ProcessRequest(request);
			// Waits at most 60000 ms; after that the status and output are whatever the request
			// produced so far.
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
		/// <summary>
		/// Field initializers run in order, so the copy exists before the host is created on it.
		/// </summary>
		static string App = CopyApp();
		/// <summary>
		/// The host type must load in the new domain, which is why CopyApp puts this assembly into
		/// the copy's bin.
		/// </summary>
		static WebAppHost Host = (WebAppHost)ApplicationHost.CreateApplicationHost(typeof(WebAppHost), "/WwwConf", App);

		static string CopyApp()
		{
			string tests = Path.GetDirectoryName(typeof(WebAppTests).Assembly.Location);
			// The source is found four folders above the test assembly's folder.
			string source = Path.GetFullPath(Path.Combine(tests, "../../../../WwwConf"));
			string app = TestServiceHost.NewFolder();
			foreach(string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) {
				// source.Length + 1 also drops the separator after the source folder.
				string relative = file.Substring(source.Length + 1);
				// Build output under obj and any log files are left out of the copy.
				if(relative.StartsWith("obj") || relative.EndsWith(".log")) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(app + relative));
				File.Copy(file, app + relative);
			}
			// Puts this assembly, which holds WebAppHost, into bin.
			File.Copy(typeof(WebAppHost).Assembly.Location, app + "bin/" + Path.GetFileName(typeof(WebAppHost).Assembly.Location));
			return app;
		}

		static string Get(string path, int expected, string query = "")
		{
			int status;
			string page = Host.Get(path, query, null, out status);
			Assert.Equal(expected, status);
			return page;
		}

		/// <summary>
		/// The node tree a page shows
		/// </summary>
		static XmlDocument Tree(string path)
		{
			string page = Get(path, 200);
			// 15 is the length of the opening pre tag; the tree inside it is HTML-encoded XML,
			// decoded before loading.
			int start = page.IndexOf("<pre id=\"tree\">") + 15;
			XmlDocument tree = new XmlDocument();
			tree.LoadXml(HttpUtility.HtmlDecode(page.Substring(start, page.IndexOf("</pre>", start) - start)));
			return tree;
		}

		[Fact]
		public void RequestsAreRewrittenRefusedOrPassedAsTheyAre()
		{
			string about = Get("mailsecurity/quarantine/about.aspx", 200);
			// The page shows both the path requested and the path it was rewritten to.
			Assert.Contains("<td id=\"originalPath\">/WwwConf/mailsecurity/quarantine/about.aspx</td>", about);
			Assert.Contains("<td id=\"newPath\">/WwwConf/Pages/about.aspx</td>", about);
			Assert.Contains("<tr><td>RemotingURI</td><td>tcp://localhost:8013/QuarantineStore</td></tr>", about);
			Assert.Contains("<h1>Virus scanning avx</h1>", Get("mailsecurity/virusscan/virusscan.aspx", 200, "engine=avx"));

			// An unknown page under the tree and an unknown folder are both refused with 404.
			Get("mailsecurity/nothere.aspx", 404);
			Get("nofolder/about.aspx", 404);

			// A page requested directly is served but says it was not reached through the tree; a
			// static file passes as well.
			Assert.Contains("not reached through the tree", Get("Pages/about.aspx", 200));
			Get("unauthorized.htm", 200);
		}

		[Fact]
		public void DynamicNodesListUserFiltersAndScanEnginesWhileTheHostRuns()
		{
			// Creates a user filter in the quarantine store over Remoting, with a name full of
			// markup characters.
			IQuarFilterManager filters = ((IQuarantineStore)Activator.GetObject(typeof(IQuarantineStore), "tcp://localhost:8013/QuarantineStore")).getQuarFilterManager();
			IQuarFilterDef def = null;
			filters.createFilterDef(ref def);
			def.FilterDisplayName = "Bills & <invoices>";
			filters.saveFilterDef(def);

			XmlDocument quarantine = Tree("mailsecurity/quarantine/quarantine.aspx");
			XmlElement folder = (XmlElement)quarantine.SelectSingleNode("Node/Node[@Page='quarantine.aspx?folderID=" + def.FilterId + "']");
			// The name keeps its &, < and > as entities even after the page's HTML decoding and
			// the XML parse.
			Assert.Equal("Bills &amp; &lt;invoices&gt;", folder.GetAttribute("Name"));
			Assert.Equal("tcp://localhost:8013/ConfigurationServices", folder.SelectSingleNode("Params/ConfigURI").InnerText);
			Assert.Equal("editfilter.aspx", folder.SelectSingleNode("Params/editFilter").InnerText);
			// Built-in folders do not appear as nodes; only user filters do.
			foreach(string builtIn in new[] { "allitems", "today", "yesterday", "thisweek" })
				Assert.Null(quarantine.SelectSingleNode("Node/Node[@Page='quarantine.aspx?folderID=" + builtIn + "']"));
			// Once expanded, no node keeps its isDynamic marker.
			Assert.Null(quarantine.SelectSingleNode("//Node[@isDynamic]"));

			XmlNodeList engines = Tree("mailsecurity/virusscan/virusscan.aspx").SelectNodes("Node/Node");
			Assert.Equal(2, engines.Count);
			Assert.Equal("virusscan.aspx?engine=avx", engines[0].Attributes["Page"].Value);
			Assert.Equal("Norman", engines[1].Attributes["Name"].Value);
			Assert.Equal("Rule://virusscan/<Virus Scan>", engines[1].SelectSingleNode("Params/Params/ScanEngineID").InnerText);

			// With nothing listening where the nodes point, they stay as they are
			string config = App + "FEConfig.xml", text = File.ReadAllText(config);
			// Nothing listens on 8014, so expansion can't reach the services.
			File.WriteAllText(config, text.Replace(":8013/", ":8014/"));
			try {
				Assert.NotNull(Tree("mailsecurity/quarantine/quarantine.aspx").SelectSingleNode("Node/Node[@isDynamic='true']"));
				Assert.NotNull(Tree("mailsecurity/virusscan/virusscan.aspx").SelectSingleNode("Node/Node[@isDynamic='true']"));
			}
			finally {
				// The copy is shared, so the original file is written back even if an assertion
				// fails.
				File.WriteAllText(config, text);
			}
		}

		[Fact]
		public void DynamicNodesAfterOthersInAFileWithoutDeclarationAreExpanded()
		{
			string config = App + "FEConfig.xml", text = File.ReadAllText(config);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			XmlNode folders = doc.SelectSingleNode("//Node[@LoadingClass='SelraNix.NodeProvider.QSSSearchFolders']");
			// A copy of the scan-engine node is placed right after the search-folder node, so two
			// dynamic nodes follow one another.
			folders.ParentNode.InsertAfter(doc.SelectSingleNode("//Node[@LoadingClass='SelraNix.NodeProvider.VSNodes']").CloneNode(true), folders);
			// Replaces the first child with a comment, so the saved file starts without a
			// declaration.
			doc.ReplaceChild(doc.CreateComment(" no declaration "), doc.FirstChild);
			doc.Save(config);
			try {
				XmlDocument quarantine = Tree("mailsecurity/quarantine/quarantine.aspx");
				Assert.Null(quarantine.SelectSingleNode("//Node[@isDynamic]"));
				// The engines appear under the quarantine node where the copy was placed.
				Assert.NotNull(quarantine.SelectSingleNode("Node/Node[@Page='virusscan.aspx?engine=avx']"));
			}
			finally {
				File.WriteAllText(config, text);
			}
		}

		[Fact]
		public void NtfsPermissionsPassARewrittenPageThatHasNoFileOfItsOwn()
		{
			// A second copy with its own host, since this one changes web.config.
			string app = CopyApp();
			File.WriteAllText(app + "web.config", File.ReadAllText(app + "web.config").Replace("\"NTFSPermissions\" value=\"false\"", "\"NTFSPermissions\" value=\"true\""));
			WebAppHost host = (WebAppHost)ApplicationHost.CreateApplicationHost(typeof(WebAppHost), "/WwwConf", app);
			int status;
			Assert.Contains("<td id=\"newPath\">/WwwConf/Pages/about.aspx</td>", host.Get("mailsecurity/about.aspx", "", null, out status));
			Assert.Equal(200, status);
		}

		/// <summary>
		/// Posts the example page of ItemListView back as its scripts do: its hidden fields, the
		/// event target and argument, and the given fields
		/// </summary>
		static string PostBack(string page, string target, string argument, params string[] fields)
		{
			return PostBackTo(page, "mailsecurity/items.aspx", target, argument, fields);
		}

		static string PostBackTo(string page, string path, string target, string argument, params string[] fields)
		{
			// Builds the body as the page's scripts would: target and argument first, then the
			// hidden state fields, then the caller's pairs.
			string form = "__EVENTTARGET=" + HttpUtility.UrlEncode(target) + "&__EVENTARGUMENT=" + HttpUtility.UrlEncode(argument);
			// Only view-state fields (any name starting with __VIEWSTATE) and __EVENTVALIDATION
			// are carried back; their values are HTML-decoded from the page and URL-encoded for
			// the body.
			foreach(Match hidden in Regex.Matches(page, "name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				if(hidden.Groups[1].Value.StartsWith("__VIEWSTATE") || hidden.Groups[1].Value == "__EVENTVALIDATION")
					form += "&" + hidden.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(hidden.Groups[2].Value));
			// fields holds names and values in pairs. Names are URL-encoded, values go in as
			// given, and an odd count runs past the end of the array.
			for(int i = 0; i < fields.Length; i += 2)
				form += "&" + HttpUtility.UrlEncode(fields[i]) + "=" + fields[i + 1];
			int status;
			page = Host.Get(path, "", form, out status);
			Assert.Equal(200, status);
			return page;
		}

		static string Command(string page)
		{
			// Gives the command and selection paragraphs joined by "|", e.g. "ChangePage
			// jumpTo-5|".
			return Regex.Match(page, "<p id=\"command\">(.*?)</p>").Groups[1].Value + "|" + Regex.Match(page, "<p id=\"selected\">(.*?)</p>").Groups[1].Value;
		}

		static string Navigator(string page)
		{
			// Reduces the pager cell to tokens. A disabled link becomes its id suffix in
			// parentheses, e.g. "(firstPage)", or "()" when it has no id. A postback link becomes
			// its argument, e.g. "jp2", and &nbsp; becomes a space.
			return Regex.Replace(Regex.Match(page, "pagenavigator\">(.*?)</td>").Groups[1].Value, "<A (id=control_(\\w+) )?(disabled|href=\"javascript:__doPostBack\\('control\\$Pages\\$','(\\w+)'\\)\")>[^<]*</A>",
				m => m.Groups[3].Value == "disabled" ? "(" + m.Groups[2].Value + ")" : m.Groups[4].Value).Replace("&nbsp;", " ").Trim();
		}

		/// <summary>
		/// Two ItemListViews named list and grid rather than control; only grid shows select-all
		/// boxes. On postback list gives row 1 the style "flagged".
		/// </summary>
		const string Lists = @"<%@ Page Language=""C#"" %>
<%@ Import Namespace=""System.Data"" %>
<%@ Register TagPrefix=""fe"" Namespace=""LANDETRO.Common.Web.FEViews"" Assembly=""LANDETRO.Common.Web.FEViews"" %>
<script runat=""server"">
	void Page_Init(object sender, EventArgs e)
	{
		list.setViewMode(false, false, false, false);
		grid.setViewMode(false, true, true, false);
	}

	void Page_Load(object sender, EventArgs e)
	{
		if(IsPostBack) {
			list.setRowStyle(1, ""flagged"", String.Empty, String.Empty);
			return;
		}
		DataTable items = new DataTable();
		items.Columns.Add(""Subject"");
		for(int i = 1; i <= 3; i++) items.Rows.Add(""Message "" + i);
		list.DataSource = grid.DataSource = items;
		list.DataBind();
		grid.DataBind();
	}
</script>
<html><body><form id=""Form1"" runat=""server""><fe:ItemListView id=""list"" runat=""server"" /><fe:ItemListView id=""grid"" runat=""server"" /></form></body></html>";

		[Fact]
		public void ItemListViewsWithDefaultsAndOtherNamesWriteScriptsForTheirOwnStyles()
		{
			// Written into the shared copy so the page compiles with the application's assemblies.
			File.WriteAllText(App + "Pages/lists.aspx", Lists);
			string page = Get("Pages/lists.aspx", 200);
			Assert.Contains("itemStyleArray = list_itemStyleArray; itemOverStyleArray = list_itemOverStyleArray; itemSelectedStyleArray = list_itemSelectedStyleArray;", page);
			Assert.DoesNotContain("getSelectAllBoxesName(\"list\")", page);
			Assert.Contains("selectAllItemsBox=document.getElementById(getSelectAllBoxesName(\"grid\"))", page);
			// No script uses the default control name or a numbered variant of it.
			Assert.DoesNotMatch("control2?_", page);
			Assert.Contains("theform.submit();", page);

			// A postback with an empty target just reloads the page, which runs the postback
			// branch of Page_Load.
			page = PostBackTo(page, "Pages/lists.aspx", "", "");
			Assert.Contains("list_itemStyleArray[1] = \"flagged\";", page);
		}

		[Fact]
		public void ItemListViewPagesSortsRaisesItsCommandsAndReadsTheTickedRows()
		{
			string page = Get("mailsecurity/items.aspx", 200);
			// The first data row is control_ctl03, and each row carries a hidden value field.
			Assert.Matches("<tr id=\"control_ctl03\"[^>]*>\\s*<td class=\"optiontable_cell_item\"><input name=\"control\\$ctl03\\$ctl00\\$hiddenRowValue\"", page);
			Assert.Contains("<input type=\"checkbox\" id=\"control_ctl02_ctl01_chkAll\" />", page);
			Assert.Contains("control_itemStyleArray[0] = \"optiontable_cell_item_flagged\";control_itemOverStyleArray[0] = \"optiontable_cell_item_hover\";", page);
			Assert.Contains("<INPUT id=control_rowChoice type=hidden value=-1 name=control:rowChoice>", page);
			Assert.Contains("__doPostBack(&#39;control$cm0&#39;,&#39;cm0_i2&#39;)", page);
			Assert.Contains("cm1.ContextHtmlElementID = 'control_ctl04';", page);
			// On the first page the previous and first links are disabled.
			Assert.Equal("Page (prevPageLink) (firstPage) jp2 jp3  ... lp np", Navigator(page));

			page = PostBack(page, "control$Pages$", "jp5");
			Assert.Equal("ChangePage jumpTo-5|", Command(page));
			// After jumping to page 5, the current page shows as "()".
			Assert.Equal("Page pp fp  ... jp3 jp4 () lp np", Navigator(page));
			page = PostBack(page, "control$Pages$", "lp");
			// On the last page the last and next links are disabled; it holds Message 12.
			Assert.Equal("Page pp fp  ... jp4 jp5 (LastPage) (nextPageLink)", Navigator(page));
			Assert.Contains("<td>Message 12</td>", page);
			Assert.Contains("<div id=\"cm0\"", page);
			Assert.Equal("ChangePage prevPage|", Command(PostBack(page, "control$Pages$", "pp")));

			// A sort does not rebind: the rows rebuilt from view state keep their ids and menus
			string sorted = PostBack(page, "control$ctl02$ctl03", "");
			Assert.Equal("SortPage 3|", Command(sorted));
			Assert.Matches("<tr id=\"control_ctl03\"[^>]*>[\\s\\S]*<tr id=\"control_ctl04\"", sorted);
			Assert.Contains("cm0.ContextHtmlElementID = 'control_ctl03';", sorted);
			Assert.Contains("cm1.ContextHtmlElementID = 'control_ctl04';", sorted);
			// A row click posts "rowID" plus the row's client id and raises ItemPage with the id's
			// number.
			Assert.Equal("ItemPage 04|", Command(PostBack(sorted, "rowIDcontrol_ctl04", "")));
			Assert.Equal("ContextClick cm1_i2|", Command(PostBack(page, "control$cm1", "cm1_i2")));

			// A hidden value of 1 marks a row as ticked. Here only ctl04 is ticked, which on the
			// last page is Message 12.
			Assert.Equal("|12 ", Command(PostBack(page, "", "", "control$ctl03$ctl00$hiddenRowValue", "0", "control$ctl04$ctl00$hiddenRowValue", "1")));
			// Colon-separated names with _ctl prefixes are read as well; both rows are ticked, so
			// 11 and 12 are selected.
			Assert.Equal("|11 12 ", Command(PostBack(page, "", "", "control:_ctl3:_ctl0:hiddenRowValue", "1", "control:_ctl4:_ctl0:hiddenRowValue", "1")));
		}
	}
}
