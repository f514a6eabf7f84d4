using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>A cached row of Models, with the client-side run and VDB information.</summary>
    public class Model : ProjRecord
    {
        private DateTime m_dtVDBTimeStamp = DateTime.MinValue;
        private int m_nVDBBlocks = -1;
        private int m_nVDBVars = -1;

        public int MIDB { get { return IntVal("MID"); } }
        public FieldValue ModelName { get { return Fld("ModelName"); } }
        public FieldValue ModelPath { get { return Fld("ModelPath"); } }
        public FieldValue APRunType { get { return Fld("APRunType"); } }
        public FieldValue RunModelInRTOMode { get { return Fld("RunModelInRTOMode"); } }
        public string ObjectList { get { return StrVal("ObjectList"); } }
        public FieldValue WatchDog { get { return Fld("WatchDog"); } }
        public FieldValue PreRunCondition { get { return Fld("PreRunCondition"); } }
        public FieldValue DateOfLastSuccessfulRun { get { return Fld("DateOfLastSuccessfulRun"); } }
        public FieldValue TimeOfLastSuccessfulRun { get { return Fld("TimeOfLastSuccessfulRun"); } }
        public FieldValue TagToResetAfterSuccRun { get { return Fld("TagToResetAfterSuccRun"); } }
        public FieldValue ModelRunStatus { get { return Fld("ModelRunStatus"); } }

        /// <summary>When the engine last reported a completed run of the model.</summary>
        public DateTime LastRunCompleted { get; set; }

        /// <summary>The VDB state last read (MinValue and -1 counts until then).</summary>
        public void GetVDBInfo(out DateTime dtTimeStamp, out int nBlocks, out int nVars)
        {
            dtTimeStamp = m_dtVDBTimeStamp;
            nBlocks = m_nVDBBlocks;
            nVars = m_nVDBVars;
        }

        public void SetVDBInfo(DateTime dtTimeStamp, int nBlocks, int nVars)
        {
            m_dtVDBTimeStamp = dtTimeStamp;
            m_nVDBBlocks = nBlocks;
            m_nVDBVars = nVars;
        }
    }

    /// <summary>The cached Models, by MID text. ModelChanged is raised when models are added, removed or renamed.</summary>
    public class ModelGroup : RecordGroup<Model>
    {
        private static readonly string[] s_arrLinkFld = { "WatchDog", "PreRunCondition", "DateOfLastSuccessfulRun", "TimeOfLastSuccessfulRun", "TagToResetAfterSuccRun", "ModelRunStatus" };

        public ModelGroup() : base("Models", "Models", "MID", "ModelName")
        {
        }

        public Dictionary<string, Model> dicModel { get { return m_dic; } }

        public event EventHandler ModelChanged;

        internal override void Changed(bool bListChanged)
        {
            base.Changed(bListChanged);
            if (bListChanged && ModelChanged != null) ModelChanged(this, EventArgs.Empty);
        }

        #region Loading
        /// <summary>Takes the model rows of dt, then stores the time stamps of the changed parts.</summary>
        public string UpdateModelListAndTimestamps(bool[] arrChanged, DataTable dt, short[] arrIndex, double[] arrTimestamp)
        {
            string sErr = "";
            try
            {
                Merge(dt, IsFullList(arrChanged));
                sErr = AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Takes the model rows of dt; sMIDs = all MIDs in the order iOrder.</summary>
        public string SetModelSelector(short iOrder, bool[] arrChanged, DataTable dt, out string sMIDs)
        {
            string sErr = "";
            sMIDs = "";
            try
            {
                Merge(dt, IsFullList(arrChanged));
                sMIDs = BuildOrder(iOrder);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Takes the full specification of the models in dt.</summary>
        public string SetModelSpec(DataTable dt)
        {
            string sErr = "";
            try
            {
                Merge(dt, false);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Takes the tag link fields of the models in dt.</summary>
        public string SetModelTagLink(DataTable dt, bool[] arrChanged)
        {
            return MergeChanged(dt, arrChanged, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refills the models from a text table (MID and ModelName columns at least).</summary>
        public string SetTextModels(string sText)
        {
            return ReplaceFromText(sText, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Lookups
        /// <summary>The MID of model sModelName (case-blind), 0 when there is none.</summary>
        public int GetMIDByModelName(string sModelName)
        {
            Model x = RecordByName(sModelName);
            return x == null ? 0 : x.MIDB;
        }

        /// <summary>sModelName = the name of model sMID, "" when it is not cached.</summary>
        public string GetModelNameByMID(string sMID, out string sModelName)
        {
            string sErr = "";
            sModelName = "";
            try
            {
                sModelName = NameOf(sMID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public bool NameExists(string sModelName)
        {
            return RecordByName(sModelName) != null;
        }

        /// <summary>"[TID]" of every tag a model refers to.</summary>
        public string AllTagLinks(out string sLinks)
        {
            string sErr = "";
            sLinks = "";
            try
            {
                sLinks = TagLinks(s_arrLinkFld, new string[0]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameAModel(string sMID, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sMID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }

    /// <summary>A cached row of Forms.</summary>
    public class FormB : ProjRecord
    {
        public int FID { get { return IntVal("FID"); } }
        public FieldValue FormName { get { return Fld("FormName"); } }
    }

    /// <summary>The cached Forms, by FID text. FormListChanged is raised when forms are added, removed or renamed.</summary>
    public class FormGroup : RecordGroup<FormB>
    {
        public FormGroup() : base("Forms", "Forms", "FID", "FormName")
        {
        }

        public Dictionary<string, FormB> dicForm { get { return m_dic; } }

        public event EventHandler FormListChanged;

        internal override void Changed(bool bListChanged)
        {
            base.Changed(bListChanged);
            if (bListChanged && FormListChanged != null) FormListChanged(this, EventArgs.Empty);
        }

        /// <summary>Takes the form rows of dt and builds the order iOrder.</summary>
        public string SetFormList(short iOrder, DataTable dt, bool[] arrChanged)
        {
            string sErr = "";
            try
            {
                Merge(dt, IsFullList(arrChanged));
                BuildOrder(iOrder);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refills the forms from the whole Forms table.</summary>
        public string SetForms(DataTable dt, bool[] arrChanged)
        {
            return Replace(dt);
        }

        /// <summary>Refills the forms from a text table (FID and FormName columns at least).</summary>
        public string SetTextForms(string sText)
        {
            return ReplaceFromText(sText, MethodBase.GetCurrentMethod());
        }

        public bool FormNameExists(string sFormName)
        {
            return RecordByName(sFormName) != null;
        }

        /// <summary>The FID of form sFormName (case-blind), 0 when there is none.</summary>
        public int GetFIDByName(string sFormName)
        {
            FormB x = RecordByName(sFormName);
            return x == null ? 0 : x.FID;
        }

        /// <summary>sFormName = the name of form sFID, "" when it is not cached.</summary>
        public string GetFormNameByFID(string sFID, out string sFormName)
        {
            string sErr = "";
            sFormName = "";
            try
            {
                sFormName = NameOf(sFID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameAForm(string sFID, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sFID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Removes the forms named sFormName (none is no error).</summary>
        public string DeleteAForm(string sFormName)
        {
            string sErr = "";
            try
            {
                List<string> lst = new List<string>();
                foreach (FormB x in m_dic.Values)
                    if (string.Equals(x.FormName.GetStringValue(), sFormName, StringComparison.OrdinalIgnoreCase)) lst.Add(x.m_sKey);
                foreach (string sKey in lst) m_dic.Remove(sKey);
                Changed(lst.Count > 0);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }
}
