/*
 * Keeps a client's cached state for the connected project: the ProjInfo groups, the password and
 * server name, run-input caches, the chosen CIM-IO settings, and tables that no group holds. Reads
 * go through ReadRS against an IAOLConfig and end either in a group setter or in
 * m_dicCachedTables. Each Complete*Update method wraps one full-table read in RunFullRead, which
 * turns exceptions into error strings and appends the routine name. The Update*AndTimestamp
 * methods apply rows the server already sent and then record its time stamps. Initialize, which
 * the constructor calls, must run before any read, because it creates the groups and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// The content every client application keeps about the connected project: the project
    /// cache (ProjInfo), password and server name, run-input caches, and the reads that bring
    /// the cache up to date from the configuration database.
    /// </summary>
    public partial class ClientAppContent : AppContentBase
    {
        #region Data members
        /// <summary>Result-set ID lists shown per run sequence, keyed by SeqID.</summary>
        public static Dictionary<string, object> m_dicResultsetsUView = new Dictionary<string, object>();

        /// <summary>Data-conditioning run inputs, keyed by the upper-cased run name.</summary>
        public Dictionary<string, DCRunInputs> m_dicDCRunNameUDCRunInputs;
        /// <summary>Model run inputs, keyed by the upper-cased name.</summary>
        public Dictionary<string, ModelRunInputs> m_dicModelRunNameUModelRunInputs;
        /// <summary>
        /// These are the run inputs currently in use. RemoveDCRunInputFromCache clears the
        /// data-conditioning one when its name matches.
        /// </summary>
        public DCRunInputs m_CurrentDCRunInputs;
        public ModelRunInputs m_CurrentModelRunInputs;

        /// <summary>The CIM-IO settings currently chosen for tags.</summary>
        public string m_CurrentDevice;
        public string m_CurrentSource;
        public string m_CurrentUnit;
        public string m_CurrentFormat;

        /// <summary>Tables that no ProjInfo group holds, keyed by the upper-cased table name.</summary>
        public Dictionary<string, DataTable> m_dicCachedTables;

        /// <summary>The project cache.</summary>
        public ProjInfo TheProjInfo { get; set; }

        /// <summary>The project password.</summary>
        public string Pw { get; set; }

        /// <summary>The server the client is connected to.</summary>
        public string AOLServerName { get; set; }

        /// <summary>True when the server is this machine.</summary>
        public bool IsLocalServer
        {
            get
            {
                bool bLocal;
                // An empty server name counts as local, and that is the state right after
                // Initialize.
                if (string.IsNullOrEmpty(AOLServerName)) return true;
                // When NetUtils reports an error the server is treated as remote. Otherwise its
                // local check decides.
                if (NetUtils.IsLocalHost(AOLServerName, out bLocal).Length > 0) return false;
                return bLocal;
            }
        }

        /// <summary>The user running the client.</summary>
        public static string UserName
        {
            get { return Environment.UserName; }
        }
        #endregion

        #region Construction
        public ClientAppContent()
        {
            // Initialize creates every cache, so a new instance is ready for reads.
            Initialize();
        }

        /// <summary>Starts from an empty project cache and no connection data.</summary>
        public void Initialize()
        {
            // Calling Initialize again replaces the project cache, the dictionaries and the
            // current selections with new empty ones.
            TheProjInfo = new ProjInfo();
            Pw = "";
            AOLServerName = "";
            m_dicDCRunNameUDCRunInputs = new Dictionary<string, DCRunInputs>();
            m_dicModelRunNameUModelRunInputs = new Dictionary<string, ModelRunInputs>();
            m_CurrentDCRunInputs = null;
            m_CurrentModelRunInputs = null;
            m_CurrentDevice = "";
            m_CurrentSource = "";
            m_CurrentUnit = "";
            m_CurrentFormat = "";
            m_dicCachedTables = new Dictionary<string, DataTable>();
        }
        #endregion

        #region Helpers
        /// <summary>Appends the routine suffix of the calling method to a non-empty error.</summary>
        private static string AddRoutine(string sErr, MethodBase xMethod)
        {
            // An empty input comes back unchanged, so success stays an empty string. An error
            // gains a line naming the reflected type and the MethodBase.ToString text of the
            // method, which includes its return type and parameter types.
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }

        /// <summary>
        /// Clears the rows, disposes the table and sets the caller's variable to null, so a second
        /// call on the same variable does nothing.
        /// </summary>
        private static void DisposeTable(ref DataTable dt)
        {
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
        }

        /// <summary>
        /// Builds an all-true changed mask of the given length, so a group update treats every part
        /// as changed. Example: 3 gives {true, true, true}, and 0 gives an empty array.
        /// </summary>
        private static bool[] AllChanged(int iCount)
        {
            bool[] arr = new bool[iCount];
            for (int i = 0; i < iCount; i++) arr[i] = true;
            return arr;
        }

        /// <summary>Reads a record set; a missing table comes back as an empty one.</summary>
        private static string ReadRS(IAOLConfig xConfig, string sPw, string sSQL, out DataTable dt)
        {
            // A null password is sent as an empty string.
            string sErr = xConfig.GetCliRS(sPw ?? "", sSQL, out dt);
            // A successful call that yields no table becomes an empty DataTable, so callers can
            // walk dt.Rows without a null check. On error, dt is left as GetCliRS set it.
            if (sErr.Length == 0 && dt == null) dt = new DataTable();
            return sErr;
        }

        /// <summary>
        /// The ORDER BY column for an order index of sOrderTable, looked up among the fields of
        /// the given database tables; sDefault when no field has that order index.
        /// </summary>
        private static string GetOrderByField(string sOrderTable, short iOrderIndex, string sDefault, params string[] arrDBTable)
        {
            AOLTableInfo xInfo;
            // Tables are tried in the given order, and within each table the first field, in key
            // order, whose order index equals iOrderIndex wins. With one table the result is just
            // "[Field]". With more than one it is qualified, as in "Units.[UID]".
            foreach (string sTable in arrDBTable)
            {
                // Table names are looked up upper-cased, and a table unknown to dicAOLTableInfo is
                // skipped.
                if (!AOLSystemHelper.dicAOLTableInfo.TryGetValue(sTable.ToUpper(), out xInfo)) continue;
                foreach (string sFld in xInfo.dicAOLFieldInfo.Keys)
                {
                    if (AOLSystemHelper.GetOrderIndex(sOrderTable, sFld) == iOrderIndex)
                        return (arrDBTable.Length > 1 ? sTable + "." : "") + "[" + sFld + "]";
                }
            }
            return sDefault;
        }

        /// <summary>The values of one column, in row order.</summary>
        private static List<string> ColumnValues(DataTable dt, string sColumn)
        {
            List<string> lst = new List<string>();
            foreach (DataRow r in dt.Rows)
            {
                // Null cells are skipped, so the list can be shorter than the row count.
                if (r[sColumn] != DBNull.Value) lst.Add(r[sColumn].ToString());
            }
            return lst;
        }
        #endregion

        #region Timestamped cache updates
        /// <summary>The time-stamp arrays that go with the tag list.</summary>
        public string GetIndexTimestampChangedArraysForTag(out short[] arrIndex, out double[] arrTimestamp, out bool[] arrChanged)
        {
            string sErr = "";
            // The out arrays are set to null first, so they are assigned even when the helper
            // throws.
            arrIndex = null; arrTimestamp = null; arrChanged = null;
            try
            {
                sErr = AOLSystemHelper.GetArraysForTagList(out arrIndex, out arrTimestamp, out arrChanged);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Applies the tag rows the server sent, then keeps the server's time stamps of the changed parts.</summary>
        public string UpdateTagListAndTimestamp(short[] arrIndex, double[] arrTimestamp, bool[] arrChanged, DataTable dtTags)
        {
            string sErr = "";
            try
            {
                // A null table means there is nothing to apply. The method returns success without
                // touching the time stamps.
                if (dtTags == null) goto Cleanup;
                sErr = TheProjInfo.theTagGroup.UpdateTagList(arrChanged, dtTags);
                if (sErr.Length > 0) goto Cleanup;
                // Time stamps are stored only after the tag group accepted the rows, so a failed
                // update leaves the previous stamps in place.
                sErr = AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Applies the model rows the server sent; the model group keeps the time stamps.</summary>
        public string UpdateModelListAndTimestamp(short[] arrIndex, double[] arrTimestamp, bool[] arrChanged, DataTable dtModels)
        {
            string sErr = "";
            try
            {
                // Unlike the tag update, the stamps go to the model group together with the rows.
                // A null table returns success.
                if (dtModels != null)
                    sErr = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(arrChanged, dtModels, arrIndex, arrTimestamp);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Applies the custom units the server sent (null: unchanged) and keeps its units time stamp.</summary>
        public string UpdateUnitsAndTimestamp(short iIndex, double dTimestamp, DataTable dtUnits)
        {
            string sErr = "";
            try
            {
                // A null table means the units are unchanged, and the method returns success.
                if (dtUnits == null) goto Cleanup;
                sErr = TheProjInfo.theUnitsGroup.SetCustomUnits(dtUnits);
                if (sErr.Length > 0) goto Cleanup;
                // The time stamp at iIndex is set only after SetCustomUnits succeeds.
                AOLSystemHelper.SetCfgTimeStampByIndex(iIndex, dTimestamp);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Drops the cached inputs of a data-conditioning run.</summary>
        public string RemoveDCRunInputFromCache(string sDCRunName)
        {
            string sErr = "";
            try
            {
                // Names are compared upper-cased to match the dictionary keys, and a null name
                // becomes "".
                string sNameU = (sDCRunName ?? "").ToUpper();
                if (m_CurrentDCRunInputs != null && m_CurrentDCRunInputs.NameU == sNameU)
                    m_CurrentDCRunInputs = null;
                if (m_dicDCRunNameUDCRunInputs.ContainsKey(sNameU))
                    m_dicDCRunNameUDCRunInputs.Remove(sNameU);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Whole-table reads
        /// <summary>Reads a whole table into its ProjInfo group.</summary>
        public string GetWholeTable(IAOLConfig xConfig, string sTableName)
        {
            string sErr = "";
            DataTable dt = null;
            try
            {
                // Only the seven listed table names are accepted, in any letter case. Any other
                // name returns the localized unexpected-table error without reading.
                string sTableU = (sTableName ?? "").ToUpper();
                switch (sTableU)
                {
                    case "SECTIONS": case "SIGTIDS": case "SIGTIDMIDS": case "CASESCRIPTS":
                    case "JOURNALS": case "READSUPSCRIPTS": case "XFILES":
                        break;
                    default:
                        sErr = string.Format(AOLLocalization.Properties.Resources.UnexpectedTableNameEncountered, sTableName);
                        goto Cleanup;
                }

                // The SQL uses the name as given, while both switches use the upper-cased form.
                sErr = ReadRS(xConfig, Pw, "SELECT * FROM " + sTableName, out dt);
                if (sErr.Length > 0) goto Cleanup;

                // Each accepted name goes to its own group setter, and the setter's error string
                // becomes the result.
                switch (sTableU)
                {
                    case "SECTIONS": sErr = TheProjInfo.theSectionsGroup.SetSections(dt); break;
                    case "SIGTIDS": sErr = TheProjInfo.theSigTIDsGroup.SetSigTIDs(dt); break;
                    case "SIGTIDMIDS": sErr = TheProjInfo.theSigTIDMIDsGroup.SetSigTIDMIDs(dt); break;
                    case "CASESCRIPTS": sErr = TheProjInfo.theCaseScriptsGroup.SetCaseScripts(dt); break;
                    case "JOURNALS": sErr = TheProjInfo.theJournalsGroup.SetJournals(dt); break;
                    case "READSUPSCRIPTS": sErr = TheProjInfo.theReadSupScriptsGroup.SetReadSupScripts(dt); break;
                    case "XFILES": sErr = TheProjInfo.theXfilesGroup.SetXfiles(dt); break;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            DisposeTable(ref dt);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Reads a whole table, ordered by sOrderBy, and hands it to fnSet.</summary>
        private string ReadTableInto(IAOLConfig xConfig, string sPw, string sTableName, string sOrderBy, Func<DataTable, string> fnSet)
        {
            DataTable dt = null;
            // An empty sOrderBy leaves out the ORDER BY clause, as Setup and SigTIDMIDs use it.
            string sErr = ReadRS(xConfig, sPw, "SELECT * FROM " + sTableName + (sOrderBy.Length > 0 ? " ORDER BY " + sOrderBy : ""), out dt);
            try
            {
                // fnSet is called only after a successful read. The table is disposed in finally
                // either way, so a setter must copy whatever it keeps.
                if (sErr.Length == 0) sErr = fnSet(dt);
            }
            finally
            {
                DisposeTable(ref dt);
            }
            return sErr;
        }

        /// <summary>Reads a whole table that no ProjInfo group holds into m_dicCachedTables.</summary>
        private string ReadTableIntoCache(IAOLConfig xConfig, string sPw, string sTableName)
        {
            DataTable dt;
            // On a read error the earlier cached table, if any, stays in place untouched.
            string sErr = ReadRS(xConfig, sPw, "SELECT * FROM " + sTableName, out dt);
            if (sErr.Length > 0) return sErr;
            DataTable dtOld;
            string sKey = sTableName.ToUpper();
            // The old table is disposed only once the new read has succeeded. The new table is not
            // disposed, because it becomes the cache entry.
            if (m_dicCachedTables.TryGetValue(sKey, out dtOld)) DisposeTable(ref dtOld);
            // The table is named as the caller spelled it, while the key is the upper-cased name,
            // for example "PATTERNS" for "Patterns".
            dt.TableName = sTableName;
            m_dicCachedTables[sKey] = dt;
            return "";
        }

        /// <summary>
        /// Represents a parameterless read that returns an error string, so RunFullRead can wrap
        /// any lambda.
        /// </summary>
        private delegate string FullRead();

        /// <summary>
        /// Runs one read, turns an exception into its message plus stack trace, and tags any error
        /// with xMethod, the public Complete* method.
        /// </summary>
        private static string RunFullRead(FullRead fn, MethodBase xMethod)
        {
            string sErr;
            try
            {
                sErr = fn();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, xMethod);
        }
        #endregion

        #region Complete updates
        public string CompleteModelUpdate(IAOLConfig xConfig)
        {
            // Reads all models through GetModelList using the Pw property. An error is tagged
            // twice, once by GetModelList and once by this method.
            return RunFullRead(() => GetModelList(xConfig, Pw), MethodBase.GetCurrentMethod());
        }

        public string CompleteSetupUpdate(IAOLConfig xConfig, string sPw)
        {
            // Setup is read without an ORDER BY.
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "Setup", "", dt => TheProjInfo.theSetupGroup.SetSetup(dt)), MethodBase.GetCurrentMethod());
        }

        /// <summary>Reads the setup, which holds the plant-data settings.</summary>
        public string GetSetupForPlantData(IAOLConfig xConfig, string sPw)
        {
            // This is the same read as CompleteSetupUpdate, so an error names CompleteSetupUpdate
            // as its routine.
            return CompleteSetupUpdate(xConfig, sPw);
        }

        public string CompleteTagUpdate(IAOLConfig xConfig, string sPw)
        {
            // Reads every tag column in TID order. The TID list is not kept.
            return RunFullRead(() => ReadTagsInto(xConfig, sPw, "*", "[TID]", out _), MethodBase.GetCurrentMethod());
        }

        public string CompleteVariableUpdate(IAOLConfig xConfig, string sPw)
        {
            // The whole Variables table is read in VarID order into the variable group.
            return RunFullRead(() => ReadVariablesInto(xConfig, sPw, "[VarID]", out _), MethodBase.GetCurrentMethod());
        }

        public string CompleteRunSequenceUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "RunSequences", "[SeqID]", dt => TheProjInfo.theRunSequencesGroup.SetRunSequences(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteResultSetUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "ResultSets", "[ResultSetID]", dt => TheProjInfo.theResultSetsGroup.SetResultSets(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteDCRunUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "DCRuns", "[DCRunID]", dt => TheProjInfo.theDCRunsGroup.SetDCRuns(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteBadDataSliceUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "BadDataSlices", "[AutoID]", dt => TheProjInfo.theBadDataSlicesGroup.SetBadDataSlices(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteSigTIDMIDUpdate(IAOLConfig xConfig, string sPw)
        {
            // SigTIDMIDs is read without an ORDER BY.
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "SigTIDMIDs", "", dt => TheProjInfo.theSigTIDMIDsGroup.SetSigTIDMIDs(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteResultsPlotUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "ResultsPlots", "[ID]", dt => TheProjInfo.theResultsPlotsGroup.SetResultsPlots(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteModelRunInputUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "ModelRunInputs", "[ID]", dt => TheProjInfo.theModelRunInputsGroup.SetModelRunInputs(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteSnapshotUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableInto(xConfig, sPw, "Snapshots", "[SnapshotID]", dt => TheProjInfo.theSnapshotsGroup.SetSnapshots(dt)), MethodBase.GetCurrentMethod());
        }

        public string CompleteBadDataSliceTagUpdate(IAOLConfig xConfig, string sPw)
        {
            // This and the reads below store the table in m_dicCachedTables instead of a ProjInfo
            // group, keyed by the upper-cased name, for example "BADDATASLICETAGS".
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "BadDataSliceTags"), MethodBase.GetCurrentMethod());
        }

        public string CompletePatternUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "Patterns"), MethodBase.GetCurrentMethod());
        }

        public string CompletePatternTagUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "PatternTags"), MethodBase.GetCurrentMethod());
        }

        public string CompletePatternMatchUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "PatternMatchs"), MethodBase.GetCurrentMethod());
        }

        public string CompleteTrainingObjTagUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "TrainingObjTags"), MethodBase.GetCurrentMethod());
        }

        public string CompleteTrainedVarUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "TrainedVars"), MethodBase.GetCurrentMethod());
        }

        public string CompleteTrainingObjectUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "TrainingObjects"), MethodBase.GetCurrentMethod());
        }

        public string CompleteTrainingResultUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "TrainingResults"), MethodBase.GetCurrentMethod());
        }

        public string CompleteNNLayerUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "NNLayers"), MethodBase.GetCurrentMethod());
        }

        public string CompleteCleanupSpecUpdate(IAOLConfig xConfig, string sPw)
        {
            return RunFullRead(() => ReadTableIntoCache(xConfig, sPw, "CleanupSpecs"), MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
