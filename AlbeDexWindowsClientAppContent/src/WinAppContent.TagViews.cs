/*
 * Loads model and tag configuration through m_TheConfigObj and stores it in the groups held by
 * TheProjInfo, reporting every outcome as a returned message string that is empty on success. The
 * model-setting readers first ask TheProjInfo.thePChangeGroup for a value and query the Models
 * table only when it answers DBNull.Value. The tag view loaders share one refresh cycle. They
 * build parallel index, timestamp and changed arrays for a set of change keys, take the cached ID
 * order, and call the service with those timestamps. A null table means nothing changed, so only
 * the ordered ID list is rebuilt. Otherwise the changed flags are set, the table goes into the tag
 * group, and the timestamps are saved last. Each routine jumps to its END label to dispose any
 * table and append the routine's name to a non-empty message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

using AOLUtils;


namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : AOLUtils.ClientAppContent, IWinAppContent
    {
        //.........................................................
        public string GetWaitTimeAfterOpenForHYSYSByMID(int iMID, string sOffDir, string sModelName, out int iWaitTime)
        {
            // Sets the wait time in this order: a value held by thePChangeGroup for
            // MODELS/WAITTIMEAFTEROPEN and this MID, else the Models row's WaitAfterOpen when its
            // user-entered flag is true, else a value the file-size helper computes for the model
            // file.
            string sMsg = "";
            string sSql;
            System.Data.DataTable xDataTable=null;
            // Assigned first so the out parameter has a value on every path, including early jumps
            // to END.
            iWaitTime = 0;
            try
            {
                // Any result other than DBNull.Value is cast straight to int in the else branch,
                // so it must be a boxed int; another boxed type raises InvalidCastException, which
                // the catch turns into the returned message.
                object xObj = TheProjInfo.thePChangeGroup.GetVal("MODELS", "WAITTIMEAFTEROPEN", iMID.ToString(), "");
                if (xObj == DBNull.Value)
                {
                    // MID is an int, so concatenating it puts only a numeric literal into the SQL
                    // text.
                    sSql = "SELECT WaitAfterOpen, WaitAfterOpenUserEntered FROM Models WHERE MID=" + iMID.ToString();
                    sMsg = m_TheConfigObj.GetCliRS(Pw, sSql, out xDataTable);
                    if (sMsg.Length > 0) goto END;
                    // No row for this MID jumps to END with sMsg still empty, so the caller sees
                    // success and a wait time of 0.
                    if (xDataTable.Rows.Count == 0) goto END;
                    // The cast needs a non-null boolean column; a DBNull value throws
                    // InvalidCastException and ends up in the catch.
                    if ((bool)xDataTable.Rows[0]["WaitAfterOpenUserEntered"])
                    {
                        iWaitTime = (int)xDataTable.Rows[0]["WaitAfterOpen"];
                    }
                    else
                    {
                        // The model was not user-entered, so the wait time comes from the file
                        // named sModelName in sOffDir, and any error text from the helper is
                        // passed back unchanged.
                        sMsg = AOLUtils.FileFolderUtils.GetSecondsToWaitAfterOpenedModelFileFromFileSize(sOffDir, sModelName, out iWaitTime);
                        if (sMsg.Length > 0) goto END;
                    }
                }
                else
                {
                    iWaitTime = (int)xObj;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions never leave the method: message and stack trace become the returned
                // text, and control then falls through to END.
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (sMsg.Length > 0)
            {
                // Adds the reflected class name and the method's signature text, made of its
                // return type, name and parameter types, so a logged message shows which routine
                // failed.
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //........................................................
        public string GetWaitTimeBeforeCloseForAPSMByMID(int iMID, out int iWaitTime)
        {
            // Uses the same two-step lookup as the open-wait routine, keyed on WAITBEFORECLOSE.
            // Here, though, a DBNull result from the database is an error and does not give a
            // silent 0.
            string sMsg = "";
            iWaitTime = 0;
            string sSql = "";
            try
            {
                object xObj = TheProjInfo.thePChangeGroup.GetVal("MODELS", "WAITBEFORECLOSE", iMID.ToString(), "");
                if (xObj == DBNull.Value)
                {
                    sSql = "SELECT WaitBeforeClose FROM Models WHERE MID=" + iMID.ToString();
                    // Called with an empty key and a one-column query. Only DBNull.Value is
                    // treated as failure, so any other result must be a boxed int for the cast
                    // below.
                    xObj = GetConfigInfo("", sSql);
                    if (xObj == DBNull.Value)
                    {
                        // The localized format string receives the column name, so the message
                        // names WaitBeforeClose.
                        sMsg = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, "WaitBeforeClose");
                        goto END;
                    }
                    iWaitTime = (int)xObj;
                }
                else
                {
                    iWaitTime = (int)xObj;
                }
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //............
        public string GetHYSYSModelOff2OnIncludeFlags(int iMID, string sModelName, out string sOffDir, out bool bIncludeComponentWiseInfo, out bool bIncludePerformanceTables, out bool bIncludeCalculator, out bool bIncludeTopLevelEOVars)
        {
            // Every out value gets its default first. The flags are read in a fixed order and the
            // first failure stops the rest, so flags after a failing one stay false and sOffDir
            // stays empty.
            string sMsg = "";
            bIncludeComponentWiseInfo = false;
            bIncludePerformanceTables = false;
            bIncludeCalculator = false;
            bIncludeTopLevelEOVars = false;
            sOffDir = "";
            try
            {
                // Each flag name serves as both a Models column name and, upper-cased, a
                // change-group key, so it must match the column exactly.
                sMsg = GetHYSYSModelOff2OnIncludeFlag(iMID, sModelName, "IncludeComponentWiseInfo", out bIncludeComponentWiseInfo);
                if (sMsg.Length > 0) goto END;
                sMsg = GetHYSYSModelOff2OnIncludeFlag(iMID, sModelName, "IncludePerformanceTables", out bIncludePerformanceTables);
                if (sMsg.Length > 0) goto END;
                // The field name is passed as written here. Changing its spelling changes both the
                // SQL column and the change-group key that are looked up.
                sMsg = GetHYSYSModelOff2OnIncludeFlag(iMID, sModelName, "IncludeCalulator", out bIncludeCalculator);
                if (sMsg.Length > 0) goto END;
                sMsg = GetHYSYSModelOff2OnIncludeFlag(iMID, sModelName, "IncludeTopLevelEOVars", out bIncludeTopLevelEOVars);
                if (sMsg.Length > 0) goto END;

                string sSql; object xObj;
                string sID = iMID.ToString();
                // The key is built from the MID. For MID 7 it is "Models_ModelPath_7", matching
                // the "Models_ModelPath" prefix listed among the change keys in GetModelSelector.
                string sKey = "Models_ModelPath" + "_" + sID;
                sSql = "SELECT ModelPath, ModelPathUserEntered FROM Models WHERE MID=" + sID;
                xObj = GetConfigInfo(sKey, sSql);
                // Both DBNull.Value and null count as a failure here, and the localized message
                // names the model instead of the MID.
                if (xObj == DBNull.Value || xObj==null)
                {
                    sMsg = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveModelOfflinePathForModel, sModelName);
                    goto END;
                }
                // The retrieved object's string form becomes the offline directory.
                // GetWaitTimeAfterOpenForHYSYSByMID accepts such a directory as its sOffDir.
                sOffDir = xObj.ToString();
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        private string GetHYSYSModelOff2OnIncludeFlag(int iMID, string sModelName, string sFieldName, out bool bIncludeFlag)
        {
            // Reads one boolean include flag. It first tries thePChangeGroup under "Models" with
            // the upper-cased field name and the MID, and then falls back to the Models row
            // matched by model name.
            string sMsg = "";
            bIncludeFlag = false;
            try
            {
                string sSql; object xObj;
                // The change-group lookup uses the MID, but the database fallback below matches on
                // ModelName. Both must identify the same model for the two sources to agree.
                xObj = TheProjInfo.thePChangeGroup.GetVal("Models", sFieldName.ToUpper(), iMID.ToString(),"");
                if (xObj == DBNull.Value)
                {
                    // Single quotes are doubled so the name stays one SQL literal, e.g. A'B
                    // becomes 'A''B'. A null model name becomes an empty string.
                    sSql = "SELECT " + sFieldName + " FROM Models WHERE ModelName='" + (sModelName ?? "").Replace("'", "''") + "'";
                    xObj = GetConfigInfo("", sSql);
                    if (xObj == DBNull.Value)
                    {
                        sMsg = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, sFieldName);
                        goto END;
                    }
                    // Parsing the string form accepts a boxed bool (which prints "True"/"False")
                    // or those words. Text such as "1" or an empty string throws FormatException,
                    // which the catch reports.
                    bIncludeFlag = Boolean.Parse(xObj.ToString());
                }
                else
                {
                    // The change-group value follows the same parsing rule as the database value.
                    bIncludeFlag = Boolean.Parse(xObj.ToString());
                }
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        private void xModelGroup_ModelChanged(object sender, EventArgs e)
        {
			// Re-raises the notification as this object's ModelGroupChanged event, with this
			// object as sender and empty arguments. The null check skips the call when nothing is
			// subscribed.
			if(ModelGroupChanged != null){
				ModelGroupChanged(this, EventArgs.Empty);
			}
        }

        private void xFormGroup_FormListChanged(object sender, EventArgs e)
        {
			// Forwards the form-list notification as FormGroupChanged in the same way: this object
			// as sender, empty arguments, and no call without subscribers.
			if(FormGroupChanged != null){
				FormGroupChanged(this, EventArgs.Empty);
			}
        }
        //...................................................
        public string GetCustomUnits()
        {
            // Refreshes custom units only when newer. The stored "Units" timestamp goes to the
            // service by ref, and a changed value signals new data.
            string sMsg = "";
            short iIndex; double dTimestamp;
            System.Data.DataTable xDataTable = null;
            try
            {
                iIndex = AOLUtils.AOLSystemHelper.GetCfgTimeStampIndex("Units");
                dTimestamp = AOLUtils.AOLSystemHelper.GetCfgTimeStampByIndex(iIndex);
                // dTimestamp goes in as the stored value and may come back updated, together with
                // the units table.
                sMsg = m_TheConfigObj.GetCustomUnits(Pw, out xDataTable, ref dTimestamp);
                if (sMsg.Length > 0) goto END;
                // Exact comparison with the stored value. Equality means nothing newer, so the
                // table is not applied and the stored timestamp is left alone.
                if (dTimestamp == AOLUtils.AOLSystemHelper.GetCfgTimeStampByIndex(iIndex)) goto END; //the data unchanged

                // The table is applied before the timestamp is saved. If SetCustomUnits fails, the
                // old timestamp stays and the next call fetches the units again.
                sMsg = TheProjInfo.theUnitsGroup.SetCustomUnits(xDataTable);
                if (sMsg.Length > 0) goto END;
                // Runs only after a successful apply, so the stored timestamp never runs ahead of
                // the units actually held.
                AOLSystemHelper.SetCfgTimeStampByIndex(iIndex, dTimestamp);

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }

        END:
            if (xDataTable != null)
            {
                // Runs on success, on every early jump and after the catch, since all of them
                // reach END. The table is cleared and disposed here.
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //.........
        public string GetSections()
        {
            // Fetches the whole Sections table through the config object.
            return GetWholeTable("Sections");
        }

        //.................
        public string GetSectionNameList(out string[] arrName)
        {
            string sMsg = "";
            arrName = null;
            try
            {
                // A failure loading sections stops the method before the name list is read,
                // leaving arrName null.
                sMsg = GetSections();
                if (sMsg.Length > 0) goto END;

                // The name list is read from theSectionsGroup after the Sections fetch has
                // succeeded.
                sMsg = TheProjInfo.theSectionsGroup.GetSectionNameList(out arrName);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
            END:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }


        //.................
        public string GetWholeTable(string sTableName)
        {
            // Passes this instance's config object to the base overload that does the table load.
            return base.GetWholeTable(m_TheConfigObj, sTableName);
        }

        //-------------------------------------------------
        public string GetModelSelector(short iOrderIndex, out string sIDs)
        {
            // Model-selector refresh. It follows the shared cycle for twelve model change keys,
            // and when nothing changed it keeps the cached order without filtering it.
            string sMsg = "";
            bool bKeepAll;
            short[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            System.Data.DataTable xDataTable = null;
            sIDs = "";
            try
            {
                // The key order fixes the position of each key in the three parallel arrays.
                // Adding a key here also widens the arrays passed to the service.
                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Model_Added", 
                    "Model_Deleted", 
                    "Models_ModelName", 
                    "Models_ModelPath", 
                    "Models_Description",
                    "Models_OnLinePath",
                    "Models_HistoryRoot",
                    "Models_APRunType",
                    "Models_ACMRunType",
                    "Models_IncludeComponentWiseInfo",
                    "Models_IncludePerformanceTables",
                    "Models_IsDynamicCase"}
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sIDs = TheProjInfo.theModelGroup.GetOrder(iOrderIndex);
                // True only when the model group already holds a non-empty ID order for this
                // index; an empty string gives false.
                bKeepAll = sIDs.Length > 0;

                // arrTimestamp is passed by ref, so the array handed to SetChangedArray and
                // UpdateTimestamsByChangedArray next is whatever the service left in it.
                sMsg = m_TheConfigObj.GetModelSelector(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;
                // A null table means nothing changed. sIDs keeps the order from GetOrder and no
                // timestamps are written.
                if (xDataTable == null)
                {//no data changed
                    goto END;
                }

                sMsg = AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // Returns the new ID order in sIDs, replacing the value taken from GetOrder.
                sMsg = TheProjInfo.theModelGroup.SetModelSelector(iOrderIndex, arrChanged, xDataTable, out sIDs);
                if (sMsg.Length > 0) goto END;


                // Timestamps are saved last. If any earlier step fails, the stored ones stay old
                // and the next call requests the same data again.
                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //........................................................
        public string GetModelSpec(string sMID)
        {
            // Loads the full specification row of one model into the model group.
            string sMsg = "";

            string sSql;
            System.Data.DataTable xDataTable = null;
            try
            {
                int iMIDValue;
                // A non-numeric MID ends with an error before any SQL is built, and the parsed int
                // is the only caller value placed in the query.
                if (!int.TryParse(sMID, out iMIDValue))
                {
                    sMsg = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, "MID");
                    goto END;
                }

                // Most columns are paired with a UserEntered flag; ObjectList is not. Each
                // fragment ends in a comma or space, or the next one starts with a comma, so the
                // joined list stays valid. A new column must keep to that.
                sSql = "SELECT MID, " + 
                "ModelName, ModelNameUserEntered, " +
                "LoadOnce, LoadOnceUserEntered, " +
                "ModelPath, ModelPathUserEntered," +
                "Description, DescriptionUserEntered, " +
                "SSDRequired, SSDRequiredUserEntered, " +
                "DataValidationRequired, DataValidationRequiredUserEntered," +
                "RunModelInRTOMode, RunModelInRTOModeUserEntered, " +
 
                "APRunType, APRunTypeUserEntered, " +
                "AcmRunType, ACMRunTypeUserEntered, " +
                "AcmWeightType, AcmWeightTypeUserEntered," +

                "ObjectToRun, ObjectToRunUserEntered, " +
                "ObjectList, Ncases, " +
                "NcasesUserEntered, InitTimeOut, " +
                "InitTimeOutUserEntered, Case1TimeOut, " +
                "Case1TimeOutUserEntered, " +
                "Case2TimeOut, " +
                "Case2TimeOutUserEntered, " +
                "Case1SolMode, " +
                "Case1SolModeUserEntered, " +
                "Case2SolMode, " +
                "Case2SolModeUserEntered, " +
                "FullCaseFlag, " +
                "FullCaseFlagUserEntered," +
                "Case1MaxExecTime, " +
                "Case1MaxExecTimeUserEntered, " +


                "OnLinePath, OnLinePathUserEntered, HistoryRoot, HistoryRootUserEntered, " +
                "WatchDog,WatchDogUserEntered, " +
                "IsDynamicCase, IsDynamicCaseUserEntered, " +
                "WaitAfterOpen, WaitAfterOpenUserEntered, " +
                "WaitPostSimulation, WaitPostSimulationUserEntered, " +
                "WaitBeforeClose, WaitBeforeCloseUserEntered, " +
                "SaveModelAfterSuccRun, SaveModelAfterSuccRunUserEntered, " +
                "NumberOfNodesPerBatch, NumberOfNodesPerBatchUserEntered, " +
                "TimeRequiredToConfirmCompletion, TimeRequiredToConfirmCompletionUserEntered, " +
                "HEOCase1SolMode, HEOCase1SolModeUserEntered, " +
                "HEOCase2SolMode, HEOCase2SolModeUserEntered " + 
                ", LookAheadInterval, LookAheadIntervalUserEntered " +
                ", TerminateModelOnErrorEvenIfLoadOnceIsOn,  TerminateModelOnErrorEvenIfLoadOnceIsOnUserEntered " +
                ", UpdateOnlineFiles,  UpdateOnlineFilesUserEntered " +
                "FROM Models WHERE MID=" + iMIDValue.ToString();

                sMsg = m_TheConfigObj.GetCliRS(Pw,  sSql, out xDataTable);
                if (sMsg.Length > 0) goto END;
                // A null table ends the method without error and leaves the model group unchanged.
                if (xDataTable == null) goto END;

                // The table is cleared and disposed at END right after this returns, so the model
                // group must not keep a reference to it.
                sMsg = TheProjInfo.theModelGroup.SetModelSpec(xDataTable);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        public string GetAllTagsSM(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Loads the tag set through the shared refresh cycle. Its change arrays come from
            // GetIndexTimestampChangedArraysForTag instead of an inline key list.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            sTIDs = "";
            try
            {
                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                sMsg = GetIndexTimestampChangedArraysForTag(out arrIndex, out arrTimestamp, out arrChanged);
                if (sMsg.Length > 0) goto END;
                
                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                // True only when a non-empty ID order is already cached for this index.
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetAllTagsSM(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;
                if (xDataTable == null)
                {//no data changed
                    // No new data, so the ID list is rebuilt from cached tags using the TagTypes
                    // mask and sFilter. Its message is returned as it stands.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    goto END;
                }

                sMsg = AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // The type mask and filter go with the changed flags and the table, and the
                // filtered ID list comes back in sTIDs.
                sMsg = TheProjInfo.theTagGroup.SetAllTagsSM(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //----------------------------------------------
        public string GetRSForATagsView(AOLUtils.TagTableView xTagTableView, short iOrderIndex, out string sTIDs)
        {
            // Passes bGetAllIDs as false; the second overload lets the caller choose. Both add the
            // config object, Pw and m_ClientFolder.
            return GetRSForATagsView(m_TheConfigObj, Pw, xTagTableView, iOrderIndex, false, out sTIDs, m_ClientFolder);
        }

        public string GetRSForATagsView(AOLUtils.TagTableView xTagTableView, short iOrderIndex, bool bGetAllIDs, out string sTIDs)
        {
            return GetRSForATagsView(m_TheConfigObj, Pw, xTagTableView, iOrderIndex, bGetAllIDs, out sTIDs, m_ClientFolder);
        }

        //--------------------------------------------
        public string GetRSForTagFields(List<string> lstFieldName)
        {
            // Forwards the field-name list to the base overload with the config object, Pw and the
            // client folder.
            return GetRSForTagFields(m_TheConfigObj, Pw, lstFieldName, m_ClientFolder);
        }


        //-------------------------------------------------
        public string GetTagDef(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Forwards to the base overload, supplying this instance's config object and Pw.
            return GetTagDef(m_TheConfigObj, Pw, iOrderIndex, TagTypes, sFilter, out sTIDs);
        }

        //-------------------------------------------
        public string GetModelScheduleDef(short iOrderIndex, out string sMIDs)
        {
            // Forwards with the config object and Pw; the base overload returns the model ID list
            // in sMIDs.
            return GetModelScheduleDef(m_TheConfigObj, Pw, iOrderIndex, out sMIDs);
        }

        //-------------------------------------------------
        public string GetTagAveragePeriodCheckFrozen(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Forwards with the config object and Pw, passing the order index, type mask and
            // filter through unchanged.
            return GetTagAveragePeriodCheckFrozen(m_TheConfigObj, Pw, iOrderIndex, TagTypes, sFilter, out sTIDs);
        }

        //---------------
        public string GetValid(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Validation view loader. It follows the shared cycle for fifteen tag keys and also
            // refreshes units in the same service call.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            System.Data.DataTable xDataTableUnit = null;
            sTIDs = "";
            try
            {
                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                short ixUnit = AOLUtils.AOLSystemHelper.GetCfgTimeStampIndex("Units");
                // The stored units timestamp is read before the call. The service may update it by
                // ref and return a units table alongside the tag table.
                double dUnitTimestamp = AOLUtils.AOLSystemHelper.GetCfgTimeStampByIndex(ixUnit);

                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Tag_Added", 
                    "Tag_Deleted", 
                    "Tags_TagName", 
                    "Tags_Description", 
                    "Tags_SourceUnits" ,  

                    "Tags_WeightGood", 
                    "Tags_WeightBad", 
                    "Tags_LowLimit",
	                "Tags_LowLimitClampFlag", 
                     "Tags_UpperLimit", 
                    "Tags_UpperLimitClampFlag"  ,
                    "Tags_UnitType",
                    "Tags_PhysicalTypeDisplayName",

                    "Tags_TagType",
                    "Tags_BadFlagFrozenValues"
                }
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetValid(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable, ref dUnitTimestamp, out xDataTableUnit);
                if (sMsg.Length > 0) goto END;
                // Units are applied before the tag table is checked for null, so unit changes are
                // stored even when no tag data changed.
                sMsg = UpdateUnitsAndTimestamp(ixUnit, dUnitTimestamp, xDataTableUnit);
                if (sMsg.Length > 0) goto END;

                if (xDataTable == null)
                {//no data changed

                    // Nothing changed, so only the filtered ID list is rebuilt from the cached
                    // tags.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    if (sMsg.Length > 0) goto END;

                    goto END;

                }

                sMsg = AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                sMsg = TheProjInfo.theTagGroup.SetValid(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            // The units table is disposed on every path, just like the tag table.
            if (xDataTableUnit != null)
            {
                xDataTableUnit.Clear();
                xDataTableUnit.Dispose();
                xDataTableUnit = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        public string GetCimIO(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Forwards with the config object and Pw.
            return GetCimIO(m_TheConfigObj, Pw, iOrderIndex, TagTypes, sFilter, out sTIDs);
            
        }

        public string UpdateTagTagLinks()
        {
            // Requests the seventeen tag fields listed below through GetRSForTagFields and adds
            // this routine's name to any error it returns.
            string sMsg = "";
            List<string> arrFieldName = new List<string>();
            try
            {
                // The names are passed as written, and the order of adds is the order of the list.
                arrFieldName.Add("TagName");
                arrFieldName.Add("Description");
                arrFieldName.Add("ValidationOption");
                arrFieldName.Add("Section");
                arrFieldName.Add("TagType");
                arrFieldName.Add("Formula");
                arrFieldName.Add("ValueDataType");
                arrFieldName.Add("SSOutputTag");
                arrFieldName.Add("AverageTag");
                arrFieldName.Add("OverrideTag");
                arrFieldName.Add("InitTag");
                arrFieldName.Add("OutPutToIMD");
                arrFieldName.Add("CIMIODevice");
                arrFieldName.Add("ParameterName");
                arrFieldName.Add("SSTimeSpan");
                arrFieldName.Add("AveragePeriod");
                arrFieldName.Add("IncludeForDCRun");
                sMsg = GetRSForTagFields(arrFieldName);
                if (sMsg.Length > 0) goto END;

            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //----------------
        public string GetTTLinks(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Tag-to-tag link view loader. It follows the shared cycle for thirteen keys that
            // cover linked tags, formula, device and timing fields.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            sTIDs = "";
            try
            {
                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Tag_Added", 
                    "Tag_Deleted", 
                    "Tags_TagName", 
                    "Tags_InitTag", 
                    "Tags_SSOutputTag", 
                    "Tags_AverageTag", 
                    "Tags_Formula" , 

                    "Tags_OutPutToIMD" , 
                    "Tags_CIMIODevice" ,
                    "Tags_ParameterName" , 

                    "Tags_SSTimeSpan", 
                    "Tags_AveragePeriod",

                    "Tags_TagType"
                }
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetTTLinks(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;
                if (xDataTable == null)
                {//no data changed

                    // Nothing changed, so the ID list is rebuilt from cached tags with the type
                    // mask and filter, and no timestamps are touched.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    if (sMsg.Length > 0) goto END;

                    goto END;
                }
                sMsg = AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // The tag group receives the changed flags and table, and returns the filtered ID
                // list in sTIDs.
                sMsg = TheProjInfo.theTagGroup.SetTTLinks(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //------------------
        public string GetFormula(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Forwards with the config object and Pw.
            return GetFormula(m_TheConfigObj, Pw, iOrderIndex, TagTypes, sFilter, out sTIDs);
        }


        //----------------
        public string GetSSD(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Steady-state view loader. It fetches the Sections table first and then runs the
            // shared cycle for fifteen keys.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            sTIDs = "";
            try
            {
                // A failure loading sections stops the method before the tag step, leaving sTIDs
                // empty.
                sMsg = GetWholeTable("Sections");
                if (sMsg.Length > 0) goto END;

                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Tag_Added", 
                    "Tag_Deleted", 
                    "Tags_TagName", 
                    "Tags_SSMethod", 
                    "Tags_SSType" , 
                    "Tags_Tolerance" , 
 
                    "Tags_TrendTolerance" , 
                    "Tags_HeavyFilter",
                    "Tags_LightFilter", 
                    "Tags_SSTimeSpan" , 
                    "Tags_TrendOn" , 

                    "Tags_SSOutputTag",
                    "Tags_Section", 
                    "Tags_TagType" ,
                    "Tags_Description"
                }
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetSSD(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;

                if (xDataTable == null)
                {//no data changed
                    // Nothing changed, so the ID list comes from the cached tags filtered by type
                    // mask and sFilter.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    if (sMsg.Length > 0) goto END;

                    goto END;
                }
                sMsg = AOLUtils.AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // Applied before the timestamps are saved, so a failure here leaves them old for a
                // retry.
                sMsg = TheProjInfo.theTagGroup.SetSSD(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }
        //-----------
        public string GetInit(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Init view loader. It follows the shared cycle for six keys, including Tags_InitTag.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            sTIDs = "";
            try
            {
                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Tag_Added", 
                    "Tag_Deleted", 
                    "Tags_TagName", 
                    "Tags_Description", 
                    "Tags_InitTag",
                    "Tags_TagType"
                }
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetInit(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;

                if (xDataTable == null)
                {//no data changed
                    // Nothing changed, so only the filtered ID list is rebuilt.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    if (sMsg.Length > 0) goto END;

                    goto END;
                }
                sMsg = AOLUtils.AOLSystemHelper.SetChangedArray(
                arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // The tag group applies the changed columns and returns the filtered ID list.
                sMsg = TheProjInfo.theTagGroup.SetInit(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }

        //------------
        public string GetAverage(short iOrderIndex, short TagTypes, string sFilter, out string sTIDs)
        {
            // Average view loader. It follows the shared cycle for seven keys, including the
            // average period and average tag.
            string sMsg = "";
            System.Data.DataTable xDataTable = null;
            sTIDs = "";
            try
            {
                bool bKeepAll;
                short[] arrIndex;
                double[] arrTimestamp;
                bool[] arrChanged;

                sMsg = AOLUtils.AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { 
                    "Tag_Added", 
                    "Tag_Deleted", 
                    "Tags_TagName", 
                    "Tags_Description", 
                    "Tags_AveragePeriod",
                    "Tags_AverageTag",
                    "Tags_TagType"
                }
                , out arrIndex
                , out arrTimestamp
                , out arrChanged);
                if (sMsg.Length > 0) goto END;

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                bKeepAll = sTIDs.Length > 0;

                sMsg = m_TheConfigObj.GetAverage(Pw, bKeepAll, ref arrTimestamp, iOrderIndex, out xDataTable);
                if (sMsg.Length > 0) goto END;

                if (xDataTable == null)
                {//no data changed

                    // Nothing changed, so the cached tags are filtered by type mask and sFilter to
                    // give sTIDs.
                    sMsg = TheProjInfo.theTagGroup.GetOrderEx(iOrderIndex, TagTypes, sFilter, out sTIDs);
                    if (sMsg.Length > 0) goto END;

                    goto END;
                }
                sMsg = AOLUtils.AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sMsg.Length > 0) goto END;

                // Timestamps are saved after this call and only if it succeeds.
                sMsg = TheProjInfo.theTagGroup.SetAverage(iOrderIndex, TagTypes, sFilter, arrChanged, xDataTable, out sTIDs);
                if (sMsg.Length > 0) goto END;

                sMsg = AOLUtils.AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sMsg.Length > 0) goto END;
            }
            catch (Exception Ex)
            {
                sMsg = Ex.Message + "\r\n" + Ex.StackTrace;
            }
        END:
            if (xDataTable != null)
            {
                xDataTable.Clear();
                xDataTable.Dispose();
                xDataTable = null;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sMsg;
        }
    }
}
