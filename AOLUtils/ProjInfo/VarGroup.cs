/*
 * Holds the cached Variables rows as Var records keyed by VarID text, with a second index keyed by
 * model id and upper-cased name that the NameKey override defines. The many view setters all pass
 * through SetView: they merge a server table's columns into the existing records, rebuild the
 * requested sort order, and return the VarIDs of that order filtered by model and name. Lookups
 * use m_dic for VarIDs and ByName for model-and-name pairs, both inherited from RecordGroup. Var
 * exposes the row's columns as FieldValue properties; the tag link columns hold tag TIDs. Errors
 * come back as text through ProjRecord.Routine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>A cached row of Variables; the tag link fields hold TIDs.</summary>
    public class Var : ProjRecord
    {
        /// <summary>The tag link columns of Variables (31, in the order of the links sheet).</summary>
        internal static readonly string[] s_arrTagLinkFld = {
            "SourceTag", "TargetTag", "RTOResultsValue", "FullCaseOutTag", "BoundsLower1Tag", "BoundsLower2Tag",
            "BoundsUpper1Tag", "BoundsUpper2Tag", "Step", "LookAheadResult", "ShadowPrice", "ActiveConstraint",
            "RTOResultsMove", "SetPoint", "DMCHigh", "DMCLow", "OptDV", "CtrlDV1", "CtrlDV2", "CtrlDV3",
            "ImplementFlag", "ImplementMove", "ImplementTarget", "StartPosition", "CtrlLastRunTime1", "CtrlLastRunTime2",
            "CtrlLastUpdateTime1", "CtrlLastUpdateTime2", "DMCPUpdateFlag", "AltSourceTag", "WeightTag" };

        /// <summary>The key of dicVarByName: model id and (upper-cased) variable name.</summary>
        public static string GetVarFullName(int iMID, string sName)
        {
            // This does no upper-casing, so callers must pass the upper-cased name to match
            // NameKey; GetVarFullName(3, "FEED") gives "3|FEED".
            return iMID.ToString() + "|" + sName;
        }

        /// <summary>
        /// VarID and MIDB read whole numbers from the VarID and MID columns with IntVal.
        /// </summary>
        public int VarID { get { return IntVal("VarID"); } }
        public int MIDB { get { return IntVal("MID"); } }
        public FieldValue Name { get { return Fld("Name"); } }
        /// <summary>A scratch mark for reports.</summary>
        public bool Updated { get; set; }

        /// <summary>
        /// SourceTag holds a tag TID; GetAllSourceTags reads it as an int.
        /// </summary>
        public FieldValue SourceTag { get { return Fld("SourceTag"); } }
        public FieldValue AltSourceTag { get { return Fld("AltSourceTag"); } }
        public FieldValue WeightTag { get { return Fld("WeightTag"); } }
        public FieldValue TargetTag { get { return Fld("TargetTag"); } }
        public FieldValue RTOResultsValue { get { return Fld("RTOResultsValue"); } }
        public FieldValue RTOResultsMove { get { return Fld("RTOResultsMove"); } }
        public FieldValue FullCaseOutTag { get { return Fld("FullCaseOutTag"); } }
        public FieldValue ShadowPrice { get { return Fld("ShadowPrice"); } }
        public FieldValue ActiveConstraint { get { return Fld("ActiveConstraint"); } }
        public FieldValue BoundsLower1Tag { get { return Fld("BoundsLower1Tag"); } }
        public FieldValue BoundsLower2Tag { get { return Fld("BoundsLower2Tag"); } }
        public FieldValue BoundsUpper1Tag { get { return Fld("BoundsUpper1Tag"); } }
        public FieldValue BoundsUpper2Tag { get { return Fld("BoundsUpper2Tag"); } }
        /// <summary>
        /// The property reads the column "Step".
        /// </summary>
        public FieldValue Step_Renamed { get { return Fld("Step"); } }
        public FieldValue LookAheadResult { get { return Fld("LookAheadResult"); } }
        public FieldValue SetPoint { get { return Fld("SetPoint"); } }
        public FieldValue DMCHigh { get { return Fld("DMCHigh"); } }
        public FieldValue DMCLow { get { return Fld("DMCLow"); } }
        public FieldValue OptDV { get { return Fld("OptDV"); } }
        public FieldValue CtrlDV1 { get { return Fld("CtrlDV1"); } }
        public FieldValue CtrlDV2 { get { return Fld("CtrlDV2"); } }
        public FieldValue CtrlDV3 { get { return Fld("CtrlDV3"); } }
        public FieldValue ImplementFlag { get { return Fld("ImplementFlag"); } }
        public FieldValue ImplementMove { get { return Fld("ImplementMove"); } }
        public FieldValue ImplementTarget { get { return Fld("ImplementTarget"); } }
        public FieldValue StartPosition { get { return Fld("StartPosition"); } }
        public FieldValue CtrlLastRunTime1 { get { return Fld("CtrlLastRunTime1"); } }
        public FieldValue CtrlLastRunTime2 { get { return Fld("CtrlLastRunTime2"); } }
        public FieldValue CtrlLastUpdateTime1 { get { return Fld("CtrlLastUpdateTime1"); } }
        public FieldValue CtrlLastUpdateTime2 { get { return Fld("CtrlLastUpdateTime2"); } }
        public FieldValue DMCPUpdateFlag { get { return Fld("DMCPUpdateFlag"); } }
    }

    /// <summary>The cached Variables, by VarID text; the variable views merge their columns into the same records.</summary>
    public class VarGroup : RecordGroup<Var>
    {
        /// <summary>
        /// The Variables table is keyed by VarID, with Name as the name column.
        /// </summary>
        public VarGroup() : base("Variables", "Variables", "VarID", "Name")
        {
        }

        /// <summary>
        /// This returns m_dic itself rather than a copy, so changes a caller makes through it
        /// change the cache.
        /// </summary>
        public Dictionary<string, Var> dicVar { get { return m_dic; } }

        /// <summary>The variables by Var.GetVarFullName(MID, upper-cased name).</summary>
        public Dictionary<string, Var> dicVarByName { get { return ByName; } }

        /// <summary>
        /// Upper-casing makes name lookups ignore case. Because the model id is part of the key,
        /// variables in different models may share a name.
        /// </summary>
        internal override string NameKey(Var x)
        {
            return Var.GetVarFullName(x.MIDB, x.StrVal("Name").ToUpperInvariant());
        }

        #region Views
        private static bool InModel(Var x, int iMID)
        {
            // An iMID of zero or less matches every model.
            return iMID <= 0 || x.MIDB == iMID;
        }

        /// <summary>The VarIDs of the order iOrder of model iMID (all models for iMID &lt;= 0) whose name matches sFilter.</summary>
        public string GetOrderEx(short iOrder, int iMID, string sFilter, out string sVIDs)
        {
            string sErr = "";
            sVIDs = "";
            try
            {
                // The view's stored order is filtered to model iMID and by sFilter without being
                // rebuilt first.
                sErr = OrderFiltered(iOrder, x => InModel(x, iMID), sFilter, out sVIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        private string SetView(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs, MethodBase xMethod)
        {
            string sErr = "";
            sVIDs = "";
            try
            {
                // Merge must run before BuildOrder, so that the rebuilt order sorts on the values
                // just merged. IsFullList decides from the change flags whether dt is the whole
                // variable list.
                Merge(dt, IsFullList(arrChanged));
                BuildOrder(iOrder);
                sErr = OrderFiltered(iOrder, x => InModel(x, iMID), sFilter, out sVIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Passing the caller's MethodBase makes an error report name the public setter rather
            // than SetView.
            return ProjRecord.Routine(sErr, xMethod);
        }

        /// <summary>
        /// Every setter below behaves the same; they differ only in the method name an error
        /// reports.
        /// </summary>
        public string SetVarGSpec(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGBackUp(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGBounds(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGDMCPSPEC(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGMisc(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGOptIn(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarGOptOut(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetTVMapSum(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVTLinks(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarSourceTagLink(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetXPair(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetVarIOLink(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetRampCfg(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetOutputTag(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        public string SetInSimulatorVarDef(short iOrder, bool[] arrChanged, DataTable dt, int iMID, string sFilter, out string sVIDs)
        { return SetView(iOrder, arrChanged, dt, iMID, sFilter, out sVIDs, MethodBase.GetCurrentMethod()); }

        /// <summary>Takes the variable rows of dt; when the flags announce added/deleted variables, dt is the whole list.</summary>
        public string InitVarList(DataTable dt, bool[] arrChanged)
        {
            // The change flags decide, through MergeChanged, whether dt replaces the list or only
            // updates records.
            return MergeChanged(dt, arrChanged, MethodBase.GetCurrentMethod());
        }

        public string SortVarListByName(out string sVIDs)
        {
            string sErr = "";
            sVIDs = "";
            try
            {
                // The VarIDs in name order are returned as built by BuildNameOrder.
                sVIDs = BuildNameOrder();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The first VarID in name order of model iMID (any model for iMID &lt;= 0) whose name matches sFilter.</summary>
        public string Get1stVID(string sFilter, int iMID, out string sVID)
        {
            string sErr = "";
            sVID = "";
            try
            {
                string sVIDs;
                // The order index for this view's name column selects the name order, filtered
                // like GetOrderEx.
                sErr = OrderFiltered(AOLSystemHelper.GetOrderIndex(m_sView, m_sNameFld), x => InModel(x, iMID), sFilter, out sVIDs);
                // An empty filtered list leaves sVID as "" and returns no error.
                if (sErr.Length == 0 && sVIDs.Length > 0) sVID = sVIDs.Split(';')[0];
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public void InitUpdateFlag()
        {
            // Every variable's mark is cleared, including variables outside any current view.
            foreach (Var x in m_dic.Values) x.Updated = false;
        }
        #endregion

        #region Lookups
        public bool VariableExists(int iMID, string sName)
        {
            // A null name counts as "" and the name is upper-cased to match the keys NameKey
            // builds.
            return ByName.ContainsKey(Var.GetVarFullName(iMID, (sName ?? "").ToUpperInvariant()));
        }

        /// <summary>The VarID of variable sName of model iMID, "" when there is none.</summary>
        public string GetVIDByName(string sName, int iMID)
        {
            Var x;
            // m_sKey is the VarID text; an unknown name gives "" rather than an error.
            return ByName.TryGetValue(Var.GetVarFullName(iMID, (sName ?? "").ToUpperInvariant()), out x) ? x.m_sKey : "";
        }

        public void GetVNameByVID(string sVID, out string sName)
        {
            sName = NameOf(sVID);
        }

        public string GetProp(string sVID, string sFieldName, out object xVal)
        {
            string sErr = "";
            xVal = null;
            try
            {
                Var x;
                // A null VarID is looked up as "". A VarID missing from the cache gives an error
                // naming the table instead of an exception.
                if (!m_dic.TryGetValue(sVID ?? "", out x))
                    sErr = m_sTable + " record " + sVID + " is not in the cache.";
                else
                    sErr = x.GetProp(sFieldName, out xVal);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>"[TID]" of every tag a variable links to.</summary>
        public string AllTagLinks(out string sLinks)
        {
            string sErr = "";
            sLinks = "";
            try
            {
                // All 31 tag link columns are passed, with an empty second list.
                sLinks = TagLinks(Var.s_arrTagLinkFld, new string[0]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Source tag TID text -> VarID of the (first, in name order) variable that has it as source tag.</summary>
        public string GetAllSourceTags(out Dictionary<string, string> dicSourceTag)
        {
            string sErr = "";
            dicSourceTag = null;
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // The variables are sorted by name so that, when several variables share a source
                // tag, the first in name order keeps it.
                List<Var> lst = m_dic.Values.ToList();
                lst.Sort((a, b) => CompareBy(a, b, m_sNameFld));
                foreach (Var x in lst)
                {
                    string sTID = x.SourceTag.GetIntValue().ToString();
                    // A TID of zero or less means no link and is skipped. The key is the TID's
                    // decimal text, such as "42".
                    if (x.SourceTag.GetIntValue() > 0 && !dic.ContainsKey(sTID)) dic.Add(sTID, x.m_sKey);
                }
                dicSourceTag = dic;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Edits
        public string RenameAVariable(string sVarID, string sModelName, int iMID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                // The record is found by VarID; the model and old name are not needed to find it.
                sErr = RenameRecord(sVarID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
