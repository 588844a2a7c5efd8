<%@ Page Language="C#" %>
<%@ Import Namespace="LANDETRO.Common.Web.FECore" %>
<%@ Register TagPrefix="fe" TagName="FEHostView" Src="~/Pages/FEHostView.ascx" %>
<script runat="server">
	protected string Result = "";

	// The user nodes (the search folders) are edited through FEHost, which saves FEConfig.xml
	void Page_Load(object sender, EventArgs e)
	{
		FEHost host = (FEHost)Context.Items["FEHost"];
		string name = Request.QueryString["name"], page = Request.QueryString["page"];
		switch(Request.QueryString["do"]) {
			case "add":
				Result = "Added: " + host.AddUserNode("tree_quarantine_folders.gif", page, name, "MailSecurity", "<folderID>" + Server.HtmlEncode(name) + "</folderID>", "");
				break;
			case "remove":
				host.RemoveUserNode(name, page);
				Result = "Removed: " + name;
				break;
			case "up":
				host.MoveNodeUp(host.GetNode(), true);
				Result = "Moved up";
				break;
			case "down":
				host.MoveNodeDown(host.GetNode(), true);
				Result = "Moved down";
				break;
			case "top":
				host.MoveNodeTop(host.GetNode(), true);
				Result = "Moved to the top";
				break;
			case "bottom":
				host.MoveNodeBottom(host.GetNode(), true);
				Result = "Moved to the bottom";
				break;
		}
	}
</script>
<html>
<head><title>Quarantine</title></head>
<body>
<h1>Quarantine <%= Server.HtmlEncode(Request.QueryString["folderID"]) %></h1>
<p id="result"><%= Server.HtmlEncode(Result) %></p>
<form method="get">
Name <input name="name" /> Page <input name="page" />
<button name="do" value="add">Add folder</button>
<button name="do" value="remove">Remove folder</button>
<button name="do" value="up">Up</button>
<button name="do" value="down">Down</button>
<button name="do" value="top">Top</button>
<button name="do" value="bottom">Bottom</button>
</form>
<fe:FEHostView runat="server" />
</body>
</html>
