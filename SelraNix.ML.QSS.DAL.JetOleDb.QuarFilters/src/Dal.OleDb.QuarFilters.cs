/*
 * Implements the quarantine-filter data-access interface on top of an OLE DB core, with a table
 * data gateway (QuarFilterDefTDG) reading and writing filter rows and this class turning rows into
 * QuarFilterDef objects. initDalQuarFilters must run before any other public method, because it
 * builds the core and the gateway that the rest reach through the two fields. The ids "today",
 * "yesterday", "allitems" and "thisweek" are system filters: their definition string is rebuilt in
 * code on every load or list, a fixed "<xml></xml>" is stored in its place on save, and purging
 * them is refused. Reads pass each column through getCheckFilterProp, so DBNull values become
 * empty strings, false or zero.
 */
using System;
using System.Collections;
using SelraNix.ML.QSS.DAL.QuarFilters;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Data;
using System.Globalization;

namespace SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters
{
	/// <summary>
    /// JET implementation of QSS Quarantine Filters Data Access Layer
	/// </summary>
	public class DalOleDbQuarFilters : IQssDalQuarFilters
	{
        /// <summary>
        /// Created by initDalQuarFilters and shared with the gateway; it stays null until then, so
        /// uninitDalQuarFilters called first throws a NullReferenceException.
        /// </summary>
        DalOleDbCore m_OleDbCore;
        /// <summary>
        /// Gateway bound to m_OleDbCore; every load, save, purge and list call goes through it, so
        /// those calls throw a NullReferenceException until initDalQuarFilters has run.
        /// </summary>
        QuarFilterDefTDG m_QuarFilterDefTDG;

		/// <summary>
		/// Leaves both fields null; all setup is deferred to initDalQuarFilters.
		/// </summary>
		public DalOleDbQuarFilters()
		{
            m_OleDbCore = null;
            m_QuarFilterDefTDG = null;
		}

        /// <summary>
        /// Each call builds a new core and a new gateway, replacing any earlier pair without
        /// uninitializing it. The result is success whenever no exception is thrown.
        /// </summary>
        public QSSRESULT initDalQuarFilters(System.Collections.IDictionary dalProps)
        {
            m_OleDbCore = new DalOleDbCore();
            // The core is initialized with the caller's properties before the gateway is built on
            // it, so the gateway never sees an uninitialized core.
            m_OleDbCore.initQssDal(dalProps);

            // The gateway takes the same core instance, so both share one initialized connection
            // state.
            m_QuarFilterDefTDG = new QuarFilterDefTDG(m_OleDbCore);

            return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
        }

		/// <summary>
		/// Only the core is uninitialized; m_QuarFilterDefTDG keeps pointing at it, so
		/// initDalQuarFilters should run again before further data calls.
		/// </summary>
		public QSSRESULT uninitDalQuarFilters()
        {
            m_OleDbCore.uninitQssDal();

            return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
        }

