/*
 * Builds the list views a client shows for tags, variables, models, units, run sequences,
 * data-conditioning runs, model run inputs, snapshots and result sets. It reads the configuration
 * database and refreshes the matching ProjInfo group. Most public readers pick an ORDER BY column
 * through GetOrderByField, read a record set through ReadRS and hand the rows to the group,
 * usually with an all-true changed mask. They then return the row IDs joined by
 * AOLConstants.StringSemicolon in that same order, in some views narrowed by a type mask, a model
 * or sequence, and a name wildcard. An empty string means success, and each public method tags a
 * non-empty error with its routine name through AddRoutine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    public partial class ClientAppContent
    {
        #region Helpers for views
        /// <summary>"TID, [f], [fUserEntered], ..." for the given Tags/Models fields.</summary>
        private static string BuildFieldList(string sTable, string sIDField, IEnumerable<string> lstField)
        {
            // The ID column always comes first, so callers that later read ColumnValues(dt, "TID")
            // or "MID" find it even when lstField omits it. Example: BuildFieldList("Tags", "TID",
            // {"TagName", "TagName", "tid"}) gives "[TID], [TagName]", followed by ",
            // [TagNameUserEntered]" when TagName has a user-entered flag.
            List<string> lst = new List<string> { "[" + sIDField + "]" };
            foreach (string sFld in lstField)
            {
                // Empty names are skipped, and the ID field is skipped case-insensitively because
                // it is already at the head of the list.
                if (string.IsNullOrEmpty(sFld) || sFld.Equals(sIDField, StringComparison.InvariantCultureIgnoreCase)) continue;
                // A repeated name is dropped so the SELECT never names the same column twice.
                if (lst.Contains("[" + sFld + "]")) continue;
                lst.Add("[" + sFld + "]");
                // A field that AOLSystemHelper marks as having a user-entered flag brings its
                // companion "<field>UserEntered" column, placed right after the field.
                if (AOLSystemHelper.HasUserEnteredFlag(sTable, sFld)) lst.Add("[" + sFld + "UserEntered]");
            }
            return string.Join(", ", lst);
        }

        /// <summary>Reads the given Tags columns into the tag group; lstTIDs gets the TIDs in sOrderBy order.</summary>
        private string ReadTagsInto(IAOLConfig xConfig, string sPw, string sFieldList, string sOrderBy, out List<string> lstTIDs)
        {
            // dt is owned by this method and disposed in the finally block on every path,
            // including the early error returns. The tag group receives it only during
            // UpdateTagList, and lstTIDs holds strings taken from it before disposal.
            DataTable dt = null;
            short[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            // lstTIDs stays null on every error return, so callers must check the returned error
            // before using it.
            lstTIDs = null;
            try
            {
                // Only the length of the changed array is used here: it sizes the all-true mask
                // given to UpdateTagList, so every part of the tag list is treated as changed. A
                // helper error stops the read before the database is touched.
                string sErr = AOLSystemHelper.GetArraysForTagList(out arrIndex, out arrTimestamp, out arrChanged);
                if (sErr.Length > 0) return sErr;
                // sOrderBy fixes the row order, and ColumnValues keeps that order in lstTIDs.
                sErr = ReadRS(xConfig, sPw, "SELECT " + sFieldList + " FROM Tags ORDER BY " + sOrderBy, out dt);
                if (sErr.Length > 0) return sErr;
                sErr = TheProjInfo.theTagGroup.UpdateTagList(AllChanged(arrChanged.Length), dt);
                if (sErr.Length > 0) return sErr;
                // ColumnValues leaves out rows whose TID is null.
                lstTIDs = ColumnValues(dt, "TID");
                return "";
            }
            finally
            {
                DisposeTable(ref dt);
            }
        }

        /// <summary>Keeps the TIDs whose type is in the TagTypes mask and whose name matches sFilter.</summary>
        private string FilterTIDs(List<string> lstTIDs, short TagTypes, string sFilter, out string sTIDs)
        {
            string sPat;
            Tag xTag;
            List<string> lstOut = new List<string>();
            sTIDs = "";
            // A null or empty filter becomes "*" so that it matches every name. FilterToPattern
            // turns the wildcard filter into the regular expression used below, and its error is
            // returned before any tag is checked.
            string sErr = StringUtils.FilterToPattern(string.IsNullOrEmpty(sFilter) ? "*" : sFilter, out sPat);
            if (sErr.Length > 0) return sErr;
            foreach (string sTID in lstTIDs)
            {
                // Tags are looked up in theTagGroup.dicTag, so this must run after the group has
                // been refreshed. A TID missing from the dictionary is skipped without an error.
                if (!TheProjInfo.theTagGroup.dicTag.TryGetValue(sTID, out xTag)) continue;
                // TagTypes is a bit mask: a tag passes when its TagType2 shares at least one bit
                // with it and its name matches the pattern, ignoring case. Example: with TagTypes
                // 5 (bits 1 and 4), a tag of type 4 passes and a tag of type 2 does not.
                if ((TagTypes & xTag.TagType2) > 0 && Regex.IsMatch(xTag.TagName.GetStringValue(), sPat, RegexOptions.IgnoreCase))
                    lstOut.Add(sTID);
            }
            // The result keeps the order of lstTIDs. When no tag matches, sTIDs is an empty string
            // and the method still succeeds.
            sTIDs = string.Join(AOLConstants.StringSemicolon, lstOut);
            return "";
        }

        /// <summary>Reads some Tags columns, then returns the filtered TIDs in the order of iOrderIndex.</summary>
        private string GetTagFieldsView(IAOLConfig xConfig, string sPw, string[] arrField, short iOrderIndex, short TagTypes, string sFilter, out string sTIDs, MethodBase xMethod)
        {
            string sErr = "";
            List<string> lstTIDs;
            sTIDs = "";
            try
            {
                // TagName and TagType are always read in addition to arrField, because the filter
                // step needs each tag's name and type.
                List<string> lstField = new List<string> { "TagName", "TagType" };
                lstField.AddRange(arrField);
                // iOrderIndex is mapped to a Tags column. An index that no field owns falls back
                // to [TID].
                string sOrderBy = GetOrderByField("Tags", iOrderIndex, "[TID]", "Tags");
                sErr = ReadTagsInto(xConfig, sPw, BuildFieldList("Tags", "TID", lstField), sOrderBy, out lstTIDs);
                // On a read error the filter step is skipped and sTIDs stays empty.
                if (sErr.Length > 0) goto Cleanup;
                sErr = FilterTIDs(lstTIDs, TagTypes, sFilter, out sTIDs);
            }
            catch (Exception ex)
            {
                // An exception becomes the error text with its message and stack trace, so callers
                // always get a string result and never see the throw.
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // AddRoutine appends the routine named by xMethod. That is the public caller passed in,
        // not this helper.
        Cleanup:
            return AddRoutine(sErr, xMethod);
        }

        /// <summary>Reads all variables into the variable group; dtVars keeps the rows in sOrderBy order.</summary>
        private string ReadVariablesInto(IAOLConfig xConfig, string sPw, string sOrderBy, out DataTable dtVars)
        {
            short[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            // The variable-related time-stamp keys are looked up only to size the all-true changed
            // mask given to InitVarList. A lookup error stops the read before the database is
            // touched.
            string sErr = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_VariableType", "Variables_MID", "Variables_XID" }, out arrIndex, out arrTimestamp, out arrChanged);
            // dtVars is set before the first return, so the out parameter is assigned on the error
            // path too.
            dtVars = null;
            if (sErr.Length > 0) return sErr;
            // dtVars is handed back to the caller, which owns it and is responsible for disposing
            // it. It is not disposed here.
            sErr = ReadRS(xConfig, sPw, "SELECT * FROM Variables ORDER BY " + sOrderBy, out dtVars);
            if (sErr.Length > 0) return sErr;
            return TheProjInfo.theVarGroup.InitVarList(dtVars, AllChanged(arrChanged.Length));
        }

        /// <summary>Reads a whole table ordered by sOrderBy into fnSet; lstIDs gets the sIDColumn values in that order.</summary>
        private string ReadTableInto(IAOLConfig xConfig, string sPw, string sTableName, string sOrderBy, Func<DataTable, string> fnSet, string sIDColumn, out List<string> lstIDs)
        {
            // Works like ReadTagsInto for any table. fnSet receives the rows and returns an error
            // string, and the table is disposed in finally after the IDs have been taken out.
            DataTable dt = null;
            lstIDs = null;
            try
            {
                string sErr = ReadRS(xConfig, sPw, "SELECT * FROM " + sTableName + " ORDER BY " + sOrderBy, out dt);
                if (sErr.Length > 0) return sErr;
                // fnSet runs before the IDs are collected, so an error from the group leaves
                // lstIDs null.
                sErr = fnSet(dt);
                if (sErr.Length > 0) return sErr;
                lstIDs = ColumnValues(dt, sIDColumn);
                return "";
            }
            finally
            {
                DisposeTable(ref dt);
            }
        }

        /// <summary>Reads a list table into its group; sIDs gets its IDs in the order of iOrderIndex.</summary>
        private string GetListView(IAOLConfig xConfig, string sPw, string sTableName, string sIDColumn, short iOrderIndex, Func<DataTable, string> fnSet, out string sIDs, MethodBase xMethod)
        {
            string sErr = "";
            List<string> lstIDs;
            sIDs = "";
            try
            {
                // The default order is the table's own ID column. For example, GetRunSequences
                // with an index that no field owns orders by [SeqID].
                string sOrderBy = GetOrderByField(sTableName, iOrderIndex, "[" + sIDColumn + "]", sTableName);
                sErr = ReadTableInto(xConfig, sPw, sTableName, sOrderBy, fnSet, sIDColumn, out lstIDs);
                if (sErr.Length > 0) goto Cleanup;
                // The IDs keep the ORDER BY order. An empty table gives an empty sIDs and success.
                sIDs = string.Join(AOLConstants.StringSemicolon, lstIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, xMethod);
        }
        #endregion

        #region Tags
        /// <summary>Refreshes the tag list: every column the first time, the list columns afterwards.</summary>
        public string GetTagList(IAOLConfig xConfig, bool bIsFirstTime)
        {
            string sErr = "";
            List<string> lstTIDs;
            try
            {
                // The first call reads every column. Later calls read only TID, TagName, TagType,
                // Description, Section and ValueDataType, plus any UserEntered companions.
                string sFields = bIsFirstTime ? "*" : BuildFieldList("Tags", "TID", new string[] { "TagName", "TagType", "Description", "Section", "ValueDataType" });
                // This method uses the Pw property for the password and always reads rows in TID
                // order.
                sErr = ReadTagsInto(xConfig, Pw, sFields, "[TID]", out lstTIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes the given tag columns.</summary>
        public string GetRSForTagFields(IAOLConfig xConfig, string sPw, List<string> lstFieldName, string sClientFolder)
        {
            string sErr = "";
            List<string> lstTIDs;
            try
            {
                // Only the listed fields plus TID are read, in TID order. Names in lstFieldName
                // that are empty or repeat TID are dropped by BuildFieldList.
                sErr = ReadTagsInto(xConfig, sPw, BuildFieldList("Tags", "TID", lstFieldName), "[TID]", out lstTIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes every tag column for a tag table view; sTIDs gets the view's tags (all of them when bGetAllIDs) in the order of iOrderIndex.</summary>
        public string GetRSForATagsView(IAOLConfig xConfig, string sPw, TagTableView xTagTableView, short iOrderIndex, bool bGetAllIDs, out string sTIDs, string sClientFolder)
        {
            string sErr = "";
            List<string> lstTIDs;
            sTIDs = "";
            try
            {
                string sOrderBy = GetOrderByField("Tags", iOrderIndex, "[TID]", "Tags");
                // Every column is read, unlike the field views, so the whole tag group is
                // refreshed before filtering.
                sErr = ReadTagsInto(xConfig, sPw, "*", sOrderBy, out lstTIDs);
                if (sErr.Length > 0) goto Cleanup;
                // With bGetAllIDs or no view, the mask TagTypeEnum.AnyType and the "*" filter
                // apply. Otherwise the view's own type mask and name filter narrow the list.
                if (bGetAllIDs || xTagTableView == null)
                    sErr = FilterTIDs(lstTIDs, (short)TagTypeEnum.AnyType, "*", out sTIDs);
                else
                    sErr = FilterTIDs(lstTIDs, xTagTableView.TagTypes, xTagTableView.Filter, out sTIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Tag definitions (name, description, type, section, data type, units).</summary>
        public string GetTagDef(IAOLConfig xConfig, string sPw, short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // These are this view's columns. GetTagFieldsView adds TagName and TagType, and
            // BuildFieldList adds TID and any UserEntered companions.
            return GetTagFieldsView(xConfig, sPw, new string[] { "Description", "Section", "ValueDataType", "UnitType", "SourceUnits", "DisplayUnits", "Validated", "OutPutToIMD" },
                iOrderIndex, TagTypes, sFilter, out sTIDs, MethodBase.GetCurrentMethod());
        }

        /// <summary>Tag averaging periods and the frozen-value check.</summary>
        public string GetTagAveragePeriodCheckFrozen(IAOLConfig xConfig, string sPw, short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            return GetTagFieldsView(xConfig, sPw, new string[] { "AveragePeriod", "AverageTag", "SSTimeSpan", "BadFlagFrozenValues" },
                iOrderIndex, TagTypes, sFilter, out sTIDs, MethodBase.GetCurrentMethod());
        }

        /// <summary>Tag CIM-IO settings and data sources.</summary>
        public string GetCimIO(IAOLConfig xConfig, string sPw, short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            return GetTagFieldsView(xConfig, sPw, new string[] { "CIMIODevice", "CIMIOSource", "CIMIOUnit", "CIMIOFormat", "DataSource", "UseDSForOnline", "ADSAValidated" },
                iOrderIndex, TagTypes, sFilter, out sTIDs, MethodBase.GetCurrentMethod());
        }

        /// <summary>Tag formulas.</summary>
        public string GetFormula(IAOLConfig xConfig, string sPw, short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            return GetTagFieldsView(xConfig, sPw, new string[] { "Formula", "Formula2" },
                iOrderIndex, TagTypes, sFilter, out sTIDs, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Variables
        /// <summary>Refreshes the variables for a variable table view; sVIDs gets the variables of model iMIDFilter (all models when 0) that pass the view's filter (all when bGetAllIDs), in the order of iOrderIndex.</summary>
        public string GetRSForAVariablesView(IAOLConfig xConfig, string sPw, VarTableView xVarTableView, short iOrderIndex, int iMIDFilter, bool bGetAllIDs, out string sVIDs, string sClientFolder)
        {
            string sErr = "";
            DataTable dt = null;
            string sPat;
            List<string> lstVIDs = new List<string>();
            sVIDs = "";
            try
            {
                // An unknown order index falls back to [VarID].
                string sOrderBy = GetOrderByField("Variables", iOrderIndex, "[VarID]", "Variables");
                // The whole Variables table is read in the chosen order into the variable group.
                // dt stays here for the row filter below and is disposed at Cleanup.
                sErr = ReadVariablesInto(xConfig, sPw, sOrderBy, out dt);
                if (sErr.Length > 0) goto Cleanup;

                // The view filter is skipped when all IDs are wanted, when there is no view, or
                // when its filter is empty. "*" is used instead.
                string sFilter = (bGetAllIDs || xVarTableView == null || string.IsNullOrEmpty(xVarTableView.Filter)) ? "*" : xVarTableView.Filter;
                sErr = StringUtils.FilterToPattern(sFilter, out sPat);
                if (sErr.Length > 0) goto Cleanup;

                foreach (DataRow r in dt.Rows)
                {
                    // An iMIDFilter of 0 or below keeps every model. Otherwise rows with a null
                    // MID or a different MID are skipped. Example: iMIDFilter 3 keeps only rows
                    // whose MID converts to 3.
                    if (iMIDFilter > 0 && (r["MID"] == DBNull.Value || Convert.ToInt32(r["MID"]) != iMIDFilter)) continue;
                    // A null Name is matched as the empty string.
                    if (!Regex.IsMatch(r["Name"] == DBNull.Value ? "" : r["Name"].ToString(), sPat, RegexOptions.IgnoreCase)) continue;
                    // The VarIDs are taken row by row, so they keep the ORDER BY order.
                    lstVIDs.Add(r["VarID"].ToString());
                }
                sVIDs = string.Join(AOLConstants.StringSemicolon, lstVIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dt);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Models
        /// <summary>Refreshes the model list.</summary>
        public string GetModelList(IAOLConfig xConfig, string sPw)
        {
            string sErr = "";
            DataTable dt = null;
            short[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            try
            {
                // The model-list arrays are passed on below together with the all-true mask. This
                // lets the model group record the index and time-stamp arrays along with the rows.
                sErr = AOLSystemHelper.GetArraysForModelList(out arrIndex, out arrTimestamp, out arrChanged);
                if (sErr.Length > 0) goto Cleanup;
                // Models are read in fixed MID order, so no order index applies here.
                sErr = ReadRS(xConfig, sPw, "SELECT * FROM Models ORDER BY [MID]", out dt);
                if (sErr.Length > 0) goto Cleanup;
                sErr = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(AllChanged(arrChanged.Length), dt, arrIndex, arrTimestamp);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dt);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes the models' schedule settings (watchdog, pre-run condition, last-run and status tags); sMIDs gets the MIDs in the order of iOrderIndex.</summary>
        public string GetModelScheduleDef(IAOLConfig xConfig, string sPw, short iOrderIndex, out string sMIDs)
        {
            string sErr = "";
            DataTable dt = null;
            short[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            sMIDs = "";
            try
            {
                sErr = AOLSystemHelper.GetArraysForModelList(out arrIndex, out arrTimestamp, out arrChanged);
                if (sErr.Length > 0) goto Cleanup;
                // Only the schedule columns plus MID and any UserEntered companions are read.
                string sFields = BuildFieldList("Models", "MID", new string[] { "ModelName", "RunOrder", "WatchDog", "PreRunCondition",
                    "DateOfLastSuccessfulRun", "TimeOfLastSuccessfulRun", "TagToResetAfterSuccRun", "ModelRunStatus" });
                // An unknown order index falls back to [MID].
                string sOrderBy = GetOrderByField("Models", iOrderIndex, "[MID]", "Models");
                sErr = ReadRS(xConfig, sPw, "SELECT " + sFields + " FROM Models ORDER BY " + sOrderBy, out dt);
                if (sErr.Length > 0) goto Cleanup;
                // This is the same group update as in GetModelList, here with only the schedule
                // columns in the table.
                sErr = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(AllChanged(arrChanged.Length), dt, arrIndex, arrTimestamp);
                if (sErr.Length > 0) goto Cleanup;
                // The MIDs come from the same table after the update, in ORDER BY order. Null MIDs
                // are skipped.
                sMIDs = string.Join(AOLConstants.StringSemicolon, ColumnValues(dt, "MID"));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dt);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Units
        /// <summary>Refreshes all units and unit types; when bNeedIDs, sIDs gets every UID in the order of iOrderIndex (an "AllUnits" order).</summary>
        public string GetAllUnits(IAOLConfig xConfig, string sPw, short iOrderIndex, bool bNeedIDs, out string sIDs)
        {
            string sErr = "";
            DataTable dtUnits = null, dtTypes = null, dtIDs = null;
            sIDs = "";
            try
            {
                // Units and unit types are both read, in fixed UID and ID order, before SetUnits
                // gets them together.
                sErr = ReadRS(xConfig, sPw, "SELECT * FROM Units ORDER BY UID", out dtUnits);
                if (sErr.Length > 0) goto Cleanup;
                sErr = ReadRS(xConfig, sPw, "SELECT * FROM UnitsTypes ORDER BY ID", out dtTypes);
                if (sErr.Length > 0) goto Cleanup;
                sErr = TheProjInfo.theUnitsGroup.SetUnits(dtUnits, dtTypes);
                if (sErr.Length > 0) goto Cleanup;

                // Without bNeedIDs the method ends here with sIDs empty, and the third query is
                // not run.
                if (!bNeedIDs) goto Cleanup;
                // The order index belongs to the "AllUnits" ordering and can name a field of
                // either table. Because two tables are given, GetOrderByField prefixes the table
                // name, as in "Units.[UID]", so the column is unambiguous in the join.
                string sOrderBy = GetOrderByField("AllUnits", iOrderIndex, "Units.[UID]", "Units", "UnitsTypes");
                // The inner join leaves out units whose TypeID has no UnitsTypes row, so sIDs can
                // list fewer units than SetUnits received.
                sErr = ReadRS(xConfig, sPw, "SELECT Units.UID FROM Units INNER JOIN UnitsTypes ON Units.TypeID = UnitsTypes.ID ORDER BY " + sOrderBy, out dtIDs);
                if (sErr.Length > 0) goto Cleanup;
                sIDs = string.Join(AOLConstants.StringSemicolon, ColumnValues(dtIDs, "UID"));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dtUnits);
            DisposeTable(ref dtTypes);
            DisposeTable(ref dtIDs);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Run sequences, result sets, data-conditioning runs, model run inputs, snapshots
        /// <summary>Refreshes the run sequences; sContent gets their SeqIDs in the order of iOrderIndex.</summary>
        public string GetRunSequences(IAOLConfig xConfig, string sPw, short iOrderIndex, out string sContent)
        {
            // GetListView reads RunSequences in the chosen order, hands it to SetRunSequences and
            // returns the SeqIDs. The three methods below follow the same pattern with their own
            // table and ID column.
            return GetListView(xConfig, sPw, "RunSequences", "SeqID", iOrderIndex, dt => TheProjInfo.theRunSequencesGroup.SetRunSequences(dt), out sContent, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes the data-conditioning runs; sContent gets their DCRunIDs in the order of iOrderIndex.</summary>
        public string GetDCRuns(IAOLConfig xConfig, string sPw, short iOrderIndex, out string sContent)
        {
            return GetListView(xConfig, sPw, "DCRuns", "DCRunID", iOrderIndex, dt => TheProjInfo.theDCRunsGroup.SetDCRuns(dt), out sContent, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes the model run inputs; sContent gets their IDs in the order of iOrderIndex.</summary>
        public string GetModelRunInputs(IAOLConfig xConfig, string sPw, short iOrderIndex, out string sContent)
        {
            return GetListView(xConfig, sPw, "ModelRunInputs", "ID", iOrderIndex, dt => TheProjInfo.theModelRunInputsGroup.SetModelRunInputs(dt), out sContent, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refreshes the snapshots; sContent gets their SnapshotIDs in the order of iOrderIndex.</summary>
        public string GetSnapshots(IAOLConfig xConfig, string sPw, TableView xTableView, short iOrderIndex, PChangeGroup xPChangeGroup, ResultSetsGroup xResultSetsGroup, out string sContent)
        {
            return GetListView(xConfig, sPw, "Snapshots", "SnapshotID", iOrderIndex, dt => TheProjInfo.theSnapshotsGroup.SetSnapshots(dt), out sContent, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Refreshes the result sets; sResultSetIDs gets, in the order of iOrderIndex, those of run
        /// sequence iSeqIDFilter (all when 0) whose name (a pending rename in xPChangeGroup first)
        /// matches sFilter. The list is kept per sequence in m_dicResultsetsUView.
        /// </summary>
        public string GetResultSets(TableView xTableView, IAOLConfig xConfig, string sPw, short iOrderIndex, PChangeGroup xPChangeGroup, int iSeqIDFilter, string sFilter, out string sResultSetIDs)
        {
            string sErr = "";
            DataTable dt = null;
            string sPat;
            List<string> lstIDs = new List<string>();
            sResultSetIDs = "";
            try
            {
                // An unknown order index falls back to [ResultSetID].
                string sOrderBy = GetOrderByField("ResultSets", iOrderIndex, "[ResultSetID]", "ResultSets");
                sErr = ReadRS(xConfig, sPw, "SELECT * FROM ResultSets ORDER BY " + sOrderBy, out dt);
                if (sErr.Length > 0) goto Cleanup;
                // The result-set group gets every row before filtering, so the filters below
                // narrow only the returned list, not the cached group.
                sErr = TheProjInfo.theResultSetsGroup.SetResultSets(dt);
                if (sErr.Length > 0) goto Cleanup;

                // A null or empty filter becomes "*".
                sErr = StringUtils.FilterToPattern(string.IsNullOrEmpty(sFilter) ? "*" : sFilter, out sPat);
                if (sErr.Length > 0) goto Cleanup;

                foreach (DataRow r in dt.Rows)
                {
                    string sID = r["ResultSetID"].ToString();
                    // An iSeqIDFilter of 0 or below keeps all sequences. Otherwise rows with a
                    // null SeqID or another SeqID are skipped.
                    if (iSeqIDFilter > 0 && (r["SeqID"] == DBNull.Value || Convert.ToInt32(r["SeqID"]) != iSeqIDFilter)) continue;
                    // A value from xPChangeGroup is preferred over the stored Name. With no change
                    // group, or when GetVal gives null or DBNull, the database Name is used.
                    // Example: a result set stored as "A" with pending value "B" is matched as
                    // "B".
                    object oName = xPChangeGroup == null ? null : xPChangeGroup.GetVal("ResultSets", "Name", sID, "");
                    if (oName == null || oName == DBNull.Value) oName = r["Name"];
                    if (!Regex.IsMatch(oName == DBNull.Value ? "" : oName.ToString(), sPat, RegexOptions.IgnoreCase)) continue;
                    lstIDs.Add(sID);
                }
                sResultSetIDs = string.Join(AOLConstants.StringSemicolon, lstIDs);
                // The list is stored in the static m_dicResultsetsUView under the filter as text,
                // such as "0" for all sequences. It replaces any earlier entry, and the dictionary
                // is shared by every ClientAppContent instance.
                m_dicResultsetsUView[iSeqIDFilter.ToString()] = sResultSetIDs;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dt);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
