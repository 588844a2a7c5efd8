/*
 * Declares the calls of a store of quarantine filter definitions, each answering with a QSSRESULT.
 * QuarantineStore.Init passes it the properties read from QSSSettings.xml, and QuarFilterManager
 * forwards client calls to it.
 */
using System;
using System.Collections;

namespace SelraNix.ML.QSS.DAL.QuarFilters
{
	/// <summary>
	/// Data access layer of the quarantine filter definitions.
	/// </summary>
	public interface IQssDalQuarFilters
	{
		QSSRESULT initDalQuarFilters(IDictionary dalProps);
		QSSRESULT uninitDalQuarFilters();
		QSSRESULT createFilterDef(out IQuarFilterDef filterDef);
		QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef);
		QSSRESULT saveFilterDef(IQuarFilterDef filterDef);
		QSSRESULT purgeFilterDef(string filterId);
		QSSRESULT getFilterDefList(out Hashtable filterDefList);
		/// <summary>
		/// mask is a ulong built from QUARFILTER_DEF_TYPE values.
		/// </summary>
		QSSRESULT getFilterDefListByMask(ulong mask, out Hashtable filterDefList);
		QSSRESULT getFilterIdList(out ArrayList filterIdList);
		QSSRESULT getFilterIdListByMask(ulong mask, out ArrayList filterIdList);
	}
}
