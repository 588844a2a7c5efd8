/*
 * Resolves one request's path against the page tree and exposes the result. ParseRequest takes the
 * file path below the application path, splits it into parts and hands them to a freshly loaded
 * FEConfiguration. The other methods read the parsed page's node, path and parameters, or pass
 * node edits through to that configuration. Each ParseRequest call reads the configuration file
 * again and reruns its dynamic loaders.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Web;

namespace LANDETRO.Common.Web.FECore
{
	/// <summary>
	/// FEHost is a class to handle URL based events in FrontEnd MVC architecture.
	/// </summary>
	public class FEHost
	{
		// Constants
		private const String _cat = "FE10Host";

		// Attributes
		protected String _origPath;
		protected String _pathInfo;
		protected String _appPath;
		/// <summary>
		/// _config is set by ParseRequest, which every other method needs to have run first.
		/// </summary>
		protected HttpRequest _apprequest = null;
		protected FEConfiguration _config = null;
		
		// Constructors
		public FEHost(HttpRequest apprequest)
		{
			// Only FilePath, PathInfo and ApplicationPath are kept; the request object itself is
			// not stored.
			_origPath = apprequest.FilePath;
			_pathInfo = apprequest.PathInfo;
			_appPath = apprequest.ApplicationPath;
		}

		/// <summary>
		/// Takes the same three values directly, so parsing can run without an HttpRequest.
		/// </summary>
		public FEHost(string AppPath, string FilePath, string PathInfo)
		{
			_origPath = FilePath;
			_pathInfo = PathInfo;
			_appPath = AppPath;
		}

		// Methods
		public bool ParseRequest()
		{
			Trace.WriteLine("Parsing request: " + _origPath, _cat);
			_config = new FEConfiguration();

			// Parts of the path below the application path, for /app/a/b/page.aspx a, b and page.aspx
			String appPath = _appPath.TrimEnd('/');
			// At the site root, ApplicationPath "/" trims to "", so the whole file path minus its
			// leading slash is used. A path ending in '/' gives an empty last part, which
			// ParseTree looks up as an empty Page.
			String relative = _origPath.Substring(appPath.Length).TrimStart('/');
			String[] parts = relative.Split('/');

			// PagesPath is the folder placed between the application path and the page file in the
			// rewritten path.
			return _config.ParseTree(parts, appPath, System.Configuration.ConfigurationSettings.AppSettings["PagesPath"]);
		}

		public String GetOriginalPath()
		{
			return _origPath;
		}

		public String GetNewPath()
		{
			return _config.ParsedPath;
		}

		public XmlDocument GetTree()
		{
			XmlDocument xd = new XmlDocument();
			// ImportNode makes a deep copy owned by the new document, which is needed before it
			// can be appended there; changes to the result don't reach the configuration.
			xd.AppendChild(xd.ImportNode(_config.ParsedNode, true));
			return xd;
		}

		public XmlNode GetParams()
		{
			return _config.ParsedNode.SelectSingleNode("Params");
		}

		public String GetImage()
		{
			// Image is read as an attribute of the Params child, not of the node itself, and a
			// missing one gives "".
			XmlNode attr = _config.ParsedNode.SelectSingleNode("Params/@Image");
			if(attr != null) return ((XmlAttribute)attr).Value;
			return "";
		}

		public String GetParameter(String Name)
		{
			Trace.WriteLine("Requesting parameter with name of ::" + Name, _cat);
			// An element under Params takes precedence over an attribute: for Name "Title",
			// <Params><Title>x</Title></Params> gives "x" before Params/@Title is tried. Name is
			// put into the XPath as is, so it must be a valid XML name.
			XmlNode xNode = _config.ParsedNode.SelectSingleNode("Params/" + Name);
			Trace.WriteLine("Returned inner xml of " + _config.ParsedNode.InnerXml, _cat);
			if(xNode != null) return xNode.InnerText;
			
			xNode = _config.ParsedNode.SelectSingleNode("Params/@" + Name);
			if(xNode != null) return ((XmlAttribute)xNode).Value;
			return "";
		}

		public String AddUserNode(string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName)
		{
			Trace.WriteLine("Appending node: " + Name, _cat);

			XmlNode xnode = _config.AddUserNode(Image, Page, Name, Subfolder, ParamsXml, ContextMenuName);

			if(xnode == null) {
				Trace.WriteLine("Warning: cannot add new node", _cat);
				return "";
			}

			XmlAttribute pageAttribute = xnode.Attributes["Page"];

			if(pageAttribute == null) {
				Trace.WriteLine("Warning: cannot discover page url", _cat);
				return "";
			}

			Trace.WriteLine("Node created. URL:" + pageAttribute.Value, _cat);
			return pageAttribute.Value;
		}

		public void RemoveUserNode(string Page, string Parent)
		{
			Trace.WriteLine("Removing node: " + Page, _cat);
			// The first argument is matched against Name attributes and the second against Page
			// attributes.
			_config.RemoveUserNode(Page, Parent);
		}

		public XmlNode GetNode()
		{
			return _config.ParsedNode;
		}

		public XmlNode MoveNodeUp(XmlNode node, bool save)
		{
			// The node must have a Page attribute, since the trace reads it before anything is
			// moved; the same holds for the other move methods.
			Trace.WriteLine("Moving node up: " + node.Attributes["Page"].Value, _cat);
			XmlNode xnode = _config.MoveNodeUp(node, save);

			if(xnode == null) {
				Trace.WriteLine("Warning: cannot move node", _cat);
				return null;
			}
			return xnode;
		}

		public XmlNode MoveNodeDown(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node down: " + node.Attributes["Page"].Value, _cat);
			XmlNode xnode = _config.MoveNodeDown(node, save);

			if(xnode == null) {
				Trace.WriteLine("Warning: cannot move node", _cat);
				return null;
			}
			return xnode;
		}
		
		public XmlNode MoveNodeTop(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node top: " + node.Attributes["Page"].Value, _cat);
			XmlNode xnode = _config.MoveNodeTop(node, save);

			if(xnode == null) {
				Trace.WriteLine("Warning: cannot move node", _cat);
				return null;
			}
			return xnode;
		}
		
		public XmlNode MoveNodeBottom(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node bottom: " + node.Attributes["Page"].Value, _cat);
			XmlNode xnode = _config.MoveNodeBottom(node, save);

			if(xnode == null) {
				Trace.WriteLine("Warning: cannot move node", _cat);
				return null;
			}
			return xnode;
		}

		public bool SaveConfigFile()
		{
			Trace.WriteLine("Saving config file", _cat);
			bool success = _config.SaveConfigFile();
			
			if(!success) {
				Trace.WriteLine("Error: Cannot save config file");
			}
			return success;
		}
	}
}
