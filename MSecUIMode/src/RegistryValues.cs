/*
 * Loads install settings from HKEY_LOCAL_MACHINE keys whose paths come from the
 * "MailSecurityRegistryKey" and "SelraNixRegistryKey" app settings, and exposes them as
 * properties. The constructor reads every value and throws if any single read fails. Setters
 * change only the fields; nothing reaches the registry until WriteRegistryEntries writes the five
 * editable values back.
 */
using System;
using System.Configuration;
using Microsoft.Win32;
using System.Web;

namespace MSecUIMode
{
	/// <summary>
	/// The selranix path is read-only. The mail security path is read here but not written
	/// back.
	/// </summary>
	public class RegistryValues
	{
		string _selraNixPath;
		string _msPath;		
		string _virtualDir;
		string _rssVirtualDir;
		string _webAddress;
		string _rssWebAddress;
		int _webSiteNum;
		/// <summary>
		/// Set and read only through Old; no other member of this class uses it.
		/// </summary>
		RegistryValues _old;

		public RegistryValues()
		{
			// Failing to read any one value aborts construction.
			bool res = GetRegistryEntries();
			if (!res)
				throw new Exception("Could not load registry entries");
		}

		private bool GetRegistryEntries()
		{
			try
			{								
				_selraNixPath = GetRegistryEntry(false,"","Path");
				_msPath = GetRegistryEntry(true,"","Path");				
				_virtualDir = this.GetRegistryEntry(true,"","VirtualDir");
				_rssVirtualDir = this.GetRegistryEntry(true,"","RssVirtualDir");
				_webAddress = this.GetRegistryEntry(true,"","WebAddress");
				_rssWebAddress = this.GetRegistryEntry(true,"","RssWebAddress");
				// A non-numeric value makes Convert.ToInt32 throw, which the catch turns into
				// false.
				_webSiteNum = Convert.ToInt32(this.GetRegistryEntry(true,"","WebSiteNum"));

				return true;
			}
			catch(Exception) 
			{
				return false;
			}
		}

		/// <summary>
		/// Values are written in order and writing stops at the first failure, so values written
		/// before it stay changed.
		/// </summary>
		internal bool WriteRegistryEntries(out Exception exc)
		{
			exc=null;
			try 
			{
				WriteRegistryEntry(true,"","VirtualDir",_virtualDir);
				WriteRegistryEntry(true,"","RssVirtualDir",_rssVirtualDir);
				// Passed as an int, so SetValue stores it as a DWORD rather than a string.
				WriteRegistryEntry(true,"","WebSiteNum",_webSiteNum);
				WriteRegistryEntry(true,"","WebAddress",_webAddress);
				WriteRegistryEntry(true,"","RssWebAddress",_rssWebAddress);
				
				return true;
			}
			catch(Exception e)
			{
				exc=e;
				return false;
			}
		}


		/// <summary>
		/// The key path comes from the app settings; a missing key or value ends in an exception
		/// here, which GetRegistryEntries turns into false.
		/// </summary>
		private string GetRegistryEntry(bool mSecRelativeKey, string rKey, string rValue)
		{
			RegistryKey registry = Registry.LocalMachine;
			RegistryKey subKey;

			string subKeyName;

			if(mSecRelativeKey)
				subKeyName = System.Configuration.ConfigurationSettings.AppSettings["MailSecurityRegistryKey"];
			else
				subKeyName = System.Configuration.ConfigurationSettings.AppSettings["SelraNixRegistryKey"];

			if(rKey != "")
				subKeyName = subKeyName + rKey + @"\";

			// Opened read-only; the write path opens the key with write access.
			subKey = registry.OpenSubKey(subKeyName);
			try
			{
				return subKey.GetValue(rValue).ToString();
			}
			finally
			{
				if(subKey != null)
					subKey.Close();
			}
		}


		private void WriteRegistryEntry(bool mSecRelativeKey,string rKey,string rValueName,object rValue)
		{
			RegistryKey registry = Registry.LocalMachine;
			RegistryKey subKey;

			string subKeyName;

			if(mSecRelativeKey)
				subKeyName = System.Configuration.ConfigurationSettings.AppSettings["MailSecurityRegistryKey"];
			else
				subKeyName = System.Configuration.ConfigurationSettings.AppSettings["SelraNixRegistryKey"];

			if(rKey != "")
				subKeyName = subKeyName + rKey + @"\";

			// Opening for write needs write access to the key; a null result makes SetValue throw.
			subKey = registry.OpenSubKey(subKeyName,true);
			try
			{
				subKey.SetValue(rValueName,rValue);
			}
			catch(Exception)
			{
				// A missing key or a refused write makes WriteRegistryEntries return false.
				throw;
			
			}
			finally
			{
				if(subKey != null)
					subKey.Close();
			}
		}


		public string SelraNixFolder
		{
			get
			{
				return _selraNixPath;
			}
		}

		public string MailSecurityFolder 
		{
			get
			{
				return _msPath;
			}
		}

		public string VirtualDirectory
		{
			get
			{
				return _virtualDir;
			}
			set
			{
				_virtualDir=value;
			}
		}

		public string RssVirtualDirectory
		{
			get
			{
				return _rssVirtualDir;
			}
			set
			{
				_rssVirtualDir = value;
			}
		}

		public string IISAddress
		{
			get
			{
				return _webAddress;
			}
			set
			{
				_webAddress=value;
			}
		}

		public string IISRSSAddress
		{
			get 
			{
				return _rssWebAddress;
			}
			set
			{
				_rssWebAddress = value;
			}
		}
	
		public int WebSiteNumber
		{
			get
			{
				return _webSiteNum;
			}
			set
			{
				_webSiteNum=value;
			}
		}
		
		public RegistryValues Old
		{
			get
			{
				return _old;
			}
			set
			{
				_old=value;
			}
		}
	}
}
