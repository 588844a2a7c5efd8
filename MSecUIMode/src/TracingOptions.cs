using System;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using Microsoft.Win32;

namespace MSecUIMode
{
	/// <summary>
	/// Class holding a collection of tracingitems using other classes found in this namespace.
	/// </summary>
	public class TracingOptions : IComparable
    {
        private ArrayList _tracingItems = new ArrayList();

        public TracingOptions()
        {
        }

        /// <summary>
        /// Items backed by a config file are added only when that file exists, so the list can
        /// differ between installations. The scan engine item is always added, and its constructor
        /// reads the registry at once.
        /// </summary>
        public static TracingOptions GetTracingOptions(RegistryValues RegValues)
        {
            TracingOptions tracingOptions = new TracingOptions();

            #region SelraNix components

            if (File.Exists(RegValues.SelraNixFolder + @"SelraNix.Autoupdater.service.exe.config"))
                tracingOptions._tracingItems.Add(
                    new TracingItem(new TracingValue[]{new TracingValue(RegValues.SelraNixFolder + @"SelraNix.Autoupdater.service.exe.config", TracingTypes.XmlTraceListener)}, 
                        "LANDETRO SelraNix AutoUpdater",
                                    "Debug logging from the LANDETRO SelraNix AutoUpdater service"));

            if(File.Exists(RegValues.SelraNixFolder + @"MiddleLayer\SelraNix.ML.SVC.Attendant.exe.config"))
                tracingOptions._tracingItems.Add(
                    new TracingItem(new TracingValue[]{new TracingValue(RegValues.SelraNixFolder + @"MiddleLayer\SelraNix.ML.SVC.Attendant.exe.config", TracingTypes.XmlTraceListener)}, 
                        "LANDETRO SelraNix Attendant", 
                        "Debug logging from the LANDETRO SelraNix Attendant Service"));
            #endregion

            #region MailSecurity components

            tracingOptions._tracingItems.Add(
                new TracingItem(new TracingValue[]{
                                                     new TracingValue(ConfigurationSettings.AppSettings["MailSecurityRegistryKey"] + @"Config\", TracingTypes.RegistryKey),
                                                     new TracingValue(ConfigurationSettings.AppSettings["SelraNixRegistryKey"] + @"Config\", TracingTypes.RegistryKey)}, 
                                "LANDETRO MailSecurity Scan Engine"));

            if(File.Exists(RegValues.MailSecurityFolder + @"MiddleLayer\SelraNix.ML.SVC.Attendant.exe.config"))
                tracingOptions._tracingItems.Add(
                    new TracingItem(new TracingValue[]{ new TracingValue(RegValues.MailSecurityFolder + @"MiddleLayer\SelraNix.ML.SVC.Attendant.exe.config", TracingTypes.XmlTraceListener)}, 
                        "LANDETRO MailSecurity Attendant", 
                        "Debug logging from the LANDETRO MailSecurity Attendant service and any plugins running under it"));

            if(File.Exists(RegValues.SelraNixFolder + @"WwwConf\web.config"))
                tracingOptions._tracingItems.Add(
                       new TracingItem(new TracingValue[]{
                                                             new TracingValue(RegValues.SelraNixFolder + @"WwwConf\web.config", TracingTypes.XmlTraceListener),
                                                             new TracingValue(ConfigurationSettings.AppSettings["SelraNixRegistryKey"] + @"WwwConf\Config", TracingTypes.RegistryKey)}, 
                            "LANDETRO MailSecurity Configuration", 
                            "Debug logging from the ASP.NET configuration user interface"));

            if(File.Exists(RegValues.MailSecurityFolder + @"SwitchBoard.exe.config"))
                tracingOptions._tracingItems.Add(
                    new TracingItem(new TracingValue[]{ new TracingValue(RegValues.MailSecurityFolder + @"SwitchBoard.exe.config", TracingTypes.XmlTraceListener)}, 
                        "LANDETRO MailSecurity SwitchBoard", 
                        "Debug logging related to the LANDETRO MailSecurity SwitchBoard application"));
            
            #endregion
           
            return tracingOptions;
        }
			
        /// <summary>
        /// Bind the TracingOptions object to a ListViewEx control
        /// </summary>
        /// <param name="lv">The ListViewEx control</param>
        public void BindTo(ListViewEx lv)
        {
            foreach(TracingItem tracingItem in _tracingItems)
            {
                ListViewItem item = new ListViewItem();
                item.Text = tracingItem.DisplayName;
                item.Tag = tracingItem.Description;
                item.SubItems.Add(tracingItem.Enabled.ToString());
                if(tracingItem.Enabled)
                    item.ImageIndex = 0;
                else
                    item.ImageIndex = 1;
                // Item position in the list view must match the position in _tracingItems, because
                // the checkbox handlers use the row index to find the TracingItem.
                ListViewItem listViewItem = lv.Items.Add(item);

                // The checkboxes store the row index in their Tag, so rows must not be reordered
                // or removed after binding.
                tracingItem.AddCheckBoxes(ref lv, listViewItem.Index, tracingItem.Enabled);
            }

            // The click handlers read the options back from lv.Tag, so this must be set before any
            // checkbox can be clicked.
            lv.Tag = this;
        }

        /// <summary>
        /// Loop through all the TracingItems and initiate the saving.
        /// </summary>
        public void Save()
        {
            // Every item is written on save, changed or not, so each config file and registry key
            // is rewritten each time.
            foreach (TracingItem tracingItem in _tracingItems)
            {
                tracingItem.SetTracingSettings();
            }
        }

        /// <summary>
        /// Get or set the Tracingitems in collection 
        /// </summary>
        public ArrayList TracingItems
        {
            get
            {
                return _tracingItems;
            }
            set
            {
                _tracingItems = value;
            }
        }

        /// <summary>
        /// Used to compare a tracingoptions object to this TracingOptions object.
        /// </summary>
        /// <param name="obj">Object compared to this TracingOptions</param>
        /// <returns>Integer indicating if objects are equal</returns>
        public int CompareTo(object obj)
        {
            // Equal (0) only when every item in obj has a match here with the same display name
            // and state. Items only found in this instance are not checked, so the comparison is
            // one-way.
            if(obj.GetType() == typeof(TracingOptions))
            {
                TracingOptions newOptions = (TracingOptions)obj;
                foreach(TracingItem newItem in newOptions.TracingItems)
                {
                    bool itemExists = false;
                    foreach(TracingItem oldItem in _tracingItems)
                    {

                        if(oldItem.DisplayName==newItem.DisplayName)
                        {
                            if(oldItem.Enabled == newItem.Enabled)
                            {
                                itemExists = true;
                                break;
                            }
                        }
                    }
                    if(!itemExists)
                        return -1;
                }
                return 0;
            }
            return -1;
        }
    }

    /// <summary>
    /// Class holding the description of an item used for debug tracing
    /// </summary>
    public class TracingItem
    {
        private string _debuglocation;
        private bool _enabled;
        private TracingValue[] _tracingValue;
        private string _displayName;
        private string _description;


        public TracingItem()
        {
        }

        public TracingItem(bool enabled)
        {
            _enabled = enabled;
            // This constructor sets no values or display name; GetTracingSettings or
            // SetTracingSettings on such an item would throw on the null array.
            _description="";
        }

        public TracingItem(TracingValue[] tracingValue, string displayname)
        {
            _tracingValue = tracingValue;
            _displayName = displayname;
            // With no description given, the display name is used, so the Tag shown in the list
            // view is never null.
            _description=displayname;
            GetTracingSettings();
        }
        
        public TracingItem(TracingValue[] tracingValue, string displayname, string description)
        {
            _tracingValue = tracingValue;
            _displayName = displayname;
            _description = description;
            GetTracingSettings();
        }

        /// <summary>
        /// Get all the debuglogging settings this TracingItem holds.
        /// </summary>
        private void GetTracingSettings()
        {
            // With several values, each one overwrites _enabled in turn, so the last value in the
            // array decides what the item shows as its state.
            foreach(TracingValue traceValue in _tracingValue)
            {
                switch(traceValue.Type)
                {
                    case TracingTypes.XmlTraceListener:
                        GetXmlTracingSettings("//configuration/system.diagnostics/trace/listeners/add", traceValue.Source);
                        break;

                    case TracingTypes.RegistryKey:
                        GetRegTracingSettings(traceValue.Source);
                        break;
                }
            }
        }

        /// <summary>
        /// Loop through all the TracingValues this item holds and set the appropriate debug setting.
        /// </summary>
        internal void SetTracingSettings()
        {
            foreach(TracingValue traceValue in _tracingValue)
            {
                switch(traceValue.Type)
                {
                    case TracingTypes.XmlTraceListener:
                        SetXmlTracingSettings(Enabled, traceValue.Source);
                        break;

                    case TracingTypes.RegistryKey:
                        SetRegTracingSettings(Enabled, traceValue.Source);
                        break;
                }
            }
        }

        #region Methods for XML files

        /// <summary>
        /// This function reads the xml file and sets the appropriate values held by the object.
        /// </summary>
        /// <param name="xpath">The xpath to retrieve all tracefiles from the xml file</param>
        /// <param name="source">The location of the xml file</param>
        private void GetXmlTracingSettings(string xpath, string source)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlTextReader xmlReader = new XmlTextReader(source);

            // Do not resolve external resources
            xmlReader.XmlResolver =  null;
            try
            {
                xmlDocument.Load(xmlReader);
            }
            finally
            {
                xmlReader.Close();
            }
        
            XmlNodeList xmlNodeList = xmlDocument.SelectNodes(xpath);
            
            // Enabled means "at least one add element exists under the listeners node";
            // commented-out entries are not matched by the XPath, which is how a disabled file
            // reads as off.
            if (xmlNodeList.Count == 0)
            {
                _enabled = false;
            }
            else
            {
                _enabled = true;
                // The first listener's initializeData becomes the debug location; an add element
                // without that attribute makes this line throw.
                _debuglocation = xmlNodeList[0].Attributes["initializeData"].Value;

            }
        }
       

        /// <summary>
        /// Function to enable or disable debug logging in an xml file
        /// </summary>
        /// <param name="enabled">Indicates if the values should be enabled or disabled</param>
        /// <param name="source">The location of the xml file</param>
        private void SetXmlTracingSettings(bool enabled, string source)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlTextReader xmlReader = new XmlTextReader(source);

            // Do not resolve external resources
            xmlReader.XmlResolver =  null;
            // The reader is closed once the document is read, also when that fails, since the
            // file is saved over below.
            try
            {
                xmlDocument.Load(xmlReader);
            }
            finally
            {
                xmlReader.Close();
            }
            
            // The method assumes the file has a listeners node; if none exists, xmlNodeList[0] is
            // null and reading its children throws.
            XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//configuration/system.diagnostics/trace/listeners");          

            ArrayList childNodes = new ArrayList();
            // The child nodes are copied to a separate list first because the loop below removes
            // and appends children of the listeners node, and changing a live ChildNodes
            // collection while enumerating it would skip nodes or throw.
            foreach(XmlNode childNode in xmlNodeList[0].ChildNodes)
                childNodes.Add(childNode);
           
            foreach(XmlNode xmlNode in childNodes)
            {
                switch (xmlNode.NodeType) 
                {
                    case XmlNodeType.Element:
                        // Only elements whose markup begins with "<add" are commented out;
                        // "remove" and "clear" entries stay in place, so disabling leaves those
                        // untouched.
                        if(xmlNode.OuterXml.Trim().StartsWith("<add"))
                        {
                            if(!enabled)
                            {
                                // this is a node that shouldnt be there, therefor we remove it and 
                                // move it to a comment
                                XmlNode configXml = xmlDocument.CreateNode(XmlNodeType.Comment, "add", "");
                                configXml.Value = xmlNode.OuterXml;
                                xmlNodeList[0].RemoveChild(xmlNode);
                                // The commented-out element is appended at the end rather than put
                                // back in place, so each disable moves the listener entries to the
                                // end of the listeners node; the order of listeners in the file
                                // can change after a save.
                                xmlNodeList[0].AppendChild(configXml);
                                _enabled = false;
                            }
                        }
                        break;
                    case XmlNodeType.Comment:
                        // A comment counts as a disabled listener only if its text begins with
                        // "<add", so other comments in the listeners node are left alone.
                        if(xmlNode.Value.Trim().StartsWith("<add"))
                        {
                            if(enabled)
                            {
                                // The commented-out element is restored to its working state.
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.XmlResolver = null;
                                // The comment text must parse as a single well-formed element; if
                                // it does not, LoadXml throws and the file is not saved.
                                xmlDoc.LoadXml(xmlNode.Value.Trim());
                                XmlNode configXml = xmlDoc.ChildNodes[0];                                
                                xmlNodeList[0].RemoveChild(xmlNode);
                                // The element was parsed in another document, so it must be
                                // imported into this one before it can be appended.
                                xmlNodeList[0].AppendChild(xmlDocument.ImportNode(configXml, true));
                                _enabled = true;
                            }
                        }
                        break;
                }
            }
            xmlDocument.Save(source);
        }
        #endregion
        #region Methods for the Registry

        /// <summary>
        /// This function reads the registry and sets the appropriate values held by the object.
        /// </summary>
        /// <param name="registrykey">The registry key to read</param>
        private void GetRegTracingSettings(string registrykey)
        {
            _debuglocation = "Registry Key";
            // Values other than 0 or 1 leave _enabled unchanged. A missing value converts to 0 and
            // reads as off, but a missing key makes OpenSubKey return null and the call throws.
            switch (GetDwordRegistryEntry(registrykey, @"Debug"))
            {
                case 0:
                    _enabled = false;
                    break;
                case 1:
                    _enabled = true;
                    break;
            }
        }

        /// <summary>
        /// This function writes the debug setting to the registry.
        /// </summary>
        /// <param name="enabled">Indicates if debugging should be enabled or disabled</param>
        /// <param name="source">The registry key to write</param>
        private void SetRegTracingSettings(bool enabled, string source)
        {
            int debugSettings = 0;
            if(enabled)
                debugSettings = 1;
            // The value is written as 1 for on and 0 for off, the same two values
            // GetRegTracingSettings recognises.
            SetDwordRegistryEntry(source, @"Debug", debugSettings);
        }

        private int GetDwordRegistryEntry(string key, string rValue)
        {
            RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine;

            RegistryKey md = rKey.OpenSubKey(key);

            // Keys are always read under HKEY_LOCAL_MACHINE, so the paths given must be relative
            // to that hive.
            try
            {
                return Convert.ToInt32(md.GetValue(rValue));
            }
            finally
            {
                if (md != null)
                    md.Close();
            }
        }

        private void SetDwordRegistryEntry(string key, string rValue, int val)
        {
            RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine;
            
            // The key is opened writable, which needs rights to HKEY_LOCAL_MACHINE, and it is
            // never created here; it has to exist already.
            RegistryKey md = rKey.OpenSubKey(key, true);
            try
            {
                md.SetValue(rValue, val);
            }
            finally
            {
                if (md != null)
                    md.Close();
            }
        }

        #endregion

        /// <summary>
        /// This function adds checkboxes to a specific listviewitem in a listview
        /// </summary>
        /// <param name="lv">Reference to a listviewEx</param>
        /// <param name="index">Index of the item that the checkboxes should be added to</param>
        /// <param name="enabled">Indicates which checkbox is checked initially</param>
        internal void AddCheckBoxes(ref ListViewEx lv, int index, bool enabled)
        {
            CheckBox allowChk = new CheckBox();
            allowChk.TabStop = false;
            allowChk.CheckAlign = ContentAlignment.MiddleRight;
            allowChk.Tag = index;
            CheckBox denyChk = new CheckBox();
            denyChk.TabStop = false;
            denyChk.CheckAlign = ContentAlignment.MiddleRight;
            denyChk.Tag = index;

            if (enabled)
            {
                allowChk.Checked = true;
                denyChk.Checked = false;
            }
            else
            {
                allowChk.Checked = false;
                denyChk.Checked = true;
            }
            

            allowChk.Click += new EventHandler(allowChk_Click);
            denyChk.Click += new EventHandler(denyChk_Click);


            lv.AddEmbeddedControl(allowChk, 1, index);
            lv.AddEmbeddedControl(denyChk, 2, index);
        }

        /// <summary>
        /// Function called if someone wants to allow TracingItems
        /// </summary>
        /// <param name="sender">The allow checkbox that was clicked</param>
        /// <param name="e"></param>
        private void allowChk_Click(object sender, EventArgs e)
        {
            // The handler relies on the control layout: the checkbox sits in the list view, and
            // the UiMode form is exactly four parents above it.
            ListViewEx lv = (ListViewEx)((CheckBox)sender).Parent;

            UiMode form = (UiMode)lv.Parent.Parent.Parent.Parent;
            form.BTN_Apply.Enabled = true;
            TracingOptions dTracingOptions = (TracingOptions)lv.Tag;

            ListViewItem myLvItem = lv.Items[Convert.ToInt32(((CheckBox)sender).Tag)];

            CheckBox allowChk = (CheckBox)lv.GetEmbeddedControl(1, Convert.ToInt32(((CheckBox)sender).Tag));
            CheckBox denyChk = (CheckBox)lv.GetEmbeddedControl(2, Convert.ToInt32(((CheckBox)sender).Tag));

            // keep denyChk opposite to allowChk
            denyChk.Checked = !allowChk.Checked;            
            
            if(denyChk.Checked)
                myLvItem.ImageIndex = 1;
            else
                myLvItem.ImageIndex = 0;

            ((TracingItem)dTracingOptions.TracingItems[myLvItem.Index]).Enabled = allowChk.Checked;

            // The same choice is applied to every selected row, so several components can be
            // switched in one click even if the clicked row is not selected.
            foreach (ListViewItem mySelItem in lv.SelectedItems)
            {
                CheckBox mySelAllowChk = (CheckBox)lv.GetEmbeddedControl(1, mySelItem.Index);
                CheckBox mySelDenyChk = (CheckBox)lv.GetEmbeddedControl(2, mySelItem.Index);
                // keep denyChk opposite to allowChk
                mySelAllowChk.Checked = allowChk.Checked;
                mySelDenyChk.Checked = !mySelAllowChk.Checked;
                ((TracingItem)dTracingOptions.TracingItems[mySelItem.Index]).Enabled = allowChk.Checked;

                if(mySelDenyChk.Checked)
                    mySelItem.ImageIndex = 1;
                else
                    mySelItem.ImageIndex = 0;
            }
        }

        /// <summary>
        /// Function called if someone wants to deny TracingItems
        /// </summary>
        /// <param name="sender">The deny checkbox that was clicked</param>
        /// <param name="e"></param>
        private void denyChk_Click(object sender, EventArgs e)
        {
            ListViewEx lv = (ListViewEx)((CheckBox)sender).Parent;
            UiMode form = (UiMode)lv.Parent.Parent.Parent.Parent;
            form.BTN_Apply.Enabled = true;
            TracingOptions dTracingOptions = (TracingOptions)lv.Tag;

            ListViewItem myLvItem = lv.Items[Convert.ToInt32(((CheckBox)sender).Tag)];

            CheckBox allowChk = (CheckBox)lv.GetEmbeddedControl(1, Convert.ToInt32(((CheckBox)sender).Tag));
            CheckBox denyChk = (CheckBox)lv.GetEmbeddedControl(2, Convert.ToInt32(((CheckBox)sender).Tag));

            // keep allowChk opposite to denyChk
            allowChk.Checked = !denyChk.Checked;
            ((TracingItem)dTracingOptions.TracingItems[myLvItem.Index]).Enabled = allowChk.Checked;

            if(denyChk.Checked)
                myLvItem.ImageIndex = 1;
            else
                myLvItem.ImageIndex = 0;
            
            // Selected rows take the deny state of the clicked row, and the item's Enabled is
            // taken from the allow box, which was just set opposite to deny.
            foreach (ListViewItem mySelItem in lv.SelectedItems)
            {
                CheckBox mySelAllowChk = (CheckBox)lv.GetEmbeddedControl(1, mySelItem.Index);
                CheckBox mySelDenyChk = (CheckBox)lv.GetEmbeddedControl(2, mySelItem.Index);
                // keep allowChk opposite to denyChk
                mySelDenyChk.Checked = denyChk.Checked;
                mySelAllowChk.Checked = !mySelDenyChk.Checked;
                ((TracingItem)dTracingOptions.TracingItems[mySelItem.Index]).Enabled = allowChk.Checked;

                if(mySelDenyChk.Checked)
                    mySelItem.ImageIndex = 1;
                else
                    mySelItem.ImageIndex = 0;
            }
        }

        #region Components
        /// <summary>
        /// Holds the description of the location of the configfile which was read to retrieve the debugsettings.
        /// </summary>
        public string DebugLocation
        {
            get
            {
                return _debuglocation;
            }
        }
        /// <summary>
        /// Holds the value which determines if debugging within the source is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {                
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        /// <summary>
        /// Holds the name that should be displayed for this tracing item.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        /// <summary>
        /// Holds the description of the String that should be displayed for this tracing item.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Ousourced value used by <see cref="MSecUIMode.TracingItem"/>
    /// </summary>
    public class TracingValue
    {
        private TracingTypes _traceType;
        private string _source;

        public TracingValue(string source, TracingTypes type)
        {
            _source = source;
            _traceType = type;
        }

        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public TracingTypes Type
        {
            get { return _traceType; }
            set { _traceType = value; }
        }
        
    }
}
