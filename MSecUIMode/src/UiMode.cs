/*
 * Runs a single-instance Windows Forms dialog that switches the configuration interface between
 * IIS mode (0) and Local mode (1), edits the IIS website, virtual directory and authorization
 * lists, and shows the tracing options. On load it reads two separate RegistryValues objects and
 * two TracingOptions objects, so that edits can be compared with the stored state. It also
 * connects by remoting to a configuration service that holds the stored mode, and lists the IIS
 * websites in the combo box. The combo box pairs each item with a site number at the same index in
 * its Tag list. Apply validates the input, checks the required web.config files and virtual
 * directories, then hands the current and old values to the Result dialog. Most control events
 * only rewrite the derived URLs and enable Apply; OK relies on Apply staying enabled when it stops
 * early.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using SelraNix.ML.CS;
using System.DirectoryServices;
using System.Web;

using System.Security.AccessControl;

namespace MSecUIMode
{
	/// <summary>
	/// Dialog for choosing the configuration user interface mode and the tracing options.
	/// </summary>
	public class UiMode : System.Windows.Forms.Form
	{
		/// <summary>
		/// Category passed to Trace.WriteLine when Apply has to fall back while resolving the
		/// website number.
		/// </summary>
		private const string TRACECATEGORY = "SwitchBoard";
		private System.Windows.Forms.Label LBL_NewModeDescription;
		private System.Windows.Forms.RadioButton RB_Local;
		private System.Windows.Forms.RadioButton RB_IIS;
		private System.Windows.Forms.TextBox TXB_IisAddress;
		private System.Windows.Forms.Label LBL_IisAddressDescription;
		private System.Windows.Forms.Button BTN_Permissions;
		private System.Windows.Forms.Button BTN_Cancel;
		private System.Windows.Forms.Button BTN_OK;
		/// <summary>
		/// Values being edited; Apply writes the validated inputs into this object before handing
		/// it, with OldRegValues, to the Result dialog.
		/// </summary>
		private RegistryValues RegValues;
		/// <summary>
		/// Separate object read at load and re-read after each Apply, so it holds the stored state
		/// for comparison and for the virtual directory existence checks.
		/// </summary>
		private RegistryValues OldRegValues;
		/// <summary>
		/// Proxy to the remote configuration service, created in UiMode_Load; UIMode and
		/// isUIFieldPresent read the general rule through it.
		/// </summary>
		internal ConfigurationService m_cs;
		internal System.Windows.Forms.Button BTN_Apply;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label LBL_WebsiteNameTitle;
		private System.Windows.Forms.Label LBL_VirtualDirTitle;
		private System.Windows.Forms.GroupBox GB_UIAccess;
		private System.Windows.Forms.GroupBox GB_IISConfig;
		private System.Windows.Forms.ComboBox CMB_Sites;
		private System.Windows.Forms.TextBox TXB_VirtualDirAlias;
		private System.Windows.Forms.TextBox TXB_IisQuarAddress;
		private System.Windows.Forms.Label LBL_IisQuarAddressDescription;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
        private ListViewEx LV_Tracing;
		/// <summary>
		/// Tracing options bound to LV_Tracing; oldTracingOptions is read separately so CompareTo
		/// can detect changes.
		/// </summary>
		private TracingOptions tracingOptions;
		private TracingOptions oldTracingOptions;
		/// <summary>
		/// RSS address kept in step with TXB_RssVirtualDir by replacing its last path segment;
		/// Apply builds IISRSSAddress from the combo text instead.
		/// </summary>
		private string RssIIsAddress;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ImageList TracingImages;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox TXB_RssVirtualDir;
		private System.Windows.Forms.Label LBL_RssVirtualDirTitle;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Win32 window calls Main uses to bring an already running instance to the front.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string className, string windowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool OpenIcon(IntPtr hwnd);

		/// <summary>
		/// Process users detected
		/// </summary>
		private Hashtable users = new Hashtable(2);

		/// <summary>
		/// The constructor only builds the controls; registry, service and site data are loaded in
		/// UiMode_Load.
		/// </summary>
		public UiMode()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated Code
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UiMode));
            this.LBL_NewModeDescription = new System.Windows.Forms.Label();
            this.RB_Local = new System.Windows.Forms.RadioButton();
            this.RB_IIS = new System.Windows.Forms.RadioButton();
            this.TXB_IisAddress = new System.Windows.Forms.TextBox();
            this.LBL_IisAddressDescription = new System.Windows.Forms.Label();
            this.BTN_Permissions = new System.Windows.Forms.Button();
            this.BTN_Cancel = new System.Windows.Forms.Button();
            this.BTN_OK = new System.Windows.Forms.Button();
            this.BTN_Apply = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.GB_UIAccess = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.GB_IISConfig = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.TXB_RssVirtualDir = new System.Windows.Forms.TextBox();
            this.LBL_RssVirtualDirTitle = new System.Windows.Forms.Label();
            this.TXB_IisQuarAddress = new System.Windows.Forms.TextBox();
            this.LBL_IisQuarAddressDescription = new System.Windows.Forms.Label();
            this.CMB_Sites = new System.Windows.Forms.ComboBox();
            this.TXB_VirtualDirAlias = new System.Windows.Forms.TextBox();
            this.LBL_WebsiteNameTitle = new System.Windows.Forms.Label();
            this.LBL_VirtualDirTitle = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.LV_Tracing = new MSecUIMode.ListViewEx();
            this.TracingImages = new System.Windows.Forms.ImageList(this.components);
            this.GB_UIAccess.SuspendLayout();
            this.GB_IISConfig.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LBL_NewModeDescription
            // 
            this.LBL_NewModeDescription.Location = new System.Drawing.Point(12, 24);
            this.LBL_NewModeDescription.Name = "LBL_NewModeDescription";
            this.LBL_NewModeDescription.Size = new System.Drawing.Size(386, 30);
            this.LBL_NewModeDescription.TabIndex = 35;
            this.LBL_NewModeDescription.Text = "Select the user interface mode you want to use to configure and manage LANDETRO MailSe" +
                "curity";
            // 
            // RB_Local
            // 
            this.RB_Local.Location = new System.Drawing.Point(12, 60);
            this.RB_Local.Name = "RB_Local";
            this.RB_Local.Size = new System.Drawing.Size(386, 16);
            this.RB_Local.TabIndex = 2;
            this.RB_Local.TabStop = true;
            this.RB_Local.Text = "Local mode";
            this.RB_Local.CheckedChanged += new System.EventHandler(this.RB_Local_CheckedChanged);
            // 
            // RB_IIS
            // 
            this.RB_IIS.Location = new System.Drawing.Point(12, 118);
            this.RB_IIS.Name = "RB_IIS";
            this.RB_IIS.Size = new System.Drawing.Size(368, 16);
            this.RB_IIS.TabIndex = 3;
            this.RB_IIS.Text = "IIS mode";
            this.RB_IIS.CheckedChanged += new System.EventHandler(this.RB_IIS_CheckedChanged);
            // 
            // TXB_IisAddress
            // 
            this.TXB_IisAddress.Location = new System.Drawing.Point(16, 114);
            this.TXB_IisAddress.Name = "TXB_IisAddress";
            this.TXB_IisAddress.ReadOnly = true;
            this.TXB_IisAddress.Size = new System.Drawing.Size(380, 20);
            this.TXB_IisAddress.TabIndex = 7;
            this.TXB_IisAddress.Text = "http://";
            this.TXB_IisAddress.TextChanged += new System.EventHandler(this.TXB_IisAddress_TextChanged);
            // 
            // LBL_IisAddressDescription
            // 
            this.LBL_IisAddressDescription.AutoSize = true;
            this.LBL_IisAddressDescription.Location = new System.Drawing.Point(12, 98);
            this.LBL_IisAddressDescription.Name = "LBL_IisAddressDescription";
            this.LBL_IisAddressDescription.Size = new System.Drawing.Size(146, 16);
            this.LBL_IisAddressDescription.TabIndex = 22;
            this.LBL_IisAddressDescription.Text = "IIS mode configuration URL:";
            // 
            // BTN_Permissions
            // 
            this.BTN_Permissions.Location = new System.Drawing.Point(296, 46);
            this.BTN_Permissions.Name = "BTN_Permissions";
            this.BTN_Permissions.Size = new System.Drawing.Size(100, 23);
            this.BTN_Permissions.TabIndex = 6;
            this.BTN_Permissions.Text = "&Security...";
            this.BTN_Permissions.Click += new System.EventHandler(this.BTN_Permissions_Click);
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Location = new System.Drawing.Point(220, 462);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new System.Drawing.Size(100, 23);
            this.BTN_Cancel.TabIndex = 9;
            this.BTN_Cancel.Text = "&Cancel";
            this.BTN_Cancel.Click += new System.EventHandler(this.BTN_Cancel_Click);
            // 
            // BTN_OK
            // 
            this.BTN_OK.Location = new System.Drawing.Point(114, 462);
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.Size = new System.Drawing.Size(100, 23);
            this.BTN_OK.TabIndex = 8;
            this.BTN_OK.Text = "&OK";
            this.BTN_OK.Click += new System.EventHandler(this.BTN_OK_Click);
            // 
            // BTN_Apply
            // 
            this.BTN_Apply.Enabled = false;
            this.BTN_Apply.Location = new System.Drawing.Point(326, 462);
            this.BTN_Apply.Name = "BTN_Apply";
            this.BTN_Apply.Size = new System.Drawing.Size(100, 23);
            this.BTN_Apply.TabIndex = 10;
            this.BTN_Apply.Text = "&Apply";
            this.BTN_Apply.Click += new System.EventHandler(this.BTN_Apply_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(452, 44);
            this.pictureBox1.TabIndex = 41;
            this.pictureBox1.TabStop = false;
            // 
            // GB_UIAccess
            // 
            this.GB_UIAccess.Controls.Add(this.label2);
            this.GB_UIAccess.Controls.Add(this.label1);
            this.GB_UIAccess.Controls.Add(this.LBL_NewModeDescription);
            this.GB_UIAccess.Controls.Add(this.RB_IIS);
            this.GB_UIAccess.Controls.Add(this.RB_Local);
            this.GB_UIAccess.Location = new System.Drawing.Point(4, 8);
            this.GB_UIAccess.Name = "GB_UIAccess";
            this.GB_UIAccess.Size = new System.Drawing.Size(404, 176);
            this.GB_UIAccess.TabIndex = 42;
            this.GB_UIAccess.TabStop = false;
            this.GB_UIAccess.Text = " Configuration user interface mode";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(40, 140);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(356, 32);
            this.label2.TabIndex = 41;
            this.label2.Text = "Configure and manage LANDETRO MailSecurity remotely.";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 82);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(358, 28);
            this.label1.TabIndex = 40;
            this.label1.Text = "Configure and manage LANDETRO MailSecurity from this machine only.";
            // 
            // GB_IISConfig
            // 
            this.GB_IISConfig.Controls.Add(this.button1);
            this.GB_IISConfig.Controls.Add(this.TXB_RssVirtualDir);
            this.GB_IISConfig.Controls.Add(this.LBL_RssVirtualDirTitle);
            this.GB_IISConfig.Controls.Add(this.TXB_IisQuarAddress);
            this.GB_IISConfig.Controls.Add(this.LBL_IisQuarAddressDescription);
            this.GB_IISConfig.Controls.Add(this.CMB_Sites);
            this.GB_IISConfig.Controls.Add(this.TXB_VirtualDirAlias);
            this.GB_IISConfig.Controls.Add(this.LBL_WebsiteNameTitle);
            this.GB_IISConfig.Controls.Add(this.LBL_VirtualDirTitle);
            this.GB_IISConfig.Controls.Add(this.TXB_IisAddress);
            this.GB_IISConfig.Controls.Add(this.LBL_IisAddressDescription);
            this.GB_IISConfig.Controls.Add(this.BTN_Permissions);
            this.GB_IISConfig.Location = new System.Drawing.Point(4, 192);
            this.GB_IISConfig.Name = "GB_IISConfig";
            this.GB_IISConfig.Size = new System.Drawing.Size(404, 188);
            this.GB_IISConfig.TabIndex = 43;
            this.GB_IISConfig.TabStop = false;
            this.GB_IISConfig.Text = " IIS user interface mode options";
            this.GB_IISConfig.Enter += new System.EventHandler(this.GB_IISConfig_Enter);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(296, 72);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 23);
            this.button1.TabIndex = 30;
            this.button1.Text = "S&ecurity...";
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // TXB_RssVirtualDir
            // 
            this.TXB_RssVirtualDir.Location = new System.Drawing.Point(130, 72);
            this.TXB_RssVirtualDir.MaxLength = 90;
            this.TXB_RssVirtualDir.Name = "TXB_RssVirtualDir";
            this.TXB_RssVirtualDir.Size = new System.Drawing.Size(160, 20);
            this.TXB_RssVirtualDir.TabIndex = 28;
            this.TXB_RssVirtualDir.Text = "MailSecurity";
            this.TXB_RssVirtualDir.TextChanged += new System.EventHandler(this.TXB_RssVirtualDir_TextChanged);
            // 
            // LBL_RssVirtualDirTitle
            // 
            this.LBL_RssVirtualDirTitle.AutoSize = true;
            this.LBL_RssVirtualDirTitle.Location = new System.Drawing.Point(12, 74);
            this.LBL_RssVirtualDirTitle.Name = "LBL_RssVirtualDirTitle";
            this.LBL_RssVirtualDirTitle.Size = new System.Drawing.Size(115, 16);
            this.LBL_RssVirtualDirTitle.TabIndex = 29;
            this.LBL_RssVirtualDirTitle.Text = "RSS Virtual directory :";
            // 
            // TXB_IisQuarAddress
            // 
            this.TXB_IisQuarAddress.Location = new System.Drawing.Point(16, 158);
            this.TXB_IisQuarAddress.Name = "TXB_IisQuarAddress";
            this.TXB_IisQuarAddress.ReadOnly = true;
            this.TXB_IisQuarAddress.Size = new System.Drawing.Size(381, 20);
            this.TXB_IisQuarAddress.TabIndex = 26;
            this.TXB_IisQuarAddress.Text = "http://";
            // 
            // LBL_IisQuarAddressDescription
            // 
            this.LBL_IisQuarAddressDescription.AutoSize = true;
            this.LBL_IisQuarAddressDescription.Location = new System.Drawing.Point(12, 142);
            this.LBL_IisQuarAddressDescription.Name = "LBL_IisQuarAddressDescription";
            this.LBL_IisQuarAddressDescription.Size = new System.Drawing.Size(135, 16);
            this.LBL_IisQuarAddressDescription.TabIndex = 27;
            this.LBL_IisQuarAddressDescription.Text = "IIS mode quarantine URL:";
            // 
            // CMB_Sites
            // 
            this.CMB_Sites.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CMB_Sites.Location = new System.Drawing.Point(130, 22);
            this.CMB_Sites.MaxDropDownItems = 50;
            this.CMB_Sites.Name = "CMB_Sites";
            this.CMB_Sites.Size = new System.Drawing.Size(268, 21);
            this.CMB_Sites.TabIndex = 4;
            this.CMB_Sites.SelectedIndexChanged += new System.EventHandler(this.CMB_Sites_SelectedIndexChanged);
            // 
            // TXB_VirtualDirAlias
            // 
            this.TXB_VirtualDirAlias.Location = new System.Drawing.Point(130, 48);
            this.TXB_VirtualDirAlias.MaxLength = 90;
            this.TXB_VirtualDirAlias.Name = "TXB_VirtualDirAlias";
            this.TXB_VirtualDirAlias.Size = new System.Drawing.Size(160, 20);
            this.TXB_VirtualDirAlias.TabIndex = 5;
            this.TXB_VirtualDirAlias.Text = "MailSecurity";
            this.TXB_VirtualDirAlias.TextChanged += new System.EventHandler(this.TXB_VirtualDirAlias_TextChanged);
            // 
            // LBL_WebsiteNameTitle
            // 
            this.LBL_WebsiteNameTitle.AutoSize = true;
            this.LBL_WebsiteNameTitle.Location = new System.Drawing.Point(12, 24);
            this.LBL_WebsiteNameTitle.Name = "LBL_WebsiteNameTitle";
            this.LBL_WebsiteNameTitle.Size = new System.Drawing.Size(83, 16);
            this.LBL_WebsiteNameTitle.TabIndex = 25;
            this.LBL_WebsiteNameTitle.Text = "Website name :";
            // 
            // LBL_VirtualDirTitle
            // 
            this.LBL_VirtualDirTitle.AutoSize = true;
            this.LBL_VirtualDirTitle.Location = new System.Drawing.Point(12, 50);
            this.LBL_VirtualDirTitle.Name = "LBL_VirtualDirTitle";
            this.LBL_VirtualDirTitle.Size = new System.Drawing.Size(89, 16);
            this.LBL_VirtualDirTitle.TabIndex = 23;
            this.LBL_VirtualDirTitle.Text = "Virtual directory :";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(4, 44);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(422, 412);
            this.tabControl1.TabIndex = 44;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.GB_UIAccess);
            this.tabPage1.Controls.Add(this.GB_IISConfig);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(414, 386);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "User Interface Mode";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(414, 386);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Tracing";
            this.tabPage2.Click += new System.EventHandler(this.tabPage2_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.LV_Tracing);
            this.groupBox1.Location = new System.Drawing.Point(4, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 306);
            this.groupBox1.TabIndex = 39;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Tracing options";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(384, 68);
            this.label5.TabIndex = 38;
            this.label5.Text = "Configure the LANDETRO MailSecurity tracing options. Tracing is a means of creating log files " +
                "which are helpful for debugging purposes. Log files will be created in the DebugLogs folders " +
                "under the SelraNix, MailSecurity and WwwConf folders. You can enable and disable any " +
                "or all of the tracing options available below.";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 280);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 16);
            this.label4.TabIndex = 37;
            this.label4.Text = "Description:";
            this.label4.Visible = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(76, 280);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(316, 56);
            this.label3.TabIndex = 36;
            this.label3.Visible = false;
            // 
            // LV_Tracing
            // 
            this.LV_Tracing.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LV_Tracing.FullRowSelect = true;
            this.LV_Tracing.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.LV_Tracing.Location = new System.Drawing.Point(12, 99);
            this.LV_Tracing.Name = "LV_Tracing";
            this.LV_Tracing.Size = new System.Drawing.Size(380, 180);
            this.LV_Tracing.SmallImageList = this.TracingImages;
            this.LV_Tracing.TabIndex = 34;
            this.LV_Tracing.TabStop = false;
            this.LV_Tracing.View = System.Windows.Forms.View.Details;
            this.LV_Tracing.SelectedIndexChanged += new System.EventHandler(this.LV_Tracing_SelectedIndexChanged);
            // 
            // TracingImages
            // 
            this.TracingImages.ImageSize = new System.Drawing.Size(16, 16);
            this.TracingImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TracingImages.ImageStream")));
            this.TracingImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // UiMode
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(430, 489);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.BTN_Apply);
            this.Controls.Add(this.BTN_Cancel);
            this.Controls.Add(this.BTN_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UiMode";
            this.Text = "LANDETRO MailSecurity SwitchBoard";
            this.Load += new System.EventHandler(this.UiMode_Load);
            this.GB_UIAccess.ResumeLayout(false);
            this.GB_IISConfig.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			//make sure the mutex can only created and acquired once
			bool fNewInstance = false;
			// The Global\ prefix makes the named mutex visible across all sessions, so
			// fNewInstance is false whenever any session on the machine already created it.
			Mutex myMutex = new Mutex(false, "Global\\LANDETRO MailSecurity SwitchBoard", out fNewInstance);
			if (fNewInstance)
			{
				Application.Run(new UiMode());
			}
			else
			{
				//this instance is already running somewhere in this machine. 
				//Bring it up on top of the others.
                IntPtr hwnd = UiMode.FindWindow(null, "LANDETRO MailSecurity SwitchBoard");
                // FindWindow matches the window title set in InitializeComponent; a window in
                // another session is not found, which leads to the error message below.
                if (hwnd != IntPtr.Zero)
                {
                    // A minimized window is restored first, since SetForegroundWindow alone leaves
                    // it iconic.
                    if (IsIconic(hwnd))
                    {
                        OpenIcon(hwnd);
                    }
                    
                    SetForegroundWindow(hwnd);
                }
                else
                {
                    MessageBox.Show(
                        "This process is already running on this machine, probably in another session." +
                        " Only one instance of this tool per physical machine can be running at any given moment.",
                        "LANDETRO MailSecurity SwitchBoard",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
			}
			// Keeps the mutex object alive until Application.Run returns, so the named mutex is
			// not collected and released while the first instance is still running.
			GC.KeepAlive(myMutex);
		}

		private void ReadUsers(int uimode)
		{
			// Reads three allow/deny lists from the web.config files in the folder from RegValues;
			// the final true selects the RSS configuration.
			ArrayList configUsers = UsersAndGroups.ReadCurrentUsers(@"//configuration/system.web/authorization", RegValues.SelraNixFolder, uimode, false);
			ArrayList quarUsers = UsersAndGroups.ReadCurrentUsers(@"//configuration/location/system.web/authorization", RegValues.SelraNixFolder, uimode, false);
            ArrayList rssUsers = UsersAndGroups.ReadCurrentUsers(@"//configuration/system.web/authorization", RegValues.SelraNixFolder, uimode, true);

			// Hashtable.Add throws on a duplicate key, so this method can run only once per form;
			// UiMode_Load is its only caller here.
			users.Add("configUsers", configUsers);
			users.Add("quarUsers", quarUsers);
            users.Add("rssUsers", rssUsers);				
		}

		/// <summary>
		/// Returns information about how many allow and how many deny directives exist
		/// </summary>
		/// <param name="area">0 = Configuration, 1 = Interface</param>
		/// <returns></returns>
		private int[] GetAccessCount(int area)
		{
			// b[0] counts allow entries and b[1] deny entries; for example, three users with
			// Access true, true, false give {2, 1}.
			int[] b = new int[2];
			b[0] = 0;
			b[1] = 0;

			ArrayList list = new ArrayList();

			// Any area other than 0 or 1 keeps the empty list, so the result is {0, 0}.
			switch (area)
			{
				case 0:
					list = (ArrayList)users["configUsers"];
					break;
				case 1:
					list = (ArrayList)users["quarUsers"];
					break;
			}
			foreach (UserObject user in list)
			{
				if (user.Access)
					b[0]++;
				else
					b[1]++;
			}
			return b;
		}
        
		/// <summary>
		/// Show UI options according to current configuration
		/// </summary>
		private void SetUI(int uimode)
		{
			// Setting Checked raises the radio button CheckedChanged handlers, which may enable
			// Apply; UiMode_Load disables Apply again after calling this.
			if (uimode == 0)
			{
				//IIS & browser
				RB_IIS.Checked = true;

				BTN_Permissions.Enabled	= true;
				LBL_IisAddressDescription.Enabled = true;
				LBL_IisQuarAddressDescription.Enabled = true;
				LBL_VirtualDirTitle.Enabled = true;
				TXB_IisAddress.Enabled = true;
				TXB_IisQuarAddress.Enabled = true;
                TXB_VirtualDirAlias.Enabled = true;
			} 
			else if (uimode == 1)
			{
				//Local
				RB_Local.Checked = true;

				// Mode 1 greys out the IIS URL, virtual directory and permission controls; any
				// other value changes nothing.
				BTN_Permissions.Enabled	= false;
				LBL_IisAddressDescription.Enabled = false;
				LBL_IisQuarAddressDescription.Enabled = false;
				LBL_VirtualDirTitle.Enabled = false;
				TXB_IisAddress.Enabled = false;
				TXB_IisQuarAddress.Enabled = false;
                TXB_VirtualDirAlias.Enabled = false;
			}
		}

		/// <summary>
		/// Make sure the Web.config files exist
		/// </summary>
		/// <returns></returns>
		private bool isWebConfigPresent()
		{
			if (File.Exists(RegValues.SelraNixFolder + @"WwwConf\web.config"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Checks for the IIS-mode copy of web.config in the WwwConf folder.
		/// </summary>
		private bool isWebConfigIIsPresent()
		{
			if (File.Exists(RegValues.SelraNixFolder + @"WwwConf\web.config.iis"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Checks for the Local-mode copy of web.config in the WwwConf folder.
		/// </summary>
		private bool isWebConfigLocalPresent()
		{
			if (File.Exists(RegValues.SelraNixFolder + @"WwwConf\web.config.cassini"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool isUIFieldPresent()
		{
			try
			{
				// Returns true only if the remote read succeeds and UIMODE converts to an int; any
				// exception, including a failed service connection, gives false.
				IRule myConfigToEdit = m_cs.Read("Rule://general/<General>");
                int UIField = Convert.ToInt32(myConfigToEdit.GetValue("UIMODE"));
                myConfigToEdit.Close();
                return true;
            }
            catch (Exception)
			{
				return false;
			}
		}
	
		#region Form events
		private void UiMode_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A registry read failure ends the application before any other state is set up.
				RegValues = new RegistryValues();
			} 
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message, "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
			}

			try
			{
				// A second, independent RegistryValues object holds the state as loaded, for
				// comparison with the edited RegValues.
				OldRegValues = new RegistryValues();
			} 
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message, "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
			}


			// Columns are added at runtime before BindTo fills the rows.
			this.LV_Tracing.Columns.Add("Tracing", 225, HorizontalAlignment.Left);
			this.LV_Tracing.Columns.Add("Enabled", 55, HorizontalAlignment.Left);
			this.LV_Tracing.Columns.Add("Disabled", 55, HorizontalAlignment.Left);
			this.LV_Tracing.View = View.Details;

			tracingOptions = TracingOptions.GetTracingOptions(RegValues);
			tracingOptions.BindTo(LV_Tracing);
			oldTracingOptions = TracingOptions.GetTracingOptions(RegValues);

			//	Get configuration service.
			Type objType = typeof(ConfigurationService);
			// Activator.GetObject only builds a proxy; the first remote call, in isUIFieldPresent,
			// is where an unreachable service shows up.
			m_cs = (ConfigurationService) Activator.GetObject(objType, "tcp://localhost:8013/ConfigurationServices");
			
            int uimode = 0 ;
            if (isUIFieldPresent())
            {
                uimode = UIMode;
            }
            else
            {
                MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

			//verify all prerequisites
			if(uimode==0)
			{
				// In IIS mode (0) the Local-mode file must exist next to web.config, and in Local
				// mode (1) the IIS-mode file must; any other mode value skips this check.
				if (!this.isWebConfigPresent() || !this.isWebConfigLocalPresent())
				{
					MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Application.Exit();
					return;
				}
			}
			else if(uimode==1)
			{
				if (!this.isWebConfigPresent() || !this.isWebConfigIIsPresent())
				{
					MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Application.Exit();
					return;
				}
			}
			
			//read in the default config
			TXB_IisAddress.Text = RegValues.IISAddress; 
			RssIIsAddress = RegValues.IISRSSAddress;
			TXB_IisQuarAddress.Text = RegValues.IISAddress + "/quarantine";

			try 
			{
				//list all existent web sites on CMB_Sites;
				ArrayList existingWebSites = IIS.EnumWebSites();
				ArrayList sitePos=new ArrayList();

				// Each entry is read as [site number, name, address]; the item shows "name
				// (address)" and the number goes into sitePos at the same index.
				foreach(string[] arr in existingWebSites)
				{
					sitePos.Add(Int32.Parse(arr[0]));
					CMB_Sites.Items.Add(arr[1] + " (" + arr[2] + ")");
				}
				
				CMB_Sites.Tag = sitePos;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// No site numbers: none is selected, and Apply falls back to site 1.
				CMB_Sites.Tag = new ArrayList();
			}

            // Setting the alias first means its TextChanged handler and the site selection below
            // both build the URLs with the stored directory name.
            TXB_VirtualDirAlias.Text = RegValues.VirtualDirectory;
			TXB_RssVirtualDir.Text = RegValues.RssVirtualDirectory;
            //Select correct web site
			for(int i=0; i< ((ArrayList)CMB_Sites.Tag).Count; i++)
			{
				// Matches the stored site number and requires the item to contain IISAddress up to
				// its last "/"; for "host/App" that is "host". If several items match, the last
				// one stays selected.
				if(Convert.ToInt32(((ArrayList)CMB_Sites.Tag)[i]) == RegValues.WebSiteNumber &&
					CMB_Sites.Items[i].ToString().IndexOf(RegValues.IISAddress.Substring(0, RegValues.IISAddress.LastIndexOf("/")))>-1)
				{
					// Changing SelectedIndex runs CMB_Sites_SelectedIndexChanged, which rebuilds
					// both URLs from the item's parenthesised text.
					CMB_Sites.SelectedIndex = i;
				}
			}

			// The user lists are read for the stored mode, not for the radio button the user picks
			// later.
			ReadUsers(uimode);
			SetUI(uimode);
			BTN_Apply.Enabled = false;
			return;
		}

		private void RB_Local_CheckedChanged(object sender, System.EventArgs e)
		{
			// Every control enabled here follows the inverse of the Local button, so IIS fields
			// are usable only while IIS is chosen.
			LBL_VirtualDirTitle.Enabled = !RB_Local.Checked;
            TXB_VirtualDirAlias.Enabled = !RB_Local.Checked;
            TXB_IisAddress.Enabled = !RB_Local.Checked;
            TXB_IisQuarAddress.Enabled = !RB_Local.Checked;
            LBL_IisAddressDescription.Enabled = !RB_Local.Checked;
            LBL_IisQuarAddressDescription.Enabled = !RB_Local.Checked;

			BTN_Permissions.Enabled	= !RB_Local.Checked;
			// Apply is enabled only when the stored mode is IIS (0), because only then does
			// toggling toward Local mean a change; RB_IIS_CheckedChanged covers the other
			// direction.
			if (UIMode == 0)
			{
				BTN_Apply.Enabled = true;
			}
		}

		private void BTN_Cancel_Click(object sender, System.EventArgs e)
		{	
			Application.Exit();
			return;
		}

		private void BTN_Apply_Click(object sender, System.EventArgs e)
		{
            // Both virtual directories live on the same website, so equal names are rejected
            // before anything is written.
            if (TXB_VirtualDirAlias.Text == TXB_RssVirtualDir.Text)
            {
                MessageBox.Show("Virtual directories cannot be named the same. Please change the virtual directory names and try again.",
                    "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A name equal to its URL-encoded form contains no characters that need encoding; with
            // length 1 to 90 it matches the text box MaxLength of 90.
            if (HttpUtility.UrlEncode(TXB_VirtualDirAlias.Text) == TXB_VirtualDirAlias.Text &&
                TXB_VirtualDirAlias.Text.Length > 0 &&
                TXB_VirtualDirAlias.Text.Length < 91)
            {
                // RegValues is updated here even if a later check returns before the Result
                // dialog.
                RegValues.VirtualDirectory = TXB_VirtualDirAlias.Text;
            }
            else
            {
                MessageBox.Show("Invalid virtual directory. Please change virtual directory name and try again.",
                    "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
            }

            if (HttpUtility.UrlEncode(TXB_RssVirtualDir.Text) == TXB_RssVirtualDir.Text &&
                TXB_RssVirtualDir.Text.Length > 0 &&
                TXB_RssVirtualDir.Text.Length < 91)
            {
                RegValues.RssVirtualDirectory = TXB_RssVirtualDir.Text;
            }
            else
            {
                MessageBox.Show("Invalid virtual directory. Please change virtual directory name and try again.",
                    "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
            }
            
			// The files required depend on both the stored mode and the chosen button; switching
			// to the other mode needs that mode's web.config copy, staying needs only web.config.
			if(UIMode == 0)
			{
				if (RB_Local.Checked)
				{
					if (!isUIFieldPresent() || !isWebConfigPresent() || !isWebConfigLocalPresent())
					{
						MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Application.Exit();
						return;
					}
				}
				else if (RB_IIS.Checked)
				{
					if (!isUIFieldPresent() || !isWebConfigPresent())
					{
						MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Application.Exit();
						return;
					}
				}
			}
			else if(UIMode == 1)
			{
				if (RB_Local.Checked)
				{
					if (!isUIFieldPresent() || !isWebConfigPresent())
					{
						MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Application.Exit();
						return;
					}
				}
				else if (RB_IIS.Checked)
				{
					if (!isUIFieldPresent() || !isWebConfigPresent() || !isWebConfigIIsPresent())
					{
						MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Application.Exit();
						return;
					}
				}
			}

			// Runs for every mode value, including one outside 0 and 1 that skipped the checks
			// above.
			if(!isUIFieldPresent() || !isWebConfigPresent())
			{
				MessageBox.Show("Could not load configuration settings. Application will now exit", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
				return;
			}

			RegValues.IISAddress = TXB_IisAddress.Text;

			// Takes the text inside the last parentheses of the selected item, which the load step
			// built as arr[1] + " (" + arr[2] + ")". Example: "Site (x)" with RSS directory "R"
			// gives "x/R". With no site selected the address stays as it is.
			if(CMB_Sites.Text.LastIndexOf(")") > CMB_Sites.Text.LastIndexOf("("))
			{
				RegValues.IISRSSAddress = CMB_Sites.Text.Substring(CMB_Sites.Text.LastIndexOf("(") + 1, 
				CMB_Sites.Text.LastIndexOf(")") - CMB_Sites.Text.LastIndexOf("(") - 1) + 
				"/" + TXB_RssVirtualDir.Text;
			}

			try
			{
				// The Tag list holds site numbers at the same index as the items, so the selected
				// index picks the number directly.
				RegValues.WebSiteNumber = Convert.ToInt32(((ArrayList)CMB_Sites.Tag)[CMB_Sites.SelectedIndex]);
			}
			catch(Exception err)
			{
				Trace.WriteLine("error: " + err.Message + " Selected Index=" + CMB_Sites.SelectedIndex + " Tag Count=" + ((ArrayList)CMB_Sites.Tag).Count.ToString(), TRACECATEGORY);
				try
				{
					// Fallbacks in order: the item found by its text, then the first listed site,
					// then site 1 when the list is empty.
					RegValues.WebSiteNumber = Convert.ToInt32(((ArrayList)CMB_Sites.Tag)[CMB_Sites.FindString(CMB_Sites.Text)]);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("error: " + ex.Message, TRACECATEGORY);
					try
					{
						RegValues.WebSiteNumber = Convert.ToInt32(((ArrayList)CMB_Sites.Tag)[0]);
					}
					catch(Exception lastErr)
					{
						Trace.WriteLine("error: "+lastErr.Message, TRACECATEGORY);
						RegValues.WebSiteNumber = 1;
					}
				}
			}

			// Both the main and the RSS directory are checked; either one already existing stops
			// Apply with Apply still enabled.
			if (IIS.VirtualDirExists(RegValues.WebSiteNumber, RegValues.VirtualDirectory, OldRegValues.VirtualDirectory, OldRegValues.WebSiteNumber))
			{
				MessageBox.Show("The virtual directory selected already exists", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
			    return;
			}

			if (IIS.VirtualDirExists(RegValues.WebSiteNumber, RegValues.RssVirtualDirectory, OldRegValues.RssVirtualDirectory, OldRegValues.WebSiteNumber))
			{
				MessageBox.Show("The virtual directory selected already exists", "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			if(RB_Local.Checked)
			{
				// The Result dialog gets 1 for Local and 0 for IIS, matching the numbering used by
				// SetUI and UIMode.
				using(Result f = new Result(1, RegValues, OldRegValues, users, tracingOptions, oldTracingOptions))
				{
					f.ShowDialog(this);
				}
			}
			else
			{
				using(Result f = new Result(0, RegValues, OldRegValues, users, tracingOptions, oldTracingOptions))
				{
					f.ShowDialog(this);
				}
			}

			//refresh settings windows
			this.SetUI(UIMode);
            OldRegValues = new RegistryValues();
			// Taken from RegValues, so the baseline matches the values just applied.
			oldTracingOptions = TracingOptions.GetTracingOptions(RegValues);

			BTN_Apply.Enabled = false;
		}

		private void BTN_Permissions_Click(object sender, System.EventArgs e)
		{
			DialogResult res;

            // The dialog receives users by ref and may change its lists; OK enables Apply so those
            // changes get written.
            using (UsersAndGroups f = new UsersAndGroups(RegValues, ref users))
			{
                try
                {
                    res = f.ShowDialog(this);
                    if (res == DialogResult.OK)
                        BTN_Apply.Enabled = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
			}
		}
		#endregion
		private void BTN_OK_Click(object sender, System.EventArgs e)
		{
			// Apply leaves itself enabled when it stopped on a validation message; the changes are
			// still pending then, and the application stays open.
			if(BTN_Apply.Enabled)
			{
				BTN_Apply_Click(null, null);
				if(BTN_Apply.Enabled)
					return;
			}
			Application.Exit();
			return;
		}

		#region Get user id
		/// <summary>
		/// Makes a remote call on every access; any failure, including a missing UIMODE value,
		/// returns 0, which is IIS mode.
		/// </summary>
		internal int UIMode
		{
			get
			{
				int ui = 0;
                try
                {
                    IRule UILevel = m_cs.Read("Rule://general/<General>");
                    ui = Convert.ToInt32(UILevel.GetValue("UIMODE"));
                    UILevel.Close();
                }
                catch (Exception)
                {
                    //Do nothing. this means this is the first time a user connects to the system
                }
                return ui;
			}
		}
		#endregion

		private void RB_IIS_CheckedChanged(object sender, System.EventArgs e)
		{
			// Picking IIS enables Apply only when the stored mode is Local (1).
			if (UIMode == 1)
			{
				BTN_Apply.Enabled = true;
			}
		}

		private void TXB_IisAddress_TextChanged(object sender, System.EventArgs e)
		{
			// Any address change, including those made by the other handlers, enables Apply.
			if (!BTN_Apply.Enabled)
			{
				BTN_Apply.Enabled = true;
			}
		}

		private void TXB_VirtualDirAlias_TextChanged(object sender, System.EventArgs e)
		{
			//remove any "/" from the text box
			if (TXB_VirtualDirAlias.Text.IndexOf("/") > -1)
			{
				// Assigning Text raises this handler again with the cleaned text, which then
				// updates the URLs, so this call returns at once.
				TXB_VirtualDirAlias.Text = TXB_VirtualDirAlias.Text.Replace("/", "");
				return;
			}

			// Replaces the last path segment; for example, "host/App" with the alias "New" becomes
			// "host/New".
			TXB_IisAddress.Text = TXB_IisAddress.Text.Remove(TXB_IisAddress.Text.LastIndexOf("/"), 
				TXB_IisAddress.Text.Length - TXB_IisAddress.Text.LastIndexOf("/"));
			TXB_IisAddress.Text += "/" + TXB_VirtualDirAlias.Text;

			// First removes the 11-character "/quarantine" suffix, then the old alias segment; for
			// example, "host/App/quarantine" becomes "host", then "host/New/quarantine".
			TXB_IisQuarAddress.Text = TXB_IisQuarAddress.Text.Remove(TXB_IisQuarAddress.Text.LastIndexOf("/"), 11);
			TXB_IisQuarAddress.Text = TXB_IisQuarAddress.Text.Remove(TXB_IisQuarAddress.Text.LastIndexOf("/"), 
				TXB_IisQuarAddress.Text.Length - TXB_IisQuarAddress.Text.LastIndexOf("/"));
			TXB_IisQuarAddress.Text += "/" + TXB_VirtualDirAlias.Text + "/quarantine";
		}

		private void CMB_Sites_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Takes the text between the last "(" and ")" of the item, the address part of "name
			// (address)", and adds the alias; for example, "Site (x)" with alias "App" gives
			// "x/App".
			TXB_IisAddress.Text = CMB_Sites.Text.Substring(CMB_Sites.Text.LastIndexOf("(") + 1, 
															CMB_Sites.Text.LastIndexOf(")") - CMB_Sites.Text.LastIndexOf("(") - 1) + 
															"/" + TXB_VirtualDirAlias.Text;

			TXB_IisQuarAddress.Text = CMB_Sites.Text.Substring(CMB_Sites.Text.LastIndexOf("(") + 1, 
															CMB_Sites.Text.LastIndexOf(")") - CMB_Sites.Text.LastIndexOf("(") - 1) + 
															"/" + TXB_VirtualDirAlias.Text + "/quarantine";
		}

		private void tabPage2_Click(object sender, EventArgs e)
		{

		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Saves only when the edited options differ from the baseline read at load or after
			// Apply.
			if(tracingOptions.CompareTo(oldTracingOptions) != 0)
			{
				tracingOptions.Save();
			}
		}

		private void LV_Tracing_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(LV_Tracing.SelectedItems.Count > 0)
			{
				// The item's Tag holds its description; label3 is created hidden, so this text is
				// not shown.
				this.label3.Text = LV_Tracing.SelectedItems[0].Tag.ToString();
			}
			else
			{
				this.label3.Text = "";
			}
		}

		private void GB_IISConfig_Enter(object sender, EventArgs e)
		{
		}

		private void TXB_RssVirtualDir_TextChanged(object sender, EventArgs e)
		{
			//remove any "/" from the text box
			if (TXB_RssVirtualDir.Text.IndexOf("/") > -1)
			{
				// As with the main alias, the assignment re-enters this handler, which then does
				// the update.
				TXB_RssVirtualDir.Text = TXB_RssVirtualDir.Text.Replace("/", "");
				return;
			}

			// Replaces the last path segment of the stored RSS address with the new directory
			// name.
			RssIIsAddress = RssIIsAddress.Remove(RssIIsAddress.LastIndexOf("/"), 
				RssIIsAddress.Length - RssIIsAddress.LastIndexOf("/"));
			RssIIsAddress += "/" + TXB_RssVirtualDir.Text;

            BTN_Apply.Enabled = true;
		}

		private void button1_Click_1(object sender, EventArgs e)
		{
			DialogResult res;

            // Same flow as BTN_Permissions_Click, but for the RSS authorization list in users.
            using (UsersAndGroupsRss f = new UsersAndGroupsRss(RegValues, ref users))
			{
                try
                {
                    res = f.ShowDialog(this);
                    if (res == DialogResult.OK)
                        BTN_Apply.Enabled = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "LANDETRO MailSecurity SwitchBoard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
			}
		}
	}
}
