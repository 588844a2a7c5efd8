// Stand-in for System.Management (WMI), a Windows service: answers WQL queries from this
// machine. SELECT of properties or * FROM a class, with WHERE conditions of the forms
// property = 'value' and property LIKE 'pattern' (% and _) joined by AND, on the namespace
// root\cimv2 and the classes Win32_OperatingSystem (/etc/os-release, /proc), Win32_Process (the
// running processes), Win32_NTLogEvent (System.Diagnostics.EventLog as Mono keeps it) and
// Win32_ClassicCOMClassSetting (the CLSID keys of HKEY_CLASSES_ROOT). Anything else throws
// ManagementException, as WMI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
	/// <summary>
	/// Get checks the namespace and splits the query into its class, its selected properties and
	/// its WHERE conditions. It then builds every instance of the class afresh from this machine,
	/// keeps those that meet all conditions, and copies the selected properties into a
	/// ManagementObject. Nothing is cached, so each Get reads /proc, the event logs or the registry
	/// again.
	/// </summary>
	public class ManagementException : SystemException
	{
		public ManagementException(string message) : base(message)
		{
		}
	}

	public class ManagementPath
	{
		public ManagementPath()
		{
			Path = "";
		}

		public ManagementPath(string path)
		{
			Path = path;
		}

		public string Path { get; set; }
	}

	public class ManagementScope
	{
		public ManagementScope()
		{
			Path = new ManagementPath(@"root\cimv2");
		}

		public ManagementPath Path { get; set; }
	}

	public class ObjectQuery
	{
		public ObjectQuery(string query)
		{
			QueryString = query;
		}

		public string QueryString { get; set; }
	}

	public class EnumerationOptions
	{
		public bool ReturnImmediately { get; set; }
	}

	public class ManagementObject
	{
		private Dictionary<string, object> properties;

		internal ManagementObject(Dictionary<string, object> properties)
		{
			this.properties = properties;
		}

		public object this[string propertyName]
		{
			get
			{
				object value;
				if(!properties.TryGetValue(propertyName, out value))
					throw new ManagementException("Not found");
				return value;
			}
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList objects = new ArrayList();

		internal void Add(ManagementObject o)
		{
			objects.Add(o);
		}

		public int Count
		{
			get { return objects.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}
	}

	public class ManagementObjectSearcher
	{
		private ManagementScope scope;
		private ObjectQuery query;
		/// <summary>
		/// Options are never read: Get always builds and returns the whole result at once, whatever
		/// ReturnImmediately says.
		/// </summary>
		private EnumerationOptions options = new EnumerationOptions();

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			this.scope = scope;
			this.query = query;
		}

		public EnumerationOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// Runs the query: one object for each instance of the class that meets the conditions,
		/// holding the properties selected.
		/// </summary>
		public ManagementObjectCollection Get()
		{
			if(string.Compare(scope.Path.Path.Replace('/', '\\').TrimStart('\\'), @"root\cimv2", true) != 0)
				throw new ManagementException("Invalid namespace");
			Match m = Regex.Match(query.QueryString, @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if(!m.Success)
				throw new ManagementException("Invalid query");
			List<Condition> conditions = Condition.Parse(m.Groups["where"].Value);
			Func<List<Dictionary<string, object>>> instances;
			if(!Win32Classes.All.TryGetValue(m.Groups["class"].Value, out instances))
				throw new ManagementException("Invalid class");

			string props = m.Groups["props"].Value.Trim();
			List<string> selected = new List<string>();
			if(props != "*")
				foreach(string p in props.Split(','))
					selected.Add(p.Trim());

			ManagementObjectCollection result = new ManagementObjectCollection();
			foreach(Dictionary<string, object> instance in instances())
			{
				foreach(string p in selected)
					if(!instance.ContainsKey(p))
						throw new ManagementException("Invalid query");
				if(!conditions.TrueForAll(c => c.Holds(instance)))
					continue;
				Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				foreach(KeyValuePair<string, object> p in instance)
					if(selected.Count == 0 || selected.Exists(s => string.Compare(s, p.Key, true) == 0))
						values[p.Key] = p.Value;
				result.Add(new ManagementObject(values));
			}
			return result;
		}
	}

	/// <summary>
	/// One condition of a WHERE clause: property = 'value' or property LIKE 'pattern'.
	/// </summary>
	internal class Condition
	{
		private string property;
		private Regex test;

		internal static List<Condition> Parse(string where)
		{
			List<Condition> conditions = new List<Condition>();
			Regex one = new Regex(@"\G\s*(?<prop>\w+)\s*(?<op>=|LIKE\b)\s*(?:'(?<lit>(?:[^'\\]|\\.)*)'|""(?<lit>(?:[^""\\]|\\.)*)""|(?<lit>[\w.+-]+))\s*(?<and>AND\b)?",
				RegexOptions.IgnoreCase);
			int at = 0;
			bool more = where.Trim().Length > 0;
			while(more)
			{
				Match m = one.Match(where, at);
				if(!m.Success)
					throw new ManagementException("Invalid query");
				string literal = Regex.Replace(m.Groups["lit"].Value, @"\\(.)", "$1");
				// LIKE reads only % and _, so [ ] ranges and ^ match as literal text, unlike WQL.
				string pattern = m.Groups["op"].Value == "="
					? Regex.Escape(literal)
					: Regex.Escape(literal).Replace("%", ".*").Replace("_", ".");
				conditions.Add(new Condition { property = m.Groups["prop"].Value, test = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline) });
				at = m.Index + m.Length;
				more = m.Groups["and"].Success;
			}
			if(where.Substring(at).Trim().Length > 0)
				throw new ManagementException("Invalid query");
			return conditions;
		}

		internal bool Holds(Dictionary<string, object> instance)
		{
			object value;
			if(!instance.TryGetValue(property, out value))
				throw new ManagementException("Invalid query");
			return value != null && test.IsMatch(Convert.ToString(value));
		}
	}

	/// <summary>
	/// The classes answered, each listing its instances on this machine.
	/// </summary>
	internal static class Win32Classes
	{
		internal static Dictionary<string, Func<List<Dictionary<string, object>>>> All =
			new Dictionary<string, Func<List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Win32_OperatingSystem", OperatingSystem },
			{ "Win32_Process", Processes },
			{ "Win32_NTLogEvent", LogEvents },
			{ "Win32_ClassicCOMClassSetting", ComClasses }
		};

		static Dictionary<string, object> NewInstance()
		{
			return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A time as WMI writes it: yyyyMMddHHmmss.ffffff and the offset in minutes.
		/// </summary>
		static string Dmtf(DateTime time)
		{
			int offset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(time).TotalMinutes;
			return time.ToString("yyyyMMddHHmmss.ffffff") + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
		}

		static string Read(string file)
		{
			try { return File.ReadAllText(file); }
			catch(Exception) { return ""; }
		}

		static ulong MemInfo(string meminfo, string name)
		{
			Match m = Regex.Match(meminfo, "^" + name + @":\s*(\d+)", RegexOptions.Multiline);
			return m.Success ? ulong.Parse(m.Groups[1].Value) : 0;
		}

		static List<Dictionary<string, object>> OperatingSystem()
		{
			Dictionary<string, object> os = NewInstance();
			Match name = Regex.Match(Read("/etc/os-release"), "^PRETTY_NAME=\"?([^\"\\n]*)", RegexOptions.Multiline);
			string meminfo = Read("/proc/meminfo");
			double uptime;
			double.TryParse(Read("/proc/uptime").Split(' ')[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out uptime);
			os["Caption"] = name.Success ? name.Groups[1].Value : Environment.OSVersion.VersionString;
			os["Version"] = Read("/proc/sys/kernel/osrelease").Trim();
			os["BuildNumber"] = Read("/proc/sys/kernel/version").Trim();
			os["CSName"] = Environment.MachineName;
			os["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
			os["LastBootUpTime"] = Dmtf(DateTime.Now.AddSeconds(-uptime));
			os["LocalDateTime"] = Dmtf(DateTime.Now);
			os["TotalVisibleMemorySize"] = MemInfo(meminfo, "MemTotal");
			os["FreePhysicalMemory"] = MemInfo(meminfo, "MemFree");
			os["NumberOfProcesses"] = (uint)Process.GetProcesses().Length;
			return new List<Dictionary<string, object>> { os };
		}

		static List<Dictionary<string, object>> Processes()
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			foreach(Process p in Process.GetProcesses())
			{
				Dictionary<string, object> i = NewInstance();
				string proc = "/proc/" + p.Id + "/";
				string[] stat = Read(proc + "stat").Split(')');
				string[] fields = stat[stat.Length - 1].Trim().Split(' ');
				string exe = null;
				try { exe = p.MainModule.FileName; }
				catch(Exception) { }
				// comm holds at most 15 characters of the program name, with no extension, whereas
				// WMI's Name is the executable's file name, such as notepad.exe.
				i["Name"] = Read(proc + "comm").Trim();
				i["ProcessId"] = (uint)p.Id;
				i["ParentProcessId"] = fields.Length > 1 ? (object)uint.Parse(fields[1]) : null;
				i["ThreadCount"] = fields.Length > 17 ? (object)uint.Parse(fields[17]) : null;
				i["WorkingSetSize"] = (ulong)p.WorkingSet64;
				i["CommandLine"] = Read(proc + "cmdline").TrimEnd('\0').Replace('\0', ' ');
				i["ExecutablePath"] = exe;
				list.Add(i);
			}
			return list;
		}

		static List<Dictionary<string, object>> LogEvents()
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			foreach(EventLog log in EventLog.GetEventLogs())
			{
				EventLogEntryCollection entries = log.Entries;
				// newest first, as the event log viewer lists them
				for(int n = entries.Count - 1; n >= 0; n--)
				{
					EventLogEntry e = entries[n];
					Dictionary<string, object> i = NewInstance();
					i["Logfile"] = log.Log;
					i["RecordNumber"] = (uint)e.Index;
					i["EventCode"] = (ushort)e.InstanceId;
					i["TimeGenerated"] = Dmtf(e.TimeGenerated);
					i["SourceName"] = e.Source;
					i["Type"] = e.EntryType.ToString();
					i["Category"] = (ushort)e.CategoryNumber;
					i["ComputerName"] = e.MachineName;
					i["Message"] = e.Message;
					list.Add(i);
				}
			}
			return list;
		}

		static string DefaultValue(RegistryKey key, string subKey)
		{
			using(RegistryKey k = key.OpenSubKey(subKey))
			{
				return k == null ? null : k.GetValue("") as string;
			}
		}

		static List<Dictionary<string, object>> ComClasses()
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			using(RegistryKey clsids = Registry.ClassesRoot.OpenSubKey("CLSID"))
			{
				if(clsids == null)
					return list;
				foreach(string clsid in clsids.GetSubKeyNames())
				{
					using(RegistryKey key = clsids.OpenSubKey(clsid))
					{
						Dictionary<string, object> i = NewInstance();
						i["ComponentId"] = clsid;
						i["Caption"] = key.GetValue("") as string;
						i["InprocServer32"] = DefaultValue(key, "InprocServer32");
						i["LocalServer32"] = DefaultValue(key, "LocalServer32");
						i["ProgId"] = DefaultValue(key, "ProgID");
						list.Add(i);
					}
				}
			}
			return list;
		}
	}
}
