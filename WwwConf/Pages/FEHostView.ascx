<%@ Control Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="LANDETRO.Common.Web.FECore" %>
<script runat="server">
	// What RewriterModule hands the page: the two paths, the node's parameters and its tree
	protected FEHost Host
	{
		get { return (FEHost)Context.Items["FEHost"]; }
	}

	protected string Parameters()
	{
		string rows = "";
		XmlNode parms = Host.GetParams();
		if(parms == null) return rows;
		foreach(XmlAttribute attr in parms.Attributes) {
			rows += "<tr><td>@" + attr.Name + "</td><td>" + Server.HtmlEncode(Host.GetParameter(attr.Name)) + "</td></tr>";
		}
		foreach(XmlNode child in parms.ChildNodes) {
			if(child.NodeType != XmlNodeType.Element) continue;
			rows += "<tr><td>" + child.Name + "</td><td>" + Server.HtmlEncode(Host.GetParameter(child.Name)) + "</td></tr>";
		}
		return rows;
	}

	protected string Tree()
	{
		StringWriter text = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(text);
		writer.Formatting = Formatting.Indented;
		Host.GetTree().WriteTo(writer);
		return Server.HtmlEncode(text.ToString());
	}
</script>
<% if(Host == null) { %>
<p>This page was not reached through the tree.</p>
<% } else { %>
<table>
<tr><td>Original path</td><td id="originalPath"><%= Server.HtmlEncode(Host.GetOriginalPath()) %></td></tr>
<tr><td>New path</td><td id="newPath"><%= Server.HtmlEncode(Host.GetNewPath()) %></td></tr>
</table>
<h2>Params</h2>
<table id="params"><%= Parameters() %></table>
<h2>Tree</h2>
<pre id="tree"><%= Tree() %></pre>
<% } %>
