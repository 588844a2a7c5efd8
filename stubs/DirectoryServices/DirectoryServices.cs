// Stand-in for System.DirectoryServices (ADSI, the Windows directory), which under Mono speaks
// LDAP only: the IIS metabase (IIS://), the domain directory (LDAP://) and the machine's accounts
// (WinNT://) kept in one XML file, named by the environment variable DIRECTORY_FILE or else the
// app setting DirectoryFile. The file holds a tree of
//   <Entry Name="..." SchemaClass="..."><Property Name="..."><Value>...</Value></Property>...</Entry>
// under one Entry for each provider (IIS:, LDAP:, WinNT:). LDAP paths name their entry by its
// distinguished name, read from the right: DC=example, then DC=corp, then CN=Users, and so on.
// A path that is not in the file throws a COMException when it is bound, as ADSI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.DirectoryServices
{
	/// <summary>
	/// A DirectoryEntry made from a path loads its own copy of the file on first use and walks it
	/// down the parts of the path, matching names without case. Entries reached from it through
	/// Parent, Children or Add share that copy, and changes stay in it until CommitChanges,
	/// DeleteTree or Remove saves it whole.
	/// </summary>
	public enum SearchScope
	{
		Base,
		OneLevel,
		Subtree
	}

	public class DirectoryEntry : IDisposable
	{
		private string path;
		private XmlDocument doc;
		private XmlElement element;

		public DirectoryEntry(string path)
		{
			this.path = path;
		}

		private DirectoryEntry(string path, XmlDocument doc, XmlElement element)
		{
			this.path = path;
			this.doc = doc;
			this.element = element;
		}

		internal static string FileName
		{
			get { return Environment.GetEnvironmentVariable("DIRECTORY_FILE") ?? ConfigurationManager.AppSettings["DirectoryFile"]; }
		}

		/// <summary>
		/// The provider ("IIS:") and the names of the entries from it down to this one.
		/// </summary>
		private static List<string> Parts(string path)
		{
			int colon = path.IndexOf("://");
			if(colon < 0)
				throw new COMException("Invalid ADSI path " + path, unchecked((int)0x80005000));
			List<string> parts = new List<string>();
			parts.Add(path.Substring(0, colon + 1));
			string rest = path.Substring(colon + 3);
			if(parts[0] == "LDAP:" && rest != "RootDSE")
			{
				List<string> rdns = new List<string>(Regex.Split(rest, @"(?<!\\),"));
				rdns.Reverse();
				foreach(string rdn in rdns)
					if(rdn.Trim().Length > 0) parts.Add(rdn.Trim());
			}
			else
			{
				foreach(string name in rest.Split('/'))
					if(name.Length > 0) parts.Add(name);
			}
			return parts;
		}

		private static string Join(List<string> parts)
		{
			if(parts[0] == "LDAP:" && !(parts.Count == 2 && parts[1] == "RootDSE"))
			{
				List<string> rdns = parts.GetRange(1, parts.Count - 1);
				rdns.Reverse();
				return "LDAP://" + string.Join(",", rdns.ToArray());
			}
			return parts[0] + "//" + string.Join("/", parts.GetRange(1, parts.Count - 1).ToArray());
		}

		private void Bind()
		{
			if(element != null)
				return;
			doc = new XmlDocument();
			doc.Load(FileName);
			XmlElement e = doc.DocumentElement;
			foreach(string name in Parts(path))
			{
				XmlElement child = null;
				foreach(XmlNode n in e.ChildNodes)
					if(n is XmlElement && n.Name == "Entry" && string.Compare(((XmlElement)n).GetAttribute("Name"), name, true) == 0)
						child = (XmlElement)n;
				if(child == null)
					throw new COMException("There is no such object on the server: " + path, unchecked((int)0x80072030));
				e = child;
			}
			element = e;
		}

		internal XmlElement Element
		{
			get { Bind(); return element; }
		}

		public string Name
		{
			get { return Element.GetAttribute("Name"); }
		}

		public string Path
		{
			get { return path; }
		}

		public string SchemaClassName
		{
			get { return Element.GetAttribute("SchemaClass"); }
		}

		public DirectoryEntry Parent
		{
			get
			{
				Bind();
				List<string> parts = Parts(path);
				parts.RemoveAt(parts.Count - 1);
				return new DirectoryEntry(Join(parts), doc, (XmlElement)element.ParentNode);
			}
		}

		public DirectoryEntries Children
		{
			get { Bind(); return new DirectoryEntries(this); }
		}

		internal DirectoryEntry Child(XmlElement e)
		{
			List<string> parts = Parts(path);
			parts.Add(e.GetAttribute("Name"));
			return new DirectoryEntry(Join(parts), doc, e);
		}

		public PropertyCollection Properties
		{
			get { return new PropertyCollection(Element); }
		}

		public void CommitChanges()
		{
			Bind();
			doc.Save(FileName);
		}

		public void DeleteTree()
		{
			Bind();
			element.ParentNode.RemoveChild(element);
			doc.Save(FileName);
		}

		internal void Save()
		{
			doc.Save(FileName);
		}

		/// <summary>
		/// This releases nothing, whereas in System.DirectoryServices Dispose frees the ADSI object
		/// behind the entry.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class DirectoryEntries : IEnumerable
	{
		private DirectoryEntry parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			this.parent = parent;
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList children = new ArrayList();
			foreach(XmlNode n in parent.Element.ChildNodes)
				if(n is XmlElement && n.Name == "Entry")
					children.Add(parent.Child((XmlElement)n));
			return children.GetEnumerator();
		}

		/// <summary>
		/// A new entry under this one, written to the file by its CommitChanges.
		/// </summary>
		public DirectoryEntry Add(string name, string schemaClassName)
		{
			foreach(DirectoryEntry child in this)
				if(string.Compare(child.Name, name, true) == 0)
					throw new COMException("The object already exists.", unchecked((int)0x80071392));
			XmlElement e = parent.Element.OwnerDocument.CreateElement("Entry");
			e.SetAttribute("Name", name);
			e.SetAttribute("SchemaClass", schemaClassName);
			parent.Element.AppendChild(e);
			return parent.Child(e);
		}

		public void Remove(DirectoryEntry entry)
		{
			foreach(XmlNode n in parent.Element.ChildNodes)
				if(n is XmlElement && string.Compare(((XmlElement)n).GetAttribute("Name"), entry.Name, true) == 0)
				{
					parent.Element.RemoveChild(n);
					parent.Save();
					return;
				}
			throw new COMException("There is no such object on the server: " + entry.Path, unchecked((int)0x80072030));
		}
	}

	public class PropertyCollection
	{
		private XmlElement entry;

		internal PropertyCollection(XmlElement entry)
		{
			this.entry = entry;
		}

		public PropertyValueCollection this[string propertyName]
		{
			get { return new PropertyValueCollection(entry, propertyName); }
		}

		public ICollection PropertyNames
		{
			get
			{
				ArrayList names = new ArrayList();
				foreach(XmlElement p in entry.SelectNodes("Property"))
					names.Add(p.GetAttribute("Name"));
				return names;
			}
		}
	}

	public class PropertyValueCollection : IEnumerable
	{
		private XmlElement entry;
		private string name;

		internal PropertyValueCollection(XmlElement entry, string name)
		{
			this.entry = entry;
			this.name = name;
		}

		private XmlElement Property(bool create)
		{
			foreach(XmlElement p in entry.SelectNodes("Property"))
				if(string.Compare(p.GetAttribute("Name"), name, true) == 0)
					return p;
			if(!create)
				return null;
			XmlElement np = entry.OwnerDocument.CreateElement("Property");
			np.SetAttribute("Name", name);
			entry.InsertBefore(np, entry.SelectSingleNode("Entry"));
			return np;
		}

		private XmlNodeList Values
		{
			get
			{
				XmlElement p = Property(false);
				return p == null ? entry.OwnerDocument.CreateElement("None").ChildNodes : p.SelectNodes("Value");
			}
		}

		public int Count
		{
			get { return Values.Count; }
		}

		/// <summary>
		/// The value at the index; setting the index one past the last adds a value.
		/// </summary>
		public object this[int index]
		{
			// Values come back as the stored text, so numbers and flags read as strings, whereas
			// ADSI gives them their own types.
			get { return Values[index].InnerText; }
			set
			{
				XmlElement p = Property(true);
				XmlNodeList values = p.SelectNodes("Value");
				XmlElement v = index < values.Count ? (XmlElement)values[index] : (XmlElement)p.AppendChild(entry.OwnerDocument.CreateElement("Value"));
				v.InnerText = Convert.ToString(value);
			}
		}

		/// <summary>
		/// Null with no value, the value itself with one, all of them with more.
		/// </summary>
		public object Value
		{
			get
			{
				XmlNodeList values = Values;
				if(values.Count == 0) return null;
				if(values.Count == 1) return values[0].InnerText;
				object[] all = new object[values.Count];
				for(int i = 0; i < all.Length; i++) all[i] = values[i].InnerText;
				return all;
			}
			set
			{
				// A null value is stored as one empty Value, whereas System.DirectoryServices
				// clears the property when Value is set to null.
				XmlElement p = Property(true);
				p.RemoveAll();
				p.SetAttribute("Name", name);
				foreach(object v in value is object[] ? (object[])value : new object[] { value })
					p.AppendChild(entry.OwnerDocument.CreateElement("Value")).InnerText = Convert.ToString(v);
			}
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList all = new ArrayList();
			foreach(XmlNode v in Values)
				all.Add(v.InnerText);
			return all.GetEnumerator();
		}
	}

	/// <summary>
	/// Finds entries below one entry by an LDAP filter of (attribute=value) terms joined with &amp;.
	/// </summary>
	public class DirectorySearcher
	{
		private DirectoryEntry searchRoot;
		private string filter;
		private SearchScope scope;

		/// <summary>
		/// propertiesToLoad is ignored, so results carry every property of the entry, whereas
		/// System.DirectoryServices loads only those named, plus ADsPath.
		/// </summary>
		public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope)
		{
			this.searchRoot = searchRoot;
			this.filter = filter;
			this.scope = scope;
		}

		public SearchResult FindOne()
		{
			// Only the (attribute=value) terms are read, and every one must hold, whatever | or !
			// encloses it. A * in a value matches only a literal *.
			MatchCollection terms = Regex.Matches(filter, @"\((?<attr>[\w-]+)=(?<value>[^()]*)\)");
			// Base searches the children, just as OneLevel does, whereas LDAP's base scope tests
			// only the search root itself.
			XmlNodeList candidates = searchRoot.Element.SelectNodes(scope == SearchScope.Subtree ? ".//Entry" : "Entry");
			foreach(XmlElement e in candidates)
			{
				bool all = true;
				foreach(Match t in terms)
				{
					string attr = t.Groups["attr"].Value, value = t.Groups["value"].Value;
					bool holds = string.Compare(attr, "objectCategory", true) == 0 && string.Compare(e.GetAttribute("SchemaClass"), value, true) == 0;
					foreach(XmlElement v in e.SelectNodes("Property/Value"))
						if(string.Compare(((XmlElement)v.ParentNode).GetAttribute("Name"), attr, true) == 0 && string.Compare(v.InnerText, value, true) == 0)
							holds = true;
					all = all && holds;
				}
				if(all)
					return new SearchResult(e);
			}
			return null;
		}
	}

	public class SearchResult
	{
		private XmlElement entry;

		internal SearchResult(XmlElement entry)
		{
			this.entry = entry;
		}

		public ResultPropertyCollection Properties
		{
			get { return new ResultPropertyCollection(entry); }
		}
	}

	public class ResultPropertyCollection
	{
		private XmlElement entry;

		internal ResultPropertyCollection(XmlElement entry)
		{
			this.entry = entry;
		}

		public ResultPropertyValueCollection this[string name]
		{
			get
			{
				ArrayList values = new ArrayList();
				foreach(object v in new PropertyValueCollection(entry, name))
					values.Add(v);
				return new ResultPropertyValueCollection(values);
			}
		}
	}

	public class ResultPropertyValueCollection : ReadOnlyCollectionBase
	{
		internal ResultPropertyValueCollection(ArrayList values)
		{
			InnerList.AddRange(values);
		}

		public object this[int index]
		{
			get { return InnerList[index]; }
		}
	}
}
