<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Register TagPrefix="fe" Namespace="LANDETRO.Common.Web.FEViews" Assembly="LANDETRO.Common.Web.FEViews" %>
<script runat="server">
	// A dozen quarantined items, two to a page
	const int PageSize = 2, Items = 12;
	protected string Command = "", Selected = "";

	void Page_Init(object sender, EventArgs e)
	{
		grid.setViewMode(true, true, true, true);
		grid.setContextMenuData("", "~/Pages/itemsmenu.xml", "~/RadControls/", "~/Images/");
		grid.setPageString("Page");
		grid.setLeftClickEvent(true);
		grid.setClearSelections(true);
	}

	void Page_Load(object sender, EventArgs e)
	{
		if(!IsPostBack) {
			Bind(1);
			return;
		}
		// The paging links are written again on each postback
		grid.pageNumber = (int)ViewState["pageNumber"];
		grid.numPages = (Items + PageSize - 1) / PageSize;
		foreach(object key in grid.getSelectedItemKeys()) Selected += key + " ";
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
		grid.pageNumber = pageNumber;
		grid.numPages = (Items + PageSize - 1) / PageSize;
		grid.DataSource = items;
		grid.DataKeyField = "Id";
		// The first item of each page is flagged; a row style is queued until the rows are bound, and
		// the rows recreated from view state on a postback are not counted again
		grid.numTableItems = 0;
		grid.setRowStyle(0, "optiontable_cell_item_flagged", "", "");
		grid.DataBind();
	}

	void grid_ChangePage(object sender, EventArgs e)
	{
		string command = grid.getPageCommand();
		int pageNumber = (int)ViewState["pageNumber"], last = (Items + PageSize - 1) / PageSize;
		if(command == "firstPage") pageNumber = 1;
		else if(command == "prevPage") pageNumber = Math.Max(1, pageNumber - 1);
		else if(command == "nextPage") pageNumber = Math.Min(last, pageNumber + 1);
		else if(command == "lastPage") pageNumber = last;
		else pageNumber = int.Parse(command.Substring("jumpTo-".Length));
		Command = "ChangePage " + command;
		Bind(pageNumber);
	}

	void grid_SortPage(object sender, EventArgs e)
	{
		Command = "SortPage " + grid.getSortCommand();
	}

	void grid_ItemPage(object sender, EventArgs e)
	{
		Command = "ItemPage " + grid.getItemCommand();
	}

	void grid_ContextClick(object sender, EventArgs e)
	{
		Command = "ContextClick " + grid.getContextCommand();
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
<fe:ItemListView id="grid" runat="server" AllowSorting="true" AllowPaging="true" PagerStyle-Visible="false" OnChangePage="grid_ChangePage" OnSortPage="grid_SortPage" OnItemPage="grid_ItemPage" OnContextClick="grid_ContextClick">
	<ItemStyle CssClass="optiontable_cell_item" />
	<AlternatingItemStyle CssClass="optiontable_cell_item_alt" />
</fe:ItemListView>
</form>
</body>
</html>
