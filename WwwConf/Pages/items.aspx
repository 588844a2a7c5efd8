<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Register TagPrefix="fe" Namespace="LANDETRO.Common.Web.FEViews" Assembly="LANDETRO.Common.Web.FEViews" %>
<script runat="server">
	// A dozen quarantined items, two to a page
	const int PageSize = 2, Items = 12;
	protected string Command = "", Selected = "";

	void Page_Init(object sender, EventArgs e)
	{
		control.setViewMode(true, true, true, true);
		control.setContextMenuData("", "~/Pages/itemsmenu.xml", "~/RadControls/", "~/Images/");
		control.setPageString("Page");
		control.setLeftClickEvent(true);
		control.setClearSelections(true);
	}

	void Page_Load(object sender, EventArgs e)
	{
		if(!IsPostBack) {
			Bind(1);
			return;
		}
		// The paging links are written again on each postback
		control.pageNumber = (int)ViewState["pageNumber"];
		control.numPages = (Items + PageSize - 1) / PageSize;
		foreach(object key in control.getSelectedItemKeys()) Selected += key + " ";
	}

	void Bind(int pageNumber)
	{
		DataTable items = new DataTable();
		items.Columns.Add("Id", typeof(int));
		items.Columns.Add("Subject");
		items.Columns.Add("Size", typeof(int));
		for(int i = (pageNumber - 1) * PageSize + 1; i <= Math.Min(pageNumber * PageSize, Items); i++)
			items.Rows.Add(i, "Message " + i, i * 1000);
		ViewState["pageNumber"] = pageNumber;
		control.pageNumber = pageNumber;
		control.numPages = (Items + PageSize - 1) / PageSize;
		control.DataSource = items;
		control.DataKeyField = "Id";
		// The first item of each page is flagged; a row style is queued until the rows are bound, and
		// the rows recreated from view state on a postback are not counted again
		control.numTableItems = 0;
		control.setRowStyle(0, "optiontable_cell_item_flagged", "", "");
		control.DataBind();
	}

	void control_ChangePage(object sender, EventArgs e)
	{
		string command = control.getPageCommand();
		int pageNumber = (int)ViewState["pageNumber"], last = (Items + PageSize - 1) / PageSize;
		if(command == "firstPage") pageNumber = 1;
		else if(command == "prevPage") pageNumber = Math.Max(1, pageNumber - 1);
		else if(command == "nextPage") pageNumber = Math.Min(last, pageNumber + 1);
		else if(command == "lastPage") pageNumber = last;
		else pageNumber = int.Parse(command.Substring("jumpTo-".Length));
		Command = "ChangePage " + command;
		Bind(pageNumber);
	}

	void control_SortPage(object sender, EventArgs e)
	{
		Command = "SortPage " + control.getSortCommand();
	}

	void control_ItemPage(object sender, EventArgs e)
	{
		Command = "ItemPage " + control.getItemCommand();
	}

	void control_ContextClick(object sender, EventArgs e)
	{
		Command = "ContextClick " + control.getContextCommand();
	}
</script>
<html>
<head>
<title>Items</title>
<style>
.optiontable_cell_item { background: white; }
.optiontable_cell_item_alt { background: #eef; }
.optiontable_cell_item_hover { background: #ccf; }
.optiontable_cell_item_selected { background: #99f; }
.optiontable_cell_item_flagged { background: #fcc; }
</style>
</head>
<body>
<form id="Form1" runat="server">
<p id="command"><%= Server.HtmlEncode(Command) %></p>
<p id="selected"><%= Server.HtmlEncode(Selected) %></p>
<%-- Under Mono the DataGrid makes its (hidden) pager rows only with AllowPaging, and with them its
     rows are named from ctl03 on, as ItemListView reads them back --%>
<fe:ItemListView id="control" runat="server" AllowSorting="true" AllowPaging="true" PagerStyle-Visible="false" OnChangePage="control_ChangePage" OnSortPage="control_SortPage" OnItemPage="control_ItemPage" OnContextClick="control_ContextClick">
	<ItemStyle CssClass="optiontable_cell_item" />
	<AlternatingItemStyle CssClass="optiontable_cell_item_alt" />
</fe:ItemListView>
</form>
</body>
</html>