        /// <summary>
        /// Returns the serialized definition for the four system ids, or null for any other id, and
        /// the callers use "not null" as their test for a system filter. Matching is exact and
        /// case-sensitive, so "Today" is not a system id. A null id throws.
        /// </summary>
        private string getCannedFilterString(string filterId)
        {
            // Serves only as a carrier: the filter objects below write their serialized form into
            // it through SaveToFilterDef, and only FilterDefString is read back.
            QuarFilterDef filterDef = new QuarFilterDef(filterId);

            // Item delivery date time since the beginning of today
            if (filterId.Equals("today"))
            {
                // Invariant culture keeps the month/day/year layout with slash separators whatever
                // the current culture is, so the stored condition value stays parseable in one
                // fixed form.
                string strToday_MM_dd_yyyy = DateTime.Now.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
                // A single same-day condition on the delivery date part, compared with the text
                // date built just above.
                QuarSimpleFilter simpleFilter = new QuarSimpleFilter("ItemDeliveryDatePart",
                                                                      (FILTEROPERATORS)L10NQSSResources.QSS_QUARFILTER_RULE_GROUP.FILTER_OPERATORS.THE_SAME_DAY,//"Same day"
                                                                      strToday_MM_dd_yyyy);
                simpleFilter.SaveToFilterDef(filterDef);
            }
            else if (filterId.Equals("yesterday"))
            {
                // Item delivery date time from date - 1 day
                DateTime yesterday = DateTime.Now;
                // AddDays handles month and year rollover, so on the first day of a month this
                // gives the last day of the previous month.
                yesterday = yesterday.AddDays(-1);
                string strYesterday_MM_dd_yyyy = yesterday.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);
                QuarSimpleFilter simpleFilter = new QuarSimpleFilter("ItemDeliveryDatePart",
                                                                      (FILTEROPERATORS)L10NQSSResources.QSS_QUARFILTER_RULE_GROUP.FILTER_OPERATORS.THE_SAME_DAY,//"Same day"
                                                                      strYesterday_MM_dd_yyyy);
                simpleFilter.SaveToFilterDef(filterDef);
            }
            else if (filterId.Equals("allitems"))
            {
                // Empty complex filter - show all
                QuarComplexFilter complexFilter = new QuarComplexFilter((EXPRESSIONOPERATORS)L10NQSSResources.KEYWORDS_SEARCH_OPERATORS.OR);
                // No conditions are added, so the saved complex filter restricts nothing.
                complexFilter.SaveToFilterDef(filterDef);
            }
            else if (filterId.Equals("thisweek")) 
            {                
                // Upper bound of the week range, in the same invariant month/day/year form as the
                // other canned filters.
                string strToday_MM_dd_yyyy = DateTime.Now.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo); // today's date

                // Go backwards until Monday i.e. Beginning of Week
                DateTime dtMondayOfWeek = DateTime.Now;
                // Steps back one day at a time until Monday, at most six steps; on a Monday the
                // loop body never runs. On a Thursday, three steps land on that week's Monday. The
                // week therefore always starts on Monday, whatever the culture's first day of
                // week.
                while (!DayOfWeek.Monday.Equals(dtMondayOfWeek.DayOfWeek))
                {
                    dtMondayOfWeek = dtMondayOfWeek.AddDays(-1);
                }
                // Only the date part is kept, so the time of day carried over from DateTime.Now
                // has no effect on the condition.
                string strMondayOfWeek = dtMondayOfWeek.ToString("MM/dd/yyyy", DateTimeFormatInfo.InvariantInfo);

                // AND joins the two conditions below into an inclusive range from Monday through
                // today.
                QuarComplexFilter complexFilter = new QuarComplexFilter((EXPRESSIONOPERATORS)L10NQSSResources.QSS_RULE_OPERATORS.RULE_OPERATOR_AND);

                complexFilter.addCondition(new QuarSimpleFilter("ItemDeliveryDatePart",
                                                                    //"After or on date",
                                                                    (FILTEROPERATORS)L10NQSSResources.QSS_QUARFILTER_RULE_GROUP.FILTER_OPERATORS.AFTER_OR_SAME_DAY, 
                                                                    strMondayOfWeek));

                complexFilter.addCondition(new QuarSimpleFilter("ItemDeliveryDatePart",
                                                                    //"Before or on date"
                                                                    (FILTEROPERATORS)L10NQSSResources.QSS_QUARFILTER_RULE_GROUP.FILTER_OPERATORS.BEFORE_OR_SAME_DAY, 
                                                                    strToday_MM_dd_yyyy));

                complexFilter.SaveToFilterDef(filterDef);
            }
            else
            {
                // The null return for any id not listed above is what marks it as a user filter to
                // every caller.
                return null;
            }

