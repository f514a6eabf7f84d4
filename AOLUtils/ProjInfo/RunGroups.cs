using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AOLUtils
{
    #region Snapshots
    /// <summary>A cached row of Snapshots.</summary>
    public class Snapshot : ProjRecord
    {
        public int SnapshotID { get { return IntVal("SnapshotID"); } }
        public FieldValue Name { get { return Fld("Name"); } }
        /// <summary>One of the SnapshotType values.</summary>
        public int SnapshotType { get { return IntVal("SnapshotType"); } }
    }

    /// <summary>The cached Snapshots, by SnapshotID text.</summary>
    public class SnapshotsGroup : RecordGroup<Snapshot>
    {
        public SnapshotsGroup() : base("Snapshots", "Snapshots", "SnapshotID", "Name")
        {
        }

        public Dictionary<string, Snapshot> dicSnapshot { get { return m_dic; } }

        /// <summary>Refills the snapshots from the whole Snapshots table.</summary>
        public string SetSnapshots(DataTable dt)
        {
            return Replace(dt);
        }

        public bool NameExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        public string RenameSnapshotName(string sSnapshotID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sSnapshotID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Result sets
    /// <summary>A cached row of ResultSets.</summary>
    public class ResultSet : ProjRecord
    {
        public int ResultSetID { get { return IntVal("ResultSetID"); } }
        public string ConditionedDatasetName { get { return StrVal("ConditionedDatasetName"); } }
        public int PreRunSnapshotID { get { return IntVal("PreRunSnapshotID"); } }
        public int PostRunSnapshotID { get { return IntVal("PostRunSnapshotID"); } }
        public int ModelRunInputID { get { return IntVal("ModelRunInputID"); } }
    }

    /// <summary>The cached ResultSets, by ResultSetID text.</summary>
    public class ResultSetsGroup : RecordGroup<ResultSet>
    {
        public ResultSetsGroup() : base("ResultSets", "ResultSets", "ResultSetID", "Name")
        {
        }

        public Dictionary<string, ResultSet> dicResultSet { get { return m_dic; } }

        /// <summary>Refills the result sets from the whole ResultSets table.</summary>
        public string SetResultSets(DataTable dt)
        {
            return Replace(dt);
        }

        public bool ResultSetNameExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>The name of result set iResultSetID, "" when it is not cached.</summary>
        public string GetResultSetNameByResultSetID(int iResultSetID)
        {
            return NameOf(iResultSetID.ToString());
        }

        /// <summary>iResultSetID = the result set whose pre-run snapshot is iSnapshotID, 0 when there is none.</summary>
        public string GetResultSetIDByPreRunSnapshotID(int iSnapshotID, out int iResultSetID)
        {
            string sErr = "";
            iResultSetID = 0;
            try
            {
                ResultSet x = m_dic.Values.FirstOrDefault(r => r.PreRunSnapshotID == iSnapshotID);
                if (x != null) iResultSetID = x.ResultSetID;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameAResultSet(string sResultSetID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sResultSetID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Run sequences
    /// <summary>A cached row of RunSequences.</summary>
    public class RunSequence : ProjRecord
    {
    }

    /// <summary>The cached RunSequences, by SeqID text.</summary>
    public class RunSequencesGroup : RecordGroup<RunSequence>
    {
        public RunSequencesGroup() : base("RunSequences", "RunSequences", "SeqID", "Name")
        {
        }

        /// <summary>Refills the run sequences from the whole RunSequences table.</summary>
        public string SetRunSequences(DataTable dt)
        {
            return Replace(dt);
        }

        public bool RunSeqNameExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>sName = the name of sequence sSeqID, "" when it is not cached.</summary>
        public string GetSeqRunNameBySID(string sSeqID, out string sName)
        {
            string sErr = "";
            sName = "";
            try
            {
                sName = NameOf(sSeqID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameASequence(string sSeqID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sSeqID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Data conditioning runs
    /// <summary>A cached row of DCRuns.</summary>
    public class DCRun : ProjRecord
    {
    }

    /// <summary>The cached DCRuns, by DCRunID text.</summary>
    public class DCRunsGroup : RecordGroup<DCRun>
    {
        public DCRunsGroup() : base("DCRuns", "DCRuns", "DCRunID", "Name")
        {
        }

        /// <summary>The runs (DCRun) by upper-cased name.</summary>
        public Dictionary<string, object> dicDCRunByName
        {
            get { return ByName.ToDictionary(p => p.Key, p => (object)p.Value); }
        }

        /// <summary>Refills the runs from the whole DCRuns table.</summary>
        public string SetDCRuns(DataTable dt)
        {
            return Replace(dt);
        }

        public string NameExists(string sName, out bool bExists)
        {
            string sErr = "";
            bExists = false;
            try
            {
                bExists = RecordByName(sName) != null;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameDCRun(string sDCRunID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sDCRunID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Results plots
    /// <summary>A cached row of ResultsPlots.</summary>
    public class ResultsPlot : ProjRecord
    {
    }

    /// <summary>The cached ResultsPlots, by ID text.</summary>
    public class ResultsPlotsGroup : RecordGroup<ResultsPlot>
    {
        public ResultsPlotsGroup() : base("ResultsPlots", "ResultsPlots", "ID", "Name")
        {
        }

        /// <summary>Refills the plots from the whole ResultsPlots table.</summary>
        public string SetResultsPlots(DataTable dt)
        {
            return Replace(dt);
        }

        public bool ResultsPlotNameExist(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>Renames plot sID.</summary>
        public string RenameAResultSet(string sID, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Sets fields of plot sID from the values written to the database.</summary>
        public string EditResultsPlot(string sID, string[] arrFieldName, string[] arrValue)
        {
            string sErr = "";
            try
            {
                EditFields(sID, arrFieldName, arrValue);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Model run inputs
    /// <summary>A cached row of ModelRunInputs.</summary>
    public class ModelRunInput : ProjRecord
    {
        public int ID { get { return IntVal("ID"); } }
        public string Name { get { return StrVal("Name"); } }
    }

    /// <summary>The cached ModelRunInputs, by ID text.</summary>
    public class ModelRunInputsGroup : RecordGroup<ModelRunInput>
    {
        public ModelRunInputsGroup() : base("ModelRunInputs", "ModelRunInputs", "ID", "Name")
        {
        }

        public Dictionary<string, ModelRunInput> dicModelRunInput { get { return m_dic; } }

        /// <summary>The inputs (ModelRunInput) by upper-cased name.</summary>
        public Dictionary<string, object> dicModelRunInputByName
        {
            get { return ByName.ToDictionary(p => p.Key, p => (object)p.Value); }
        }

        /// <summary>Refills the inputs from the whole ModelRunInputs table.</summary>
        public string SetModelRunInputs(DataTable dt)
        {
            return Replace(dt);
        }
    }
    #endregion

    #region Bad data slices
    /// <summary>A cached row of BadDataSlices.</summary>
    public class BadDataSlice : ProjRecord
    {
    }

    /// <summary>The cached BadDataSlices, by AutoID text.</summary>
    public class BadDataSlicesGroup : RecordGroup<BadDataSlice>
    {
        public BadDataSlicesGroup() : base("BadDataSlices", "BadDataSlices", "AutoID", "Name")
        {
        }

        /// <summary>Refills the slices from the whole BadDataSlices table.</summary>
        public string SetBadDataSlices(DataTable dt)
        {
            return Replace(dt);
        }

        /// <summary>Sets fields of slice sAutoID from the values written to the database.</summary>
        public string EditBadDataSlice(string sAutoID, string[] arrFieldName, string[] arrValue)
        {
            string sErr = "";
            try
            {
                EditFields(sAutoID, arrFieldName, arrValue);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
    #endregion

    #region Setup
    /// <summary>The project's Setup row.</summary>
    public class Setup : ProjRecord
    {
    }

    /// <summary>The cached Setup table (one row).</summary>
    public class SetupGroup : RecordGroup<Setup>
    {
        private readonly Setup m_xEmpty = new Setup();

        public SetupGroup() : base("Setup", "Setup", "ID", "")
        {
        }

        /// <summary>The Setup row (an empty one until the table is read).</summary>
        public Setup theSetup
        {
            get { return m_dic.Count > 0 ? m_dic.Values.First() : m_xEmpty; }
        }

        /// <summary>Refills the setup from the Setup table.</summary>
        public string SetSetup(DataTable dt)
        {
            string sErr = "";
            try
            {
                if (dt != null && !dt.Columns.Contains("ID"))
                {
                    m_dic.Clear();
                    if (dt.Rows.Count > 0)
                    {
                        Setup x = new Setup();
                        x.m_sKey = "";
                        x.LoadRow(dt.Rows[0]);
                        m_dic.Add("", x);
                    }
                    Changed(true);
                }
                else
                {
                    sErr = Replace(dt);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        internal override ProjRecord FindRecord(string sID, string sID2)
        {
            if (string.IsNullOrEmpty(sID)) return m_dic.Count > 0 ? theSetup : null;
            return base.FindRecord(sID, sID2);
        }
    }
    #endregion
}
