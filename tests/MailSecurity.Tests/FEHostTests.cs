/*
 * Runs FEHost against a fixed configuration tree, written to FEConfig.test.xml in the working
 * directory before each test. Parse builds a host for a request path under the application root
 * "/app" and checks whether ParseRequest resolves it. Saved reloads the file from disk, because
 * AddUserNode, RemoveUserNode and the Move calls write their changes back to the file. Tests share
 * the file, so they sit in one xUnit collection, which keeps them from running in parallel.
 */
using System;
using System.IO;
using System.Xml;
using LANDETRO.Common.Web.FECore;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// FEHost and FEConfiguration on the FEConfig file that App.config's XMLPath names.
	/// </summary>
	[Collection("FEConfig")]
	public class FEHostTests
	{
		/// <summary>
		/// The Global help.aspx can be reached from any folder. The config node's Params give Mode
		/// both as an attribute and as an element. The folders node hosts user nodes, already in
		/// name order: Apple, Mango, Zucchini.
		/// </summary>
		const string Tree = @"<?xml version=""1.0""?>
<FEConfiguration>
  <Global>
    <Node Page=""help.aspx"" Subfolder=""Common"" />
  </Global>
  <Nodes>
    <Node Path=""config/"" Page=""config.aspx"" Name=""Configuration"">
      <Params Image=""cfg.gif"" Mode=""attr""><Mode>element</Mode></Params>
      <Node Path=""scan/"" Page=""scan.aspx"" Subfolder=""Scan"" Name=""Scanning"" />
      <Node Page=""general.aspx"" Name=""General"" />
    </Node>
    <Node Path=""folders/"" Page=""folders.aspx"" Name=""Folders"" UserNodesHost=""true"">
      <!-- user folders -->
      <Node Page=""a.aspx"" Name=""Apple"" />
      <Node Page=""m.aspx"" Name=""Mango"" />
      <Node Page=""z.aspx"" Name=""Zucchini"" />
    </Node>
  </Nodes>
</FEConfiguration>";

		public FEHostTests()
		{
			// xUnit makes a new instance for each test, so every test starts from this unchanged
			// tree.
			TestEnvironment.KeepAppSettings();
			File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "FEConfig.test.xml"), Tree);
		}

		static FEHost Parse(string path, bool expected = true)
		{
			FEHost host = new FEHost("/app", path, "");
			// Passing false as expected asserts that the path does not resolve.
			Assert.Equal(expected, host.ParseRequest());
			return host;
		}

		static XmlDocument Saved()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Environment.CurrentDirectory, "FEConfig.test.xml"));
			return doc;
		}

		[Fact]
		public void ParseRequestResolvesNestedGlobalAndRootPages()
		{
			// A page with no Subfolder maps straight under /app/Pages. Scan's Subfolder "Scan"
			// adds one level to the path.
			Assert.Equal("/app/Pages/general.aspx", Parse("/app/config/general.aspx").GetNewPath());
			Assert.Equal("/app/Pages/Scan/scan.aspx", Parse("/app/config/scan/scan.aspx").GetNewPath());
			// help.aspx is not under scan/, but the Global entry resolves it into Common. GetNode
			// still returns the folder it was requested under.
			FEHost global = Parse("/app/config/scan/help.aspx");
			Assert.Equal("/app/Pages/Common/help.aspx", global.GetNewPath());
			Assert.Equal("Scanning", global.GetNode().Attributes["Name"].Value);
			Assert.Equal("/app/Pages/config.aspx", Parse("/app/config/config.aspx").GetNewPath());
			// An unknown page in a known folder fails, and so does a known page in an unknown
			// folder.
			Parse("/app/config/nothere.aspx", false);
			Parse("/app/nofolder/general.aspx", false);
		}

		[Fact]
		public void ParametersPreferElementsAndImageComesFromParams()
		{
			FEHost host = Parse("/app/config/config.aspx");
			// The element value "element" wins over the attribute value "attr". A missing
			// parameter gives an empty string, not null.
			Assert.Equal("element", host.GetParameter("Mode"));
			Assert.Equal("cfg.gif", host.GetParameter("Image"));
			Assert.Equal("", host.GetParameter("Missing"));
			Assert.Equal("cfg.gif", host.GetImage());
		}

		[Fact]
		public void UserNodesAreAddedInOrderAndRemoved()
		{
			FEHost host = Parse("/app/folders/m.aspx");
			// Kiwi lands between Apple and Mango, so user nodes are kept in name order. The filter
			// markup becomes a child element of the new node's Params.
			Assert.Equal("k.aspx", host.AddUserNode("k.gif", "k.aspx", "Kiwi", "Sub", "<filter>x</filter>", "menu"));
			XmlNodeList names = Saved().SelectNodes("//Node[@UserNodesHost='true']/Node/@Name");
			Assert.Equal(new[] { "Apple", "Kiwi", "Mango", "Zucchini" }, new[] { names[0].Value, names[1].Value, names[2].Value, names[3].Value });
			Assert.Equal("x", Saved().SelectSingleNode("//Node[@Name='Kiwi']/Params/filter").InnerText);

			host.RemoveUserNode("Kiwi", "k.aspx");
			Assert.Null(Saved().SelectSingleNode("//Node[@Name='Kiwi']"));
		}

		[Fact]
		public void MovedNodesAreSaved()
		{
			Func<string> order = () =>
			{
				string s = "";
				// Concatenates the first letter of each user node name in saved order. The file
				// starts as "AMZ".
				foreach(XmlNode n in Saved().SelectNodes("//Node[@UserNodesHost='true']/Node/@Name")) s += n.Value[0];
				return s;
			};
			FEHost host = Parse("/app/folders/m.aspx");
			// GetNode keeps returning the Mango node after each move. Every move called with true
			// shows up in the saved file.
			host.MoveNodeUp(host.GetNode(), true);
			Assert.Equal("MAZ", order());
			host.MoveNodeDown(host.GetNode(), true);
			Assert.Equal("AMZ", order());
			host.MoveNodeBottom(host.GetNode(), true);
			Assert.Equal("AZM", order());
			host.MoveNodeTop(host.GetNode(), true);
			Assert.Equal("MAZ", order());
		}
	}
}
