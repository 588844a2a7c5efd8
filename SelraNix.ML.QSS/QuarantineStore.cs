using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using SelraNix.ML.QSS.DAL.QuarFilters;
using SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters;
using SelraNix.ML.Remoting;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// The quarantine store as a component of the Remoting Host. Its filter definitions are kept
	/// by the Jet DAL, opened with the http://qss/dal/* properties of QSSSettings.xml in the
	/// settings folder; relative paths there are taken from that folder.
	/// </summary>
	public class QuarantineStore : MarshalByRefObject, IRemotingComponent, IQuarantineStore
	{
		private const string strCat = "QSS";
		private IQssDalQuarFilters m_dalQuarFilters;
		private QuarFilterManager m_quarFilterManager;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init(string configDir)
		{
			string settingsPath = Path.Combine(configDir, "QSSSettings.xml");
			Trace.WriteLine("Init. Loading settings from: " + settingsPath, strCat);
			try
			{
				XmlDocument settings = new XmlDocument();
				settings.Load(settingsPath);
				Hashtable dalProps = new Hashtable();
				foreach(XmlElement property in settings.SelectNodes("QSSSettings/Property"))
				{
					string name = property.GetAttribute("Name");
					string value = property.InnerText;
					if(name == "http://qss/dal/datasource" || name == "http://qss/dal/metadatadir")
						value = Path.GetFullPath(Path.Combine(configDir, value));
					dalProps[name] = value;
				}

				m_dalQuarFilters = new DalOleDbQuarFilters();
				m_dalQuarFilters.initDalQuarFilters(dalProps);
				m_quarFilterManager = new QuarFilterManager(m_dalQuarFilters);
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error-Init. Cannot open the filter store: " + ex.Message, strCat);
				return false;
			}
			return true;
		}

		public void UnInit()
		{
			Trace.WriteLine("UnInit", strCat);
			m_dalQuarFilters.uninitDalQuarFilters();
		}

		public IQuarFilterManager getQuarFilterManager()
		{
			return m_quarFilterManager;
		}
	}

	/// <summary>
	/// The store's filter definitions, handed to the DAL; remoting clients reach it by reference.
	/// </summary>
	public class QuarFilterManager : MarshalByRefObject, IQuarFilterManager
	{
		private IQssDalQuarFilters m_dalQuarFilters;

		public QuarFilterManager(IQssDalQuarFilters dalQuarFilters)
		{
			m_dalQuarFilters = dalQuarFilters;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public QSSRESULT createFilterDef(ref IQuarFilterDef filterDef)
		{
			return m_dalQuarFilters.createFilterDef(out filterDef);
		}

		public QSSRESULT saveFilterDef(IQuarFilterDef filterDef)
		{
			return m_dalQuarFilters.saveFilterDef(filterDef);
		}

		public QSSRESULT getFilterDefList(out Hashtable filterDefList)
		{
			return m_dalQuarFilters.getFilterDefList(out filterDefList);
		}

		public QSSRESULT getFilterIdList(out ArrayList filterIdList)
		{
			return m_dalQuarFilters.getFilterIdList(out filterIdList);
		}
	}
}
