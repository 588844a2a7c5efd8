using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.WebControls;
using System.Security;
using System.Security.Permissions;
using System.Collections;

namespace LANDETRO.Common.Web.FEViews
{
	/// <summary>
	/// A higher-order control that renders a list of items from an IEnumerable data structure.
	/// </summary>
	public class ItemListView : DataGrid
	{
		private int trailingColumns;//the number of columns to ignore from the templates

		private EventHandler changePageHandler;
		private EventHandler sortPageHandler;
		private EventHandler itemPageHandler;
        private EventHandler contextClickHandler;

		private ArrayList selectedItems;
		
		/// <summary>
		/// Raised when a page navigation command was posted back.
		/// </summary>
        public event EventHandler ChangePage
        {
            add { changePageHandler += value; }
            remove { changePageHandler -= value; }
        }
        
        /// <summary>
        /// Raised when a sort command was posted back.
        /// </summary>
        public event EventHandler SortPage
        {
            add { sortPageHandler += value; }
            remove { sortPageHandler -= value; }
        }

        /// <summary>
		/// Raised when a row click was posted back.
		/// </summary>
		public event EventHandler ItemPage
		{
			add{ itemPageHandler+=value;}
			remove{ itemPageHandler-=value;}
		}

        /// <summary>
        /// Raised when a context menu item was posted back.
        /// </summary>
        public event EventHandler ContextClick
        {
            add { contextClickHandler += value; }
            remove { contextClickHandler -= value; }
        }
        
		private string TextCollector = "";
		private string pageCommand = "";
		private string sortCommand = "";
		private string itemCommand = "";
        private string contextCommand = "";
		
		/// <summary>This variable needs to stay public, it's accessed externally.</summary>
		public bool dataBound = false;

		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public string loadString = "";
		
		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public string menString = "";
		
		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public string arrayString = "";
		
		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public int pageNumber;
		
		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public int numPages;

		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public String[] itemStyleArray;

		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public String[] itemOverStyleArray;

		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public String[] itemSelectedStyleArray;
		
        private bool multipleSelection = false;//determines single or muiltiple selection of elements
		private bool checkBoxes = false;//determines checkboxes
		private bool paging = false;//determines paging
		private bool contextMenu = false;//determines the context menu
		private bool clearSelections = true;//determines if items will be cleared from the display after a post back
		private bool disabledSelections = false;
		private string styleFile = "";
		private string xmlMenuFile = "";
		private string radMenuFolderPath = "";
		private string imgPath = "";
		private string pageString = "";
		public int numTableItems = 0;
		public ArrayList tempRowIdList;
		public ArrayList tempItemList;
		public ArrayList tempItemOverList;
		public ArrayList tempItemSelectedList;

		/// <summary>
		/// This variable needs to stay public, it is referenced externally.
		/// </summary>
		public String javascriptArrayString = "";
		private bool leftClickEvent = true;

		protected PlaceHolder PlaceHolder1;

		protected RadMenu rdmm;//no default context menu for the page.

		protected ArrayList rdm;

		/// <summary>
		/// Base constructor for ItemListView3 class calls initialize methods and 
		/// associates events to their delegates. The property AllowSorting
		/// is set to false. 
		/// </summary>
		public ItemListView()
		{
			ItemDataBound += new DataGridItemEventHandler(this.ItemListView3_ItemDataBound);
			DataBinding += new EventHandler(this.ItemListView3_DataBinding);
			ItemCreated+= new DataGridItemEventHandler(this.ItemListView3_ItemCreated);
			Load += new EventHandler(this.ItemListView3_Load);
            PreRender += new EventHandler(this.ItemListView3_PreRender);
			Init+= new EventHandler(this.ItemListView3_Init);
			AllowSorting = false;
            tempRowIdList = new ArrayList();
			tempItemList = new ArrayList();
			tempItemOverList = new ArrayList();
			tempItemSelectedList = new ArrayList();
		}
		
		/// <summary>
		/// Raises the ContextClick event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnContextClick(EventArgs e)
		{
			if (contextClickHandler != null)
			{
				contextClickHandler(this,e);
			}
		}
        
        /// <summary>
		/// Raises the ChangePage event.
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnChangePage(EventArgs e)
        {
            if (changePageHandler != null)
            {
                changePageHandler(this, e);
            }
        }
        
        /// <summary>
		/// Raises the SortPage event.
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnSortPage(EventArgs e)
        {
            if (sortPageHandler != null)
            {
                sortPageHandler(this, e);
            }
        }

		/// <summary>
		/// Raises the ItemPage event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnItemPage(EventArgs e)
		{
			if(itemPageHandler != null)
			{
				itemPageHandler(this,e);
			}
		}

		/// <summary>
		/// Overrides the OnSortCommand method so that the DataGrid's own sort handling is skipped.
		/// </summary>
		/// <param name="e">The ItemListView3's datagrid item.</param>
		protected override void OnSortCommand(DataGridSortCommandEventArgs e)
		{
			
		}

		/// <summary>
		/// Creates a standard column for the datagrid when context menu is being
		/// used.
		/// </summary>
		public void createStandardColumn()
        {
            TemplateColumn rdmCol = new TemplateColumn();
            
            // Casting the stored flags to bool throws if setViewMode was not called while view
            // state is on, because those entries are then null.
            if ((bool)getViewState("multipleSelection") == true)
            {
                rdmCol.HeaderTemplate = this.Page.LoadTemplate("reqColHead12.ascx");
            }
            else
            {
                rdmCol.HeaderTemplate = this.Page.LoadTemplate("reqColHead2.ascx");
            }

            rdmCol.HeaderStyle.CssClass = "optiontable_cell_header";

            if ((bool)getViewState("checkBoxes") == true)
            {
                rdmCol.ItemTemplate = this.Page.LoadTemplate("reqColItem2.ascx");
                rdmCol.ItemStyle.CssClass = "optiontable_cell_item";
            }
            else
            {
                rdmCol.ItemTemplate = this.Page.LoadTemplate("reqColItem1.ascx");
                rdmCol.ItemStyle.CssClass = "optiontable_cell_item";
            }
            // The selection column always goes first. Its marker sort expression "no^_sort" lets
            // CreateColumnSet detect it and skip adding it again.
            Columns.AddAt(0, rdmCol);
            this.Columns[0].SortExpression = "no^_sort";
        }

        /// <summary>
		/// Sets the multiple view modes for the ItemListView3 control.
		/// </summary>
		/// <param name="pg">True for paging, false for no paging</param>
		/// <param name="cb">True for checkboxes, false for no checkboxes</param>
		/// <param name="ms">True for multiple selections, false for single selection</param>
		/// <param name="cm">True for context menu, false for no context menu</param>
		public void setViewMode(bool pg,bool cb,bool ms, bool cm)
        {
            // Each setter stores to view state only when view state is enabled, and otherwise to
            // fields that last for this request only. getViewState reads from the same place.
            if (this.EnableViewState == true)
            {
                this.ViewState["contextMenu"] = cm;
                this.ViewState["multipleSelection"] = ms;
                this.ViewState["paging"] = pg;
                this.ViewState["checkBoxes"] = cb;
            }
            else
            {
                contextMenu = cm;
                multipleSelection = ms;
                paging = pg;
                checkBoxes = cb;
            }
        }

