/*
 * Provides a dialog for editing two ordered allow/deny lists of users and groups: one for the
 * configuration URL and one for the quarantine URL. The caller passes a Hashtable that holds
 * UserObject ArrayLists under "configUsers" and "quarUsers". Load turns these into rows with
 * embedded Allow and Deny checkboxes, and OK writes the rows back into the same table through
 * CompileUsers. Rows are added through the directory object picker, whose results are named
 * DOMAIN\account via LDAP, or by dragging rows between the two lists. Each checkbox's Tag holds
 * its row index, so every reorder, removal or insert must keep the embedded controls in step with
 * the rows. The static ReadCurrentUsers turns a web.config authorization section into the same
 * UserObject lists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.ServiceProcess;
using System.DirectoryServices;
using CubicOrange.Net.DsObjectPickerWrapper;

namespace MSecUIMode
{
	/// <summary>
	/// Each list row has text "DOMAIN\name", a Type subitem of "users" or "roles", and embedded
	/// checkboxes in columns 2 and 3.
	/// </summary>
	public class UsersAndGroups : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button BTN_RemoveQuarUsers;
		private System.Windows.Forms.Button BTN_AddQuarUsers;
		private System.Windows.Forms.Button BTN_OK;
		private System.Windows.Forms.Button BTN_RemoveConfigUsers;
		private System.Windows.Forms.Button BTN_AddConfigUsers;
		private RegistryValues RegValues;
		/// <summary>
		/// Holds the same Hashtable instance the caller passed in, so CompileUsers' writes are
		/// visible to the caller after the dialog closes.
		/// </summary>
		private System.Collections.Hashtable newUsers;
		private System.Windows.Forms.Button BTN_Cancel;
		private System.Windows.Forms.Button BTN_ConfigUp;
		private System.Windows.Forms.Button BTN_ConfigDown;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button BTN_QuarDown;
		private System.Windows.Forms.Button BTN_QuarUp;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ImageList UserImages;
		/// <summary>
		/// Rows of the configuration list, in the order they are written back; column 2 holds Allow
		/// and column 3 holds Deny.
		/// </summary>
		private ListViewEx LV_ConfigUsers3;
		/// <summary>
		/// Rows of the quarantine list, laid out the same as the configuration list.
		/// </summary>
		private ListViewEx LV_QuarUsers3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used to send WM_VSCROLL with SB_BOTTOM so a list scrolls to its end after rows are
		/// appended.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto)] 
		static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

		

		/// <summary>
		/// Both keys of _newUsers must hold ArrayLists of UserObject before the form loads, because
		/// Load enumerates them without a null check.
		/// </summary>
		public UsersAndGroups(RegistryValues _regValues, ref Hashtable _newUsers)
		{
			//
			// Required for Windows Form Designer support
			//
			RegValues = _regValues;
			newUsers = _newUsers;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Only a managed dispose frees the designer container; the base class is disposed in
			// both cases.
			if( disposing )
				if (components != null) 
				{
					components.Dispose();
				}

			base.Dispose( disposing );
		}


		/// <summary>
		/// Win32 window style bit for a horizontal scrollbar, tested against the GWL_STYLE value by
		/// IsHorizontalScrollBarVisible.
		/// </summary>
		const int WS_HSCROLL = 0x00100000;
		/// <summary>
		/// Win32 window style bit for a vertical scrollbar, tested by IsVerticalScrollBarVisible.
		/// </summary>
		const int WS_VSCROLL = 0x00200000;
		/// <summary>
		/// GetWindowLong index that returns the window style bits.
		/// </summary>
		const int GWL_STYLE = -16;
		/// <summary>
		/// Scroll message sent with SB_BOTTOM as wParam to move a list view to its last row.
		/// </summary>
		const int WM_VSCROLL = 0x115; 
		const int SB_BOTTOM = 0x7;
		/// <summary>
		/// Reads the style bits that the scrollbar helpers mask with WS_HSCROLL and WS_VSCROLL.
		/// </summary>
		[DllImport("user32", CharSet=CharSet.Auto)]
		static extern int GetWindowLong(IntPtr hwnd, int nIndex);

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UsersAndGroups));
			this.BTN_RemoveQuarUsers = new System.Windows.Forms.Button();
			this.BTN_AddQuarUsers = new System.Windows.Forms.Button();
			this.BTN_OK = new System.Windows.Forms.Button();
			this.BTN_RemoveConfigUsers = new System.Windows.Forms.Button();
			this.BTN_AddConfigUsers = new System.Windows.Forms.Button();
			this.UserImages = new System.Windows.Forms.ImageList(this.components);
			this.BTN_Cancel = new System.Windows.Forms.Button();
			this.BTN_ConfigUp = new System.Windows.Forms.Button();
			this.BTN_ConfigDown = new System.Windows.Forms.Button();
			this.BTN_QuarDown = new System.Windows.Forms.Button();
			this.BTN_QuarUp = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.LV_ConfigUsers3 = new ListViewEx();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.LV_QuarUsers3 = new ListViewEx();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// BTN_RemoveQuarUsers
			// 
			this.BTN_RemoveQuarUsers.Location = new System.Drawing.Point(112, 152);
			this.BTN_RemoveQuarUsers.Name = "BTN_RemoveQuarUsers";
			this.BTN_RemoveQuarUsers.Size = new System.Drawing.Size(100, 23);
			this.BTN_RemoveQuarUsers.TabIndex = 10;
			this.BTN_RemoveQuarUsers.Text = "R&emove";
			this.BTN_RemoveQuarUsers.Click += new System.EventHandler(this.BTN_RemoveQuarUsers_Click);
			// 
			// BTN_AddQuarUsers
			// 
			this.BTN_AddQuarUsers.Location = new System.Drawing.Point(8, 152);
			this.BTN_AddQuarUsers.Name = "BTN_AddQuarUsers";
			this.BTN_AddQuarUsers.Size = new System.Drawing.Size(100, 23);
			this.BTN_AddQuarUsers.TabIndex = 9;
			this.BTN_AddQuarUsers.Text = "A&dd...";
			this.BTN_AddQuarUsers.Click += new System.EventHandler(this.BTN_AddQuarUsers_Click);
			// 
			// BTN_OK
			// 
			this.BTN_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BTN_OK.Location = new System.Drawing.Point(220, 436);
			this.BTN_OK.Name = "BTN_OK";
			this.BTN_OK.Size = new System.Drawing.Size(100, 23);
			this.BTN_OK.TabIndex = 11;
			this.BTN_OK.Text = "&OK";
			this.BTN_OK.Click += new System.EventHandler(this.BTN_OK_Click);
			// 
			// BTN_RemoveConfigUsers
			// 
			this.BTN_RemoveConfigUsers.Location = new System.Drawing.Point(112, 152);
			this.BTN_RemoveConfigUsers.Name = "BTN_RemoveConfigUsers";
			this.BTN_RemoveConfigUsers.Size = new System.Drawing.Size(100, 23);
			this.BTN_RemoveConfigUsers.TabIndex = 5;
			this.BTN_RemoveConfigUsers.Text = "&Remove";
			this.BTN_RemoveConfigUsers.Click += new System.EventHandler(this.BTN_RemoveConfigUsers_Click);
			// 
			// BTN_AddConfigUsers
			// 
			this.BTN_AddConfigUsers.Location = new System.Drawing.Point(8, 152);
			this.BTN_AddConfigUsers.Name = "BTN_AddConfigUsers";
			this.BTN_AddConfigUsers.Size = new System.Drawing.Size(100, 23);
			this.BTN_AddConfigUsers.TabIndex = 4;
			this.BTN_AddConfigUsers.Text = "&Add...";
			this.BTN_AddConfigUsers.Click += new System.EventHandler(this.BTN_AddConfigUsers_Click);
			// 
			// UserImages
			// 
			this.UserImages.ImageSize = new System.Drawing.Size(16, 16);
			this.UserImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("UserImages.ImageStream")));
			this.UserImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// BTN_Cancel
			// 
			this.BTN_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BTN_Cancel.Location = new System.Drawing.Point(324, 436);
			this.BTN_Cancel.Name = "BTN_Cancel";
			this.BTN_Cancel.Size = new System.Drawing.Size(100, 23);
			this.BTN_Cancel.TabIndex = 12;
			this.BTN_Cancel.Text = "&Cancel";
			this.BTN_Cancel.Click += new System.EventHandler(this.BTN_Cancel_Click);
			// 
			// BTN_ConfigUp
			// 
			this.BTN_ConfigUp.Image = ((System.Drawing.Image)(resources.GetObject("BTN_ConfigUp.Image")));
			this.BTN_ConfigUp.Location = new System.Drawing.Point(376, 24);
			this.BTN_ConfigUp.Name = "BTN_ConfigUp";
			this.BTN_ConfigUp.Size = new System.Drawing.Size(24, 23);
			this.BTN_ConfigUp.TabIndex = 2;
			this.BTN_ConfigUp.Click += new System.EventHandler(this.BTN_ConfigUp_Click);
			// 
			// BTN_ConfigDown
			// 
			this.BTN_ConfigDown.Image = ((System.Drawing.Image)(resources.GetObject("BTN_ConfigDown.Image")));
			this.BTN_ConfigDown.Location = new System.Drawing.Point(376, 56);
			this.BTN_ConfigDown.Name = "BTN_ConfigDown";
			this.BTN_ConfigDown.Size = new System.Drawing.Size(24, 23);
			this.BTN_ConfigDown.TabIndex = 3;
			this.BTN_ConfigDown.Click += new System.EventHandler(this.BTN_ConfigDown_Click);
			// 
			// BTN_QuarDown
			// 
			this.BTN_QuarDown.Image = ((System.Drawing.Image)(resources.GetObject("BTN_QuarDown.Image")));
			this.BTN_QuarDown.Location = new System.Drawing.Point(376, 56);
			this.BTN_QuarDown.Name = "BTN_QuarDown";
			this.BTN_QuarDown.Size = new System.Drawing.Size(24, 23);
			this.BTN_QuarDown.TabIndex = 8;
			this.BTN_QuarDown.Click += new System.EventHandler(this.BTN_QuarDown_Click);
			// 
			// BTN_QuarUp
			// 
			this.BTN_QuarUp.Image = ((System.Drawing.Image)(resources.GetObject("BTN_QuarUp.Image")));
			this.BTN_QuarUp.Location = new System.Drawing.Point(376, 24);
			this.BTN_QuarUp.Name = "BTN_QuarUp";
			this.BTN_QuarUp.Size = new System.Drawing.Size(24, 23);
			this.BTN_QuarUp.TabIndex = 7;
			this.BTN_QuarUp.Click += new System.EventHandler(this.BTN_QuarUp_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.BTN_ConfigUp);
			this.groupBox1.Controls.Add(this.BTN_AddConfigUsers);
			this.groupBox1.Controls.Add(this.BTN_RemoveConfigUsers);
			this.groupBox1.Controls.Add(this.BTN_ConfigDown);
			this.groupBox1.Controls.Add(this.LV_ConfigUsers3);
			this.groupBox1.Location = new System.Drawing.Point(8, 56);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(416, 184);
			this.groupBox1.TabIndex = 30;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Configuration URL Access Control List";
			// 
			// LV_ConfigUsers3
			// 
			this.LV_ConfigUsers3.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LV_ConfigUsers3.AllowDrop = true;
			this.LV_ConfigUsers3.FullRowSelect = true;
			this.LV_ConfigUsers3.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.LV_ConfigUsers3.HideSelection = false;
			this.LV_ConfigUsers3.Location = new System.Drawing.Point(8, 24);
			this.LV_ConfigUsers3.Name = "LV_ConfigUsers3";
			this.LV_ConfigUsers3.Size = new System.Drawing.Size(360, 120);
			this.LV_ConfigUsers3.SmallImageList = this.UserImages;
			this.LV_ConfigUsers3.TabIndex = 33;
			this.LV_ConfigUsers3.TabStop = false;
			this.LV_ConfigUsers3.View = System.Windows.Forms.View.Details;
			this.LV_ConfigUsers3.DragDrop += new System.Windows.Forms.DragEventHandler(this.LV_ConfigUsers3_DragDrop);
			this.LV_ConfigUsers3.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.LV_ConfigUsers3_ItemDrag);
			this.LV_ConfigUsers3.DragEnter += new System.Windows.Forms.DragEventHandler(this.LV_ConfigUsers3_DragEnter);
			this.LV_ConfigUsers3.KeyUp += new KeyEventHandler(LV_ConfigUsers3_KeyUp);

			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.LV_QuarUsers3);
			this.groupBox2.Controls.Add(this.BTN_QuarUp);
			this.groupBox2.Controls.Add(this.BTN_AddQuarUsers);
			this.groupBox2.Controls.Add(this.BTN_RemoveQuarUsers);
			this.groupBox2.Controls.Add(this.BTN_QuarDown);
			this.groupBox2.Location = new System.Drawing.Point(8, 244);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(416, 184);
			this.groupBox2.TabIndex = 31;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = " Quarantine URL Access Control List";
			this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
			// 
			// LV_QuarUsers3
			// 
			this.LV_QuarUsers3.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.LV_QuarUsers3.AllowDrop = true;
			this.LV_QuarUsers3.FullRowSelect = true;
			this.LV_QuarUsers3.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.LV_QuarUsers3.HideSelection = false;
			this.LV_QuarUsers3.Location = new System.Drawing.Point(8, 24);
			this.LV_QuarUsers3.Name = "LV_QuarUsers3";
			this.LV_QuarUsers3.Size = new System.Drawing.Size(360, 120);
			this.LV_QuarUsers3.SmallImageList = this.UserImages;
			this.LV_QuarUsers3.TabIndex = 34;
			this.LV_QuarUsers3.TabStop = false;
			this.LV_QuarUsers3.View = System.Windows.Forms.View.Details;
			this.LV_QuarUsers3.DragDrop += new System.Windows.Forms.DragEventHandler(this.LV_QuarUsers3_DragDrop);
			this.LV_QuarUsers3.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.LV_QuarUsers3_ItemDrag);
			this.LV_QuarUsers3.DragEnter += new System.Windows.Forms.DragEventHandler(this.LV_QuarUsers3_DragEnter);
			this.LV_QuarUsers3.KeyUp += new KeyEventHandler(LV_QuarUsers3_KeyUp);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(412, 44);
			this.label2.TabIndex = 32;
			this.label2.Text = "When in IIS mode, access to the configuration and quarantine URLs can be restricted to specific users or groups. Below you can configure access control lists for both URLs. You can drag and drop items between locations.";
			this.label2.Click += new System.EventHandler(this.label2_Click);
			// 
			// UsersAndGroups
			// 
			this.AcceptButton = this.BTN_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.BTN_Cancel;
			this.ClientSize = new System.Drawing.Size(432, 474);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.BTN_Cancel);
			this.Controls.Add(this.BTN_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "UsersAndGroups";
			this.Text = "IIS mode access control list";
			this.Closing +=  new CancelEventHandler(UsersAndGroups_Closing);
			this.Load += new System.EventHandler(this.UsersAndGroups_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public Static Methods

		/// <summary>
		/// The file is chosen by rss first, then by uimode (0 for the plain web.config, any other
		/// value for the .iis variant). selranixpath is joined directly to the relative path, so it
		/// must end with a separator. Each child of every node matched by xpath becomes a
		/// UserObject. For example, &lt;deny users="DOMAIN\staff"/&gt; gives Type "users", Name
		/// "DOMAIN\staff" and Access false.
		/// </summary>
		internal static ArrayList ReadCurrentUsers(string xpath, string selranixpath, int uimode, bool rss)
		{
			XmlDocument xdoc = new XmlDocument();
			XmlTextReader xreader;
			if (rss)
				xreader = new XmlTextReader(selranixpath + "MailSecurity\\WwwRss\\web.config");
			else if (uimode == 0)
				xreader = new XmlTextReader(selranixpath + "WwwConf\\web.config");
			else
				xreader = new XmlTextReader(selranixpath + "WwwConf\\web.config.iis");
			// With no resolver, the reader does not fetch external resources named in the
			// document.
			xreader.XmlResolver = null;
			// Load errors propagate to the caller; the finally still closes the reader.
			try
			{
				xdoc.Load(xreader);
			}
			finally
			{
				xreader.Close();
			}
			XmlNodeList nodes = xdoc.SelectNodes(xpath);
			ArrayList list = new ArrayList();
			foreach (XmlNode node in nodes)
			{
				foreach (XmlNode user in node.ChildNodes)
				{
					// The "*" and "?" wildcard entries of the authorization section are not
					// listed, so the dialog never shows or edits them; nor are comments.
					if (user.Attributes != null && user.Attributes[0].Value != "*" && user.Attributes[0].Value != "?")
					{
						UserObject userObj = new UserObject();
						userObj.Type = user.Attributes[0].Name;
						userObj.Name = user.Attributes[0].Value;
						// The element name is lower-cased, so "Allow" and "allow" both mean
						// allowed, and every other element name means denied.
						if (user.Name.ToLower() == "allow")
							userObj.Access = true;
						else
							userObj.Access = false;
						list.Add(userObj);
					}
				}
			}
			return list;
		}

		#endregion

		#region Private Methods
		
		/// <summary>
		/// Rebuilds both lists from the visible rows in their current order, so moving rows up or
		/// down changes the saved order. Access is read from the Allow checkbox alone, relying on
		/// the click handlers keeping Deny as its opposite. New ArrayLists replace the old ones
		/// rather than changing them in place.
		/// </summary>
		private void CompileUsers()
		{
			ArrayList userList = new ArrayList();
			UserObject tmpUser;
			foreach (ListViewItem item in LV_ConfigUsers3.Items)
			{
				tmpUser = new UserObject();
				tmpUser.Name = item.Text;
				tmpUser.Type = item.SubItems[1].Text;
				tmpUser.Access = ((CheckBox)LV_ConfigUsers3.GetEmbeddedControl (2, item.Index)).Checked;
				
				userList.Add(tmpUser);
			}
			// This write goes into the caller's Hashtable and is how the dialog returns its
			// result.
			newUsers["configUsers"] = userList;
			userList = new ArrayList();
			foreach (ListViewItem item in LV_QuarUsers3.Items)
			{				
				tmpUser = new UserObject();
				tmpUser.Name = item.Text;
				tmpUser.Type = item.SubItems[1].Text;
				tmpUser.Access = ((CheckBox)LV_QuarUsers3.GetEmbeddedControl (2, item.Index)).Checked;
				
				userList.Add(tmpUser);
			}
			newUsers["quarUsers"] = userList;
		}

		/// <summary>
		/// Walks up the entry's parents to the first domainDNS object. It then looks in the
		/// Partitions container of the configuration naming context for the crossRef whose nCName
		/// equals that domain's distinguished name, and reads its nETBIOSName. If no partition is
		/// found, FindOne returns null and the dereference throws, so the catch falls back to the
		/// domain's upper-cased dc value. For example, a dc of "corp" gives "CORP".
		/// </summary>
		private string GetUserDomain(DirectoryEntry _userEntry)
		{
			string netbios = "";
			DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE");
			DirectoryEntry domain = _userEntry;

			while (domain.SchemaClassName != "domainDNS") 
				domain = domain.Parent;
			
			
			// The distinguished name is the key the crossRef search matches on.
			string userNC = domain.Properties["distinguishedName"].Value.ToString();

			DirectoryEntry config = new DirectoryEntry("LDAP://CN=Partitions," + rootDse.Properties["configurationNamingContext"].Value);
			DirectorySearcher partitionSearcher = new DirectorySearcher(config, "(&(objectCategory=crossref)(nCName=" + userNC + "))", new string[] { "nETBIOSName"}, SearchScope.Subtree);
			
			try 
			{
				SearchResult result = partitionSearcher.FindOne();
				netbios = result.Properties["nETBIOSName"][0].ToString();
			}
			catch (Exception)
			{
				//probably means that the user is local
				netbios = domain.Properties["dc"].Value.ToString().ToUpper();
			}

			return netbios;
		}

		private System.Windows.Forms.ListViewItem CreateListViewItem(ADObject userObject)
		{
			try
			{
				DirectoryEntry objEntry = new DirectoryEntry(userObject.UPN);
				string domain = System.Environment.MachineName;
				string userName = "";
				if (!userObject.UPN.StartsWith("WinNT://"))
				{
					domain = GetUserDomain(objEntry);
					userName = objEntry.Properties["sAMAccountName"].Value.ToString();
				}
				else
					userName = objEntry.Name;

				
				string type = userObject.ClassName;
				// The verbatim string is a single backslash, so the text looks like
				// "DOMAIN\account".
				string text = domain + @"\" + userName;
				
				
				ListViewItem li = new ListViewItem();
				li.Text = text;
				if (string.Compare(type, "user", true) == 0)
				{
					li.SubItems.Add("users");
					li.ImageIndex = 0;
				}

				else if (string.Compare(type, "group", true) == 0)
				{
					li.SubItems.Add("roles");
					li.ImageIndex = 1;
				}
				return li;
			}
			catch (Exception)
			{
				return null;
			}
			
		}

		/// <summary>
		/// The row must already be in the list, because index is its position and is stored in each
		/// checkbox's Tag for the click handlers. Exactly one of the two boxes starts checked. The
		/// handlers are chosen by comparing the list's Name with a string, so renaming either
		/// control leaves its checkboxes without handlers.
		/// </summary>
		private void AddCheckBoxes(ref ListViewEx lv, int index, bool allowed)
		{
			System.Windows.Forms.CheckBox allowCheck = new System.Windows.Forms.CheckBox();
			allowCheck.TabStop=false;
			allowCheck.CheckAlign = ContentAlignment.TopCenter;
			allowCheck.Tag = index;
			
			System.Windows.Forms.CheckBox denyCheck = new System.Windows.Forms.CheckBox();
			denyCheck.TabStop=false;
			denyCheck.CheckAlign = ContentAlignment.TopCenter;
			denyCheck.Tag = index;

			
			if (allowed)
			{
				allowCheck.Checked = true;
				denyCheck.Checked = false;
			}
			else
			{
				allowCheck.Checked = false;
				denyCheck.Checked = true;
			}
			// The config list's checkboxes get handlers that read LV_ConfigUsers3, and the
			// quarantine list's get handlers that read LV_QuarUsers3.
			if (lv.Name=="LV_ConfigUsers3")
			{
				// handlers
				allowCheck.Click+=new EventHandler(allowChk_Click);
				denyCheck.Click+=new EventHandler(denyChk_Click);
			}
			else if (lv.Name=="LV_QuarUsers3")
			{
				// handlers
				allowCheck.Click+=new EventHandler(allowChkQuar_Click);
				denyCheck.Click+=new EventHandler(denyChkQuar_Click);
			}

			lv.AddEmbeddedControl(allowCheck, 2, index);
			lv.AddEmbeddedControl(denyCheck, 3, index);
		}

		#endregion

		#region Form events

		/// <summary>
		/// Columns are added at run time in the order the code expects: Name (0), Type (1), Allow
		/// (2) and Deny (3). Image indices are 0 for an allowed user, 1 for an allowed group, 2 for
		/// a denied user and 3 for a denied group; any Type other than "users" is shown as a group.
		/// Each row is added before its checkboxes because AddCheckBoxes needs the row's final
		/// index.
		/// </summary>
		private void UsersAndGroups_Load(object sender, System.EventArgs e)
		{
			
			
				LV_ConfigUsers3.Columns.Add("Name", 225, HorizontalAlignment.Left);
				LV_ConfigUsers3.Columns.Add("Type", 40, HorizontalAlignment.Left);
				LV_ConfigUsers3.Columns.Add("Allow", 45, HorizontalAlignment.Right);
				LV_ConfigUsers3.Columns.Add("Deny", 45, HorizontalAlignment.Right);
				LV_ConfigUsers3.View = System.Windows.Forms.View.Details;
				
				LV_QuarUsers3.Columns.Add("Name", 225, HorizontalAlignment.Left);
				LV_QuarUsers3.Columns.Add("Type", 40, HorizontalAlignment.Left);
				LV_QuarUsers3.Columns.Add("Allow", 45, HorizontalAlignment.Right);
				LV_QuarUsers3.Columns.Add("Deny", 45, HorizontalAlignment.Right);
				LV_QuarUsers3.View = System.Windows.Forms.View.Details;

				ListViewItem lvi;
				foreach (UserObject userObject in (ArrayList)newUsers["configUsers"]) 
				{
					lvi = new ListViewItem();
					lvi.Text = userObject.Name;
					lvi.SubItems.Add(userObject.Type);
					if (userObject.Type == "users")
					{
						if (userObject.Access)
							lvi.ImageIndex = 0;
						else
							lvi.ImageIndex = 2;						
					}
					else
					{
						if (userObject.Access)
							lvi.ImageIndex = 1;
						else
							lvi.ImageIndex = 3;
						
					}
					// Items.Add returns the item now in the list, and its Index is the position
					// AddCheckBoxes ties the checkboxes to.
					lvi = LV_ConfigUsers3.Items.Add(lvi);
					AddCheckBoxes(ref LV_ConfigUsers3, lvi.Index, userObject.Access);
				}

				foreach (UserObject userObject in (ArrayList)newUsers["quarUsers"]) 
				{
					lvi = new ListViewItem();
					lvi.Text = userObject.Name;
					lvi.SubItems.Add(userObject.Type);
					if (userObject.Type == "users")
					{
						if (userObject.Access)
							lvi.ImageIndex = 0;
						else
							lvi.ImageIndex = 2;						
					}
					else
					{
						if (userObject.Access)
							lvi.ImageIndex = 1;
						else
							lvi.ImageIndex = 3;
						
					}
					lvi = LV_QuarUsers3.Items.Add(lvi);
					AddCheckBoxes(ref LV_QuarUsers3, lvi.Index, userObject.Access);
				}

				// Compute the correct width of the columns
				ResizeListViewColumn(LV_ConfigUsers3);
				ResizeListViewColumn(LV_QuarUsers3);
			
		}

		#endregion

		#region Control events

		/// <summary>
		/// Each picked object becomes a row unless a row with the same DOMAIN\name text already
		/// exists. New rows start as allowed. Any exception, including one from a failed name
		/// lookup, is traced and shown as a message box, and rows added before the failure stay in
		/// the list.
		/// </summary>
		private void BTN_AddConfigUsers_Click(object sender, System.EventArgs e)
		{
			try
			{
				ADObject[] userlist;
				ObjectPickerWrapper userPicker = new ObjectPickerWrapper();
				userlist = userPicker.ShowObjectPicker(this.Handle);
				if (userlist == null || userlist.Length == 0)
					return;
				for (int j=0;j<=userlist.Length-1;j++)
				{
                    ListViewItem li = CreateListViewItem(userlist[j]);
					bool found = false;
					// Checks for a duplicate by comparing display text only, so the same account
					// reached through a different provider name can still be added.
					foreach (ListViewItem li2 in this.LV_ConfigUsers3.Items)
					{
						if (li.Text == li2.Text) 
							found = true;
						if (found)
							break;
					}
					if (!found)
					{
						ListViewItem item = LV_ConfigUsers3.Items.Add(li);
						AddCheckBoxes(ref this.LV_ConfigUsers3, item.Index, true);
					}

				}
				// Scrolls to the new rows at the end of the list, then refits the Name column to
				// the possibly changed scrollbars.
				SendMessage(LV_ConfigUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);

				ResizeListViewColumn(LV_ConfigUsers3);

			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("error:" + ex.Message, "Switchboard");
				MessageBox.Show("Could not add user. Only users " + 
					"accessible through Active Directory or the WINNT provider can be added.", 
					"LANDETRO MailSecurity Switchboard", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
		}

		/// <summary>
		/// Works like the configuration add, but for the quarantine list.
		/// </summary>
		private void BTN_AddQuarUsers_Click(object sender, System.EventArgs e)
		{
			try
			{	
				ADObject[] userlist;
				ObjectPickerWrapper userPicker = new ObjectPickerWrapper();
				userlist = userPicker.ShowObjectPicker(this.Handle);
				if (userlist == null)
					return;
				for (int j=0;j<=userlist.Length-1;j++)
				{
                    ListViewItem li = CreateListViewItem(userlist[j]);
					
					bool found = false;
					foreach (ListViewItem li2 in this.LV_QuarUsers3.Items)
					{
						if (li.Text == li2.Text) 
							found = true;
						if (found)
							break;
					}
					if (!found)
					{
						ListViewItem item = LV_QuarUsers3.Items.Add(li);
						AddCheckBoxes(ref this.LV_QuarUsers3, item.Index, true);
					}
				}

				SendMessage(LV_QuarUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);

				ResizeListViewColumn(LV_QuarUsers3);

			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("error:" + ex.Message, "Switchboard");
				MessageBox.Show("Could not add user. Only users " + 
					"accessible through Active Directory or the WINNT provider can be added.", 
					"LANDETRO MailSecurity Switchboard",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Each selected row has its two checkboxes removed, then the row itself, and then
		/// MoveLowerEmbeddedControlsUp is called with the removed row's index. Afterwards the row
		/// now at the first removed position is selected, or the last row if that position is past
		/// the end. For example, removing row 4 of 5 selects the new last row, 3.
		/// </summary>
		private void BTN_RemoveConfigUsers_Click(object sender, System.EventArgs e)
		{
			int curIndex = 0;
			if (LV_ConfigUsers3.SelectedItems.Count > 0)
			{
				curIndex = LV_ConfigUsers3.SelectedItems[0].Index;
				foreach (ListViewItem item in this.LV_ConfigUsers3.SelectedItems)
				{
					int indexToDelete = item.Index;	
					// Controls are looked up by item.Index before the row is removed, while the
					// index still points at this row.
					this.LV_ConfigUsers3.RemoveEmbeddedControl(this.LV_ConfigUsers3.GetEmbeddedControl(2, item.Index));
					this.LV_ConfigUsers3.RemoveEmbeddedControl(this.LV_ConfigUsers3.GetEmbeddedControl(3, item.Index));
					this.LV_ConfigUsers3.Items.Remove(item);
					this.LV_ConfigUsers3.MoveLowerEmbeddedControlsUp(indexToDelete);
				}
				ResizeListViewColumn(LV_ConfigUsers3);
			}
			if (LV_ConfigUsers3.Items.Count > 0)
			{
				if (LV_ConfigUsers3.Items.Count > curIndex)
					LV_ConfigUsers3.Items[curIndex].Selected = true;
				else
					LV_ConfigUsers3.Items[LV_ConfigUsers3.Items.Count-1].Selected = true;
			}
		}

		/// <summary>
		/// Removes the selected rows in the same order as the configuration remove, but does not
		/// select another row afterwards.
		/// </summary>
		private void BTN_RemoveQuarUsers_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in LV_QuarUsers3.SelectedItems)
			{
				int indexToDelete = item.Index;	
				this.LV_QuarUsers3.RemoveEmbeddedControl(this.LV_QuarUsers3.GetEmbeddedControl(2, item.Index));
				this.LV_QuarUsers3.RemoveEmbeddedControl(this.LV_QuarUsers3.GetEmbeddedControl(3, item.Index));
				this.LV_QuarUsers3.Items.Remove(item);
				this.LV_QuarUsers3.MoveLowerEmbeddedControlsUp(indexToDelete);

			}
			ResizeListViewColumn(LV_QuarUsers3);
		}

		/// <summary>
		/// CompileUsers runs before the dialog closes; the button's DialogResult of OK is what
		/// closes the form.
		/// </summary>
		private void BTN_OK_Click(object sender, System.EventArgs e)
		{
			CompileUsers();
		}

		private void BTN_ConfigUp_Click(object sender, System.EventArgs e)
		{
			// Selected items come in ascending order. A row at index 0, or right below selected rows
			// that stay, stays put, so two selected rows never swap.
			int firstFree = 0;
			foreach (ListViewItem item in this.LV_ConfigUsers3.SelectedItems)
			{
				int index = item.Index;
				if (index > firstFree) 
				{
					item.Remove();
					this.LV_ConfigUsers3.Items.Insert(index-1, item);
					// Called with the row's old index after the row moves up by one, so the
					// checkboxes follow it.
					this.LV_ConfigUsers3.MoveEmbeddedControlsUp(index);
				}
				else
					firstFree = index + 1;
			}
		}

		private void BTN_ConfigDown_Click(object sender, System.EventArgs e)
		{
			// Walks the selection from the bottom up so lower rows move first. For example, with
			// rows 2 and 3 selected, 3 moves to 4 before 2 moves to 3. The last row, or one right
			// above selected rows that stay, stays put.
			int lastFree = this.LV_ConfigUsers3.Items.Count-1;
			for (int i=this.LV_ConfigUsers3.SelectedItems.Count-1;i>-1; i--)
			{
				ListViewItem item = this.LV_ConfigUsers3.SelectedItems[i];
				int index = item.Index;
				if (index < lastFree) 
				{
					item.Remove();
					this.LV_ConfigUsers3.Items.Insert(index+1, item);
					// Called with the row's old index after the row moves down by one.
					this.LV_ConfigUsers3.MoveEmbeddedControlsDown(index);
				}
				else
					lastFree = index - 1;
			}
		}

		/// <summary>
		/// Dropped rows are cloned into this list, and each clone's Allow state is read from the
		/// config list's checkbox at the dragged row's index. If any dragged row's text is already
		/// present, the handler returns at once, and rows after it in the drag are not added.
		/// </summary>
		private void LV_QuarUsers3_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			object data = e.Data.GetData(typeof(ListView.SelectedListViewItemCollection));
			bool isPresent = false;
			foreach (ListViewItem item in (ListView.SelectedListViewItemCollection) data)
			{
				isPresent = false;
				foreach (ListViewItem QuarLi in LV_QuarUsers3.Items)
				{
					if (item.Text == QuarLi.Text)
						isPresent = true;
					if (isPresent)
						return;
				}

				if (!isPresent)
				{
					ListViewItem tempLi = (ListViewItem) item.Clone();
					ListViewItem tempItem = LV_QuarUsers3.Items.Add(tempLi);
					AddCheckBoxes(ref LV_QuarUsers3, tempItem.Index, ((CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, item.Index)).Checked);
				}
				SendMessage(LV_QuarUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);

				ResizeListViewColumn(LV_QuarUsers3);
			}
		}

		private void LV_QuarUsers3_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only the other list's rows can be dropped here.
			if (e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection)))
				e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// The payload is the config list's SelectedItems collection, which the drop handlers read
		/// back by that exact type.
		/// </summary>
		private void LV_ConfigUsers3_ItemDrag(object sender , ItemDragEventArgs e)
		{
			this.LV_ConfigUsers3.DoDragDrop (LV_ConfigUsers3.SelectedItems, DragDropEffects.Move);
		}

		/// <summary>
		/// Uses the same top-down walk and firstFree rule as BTN_ConfigUp_Click, applied to the
		/// quarantine list.
		/// </summary>
		private void BTN_QuarUp_Click(object sender, System.EventArgs e)
		{
			int firstFree = 0;
			foreach (ListViewItem item in this.LV_QuarUsers3.SelectedItems)
			{
				int index = item.Index;
				if (index > firstFree) 
				{
					item.Remove();
					this.LV_QuarUsers3.Items.Insert(index-1, item);
					this.LV_QuarUsers3.MoveEmbeddedControlsUp(index);
				}
				else
					firstFree = index + 1;
			}
		}

		/// <summary>
		/// Uses the same bottom-up walk and lastFree rule as BTN_ConfigDown_Click.
		/// </summary>
		private void BTN_QuarDown_Click(object sender, System.EventArgs e)
		{
			int lastFree = this.LV_QuarUsers3.Items.Count-1;
			for (int i=this.LV_QuarUsers3.SelectedItems.Count - 1;i>-1; i--)
			{
				ListViewItem item = this.LV_QuarUsers3.SelectedItems[i];
				int index = item.Index;
				if (index < lastFree) 
				{
					item.Remove();
					this.LV_QuarUsers3.Items.Insert(index+1, item);
					this.LV_QuarUsers3.MoveEmbeddedControlsDown(index);
				}
				else
					lastFree = index - 1;
			}
		}

		/// <summary>
		/// Mirrors the quarantine drop: each clone's Allow state is read from the quarantine list's
		/// checkbox at the dragged row's index, and a duplicate ends the whole drop.
		/// </summary>
		private void LV_ConfigUsers3_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			object data = e.Data.GetData(typeof(ListView.SelectedListViewItemCollection));
			bool isPresent = false;
			foreach (ListViewItem item in (ListView.SelectedListViewItemCollection) data)
			{
				isPresent = false;
				foreach (ListViewItem ConfigLi in LV_ConfigUsers3.Items)
				{
					if (item.Text == ConfigLi.Text)
						isPresent = true;
					if (isPresent)
						return;
				}
				
				if (!isPresent)
				{
					ListViewItem tempLi = (ListViewItem) item.Clone();
					ListViewItem tempItem = LV_ConfigUsers3.Items.Add(tempLi);
					AddCheckBoxes(ref LV_ConfigUsers3, tempItem.Index, ((CheckBox)LV_QuarUsers3.GetEmbeddedControl(2, item.Index)).Checked);
				}
				SendMessage(LV_ConfigUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);

				ResizeListViewColumn(LV_ConfigUsers3);
			}
		}

		/// <summary>
		/// The payload is the quarantine list's SelectedItems collection.
		/// </summary>
		private void LV_QuarUsers3_ItemDrag(object sender , ItemDragEventArgs e)
		{
			this.LV_QuarUsers3.DoDragDrop (LV_QuarUsers3.SelectedItems, DragDropEffects.Move);
		}

		private void LV_ConfigUsers3_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only the other list's rows can be dropped here.
			if (e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection)))
				e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// CompileUsers is not called, so the caller's Hashtable keeps the lists it held when the
		/// dialog opened.
		/// </summary>
		private void BTN_Cancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// With a vertical scrollbar shown, shrinks column 0 one pixel at a time until no
		/// horizontal scrollbar remains. Otherwise it widens column 0 until a horizontal scrollbar
		/// appears, then steps back one pixel. For example, if the bar appears at width 270, the
		/// column ends at 269. This relies on the list having a window handle, since both helpers
		/// report false without one.
		/// </summary>
		private void ResizeListViewColumn(Control ctrl)
		{
			//reset to see if we should fit the column to the scrollbar properties
			if (IsVerticalScrollBarVisible(ctrl))
			{
				while (IsHorizontalScrollBarVisible(ctrl))
				{
					((ListView)ctrl).Columns[0].Width = ((ListView)ctrl).Columns[0].Width - 1;
				}
			}
			else
			{
				while (!IsHorizontalScrollBarVisible(ctrl))
				{
					((ListView)ctrl).Columns[0].Width = ((ListView)ctrl).Columns[0].Width + 1;
				}
				((ListView)ctrl).Columns[0].Width = ((ListView)ctrl).Columns[0].Width - 1;
			}
		}

		internal static bool IsVerticalScrollBarVisible(Control ctrl)
		{
			// Without a window handle there are no style bits to read, so the bar is reported as
			// hidden.
			if (ctrl.IsHandleCreated == false) return false;
			return ((GetWindowLong(ctrl.Handle, GWL_STYLE) & WS_VSCROLL) != 0);
			
		}

		internal static bool IsHorizontalScrollBarVisible(Control ctrl)
		{
			// Same test as the vertical helper, using the horizontal style bit.
			if (ctrl.IsHandleCreated == false) return false;
			return ((GetWindowLong(ctrl.Handle, GWL_STYLE) & WS_HSCROLL) != 0);
		}

		/// <summary>
		/// By the time Click runs, the checkbox has already toggled itself, so allowChk.Checked is
		/// the new state. The row is found through the sender's Tag, Deny is set to the opposite,
		/// and the same state is copied to every selected row. Unchecking Allow therefore turns on
		/// Deny.
		/// </summary>
		private void allowChk_Click(object sender, EventArgs e)
		{
			ListViewItem li = LV_ConfigUsers3.Items[System.Convert.ToInt32(((CheckBox)sender).Tag)];

			CheckBox allowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, System.Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, System.Convert.ToInt32(((CheckBox)sender).Tag));

			// only one can be checked
			denyChk.Checked =!allowChk.Checked;			
			// Swaps the row icon to the allowed or denied variant while keeping its user or group
			// kind.
			li.ImageIndex = SetIcons(li, allowChk.Checked);

			// take care of selected items too
			foreach (ListViewItem item in LV_ConfigUsers3.SelectedItems)
			{
				CheckBox allowChkSubItem = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, item.Index);
				CheckBox denyChkSubItem = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, item.Index);

				allowChkSubItem.Checked = allowChk.Checked;
				denyChkSubItem.Checked =! allowChkSubItem.Checked;
				item.ImageIndex = SetIcons(item, allowChkSubItem.Checked);
			}
		}

		/// <summary>
		/// Works like allowChk_Click, but for the quarantine list's rows.
		/// </summary>
		private void allowChkQuar_Click(object sender, EventArgs e)
		{
			ListViewItem li = LV_QuarUsers3.Items[System.Convert.ToInt32(((CheckBox)sender).Tag)];

			CheckBox allowChk = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(2, System.Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(3, System.Convert.ToInt32(((CheckBox)sender).Tag));

			// only one can be checked
			denyChk.Checked =!allowChk.Checked;			
			li.ImageIndex = SetIcons(li, allowChk.Checked);

			// take care of selected items too
			foreach (ListViewItem item in LV_QuarUsers3.SelectedItems)
			{
				CheckBox allowChkSubItem = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(2, item.Index);
				CheckBox denyChkSubItem = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(3, item.Index);

				allowChkSubItem.Checked = allowChk.Checked;
				denyChkSubItem.Checked =! allowChkSubItem.Checked;
				item.ImageIndex = SetIcons(item, allowChkSubItem.Checked);
			}
		}

		/// <summary>
		/// This is the mirror of allowChk_Click: the new Deny state is the one that is copied to
		/// the selected rows, and Allow is kept as its opposite.
		/// </summary>
		private void denyChk_Click(object sender, EventArgs e)
		{
			ListViewItem li = LV_ConfigUsers3.Items[System.Convert.ToInt32(((CheckBox)sender).Tag)];

			CheckBox allowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, System.Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, System.Convert.ToInt32(((CheckBox)sender).Tag));

			// only one can be checked
			allowChk.Checked =!denyChk.Checked;			
			li.ImageIndex = SetIcons(li, allowChk.Checked);

			foreach (ListViewItem item in LV_ConfigUsers3.SelectedItems)
			{
				CheckBox allowChkSubItem = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, item.Index);
				CheckBox denyChkSubItem = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, item.Index);

				denyChkSubItem.Checked = denyChk.Checked;
				allowChkSubItem.Checked =! denyChkSubItem.Checked;
				item.ImageIndex = SetIcons(item, allowChkSubItem.Checked);
			}

		}

		/// <summary>
		/// Works like denyChk_Click, but for the quarantine list's rows.
		/// </summary>
		private void denyChkQuar_Click(object sender, EventArgs e)
		{
			ListViewItem li = LV_QuarUsers3.Items[System.Convert.ToInt32(((CheckBox)sender).Tag)];

			CheckBox allowChk = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(2, System.Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(3, System.Convert.ToInt32(((CheckBox)sender).Tag));

			// only one can be checked
			allowChk.Checked =!denyChk.Checked;			
			li.ImageIndex = SetIcons(li, allowChk.Checked);

			foreach (ListViewItem item in LV_QuarUsers3.SelectedItems)
			{
				CheckBox allowChkSubItem = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(2, item.Index);
				CheckBox denyChkSubItem = (CheckBox)LV_QuarUsers3.GetEmbeddedControl(3, item.Index);

				denyChkSubItem.Checked = denyChk.Checked;
				allowChkSubItem.Checked =! denyChkSubItem.Checked;
				item.ImageIndex = SetIcons(item, allowChkSubItem.Checked);
			}

		}

		/// <summary>
		/// Keeps the user or group kind of the current icon and returns its allowed variant (0 or
		/// 1) or its denied variant (2 or 3). For example, image 3 (denied group) with allowed true
		/// returns 1. Any other current index falls back to a user icon: 0 if allowed, 2 if not.
		/// </summary>
		private int SetIcons(ListViewItem li, bool allowed)
		{
			if (allowed)
			{
				switch (li.ImageIndex)
				{
					case 0:
						return 0;
					case 1:
						return 1;
					case 2:
						return 0;
					case 3:
						return 1;
				}
				return 0;
			}
			else
			{
				switch (li.ImageIndex)
				{
					case 0:
						return 2;
					case 1:
						return 3;
					case 2:
						return 2;
					case 3:
						return 3;
				}
				return 2;
			}
		}

		#endregion

		/// <summary>
		/// Ctrl+Up and Ctrl+Down reuse the move handlers, and Delete without Ctrl reuses the remove
		/// handler. The handlers are passed null sender and args, which they never read. Ctrl+Right
		/// is matched but does nothing.
		/// </summary>
		private void LV_ConfigUsers3_KeyUp(object sender, KeyEventArgs e)
		{
			if ((Control.ModifierKeys&Keys.Control) == Keys.Control) 
			{
				switch (e.KeyValue)
				{
					case (int) Keys.Right:
						break;
					case (int) Keys.Up:
						BTN_ConfigUp_Click(null, null);
						break;
					case (int) Keys.Down:
						BTN_ConfigDown_Click(null, null);
						break;
				}
			}
			else
			{
				if (e.KeyValue == (int) Keys.Delete)
					BTN_RemoveConfigUsers_Click(null, null);
			}
		}

		/// <summary>
		/// Gives the quarantine list the same keyboard shortcuts as the configuration list.
		/// </summary>
		private void LV_QuarUsers3_KeyUp(object sender, KeyEventArgs e)
		{
			if ((Control.ModifierKeys&Keys.Control) == Keys.Control) 
			{
				switch (e.KeyValue)
				{
					case (int) Keys.Right:
						break;
					case (int) Keys.Up:
						BTN_QuarUp_Click(null, null);
						break;
					case (int) Keys.Down:
						BTN_QuarDown_Click(null, null);
						break;
				}
			}
			else
			{
				if (e.KeyValue == (int) Keys.Delete)
					BTN_RemoveQuarUsers_Click(null, null);
			}
		}

		private void label2_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Closing is never cancelled here, so both OK and Cancel close the dialog.
		/// </summary>
		private void UsersAndGroups_Closing(object sender, CancelEventArgs e)
		{
			
		}

		private void groupBox2_Enter(object sender, System.EventArgs e)
		{
		
		}

	}
}
