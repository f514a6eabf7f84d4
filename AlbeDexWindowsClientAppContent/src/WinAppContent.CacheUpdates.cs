/*
 * Refreshes the client's cached configuration from m_TheConfigObj using timestamps, and reports
 * failure as returned text: an empty string means success. GetVarGDMCPSPEC, GetVarGMisc and
 * GetAllTVMapSum share one flow. They read the stored timestamps for tags, the model list and a
 * set of variable keys (plus the shared units in the first two). They send these to the config
 * object, apply each table that comes back to the matching TheProjInfo group, and only then commit
 * the new timestamps. The form functions build on GetFormList, and CompleteCacheUpdate chains the
 * variable and form updates before applying whole tables by name. Every method funnels through a
 * LEAVE_APP label that disposes the returned DataTables and appends the routine name to any error
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using BelneLia.AlbeDex.RemotingHelper;
using AOLUtils;
using AOLLocalization.Properties;

namespace AlbeDex.WindowsClientAppContent
{
#region Class WinAppContent declaration
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        #region Public Functions

        // Table_Type_MPC_DisplayValueSPEC_and_Generic_MV_Limits_And_Priorities
        public string GetVarGDMCPSPEC(Int16 iOrderIndex, Int32 iMID, string sFilter, out string sVIDs)
        {
            // Returns "" on success, or error text ending in the routine name. sVIDs is first set
            // from the cached order and then replaced by the filtered result from the variable
            // group, using iMID and sFilter.
            string sRet = "";
            Boolean bWithOrder;
            DataTable aTable = null;
            DataTable dMissTagTable = null;
            DataTable dMissVarTable = null;
            DataTable sChangedOtherTable = null;
            sVIDs = "";

            try
            {
                // Since Units Settings are shared at GDSaSP, we always retrieve the Units first
                Int16 iCfgTimeStampIndex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                // This is the locally stored units timestamp; it goes to the config call by ref,
                // and the value that comes back is what UpdateUnitsAndTimestamp stores under
                // iCfgTimeStampIndex.
                double dCfgTimeStamp = AOLSystemHelper.GetCfgTimeStampByIndex(iCfgTimeStampIndex);

                // call local helper functions
                Int16[] iChangedIndex1;
                double[] dDBTimestamp1;
                Boolean[] sChanged1;

                Int16[] iChangedIndexTag;
                double[] dDBTimestampTag;
                Boolean[] sChangedTag;
                // The index, timestamp and changed-flag arrays for tags are filled together here
                // and later passed together to SetChangedArray and UpdateTagListAndTimestamp, so
                // they must stay the same set.
                sRet = GetIndexTimestampChangedArraysForTag(out iChangedIndexTag, out dDBTimestampTag, out sChangedTag);
                if (sRet.Length > 0) goto LEAVE_APP;

                Int16[] iChangedIndexModelList;
                double[] dDBTimestampModelList;
                Boolean[] sChangedModelList;
                // Model-list arrays follow the same three-array pattern as the tag arrays and pair
                // with dMissTagTable after the config call.
                sRet = AOLSystemHelper.GetArraysForModelList(out iChangedIndexModelList, out dDBTimestampModelList, out sChangedModelList);
                if (sRet.Length > 0) goto LEAVE_APP;

                // These keys choose which stored variable timestamps are sent; a change under any
                // of them can make the config call return dMissVarTable. Adding a column here
                // without matching handling in SetVarGDMCPSPEC would only widen what counts as
                // changed.
                string[] sKeyArray1 = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName",
                        "Variables_VarUnitsType", "Variables_VariableUnits", "Variables_DMCLow", "Variables_DMCLowActive", 
                        "Variables_DMCHigh", "Variables_DMCHighActive", "Variables_SetPoint", "Variables_DMCPUpdateFlag", 
                        "Variables_DMCCritical", "Variables_ObeyStepBoundOnImpl", "Variables_VariableType", "Variables_MID"};

                // Any error while reading the local timestamps stops the method before the config
                // object is contacted, so nothing in the cache is touched.
                sRet = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(sKeyArray1, out iChangedIndex1, out dDBTimestamp1, out sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Build VID Array for order information retrieved from database if non-empty
                sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);

                // If no VID provided, sVIDs will be returned. Return value can be filtered later if needed
                bWithOrder = sVIDs.Length > 0;

                // Timestamp arrays and output tables are passed in pairs: variable keys with
                // dMissVarTable, units with sChangedOtherTable, tags with aTable, and the model
                // list with dMissTagTable. The ref arrays come back holding the timestamps that
                // the later update steps commit.
                sRet = m_TheConfigObj.GetVarGDMCPSPEC(Pw, bWithOrder, iOrderIndex, ref dDBTimestamp1, out dMissVarTable, ref dCfgTimeStamp, out sChangedOtherTable, ref dDBTimestampTag, out aTable, ref dDBTimestampModelList, out dMissTagTable);

                if (sRet.Length > 0) goto LEAVE_APP;

                // update timestamp and units
                sRet = UpdateUnitsAndTimestamp(iCfgTimeStampIndex, dCfgTimeStamp, sChangedOtherTable);
                if (sRet.Length > 0) goto LEAVE_APP;

                // update tag list and timestamp
                if (aTable != null)
                {
                    // The changed flags are recomputed from the returned tag timestamps before the
                    // table is applied, so UpdateTagListAndTimestamp sees which tag keys moved.
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexTag, dDBTimestampTag, ref sChangedTag);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateTagListAndTimestamp(iChangedIndexTag, dDBTimestampTag, sChangedTag, aTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }

                // update model list and timestamp
                if (dMissTagTable != null)
                {
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexModelList, dDBTimestampModelList, ref sChangedModelList);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateModelListAndTimestamp(iChangedIndexModelList, dDBTimestampModelList, sChangedModelList, dMissTagTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }
                // With no variable table returned, the cached variables stay as they are and only
                // the filtered order is rebuilt. The goto skips the timestamp commit because
                // nothing new was applied. Any error text from GetOrderEx is still returned.
                if (dMissVarTable == null)  // Case Info same for all Cases, only needs to be retrieved when it's changed
                {
                    sRet = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);

                    goto LEAVE_APP;
                }

                // update SetDMCSPEC and timestamps
                sRet = AOLSystemHelper.SetChangedArray(iChangedIndex1, dDBTimestamp1, ref sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // This replaces sVIDs with the order produced from the freshly applied rows,
                // filtered by iMID and sFilter.
                sRet = TheProjInfo.theVarGroup.SetVarGDMCPSPEC(iOrderIndex, sChanged1, dMissVarTable, iMID, sFilter, out sVIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Timestamps are committed last. If applying the table fails, the goto skips this
                // line, the old timestamps stay, and the next call asks for the same changes
                // again.
                sRet = AOLSystemHelper.UpdateTimestamsByChangedArray(iChangedIndex1, dDBTimestamp1, sChanged1);


            }
            catch (Exception ex)
            {
                // An exception becomes message plus stack trace; because the label follows the
                // catch, the tables below are still released.
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        // This label is reached on success, on every early goto and after an exception, so each
        // table the config call handed back is cleared and disposed exactly here.
        LEAVE_APP:
            if (sChangedOtherTable != null) { sChangedOtherTable.Clear(); sChangedOtherTable.Dispose(); sChangedOtherTable = null; }
            if (dMissVarTable != null) { dMissVarTable.Clear(); dMissVarTable.Dispose(); dMissVarTable = null; }
            if (dMissTagTable != null) { dMissTagTable.Clear(); dMissTagTable.Dispose(); dMissTagTable = null; }
            if (aTable != null) { aTable.Clear(); aTable.Dispose(); aTable = null; }

            // Only failures get the "Routine=" suffix; on success the empty string goes back
            // unchanged.
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Same flow as GetVarGDMCPSPEC, units step included, but it tracks the implementation
        /// settings keys and applies the returned rows through SetVarGMisc. It returns "" on
        /// success, and sVIDs carries the filtered order.
        /// </summary>
        public string GetVarGMisc(Int16 iOrderIndex, Int32 iMID, string sFilter, out string sVIDs)

        {
            string sRet = "";
            Boolean bWithOrder;
            DataTable aTable = null;
            DataTable dMissTagTable = null;
            DataTable dMissVarTable = null;
            DataTable sChangedOtherTable = null;
            sVIDs = "";

            try
            {
                // Since Units Settings are shared at GDSaSP, we always retrieve the Units first
                Int16 iCfgTimeStampIndex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                // The shared units timestamp is read first so that the units table returned
                // alongside the variables can be stored under the same index.
                double dCfgTimeStamp = AOLSystemHelper.GetCfgTimeStampByIndex(iCfgTimeStampIndex);

                // call local helper functions
                Int16[] iChangedIndex1;
                double[] dDBTimestamp1;
                Boolean[] sChanged1;

                Int16[] iChangedIndexTag;
                double[] dDBTimestampTag;
                Boolean[] sChangedTag;
                sRet = GetIndexTimestampChangedArraysForTag(out iChangedIndexTag, out dDBTimestampTag, out sChangedTag);
                if (sRet.Length > 0) goto LEAVE_APP;

                Int16[] iChangedIndexModelList;
                double[] dDBTimestampModelList;
                Boolean[] sChangedModelList;
                sRet = AOLSystemHelper.GetArraysForModelList(out iChangedIndexModelList, out dDBTimestampModelList, out sChangedModelList);
                if (sRet.Length > 0) goto LEAVE_APP;

                // This key set differs from GetVarGDMCPSPEC's limit keys; it covers implementation
                // target, move, flag, period, delay and set-point change option alongside the
                // common name, type and MID keys.
                string[] sKeyArray1 = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_PhysicalTypeDisplayName",
                        "Variables_VarUnitsType", "Variables_VariableUnits", "Variables_ImplementTarget", "Variables_ImplementMove", 
                        "Variables_ImplementFlag", "Variables_ImplementationPeriod", "Variables_ImplementationDelay", 
                        "Variables_SetPointChangeOption", "Variables_VariableType", "Variables_MID"};

                sRet = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(sKeyArray1, out iChangedIndex1, out dDBTimestamp1, out sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Build VID Array for order information retrieved from database if non-empty
                sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);

                // If no VID provided, sVIDs will be returned. Return value can be filtered later if needed
                bWithOrder = sVIDs.Length > 0;

                // Same pairing of ref timestamps with out tables as GetVarGDMCPSPEC; the units
                // pair is sChangedOtherTable with dCfgTimeStamp.
                sRet = m_TheConfigObj.GetVarGMisc(Pw, bWithOrder, iOrderIndex, ref dDBTimestamp1, out dMissVarTable, ref dCfgTimeStamp, out sChangedOtherTable, ref dDBTimestampTag, out aTable, ref dDBTimestampModelList, out dMissTagTable);

                if (sRet.Length > 0) goto LEAVE_APP;

                // update timestamp and units
                sRet = UpdateUnitsAndTimestamp(iCfgTimeStampIndex, dCfgTimeStamp, sChangedOtherTable);
                if (sRet.Length > 0) goto LEAVE_APP;

                // update tag list and timestamp
                if (aTable != null)
                {
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexTag, dDBTimestampTag, ref sChangedTag);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateTagListAndTimestamp(iChangedIndexTag, dDBTimestampTag, sChangedTag, aTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }

                // update model list and timestamp
                if (dMissTagTable != null)
                {
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexModelList, dDBTimestampModelList, ref sChangedModelList);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateModelListAndTimestamp(iChangedIndexModelList, dDBTimestampModelList, sChangedModelList, dMissTagTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }
                // The cached variables are kept when no table came back; sVIDs is rebuilt from
                // them with the current iMID and sFilter, and no timestamps are committed.
                if (dMissVarTable == null)  // Case Info same for all Cases, only needs to be retrieved when it's changed
                {
                    sRet = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);

                    goto LEAVE_APP;
                }

                // update variables and timestamps
                sRet = AOLSystemHelper.SetChangedArray(iChangedIndex1, dDBTimestamp1, ref sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Applies dMissVarTable using the flags just derived, then returns the filtered
                // order in sVIDs.
                sRet = TheProjInfo.theVarGroup.SetVarGMisc(iOrderIndex, sChanged1, dMissVarTable, iMID, sFilter, out sVIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Committing timestamps only after SetVarGMisc succeeds keeps the stored
                // timestamps from running ahead of the cached data.
                sRet = AOLSystemHelper.UpdateTimestamsByChangedArray(iChangedIndex1, dDBTimestamp1, sChanged1);


            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:

            if (sChangedOtherTable != null) { sChangedOtherTable.Clear(); sChangedOtherTable.Dispose(); sChangedOtherTable = null; }
            if (dMissVarTable != null) { dMissVarTable.Clear(); dMissVarTable.Dispose(); dMissVarTable = null; }
            if (dMissTagTable != null) { dMissTagTable.Clear(); dMissTagTable.Dispose(); dMissTagTable = null; }
            if (aTable != null) { aTable.Clear(); aTable.Dispose(); aTable = null; }
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Convenience overload that passes "*" as the filter to GetAllTVMapSum. Any error already
        /// carries that routine's suffix, and this method appends its own.
        /// </summary>
        public string GetTVMapSum(Int16 iOrderIndex, Int32 iMID, out string sVIDs)
        {
            string sRet = "";
            sVIDs = "";

            try
            {
                // The goto only skips to the label; success and failure both reach the same exit.
                sRet = GetAllTVMapSum(iOrderIndex, iMID, "*", out sVIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Same refresh flow as GetVarGDMCPSPEC but without the shared units step, so there is no
        /// units timestamp or units table here. It tracks source, target, results-value and
        /// full-case-out tag keys and applies the rows through SetTVMapSum.
        /// </summary>
        public string GetAllTVMapSum(Int16 iOrderIndex, Int32 iMID, string sFilter, out string sVIDs)
        {
            string sRet = "";
            Boolean bWithOrder;
            DataTable aTable = null;
            DataTable dMissTagTable = null;
            DataTable dMissVarTable = null;
            sVIDs = "";

            try
            {
                // call local helper functions

                Int16[] iChangedIndexTag;
                double[] dDBTimestampTag;
                Boolean[] sChangedTag;
                // Tag arrays are read first; an error here returns before any other local
                // timestamps are touched.
                sRet = GetIndexTimestampChangedArraysForTag(out iChangedIndexTag, out dDBTimestampTag, out sChangedTag);
                if (sRet.Length > 0) goto LEAVE_APP;

                Int16[] iChangedIndexModelList;
                double[] dDBTimestampModelList;
                Boolean[] sChangedModelList;
                sRet = AOLSystemHelper.GetArraysForModelList(out iChangedIndexModelList, out dDBTimestampModelList, out sChangedModelList);
                if (sRet.Length > 0) goto LEAVE_APP;

                // call local helper functions
                Int16[] iChangedIndex1;
                double[] dDBTimestamp1;
                Boolean[] sChanged1;

                // These keys decide which variable timestamps are sent; changes outside them do
                // not cause dMissVarTable to be returned by this path.
                string[] sKeyArray = new[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_SourceTag", "Variables_TargetTag", 
                            "Variables_RTOResultsValue", "Variables_FullCaseOutTag", "Variables_VariableType", "Variables_MID"};

                sRet = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(sKeyArray, out iChangedIndex1, out dDBTimestamp1, out sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Build VID Array for order information retrieved from database if non-empty
                sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);

                // If no VID provided, sVIDs will be returned. Return value can be filtered later if needed
                bWithOrder = sVIDs.Length > 0;

                // This has three ref and out pairs instead of four: variable keys with
                // dMissVarTable, tags with aTable, and the model list with dMissTagTable.
                sRet = m_TheConfigObj.GetTVMapSum(Pw, bWithOrder, iOrderIndex, ref dDBTimestamp1, out dMissVarTable, ref dDBTimestampTag, out aTable, ref dDBTimestampModelList, out dMissTagTable);

                if (sRet.Length > 0) goto LEAVE_APP;

                // update tag list and timestamp
                if (aTable != null)
                {
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexTag, dDBTimestampTag, ref sChangedTag);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateTagListAndTimestamp(iChangedIndexTag, dDBTimestampTag, sChangedTag, aTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }

                // update model list and timestamp
                if (dMissTagTable != null)
                {
                    sRet = AOLSystemHelper.SetChangedArray(iChangedIndexModelList, dDBTimestampModelList, ref sChangedModelList);
                    if (sRet.Length > 0) goto LEAVE_APP;
                    sRet = UpdateModelListAndTimestamp(iChangedIndexModelList, dDBTimestampModelList, sChangedModelList, dMissTagTable);
                    if (sRet.Length > 0) goto LEAVE_APP;
                }

                // When no variable rows came back, only the filtered order is rebuilt from the
                // cache and the timestamp commit is skipped.
                if (dMissVarTable == null)  // Case Info same for all Cases, only needs to be retrieved when it's changed
                {
                    sRet = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);

                    goto LEAVE_APP;
                }

                // update variables and timestamps
                sRet = AOLSystemHelper.SetChangedArray(iChangedIndex1, dDBTimestamp1, ref sChanged1);
                if (sRet.Length > 0) goto LEAVE_APP;

                // sChanged1 tells SetTVMapSum which tracked columns changed, and sVIDs receives
                // the filtered order after the rows are applied.
                sRet = TheProjInfo.theVarGroup.SetTVMapSum(iOrderIndex, sChanged1, dMissVarTable, iMID, sFilter, out sVIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

                // The final step's result becomes the method's result, so a failure to commit
                // timestamps is reported even though the cache was already updated.
                sRet = AOLSystemHelper.UpdateTimestamsByChangedArray(iChangedIndex1, dDBTimestamp1, sChanged1);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        LEAVE_APP:

            if (dMissVarTable != null) { dMissVarTable.Clear(); dMissVarTable.Dispose(); dMissVarTable = null; }
            if (dMissTagTable != null) { dMissTagTable.Clear(); dMissTagTable.Dispose(); dMissTagTable = null; }
            if (aTable != null) { aTable.Clear(); aTable.Dispose(); aTable = null; }
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        #endregion

        #region Form Functions. Note that form APIs are no longer required but kept for sample app compatibility

        /// <summary>
        /// Refreshes the cached form list and returns the form ID order for iOrderIndex in sIDs. A
        /// null m_TheConfigObj returns "" with sIDs empty, which callers see as success with no
        /// forms.
        /// </summary>
        public string GetFormList(Int16 iOrderIndex, out string sIDs)
        {
            string sRet = "";
            Boolean bWithOrder;

            DataTable aTable = null;

            sIDs = "";

            try
            {
                if (m_TheConfigObj == null) goto LEAVE_APP;

                FormGroup theFormG = TheProjInfo.theFormGroup;

                if (theFormG != null)
                {
                    // Removing and then adding the handler keeps exactly one subscription of
                    // xFormGroup_FormListChanged, however often this method is called.
                    theFormG.FormListChanged -= xFormGroup_FormListChanged;
                    theFormG.FormListChanged += xFormGroup_FormListChanged;
                }
                Int16[] iChangedIndex;
                double[] dDBTimestamp;
                Boolean[] sChanged;
                // Added, deleted, name and description keys decide whether the config call returns
                // a form table.
                string[] sKeyArray = new[] { "Form_Added", "Form_Deleted", "Forms_FormName", "Forms_Description"};

                sRet = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(sKeyArray, out iChangedIndex, out dDBTimestamp, out sChanged);
                if (sRet.Length > 0) goto LEAVE_APP;

                // Build FID Array for order information retrieved from database if non-empty
                sIDs = TheProjInfo.theFormGroup.GetOrder(iOrderIndex);

                // If no FID provided, sIDs will be returned. Return value can be filtered later if needed
                bWithOrder = sIDs.Length > 0;

                // dDBTimestamp is passed by ref and comes back holding the timestamps used to
                // derive the changed flags below.
                sRet = m_TheConfigObj.GetFormList(Pw, bWithOrder, ref dDBTimestamp, iOrderIndex, out aTable);

                if (sRet.Length > 0) goto LEAVE_APP;

                // A null table means the cached forms are kept, and sIDs is recomputed from the
                // cached group with no timestamp commit.
                if (aTable == null)  // Form list same for all models, only needs to be retrieved when it's changed
                {
                    sIDs = TheProjInfo.theFormGroup.GetOrder(iOrderIndex);
                    goto LEAVE_APP;
                }
                // update SetFormList and timestamps
                sRet = AOLSystemHelper.SetChangedArray(iChangedIndex, dDBTimestamp, ref sChanged);
                if (sRet.Length > 0) goto LEAVE_APP;

                // SetFormList applies aTable using the changed flags, so the flags must be derived
                // from the returned timestamps first.
                sRet = TheProjInfo.theFormGroup.SetFormList(iOrderIndex, aTable, sChanged);
                if (sRet.Length > 0) goto LEAVE_APP;

                // The order is read again after SetFormList because the earlier value reflects the
                // forms before this update.
                sIDs = TheProjInfo.theFormGroup.GetOrder(iOrderIndex);

                // Timestamps are committed only after the form group accepted the table.
                sRet = AOLSystemHelper.UpdateTimestamsByChangedArray(iChangedIndex, dDBTimestamp, sChanged);

             }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
            if (aTable != null) { aTable.Clear(); aTable.Dispose(); aTable = null; }
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Returns form names in FormName order. It refreshes the list through GetFormList, splits
        /// the semicolon-separated IDs, and looks up each ID in dicForm. For example, "3;7" yields
        /// the names of forms 3 and 7 in that order. An empty ID string leaves an empty list rather
        /// than null.
        /// </summary>
        public string GetFormList(out List<string> lstFormName)
        {
            string sRet = "";

            lstFormName = null;

            try
            {
                // The list is created before any call can fail, so on error the caller gets a list
                // holding only the names added so far.
                lstFormName = new List<string>();
                String sFIDs;

                sRet = GetFormList(AOLSystemHelper.GetOrderIndex("Forms", "FormName"), out sFIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

                if (sFIDs.Length == 0) goto LEAVE_APP;

                string[] sFIDTokens = sFIDs.Split(AOLConstants.CharArraySemicolon);
                FormGroup theFormG = TheProjInfo.theFormGroup;

                for (int i = 0; i < sFIDTokens.Length; i++)
                {
                    // An ID missing from dicForm stops the loop with an error naming that ID;
                    // names already added stay in the list.
                    if (!theFormG.dicForm.ContainsKey(sFIDTokens[i]))
                    {
                        sRet = String.Format(Resources.FormIDNotRecognized, sFIDTokens[i]);
                        goto LEAVE_APP;
                    }
                    lstFormName.Add(theFormG.dicForm[sFIDTokens[i]].FormName.GetStringValue());
                }
            }
            catch (Exception ex)
            {
               sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Unlike the other methods here, this one throws an Exception carrying the error text and
        /// routine suffix instead of returning it. On success it returns the FID as a decimal
        /// string.
        /// </summary>
        public string GetFIDByName(string sName)
        {
            string sRet = "";
            string sRetVal = "";
            try
            {
                Int32 iFID;
                // iFID comes from the overload below, which refreshes the form list before looking
                // up the name.
                sRet = GetFIDByName(sName, out iFID);
                if (sRet.Length > 0) goto LEAVE_APP;
                sRetVal = iFID.ToString();
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

            LEAVE_APP:
            if (sRet.Length > 0)
            {
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sRet);
            }
            return sRetVal;
        }

        /// <summary>
        /// Refreshes the form list ordered by FormName so the name lookup runs against current
        /// data; the returned sFIDs itself is not used. iFID stays 0 if the refresh fails.
        /// </summary>
        public string GetFIDByName(string sName, out int iFID)
        {
            string sRet = "";
            iFID = 0;

            try
            {

                string sFIDs;

                sRet = GetFormList(AOLSystemHelper.GetOrderIndex("Forms", "FormName"), out sFIDs);
                if (sRet.Length > 0) goto LEAVE_APP;

                // The ID comes straight from the form group's own lookup; this method adds no
                // check on what that returns.
                iFID = TheProjInfo.theFormGroup.GetFIDByName(sName);

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;

        }

        #endregion

        #region one full update functions

        /// <summary>
        /// This is the only wrapper in this group that passes just the config object; the wrappers
        /// below also pass Pw.
        /// </summary>
        public string CompleteModelUpdate()
        {
            return CompleteModelUpdate(m_TheConfigObj);
        }

        /// <summary>
        /// Each wrapper through CompleteSnapshotUpdate forwards to a base overload with
        /// m_TheConfigObj and Pw, and returns that overload's error text unchanged.
        /// </summary>
        public string CompleteSetupUpdate()
        {
            return CompleteSetupUpdate(m_TheConfigObj, Pw);
        }

        public string GetSetupForPlantData()
        {
            return GetSetupForPlantData(m_TheConfigObj, Pw);
        }

        public string CompleteTagUpdate()
        {
            return CompleteTagUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteRunSequenceUpdate()
        {
            return CompleteRunSequenceUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteResultSetUpdate()
        {
            return CompleteResultSetUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteDCRunUpdate()
        {
            return CompleteDCRunUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteBadDataSliceUpdate()
        {
            return CompleteBadDataSliceUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteBadDataSliceTagUpdate()
        {
            return CompleteBadDataSliceTagUpdate(m_TheConfigObj, Pw);
        }

        public string CompletePatternUpdate()
        {
            return CompletePatternUpdate(m_TheConfigObj, Pw);
        }

        public string CompletePatternTagUpdate()
        {
            return CompletePatternTagUpdate(m_TheConfigObj, Pw);
        }

        public string CompletePatternMatchUpdate()
        {
            return CompletePatternMatchUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteTrainingObjTagUpdate()
        {
            return CompleteTrainingObjTagUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteTrainedVarUpdate()
        {
            return CompleteTrainedVarUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteTrainingObjectUpdate()
        {
            return CompleteTrainingObjectUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteTrainingResultUpdate()
        {
            return CompleteTrainingResultUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteNNLayerUpdate()
        {
            return CompleteNNLayerUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteSigTIDMIDUpdate()
        {
            return CompleteSigTIDMIDUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteCleanupSpecUpdate()
        {
            return CompleteCleanupSpecUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteResultsPlotUpdate()
        {
            return CompleteResultsPlotUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteModelRunInputUpdate()
        {
            return CompleteModelRunInputUpdate(m_TheConfigObj, Pw);
        }

        public string CompleteSnapshotUpdate()
        {
            return CompleteSnapshotUpdate(m_TheConfigObj, Pw);
        }


        // Forms are not the same in AOLClientApp as in SaSP!!!
        public string CompleteFormUpdate()
        {
            // Runs the model update first, then fetches the forms table with the stored forms
            // timestamps and applies it to the form group. An error from the model update stops it
            // before any form data is requested.
            string sRet = "";
            double[] dDBTimestamp;
            Boolean[] sChanged;
            DataTable aTable = null;

            try
            {
                sRet = CompleteModelUpdate();
                if (sRet.Length > 0) goto LEAVE_APP;

                // The timestamp and changed-flag arrays are both sized 11 and travel together into
                // GetTable, which updates them by ref.
                dDBTimestamp = new double[11];
                sRet = AOLSystemHelper.GetCfgTimeStampsByIndices(AOLSystemHelper.m_arrFormsCfgTimeStampIndex, ref dDBTimestamp);
                if (sRet.Length > 0) goto LEAVE_APP;

                // sChanged starts all false and is filled by the GetTable call before SetForms
                // reads it.
                sChanged = new Boolean[11];

                sRet = m_TheConfigObj.GetTable(Pw, 29, ref sChanged, ref dDBTimestamp, ref aTable);  // table name FORMS
                // When GetTable returns no table, its own result is kept; when a table comes back,
                // SetForms' result replaces it.
                if (aTable != null)
                {
                    sRet = TheProjInfo.theFormGroup.SetForms(aTable, sChanged);
                }

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:

            if (aTable != null) { aTable.Clear(); aTable.Dispose(); aTable = null; }

            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return sRet;
        }

        /// <summary>
        /// Forwards with m_TheConfigObj and Pw; CompleteCacheUpdate calls this first.
        /// </summary>
        public string CompleteVariableUpdate()
        {
            return CompleteVariableUpdate(m_TheConfigObj, Pw);
        }


        /// <summary>
        /// Full cache rebuild in a fixed order: variables, then forms (which run the model update
        /// first), then one batch of whole tables. Each returned table is routed to the group
        /// matching its name. The first error stops the chain, and later steps are not run.
        /// </summary>
        public string CompleteCacheUpdate()
        {
            string sRet = "";
            double[] dDBTimestamp;
            string[] sKeyArray;
            DataTable[] aTable = null;

            try
            {
                sRet = CompleteVariableUpdate();
                if (sRet.Length > 0) goto LEAVE_APP;

                sRet = CompleteFormUpdate();
                if (sRet.Length > 0) goto LEAVE_APP;

                // The 22 timestamps are read through the models index list and sent by ref;
                // sKeyArray is sized to match and filled by the config call.
                dDBTimestamp = new double[22];
                sRet = AOLSystemHelper.GetCfgTimeStampsByIndices(AOLSystemHelper.m_arrModelsCfgTimeStampIndex, ref dDBTimestamp);
                if (sRet.Length > 0) goto LEAVE_APP;

                sKeyArray = new string[22];

                // Slot i of the returned array is matched to
                // AOLSystemHelper.TablesWithSingleTimestamp[i], so both must list the tables in
                // the same order. Null slots are skipped.
                sRet = m_TheConfigObj.GetWholeTables(Pw, ref aTable, ref dDBTimestamp, ref sKeyArray);
                string sTableName;
                for (int i = 0; i < aTable.Length; i++)
                {
                    if (aTable[i] != null)
                    {
                        sTableName = AOLSystemHelper.TablesWithSingleTimestamp[i];
                        // An unrecognised table name becomes an error naming that table, which
                        // stops the loop like any failed setter.
                        switch (sTableName)
                        {
                            case "BUTTONCONDDISP":
                                sRet = TheProjInfo.theButtonCondDispGroup.SetButtonCondDisp(aTable[i]);
                                break;
                            case "LABELCONDDISP":
                                sRet = TheProjInfo.theLabelCondDispGroup.SetLabelCondDisp(aTable[i]);
                                break;
                            case "LABELDISPLAY":
                                sRet = TheProjInfo.theLabelDisplayGroup.SetLabelDisplay(aTable[i]);
                                break;
                            case "BUTTONDISPLAY":
                                sRet = TheProjInfo.theButtonDisplayGroup.SetButtonDisplay(aTable[i]);
                                break;
                            case "BUTTONMODEL":
                                sRet = TheProjInfo.theButtonModelGroup.SetButtonModel(aTable[i]);
                                break;
                            case "GRIDCOLUMN":
                                sRet = TheProjInfo.theGridColumnGroup.SetGridColumn(aTable[i]);
                                break;
                            case "GRIDCONDDISP":
                                sRet = TheProjInfo.theGridCondDispGroup.SetGridCondDisp(aTable[i]);
                                break;
                            case "GRIDDISPLAY":
                                sRet = TheProjInfo.theGridDisplayGroup.SetGridDisplay(aTable[i]);
                                break;
                            case "GRIDROW":
                                sRet = TheProjInfo.theGridRowGroup.SetGridRow(aTable[i]);
                                break;
                            case "IMAGECONDDISP":
                                sRet = TheProjInfo.theImageCondDispGroup.SetImageCondDisp(aTable[i]);
                                break;
                            case "IMAGEDISPLAY":
                                sRet = TheProjInfo.theImageDisplayGroup.SetImageDisplay(aTable[i]);
                                break;
                            case "TAGDISPLAY":
                                sRet = TheProjInfo.theTagDisplayGroup.SetTagDisplay(aTable[i]);
                                break;
                            case "TAGLABELCONDDISP":
                                sRet = TheProjInfo.theTagLabelCondDispGroup.SetTagLabelCondDisp(aTable[i]);
                                break;
                            case "TAGUNITSCONDDISP":
                                sRet = TheProjInfo.theTagUnitsCondDispGroup.SetTagUnitsCondDisp(aTable[i]);
                                break;
                            case "TAGVALUECONDDISP":
                                sRet = TheProjInfo.theTagValueCondDispGroup.SetTagValueCondDisp(aTable[i]);
                                break;
                            case "CASESCRIPTS":
                                sRet = TheProjInfo.theCaseScriptsGroup.SetCaseScripts(aTable[i]);
                                break;
                            case "JOURNALS":
                                sRet = TheProjInfo.theJournalsGroup.SetJournals(aTable[i]);
                                break;
                            case "READSUPSCRIPTS":
                                sRet = TheProjInfo.theReadSupScriptsGroup.SetReadSupScripts(aTable[i]);
                                break;
                            case "SIGTIDS":
                                sRet = TheProjInfo.theSigTIDsGroup.SetSigTIDs(aTable[i]);
                                break;
                            case "SIGTIDMIDS":
                                sRet = TheProjInfo.theSigTIDMIDsGroup.SetSigTIDMIDs(aTable[i]);
                                break;
                            case "XFILES":
                                sRet = TheProjInfo.theXfilesGroup.SetXfiles(aTable[i]);
                                break;
                            default:
                                sRet = String.Format(Resources.UnexpectedTableNameEncountered, sTableName);
                                break;
                        }
                        // The first failing setter ends the loop; tables after it are not applied,
                        // but all of them are still disposed at the label.
                        if (sRet.Length > 0) goto LEAVE_APP;
                    }
                }

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
            if (aTable != null)
            {
                // Every non-null slot is cleared, disposed and nulled, whether the loop finished
                // or stopped early.
                for (int i = 0; i < aTable.Length; i++)
                {
                    if (aTable[i] != null)
                    {
                        aTable[i].Clear();
                        aTable[i].Dispose();
                        aTable[i] = null;
                    }
                }
            }
            if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sRet;
        }

        /// <summary>
        /// Refreshes tags and the SigTIDs table, then returns signal names joined by semicolons in
        /// the order chosen by iOrderIndex: SigName, Description or TID. Tags are refreshed first
        /// because TID ordering looks up each signal's tag name. An empty SigTIDs group returns ""
        /// with no names.
        /// </summary>
        public string GetSignals(Int16 iOrderIndex, out string sSigNames)
        {
            string sRet = "";
            sSigNames = "";

            try
            {
                sRet = GetTagList(false);
                if (sRet.Length > 0) goto LEAVE_APP;

                sRet = GetWholeTable("SigTIDs");
                if (sRet.Length > 0) goto LEAVE_APP;

                // An empty group gives success with sSigNames empty instead of an error.
                if (TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count() == 0) goto LEAVE_APP;

                string[] arrSigName = new string[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];
                string[] sTagName;
                int[] arrIndex;
                string[] arrTempString;

                int i;
                Tag theTag;
                string sTID;

                // SigName order takes the names in the dictionary's own enumeration order; no sort
                // is applied in this branch.
                if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDs", "SigName"))      // order by SigName
                {
                    i = 0;
                    foreach (SigTIDs aSigTID in TheProjInfo.theSigTIDsGroup.dicSigTIDs.Values)
                    {
                        arrSigName[i] = aSigTID.SigName;
                        i++;
                    }
                }

                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDs", "Description"))
                {
                    // Three arrays are filled in step: the sort key, the signal name and its
                    // starting position. The sort reorders keys and positions together, and names
                    // are then read back through the positions. For example, descriptions [b, a]
                    // with names [S1, S2] sort to positions [1, 0], giving S2;S1.
                    arrTempString = new string[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];
                    arrIndex = new int[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];
                    sTagName = new string[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];

                    i = 0;
                    foreach (SigTIDs aSigTID in TheProjInfo.theSigTIDsGroup.dicSigTIDs.Values)
                    {
                        arrTempString[i] = aSigTID.Description.GetStringValue();
                        sTagName[i] = aSigTID.SigName;
                        arrIndex[i] = i;
                        i++;
                    }

                    sRet = AOLSort.ShellSortStrings(ref arrTempString, ref arrIndex, StringComparison.InvariantCulture);
                    if (sRet.Length > 0) goto LEAVE_APP;

                    for (i = 0; i < arrTempString.Length; i++)
                        arrSigName[i] = sTagName[arrIndex[i]];
                }

                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDs", "TID"))
                {
                    arrTempString = new string[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];
                    arrIndex = new int[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];
                    sTagName = new string[TheProjInfo.theSigTIDsGroup.dicSigTIDs.Count];

                    i = 0;
                    foreach (SigTIDs aSigTID in TheProjInfo.theSigTIDsGroup.dicSigTIDs.Values)
                    {
                        // Signals with a TID of zero or less get an empty sort key. For the
                        // others, the TID is turned into a decimal string and used as the key into
                        // the tag dictionary to fetch the tag name.
                        if (aSigTID.TID.GetIntValue() > 0)
                        {
                            sTID = aSigTID.TID.GetIntValue().ToString();
                            theTag = TheProjInfo.theTagGroup.dicTag[sTID];
                            arrTempString[i] = theTag.TagName.GetStringValue();
                        }
                        else
                            arrTempString[i] = "";

                        sTagName[i] = aSigTID.SigName;
                        arrIndex[i] = i;
                        i++;
                    }

                    // The sort uses invariant-culture string comparison, so the result does not
                    // depend on the user's locale.
                    sRet = AOLSort.ShellSortStrings(ref arrTempString, ref arrIndex, StringComparison.InvariantCulture);
                    if (sRet.Length > 0) goto LEAVE_APP;

                    for (i = 0; i < arrTempString.Length; i++)
                        arrSigName[i] = sTagName[arrIndex[i]];
                }
                else
                {
                    // Any other order index returns an error naming it and leaves sSigNames empty.
                    sRet = String.Format(Resources.UnknownSortingOrderIOrder, iOrderIndex.ToString());
                    goto LEAVE_APP;
                }

                // Names are joined with a semicolon in the final sorted order; callers split on
                // the same separator.
                sSigNames = string.Join(AOLConstants.StringSemicolon, arrSigName);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEAVE_APP:
           if (sRet.Length > 0)
                sRet += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sRet;
        }

        #endregion

    }
#endregion
}
