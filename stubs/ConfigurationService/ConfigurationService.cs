// Stand-in for the suite's configuration service (SelraNix.ML.CS), which is not part of this
// product: a component of the Remoting Host keeping its rules in Rules.xml in the settings folder.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using SelraNix.ML.Remoting;

namespace SelraNix.ML.CS
{
	/// <summary>
	/// A list value of a rule: rows of named fields.
	/// </summary>
	public interface IRuleValueList
	{
		int Count { get; }
		object GetValue(string field, int index);
	}

	/// <summary>
	/// A rule read from the configuration service: named values and named lists.
	/// </summary>
	public interface IRule
	{
		string Uri { get; }
		object GetValue(string name);
		void SetValue(string name, object value);
		IRuleValueList GetValueEx(string name);
		void Close();
	}

	[Serializable]
	public class RuleValueList : IRuleValueList
	{
		internal ArrayList rows = new ArrayList();

		public int Count
		{
			get { return rows.Count; }
		}

		public object GetValue(string field, int index)
		{
			return ((Hashtable)rows[index])[field];
		}
	}

	/// <summary>
	/// A rule travels by value: a client changes its copy and writes it back.
	/// </summary>
	[Serializable]
	public class Rule : IRule
	{
		private string uri;
		internal Hashtable values = new Hashtable();
		internal Hashtable lists = new Hashtable();

		public Rule(string uri)
		{
			this.uri = uri;
		}

		public string Uri
		{
			get { return uri; }
		}

		public object GetValue(string name)
		{
			return values[name];
		}

		public void SetValue(string name, object value)
		{
			values[name] = value;
		}

		public IRuleValueList GetValueEx(string name)
		{
			IRuleValueList list = lists[name] as IRuleValueList;
			if(list == null)
				throw new ArgumentException("No list value " + name + " in rule " + uri);
			return list;
		}

		public void Close()
		{
		}
	}

	public class ConfigurationService : MarshalByRefObject, IRemotingComponent
	{
		private const string strCat = "Configuration Service";
		private string rulesPath;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init(string configDir)
		{
			rulesPath = Path.Combine(configDir, "Rules.xml");
			Trace.WriteLine("Init. Rules file: " + rulesPath, strCat);
			try
			{
				Load();
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error-Init. Cannot read rules: " + ex.Message, strCat);
				return false;
			}
			return true;
		}

		public void UnInit()
		{
			Trace.WriteLine("UnInit", strCat);
		}

		/// <summary>
		/// Returns a copy of the stored rule; an unknown rule throws.
		/// </summary>
		public IRule Read(string ruleUri)
		{
			lock(this)
			{
				Rule rule = (Rule)Load()[ruleUri];
				if(rule == null)
					throw new ArgumentException("Rule not found: " + ruleUri);
				return rule;
			}
		}

		public void Write(IRule rule, bool createNew)
		{
			lock(this)
			{
				Hashtable rules = Load();
				rules[rule.Uri] = rule;
				Save(rules);
			}
		}

		private Hashtable Load()
		{
			Hashtable rules = new Hashtable();
			XmlDocument doc = new XmlDocument();
			doc.Load(rulesPath);
			foreach(XmlElement xr in doc.SelectNodes("Rules/Rule"))
			{
				Rule rule = new Rule(xr.GetAttribute("Uri"));
				foreach(XmlElement xv in xr.SelectNodes("Value"))
					rule.values[xv.GetAttribute("Name")] = xv.InnerText;
				foreach(XmlElement xl in xr.SelectNodes("List"))
				{
					RuleValueList list = new RuleValueList();
					foreach(XmlElement xi in xl.SelectNodes("Item"))
					{
						Hashtable row = new Hashtable();
						foreach(XmlAttribute xa in xi.Attributes)
							row[xa.Name] = xa.Value;
						list.rows.Add(row);
					}
					rule.lists[xl.GetAttribute("Name")] = list;
				}
				rules[rule.Uri] = rule;
			}
			return rules;
		}

		private void Save(Hashtable rules)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Rules");
			doc.AppendChild(root);
			foreach(Rule rule in rules.Values)
			{
				XmlElement xr = doc.CreateElement("Rule");
				xr.SetAttribute("Uri", rule.Uri);
				foreach(DictionaryEntry value in rule.values)
				{
					XmlElement xv = doc.CreateElement("Value");
					xv.SetAttribute("Name", (string)value.Key);
					xv.InnerText = Convert.ToString(value.Value);
					xr.AppendChild(xv);
				}
				foreach(DictionaryEntry list in rule.lists)
				{
					XmlElement xl = doc.CreateElement("List");
					xl.SetAttribute("Name", (string)list.Key);
					foreach(Hashtable row in ((RuleValueList)list.Value).rows)
					{
						XmlElement xi = doc.CreateElement("Item");
						foreach(DictionaryEntry field in row)
							xi.SetAttribute((string)field.Key, Convert.ToString(field.Value));
						xl.AppendChild(xi);
					}
					xr.AppendChild(xl);
				}
				root.AppendChild(xr);
			}
			doc.Save(rulesPath);
		}
	}

	/// <summary>
	/// The suite's remoting helper that the node provider asks for; nothing of it is called.
	/// </summary>
	public class RemotingHelper : MarshalByRefObject, IRemotingComponent
	{
		public bool Init(string configDir)
		{
			return true;
		}

		public void UnInit()
		{
		}
	}
}
