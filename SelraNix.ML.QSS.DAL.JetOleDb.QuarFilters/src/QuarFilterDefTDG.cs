using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters {
    /// <summary>
    /// Quarantine filter - operations on quarantine filter definition.
    /// Provides functionality to load, edit, eliminate and insert definition of quarantine filter.
    /// </summary>
    public class QuarFilterDefTDG {
        /// <summary>
        /// All reads, writes and lock waits go through this object.
        /// </summary>
        private DalOleDbCore m_OleDbCore;

        /// <summary>
        /// Constructor. Requires OleDbCore object to perform data operations.
        /// </summary>
        /// <param name="OleDbCore"></param>
        public QuarFilterDefTDG(DalOleDbCore OleDbCore) {
            // Stored as given; every method calls through it, so it must not be null.
            this.m_OleDbCore = OleDbCore;
        }


        /// <summary>
        /// identify whether filter is present in the parameters store.
        /// </summary>
        /// <param name="strFilterId">Identifier of the quarantine filter.
        /// </param>
        /// <returns>
        /// True - identifier of the quarantine filter is present in the parameters store.
        /// False - identifier of the quarantine filter is not present in the parameters store.
        /// </returns>
        private bool isFilterInStore(string strFilterId) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;

            //prepare query
            string strQuery = String.Format("SELECT * FROM {0} WHERE {1}=?;", "quarfilterprops", "fltid");
            OleDbCommand oleDbCommand = new OleDbCommand();
            oleDbCommand.CommandText = strQuery;

            //add filter id parameter
            OleDbParameter oleDbParameter = new OleDbParameter();
            oleDbParameter.OleDbType = OleDbType.VarWChar;
            oleDbParameter.Value = strFilterId;
            // OLE DB binds parameters by position, so this unnamed parameter fills the single ? in
            // the query.
            oleDbCommand.Parameters.Add(oleDbParameter);

            DataSet dsFilters = null;

            //get data out of store
            lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsFilters);
            // Repeats while the store reports E_DBLOCKED, waiting for write clearance between
            // attempts. Any other result ends the loop; a failed read counts as not present.
            while (lResult == QSSRESULT.E_DBLOCKED) {
                m_OleDbCore.waitWriteClearance();
                lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsFilters);
            }
            if (lResult != QSSRESULT.QSS_OPERATION_SUCCEEDED)
                return false;

            // Any row carrying the identifier counts as present.
            if (dsFilters.Tables[0].Rows.Count > 0)
                return true; else return false;
        }
        /// <summary>
        /// Load filter definition by identifier.
        /// </summary>
        /// <param name="strFilterId">Filter identifier.</param>
        /// <param name="drFilterDef">Filter definition row.</param>
        /// <returns>
        /// QSSRESULT.S_OK - Operation completed successfully.
        /// QSSRESULT.E_FAIL - No filter has the identifier.
        /// Any other - The store's result of the failed read.
        /// </returns>
        public QSSRESULT LoadFilterDef(string strFilterId, out DataRow drFilterDef) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;
            drFilterDef = null;

            //prepare query
            string strQuery = String.Format("SELECT * FROM {0} WHERE {1}=?;", "quarfilterprops", "fltid");
            OleDbCommand oleDbCommand = new OleDbCommand();
            oleDbCommand.CommandText = strQuery;

            //add filter id parameter
            OleDbParameter oleDbParameter = new OleDbParameter();
            oleDbParameter.OleDbType = OleDbType.VarWChar;
            oleDbParameter.Value = strFilterId;
            // Bound by position to the single ? in the query.
            oleDbCommand.Parameters.Add(oleDbParameter);

            DataSet dsFilter = null;

            //get data out of store
            lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsFilter);
            // Same lock wait as in isFilterInStore.
            while (lResult == QSSRESULT.E_DBLOCKED) {
                m_OleDbCore.waitWriteClearance();
                lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsFilter);
            }

            if (lResult != QSSRESULT.QSS_OPERATION_SUCCEEDED)
                return lResult;
            if (dsFilter.Tables[0].Rows.Count == 0)
                return QSSRESULT.E_FAIL;

            // Takes the first row returned for the identifier.
            drFilterDef = dsFilter.Tables[0].Rows[0];
            return QSSRESULT.S_OK;
        }

        /// <summary>
        /// Get the list of quarantine filter definitions according to the mask.
        /// </summary>
        /// <param name="mask">
        /// Mask to select filter definitions.
        /// Mask should be constucted according to the QuarFilterDefUtil class. No more explanations are here.
        /// </param>
        /// <param name="drFilterDefs">List of definitions to be returned.</param>
        /// <returns>
        /// QSSRESULT.S_OK - Operation completed successfully.
        /// </returns>
        public QSSRESULT GetFilterDefListByMask(ulong mask, out DataRowCollection drFilterDefs) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;
            drFilterDefs = null;

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.AppendFormat("SELECT * FROM {0}", "quarfilterprops");
            // A zero mask or any mask with bit 1 set selects every row. Otherwise bits 2, 4 and 8
            // each add one condition, joined with AND. For example, mask 6 yields WHERE
            // fltsysflag=yes AND fltautprgflag=yes, so only filters that are both system and
            // autopurged are returned.
            if ((mask != 0) && ((mask & 1) != 1)) {
                bool bWhereUsed = false;
                sbQuery.Append(" WHERE ");
                if ((mask & 2) == 2) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    // yes is the Jet boolean literal, so this matches rows whose flag is true.
                    sbQuery.AppendFormat("{0}=yes", "fltsysflag");
                    bWhereUsed = true;
                }

                if ((mask & 4) == 4) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    sbQuery.AppendFormat("{0}=yes", "fltautprgflag");
                    bWhereUsed = true;
                }

                if ((mask & 8) == 8) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    sbQuery.AppendFormat("{0}=yes", "fltrssflag");
                    bWhereUsed = true;
                }
            }
            sbQuery.Append(" ");
            // Ordering by display name applies whatever the mask, so callers get the list in name
            // order.
            sbQuery.Append("ORDER BY");
            sbQuery.Append(" ");
            sbQuery.Append("fltdisplayname");
            sbQuery.Append(" ");
            sbQuery.Append("ASC");
            sbQuery.Append(" ");
            sbQuery.Append(" ;");

            OleDbCommand oleDbCommand = new OleDbCommand();
            oleDbCommand.CommandText = sbQuery.ToString();

            DataSet dsDefs = null;

            //get data out of store
            lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsDefs);
            // Same lock wait as in isFilterInStore.
            while (lResult == QSSRESULT.E_DBLOCKED) {
                m_OleDbCore.waitWriteClearance();
                lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsDefs);
            }

            if (lResult != QSSRESULT.QSS_OPERATION_SUCCEEDED)
                return lResult;

            // The caller receives the rows of the first table in the returned dataset.
            drFilterDefs = dsDefs.Tables[0].Rows;
            return QSSRESULT.S_OK;
        }

        /// <summary>
        /// Get an identifier list of quarantine filter definitions according to the mask.
        /// </summary>
        /// <param name="mask">
        /// Mask to select filter definitions. Full system filter list is default on invalid mask. 
        /// If mask == 0 or (mask&amp;1)==1 select all quarantine filters otherwise select quarantine
        /// filters respecting following mask bits:
        /// 2 - system quarantine filters,
        /// 4 - autopurged quarantine filters,
        /// 8 - quarantine filters feeding via RSS.
        /// </param>
        /// <param name="drFilterIds">Identifier list to be returned.</param>
        /// <returns>
        /// QSSRESULT.S_OK - Operation complated successfully.
        /// </returns>
        public QSSRESULT GetFilterIdListByMask(ulong mask, out DataRowCollection drFilterIds) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;
            drFilterIds = null;

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.AppendFormat("SELECT {0} FROM {1}", "fltid", "quarfilterprops");
            // Same mask rules as GetFilterDefListByMask, but only the fltid column is selected;
            // the rows are still ordered by display name.
            if ((mask != 0) && ((mask & 1) != 1)) {
                bool bWhereUsed = false;
                sbQuery.Append(" WHERE ");
                if ((mask & 2) == 2) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    sbQuery.AppendFormat("{0}=yes", "fltsysflag");
                    bWhereUsed = true;
                }

                if ((mask & 4) == 4) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    sbQuery.AppendFormat("{0}=yes", "fltautprgflag");
                    bWhereUsed = true;
                }

                if ((mask & 8) == 8) {
                    if (bWhereUsed)
                        sbQuery.Append(" AND ");
                    sbQuery.AppendFormat("{0}=yes", "fltrssflag");
                    bWhereUsed = true;
                }
            }
            sbQuery.Append(" ");
            sbQuery.Append("ORDER BY");
            sbQuery.Append(" ");
            sbQuery.Append("fltdisplayname");
            sbQuery.Append(" ");
            sbQuery.Append("ASC");
            sbQuery.Append(" ");
            sbQuery.Append(" ;");

            OleDbCommand oleDbCommand = new OleDbCommand();
            oleDbCommand.CommandText = sbQuery.ToString();

            DataSet dsIds = null;

            //get data out of store
            lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsIds);
            // Same lock wait as in isFilterInStore.
            while (lResult == QSSRESULT.E_DBLOCKED) {
                m_OleDbCore.waitWriteClearance();
                lResult = m_OleDbCore.getDataSetFromCommand(oleDbCommand, out dsIds);
            }

            if (lResult != QSSRESULT.QSS_OPERATION_SUCCEEDED)
                return lResult;

            drFilterIds = dsIds.Tables[0].Rows;
            return QSSRESULT.S_OK;
        }

        /// <summary>
        /// Save new filter definition.
        /// </summary>
        /// <param name="strFilterId">Filter identifier to save with.</param>
        /// <param name="strFilterDisplayName">Filter display name.</param>
        /// <param name="bSysFilter">Present is true if filter is system filter, false otherwise.</param>
        /// <param name="bAutoPurgeEnabled">
        /// Present is true is filter belongs to the XML dataset defining autopurged filter list, false otherwise.
        /// </param>
        /// <param name="nAutoPurgeInterval">Autopurge interval in hours. Valid only if the previous parameter is true.</param>
        /// <param name="bRssFeedEnabled">Present is true if quarantine filter is feeded via RSS channel, false otherwise.</param>
        /// <param name="nRssFeedUpdateInterval">Quarantine filter feeding interval in hours. Valid only if the previous parameter is true.</param>
        /// <param name="nRssFeedMaxItems">Maximum number of items to be returned via RSS feed. Valid only if the third parameter is true.</param>
        /// <param name="bRssPrivacyGuidEnabled">Present is true if RSS privacy GUID is enabled, false otherwise. Valid only if the third parameter is true.</param>
        /// <param name="strRssPrivacyGuid">Privacy GUID for quarantine filter. Valid only if the second parameter is true.</param>
        /// <param name="strFilterDefString">Filter XML definition string.</param>
        /// <returns>
        /// QSSRESULT.S_OK - Operation completed successfully.
        /// Any other - The store's result of the failed write.
        /// </returns>
        public QSSRESULT SaveFilterDef(string strFilterId, string strFilterDisplayName,
            bool bSysFilter, bool bAutoPurgeEnabled, int nAutoPurgeInterval, bool bRssFeedEnabled,
            int nRssFeedUpdateInterval, int nRssFeedMaxItems, bool bRssPrivacyGuidEnabled,
            string strRssPrivacyGuid, string strFilterDefString) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;

            DataSet dsQuarFilters = null;
            //prepare new data row
            this.m_OleDbCore.getDataSetQuarFilterProps(out dsQuarFilters);
            DataTable dtQuarFilters = dsQuarFilters.Tables[0];
            DataRow drFilterProps = dtQuarFilters.NewRow();


            //fill row with data
            drFilterProps["fltid"] = strFilterId;
            drFilterProps["fltdisplayname"] = strFilterDisplayName;

            // Every column assigned here and below must exist in the table returned by
            // getDataSetQuarFilterProps, or the DataRow indexer throws.
            drFilterProps["fltsysflag"] = bSysFilter;

            drFilterProps["fltautprgflag"] = bAutoPurgeEnabled;
            drFilterProps["fltautprginterval"] = nAutoPurgeInterval;

            drFilterProps["fltrssflag"] = bRssFeedEnabled;
            drFilterProps["fltrssupdateinterval"] = nRssFeedUpdateInterval;
            drFilterProps["fltrssmaxitems"] = nRssFeedMaxItems;
            drFilterProps["fltrssprivguidflag"] = bRssPrivacyGuidEnabled;
            drFilterProps["fltrssprivguid"] = strRssPrivacyGuid;

            drFilterProps["fltdefstring"] = strFilterDefString;

            // Adding the row marks it as new in the dataset. It is built before the existence
            // check so the same dataset can go to either the update or the insert call.
            dtQuarFilters.Rows.Add(drFilterProps);


            //is filter in store already
            if (this.isFilterInStore(strFilterId)) {
                lResult = m_OleDbCore.updateQuarFilterProps(dsQuarFilters);
                // Each write retries on E_DBLOCKED with the same dataset until the store stops
                // reporting the lock.
                while (lResult == QSSRESULT.E_DBLOCKED) {
                    m_OleDbCore.waitWriteClearance();
                    lResult = m_OleDbCore.updateQuarFilterProps(dsQuarFilters);
                }
            } else {

                lResult = m_OleDbCore.insertQuarFilterProps(dsQuarFilters);
                while (lResult == QSSRESULT.E_DBLOCKED) {
                    m_OleDbCore.waitWriteClearance();
                    lResult = m_OleDbCore.insertQuarFilterProps(dsQuarFilters);
                }
            }

            if (lResult != QSSRESULT.QSS_OPERATION_SUCCEEDED)
                return lResult;
            return QSSRESULT.S_OK;
        }

        /// <summary>
        /// Remove filter definition from data store.
        /// </summary>
        /// <param name="strFilterId">Identifier of filter to be removed.</param>
        /// <returns>
        /// Result of the delete command.
        /// </returns>
        public QSSRESULT PurgeFilterDef(string strFilterId) {
            QSSRESULT lResult = QSSRESULT.E_FAIL;

            //prepare query
            string strQuery = String.Format("DELETE * FROM {0} WHERE {1}=?;", "quarfilterprops", "fltid");
            OleDbCommand oleDbCommand = new OleDbCommand();
            oleDbCommand.CommandText = strQuery;

            //add filter id parameter
            OleDbParameter oleDbParameter = new OleDbParameter();
            oleDbParameter.OleDbType = OleDbType.VarWChar;
            oleDbParameter.Value = strFilterId;
            // Bound by position to the single ? in the DELETE; DELETE * FROM is accepted by Jet.
            oleDbCommand.Parameters.Add(oleDbParameter);

            //get data out of store
            lResult = m_OleDbCore.executeNonQueryCommand(oleDbCommand);
            // The delete retries on E_DBLOCKED like the reads, and the loop stops on the first
            // other result.
            while (lResult == QSSRESULT.E_DBLOCKED) {
                m_OleDbCore.waitWriteClearance();
                lResult = m_OleDbCore.executeNonQueryCommand(oleDbCommand);
            }

            // Unlike the load and save methods, this returns the store's last result, so a failure
            // other than a lock reaches the caller.
            return lResult;
        }
    }
}
