// Stand-in for Telerik.WebControls.RadMenu, the third-party menu web control, used as a context
// menu. It renders the items of its ContentFile (<Menu><Group><Item Text="..." /></Group></Menu>,
// items at any depth) as one table per item inside a table in an element with the menu's id,
// hidden until a right click on the element that ContextHtmlElementID names. Clicking an item runs
// the script of its rmPbAction attribute: a postback of the menu with the argument <ID>_i<index>.
// A client menu made on the same markup keeps the rmPbAction values the items held when it was
// made, and its Click runs those.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.WebControls
{
	public class RadMenu : WebControl
	{
		const string ClientScript =
			"function RadMenu(id, isContext) {\r" +
			"  var menu = this; this.ID = id; this.IsContext = isContext; this.Actions = [];\r" +
			"  var items = document.getElementById(id).getElementsByTagName('table');\r" +
			"  for (var k = 1; k < items.length; k++) this.Actions.push(items[k].getAttribute('rmPbAction'));\r" +
			"  document.addEventListener('contextmenu', function(e) {\r" +
			"    var target = document.getElementById(menu.ContextHtmlElementID);\r" +
			"    if (!menu.IsContext || target == null || !target.contains(e.target)) return;\r" +
			"    e.preventDefault();\r" +
			"    var element = document.getElementById(menu.ID);\r" +
			"    element.style.left = e.pageX + 'px'; element.style.top = e.pageY + 'px'; element.style.display = 'block';\r" +
			"  });\r" +
			"  document.addEventListener('click', function() { document.getElementById(menu.ID).style.display = 'none'; });\r" +
			"}\r" +
			"RadMenu.prototype.Click = function(item, e) {\r" +
			"  var items = document.getElementById(this.ID).getElementsByTagName('table');\r" +
			"  for (var k = 1; k < items.length; k++) if (items[k] == item) eval(this.Actions[k - 1]);\r" +
			"};\r";

		string[] texts = new string[0], actions = new string[0];

		public bool IsContext { get; set; }
		public bool AutoPostBack { get; set; }
		public string CssFile { get; set; }
		public string ContentFile { get; set; }
		public string ContextHtmlElementID { get; set; }
		public string RadControlsDir { get; set; }
		public string ImagesBaseDir { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			XmlDocument content = new XmlDocument();
			content.Load(Page.MapPath(ContentFile));
			XmlNodeList items = content.SelectNodes("//Item");
			texts = new string[items.Count];
			actions = new string[items.Count];
			for(int i = 0; i < items.Count; i++) {
				texts[i] = ((XmlElement)items[i]).GetAttribute("Text");
				actions[i] = AutoPostBack ? Page.ClientScript.GetPostBackEventReference(this, ID + "_i" + i) : "";
			}
			Page.ClientScript.RegisterClientScriptBlock(typeof(RadMenu), "RadMenu", ClientScript, true);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if(!String.IsNullOrEmpty(CssFile))
				writer.Write("<link rel=\"stylesheet\" href=\"" + ResolveUrl(CssFile) + "\" />");
			writer.Write("<div id=\"" + ID + "\" style=\"display:none;position:absolute;background:white;border:1px solid black\"><table>");
			for(int i = 0; i < texts.Length; i++) {
				writer.Write("<tr><td><table rmPbAction=\"" + HttpUtility.HtmlAttributeEncode(actions[i]) +
					"\" onclick=\"" + ID + ".Click(this, event)\"><tr><td>" + HttpUtility.HtmlEncode(texts[i]) + "</td></tr></table></td></tr>");
			}
			writer.Write("</table></div><script>var " + ID + " = new RadMenu('" + ID + "', " + (IsContext ? "true" : "false") + "); " +
				ID + ".ContextHtmlElementID = '" + ContextHtmlElementID + "';</script>");
		}
	}
}
