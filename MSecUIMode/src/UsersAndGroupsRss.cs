/*
 * Shows a dialog for editing the allow and deny list of users and groups for the RSS feed URL, and
 * reads the existing entries from a web.config file. The caller passes a Hashtable whose
 * "rssUsers" entry must hold an ArrayList of UserObject. The Load handler turns each entry into a
 * list view row with Name and Type columns and embedded Allow and Deny checkboxes in columns 2 and
 * 3. Rows can be added through the directory object picker, removed, reordered with buttons,
 * Ctrl+Up/Down or drag and drop, and switched between allow and deny. Only OK writes back:
 * CompileUsers rebuilds the ArrayList from the rows in screen order under the same key, so Cancel
 * leaves the caller's table as it was.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.DirectoryServices;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Resources;
using System.Runtime.InteropServices;
using System.ServiceProcess;


namespace MSecUIMode
{
	/// <summary>
	/// Holds one access entry. Type is the first attribute's name from web.config, or "users" or
	/// "roles" for rows this dialog builds, and Access is true for allow and false for deny.
	/// </summary>
	public class UserObject
	{
		private string name;
		private string type;
		private bool access;

		public UserObject()
		{}

		public string Name
		{
			get
			{return name;}

			set
			{name = value;}
		}

		public string Type
		{
			get
			{return type;}

			set
			{type = value;}
		}

		public bool Access
		{
			get
			{ return access;}

			set
			{ access = value; }
		}
	}


	public class UsersAndGroupsRss : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button BTN_OK;
		private System.Windows.Forms.Button BTN_RemoveConfigUsers;
		private System.Windows.Forms.Button BTN_AddConfigUsers;

		private RegistryValues RegValues;
		/// <summary>
		/// The caller's table: Load reads its "rssUsers" entry and CompileUsers replaces that entry
		/// when OK is clicked.
		/// </summary>
		private System.Collections.Hashtable newUsers;

		private System.Windows.Forms.Button BTN_Cancel;
		private System.Windows.Forms.Button BTN_ConfigUp;
		private System.Windows.Forms.Button BTN_ConfigDown;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label2;
		private ListViewEx LV_ConfigUsers3;
		private System.Windows.Forms.ImageList UserImages;
    private System.ComponentModel.IContainer components;

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		private static extern int SendMessage(IntPtr hWnd,int wMsg, IntPtr wParam, IntPtr lParam);

		private const int WS_HSCROLL     = 0x00100000; 
		private const int WS_VSCROLL     = 0x00200000; 
		private const int GWL_STYLE      = (-16);
		/// <summary>
		/// WM_VSCROLL with SB_BOTTOM as wParam scrolls the list view to its last row after rows are
		/// appended.
		/// </summary>
		private const int WM_VSCROLL = 277;
		private const int SB_BOTTOM = 7;

		[DllImport("user32", CharSet=CharSet.Auto)]
		static extern int GetWindowLong(IntPtr hwnd, int nIndex); 

		/// <summary>
		/// The caller must have put an ArrayList of UserObject under "rssUsers" before the form
		/// loads, because Load casts that entry without a check.
		/// </summary>
		public UsersAndGroupsRss(RegistryValues _regValues, ref System.Collections.Hashtable _newUsers)
		{
			RegValues = _regValues;
			newUsers = _newUsers;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UsersAndGroupsRss));
      this.BTN_OK = new System.Windows.Forms.Button();
      this.BTN_RemoveConfigUsers = new System.Windows.Forms.Button();
      this.BTN_AddConfigUsers = new System.Windows.Forms.Button();
      this.UserImages = new System.Windows.Forms.ImageList(this.components);
      this.BTN_Cancel = new System.Windows.Forms.Button();
      this.BTN_ConfigUp = new System.Windows.Forms.Button();
      this.BTN_ConfigDown = new System.Windows.Forms.Button();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.LV_ConfigUsers3 = new MSecUIMode.ListViewEx();
      this.label2 = new System.Windows.Forms.Label();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // BTN_OK
      // 
      this.BTN_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.BTN_OK.Location = new System.Drawing.Point(216, 244);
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
      this.BTN_Cancel.Location = new System.Drawing.Point(320, 244);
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
      this.groupBox1.Text = "RSS URL Access Control List";
      // 
      // LV_ConfigUsers3
      // 
      this.LV_ConfigUsers3.AllowDrop = true;
      this.LV_ConfigUsers3.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.LV_ConfigUsers3.FullRowSelect = true;
      this.LV_ConfigUsers3.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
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
      this.LV_ConfigUsers3.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LV_ConfigUsers3_KeyUp);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(12, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(412, 44);
      this.label2.TabIndex = 32;
      this.label2.Text = "Access to the RSS feeds can be restricted to specific users or groups. Below you c" +
          "an configure the access control list for the feed URL.";
      this.label2.Click += new System.EventHandler(this.label2_Click);
      // 
      // UsersAndGroupsRss
      // 
      this.AcceptButton = this.BTN_OK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.BTN_Cancel;
      this.ClientSize = new System.Drawing.Size(432, 274);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.BTN_Cancel);
      this.Controls.Add(this.BTN_OK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.Name = "UsersAndGroupsRss";
      this.Text = "IIS mode access control list";
      this.Load += new System.EventHandler(this.UsersAndGroupsRss_Load);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		
		/// <summary>
		/// Reads the allow/deny entries under xpath and returns them as UserObject items in
		/// document order. A uimode of 0 reads web.config and any other value reads web.config.iis.
		/// selranixpath is joined without a separator, so it must already end with one.
		/// </summary>
		internal static System.Collections.ArrayList ReadCurrentUsers(string xpath, string selranixpath, int uimode)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlTextReader xtr;
			if (uimode == 0)
			{
				// selranixpath is joined directly to the relative folder, so "C:\App\" gives
				// "C:\App\WwwConf\web.config".
				xtr = new System.Xml.XmlTextReader(selranixpath + "WwwConf\\web.config");
			}
			else
			{
				xtr = new System.Xml.XmlTextReader(selranixpath + "WwwConf\\web.config.iis");
			}
			// With no resolver the reader fetches no external DTDs or entities while loading the
			// file.
			xtr.XmlResolver = null;
			try
			{
				doc.Load(xtr);
			}
			finally
			{
				// The reader is closed in finally so the file is released even when Load throws on
				// malformed XML.
				xtr.Close();
			}
		
			// Each node matched by xpath is a container, and its child elements are the allow and
			// deny entries read below.
			System.Xml.XmlNodeList nl = doc.SelectNodes(xpath);
			System.Collections.ArrayList XMLMachines = new System.Collections.ArrayList();
			
			foreach (System.Xml.XmlNode nlNode in nl)
			{
				foreach (System.Xml.XmlNode reqNode in nlNode.ChildNodes)
				{
					// The wildcards "*" (all users) and "?" (anonymous) and comments are skipped, so
					// only named accounts reach the list. Only the first attribute of each entry is
					// read.
					if ((reqNode.Attributes != null) && (reqNode.Attributes[0].Value != "*") && (reqNode.Attributes[0].Value != "?") )
					{
            UserObject uoRetValue = new UserObject();
            uoRetValue.Type = reqNode.Attributes[0].Name;
						uoRetValue.Name = reqNode.Attributes[0].Value;
						
						// The element name is compared case-insensitively; any element other than
						// allow, such as deny, becomes Access = false.
						if (reqNode.Name.ToLower()=="allow")
						{
							uoRetValue.Access = true;
						}
						else
						{
							uoRetValue.Access = false;
						}
						XMLMachines.Add(uoRetValue);
					}
				}
			}
			return XMLMachines;
		}

		/// <summary>
		/// Rows are read top to bottom, so the order set with Up, Down and drag becomes the order
		/// of the stored list. Access comes from the Allow checkbox alone, which the click handlers
		/// keep opposite to Deny.
		/// </summary>
		private void CompileUsers()
		{
			UserObject userEntry;

			System.Collections.ArrayList newUser = new System.Collections.ArrayList();
			foreach (System.Windows.Forms.ListViewItem item in LV_ConfigUsers3.Items)
			{
				userEntry = new UserObject();
				userEntry.Name = item.Text;
				userEntry.Type = item.SubItems[1].Text;
				userEntry.Access = (((CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, item.Index))).Checked;
				newUser.Add(userEntry);

			}
			newUsers["rssUsers"] = newUser;
		}
		/// <summary>
		/// Climbs the entry's parents until it reaches the domainDNS object, then looks up the
		/// crossref object in the Partitions container whose nCName equals that domain's
		/// distinguished name and returns its NetBIOS name. If the search fails or finds nothing,
		/// any exception falls back to the domain's dc value in upper case.
		/// </summary>
		private string GetUserDomain(System.DirectoryServices.DirectoryEntry _userEntry)
		{
			string userdomain="";
			DirectoryEntry rootDSE;
			DirectoryEntry domainDNSs;
			DirectorySearcher getDomainName;
			SearchResult sr;	
			rootDSE=new DirectoryEntry("LDAP://RootDSE");
			domainDNSs=_userEntry;
			while(domainDNSs.SchemaClassName!="domainDNS")
			{	
				domainDNSs=domainDNSs.Parent;
			}
			string adFullUserDomain=domainDNSs.Properties["distinguishedName"].Value.ToString();

			DirectoryEntry partitions=new DirectoryEntry("LDAP://CN=Partitions,"+rootDSE.Properties["configurationNamingContext"].Value.ToString());
			string filter="(&(objectCategory=crossref)(nCName=" + adFullUserDomain + "))";
			
			getDomainName=new DirectorySearcher(partitions, filter, new string[] {"nETBIOSName"}, SearchScope.Subtree);
				
			try
			{
				sr=getDomainName.FindOne();
				userdomain=sr.Properties["nETBIOSName"][0].ToString();
			}
			catch(Exception)
			{
				userdomain=domainDNSs.Properties["dc"].Value.ToString().ToUpper();
			}
			return userdomain;
		}
		private System.Windows.Forms.ListViewItem CreateListViewItem(CubicOrange.Net.DsObjectPickerWrapper.ADObject userObject)
		{
			
			// A WinNT path names a local account, so the machine name serves as its domain and the
			// entry's own Name as the account. Any other path is treated as LDAP and gets the
			// NetBIOS domain plus sAMAccountName.
			System.DirectoryServices.DirectoryEntry user=new DirectoryEntry(userObject.UPN);
			string userdomain=Environment.MachineName;
			string username="";
			if(!userObject.UPN.StartsWith("WinNT://"))
			{
				userdomain=GetUserDomain(user);
				username=user.Properties["sAMAccountName"].Value.ToString();
			}
			else
				username=user.Name;
			
			string usertype=userObject.ClassName;
			// The display text "DOMAIN\name" is also what the add and drop handlers compare to
			// spot duplicates.
			string usertext=userdomain+"\\"+username;
			
			ListViewItem li=new ListViewItem();
			li.Text=usertext;
			// Users get type "users" and icon 0, groups get "roles" and icon 1, matching the
			// allowed icons that Load and SetIcons use.
			if (String.Compare(usertype, "user",true)==0)
			{
				li.SubItems.Add("users");
				li.ImageIndex=0;
			}
			else if (String.Compare(usertype, "group",true)==0)
			{                    
				li.SubItems.Add("roles");
				li.ImageIndex=1;
			}
			return li;
		}

		/// <summary>
		/// Puts an Allow checkbox in column 2 and a Deny checkbox in column 3 of row index, with
		/// exactly one checked. Tag stores the row index so the click handlers can find the row and
		/// its partner checkbox.
		/// </summary>
		private void AddCheckBoxes(ref ListViewEx lv, int index, bool allowed)
		{
			CheckBox allowChk = new CheckBox();
			allowChk.TabStop = false;
			allowChk.CheckAlign = ContentAlignment.MiddleCenter;
			allowChk.Tag = index;

			CheckBox denyChk = new CheckBox();
			denyChk.TabStop = false;
			denyChk.CheckAlign = ContentAlignment.MiddleCenter;
			denyChk.Tag = index;
			if (allowed)
			{
				allowChk.Checked = true;
				denyChk.Checked = false;
			}
			else
			{
				allowChk.Checked = false;
				denyChk.Checked = true;
			}

			if(lv.Name == "LV_ConfigUsers3")
			{
				allowChk.Click += new EventHandler(this.allowChk_Click);
				denyChk.Click += new EventHandler(this.denyChk_Click);
			}

			lv.AddEmbeddedControl(allowChk, 2, index);
			lv.AddEmbeddedControl(denyChk, 3, index);
		}

		private void UsersAndGroupsRss_Load(object sender, System.EventArgs e)
		{
			LV_ConfigUsers3.Columns.Add("Name", 225, HorizontalAlignment.Left);
			LV_ConfigUsers3.Columns.Add("Type", 40, HorizontalAlignment.Left);
			LV_ConfigUsers3.Columns.Add("Allow", 45, HorizontalAlignment.Center);
			LV_ConfigUsers3.Columns.Add("Deny", 45, HorizontalAlignment.Center);

			LV_ConfigUsers3.View = View.Details;

			// Add the rss users

			ListViewItem li;
			foreach (UserObject u in (System.Collections.ArrayList)newUsers["rssUsers"] )
			{
				li = new ListViewItem();
				li.Text = u.Name;
				li.SubItems.Add(u.Type);
				// Icons pair kind and access: 0 user allowed, 1 group allowed, 2 user denied, 3
				// group denied. SetIcons relies on this layout.
				if (u.Type == "users")	//user
				{
					if (u.Access)
					{
						li.ImageIndex = 0;	//yes
					}
					else
					{
						li.ImageIndex = 2;	//no
					}
				}
				else
				{
					if (u.Access)
					{
						li.ImageIndex = 1;	//yes
					}
					else
					{
						li.ImageIndex = 3;	//no
					}
				}
				
				// Add returns the row it inserted, whose Index is needed to place its checkboxes.
				li = LV_ConfigUsers3.Items.Add(li);
				AddCheckBoxes(ref LV_ConfigUsers3, li.Index, u.Access);
			}
			
			// Resizing runs after all rows are added, since the vertical scroll bar's presence
			// decides whether the first column grows or shrinks.
			ResizeListViewColumn(LV_ConfigUsers3);
		}

		private void BTN_AddConfigUsers_Click(object sender, System.EventArgs e)
		{
			
			try
			{
				CubicOrange.Net.DsObjectPickerWrapper.ADObject[] users;
				CubicOrange.Net.DsObjectPickerWrapper.ObjectPickerWrapper objPicker=new CubicOrange.Net.DsObjectPickerWrapper.ObjectPickerWrapper();
				users=objPicker.ShowObjectPicker(this.Handle);
			
				// A null result from the picker ends the handler with nothing added.
				if (users == null) return;


				for (int i = 0; i <= users.Length - 1; i++)
				{
					ListViewItem li = CreateListViewItem(users[i]);
					
					// Check if duplicate
					bool isDuplicate = false;
					foreach (ListViewItem item in LV_ConfigUsers3.Items)
					{
						if (li.Text == item.Text) isDuplicate = true;
						if (isDuplicate) break;
					}

					if (!isDuplicate)
					{
						ListViewItem lvi = LV_ConfigUsers3.Items.Add(li);
						// Rows added here start as allowed.
						AddCheckBoxes(ref LV_ConfigUsers3, lvi.Index, true);
					}
				}

				SendMessage(LV_ConfigUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);
				ResizeListViewColumn(LV_ConfigUsers3);
			}
			catch(Exception ex)
			{
				// Any failure, such as a directory lookup in CreateListViewItem, aborts the
				// remaining picked objects; rows added before it stay.
				Trace.WriteLine("error:"+ex.Message,"Switchboard");
				MessageBox.Show("Could not add user. Only users accessible through Active Directory or the WINNT provider can be added.", "LANDETRO MailSecurity Switchboard", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void BTN_RemoveConfigUsers_Click(object sender, System.EventArgs e)
		{
			
			int sli = 0;
			if (LV_ConfigUsers3.SelectedItems.Count > 0)
			{
				// The first selected index is kept so a row near the same position can be selected
				// after removal.
				sli = LV_ConfigUsers3.SelectedItems[0].Index;
				foreach (System.Windows.Forms.ListViewItem item in LV_ConfigUsers3.SelectedItems)
				{
					int i = item.Index;
					// Both checkboxes are detached while the row still holds its index;
					// MoveLowerEmbeddedControlsUp then shifts the controls of the rows below up by
					// one to follow them.
					LV_ConfigUsers3.RemoveEmbeddedControl(LV_ConfigUsers3.GetEmbeddedControl(2, item.Index));
					LV_ConfigUsers3.RemoveEmbeddedControl(LV_ConfigUsers3.GetEmbeddedControl(3, item.Index));
					LV_ConfigUsers3.Items.Remove(item);
					LV_ConfigUsers3.MoveLowerEmbeddedControlsUp(i);
				}
				ResizeListViewColumn(LV_ConfigUsers3);
			}
			if (LV_ConfigUsers3.Items.Count > 0)
			{
				// Example: with five rows and row 4 removed, four remain and 4 is not less than 4,
				// so the last row, index 3, is selected.
				if (LV_ConfigUsers3.Items.Count > sli)
				{
					LV_ConfigUsers3.Items[sli].Selected = true;
				}
				else
				{
					LV_ConfigUsers3.Items[LV_ConfigUsers3.Items.Count-1].Selected = true;
				}
			}
		}

		/// <summary>
		/// The dialog result is set by the button itself; this handler only copies the rows into
		/// the caller's table first.
		/// </summary>
		private void BTN_OK_Click(object sender, System.EventArgs e)
		{
			CompileUsers();
		}

		private void BTN_ConfigUp_Click(object sender, System.EventArgs e)
		{
			// Going top-down moves adjacent selected rows up as one block. A row already at the
			// top, or right below selected rows that stay, stays where it is.
			int firstFree = 0;
			// Example: with rows 0, 1 and 3 selected, row 0 sets firstFree to 1, row 1 sets it to
			// 2, and row 3 moves to index 2.
			foreach(ListViewItem li in LV_ConfigUsers3.SelectedItems) 
			{
				int i = li.Index;
				if (i > firstFree)
				{
					li.Remove();
					LV_ConfigUsers3.Items.Insert(i - 1, li);
					LV_ConfigUsers3.MoveEmbeddedControlsUp(i);
				}
				else
					firstFree = i + 1;
			}
		}

		private void BTN_ConfigDown_Click(object sender, System.EventArgs e)
		{
			// Going bottom-up keeps a lower selected row from being passed by the one above it.
			// The last row, or one right above selected rows that stay, stays where it is.
			int lastFree = LV_ConfigUsers3.Items.Count - 1;
			// Example: with five rows and rows 4, 3 and 1 selected, row 4 sets lastFree to 3, row
			// 3 sets it to 2, and row 1 moves to index 2.
			for (int i = LV_ConfigUsers3.SelectedItems.Count - 1; i > -1; i--)
			{
				ListViewItem li = LV_ConfigUsers3.SelectedItems[i];
				int j = li.Index;
				if (j < lastFree)
				{
					li.Remove();
					LV_ConfigUsers3.Items.Insert(j + 1, li);
					LV_ConfigUsers3.MoveEmbeddedControlsDown(j);
				}
				else
					lastFree = j - 1;
			}	
		}

		private void LV_ConfigUsers3_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// The selected rows collection is the drag payload, which DragEnter checks for and
			// DragDrop reads back.
			LV_ConfigUsers3.DoDragDrop(LV_ConfigUsers3.SelectedItems, DragDropEffects.Move);
		}

		private void LV_ConfigUsers3_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			object data = e.Data.GetData(typeof(ListView.SelectedListViewItemCollection));

			// add clonned items
			bool doAdd;
			// The first dropped row whose text already exists in the list makes the handler
			// return, so it and every row after it are dropped without being added.
			foreach(ListViewItem li in (ListView.SelectedListViewItemCollection)data)
			{
				doAdd = true;
				// check if a duplicate exists, if so, abort
					
				foreach(ListViewItem liRi in LV_ConfigUsers3.Items)
				{
					if(li.Text == liRi.Text)
					{
						doAdd = false;
					}
					if(!doAdd)
					{
						return;
					}
				}
				
				if(doAdd)
				{
					ListViewItem newLi = (ListViewItem)li.Clone();
					LV_ConfigUsers3.Items.Add(newLi);
				}
				SendMessage(LV_ConfigUsers3.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);
				ResizeListViewColumn(LV_ConfigUsers3);
			}
		}
		
		private void LV_ConfigUsers3_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only a list's rows can be dropped here.
			if (e.Data.GetDataPresent(typeof(ListView.SelectedListViewItemCollection)))
				e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Nothing is written to the caller's table on this path.
		/// </summary>
		private void BTN_Cancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// With a vertical scroll bar, the first column shrinks a pixel at a time until the
		/// horizontal bar goes away. Without one, it grows until a horizontal bar appears and then
		/// steps back one pixel, so it fills the visible width.
		/// </summary>
		private void ResizeListViewColumn(Control ctrl)
		{
			if (UsersAndGroups.IsVerticalScrollBarVisible(ctrl))
			{
				while (UsersAndGroups.IsHorizontalScrollBarVisible(ctrl))
				{
					((System.Windows.Forms.ListView)ctrl).Columns[0].Width--;
				}
			}
			else
			{
				while (!UsersAndGroups.IsHorizontalScrollBarVisible(ctrl))
				{
					((System.Windows.Forms.ListView)ctrl).Columns[0].Width++;
				}
				((System.Windows.Forms.ListView)ctrl).Columns[0].Width--;
			}
     	}

		/// <summary>
		/// Reads the window style bits with GetWindowLong and tests WS_VSCROLL; a control without a
		/// window handle counts as having no bar.
		/// </summary>
		internal static bool IsVerticalScrollBarVisible(Control ctrl) 
		{
			if (!ctrl.IsHandleCreated)
			{
				return false;
			}
			//get the Window style
			int style = GetWindowLong(ctrl.Handle, GWL_STYLE);

			//check bits 
			return ((style & WS_VSCROLL) != 0);
		}

		/// <summary>
		/// Same test as the vertical check, but on the WS_HSCROLL bit.
		/// </summary>
		internal static bool IsHorizontalScrollBarVisible(Control ctrl) 
		{
			if (!ctrl.IsHandleCreated)
			{
				return false;
			}
			//get the Window style
			int style = GetWindowLong(ctrl.Handle, GWL_STYLE);

			//check bits 
			return ((style & WS_HSCROLL) != 0);
		}

		private void allowChk_Click(object sender, System.EventArgs e)
		{
			// The Tag set in AddCheckBoxes gives the row whose checkbox was clicked.
			ListViewItem li = this.LV_ConfigUsers3.Items[Convert.ToInt32(((CheckBox)sender).Tag)];
			CheckBox allowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, Convert.ToInt32(((CheckBox)sender).Tag));
			// Deny is set to the opposite of Allow so a row is never both or neither.
			denyChk.Checked = allowChk.Checked == true ? false : true;
			li.ImageIndex = this.SetIcons(li, allowChk.Checked);

			// Set all the other selected items
			foreach (ListViewItem liItem in LV_ConfigUsers3.SelectedItems)
			{
				CheckBox itemAllowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, liItem.Index);
				CheckBox itemDenyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, liItem.Index);
				itemAllowChk.Checked = allowChk.Checked;
				itemDenyChk.Checked = itemAllowChk.Checked == true ? false : true;
				liItem.ImageIndex = this.SetIcons(liItem, itemAllowChk.Checked);
			}
		}

		private void denyChk_Click(object sender, System.EventArgs e)
		{
			ListViewItem li = this.LV_ConfigUsers3.Items[Convert.ToInt32(((CheckBox)sender).Tag)];
			CheckBox allowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, Convert.ToInt32(((CheckBox)sender).Tag));
			CheckBox denyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, Convert.ToInt32(((CheckBox)sender).Tag));
			// Mirrors allowChk_Click: Allow becomes the opposite of Deny, and the Deny state is
			// copied to each selected row.
			allowChk.Checked = denyChk.Checked == true ? false : true;
			li.ImageIndex = this.SetIcons(li, allowChk.Checked);

			// Set all the other selected items
			foreach (ListViewItem liItem in LV_ConfigUsers3.SelectedItems)
			{
				CheckBox itemAllowChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(2, liItem.Index);
				CheckBox itemDenyChk = (CheckBox)LV_ConfigUsers3.GetEmbeddedControl(3, liItem.Index);
				itemDenyChk.Checked = denyChk.Checked;
				itemAllowChk.Checked = itemDenyChk.Checked == true ? false : true;
				liItem.ImageIndex = this.SetIcons(liItem, itemAllowChk.Checked);
			}
		}

		/// <summary>
		/// Switches an icon between its allowed and denied form while keeping user or group.
		/// Example: a group shown with icon 1 that is denied gets 3, and allowed again gets 1. An
		/// unknown index falls back to the user icon, 2 or 0.
		/// </summary>
		private int SetIcons(ListViewItem li, bool allowed)
		{
			if(!allowed)
			{
				switch(li.ImageIndex)
				{
					case 0:
						return 2;
					case 1:
						return 3;
					case 2:
						return 2;
					case 3:
						return 3;
					default:
						return 2;
				}
			}
			else
			{
				switch(li.ImageIndex)
				{
					case 0:
						return 0;
					case 1:
						return 1;
					case 2:
						return 0;
					case 3:
						return 1;
					default:
						return 0;
				}
			}
		}

		private void LV_ConfigUsers3_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+Up and Ctrl+Down move the selection, and Delete without Ctrl removes it. The
			// handlers are called with null arguments, which they do not read.
			if((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				switch(e.KeyValue)
				{
					case ((int)Keys.Up):
						BTN_ConfigUp_Click(null, null);
						break;
					case ((int)Keys.Down):
						BTN_ConfigDown_Click(null, null);
						break;
					case ((int)Keys.Right):
						break;
					default:
						break;
				}
			}
			else
			{
				switch(e.KeyValue)
				{
					case ((int)Keys.Delete):
						BTN_RemoveConfigUsers_Click(null, null);
						break;
					default:
						break;
				}
			}
		}

		private void label2_Click(object sender, System.EventArgs e)
		{
		
		}
	}
	public enum TracingTypes
	{
		RegistryKey,
		XmlTraceListener
	}
}