		/// <summary>
		/// Sets the number of trailing columns to be ignored from the templates calculations.
		/// </summary>
		public void setTrailingColumns(int trailingColumns)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["trailingColumns"] = trailingColumns;
			}
			else
			{
				this.trailingColumns = trailingColumns;
			}
		}
		
		/// <summary>
		/// Sets the disabled selections value.
		/// </summary>
		public void setEnableSelections(bool cs)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["disabledSelections"] = cs;
			}
			else
			{
				disabledSelections = cs;
			}
		}

		/// <summary>
		/// Sets whether a left click on a row submits the form.
		/// </summary>
		public void setLeftClickEvent(bool lce)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["leftClickEvent"] = lce;
			}
			else
			{
				leftClickEvent = lce;
			}
		}

		/// <summary>
		/// Sets whether selections are cleared after a post back.
		/// </summary>
		public void setClearSelections(bool cs)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["clearSelections"] = cs;
			}
			else
			{
				clearSelections = cs;
			}
		}

		/// <summary>
		/// Sets all the context menu's associated data for the ItemListView3 control.
		/// </summary>
		/// <param name="styleFile">The style file for the menu.</param>
		/// <param name="xmlMenuFile">The xml menu file for the control.</param>
		/// <param name="radMenuFolderPath">The Rad Menu folder path.</param>
		/// <param name="imgPath">The image path for the menu.</param>
		public void setContextMenuData(string styleFile,string xmlMenuFile,string radMenuFolderPath,string imgPath)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["styleFile"] = styleFile;
				this.ViewState["xmlMenuFile"] = xmlMenuFile;
				this.ViewState["radMenuFolderPath"] = radMenuFolderPath;
				this.ViewState["imgPath"] = imgPath;
			}
			else
			{
				this.styleFile = styleFile;
				this.xmlMenuFile = xmlMenuFile;
				this.radMenuFolderPath = radMenuFolderPath;
				this.imgPath = imgPath;
			}
		}

		/// <summary>
		/// Retrieves an Object from the ViewState property.
		/// </summary>
		/// <remarks>
		/// This method uses a key to locate an object in the ViewState.
		/// </remarks>
		/// <param name="key">A key to locate an object in the viewstate.</param>
		/// <returns>The object that was requested by the key.</returns>
		public Object getViewState(String key)
        {
            if (this.EnableViewState == true)
            {
                return this.ViewState[key];
            }
            else
            {
                if (key.Equals("contextMenu"))
                {
                    return contextMenu;
                }
                else if (key.Equals("multipleSelection"))
                {
                    return multipleSelection;
                }
                else if (key.Equals("paging"))
                {
                    return paging;
                }
                else if (key.Equals("checkBoxes"))
                {
                    return checkBoxes;
                }
				else if (key.Equals("clearSelections"))
				{
					return clearSelections;
				}
				else if (key.Equals("styleFile"))
				{
					return styleFile;
				}
				else if (key.Equals("xmlMenuFile"))
				{
					return xmlMenuFile;
				}
				else if (key.Equals("radMenuFolderPath"))
				{
					return radMenuFolderPath;
				}
				else if (key.Equals("imgPath"))
				{
					return imgPath;
				}
				else if (key.Equals("disabledSelections"))
				{
					return disabledSelections;
				}
				else if (key.Equals("trailingColumns"))
				{
					return trailingColumns;
				}
				else if (key.Equals("leftClickEvent"))
				{
					return leftClickEvent;
				}
                else
                {
                    // Keys not listed here return "" when view state is off. Casting that value to
                    // bool or int throws.
                    return "";
                }
            }
        }

		/// <summary>
		/// Sets the page string of the ItemListView3 control.
		/// </summary>
		/// <param name="pg">The text shown in front of the page links.</param>
		public void setPageString(string pg)
        {
            // A null page string throws here.
            pageString = pg.Trim();
        }
		
		private String getSubmitCode()
		{
			// Unset in view state, the field's default holds.
			if ((bool)(getViewState("leftClickEvent") ?? leftClickEvent) == true)
				{
					return "theform.submit();";
				}
				else
				{
					return "";
				}
		}

		/// <summary>
		/// This method generates the JavaScript for the ItemListView3 control.
		/// </summary>
		/// <remarks>It is the heart of the ItemListView3 control.</remarks>
		private void generateScript()
		{	
			//this is for prerender, if the app user should programatically add new columns to this component at run time it will break on clicks.
			if (getViewState("trailingColumns") != null)
			{
				trailingColumns = (int)getViewState("trailingColumns");
			}	
			else
			{
				trailingColumns = 0;//working default
			}		

			string hiddenInputs;

			// The hidden fields carry the menu choice and the row choice as -1 until set. They
			// also carry the select-all state, which is read back on postback.
			if(!this.Page.IsClientScriptBlockRegistered(this.ID+"_hiddenFields"))
			{
				hiddenInputs = "<INPUT id=" + this.ID+"_conChoice type=hidden value=-1 name=" + this.ID+":conChoice>"
							 + "<INPUT id=" + this.ID+"_rowChoice type=hidden value=-1 name=" + this.ID+":rowChoice>"
							 + "<input type=\"hidden\" value=\"0\" id=\"" + this.ID+"_selectAllValue\" runat=\"server\" name=\"" + this.ID+"_selectAllValue\">";
				Page.RegisterStartupScript(this.ID+"_hiddenFields",hiddenInputs);
			}

			// More than three rows are required before the menu array script is emitted.
			// arrayString.Substring(1) would fail on an empty string when there are no extra
			// menus.
			if((this.numTableItems > 3) && (bool)getViewState("contextMenu") == true)
			{
				String finString = menString+"<script language=javascript> tlrkContextMenus =  new Array(cm0,"+arrayString.Substring(1)+"); </SCRIPT>";
				//the new Array statement is generated by a string of cm0,cmi... the arrayString starts with a ,cmi so its first character is dropped.
				if(!Page.IsClientScriptBlockRegistered("cmScript"))
				{
					Page.RegisterStartupScript("cmScript",finString);
				}
			}
			
			string styleScript = "<script language=\"javascript\">\r";
			styleScript += this.javascriptArrayString;
			styleScript += "</script>";

			if(!this.Page.IsClientScriptBlockRegistered(this.ID+"_styleScript"))
			{
				Page.RegisterStartupScript(this.ID+"_styleScript", styleScript);
			}

			string onLoad = "";

			if ((bool)getViewState("checkBoxes") == true)
			{
				onLoad = "<script language=\"javascript\">\r" +
						 "this.onload = pageload;\r" +
						 "function pageload()\r{\r" +
						 "try\r{\r" +
						 "	document.forms[\"Form1\"].__EVENTTARGET.value=\"\";\r" +
						 "}\r" +
						 "catch (exception)\r{\r" +
						 "	//no form object to clear.\r" +
						 "}\t\t\t\t\r";

				onLoad += "}\r" +
						 "var conShow = 0;\r" +
						 "var rowId;\r" +
						 "function SRowOn(i)\r" +
						 "{\r" +
						 "var btn = document.getElementById(\"" + this.ID+"_rowChoice\");\r" +
						 "btn.value = i;\r" + 
						 "}\r" +
						 "function clickMenuItem()\r" +
						 "{\r" +
						 "var index = this.id.indexOf(\"_\");\r" +
						 "var wholePart = this.id;\r" +
						 "var endPart = wholePart.substring(index,wholePart.length);\r" +
						 "var ccmm = tlrkContextMenus[rowId-1];\r" +	//this is for right click, else it defaults to the last element set by the console.								
						 "ccmm.Click(this, event);\r" +
						 "}\r" +
						 "function RowOn()\r" +
						 "{\r" +
						 "var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
						 "itemOverStyleArray = window[controlName + \"_itemOverStyleArray\"];\r" +
						 "if (conShow == 0) \r" +
						 "{\r" +
						 "var btn = document.getElementById(\""+this.ID+"_rowChoice\");\r" +
						 "var inputs = this.getElementsByTagName(\"input\");\r" +	//need to get the value related to the row that was clicked.
						 "btn.value = inputs[1].value;\r" +
						 "this.style.cursor = \"hand\";\r" +
						 "var tdis = this.getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemOverStyleArray[this.rowIndex-1];\r" +
						 "}\r" +
						 "";


				if ((bool)getViewState("contextMenu") == true)
				{
					onLoad += "var menuspan = document.getElementById(\"cm0\");\r" +
							"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +
							"for (var k = 1; k < menuspanConts.length; k++)\r" +
							"{\r" +
							"rowId = this.rowIndex;\r" +
							"menuspanConts[k].onclick = clickMenuItem;\r" +	//context menu adds onclick events to child conts.
							"}\r" +
							"";
				}

				onLoad += "}\r" +
						 "}\r" +
						 "function RowOff()\r" +
						 "{\r" +
						 "var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
						 "itemStyleArray = window[controlName + \"_itemStyleArray\"];\r" +
						 "itemSelectedStyleArray = window[controlName + \"_itemSelectedStyleArray\"];\r" +
						 "var tdis = this.getElementsByTagName(\"td\");\r" +
						 "var inputs = this.getElementsByTagName(\"input\");\r" +	//Each input associated with a row has the row contants.  Selected?
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "if (inputs[0].value == \"1\"){tdis[j].className = itemSelectedStyleArray[this.rowIndex-1];}else{tdis[j].className = itemStyleArray[this.rowIndex-1];}\r" +  
						 "}\r" +
						 "}\r" +
                         "function getSelectAllBoxesName(controlID)\r" +
                         "{\r" +
                         "var table = document.getElementById(controlID);\r" +
                         "var inputs = table.getElementsByTagName(\"input\");\r" +
                         "for (x=0;x<inputs.length;x++)\r" +
                         "{\t\r" +
                         "\tif (inputs[x].type==\"checkbox\") return inputs[x].id;\r" +
                         "}\r" +
                         "return \"\";\r" +
                         "}\r";

				if ((bool)getViewState("multipleSelection") == true)
				{
                    onLoad += "function rowSelected(cb)\r" +
                        "{\r" +
                        "var controlName = cb.id.substring(0,cb.id.indexOf(\"_\"));\r" +
                        "var table = document.getElementById(controlName);\r" +
                        "var rows = table.getElementsByTagName(\"tr\");\r" +
                        "var btn2 = document.getElementById(controlName+\"_rowChoice\");\r" +
                        "var inputs = rows[btn2.value].getElementsByTagName(\"input\");\r" +
                        "var tdis = rows[btn2.value].getElementsByTagName(\"td\");\r" +
                        "if (conShow == 0) \r" +
                        "{\r" +
                        "if (inputs[0].value == \"1\") \r" +
                        "{ \r" +	//if it is already selected unselect it...
                        "inputs[0].value = \"0\"\r" +
                        "inputs[2].checked = false;\r" +
                        "if (cb != inputs[2]) {cb.checked = !cb.checked;}\r" +
                        "for (var j = 0; j < tdis.length; j++)\r" +
                        "{try {tdis[j].className = itemStyleArray[btn2.value-1];} catch (E) {}}\r" +
                        "}\r" +
                        "else\r" +
                        "{ \r" +
                        "inputs[0].value = \"1\"\r" +
                        "inputs[2].checked = true;\r" +
                        "if (cb != inputs[2]) {cb.checked = !cb.checked;}\r" +
                        "for (var j = 0; j < tdis.length; j++)\r" +
                        "{try {tdis[j].className = itemSelectedStyleArray[btn2.value-1];} catch(E){}}\r" +
                        "}\r" +
                        "}\r" +
                        "else\r" +
                        "{\r" +	//this is for the right click context menu
                        "if (cb.checked == false) \r" +
                        "{ \r" +
                        "cb.checked = true;\r" +
                        "}\r" +
                        "else\r" +
                        "{ \r" +
                        "cb.checked = false;\r" +
                        "} \r" +
                        "}\r" +
                        "}\r" +
						"";
				}
				else
				{
					onLoad += "function rowSelected(cb)\r" +
						 "{\r" +
						 "var table = document.getElementById(\""+this.ID+"\");\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "var btn2 = document.getElementById(\""+this.ID+"_rowChoice\");\r" +	//store the value of the pushed button
						 "if (conShow == 0) \r" +
						 "{\r" +
						 "for (var k = 1; k < rows.length; k++)\r" +
						 "{ \r" +
						 "if ( k != btn2.value) {var inputs = rows[k].getElementsByTagName(\"input\");\r" +
						 "inputs[0].value = \"0\"\r" +
						 "inputs[2].checked = false\r" +
						 "var tdis = rows[k].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemStyleArray[k-1];}\r" +
						 "}}\r" +
						 "inputs = rows[btn2.value].getElementsByTagName(\"input\");\r" +	//store the all the inputs in the array inputs
						 "tdis = rows[btn2.value].getElementsByTagName(\"td\");\r" +	//store the cells of the row in array tdis
						 "if (inputs[0].value == \"1\") \r" +
						 "{ \r" +	//if it is already selected unselect it...
						 "inputs[0].value = \"0\"\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemStyleArray[btn2.value-1];}\r" +
						 "}\r" +
						 "else\r" +
						 "{ \r" +
						 "inputs[0].value = \"1\"\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemSelectedStyleArray[btn2.value-1];}\r" +
						 "}\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +	//this is for the right click context menu
						 "if (cb.checked == false) \r" +
						 "{ \r" +
						 "cb.checked = true;\r" +
						 "}\r" +
						 "else\r" +
						 "{ \r" +
						 "cb.checked = false;\r" +
						 "} \r"+
						 "}\r" +
						 "}\r" +
						 "";
				}

				onLoad = onLoad+"function RowClick()\r" +
					 "{\r" +
					 "if (conShow == 0) \r" +
					 "{\r" +
					 "var theform;\r" +
					 "if (window.navigator.appName.toLowerCase().indexOf(\"netscape\") > -1) \r" +
					 "{\r" +
				  "\t\ttheform = document.forms[\"Form1\"];\r" +
					 "}\r" +
					 "else \r" +
					 "{\r" +
				  "\t\ttheform = document.Form1;\r" +
					 "}\r" +
					 "theform.__EVENTTARGET.value = \"rowID\" + this.parentElement.getAttribute('id');\r" +
					 getSubmitCode() + 
					 "}\r" +
					 "}\r" +
					 "";	


				if ((bool)(getViewState("clearSelections") ?? clearSelections) == false) 
				{
					//keep the styles and menu the same after a postback
					onLoad = onLoad+"function onLoad(controlName,itemStyleArray,itemSelectedStyleArray)\r" +
						 "{\r" +
						 "if (document.getElementById(controlName) != null)\r{\r" +
						 "var table = document.getElementById(controlName);\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "for (var i = 1; i < rows.length; i++) {\r" +
						 "rows[i].onmouseover = RowOn;\r" +
						 "rows[i].onmouseout  = RowOff;\r" +
						 "var inputs = rows[i].getElementsByTagName(\"input\");\r" +
						 "inputs[1].value = i;\r" +	//this is for the return value
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "if (inputs[0].value == \"1\") \r" +
						 "{ \r" +	//color the row if it is already selected
						 "inputs[1].value = i;\r" +
						 "inputs[2].checked = true;\r" +	//this is for multiple selections, the id of the checkbox is the row index+1.
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemSelectedStyleArray[i-1];if ((j > 0)&&(j<tdis.length-" + trailingColumns + ")) {tdis[j].onclick = RowClick;}}\r" +	//and the onclick
						 "}\r" +
						 "else\r" +
						 "{ \r" +
						 "inputs[1].value = i;\r" +
						 "inputs[2].checked = false;\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-" + trailingColumns + ")) {tdis[j].onclick = RowClick;}}\r" +	//and the onclick
						 "}\r" +
						 "}\r" +				
						 "var t_btnVal = document.getElementById(controlName+\"_selectAllValue\");\r" +	//saving the "Select All" value...
						 "var btnVal = t_btnVal.value;";
				}
				else
				{
					onLoad = onLoad+"function onLoad(controlName,itemStyleArray,itemSelectedStyleArray)\r" +
						 "{\r" +
						 "if (document.getElementById(controlName) != null)\r" +
						 "{\r" +
						 "var table = document.getElementById(controlName);\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "for (var i = 1; i < rows.length; i++) {\r" +				
						 "rows[i].onmouseover = RowOn;\r" +
						 "rows[i].onmouseout  = RowOff;\r" +
						 "var inputs = rows[i].getElementsByTagName(\"input\");\r" +
						 "inputs[1].value = i;\r" +	//this is for the return value
						 "inputs[0].value = 0;\r" +	//no selction
						 "inputs[2].checked = false;\r" +
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-" + trailingColumns + ")) {tdis[j].onclick = RowClick;}}\r" + //and the onclick
						 "}\r" +
						 "var btnVal = \"0\";\r";
				}

				if ((bool)getViewState("multipleSelection") == true)
				{
					onLoad = onLoad+"var btn = document.getElementById(getSelectAllBoxesName(\""+this.ID+"\"));\r" +
						 "if (btnVal == \"0\") \r" +
						 "{btn.checked = false;} \r" +
						 "else\r" +
						 "{btn.checked = true;\r" +
						 "}\r" +
						 "";
				}

				onLoad = onLoad+"}}\r" +
						 "function selectAll(itemStyleArray,itemSelectedStyleArray)\r" +
						 "{\r" +
						 "var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
						 "itemStyleArray = window[controlName + \"_itemStyleArray\"];\r" +
						 "itemSelectedStyleArray = window[controlName + \"_itemSelectedStyleArray\"];\r" +
						 "if (conShow == 0) \r" +
						 "{\r" +
						 "var btnVal = document.getElementById(controlName+\"_selectAllValue\");\r" +
						 "if (this.checked == true) {btnVal.value = \"1\";} else {btnVal.value = \"0\";} \r" +
						 "var table = document.getElementById(controlName);\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "for (var i = 1; i < rows.length; i++)\r" +
						 "{\r" +
						 "if (this.checked == true)\r" +
						 "{\r" +
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemSelectedStyleArray[i-1];\r" +
						 "}\r" +
						 "var inputs = rows[i].getElementsByTagName(\"input\");\r" +
						 "inputs[0].value = 1;\r" +
						 "inputs[2].checked = true;\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemStyleArray[i-1];\r" +
						 "}\r" +
						 "var inputs = rows[i].getElementsByTagName(\"input\");\r" +
						 "inputs[0].value = 0;\r" +
						 "inputs[2].checked = false;\r" +
						 "}\r" +
						 "}\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +
						 "if (this.checked == true) {this.checked = false;} else {this.checked = true;}\r" +
						 "}\r" +
						 "}\r" +
						 "</script>\r";
						 
				
			}
			else
			{
				//this is the same as the above multiple selection, but this is the single select, only one row should be selected at a time.
				
				onLoad = "<script language=\"javascript\">\r" +
						 "var conShow = 0;\r" +						 
						 "function SRowOn(i)\r" +
						 "{\r" +
						 "var btn = document.getElementById(\"" + this.ID+"_rowChoice\");\r" +
						 "btn.value = i;\r" +						 
						 "}\r" +
						 "function clickMenuItem()\r" +
						 "{\r" +
						 "var index = this.id.indexOf(\"_\");\r" +
						 "var wholePart = this.id;\r" +
						 "var endPart = wholePart.substring(index,wholePart.length);\r" +
						 "var ccmm = tlrkContextMenus[rowId-1];\r" +	//this is for right click, else it defaults to the last element set by the console.						
						 "ccmm.Click(this, event);\r" +
						 "}\r" +
						 "function RowOn()\r" +
						 "{\r" +
						 "if (conShow == 0) \r" +
						 "{\r" +
						 "var btn = document.getElementById(\""+this.ID+"_rowChoice\");\r" +
						 "var inputs = this.getElementsByTagName(\"input\");\r" +	//need to get the value related to the row that was clicked.
						 "btn.value = inputs[1].value;\r" +
						 "this.style.cursor = \"hand\";\r" +
						 "var tdis = this.getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemOverStyleArray[this.rowIndex-1];\r" +
						 "}\r" +
						 "";

				if ((bool)getViewState("contextMenu") == true)
				{
					onLoad += "var menuspan = document.getElementById(\"cm0\");\r" +
							"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +
							"for (var k = 1; k < menuspanConts.length; k++)\r" +
							"{\r" +
							"rowId = this.rowIndex;\r" +
							"menuspanConts[k].onclick = clickMenuItem;\r" +	//context menu adds onclick events to child conts.
							"}\r" +
							"";
				}
				
				onLoad += "}\r" +
						 "}\r" +
						 "function RowOff()\r" +
						 "{\r" +
						 "var tdis = this.getElementsByTagName(\"td\");\r" +
						 "var inputs = this.getElementsByTagName(\"input\");\r" +	//Each input associated with a row has the row contants.  Selected?
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "if (inputs[0].value == \"1\"){tdis[j].className = itemSelectedStyleArray[this.rowIndex-1];}else{tdis[j].className = itemStyleArray[this.rowIndex-1];}\r" + 
						 "}\r" +
						 "}\r" +
						 "";
				onLoad = onLoad + "function RowClick()\r" +
					 "{\r" +
					 "if (conShow == 0) \r" +
					 "{\r" +
					 "var theform;\r" +
					 "if (window.navigator.appName.toLowerCase().indexOf(\"netscape\") > -1) \r" +
					 "{\r" +
				  "\t\ttheform = document.forms[\"Form1\"];\r" +
					 "}\r" +
					 "else \r" +
					 "{\r" +
				  "\t\ttheform = document.Form1;\r" +
					 "}\r" +
					 "theform.__EVENTTARGET.value = \"rowID\" + this.parentElement.getAttribute('id');\r" +
					 getSubmitCode() +
					 "}\r" +					
					 "}\r" +
					 "";	

					onLoad = onLoad+"function onLoad()\r" +
						 "{\r" +
						 "itemStyleArray = " + this.ID + "_itemStyleArray; itemOverStyleArray = " + this.ID + "_itemOverStyleArray; itemSelectedStyleArray = " + this.ID + "_itemSelectedStyleArray;\r" +	//the style arrays the functions above use
						 "if (document.getElementById(\""+this.ID+"\") != null)\r" +
						 "{\r" +
						 "var table = document.getElementById(\""+this.ID+"\");\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "for (var i = 1; i < rows.length; i++) {\r" +				
						 "rows[i].onmouseover = RowOn;\r" +
						 "rows[i].onmouseout  = RowOff;\r" +
						 "var inputs = rows[i].getElementsByTagName(\"input\");\r" +
						 "inputs[1].value = i;\r" +	//this is for the return value
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "if (inputs[0].value == \"1\") \r" +
						 "{ \r" +	//color the row if it is already selected
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemSelectedStyleArray[i-1];if ((j > 0)&&(j<tdis.length-" + trailingColumns + ")) {tdis[j].onclick = RowClick;}}\r" +	//and the onclick
						 "}\r" +
						 "else\r" +
						 "{ \r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-" + trailingColumns + ")) {tdis[j].onclick = RowClick;}}\r" +	//and the onclick
						 "}\r" +
						 "}\r" +
						 "";

				if ((bool)getViewState("multipleSelection") == true)
				{
					onLoad = onLoad+"var btn = document.getElementById(\"chkAll\");\r" +
						 "var btnVal = document.getElementById(\""+this.ID+"_selectAllValue\");\r" +
						 "if (btnVal.value == \"0\")\r" +
						 "{\r" +
						 "btn.checked = false;\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +
						 "btn.checked = true;\r" +
						 "}\r" +
						 "";
				}
				
				onLoad = onLoad+"}}\r" +
						 "function selectAll(buttonID)\r" +
						 "{\r" +
						 "var btn = document.getElementById(buttonID);\r" +
						 "if (conShow == 0) \r" +
						 "{\r" +
						 "var btnVal = document.getElementById(\""+this.ID+"_selectAllValue\");\r" +
						 "if (btn.checked == true) {btnVal.value = \"1\";} else {btnVal.value = \"0\";} \r" +
						 "var table = document.getElementById(\""+this.ID+"\");\r" +
						 "var rows = table.getElementsByTagName(\"tr\");\r" +
						 "for (var i = 1; i < rows.length; i++)\r" +
						 "{\r" +
						 "if (btn.checked == true)\r" +
						 "{\r" +
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemSelectedStyleArray[i-1];\r" +
						 "}\r" +
						 "var hinput = document.getElementById(\""+this.ID+"__ctl\"+(i+1)+\"__ctl0_hiddenRowValue\");\r" +
						 "hinput.value = \"1\";\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +
						 "var tdis = rows[i].getElementsByTagName(\"td\");\r" +
						 "for (var j = 0; j < tdis.length; j++)\r" +
						 "{\r" +
						 "tdis[j].className = itemStyleArray[i-1];\r" +
						 "}\r" +
						 "var hinput = document.getElementById(\""+this.ID+"__ctl\"+(i+1)+\"__ctl0_hiddenRowValue\");\r" +
						 "hinput.value = \"0\";\r" +
						 "}\r" +
						 "}\r" +
						 "}\r" +
						 "else\r" +
						 "{\r" +
						 "if (btn.checked == true) {btn.checked = false;} else {btn.checked = true;}\r" +
						 "}\r" +
						 "}\r" +
						 "</script>\r";

				
			}

			// With one row or none, the table is deleted on the client instead of being wired up.
			// The same startup key is registered, so only the first script registered under that
			// key is kept.
			if (!this.Page.IsClientScriptBlockRegistered(this.ID+"startup") && (this.numTableItems > 1))
			{
				this.Page.RegisterStartupScript(this.ID+"startup",onLoad);
			}
			else
			{
				onLoad = "<script language=\"javascript\">\r" +
						 "if (document.getElementById(\"" + this.ID + "\") != null)\r{\r" +
						 "var table = document.getElementById(\""+this.ID+"\");\r" +
						 "var lastRow = table.rows.length;"+
						 "while (lastRow != 0)" +
						 "{" +
						 "table.deleteRow(lastRow - 1);" +
						 "lastRow = table.rows.length;"+
						 "}" +
						 "}\r" +
						 "</script>\r";	//clear out the since it is going to be reprinted below.
				this.Page.RegisterStartupScript(this.ID+"startup",onLoad);
			}

			if (this.numTableItems > 1)
			{
				string onLoadScript = "<script language=\"javascript\">\r";
				// Wiring runs only after the row and style scripts. The onLoad function and the
				// ID_itemStyleArray variables must already be defined when this block executes.
				onLoadScript += "onLoad(\"" + this.ID + "\"," + this.ID + "_itemStyleArray," + this.ID + "_itemSelectedStyleArray);";
				// getSelectAllBoxesName and the selectAll that takes no button are written in
				// checkbox mode only.
				if ((bool)getViewState("checkBoxes") == true)
				{
					onLoadScript += "var selectAllItemsBox;" +
					"if (document.getElementById(getSelectAllBoxesName(\""+this.ID+"\")) != null)\r" +
					"{" +
					"selectAllItemsBox=document.getElementById(getSelectAllBoxesName(\""+this.ID+"\")); " +
					"selectAllItemsBox.onclick= selectAll;" +
					"}";
				}

				//this is used for resetting the styles after a postback, to get the id of the item that was checked for multiple selections
				onLoadScript += "</script>";
				if (!this.Page.IsClientScriptBlockRegistered(this.ID+"_onLoadScript"))
				{
					Page.RegisterStartupScript(this.ID+"_onLoadScript",onLoadScript);
				}
			}
		}
		
		private void ItemListView3_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            if (rdm == null)
            {
                rdm = new ArrayList();
            }

            if (PlaceHolder1 == null)
            {
                PlaceHolder1 = new PlaceHolder();
                Controls.Add(PlaceHolder1);
            }

            numTableItems++;

            e.Item.Attributes.Add("ID",e.Item.ClientID);
			
			RadMenu rdmm;

            // Only one real RadMenu, "cm0", is created, on the first data row. The other rows get
            // client-side RadMenu objects built on the same "cm0" markup through menString.
            if (e.Item.ItemIndex.ToString().Equals("0"))
            {
                if ((bool)getViewState("contextMenu") == true)
                {
                    rdmm = new RadMenu();
                    rdmm.IsContext = true;
                    rdmm.CssFile = (String)getViewState("styleFile");
                    rdmm.ContentFile = (String)getViewState("xmlMenuFile");
                    rdmm.ID = "cm" + e.Item.ItemIndex;
                    rdmm.ContextHtmlElementID = e.Item.ClientID;
                    rdmm.RadControlsDir = (String)getViewState("radMenuFolderPath");
                    rdmm.ImagesBaseDir = (String)getViewState("imgPath");
                    rdmm.EnableViewState = this.EnableViewState;
                    rdmm.AutoPostBack = true;
                    rdm.Add(rdmm);

                    // A failure to add the menu to the placeholder is ignored, and the menu stays
                    // in rdm.
                    try
                    {
                        PlaceHolder1.Controls.Add(rdmm);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (!e.Item.ItemIndex.ToString().Equals("-1") && ((bool)getViewState("contextMenu") == true))
            {
                e.Item.Attributes.Add("ID", e.Item.ClientID);

                menString = menString + "<SCRIPT language=javascript>" +
                    "\rvar menuspan = document.getElementById(\"cm0\");\r" +
                    "var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +
                    "for (var k = 1; k < menuspanConts.length; k++)\r" +
                    "{\r" +
                    "menuspanConts[k].setAttribute(\"rmPbAction\",\"__doPostBack(\'"+this.ID+"$cm" + e.Item.ItemIndex + "','cm" + e.Item.ItemIndex + "_i\"+(k-1)+\"');\");\r" +
                    "}\r" +	//overriding the return assignment for the context menu (setting a new cm.i number)
                    "var cm" + e.Item.ItemIndex + " = new RadMenu('cm0',true,false,false);" +
                    "cm" + e.Item.ItemIndex + ".ContextHtmlElementID = '" + e.Item.ClientID + "';" + "cm" + e.Item.ItemIndex + ".ShadowColor = 'Black';" +
                    "\r</SCRIPT>";
                // Builds the list ",cm1,cm2,...". generateScript drops the leading comma and puts
                // cm0 first.
                arrayString = arrayString + ",cm" + e.Item.ItemIndex;
            }
        }
        
		/// <summary>
		/// Determines if some sort of item exists in the temp row list.
		/// </summary>
		/// <param name="c">The c is the id being compared to the temp row list.</param>
		/// <returns>-1 if not found, else the id number in the list is returned.</returns>
		private int isInTempIdList(int c)
		{
			// Searches from the end so that the latest setRowStyle call for a row wins over
			// earlier ones.
			for (int i = tempRowIdList.Count-1;i>-1;i--)
			{
				if (c == (int)tempRowIdList[i])
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// This method intializes all the row styles for the ItemListView3 control.
		/// </summary>
		private void initRowStylesArray()
        {
            int i;
            int t = 0;

            itemStyleArray = new string[numTableItems];
            itemOverStyleArray = new string[numTableItems];
            itemSelectedStyleArray = new string[numTableItems];

            // A placeholder id of -2 never matches a row index. It keeps the list from being empty
            // when it is searched.
            tempRowIdList.Add(-2);	//clear it off with no effect

            javascriptArrayString = "var " + this.ID + "_itemStyleArray = new Array(" + numTableItems + ");";

            javascriptArrayString += "var " + this.ID + "_itemOverStyleArray = new Array(" + numTableItems + ");";

            javascriptArrayString += "var " + this.ID + "_itemSelectedStyleArray = new Array(" + numTableItems + ");";

            for (i = 0;i<numTableItems;i++)
            {
                t = this.isInTempIdList(i);
                if (t != -1)
                {
                    if (((String)tempItemList[t]).Length > 0)
                    {
                        itemStyleArray[i] = (String)tempItemList[t];
                    }
                    else
                    {
                        // IEEERemainder(i,2)==0 picks the even indexes 0, 2, 4 and so on. Those
                        // rows get the alternating class when one is set, so the first row is an
                        // "alternating" row.
                        if (((Math.IEEERemainder(i, 2) == 0) && (this.AlternatingItemStyle.CssClass.Length > 0)))
                        {
                            itemStyleArray[i] = this.AlternatingItemStyle.CssClass;
                        }
                        else
                        {
                            itemStyleArray[i] = this.ItemStyle.CssClass;
                        }
                    }

                    if (((String)tempItemOverList[t]).Length > 0)
                    {
                        itemOverStyleArray[i] = (String)tempItemOverList[t];
                    }
                    else
                    {
                        itemOverStyleArray[i] = "optiontable_cell_item_hover";
                    }

                    if (((String)tempItemSelectedList[t]).Length > 0)
                    {
                        itemSelectedStyleArray[i] = (String)tempItemSelectedList[t];
                    }
                    else
                    {
                        itemSelectedStyleArray[i] = "optiontable_cell_item_selected";
                    }

                }
                else
                {
                    if ((Math.IEEERemainder(i, 2) == 0) && (this.AlternatingItemStyle.CssClass.Length > 0))
                    {
                        itemStyleArray[i] = this.AlternatingItemStyle.CssClass;
                    }
                    else
                    {
                        itemStyleArray[i] = this.ItemStyle.CssClass;
                    }

                    itemOverStyleArray[i] = "optiontable_cell_item_hover";
                    itemSelectedStyleArray[i] = "optiontable_cell_item_selected";
                }
                
				// Style class names are inserted into the script without escaping, so a quote in a
				// class name ends the JavaScript string.
				javascriptArrayString += this.ID + "_itemStyleArray[" + i + "] = \"" + this.itemStyleArray[i] + "\";";

				javascriptArrayString += this.ID + "_itemOverStyleArray[" + i + "] = \"" + this.itemOverStyleArray[i] + "\";";

				javascriptArrayString += this.ID + "_itemSelectedStyleArray[" + i + "] = \"" + this.itemSelectedStyleArray[i] + "\";";
            }
        }

		/// <summary>
		/// Sets the style attributes for the particular row.
		/// </summary>
		/// <param name="rowID">row number desired</param>
		/// <param name="itemStyle">item style to use</param>
		/// <param name="itemOverStyle">item over style to use</param>
		/// <param name="itemSelectedStyle">item selected style to use</param>
		public void setRowStyle(int rowID,String itemStyle,String itemOverStyle,String itemSelectedStyle)
		{
			if (rowID > -1)
			{
				// Before the style arrays exist (rows not bound yet, or rebuilt from view state and
				// not styled yet), styles are queued and applied later by initRowStylesArray.
				// After that, they are applied at once and the whole script array string is
				// rebuilt. rowID must be below numTableItems, or the array write throws.
				if (numTableItems > 0 && itemStyleArray != null)
				{
					// An empty style string leaves the current class in place. A null style
					// throws.
					if (itemStyle.Length > 0)
					{
						itemStyleArray[rowID] = itemStyle;
					}

					if (itemOverStyle.Length > 0)
					{
						itemOverStyleArray[rowID] = itemOverStyle;
					}

					if (itemSelectedStyle.Length > 0)
					{
						itemSelectedStyleArray[rowID] = itemSelectedStyle;
					}

					
					// Only javascriptArrayString changes here. The script block registered by
					// generateScript is not re-emitted, since it is registered only once per key.
					javascriptArrayString = "var " + this.ID + "_itemStyleArray = new Array(" + numTableItems + ");";

					javascriptArrayString += "var " + this.ID + "_itemOverStyleArray = new Array(" + numTableItems + ");";

					javascriptArrayString += "var " + this.ID + "_itemSelectedStyleArray = new Array(" + numTableItems + ");";

					for (int x = 0; x < numTableItems; x++)
					{
						javascriptArrayString += this.ID + "_itemStyleArray[" + x + "] = \"" + this.itemStyleArray[x] + "\";";

						javascriptArrayString += this.ID + "_itemOverStyleArray[" + x + "] = \"" + this.itemOverStyleArray[x] + "\";";
		
						javascriptArrayString += this.ID + "_itemSelectedStyleArray[" + x + "] = \"" + this.itemSelectedStyleArray[x] + "\";";
					}
				}
				else
				{
					tempRowIdList.Add(rowID);
					tempItemList.Add(itemStyle);
					tempItemOverList.Add(itemOverStyle);
					tempItemSelectedList.Add(itemSelectedStyle);

				}
			}
		}

		private void ItemListView3_DataBinding(object sender, EventArgs e)
		{

		}
		
		private void generatePaging()
		{
			if ((bool)getViewState("paging") == true)
			{
				// The registration key "paging" is page-wide, not per control. Only the first
				// paged control on a page renders navigation links, and the dummy script
				// registered below exists only to mark that.
				if(!this.Page.IsClientScriptBlockRegistered("paging"))
				{
					int startNumPages = 2;
					String prevString = "href=\"javascript:__doPostBack('"+this.ID+"$Pages$','pp')\"";
					String firstString = "href=\"javascript:__doPostBack('"+this.ID+"$Pages$','fp')\"";
					String lastString = "href=\"javascript:__doPostBack('"+this.ID+"$Pages$','lp')\"";
					String nextString = "href=\"javascript:__doPostBack('"+this.ID+"$Pages$','np')\"";
                
					// "disabled" takes the place of the href, so the first/previous links on page
					// 1 and the last/next links on the last page cannot post.
					if (pageNumber == 1)
					{
						prevString = "disabled";
						firstString = "disabled";
					}

					if (pageNumber == numPages)
					{
						lastString = "disabled";
						nextString = "disabled";
					}

					string firstParse = "";
                
					String innerHTML=
                    "<table class= \"optiontable\"><tr><td class=\"optiontable_cell_pagenavigator\">" + this.pageString +
						"&nbsp;<A id="+this.ID+"_prevPageLink "+prevString+">&lt;</A>"+
						"&nbsp;<A id="+this.ID+"_firstPage "+firstString+">1</A>&nbsp;";

					//we show this many numbers forward from the current selection
                
					if (numPages > 1)
					{
						// The page window shows up to two pages before the current page and up to
						// two after it. Page 1 and the last page are always shown through their
						// own links. For example, page 6 of 10 gives 1 ... 4 5 6 7 8 ... 10.
						startNumPages = pageNumber - 2;

						if (startNumPages > 2)
						{
							innerHTML += "&nbsp;...&nbsp;";
						}
                    
						// startNumPages never reaches numPages, so the last page is not printed
						// twice. Values of 1 or less are skipped, so page 1 is not printed twice.
						while ((startNumPages < numPages) && (startNumPages < (pageNumber + 3)))
						{
							if (startNumPages > 1)
							{
								if (startNumPages == pageNumber)
								{
									firstParse = "disabled";
								}
								else
								{
									firstParse = "href=\"javascript:__doPostBack('"+this.ID+"$Pages$','jp" + startNumPages + "')\"";
								}
								innerHTML += "<A " + firstParse + ">" + startNumPages + "</A>&nbsp;";
							}
                        
							startNumPages++;
						}

						// After the loop, startNumPages is pageNumber+3 or numPages, so the
						// trailing "..." appears only when pages remain between the window and the
						// last page.
						if (startNumPages < numPages)
						{
							innerHTML += "&nbsp;...&nbsp;";
						}

						// With a single page, no number links and no last/next links are written,
						// only page 1.
						innerHTML += "<A id="+this.ID+"_LastPage "+lastString+">" + numPages +
							"</A>&nbsp;<A id="+this.ID+"_nextPageLink "+nextString+">&gt;</A> ";
					}

					innerHTML += "</td></tr></table>";

					Label l1 = new Label();
					l1.Text = "<br>"+innerHTML;
					this.Controls.Add(l1);

					String RegScript = "<b></b>";
					this.Page.RegisterStartupScript("paging",RegScript);
					
				}
			}
		}

		/// <summary>
		/// Overrides the method that binds the data to the ItemListView3 control.
		/// </summary>
		/// <remarks>
		/// This method is publically accessible from the outside of the control.
		/// It is called by the Binder class to re-bind to the ItemListView3 control.
		/// </remarks>
		public override void DataBind()
		{
			// Clearing the controls and the row counter keeps a rebind from adding rows on top of
			// those restored from view state. With view state off there is nothing restored, so
			// nothing is cleared.
			if (this.EnableViewState == true)
			{
				this.Controls.Clear();	//initialize
				this.numTableItems = 0;			
				this.PlaceHolder1 = null;	// cleared with the controls; the rows' events add a new one for the menu
			}

			this.dataBound = true;
			
			// The base bind raises ItemDataBound for each row, which counts numTableItems. The
			// style arrays and scripts below depend on that count, so they must run afterwards.
			base.DataBind();

			this.initRowStylesArray();

			this.generateScript();

			this.generatePaging();
		}

        private void ItemListView3_ItemCreated(object sender, DataGridItemEventArgs e)
        {
            if (rdm == null)
            {
                rdm = new ArrayList();
            }

            if (PlaceHolder1 == null)
            {
                PlaceHolder1 = new PlaceHolder();
                Controls.Add(PlaceHolder1);
            }

			// dataBound is a bool, so this comparison with null is always false and the assignment
			// never runs.
			if (this.dataBound.Equals(null))//checking to see if it is going to show the sort and the page or if it is going to show it as an item
			{
				this.dataBound = false;
			}

            try
            {
                // Counting rows here on postback replaces the count that ItemDataBound gives on a
                // fresh bind. The two paths are kept exclusive by the dataBound flag.
                if ((this.Page.IsPostBack == true) && (this.dataBound == false))
                {                    
                    this.numTableItems ++;

                    if (e.Item.ItemIndex.ToString().Equals("0"))
                    {
						RadMenu rd;

                        if ((bool)getViewState("contextMenu") == true)
                        {
                            rd = new RadMenu();
                            TextCollector += "<br> 2";
                            rd.IsContext = true;
                            rd.CssFile = Page.ResolveUrl((String)getViewState("styleFile"));
                            rd.ContentFile = Page.ResolveUrl((String)getViewState("xmlMenuFile"));
                            rd.ID = "cm" + e.Item.ItemIndex;
                            rd.RadControlsDir = (String)getViewState("radMenuFolderPath");
                            rd.ImagesBaseDir = (String)getViewState("imgPath");
                            rd.EnableViewState = this.EnableViewState;
                            rd.AutoPostBack = true;
                            rdm.Add(rd);
                            PlaceHolder1.Controls.Add((RadMenu)this.rdm[rdm.Count - 1]);
                        }
                    }
				}
            }
            catch (Exception ex)
            {
				TextCollector += "<br><br>" + ex.ToString();
            }
        }

		/// <summary>
		/// Handles the event for loading the ItemListView3 control.
		/// </summary>
		/// <remarks>
		/// This method calls the OnChangePage, OnSortPage and OnItemPage associated
		/// with a command from the ItemListView3 control.
		/// </remarks>
		/// <param name="sender">The sender of the ItemListView3 control.</param>
		/// <param name="e">The EventArgs for the ItemListView3 control.</param>
		public void ItemListView3_Load(Object sender,EventArgs e)
		{
			// Events are raised in a fixed order: page, then sort, then item, then context. More
			// than one can fire on the same request.
			if (pageCommand.Length > 0)
			{
				OnChangePage(EventArgs.Empty);
			}

			if (sortCommand.Length > 0)
			{
				OnSortPage(EventArgs.Empty);
			}

			if (itemCommand.Length > 0)
			{
				OnItemPage(EventArgs.Empty);
			}

			if (contextCommand.Length > 0)
            {
				OnContextClick(EventArgs.Empty);
            }

			// On a postback where DataBind was not called again, the styles, scripts and paging
			// must still be regenerated from the rows rebuilt out of view state. Without this the
			// client-side behaviour would be lost.
			if ((this.Page.IsPostBack == true) && (this.dataBound == false))
			{
				// The rows rebuilt out of view state are in the grid only after ItemCreated, so
				// their ids and their menus' element ids are taken here, as ItemDataBound does.
				foreach (DataGridItem item in this.Items)
				{
					item.Attributes.Add("ID", item.ClientID);

					if ((item.ItemIndex == 0) && ((bool)getViewState("contextMenu") == true))
					{
						((RadMenu)this.rdm[rdm.Count - 1]).ContextHtmlElementID = item.ClientID;
					}
					else if ((bool)getViewState("contextMenu") == true)
					{
						menString = menString + "<SCRIPT language=javascript>" +
							"\rvar menuspan = document.getElementById(\"cm0\");\r" +
							"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +
							"for (var k = 1; k < menuspanConts.length; k++)\r" +
							"{\r" +
							"menuspanConts[k].setAttribute(\"rmPbAction\",\"__doPostBack(\'"+this.ID+"$cm" + item.ItemIndex + "','cm" + item.ItemIndex + "_i\"+(k-1)+\"');\");\r" +
							"}\r" +	//overriding the return assignment for the context menu (setting a new cm.i number)
							"var cm" + item.ItemIndex + " = new RadMenu('cm0',true,false,false);" +
							"cm" + item.ItemIndex + ".ContextHtmlElementID = '" + item.ClientID + "';" + "cm" + item.ItemIndex + ".ShadowColor = 'Black';" +
							"\r</SCRIPT>";
						arrayString = arrayString + ",cm" + item.ItemIndex;
					}
				}

				initRowStylesArray();
			
				generateScript();

				generatePaging();
			}
		}

		private void ItemListView3_PreRender(Object sender,EventArgs e)
		{
		}
		
		/// <summary>
		/// Retrieves the page command from the ItemListView3 control.
		/// </summary>
		/// <returns>A string value that corresponds to the pageCommand.</returns>
		public String getPageCommand()
		{
			return pageCommand;
		}
		
		/// <summary>
		/// Retrieves the sort command from the ItemListView3 control.
		/// </summary>
		/// <returns>A string value that corresponds to the sortCommand.</returns>
		public String getSortCommand()
		{
			return sortCommand;
		}
		
		/// <summary>
		/// Retrieves the item command from the ItemListView3 control.
		/// </summary>
		/// <returns>A string value that corresponds to the itemCommand.</returns>
		public String getItemCommand()
		{
			return itemCommand;
		}
        
		/// <summary>
		/// Retrieves the context command from the ItemListView3 control.
		/// </summary>
		/// <returns>A string value that corresponds to the contextCommand.</returns>
		public String getContextCommand()
		{
			return contextCommand;
		}

		private void ItemListView3_Init(Object sender,EventArgs e)
		{
			
			//Reset if there was a post back.

			pageCommand = "";
			sortCommand = "";
			itemCommand = "";
			contextCommand = "";

			// Commands are parsed during Init, so the Load handler can raise the matching events.
			// The hosting page's own Load runs before this control's Load.
			if(this.Page.IsPostBack)
			{
				selectedItems = prepareSelectedItems();
				
				// Request.Form.GetValues returns null when the field is absent. Both the target
				// and the argument must be present before anything is parsed.
				String[] loadValue = this.Page.Request.Form.GetValues("__EVENTTARGET");
				String[] argValue = this.Page.Request.Form.GetValues("__EVENTARGUMENT");

				if(loadValue != null && argValue != null)
				{
					loadString = loadValue[0];

					if(loadString.IndexOf("Pages")!=-1 && loadString.IndexOf(this.ID) != -1)
					{
						String v = argValue[0];

						if (v.Equals("pp"))
						{
							pageCommand = "prevPage";
						}
						else if (v.Equals("fp"))
						{
							pageCommand = "firstPage";
						}
                        else if (v.Equals("lp"))
                        {
                            pageCommand = "lastPage";
                        }
                        else if (v.Equals("np"))
                        {
                            pageCommand = "nextPage";
                        }
                        else if (v.IndexOf("jp") != -1)
                        {
                            // Page jump arguments look like "jp7", which becomes "jumpTo-7". Any
                            // text after "jp" is passed through unchecked.
                            pageCommand = "jumpTo-"+v.Substring(v.IndexOf("jp")+2);
                        }
					}

					// Sort links are recognised by a "ctl2" or "ctl02" segment in the event
					// target, which means the header row. Row clicks also carry the control id, so
					// they are excluded by testing for "rowID".
					if(loadString.IndexOf("ctl2")!=-1 && loadString.IndexOf(this.ID) != -1 && loadString.IndexOf("rowID") == -1)
					{
						sortCommand = loadString.Substring(loadString.LastIndexOf("ctl")+3);	
					}
                
					// Checked after the "ctl2" test on purpose. A newer-style target such as
					// "...ctl02$ctl05" overwrites the earlier result, and the command text then
					// starts after the last "ctl0".
					if(loadString.IndexOf("ctl02")!=-1 && loadString.IndexOf(this.ID) != -1 && loadString.IndexOf("rowID") == -1)
					{
						sortCommand = loadString.Substring(loadString.LastIndexOf("ctl0")+4);	
					}
                
					// Row clicks post an event target of "rowID" plus the row's client id, written
					// by the client RowClick function. The text after the last "ctl" becomes the
					// item command.
					if(loadString.IndexOf(this.ID) != -1 && loadString.IndexOf("rowID") != -1)
					{
						itemCommand = loadString.Substring(loadString.LastIndexOf("ctl")+3);	
					}

					// Context menu postbacks use the target "ID:cmN", or "ID$cmN" with the newer
					// naming that the menu scripts post. The raw argument, for example "cm3_i2",
					// is handed on as the context command.
					if(loadString.IndexOf(this.ID) != -1 && (loadString.IndexOf(this.ID + ":cm") != -1 || loadString.IndexOf(this.ID + "$cm") != -1))
					{
						contextCommand = argValue[0];	
					}
				}
			}
			else
			{
				loadString = "not postback";
			}
		}

		/// <summary>
		/// Overrides the DataGrid's CreateColumnSet and creates columns for the
		/// ItemListView3 control.
		/// </summary>
		/// <remarks>
		/// This method adds the standard selection column in front of the other
		/// columns when it is not there yet.
		/// </remarks>
		/// <param name="dataSource">The data for the ItemListView3 control.</param>
		/// <param name="useDataSource">A flag that determines if the data source is used.</param>
		/// <returns>Returns a list of the column associated with the data in the ItemListView3 control.</returns>
		protected override ArrayList CreateColumnSet(PagedDataSource dataSource, bool useDataSource)
		{
			if (this.EnableViewState == true)
			{
				// With view state on, the column survives postbacks, so it is added only when it
				// is missing. With view state off it is rebuilt on every request.
				if (this.Columns.Count == 0 || !this.Columns[0].SortExpression.Equals("no^_sort"))
				{
					createStandardColumn();
				}
			}
			else
			{
				createStandardColumn();	//create the 0th template column for the right click options always
			}
			return base.CreateColumnSet(dataSource,useDataSource);
		}

		/// <summary>
		/// Retrieves the selected item keys for the ItemListView3 control.
		/// </summary>
		/// <returns>An ArrayList of the selected keys for the ItemListView3 control.</returns>
		public ArrayList getSelectedItemKeys()
		{
			ArrayList itemKeys = new ArrayList();
			try
			{
				if (this.DataKeyField != null)
				{
					// The index into selectedItems is used as the index into DataKeys, so the
					// flags must line up with the bound rows in order. An exception here, for
					// example when selectedItems is null on a first request, is swallowed and
					// yields whatever keys were collected so far.
					for (int i = 0;i < selectedItems.Count;i++)
					{
						if (selectedItems[i].ToString().Equals("1"))
						{
							itemKeys.Add(this.DataKeys[i]);
						}
					}
				}
			}
			catch (Exception)
			{
				
			}
			return itemKeys;
		}

		/// <summary>
		/// Retrieves the selection flags of the rows posted back.
		/// </summary>
		/// <returns>An ArrayList holding 1 for each selected row and 0 for the others.</returns>
		public ArrayList getSelectedItems()
		{
			return this.selectedItems;
		}
		
		/// <summary>
		/// Formats the row counter to match the naming scheme. Mode 0 gives 7 -&gt; "7". Mode 1
		/// pads to two digits, so 7 -&gt; "07" and 12 -&gt; "12". Any other mode yields "".
		/// </summary>
		private String getCounterString(int x,int mode)
		{
			//0 for 1,mode1 with 0# and mode 1 with #
			if (mode == 0)
			{
				return x.ToString();
			}
			else if ((mode == 1)&&(x < 10))
			{
				return "0" + x.ToString();
			}
			else if ((mode == 1)&&(x > 9))
			{
				return x.ToString();
			}
			return "";
		}

		/// <summary>
		/// Child-control suffix for the same scheme: "0" in mode 0 and "00" in mode 1.
		/// </summary>
		private String getZeroString(int mode)
		{
			if (mode == 0)
			{
				return "0";
			}

			return "00";
		}

		/// <summary>
		/// Reads the per-row hidden selection fields straight from the posted form, before any
		/// controls are rebuilt. Mode 0 matches ids like ID:_ctl3:_ctl0:hiddenRowValue and mode 1
		/// matches ID$ctl03$ctl00$hiddenRowValue. The mode is picked by probing the first row. Row
		/// names start at counter 3, so row x is looked up as control 3+x.
		/// </summary>
		private ArrayList prepareSelectedItems()
		{
			ArrayList retVal = new ArrayList();
			int x = 0;//counter
			int stop = 0;//breaker
			int mode = 0;//checkbox or selection implies form postback.
			string ctlStr = "";
			string strDel = "";

			if (Context.Request.Form.GetValues(this.ID + ":_ctl3" + ":_ctl0" + ":hiddenRowValue") != null)
			{
				mode = 0;
				strDel = ":";
				ctlStr = "_ctl";
			}
			else
			{
				mode = 1;
				strDel = "$";
				ctlStr = "ctl";
			}

			// Stops at the first missing row field, so the result holds exactly one 0/1 entry per
			// consecutive posted row starting at the first. If nothing was posted, the list is
			// empty.
			do
			{
				if (Context.Request.Form.GetValues(this.ID+strDel+ctlStr+getCounterString(x + 3,mode)+strDel+ctlStr+getZeroString(mode)+strDel+"hiddenRowValue") != null)
				{
					string[] vals = Context.Request.Form.GetValues(this.ID+strDel+ctlStr+getCounterString(x + 3,mode)+strDel+ctlStr+getZeroString(mode)+strDel+"hiddenRowValue");
					// Only the exact string "1" counts as selected. Any other posted value,
					// including an empty one, is stored as 0.
					if (vals[0].Equals("1"))
					{
						retVal.Add(1);
					}
					else
					{						   
						retVal.Add(0);
					}
				}
				else
				{
					stop = 1;
				}

				x++;
			} while (stop == 0);

			return retVal;
		}
	}
}