            // The string written by the SaveToFilterDef call in the matching branch.
            return filterDef.FilterDefString;
        }

		/// <summary>
		/// Only builds an in-memory definition with a new GUID string as its id; nothing is stored
		/// until saveFilterDef is called with it.
		/// </summary>
		public QSSRESULT createFilterDef(out IQuarFilterDef filterDef)
		{
            filterDef = new QuarFilterDef(System.Guid.NewGuid().ToString());
			return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
		}

        /// <summary>
        /// Reads one row by id, maps each column to a typed value with a default for DBNull, and
        /// builds a QuarFilterDef from them. For system ids the stored definition string is then
        /// replaced with the one built by getCannedFilterString, so the placeholder that
        /// saveFilterDef stores for them is never handed back.
        /// </summary>
        public QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef)
        {
            filterDef = null;

            // Filled by the gateway; only used after its result has been checked.
            DataRow QuarFilterDefRow = null;
            // A missing id or a failed read returns the gateway's result with no definition.
            QSSRESULT lResult = m_QuarFilterDefTDG.LoadFilterDef(filterId, out QuarFilterDefRow);
            if (lResult != QSSRESULT.S_OK)
                return lResult;

            #region Filter Output Processing
            object oCheckValue = null;
            string strFilterId = "";
            //-------- FilterId -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltid");
            if (oCheckValue != null)
            {
                strFilterId = (string)oCheckValue;
            }

            string strFilterDisplayName = "";
            //-------- fltdisplayname -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltdisplayname");
            if (oCheckValue != null)
            {
                strFilterDisplayName = (string)oCheckValue;
            }

            bool bFilterSysFlag = false;
            //-------- fltsysflag -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltsysflag");
            if (oCheckValue != null)
            {
                // Unboxes as bool, so the flag columns must come back as Boolean values.
                bFilterSysFlag = (bool)oCheckValue;
            }

            bool bFilterAutoPurgeEnabled = false;
            //-------- fltautprgflag -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltautprgflag");
            if (oCheckValue != null)
            {
                bFilterAutoPurgeEnabled = (bool)oCheckValue;
            }

            int iFilterAutoPurgeInterval = 0;
            //-------- fltautprginterval -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltautprginterval");
            if (oCheckValue != null)
            {
                // Interval columns must come back as 32-bit integers for this unboxing to succeed.
                iFilterAutoPurgeInterval = (int)oCheckValue;
            }

            bool bFilterRssFeedEnabled = false;
            //-------- fltrssflag -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssflag");
            if (oCheckValue != null)
            {
                bFilterRssFeedEnabled = (bool)oCheckValue;
            }

            int iFilterRssFeedUpdateInterval = 0;
            //-------- fltrssupdateinterval -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssupdateinterval");
            if (oCheckValue != null)
            {
                iFilterRssFeedUpdateInterval = (int)oCheckValue;
            }

            int iFilterRssFeedMaxItems = 0;
            //-------- fltrssmaxitems -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssmaxitems");
            if (oCheckValue != null)
            {
                iFilterRssFeedMaxItems = (int)oCheckValue;
            }

            bool bFilterRssPrivacyGuidEnabled = false;
            //-------- fltrssprivguidflag -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssprivguidflag");
            if (oCheckValue != null)
            {
                bFilterRssPrivacyGuidEnabled = (bool)oCheckValue;
            }

            string strFilterRssPrivacyGuid = "";
            //-------- fltrssprivguid -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssprivguid");
            if (oCheckValue != null)
            {
                strFilterRssPrivacyGuid = (string)oCheckValue;
            }

            string strFilterDefString = "";
            //-------- fltdefstring -----------
            oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltdefstring");
            if (oCheckValue != null)
            {
                // The stored definition string; for system ids it is overwritten further down.
                strFilterDefString = (string)oCheckValue;
            }
            #endregion

            // The id comes from the row's fltid column, not from the filterId argument.
            filterDef = new QuarFilterDef(strFilterId,
                                            strFilterDisplayName,
                                            bFilterSysFlag,
                                            bFilterAutoPurgeEnabled,
                                            iFilterAutoPurgeInterval,
                                            bFilterRssFeedEnabled,
                                            iFilterRssFeedUpdateInterval,
                                            iFilterRssFeedMaxItems,
                                            bFilterRssPrivacyGuidEnabled,
                                            strFilterRssPrivacyGuid,
                                            strFilterDefString);

            // Looked up with the requested filterId rather than the row's id, which decides
            // whether the stored string is replaced.
            string strSysFilterDefString = getCannedFilterString(filterId);
            if (strSysFilterDefString != null)
            {
                // The canned string overrides whatever the row held, so edits to a system filter's
                // definition never survive a reload.
                filterDef.FilterDefString = strSysFilterDefString;
            }

            return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
        }

        /// <summary>
        /// Stores the definition's settings and definition string through the gateway and returns
        /// the gateway's result unchanged. A null filterDef throws at the trace call.
        /// </summary>
        public QSSRESULT saveFilterDef(IQuarFilterDef filterDef)
		{
            // Writes the full definition string to the trace listeners before any other step, for
            // system and user filters alike.
            System.Diagnostics.Trace.WriteLine("BASE64::saveFilterDef::" + filterDef.FilterDefString);
            // Saving a system filter stores its settings only, not its filter definition
            string strSysFilterDefString = getCannedFilterString(filterDef.FilterId);
            if (strSysFilterDefString != null)
            {
                // Raise error if it fails due to assumption of success
                return m_QuarFilterDefTDG.SaveFilterDef(filterDef.FilterId,
                                                            filterDef.FilterDisplayName,
                                                            filterDef.SysFilter,
                                                            filterDef.AutoPurgeEnabled,
                                                            filterDef.AutoPurgeInterval,
                                                            filterDef.RssFeedEnabled,
                                                            filterDef.RssFeedUpdateInterval,
                                                            filterDef.RssFeedMaxItems,
                                                            filterDef.RssPrivacyGuidEnabled,
                                                            filterDef.RssPrivacyGuid,
                                                            "<xml></xml>");
            }

            // User filters are stored with the caller's definition string exactly as given.
            return m_QuarFilterDefTDG.SaveFilterDef(filterDef.FilterId,
                                                        filterDef.FilterDisplayName,
                                                        filterDef.SysFilter,
                                                        filterDef.AutoPurgeEnabled,
                                                        filterDef.AutoPurgeInterval,
                                                        filterDef.RssFeedEnabled,
                                                        filterDef.RssFeedUpdateInterval,
                                                        filterDef.RssFeedMaxItems,
                                                        filterDef.RssPrivacyGuidEnabled,
                                                        filterDef.RssPrivacyGuid,
                                                        filterDef.FilterDefString);
		}

		/// <summary>
		/// Refuses system ids with the default-filter purge error before the gateway is touched;
		/// every other id is passed to the gateway, whose result is returned.
		/// </summary>
		public QSSRESULT purgeFilterDef(string filterId)
		{
            // Purges on system filters must fail with default quarfilter result
            string strSysFilterDefString = getCannedFilterString(filterId);
            if (strSysFilterDefString != null)
            {
                return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_E_QUARFILTER_PURGE_DEFAULT_FILTER;
            }
            return m_QuarFilterDefTDG.PurgeFilterDef(filterId);
		}

		/// <summary>
		/// Restricts the list to the user-defined type mask; callers that want other types call
		/// getFilterDefListByMask directly.
		/// </summary>
		public QSSRESULT getFilterDefList(out Hashtable filterDefList)
		{
            ulong mask = (ulong)QUARFILTER_DEF_TYPE.QUARFILTER_DEF_TYPE_USER_DEFINED;
            return getFilterDefListByMask(mask, out filterDefList);
		}

        /// <summary>
        /// Reads a column by name and turns DBNull into null, so callers test one value for both
        /// cases. A column name the row's table lacks makes the indexer throw an ArgumentException.
        /// </summary>
        private object getCheckFilterProp(DataRow pageRow, string fieldName)
        {
            object oCheckValue = pageRow[fieldName];
            if ((oCheckValue != null) && (!(oCheckValue is System.DBNull)))
            {
                return oCheckValue;
            }

            return null;
        }

        /// <summary>
        /// Fetches every row matching the type mask, builds one QuarFilterDef per row with the same
        /// column mapping as loadFilterDef, applies the system-filter override, and returns them in
        /// a Hashtable keyed by fltid. On a gateway failure filterDefList stays null and the
        /// gateway's result is returned.
        /// </summary>
        public QSSRESULT getFilterDefListByMask(ulong mask, out Hashtable filterDefList)
        {
            Trace.WriteLine("getFilterDefListByMask...", "QSS");
            filterDefList = null;

            DataRowCollection filterDefListRows = null;
            // A failed read returns the gateway's result with no list.
            QSSRESULT lResult = m_QuarFilterDefTDG.GetFilterDefListByMask(mask, out filterDefListRows);
            if (lResult != QSSRESULT.S_OK)
                return lResult;

            // Capacity is set to the row count; an empty result gives an empty table and a success
            // result.
            filterDefList = new Hashtable(filterDefListRows.Count);
            // Each row is mapped with the same defaults as in loadFilterDef, so the two paths
            // build identical definitions from identical rows.
            foreach (DataRow QuarFilterDefRow in filterDefListRows)
            {
                #region Filter Output Processing
                Trace.WriteLine("getFilterDefListByMask::Instantiating FilterDef...", "QSS");
                object oCheckValue = null;
                //-------- FilterId -----------
                string strFilterId = "";
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltid");
                if (oCheckValue != null)
                {
                    strFilterId = (string)oCheckValue;
                }

                string strFilterDisplayName = "";
                //-------- fltdisplayname -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltdisplayname");
                if (oCheckValue != null)
                {
                    strFilterDisplayName = (string)oCheckValue;
                }

                bool bFilterSysFlag = false;
                //-------- fltsysflag -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltsysflag");
                if (oCheckValue != null)
                {
                    bFilterSysFlag = (bool)oCheckValue;
                }

                bool bFilterAutoPurgeEnabled = false;
                //-------- fltautprgflag -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltautprgflag");
                if (oCheckValue != null)
                {
                    bFilterAutoPurgeEnabled = (bool)oCheckValue;
                }

                int iFilterAutoPurgeInterval = 0;
                //-------- fltautprginterval -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltautprginterval");
                if (oCheckValue != null)
                {
                    iFilterAutoPurgeInterval = (int)oCheckValue;
                }

                bool bFilterRssFeedEnabled = false;
                //-------- fltrssflag -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssflag");
                if (oCheckValue != null)
                {
                    bFilterRssFeedEnabled = (bool)oCheckValue;
                }

                int iFilterRssFeedUpdateInterval = 0;
                //-------- fltrssupdateinterval -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssupdateinterval");
                if (oCheckValue != null)
                {
                    iFilterRssFeedUpdateInterval = (int)oCheckValue;
                }

                int iFilterRssFeedMaxItems = 0;
                //-------- fltrssmaxitems -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssmaxitems");
                if (oCheckValue != null)
                {
                    iFilterRssFeedMaxItems = (int)oCheckValue;
                }

                bool bFilterRssPrivacyGuidEnabled = false;
                //-------- fltrssprivguidflag -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssprivguidflag");
                if (oCheckValue != null)
                {
                    bFilterRssPrivacyGuidEnabled = (bool)oCheckValue;
                }

                string strFilterRssPrivacyGuid = "";
                //-------- fltrssprivguid -----------
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltrssprivguid");
                if (oCheckValue != null)
                {
                    strFilterRssPrivacyGuid = (string)oCheckValue;
                }
                //-------- strFilterDefString -----------
                string strFilterDefString = "";
                oCheckValue = getCheckFilterProp(QuarFilterDefRow, "fltdefstring");
                if (oCheckValue != null)
                {
                    strFilterDefString = (string)oCheckValue;
                }

                IQuarFilterDef filterDef = new QuarFilterDef(strFilterId,
                                                                strFilterDisplayName,
                                                                bFilterSysFlag,
                                                                bFilterAutoPurgeEnabled,
                                                                iFilterAutoPurgeInterval,
                                                                bFilterRssFeedEnabled,
                                                                iFilterRssFeedUpdateInterval,
                                                                iFilterRssFeedMaxItems,
                                                                bFilterRssPrivacyGuidEnabled,
                                                                strFilterRssPrivacyGuid,
                                                                strFilterDefString);
                Trace.WriteLine("getFilterDefListByMask::Instantiating FilterDef...ok", "QSS");
                #endregion


                Trace.WriteLine("getFilterDefListByMask::getCannedFilterString...", "QSS");
                // Unlike loadFilterDef, the lookup here uses the id read from the row, since there
                // is no requested id.
                string strSysFilterDefString = getCannedFilterString(filterDef.FilterId);
                Trace.WriteLine("getFilterDefListByMask::getCannedFilterString...ok", "QSS");
                if (strSysFilterDefString != null)
                {
                    Trace.WriteLine("getFilterDefListByMask::null != strSysFilterDefString...", "QSS");
                    // A system filter in the list carries its rebuilt definition, with the dates
                    // taken at the time of this call.
                    filterDef.FilterDefString = strSysFilterDefString;
                    Trace.WriteLine("getFilterDefListByMask::null != strSysFilterDefString...ok", "QSS");
                }

                // The key is read from the row again and cast directly, so a DBNull fltid throws
                // InvalidCastException here even though strFilterId defaulted to empty. Two rows
                // with the same id make Add throw an ArgumentException.
                filterDefList.Add((string)QuarFilterDefRow["fltid"], filterDef);
            }
            Trace.WriteLine("getFilterDefListByMask...ok", "QSS");
            return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
        }

        /// <summary>
        /// Uses the same user-defined mask as getFilterDefList, so both defaults cover the same
        /// filter type.
        /// </summary>
        public QSSRESULT getFilterIdList(out ArrayList filterIdList)
        {
            ulong mask = (ulong)QUARFILTER_DEF_TYPE.QUARFILTER_DEF_TYPE_USER_DEFINED;
            return getFilterIdListByMask(mask, out filterIdList);
        }

        /// <summary>
        /// Returns only the ids of rows matching the mask, in the order the gateway gives them. On
        /// a gateway failure filterIdList stays null and the gateway's result is returned.
        /// </summary>
        public QSSRESULT getFilterIdListByMask(ulong mask, out ArrayList filterIdList)
		{
			filterIdList = null;

			DataRowCollection filterDefListRows = null;
			// A separate gateway query from the definition list, so the definition columns are not
			// mapped here.
			QSSRESULT lResult = m_QuarFilterDefTDG.GetFilterIdListByMask(mask, out filterDefListRows);
			if (lResult != QSSRESULT.S_OK)
				return lResult;

			// Capacity is set to the row count; no rows give an empty list and a success result.
			filterIdList = new ArrayList(filterDefListRows.Count);
			foreach (DataRow QuarFilterDefRow in filterDefListRows)
			{
				// Cast directly, so a DBNull fltid throws InvalidCastException. Unlike the
				// Hashtable in getFilterDefListByMask, duplicate ids are kept.
				filterIdList.Add((string)QuarFilterDefRow["fltid"]);
			}

			return (QSSRESULT)L10NQSSResources.QSS_RESULTS.QSS_SUCCESS;
		}
	}
}
