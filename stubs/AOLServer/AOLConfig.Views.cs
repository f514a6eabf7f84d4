// Part of the stand-in for the project server (stubs/AOLServer): the view getters of IAOLConfig.
// Each view hands back the rows of one table with the columns its time stamp keys name, and only
// when the client's time stamps differ from the server's (or the client has no order of the view yet).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using AOLUtils;

namespace AOLServer
{
    public partial class AOLConfig
    {
        #region Time stamp keys of the views (the order the client uses)
        private static readonly string[] s_arrValidKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_Description", "Tags_SourceUnits", "Tags_WeightGood", "Tags_WeightBad",
            "Tags_LowLimit", "Tags_LowLimitClampFlag", "Tags_UpperLimit", "Tags_UpperLimitClampFlag", "Tags_UnitType", "Tags_PhysicalTypeDisplayName", "Tags_TagType", "Tags_BadFlagFrozenValues" };
        private static readonly string[] s_arrManualKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_Description", "Tags_SourceUnits", "Tags_ManualInputValue",
            "Tags_UnitType", "Tags_TagType", "Tags_ManualInputValueString", "Tags_PhysicalTypeDisplayName" };
        private static readonly string[] s_arrTTLinksKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_InitTag", "Tags_SSOutputTag", "Tags_AverageTag", "Tags_Formula",
            "Tags_OutPutToIMD", "Tags_CIMIODevice", "Tags_ParameterName", "Tags_SSTimeSpan", "Tags_AveragePeriod", "Tags_TagType" };
        private static readonly string[] s_arrSSDKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_SSMethod", "Tags_SSType", "Tags_Tolerance", "Tags_TrendTolerance",
            "Tags_HeavyFilter", "Tags_LightFilter", "Tags_SSTimeSpan", "Tags_TrendOn", "Tags_SSOutputTag", "Tags_Section", "Tags_TagType", "Tags_Description" };
        private static readonly string[] s_arrInitKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_Description", "Tags_InitTag", "Tags_TagType" };
        private static readonly string[] s_arrAverageKeys = { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_Description", "Tags_AveragePeriod", "Tags_AverageTag", "Tags_TagType" };
        private static readonly string[] s_arrModelSelectorKeys = { "Model_Added", "Model_Deleted", "Models_ModelName", "Models_ModelPath", "Models_Description", "Models_OnLinePath",
            "Models_HistoryRoot", "Models_APRunType", "Models_ACMRunType", "Models_IncludeComponentWiseInfo", "Models_IncludePerformanceTables", "Models_IsDynamicCase" };
        private static readonly string[] s_arrFormListKeys = { "Form_Added", "Form_Deleted", "Forms_FormName", "Forms_Description" };
        private static readonly string[] s_arrVarListKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_VariableType", "Variables_MID", "Variables_XID" };
        private static readonly string[] s_arrVarGSpecKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_PhysicalTypeDisplayName",
            "Variables_VarUnitsType", "Variables_VariableUnits", "Variables_SourceTag", "Variables_AltSourceTag", "Variables_Critical", "Variables_MeasProcFlag", "Variables_ParameterPair",
            "Variables_SecMeas", "Variables_PairedTo", "Variables_AlternateTo", "Variables_UnitsInModel", "Variables_SpecType", "Variables_SourceTagType", "Variables_TargetTag",
            "Variables_RTOResultsValue", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGBackUpKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_BadDataFlag", "Variables_DefaultValue", "Variables_DefaultCharVal", "Variables_OverrideFlag", "Variables_OverrideValue",
            "Variables_ParamFlag", "Variables_ParamValue", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGBoundsKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_BoundsUpper1Tag", "Variables_BoundsUpper1Flag", "Variables_BoundsUpper2Tag", "Variables_BoundsUpper2Flag", "Variables_BoundsLower1Tag",
            "Variables_BoundsLower1Flag", "Variables_BoundsLower2Tag", "Variables_BoundsLower2Flag", "Variables_Step", "Variables_StepCase", "Variables_OptCaseValidityLowerLimit",
            "Variables_OptCaseValidityUpperLimit", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGOptInKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_StartPosition", "Variables_OptDV", "Variables_OptDVFlag", "Variables_CtrlDV1", "Variables_CtrlDV1Flag", "Variables_CtrlDV2",
            "Variables_CtrlDV2Flag", "Variables_CtrlDV3", "Variables_CtrlDV3Flag", "Variables_ActionForOffOptOnCtrl", "Variables_ActionForOffOptOffCtrl", "Variables_ManipulatedPair",
            "Variables_ControlledPair", "Variables_WeightTag", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGOptOutKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_RTOResultsValue", "Variables_RTOResultsMove", "Variables_TargetTag", "Variables_LookAheadResult", "Variables_FullCaseOutTag",
            "Variables_ActiveConstraint", "Variables_ShadowPrice", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGDMCPSPECKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_DMCLow", "Variables_DMCLowActive", "Variables_DMCHigh", "Variables_DMCHighActive", "Variables_SetPoint", "Variables_DMCPUpdateFlag",
            "Variables_DMCCritical", "Variables_ObeyStepBoundOnImpl", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrVarGMiscKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_ImplementTarget", "Variables_ImplementMove", "Variables_ImplementFlag", "Variables_ImplementationPeriod", "Variables_ImplementationDelay",
            "Variables_SetPointChangeOption", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrTVMapSumKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_SourceTag", "Variables_TargetTag",
            "Variables_RTOResultsValue", "Variables_FullCaseOutTag", "Variables_VariableType", "Variables_MID" };
        private static readonly string[] s_arrInSimulatorVarDefKeys = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_VarUnitsType",
            "Variables_VariableUnits", "Variables_PhysicalTypeDisplayName", "Variables_SourceTag", "Variables_SourceTagType", "Variables_Critical", "Variables_UnitsTypeInModel",
            "Variables_UnitsInModel", "Variables_SpecType", "Variables_TargetTag", "Variables_RTOResultsValue", "Variables_VariableType", "Variables_MID" };
        #endregion

        #region Helpers
        /// <summary>The time stamp indices of keys.</summary>
        private static short[] Idx(params string[] arrKey)
        {
            short[] arrIndex = null;
            AOLSystemHelper.GetCfgTimeStampIndicesByKeyArray(arrKey, ref arrIndex);
            return arrIndex;
        }

        /// <summary>The indices of the client's tag list (0), model list (1) or models' tag links (2).</summary>
        private static short[] ListIdx(int iList)
        {
            short[] arrIndex;
            double[] arrTS;
            bool[] arrChanged;
            if (iList == 0) AOLSystemHelper.GetArraysForTagList(out arrIndex, out arrTS, out arrChanged);
            else if (iList == 1) AOLSystemHelper.GetArraysForModelList(out arrIndex, out arrTS, out arrChanged);
            else AOLSystemHelper.GetArrayForModelTagLinkList(out arrIndex, out arrTS, out arrChanged);
            return arrIndex;
        }

        private static string[] VarSourceTagLinkKeys() { string[] a; AOLSystemHelper.GetKeyArrayForVarSourceTagLink(out a); return a; }

        private static string[] VTLinkKeys() { string[] a; AOLSystemHelper.GetKeyArrayForVTLink(out a); return a; }

        /// <summary>
        /// SELECT of a view of sTable (Tags, Variables, Models or Forms): the id, the name columns, and every
        /// field a "TABLE_FIELD" key of arrIndex names with its UserEntered flag; PhysicalTypeDisplayName is the
        /// name of the units type. Ordered by the field of order iOrder when it is one of the table's.
        /// </summary>
        private static string ViewSql(string sTable, short[] arrIndex, short iOrder)
        {
            string sTableU = sTable.ToUpper();
            AOLTableInfo xTable = AOLSystemHelper.dicAOLTableInfo[sTableU];
            string sID = sTableU == "TAGS" ? "TID" : sTableU == "VARIABLES" ? "VarID" : sTableU == "MODELS" ? "MID" : "FID";
            string[] arrFixed = sTableU == "TAGS" ? new[] { "TagName", "TagType" } : sTableU == "VARIABLES" ? new[] { "Name", "MID", "VariableType" }
                : sTableU == "MODELS" ? new[] { "ModelName" } : new[] { "FormName" };
            List<string> lstCol = new List<string> { "[" + sID + "]" };
            Action<string> fAdd = sCol => { if (!lstCol.Contains(sCol, StringComparer.OrdinalIgnoreCase)) lstCol.Add(sCol); };
            foreach (string sKey in arrFixed.Select(s => sTableU + "_" + s.ToUpper()).Concat(arrIndex.Select(i => AOLSystemHelper.GetCfgTimeStampKey(i))))
            {
                if (!sKey.StartsWith(sTableU + "_")) continue;
                string sFldU = sKey.Substring(sTableU.Length + 1);
                AOLFieldInfo xField;
                if (sFldU == "PHYSICALTYPEDISPLAYNAME")
                    fAdd("(SELECT UnitsTypes.Name FROM UnitsTypes WHERE UnitsTypes.ID = " + xTable.Name + "." + (sTableU == "TAGS" ? "UnitType" : "VarUnitsType") + ") AS PhysicalTypeDisplayName");
                else if (xTable.dicAOLFieldInfo.TryGetValue(sFldU, out xField))
                {
                    fAdd("[" + xField.AttributeName + "]");
                    if (AOLSystemHelper.HasUserEnteredFlag(sTable, xField.AttributeName)) fAdd("[" + xField.AttributeName + "UserEntered]");
                }
            }
            string sOrder = "[" + sID + "]";
            if (iOrder >= 0 && iOrder < AOLSystemHelper.OrderKeys.Length && AOLSystemHelper.OrderKeys[iOrder].StartsWith(sTableU + "_"))
            {
                AOLFieldInfo xField;
                if (xTable.dicAOLFieldInfo.TryGetValue(AOLSystemHelper.OrderKeys[iOrder].Substring(sTableU.Length + 1), out xField))
                    sOrder = "[" + xField.AttributeName + "], " + sOrder;
            }
            return "SELECT " + string.Join(", ", lstCol) + " FROM " + xTable.Name + " ORDER BY " + sOrder;
        }

        /// <summary>
        /// One part of a view: arrTS gets the server's time stamps of arrIndex; the rows of sSql come back when
        /// bAll or when a time stamp the client sent differs, else null. A part the client did not ask for
        /// (arrTS null) stays null.
        /// </summary>
        private DataTable Part(bool bAll, short[] arrIndex, ref double[] arrTS, string sSql)
        {
            if (arrTS == null) return null;
            double[] arrNew = GetStamps(arrIndex);
            bool bSame = arrTS.Length == arrNew.Length;
            for (int i = 0; bSame && i < arrNew.Length; i++) bSame = arrTS[i] == arrNew[i];
            arrTS = arrNew;
            return (bAll || !bSame) ? Query(sSql) : null;
        }

        /// <summary>The units part (one time stamp, "UNITS"): every row of Units when the client's stamp is old.</summary>
        private DataTable UnitsPart(ref double dTS)
        {
            double[] arrTS = { dTS };
            DataTable dt = Part(false, Idx("Units"), ref arrTS, "SELECT * FROM Units ORDER BY UID");
            dTS = arrTS[0];
            return dt;
        }

        private static string Routine(string sErr, MethodBase xMethod)
        {
            if (sErr.Length > 0) sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }

        /// <summary>A one-table view (tags, models, forms), with the units part when bUnits.</summary>
        private string View(string sPw, string sTable, string[] arrKey, bool bKeepAll, ref double[] arrTS, short iOrder, out DataTable dt,
            bool bUnits, ref double dUnitsTS, out DataTable dtUnits, MethodBase xMethod)
        {
            string sErr = "";
            dt = null;
            dtUnits = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                if (bUnits) dtUnits = UnitsPart(ref dUnitsTS);
                short[] arrIndex = Idx(arrKey);
                dt = Part(!bKeepAll, arrIndex, ref arrTS, ViewSql(sTable, arrIndex, iOrder));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, xMethod);
        }

        private string View(string sPw, string sTable, string[] arrKey, bool bKeepAll, ref double[] arrTS, short iOrder, out DataTable dt, MethodBase xMethod)
        {
            double d = 0;
            DataTable dtNone;
            return View(sPw, sTable, arrKey, bKeepAll, ref arrTS, iOrder, out dt, false, ref d, out dtNone, xMethod);
        }

        /// <summary>A variable view: the variables (all when !bKeepAll), and the units, tag list and model list parts the client asks for.</summary>
        private string VarView(string sPw, string[] arrVarKey, bool bKeepAll, short iOrder, ref double[] arrVarTS, out DataTable dtVars,
            bool bUnits, ref double dUnitsTS, out DataTable dtUnits, ref double[] arrTagTS, out DataTable dtTags, ref double[] arrModelTS, out DataTable dtModels, MethodBase xMethod)
        {
            string sErr = "";
            dtVars = dtUnits = dtTags = dtModels = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                if (bUnits) dtUnits = UnitsPart(ref dUnitsTS);
                short[] arrIndex = ListIdx(0);
                dtTags = Part(false, arrIndex, ref arrTagTS, ViewSql("Tags", arrIndex, -1));
                arrIndex = ListIdx(1);
                dtModels = Part(false, arrIndex, ref arrModelTS, ViewSql("Models", arrIndex, -1));
                arrIndex = Idx(arrVarKey);
                dtVars = Part(!bKeepAll, arrIndex, ref arrVarTS, ViewSql("Variables", arrIndex, iOrder));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, xMethod);
        }
        #endregion

        #region Tags
        public string GetAllTagsSM(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        {
            string[] arrKey = ListIdx(0).Select(i => AOLSystemHelper.GetCfgTimeStampKey(i)).ToArray();
            return View(sPw, "Tags", arrKey, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod());
        }

        public string GetAverage(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Tags", s_arrAverageKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        public string GetInit(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Tags", s_arrInitKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        public string GetSSD(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Tags", s_arrSSDKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        public string GetTTLinks(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Tags", s_arrTTLinksKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        public string GetValid(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt, ref double dUnitsTimeStamp, out DataTable dtUnits)
        { return View(sPw, "Tags", s_arrValidKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, true, ref dUnitsTimeStamp, out dtUnits, MethodBase.GetCurrentMethod()); }

        public string GetManual(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt, ref double dUnitsTimeStamp, out DataTable dtUnits)
        { return View(sPw, "Tags", s_arrManualKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, true, ref dUnitsTimeStamp, out dtUnits, MethodBase.GetCurrentMethod()); }

        /// <summary>The CIM-IO devices the tags use: row 0 the device names, row 1 the number of tags of each.</summary>
        public string GetAllCIMIODevice(ref double dTimeStamp, ref string[,] arrDeviceInfo)
        {
            string sErr = "";
            try
            {
                dTimeStamp = GetStamps(Idx("Device_List"))[0];
                DataTable dt = Query("SELECT CIMIODevice, COUNT(*) AS nTags FROM Tags WHERE CIMIODevice IS NOT NULL AND CIMIODevice <> '' GROUP BY CIMIODevice ORDER BY CIMIODevice");
                string[,] arr = new string[2, dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    arr[0, i] = Convert.ToString(dt.Rows[i][0]);
                    arr[1, i] = Convert.ToString(dt.Rows[i][1]);
                }
                arrDeviceInfo = arr;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The distinct CIM-IO units of the DCS tags and of the tags output to the IMS (OutPutToIMD).</summary>
        public string GetUniqueDcsImsUnits(string sPw, out List<string> lstUnits)
        {
            string sErr = "";
            lstUnits = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                DataTable dt = Query("SELECT DISTINCT CIMIOUnit FROM Tags WHERE (TagType = @p0 OR OutPutToIMD = 1) AND CIMIOUnit IS NOT NULL AND CIMIOUnit <> '' ORDER BY CIMIOUnit", (int)TagType.DCS);
                lstUnits = dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Variables
        public string GetVarList(string sPw, out DataTable dt, ref double[] arrTimeStamp)
        {
            string sErr = "";
            dt = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                short[] arrIndex = Idx(s_arrVarListKeys);
                dt = Part(false, arrIndex, ref arrTimeStamp, ViewSql("Variables", arrIndex, -1));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string GetVarGSpec(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGSpecKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGBounds(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGBoundsKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGOptIn(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGOptInKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGOptOut(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGOptOutKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGDMCPSPEC(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGDMCPSPECKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGMisc(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrVarGMiscKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetInSimulatorVarDef(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        { return VarView(sPw, s_arrInSimulatorVarDefKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod()); }

        public string GetVarGBackUp(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrModelTimeStamp, out DataTable dtModels)
        {
            double[] arrNoTags = null;
            DataTable dtNoTags;
            return VarView(sPw, s_arrVarGBackUpKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, true, ref dUnitsTimeStamp, out dtUnits, ref arrNoTags, out dtNoTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod());
        }

        public string GetVTLinks(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels)
        {
            double d = 0;
            DataTable dtNoUnits;
            return VarView(sPw, VTLinkKeys(), bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtVars, false, ref d, out dtNoUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtModels, MethodBase.GetCurrentMethod());
        }

        /// <summary>The source/target tag mapping of the variables; the tag list goes in dtTags, the model list in dtMissTags (the client's order).</summary>
        public string GetTVMapSum(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtMissVars, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtMissTags)
        {
            double d = 0;
            DataTable dtNoUnits;
            return VarView(sPw, s_arrTVMapSumKeys, bKeepAll, iOrderIndex, ref arrVarTimeStamp, out dtMissVars, false, ref d, out dtNoUnits, ref arrTagTimeStamp, out dtTags, ref arrModelTimeStamp, out dtMissTags, MethodBase.GetCurrentMethod());
        }

        public string GetCtrlPair(int iVID, ref int iManipulatedPair, ref int iControlledPair)
        {
            string sErr = "";
            try
            {
                DataTable dt = Query("SELECT ManipulatedPair, ControlledPair FROM Variables WHERE VarID = @p0", iVID);
                if (dt.Rows.Count == 0)
                {
                    sErr = "No variable has the VarID " + iVID.ToString() + ".";
                    goto Done;
                }
                iManipulatedPair = IntOf(dt.Rows[0][0]);
                iControlledPair = IntOf(dt.Rows[0][1]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string GetParamPair(int iVID, ref int iParameterPair, ref int iPairedTo, ref int iSecMeas, ref int iAlternateTo)
        {
            string sErr = "";
            try
            {
                DataTable dt = Query("SELECT ParameterPair, PairedTo, SecMeas, AlternateTo FROM Variables WHERE VarID = @p0", iVID);
                if (dt.Rows.Count == 0)
                {
                    sErr = "No variable has the VarID " + iVID.ToString() + ".";
                    goto Done;
                }
                iParameterPair = IntOf(dt.Rows[0][0]);
                iPairedTo = IntOf(dt.Rows[0][1]);
                iSecMeas = IntOf(dt.Rows[0][2]);
                iAlternateTo = IntOf(dt.Rows[0][3]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        private static int IntOf(object x)
        {
            return (x == null || x == DBNull.Value) ? 0 : Convert.ToInt32(x);
        }
        #endregion

        #region Models, units, forms, tables, reports
        public string GetModelSelector(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Models", s_arrModelSelectorKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        public string GetFormList(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt)
        { return View(sPw, "Forms", s_arrFormListKeys, bKeepAll, ref arrTimeStamp, iOrderIndex, out dt, MethodBase.GetCurrentMethod()); }

        /// <summary>
        /// The units (when the client's units stamp is old) and the UIDs of the client's query sIDs (when the
        /// units changed or the client keeps no order of them: bNeedIDs).
        /// </summary>
        public string GetUnitsByType(string sPw, bool bNeedIDs, string sIDs, out DataTable dtIDs, out DataTable dtUnits, ref double dUnitsTimeStamp)
        {
            string sErr = "";
            dtIDs = dtUnits = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                dtUnits = UnitsPart(ref dUnitsTimeStamp);
                if (dtUnits != null || bNeedIDs) dtIDs = Query(sIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string GetCustomUnits(string sPw, out DataTable dt, ref double dTimeStamp)
        {
            string sErr = "";
            dt = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length == 0) dt = UnitsPart(ref dTimeStamp);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A whole table by its id (TABLENAMES): FORMS goes with the form keys, the others with their single
        /// stamp; arrChanged tells which stamps differ from the client's, dt is the table when one does.
        /// </summary>
        public string GetTable(string sPw, int iTableID, ref bool[] arrChanged, ref double[] arrTimeStamp, ref DataTable dt)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                string sTableU = Enum.GetName(typeof(TABLENAMES), iTableID);
                if (sTableU == null)
                {
                    sErr = "Unknown table id " + iTableID.ToString() + ".";
                    goto Done;
                }
                short[] arrIndex = sTableU == "FORMS" ? AOLSystemHelper.m_arrFormsCfgTimeStampIndex : Idx(sTableU);
                double[] arrNew = GetStamps(arrIndex);
                bool[] arrCh = new bool[arrIndex.Length];
                for (int i = 0; i < arrIndex.Length; i++) arrCh[i] = arrTimeStamp == null || i >= arrTimeStamp.Length || arrTimeStamp[i] != arrNew[i];
                arrChanged = arrCh;
                arrTimeStamp = arrNew;
                dt = arrCh.Any(b => b) ? Query("SELECT * FROM " + AOLSystemHelper.dicAOLTableInfo[sTableU].Name) : null;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The tables with a single time stamp (AOLSystemHelper.TablesWithSingleTimestamp, in that order); null where the client's stamp is current.</summary>
        public string GetWholeTables(string sPw, ref DataTable[] arrTable, ref double[] arrTimeStamp, ref string[] arrKey)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                string[] arrName = AOLSystemHelper.TablesWithSingleTimestamp;
                double[] arrNew = GetStamps(Idx(arrName));
                DataTable[] arrDt = new DataTable[arrName.Length];
                for (int i = 0; i < arrName.Length; i++)
                {
                    if (arrTimeStamp != null && i < arrTimeStamp.Length && arrTimeStamp[i] == arrNew[i]) continue;
                    arrDt[i] = Query("SELECT * FROM " + AOLSystemHelper.dicAOLTableInfo[arrName[i]].Name);
                }
                arrTable = arrDt;
                arrTimeStamp = arrNew;
                arrKey = (string[])arrName.Clone();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The parts of a database report: the tag, model and variable columns report iRptType shows (the
        /// client's key lists), and the signals (8, 9) and sections (9).
        /// </summary>
        public string GetDBRptRSs(short iRptType, string sPw, bool bHasTagOrder, short iTagOrder, ref double[] arrTagTimeStamp, out DataTable dtTag, out DataTable dtMID, ref double[] arrMIDTimeStamp, bool bHasVarOrder, short iVarOrder, ref double[] arrVarTimeStamp, out DataTable dtVar, ref double dSigSetTimeStamp, out DataTable dtSigSet, ref double dSectionTimeStamp, out DataTable dtSection)
        {
            string sErr = "";
            dtTag = dtMID = dtVar = dtSigSet = dtSection = null;
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                string[] arrTagKey = null, arrVarKey = null;
                int iModelList = 1;
                string[] arrTagList = ListIdx(0).Select(i => AOLSystemHelper.GetCfgTimeStampKey(i)).ToArray();
                switch (iRptType)
                {
                    case 0: arrTagKey = new[] { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_SSOutputTag", "Tags_AverageTag", "Tags_TagType" }; arrVarKey = VarSourceTagLinkKeys(); break;
                    case 1: arrVarKey = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_ParameterPair", "Variables_SecMeas", "Variables_PairedTo",
                        "Variables_AlternateTo", "Variables_ManipulatedPair", "Variables_ControlledPair", "Variables_VariableType", "Variables_MID" }; break;
                    case 2: arrTagKey = arrTagList; arrVarKey = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_SourceTag", "Variables_AltSourceTag",
                        "Variables_TargetTag", "Variables_RTOResultsValue", "Variables_VariableType", "Variables_MID" }; break;
                    case 6: arrTagKey = new[] { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_Description", "Tags_LowLimit", "Tags_UpperLimit", "Tags_AveragePeriod",
                        "Tags_SSTimeSpan", "Tags_TagType" }; arrVarKey = VarSourceTagLinkKeys(); break;
                    case 7: arrTagKey = arrTagList; arrVarKey = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_RTOResultsValue", "Variables_RTOResultsMove",
                        "Variables_SetPoint", "Variables_DMCHigh", "Variables_DMCLow", "Variables_OptDV", "Variables_CtrlDV1", "Variables_CtrlDV2", "Variables_CtrlDV3",
                        "Variables_ImplementFlag", "Variables_ImplementMove", "Variables_ImplementTarget", "Variables_StartPosition", "Variables_CtrlLastRunTime1",
                        "Variables_CtrlLastRunTime2", "Variables_CtrlLastUpdateTime1", "Variables_CtrlLastUpdateTime2", "Variables_DMCPUpdateFlag",
                        "Variables_ImplementationPeriod", "Variables_ImplementationDelay", "Variables_DMCCritical", "Variables_MID" }; break;
                    case 8: arrTagKey = new[] { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_CIMIODevice", "Tags_TagType", "Tags_OutPutToIMD" };
                        arrVarKey = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_TargetTag", "Variables_RTOResultsValue", "Variables_FullCaseOutTag",
                        "Variables_ShadowPrice", "Variables_ActiveConstraint", "Variables_RTOResultsMove", "Variables_ImplementFlag", "Variables_ImplementMove",
                        "Variables_ImplementTarget", "Variables_CtrlLastUpdateTime1", "Variables_CtrlLastUpdateTime2", "Variables_DMCPUpdateFlag", "Variables_VariableType", "Variables_MID" }; break;
                    case 9: arrTagKey = s_arrTTLinksKeys; arrVarKey = VTLinkKeys(); iModelList = 2; break;
                    case 10: arrTagKey = arrTagList; arrVarKey = VarSourceTagLinkKeys(); break;
                    case 12: arrTagKey = new[] { "Tag_Added", "Tag_Deleted", "Tags_TagName", "Tags_CIMIODevice", "Tags_ParameterName", "Tags_InputBeforeCase1",
                        "Tags_OutputAfterCase1", "Tags_InputBeforeCase2", "Tags_OutputAfterCase2", "Tags_OutputAfterFullCase", "Tags_TagType" }; iModelList = -1; break;
                    default:
                        sErr = "Unexpected database report type " + iRptType.ToString() + ".";
                        goto Done;
                }
                short[] arrIndex;
                if (arrTagKey != null)
                {
                    arrIndex = Idx(arrTagKey);
                    dtTag = Part(!bHasTagOrder, arrIndex, ref arrTagTimeStamp, ViewSql("Tags", arrIndex, iTagOrder));
                }
                if (iModelList > 0)
                {
                    arrIndex = ListIdx(iModelList);
                    dtMID = Part(false, arrIndex, ref arrMIDTimeStamp, ViewSql("Models", arrIndex, -1));
                }
                if (arrVarKey != null)
                {
                    arrIndex = Idx(arrVarKey);
                    dtVar = Part(!bHasVarOrder, arrIndex, ref arrVarTimeStamp, ViewSql("Variables", arrIndex, iVarOrder));
                }
                if (iRptType == 8 || iRptType == 9)
                {
                    double[] arrTS = { dSigSetTimeStamp };
                    dtSigSet = Part(false, Idx("SigTIDs"), ref arrTS, "SELECT * FROM SigTIDs ORDER BY SigName");
                    dSigSetTimeStamp = arrTS[0];
                }
                if (iRptType == 9)
                {
                    double[] arrTS = { dSectionTimeStamp };
                    dtSection = Part(false, Idx("Sections"), ref arrTS, "SELECT * FROM Sections ORDER BY ID");
                    dSectionTimeStamp = arrTS[0];
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
