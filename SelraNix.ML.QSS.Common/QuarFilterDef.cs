/*
 * Defines the settings record of a quarantine filter and a tree of filter conditions that is
 * rendered into that record's FilterDefString. A caller builds QuarSimpleFilter leaves, groups
 * them under QuarComplexFilter nodes joined by AND or OR, then calls SaveToFilterDef on the root,
 * which turns the whole tree into one XML string and stores it in the definition. QuarFilterDef
 * holds values only: its setters assign without any check of intervals, counts or the GUID. The
 * two interfaces at the end describe what remoting clients reach; QuarantineStore and
 * QuarFilterManager implement them by handing calls to the data access layer.
 */
using System;
using System.Collections;
using System.Xml;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// A quarantine filter definition: its settings and its filter tree as XML.
	/// </summary>
	public interface IQuarFilterDef
	{
		string FilterId { get; }
		string FilterDisplayName { get; set; }
		bool SysFilter { get; set; }
		bool AutoPurgeEnabled { get; set; }
		int AutoPurgeInterval { get; set; }
		bool RssFeedEnabled { get; set; }
		int RssFeedUpdateInterval { get; set; }
		int RssFeedMaxItems { get; set; }
		bool RssPrivacyGuidEnabled { get; set; }
		string RssPrivacyGuid { get; set; }
		string FilterDefString { get; set; }
	}

	/// <summary>
	/// Serializable: it travels by value to remoting clients and back.
	/// </summary>
	[Serializable]
	public class QuarFilterDef : IQuarFilterDef
	{
		private string m_filterId;
		/// <summary>
		/// Display name, privacy GUID and definition string start as empty strings under the
		/// id-only constructor; the full constructor copies whatever it is given, null included.
		/// </summary>
		private string m_filterDisplayName = "";
		private bool m_sysFilter;
		private bool m_autoPurgeEnabled;
		private int m_autoPurgeInterval;
		private bool m_rssFeedEnabled;
		private int m_rssFeedUpdateInterval;
		private int m_rssFeedMaxItems;
		private bool m_rssPrivacyGuidEnabled;
		private string m_rssPrivacyGuid = "";
		private string m_filterDefString = "";

		/// <summary>
		/// Only the id is set; numbers stay zero and flags false until a caller sets them.
		/// </summary>
		public QuarFilterDef(string filterId)
		{
			m_filterId = filterId;
		}

		/// <summary>
		/// Takes its values in the same order as the columns of DataSetQuarFilterProps, from fltid
		/// to fltdefstring, and copies each one unchanged.
		/// </summary>
		public QuarFilterDef(string filterId, string filterDisplayName, bool sysFilter, bool autoPurgeEnabled,
			int autoPurgeInterval, bool rssFeedEnabled, int rssFeedUpdateInterval, int rssFeedMaxItems,
			bool rssPrivacyGuidEnabled, string rssPrivacyGuid, string filterDefString)
		{
			m_filterId = filterId;
			m_filterDisplayName = filterDisplayName;
			m_sysFilter = sysFilter;
			m_autoPurgeEnabled = autoPurgeEnabled;
			m_autoPurgeInterval = autoPurgeInterval;
			m_rssFeedEnabled = rssFeedEnabled;
			m_rssFeedUpdateInterval = rssFeedUpdateInterval;
			m_rssFeedMaxItems = rssFeedMaxItems;
			m_rssPrivacyGuidEnabled = rssPrivacyGuidEnabled;
			m_rssPrivacyGuid = rssPrivacyGuid;
			m_filterDefString = filterDefString;
		}

		/// <summary>
		/// Has no setter, so a definition keeps the id it was constructed with.
		/// </summary>
		public string FilterId { get { return m_filterId; } }
		public string FilterDisplayName { get { return m_filterDisplayName; } set { m_filterDisplayName = value; } }
		public bool SysFilter { get { return m_sysFilter; } set { m_sysFilter = value; } }
		public bool AutoPurgeEnabled { get { return m_autoPurgeEnabled; } set { m_autoPurgeEnabled = value; } }
		public int AutoPurgeInterval { get { return m_autoPurgeInterval; } set { m_autoPurgeInterval = value; } }
		public bool RssFeedEnabled { get { return m_rssFeedEnabled; } set { m_rssFeedEnabled = value; } }
		public int RssFeedUpdateInterval { get { return m_rssFeedUpdateInterval; } set { m_rssFeedUpdateInterval = value; } }
		public int RssFeedMaxItems { get { return m_rssFeedMaxItems; } set { m_rssFeedMaxItems = value; } }
		public bool RssPrivacyGuidEnabled { get { return m_rssPrivacyGuidEnabled; } set { m_rssPrivacyGuidEnabled = value; } }
		public string RssPrivacyGuid { get { return m_rssPrivacyGuid; } set { m_rssPrivacyGuid = value; } }
		public string FilterDefString { get { return m_filterDefString; } set { m_filterDefString = value; } }
	}

	/// <summary>
	/// A node of a filter tree, written into a definition as XML.
	/// </summary>
	[Serializable]
	public abstract class QuarFilter
	{
		/// <summary>
		/// Each node creates its element in the document it is given, so all elements of one tree
		/// belong to the same XmlDocument and can be appended to one another.
		/// </summary>
		internal abstract XmlElement ToXml(XmlDocument doc);

		public void SaveToFilterDef(IQuarFilterDef filterDef)
		{
			// A fresh document per call: the root's element becomes the document element, and no
			// XML declaration is added, so OuterXml is just the tree.
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(ToXml(doc));
			// Replaces any earlier definition string; the other settings of filterDef are left as
			// they are.
			filterDef.FilterDefString = doc.OuterXml;
		}
	}

	/// <summary>
	/// One condition: a field compared with a value, for example
	/// &lt;filter field="Subject" operator="LIKE" value="offer" /&gt;.
	/// </summary>
	[Serializable]
	public class QuarSimpleFilter : QuarFilter
	{
		private string m_field;
		private FILTEROPERATORS m_operator;
		private string m_value;

		public QuarSimpleFilter(string field, FILTEROPERATORS filterOperator, string value)
		{
			m_field = field;
			m_operator = filterOperator;
			m_value = value;
		}

		internal override XmlElement ToXml(XmlDocument doc)
		{
			XmlElement xe = doc.CreateElement("filter");
			xe.SetAttribute("field", m_field);
			// Writes the enum name, not its number: FILTEROPERATORS.LIKE gives operator="LIKE", so
			// renaming an enum member changes the stored XML.
			xe.SetAttribute("operator", m_operator.ToString());
			xe.SetAttribute("value", m_value);
			return xe;
		}
	}

	/// <summary>
	/// Conditions, simple or complex, joined by one operator: &lt;filterPack operator="AND"&gt;.
	/// </summary>
	[Serializable]
	public class QuarComplexFilter : QuarFilter
	{
		private EXPRESSIONOPERATORS m_operator;
		/// <summary>
		/// Child conditions kept in the order they were added, which is also the order they are
		/// written.
		/// </summary>
		private ArrayList m_conditions = new ArrayList();

		public QuarComplexFilter(EXPRESSIONOPERATORS expressionOperator)
		{
			m_operator = expressionOperator;
		}

		/// <summary>
		/// Takes either node type, so trees nest to any depth; a child added twice is written
		/// twice.
		/// </summary>
		public void addCondition(QuarFilter condition)
		{
			m_conditions.Add(condition);
		}

		internal override XmlElement ToXml(XmlDocument doc)
		{
			XmlElement xe = doc.CreateElement("filterPack");
			xe.SetAttribute("operator", m_operator.ToString());
			// Recurses into each child: an AND pack holding two simple filters gives <filterPack
			// operator="AND"><filter .../><filter .../></filterPack>, and a pack with no children
			// gives an empty filterPack element.
			foreach(QuarFilter condition in m_conditions)
				xe.AppendChild(condition.ToXml(doc));
			return xe;
		}
	}

	/// <summary>
	/// The quarantine store's filter definitions.
	/// </summary>
	public interface IQuarFilterManager
	{
		/// <summary>
		/// A ref parameter here, while the DAL uses out; QuarFilterManager passes it on as out, so
		/// whatever the caller put in is replaced.
		/// </summary>
		QSSRESULT createFilterDef(ref IQuarFilterDef filterDef);
		QSSRESULT saveFilterDef(IQuarFilterDef filterDef);
		QSSRESULT getFilterDefList(out Hashtable filterDefList);
		QSSRESULT getFilterIdList(out ArrayList filterIdList);
	}

	/// <summary>
	/// The quarantine store as its remoting clients see it.
	/// </summary>
	public interface IQuarantineStore
	{
		/// <summary>
		/// QuarantineStore returns the manager built in Init, which is null until an Init has
		/// succeeded.
		/// </summary>
		IQuarFilterManager getQuarFilterManager();
	}
}
