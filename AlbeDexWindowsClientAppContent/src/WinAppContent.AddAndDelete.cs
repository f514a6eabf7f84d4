/*
 * Adds and deletes configuration records (tags, variables, units, unit types, model run order and
 * cleanup specs) in the configuration database, reads one live value, and loads or clears the
 * cached tables that these records come from. Each method returns an error string that is empty on
 * success. On failure it jumps to a shared Finished label, which appends the class and method
 * signature to the message. Most writes follow one sequence: a single SQL statement through
 * ExecuteCommand with time-stamp indexes and values, a check that the row was written or removed,
 * then SetConfigDBChangeTimeStamp, in most methods SetInputChangedFlag, and a LogChange entry. Tag
 * deletion first refreshes the cached tables and refuses while any signal, tag, section, variable,
 * form or model still references the tag.
 */
using System;
using System.Globalization;
using System.Reflection;

using AOLLocalization;

using AOLUtils;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        /// <summary>
        /// 来往 PI 获取值。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="sTagName">位号名称。</param>
        /// <param name="iDataType">数据类型。</param>
        /// <param name="sCIMIODevice">CIM-IO 设备的名称。</param>
        /// <param name="sCIMIOSource">CIM-IO 源的名称。</param>
        /// <param name="sCIMIOUnit">单位。</param>
        /// <param name="sCIMIOFormat">格式。</param>
        /// <param name="sDataSource">数据源名称。</param>
        /// <param name="bUseDSForOnline">是否使用 数据源。</param>
        /// <param name="fValue">位号值。</param>
        /// <param name="sCValue">描述。</param>
        /// <param name="iQual">质量。</param>
        /// <param name="iRet">错误代码。</param>
        /// <param name="sMisc">杂项。</param>
        public string GetDCSValue(string sTagName, short iDataType, string sCIMIODevice, string sCIMIOSource, string sCIMIOUnit, string sCIMIOFormat, string sDataSource, bool bUseDSForOnline, ref float fValue, ref string sCValue, ref short iQual, ref short iRet, ref string sMisc)
        {
            string sRet = "";

            // iRet is reset before the option check so the caller never sees a code left over from
            // an earlier call; it then holds 0, 2 when the option is off, or whatever the
            // configuration object writes.
            iRet = 0;
            try
            {
                // When the DISPLAYDCSVALUE option is off, no read is made: iRet becomes 2 but sRet
                // stays empty, so the call counts as a success and the ref outputs keep their
                // incoming values. A stored value that is not a boolean makes the cast throw, and
                // the catch below turns that into the error text.
                if (!(bool)dicClintGUIOption["DISPLAYDCSVALUE"])
                {
                    iRet = 2;
                    goto Finished;
                }
                // The configuration object fills every ref output. The only input this wrapper
                // adds is PDUtils.m_PDBackupInUseForReading, which is passed through unchanged.
                sRet = m_TheConfigObj.GetDCSValue(sTagName, iDataType, sCIMIODevice, sCIMIOSource, sCIMIOUnit, sCIMIOFormat, sDataSource, bUseDSForOnline, PDUtils.m_PDBackupInUseForReading, ref fValue, ref sCValue, ref iQual, ref iRet, ref sMisc);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
            }
            catch (Exception e)
            {
                // On an exception the message and stack trace become the returned error. The ref
                // outputs keep whatever was written to them before the throw.
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        // Shared exit. A non-empty error gets "\r\nRoutine=" plus the reflected type name and the
        // method signature, e.g. "bad tag" becomes "bad tag\r\nRoutine=WinAppContent.System.String
        // GetDCSValue(System.String, Int16, ...)". An empty result is returned unchanged.
        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 初始化缓存。<br />根据是否第一次打开工作目录，返回的工作树数据将有所不同。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="bFirstTime">若是首次打开工作目录，为真；否则为假。</param>
        /// <param name="bCleanDanglingTagReferenceInSections">true，清除部分关联悬空位号引用；否则不清除部分关联悬空位号引用。</param>
        public string InitCache(bool bFirstTime, bool bCleanDanglingTagReferenceInSections)
        {
            string sRet = "";
            // There is one slot per loader, in load order. Every slot starts as "" so the joining
            // loop can read Length on slots that no loader filled, for example after an early
            // exit.
            string[] sRetTbl = new string[12] { "", "", "", "", "", "", "", "", "", "", "", "" };
            // Receives the second output of GetFormList and GetSignals. It is overwritten by the
            // second call and never examined.
            string sRetT;

            try
            {
                // Time stamps are initialised before any table is loaded, so the loaders below run
                // against fresh stamps.
                AOLSystemHelper.InitializeCfgTimeStamp();

                // A loader's error is stored rather than acted on, so a failing table does not
                // stop the following tables from loading. All stored errors are combined at the
                // end.
                sRetTbl[0] = GetCustomUnits();
                sRetTbl[1] = GetTagList(bFirstTime);
                sRetTbl[2] = GetModelList();
                sRetTbl[3] = CompleteSetupUpdate();
                sRetTbl[4] = GetVarList();
                sRetTbl[5] = GetWholeTable("Sections");

                // The cleanup runs only after tags (slot 1) and sections (slot 5) have been
                // loaded, because it works on TheProjInfo.theTagGroup and theSectionsGroup.
                if (bCleanDanglingTagReferenceInSections)
                {
                    bool bChanged;

                    // An error from the cleanup jumps straight to Finished. That skips the
                    // remaining loaders and drops any errors already collected in sRetTbl, so only
                    // this error is returned.
                    sRet = CleanDanglingTagReferenceInSections(TheConfigObj, TheProjInfo.theTagGroup, TheProjInfo.theSectionsGroup, out bChanged);
                    if (sRet.Length > 0)
                    {
                        goto Finished;
                    }
                    //20130318 - 如果没有变化，就不需要从数据库再读一次了
                    if (bChanged == true)
                    {
                        // Re-reading Sections replaces slot 5 with the result of the reload, so
                        // the cache holds the cleaned rows.
                        sRetTbl[5] = GetWholeTable("Sections");
                    }
                }

                // GetOrderIndex supplies the sort used for each list: Forms by FormName, and
                // SigTIDs by SigName on the next line.
                sRetTbl[6] = GetFormList(AOLSystemHelper.GetOrderIndex("Forms", "FormName"), out sRetT);
                sRetTbl[7] = GetSignals(AOLSystemHelper.GetOrderIndex("SigTIDs", "SigName"), out sRetT);
                
                sRetTbl[8] = GetWholeTable("CaseScripts");
                sRetTbl[9] = GetWholeTable("Journals");
                sRetTbl[10] = GetWholeTable("ReadSupScripts");
                sRetTbl[11] = GetWholeTable("Xfiles");


                // Joins the non-empty slot errors in slot order with "\r\n" between them. For
                // example, "A" in slot 2 and "B" in slot 7 give "A\r\nB", and all-empty slots give
                // "".
                for (int j=0; j<12; j++)
                {
                    if (sRetTbl[j].Length > 0)
                    {
                        if (sRet.Length == 0)
                        {
                            sRet = sRetTbl[j];
                        }
                        else
                        {
                            sRet = sRet + "\r\n" + sRetTbl[j];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 清除缓存。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        public string ClearCache()
        {
            string sRet = "";

            try
            {
                // The time stamps are reset with -1 before the project cache is cleared. The
                // result of ClearCache becomes the error text.
                AOLSystemHelper.ResetCfgTimeStamp(-1);
                sRet = TheProjInfo.ClearCache();
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

            // There is no label here because the method has no early exit; the routine trailer is
            // appended the same way.
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        
        
        /// <summary>
        /// 通过标识符删除位号。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="iTID">位号标识符。</param>
        /// <param name="bDone">true， 完成删除；否则未完成。</param>
        public string DeleteATagByID(int iTID, out bool bDone)
        {
            string sRet = "";
            string sMidP1P3;
            bool bRefByTag, bRefBySect, bRefByVar, bRefByForm, bRefByModel;
            string sTagNamesByTag, sTagNamesBySect, sTagNamesByVar, sTagNamesByModel;
            string sSQLCommand;

            // Four stamp slots are used because deleting a tag is recorded under four change keys,
            // all of which are passed to the DELETE together.
            short[] nTimeStampIndexes = new short[4];
            double[] dTimeStamps = new double[4];

            string sTName = "";

            // bDone stays false on every early exit. Only CheckDeleteCompletion can set it.
            bDone = false;
            try
            {
                // Complete setup defined tables
                sRet = GetTagList(false);
                if (sRet != "")
                {
                    goto Finished;
                }
                sRet = GetModelList();
                if (sRet != "")
                {
                    goto Finished;
                }
                sRet = GetWholeTable("SigTIDs");
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = GetWholeTable("SigTIDMIDs");
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = GetWholeTable("Sections");
                if (sRet != "")
                {
                    goto Finished;
                }

                TagGroup theTagGroup = TheProjInfo.theTagGroup;
                SectionsGroup theSectionsGroup = TheProjInfo.theSectionsGroup;
                SigTIDMIDsGroup theSigTIDMIDsGroup = TheProjInfo.theSigTIDMIDsGroup;
                ModelGroup theModelGroup = TheProjInfo.theModelGroup;

                // The TID as text is reused in the DELETE, in the completion check and as the
                // lookup key. Because it comes from an int, it holds only digits and an optional
                // minus sign.
                sMidP1P3 = iTID.ToString();
                // sTName is used only for the messages, the audit log entry and the trailer; it
                // plays no part in the deletion itself.
                theTagGroup.GetTagNameByTID(sMidP1P3, out sTName);

                // 20130212 删除前，先检查是不是信号
                string sSigTID;
                string sMidP2;

                // The checks run in a fixed order: signal, tag, section, variable, form, model.
                // The first reference found stops the method and only its message is returned, so
                // a tag used by both another tag and a model reports just the tag reference.
                sRet = TagUsedAsSignal(theModelGroup, iTID, out sSigTID, out sMidP2);

                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheTagIsUsedAsSignalTagErr + sRet;
                    goto Finished;
                }

                // A non-empty sSigTID means the tag is a signal. The message then depends on
                // whether sMidP2 names a model: empty gives the plain signal message, otherwise
                // the message includes the model.
                if (sSigTID.Length > 0)
                {
                    if (sMidP2 == "")
                    {
                        sRet = String.Format(AOLLocalization.Properties.Resources.TheTagIsUsedAsASignalTagAndCannotBeDeleted, sSigTID);
                    }
                    else
                    {
                        sRet = String.Format(AOLLocalization.Properties.Resources.TagIsReferencedBySignalInModel, sTName, sSigTID, sMidP2);
                    }
                    goto Finished;
                }


                sRet = TagRefByTag(iTID, out bRefByTag, out sTagNamesByTag);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheTagIsReferencedByAnotherTagErr + sRet;
                    goto Finished;
                }
                if (bRefByTag)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.TagIsReferencedByTagAndCannotBeDeletedGoToTheLinksSheetInThisTagSSpecificationViewToSeeAlBBB, sTName, sTagNamesByTag);
                    goto Finished;
                }

                sRet = TagRefBySection(iTID, out bRefBySect, out sTagNamesBySect);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheTagIsReferencedByASectionErr, sRet);
                    goto Finished;
                }
                if (bRefBySect)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.TagIsReferencedBySectionAndCannotBeDeleted, sTName, sTagNamesBySect);
                    goto Finished;
                }

                sRet = TagRefByVar(iTID, out bRefByVar, out sTagNamesByVar);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheTagIsReferencedByAVariableErr + sRet;
                    goto Finished;
                }
                if (bRefByVar)
                {
					string sDummy = "";
                    // The variable text is copied before RemoveVarPrefix edits it in place, so the
                    // message shows the shortened name. The second ref result is discarded.
                    string sVName = sTagNamesByVar;
                    sRet = NameUtils.RemoveVarPrefix(ref sVName, ref sDummy);
                    if (sRet.Length > 0)
                    {
                        goto Finished;
                    }
                    sRet = String.Format(AOLLocalization.Properties.Resources.TagIsReferencedByVariableAndCannotBeDeletedGoToTheLinksSheetInThisTagSSpecificationViewToBBB, sTName, sVName);
                    goto Finished;
                }

                // sTagNamesByTag is reused to receive the form names. The form message is fixed
                // text and does not include them.
                sRet = TagRefByForm(iTID, out bRefByForm, out sTagNamesByTag);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                if (bRefByForm)
                {
                    sRet = AOLLocalization.Properties.Resources.ThisTagIsUsedByAGridOnEndUserGUI;
                    goto Finished;
                }

                sRet = TagRefByModel(iTID, out bRefByModel, out sTagNamesByModel);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheTagIsReferencedByAModel + sRet;
                    goto Finished;
                }
                if (bRefByModel)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.TagIsReferencedByModelAndCannotBeDeleted, sTName, sTagNamesByModel);
                    goto Finished;
                }

                {
                    // The four stamp indexes are looked up and their current values read before
                    // the DELETE. Both arrays are passed by ref, so the call may replace them
                    // along with running the statement.
                    nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Tag_Deleted");
                    nTimeStampIndexes[1] = AOLSystemHelper.GetCfgTimeStampIndex("BADDATASLICETAG_DELETED");
                    nTimeStampIndexes[2] = AOLSystemHelper.GetCfgTimeStampIndex("PATTERNTAG_DELETED");
                    nTimeStampIndexes[3] = AOLSystemHelper.GetCfgTimeStampIndex("PATTERNMATCH_DELETED");

                    dTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[0]);
                    dTimeStamps[1] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[1]);
                    dTimeStamps[2] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[2]);
                    dTimeStamps[3] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[3]);

                    // The TID is concatenated without quotes; this is fine because the text was
                    // built from an int.
                    sSQLCommand = "DELETE FROM Tags WHERE TID = " + sMidP1P3;
                    sRet = TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                    if (sRet.Length > 0)
                    {
                        goto Finished;
                    }
                    // Confirms the Tags row for this TID is gone and reports the answer in bDone.
                    // An empty error with bDone false still continues to the stamp and log steps.
                    sRet = CheckDeleteCompletion("Tags", "TID", "TID = " + sMidP1P3, out bDone);

                    if (sRet.Length > 0)
                    {
                        goto Finished;
                    }
                }

                // The database change stamp is set only after the DELETE and the completion check
                // both returned no error.
                sRet = TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                // The result of the audit log write becomes the method's result, so a failed log
                // entry is reported even though the tag is already deleted.
                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.DeleteTagPeriod, sTName));
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                // Unlike the other methods, this trailer also carries the tag name, which is "" if
                // the failure happened before the name lookup.
                sRet = sRet + "\r\nTagName: " + sTName + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        
        /// <summary>
        /// 按名称删除位号。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="sTagName">位号名称。</param>
        /// <param name="bDone">true， 完成删除；否则未完成。</param>
        public string DeleteATagByName(string sTagName, out bool bDone)
        {
            string sRet = "";
            string sTID;

            bDone = false;
            try
            {
                // The TID is looked up in the cached tag group as it stands. DeleteATagByID
                // reloads the tag list only after this lookup.
                sRet = TheProjInfo.theTagGroup.GetTIDByName(sTagName, out sTID);

                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // An empty TID with no error means the name was not found. That case is reported
                // as a failure, and bDone stays false.
                if (sTID.Length == 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToGetTagIDForGivenTagName, sTagName);
                    goto Finished;
                }
                
                // A TID that is not numeric text makes Int32.Parse throw, which is caught below.
                // Both bDone and the error come from DeleteATagByID.
                sRet = DeleteATagByID(Int32.Parse(sTID), out bDone);
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 删除指定的变量。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="iVID">变量标识符。</param>
        /// <param name="nCount">用该变量，若不可删除，返回其它变量的数量。</param>
        /// <param name="bDone">true, 完成删除；否则未完成。</param>
        public string DeleteAVarByID(int iVID, out int nCount, out bool bDone)
        {
            string sRet = "";
            string sSQLCommand;
            short []nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];
            string sVName = "";

            nCount = 0;
            bDone = false;

            try
            {
                string sMid = iVID.ToString();
                nCount = 0;

                // Counts the variables that link to this VarID through any of five columns. For
                // example, iVID 12 gives "...WHERE ParameterPair=12 OR SecMeas=12 OR
                // ControlledPair=12 OR PairedTo=12 OR ManipulatedPair=12".
                sSQLCommand = "SELECT COUNT(*) As MyCount FROM Variables WHERE ParameterPair="
                    + sMid + " OR SecMeas=" + sMid + " OR ControlledPair=" + sMid + " OR PairedTo=" + sMid
                    + " OR ManipulatedPair=" + sMid;
                sRet = m_TheConfigObj.CountRs(Pw, sSQLCommand, out nCount);
				
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // Any positive count blocks the delete. The count goes into the message and stays
                // in nCount for the caller.
                if (nCount > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.ThisVariableIsReferencedByOtherVariables, nCount.ToString());
                    goto Finished;
                }

                // Only the Variable_Deleted stamp is read and passed with the DELETE.
                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Variable_Deleted");
                dTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[0]);
                
                // 记录审计日志所以把Name查出来
                TheProjInfo.theVarGroup.GetVNameByVID(sMid, out sVName);
                // The name was read from the cached variable group before this statement because
                // the row is gone afterwards. A cache that lacks the VarID only affects the log
                // text.
                sSQLCommand = "DELETE FROM Variables WHERE VarID = " + sMid;
                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // bDone reflects whether a row with this VarID still exists after the DELETE.
                sRet = CheckDeleteCompletion("Variables", "VarID", "VarID = " + sMid, out bDone);

                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                // The input-changed flag is raised only after the database stamp succeeded. An
                // error from either step skips the log entry.
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.DeleteVariablePeriod, sVName));
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 通过标识符删除单位。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="sUName">单位名称。</param>
        /// <param name="iUID">单位标识符。</param>
        /// <param name="sMessage">信息。如果不删除，这个参数为导致不能删除的原因。</param>
        /// <param name="bDone">true， 完成删除；否则未完成。</param>
        public string DeleteAUnitsByUID(string sUName, int iUID, out string sMessage, out bool bDone)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];

            sMessage = "";
            bDone = false;

            try
            {
                // UnitsInUse reports two different things. A non-empty sRet means the check itself
                // failed and is returned with a prefix. A non-empty sMessage means the unit is in
                // use; that reason is returned as the error and also left in sMessage.
                sRet = UnitsInUse(sUName, iUID, out sMessage);
                if (sRet != "")
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherIsReferencedByTagVariableErr, sUName) + sRet;
                    goto Finished;
                }

                if (sMessage.Length > 0)
                {
                    sRet = sMessage;
                    goto Finished;
                }

                // The stamp key "Units" is shared with the unit-type methods, so deleting a unit
                // and deleting a type touch the same stamp.
                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                dTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[0]);
                string sMid = iUID.ToString();
                sSQLCommand = "DELETE FROM Units WHERE UID = " + sMid;
                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                // bDone is true only when no Units row with this UID is left after the DELETE.
                sRet = CheckDeleteCompletion("Units", "UID", "UID = " + sMid, out bDone);

                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.DeleteUnits, sUName));
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
		
                // The cached units group is cleared and the "Units" stamp is set to -1 only when
                // every step above succeeded. An earlier failure leaves the cache as it was.
                TheProjInfo.theUnitsGroup.ClearCache();
                AOLSystemHelper.SetCfgTimeStampByIndex(nTimeStampIndexes[0], -1);
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        
        /// <summary>
        /// 通过标识符删除类型。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="sUTName">类型名称。</param>
        /// <param name="iUTID">类型标识符。</param>
        /// <param name="sMessage">信息。如果类型不能删除，这个参数是导致不能删除的原因。</param>
        /// <param name="bDone">true， 完成删除；否则未删除。</param>
        public string DeleteAUnitsTypeByUTID(string sUTName, int iUTID, out string sMessage, out bool bDone)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];

            sMessage = "";
            bDone = false;

            try
            {
                // As in the unit delete, an error from UnitsTypeInUse is prefixed and returned,
                // while a non-empty sMessage is the in-use reason and is returned as is.
                sRet = UnitsTypeInUse(sUTName, iUTID, out sMessage);
                if (sRet != "")
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherIsReferencedByTagVariableErr, sUTName) + sRet;
                    goto Finished;
                }

                if (sMessage.Length > 0)
                {
                    sRet = sMessage;
                    goto Finished;
                }

                // The same "Units" stamp as unit deletion is used for unit types.
                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                dTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(nTimeStampIndexes[0]);
                string sMid = iUTID.ToString();
                sSQLCommand = "DELETE FROM UnitsTypes WHERE ID = " + sMid;
                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                bool bDeleted;
                // The result goes into a local first and is copied to bDone only after the check
                // returns no error, so a failing check leaves bDone false.
                sRet = CheckDeleteCompletion("UnitsTypes", "ID", "ID = " + sMid, out bDeleted);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                bDone = bDeleted;

                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.DeletePhysicalType, sUTName));
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // The units cache and the "Units" stamp are reset only after the log entry
                // succeeds, matching DeleteAUnitsByUID.
                TheProjInfo.theUnitsGroup.ClearCache();
                AOLSystemHelper.SetCfgTimeStampByIndex(nTimeStampIndexes[0], -1);
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 添加新单位。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="iUnitRow">物理类型标识符。它将用于新单位的属性。</param>
        /// <param name="sUName">返回该方法后，输入的参数值为想用的单位名称。返回的参数值可能已经被更改为避免和原有名称重复。</param>
        /// <param name="iUnitCol">新单位的标识符。</param>
        /// <param name="dFactor">到基本单位的转换系数。</param>
        /// <param name="dOffset">到基本单位的转换偏差。</param>
        /// <param name="bIsBase">true，是基本单位；否则，不是。</param>
        public string AddUnits(int iUnitRow, ref string sUName, out int iUnitCol, double dFactor, double dOffset, bool bIsBase)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];
 
            // Count stays non-zero after the loop only when every candidate the loop checked was
            // already taken.
            int Count = 0;

            iUnitCol = 0;

            try
            {
                string sMid = iUnitRow.ToString();
                string sUnitsQuoted = sUName;
                string sWhere;
                object oRequiredInfo;
                bool bOK;

                // Searches for a name not yet used within this type. The first query checks sUName
                // itself, and each taken candidate is replaced by sUName plus the loop counter.
                // For example, with "kg" and "kg2" taken: iTry 2 checks "kg" and sets "kg2", iTry
                // 3 checks "kg2" and sets "kg3", iTry 4 finds "kg3" free and breaks.
                for (int iTry = 2; iTry <= 65000; iTry++)
                {

                    // Uniqueness is per TypeID, so the same unit name may exist under another
                    // type. EscapeSqlText doubles single quotes, e.g. ft' becomes ft''.
                    sSQLCommand = "SELECT COUNT(*) As MyCount FROM Units WHERE TypeID="
                        + sMid + " AND Name = '" + EscapeSqlText(sUnitsQuoted) + "'";
                    sRet = m_TheConfigObj.CountRs(Pw, sSQLCommand, out Count);

                    if (sRet.Length > 0)
                    {
                        sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingUnitsNameUniquenessErr + sRet;
                        goto Finished;
                    }

                    if (Count == 0)
                    {
                        break;
                    }

                    sUnitsQuoted = sUName + iTry.ToString();
                }

                if (Count != 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToGetAUniqueUnitsName);
                    goto Finished;
                }

                // The chosen name is escaped once and reused in the INSERT, the confirmation
                // filter and the UID query.
                string sUnitsSql = EscapeSqlText(sUnitsQuoted);

                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                // Factor and offset are written with the invariant culture so the decimal
                // separator is always '.', e.g. 0.3048 and not 0,3048, which would split the
                // VALUES list. bIsBase becomes 1 or 0, the next two columns are fixed at 1, and
                // the last three name columns copy the same name.
                sSQLCommand = "INSERT INTO Units (Name, TypeID, Factor, Offset, IsBaseUnits,NameUserEntered,UsedInAPlus,NameInHYSYS,NameInACM,NameInEDR)  VALUES ("
                    + "'" + sUnitsSql + "', " 
                    + sMid 
                    + ", " + dFactor.ToString(CultureInfo.InvariantCulture) 
                    + ", " + dOffset.ToString(CultureInfo.InvariantCulture)
                    + ", " + (bIsBase ? "1" : "0") + ",1,1,'" + sUnitsSql + "','" + sUnitsSql + "','" + sUnitsSql + "')";
                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddNewUnitsToDBErr) + sRet;
                    goto Finished;
                }

                // sUName is replaced with the stored name, possibly suffixed, before the later
                // steps. The caller therefore sees the actual name even if one of them fails.
                sUName = sUnitsQuoted;
                sWhere = "TypeID=" + sMid + " AND Name = '" + sUnitsSql + "'";
                sRet = CheckCommitCompletion("Units", "Name", sWhere, out bOK);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewUnitsHasBeenAddedSuccessfullyErr + sRet;
                    goto Finished;
                }
                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.AddNewUnit, sUName));
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // Type plus name identifies the new row, because the loop above made that pair
                // unused before the insert.
                sSQLCommand = "SELECT UID FROM Units WHERE " + sWhere;
                oRequiredInfo = m_TheConfigObj.GetConfigInfo(Pw, sSQLCommand);
                if (oRequiredInfo == null)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveUIDForTheNewlyAddedUnits);
                    goto Finished;
                }
                // The unboxing cast succeeds only if the boxed value is exactly an int. Any other
                // type throws and is caught below.
                iUnitCol = (int)oRequiredInfo;
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        /// <summary>
        /// Inserts a UnitsTypes row, returns its ID in iUnitRow, then adds a first unit to it
        /// through AddUnits with factor 1, offset 0 and the base flag set. sUNameNew is trimmed and
        /// replaced by "New units" when empty, and it may come back with a numeric suffix from
        /// AddUnits. A null sUNameNew makes Trim throw, which is caught. If adding the unit fails,
        /// the type row inserted earlier is not removed here.
        /// </summary>
        public string AddUnitType(string sUnitTypeName, out int iUnitRow, ref string sUNameNew)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];
            
            iUnitRow = 0;

            try
            {
                string sTypeSql = EscapeSqlText(sUnitTypeName);

                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                // The three flag columns are written as -1. The type text fills the type column,
                // the name column and the three further name columns.
                sSQLCommand = "INSERT INTO UnitsTypes (UnitsType, Name,NameUserEntered,UnitsTypeUserEntered,UsedInAPlus,NameInHYSYS,NameInACM,NameInEDR)  VALUES ("
                    + "'" + sTypeSql + "', '" + sTypeSql + "',-1,-1,-1,'"+ sTypeSql + "','" + sTypeSql + "','" + sTypeSql + "')";

                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddNewPhysicalTypeToDBErr) + sRet;
                    goto Finished;
                }

                // The new type is found again by its UnitsType text, both for the commit check and
                // for the ID query.
                string sWhere = "UnitsType='" + sTypeSql + "'";
                bool bOK;
                sRet = CheckCommitCompletion("UnitsTypes", "UnitsType", sWhere, out bOK);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewPhysicalTypeHasBeenAddedSuccessfullyErr + sRet;
                    goto Finished;
                }
                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.AddNewPhysicalType, sUnitTypeName));
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                sSQLCommand = "SELECT ID FROM UnitsTypes WHERE " + sWhere;
                object oRequiredInfo = m_TheConfigObj.GetConfigInfo(Pw, sSQLCommand);
                if (oRequiredInfo == null)
			    {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveIDForTheNewlyAddedPhysicalType);
                    goto Finished;
			    }
                iUnitRow = (int)oRequiredInfo;

                //如果sUNameNew为空，默认使用"New units"作为名称
                sUNameNew = sUNameNew.Trim();
                if (sUNameNew.Length == 0)
                {
                    sUNameNew = "New units";
                }
                
                // idx receives the new unit's UID but is not passed back to the caller.
                int idx;
                sRet= AddUnits(iUnitRow, ref sUNameNew, out idx, /*dFactor*/1.0, /*dOffset*/0.0, /*bIsBase*/true);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddANewUnitsToTheNewlyAddedPhysicalType) + sRet;
                    goto Finished;
                }

            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 更新模型的运行顺序。<br />因为它基本上或类似，可以被更新模型复写，模型在顺序运行。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="iMID">模型标识符，将被插入新的运行顺序。</param>
        /// <param name="sModelName">将要插入的新运行顺序的模型名称。</param>
        /// <param name="iRunOrder">新的运行顺序。</param>
        /// <param name="isAdd">true，添加新的运行顺序；否则用新运行顺序更新现有的运行顺序。</param>
        public string UpdateModelRunOrderInSequence(int iMID, string sModelName, int iRunOrder, bool isAdd)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];

            try
            {
                string sWhere;
                object oRequiredInfo;
                bool bOK;

                int iNextID;
                // When adding, the next RunOrder value comes from GetNextID, and a negative result
                // is treated as an error. When updating, the caller's iRunOrder is written as
                // given.
                if (isAdd == true)
                {
                    iNextID = m_TheConfigObj.GetNextID("MODELS", "RunOrder");
                    if (iNextID < 0)
                    {
                        sRet = AOLLocalization.Properties.Resources.RunOrderCannotBeLessThan0;
                        goto Finished;
                    }
                }
                else
                {
                    iNextID = iRunOrder;
                }

                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("MODELS_RUNORDER");
                // Changes the run order of one model only. For example, iMID 5 and iNextID 8 give
                // "UPDATE Models SET RunOrder = 8 WHERE MID = 5".
                sSQLCommand = "UPDATE Models SET RunOrder = " + iNextID
                    + " WHERE MID = " + iMID;

                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);

                if (sRet.Length > 0)
                {
                    // The failure message depends on isAdd: an update that is not an add is
                    // reported as removing the model from the sequence.
                    if (isAdd)
                    {
                        sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddModelToSequence, sModelName) + sRet;
                    }
                    else
                    {
                        sRet = String.Format(AOLLocalization.Properties.Resources.FailedToRemoveModelFromSequence, sModelName) + sRet;
                    }
                    goto Finished;
                }

                // The check requires a row with this MID that holds the new RunOrder, so it
                // confirms the UPDATE took effect and not just that the model exists.
                sWhere = "MID="+ iMID + " AND RunOrder = " + iNextID;
                sRet = CheckCommitCompletion("MODELS", "RunOrder", sWhere, out bOK);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewTagHasBeenAddedSuccessfullyErr + sRet;
                    goto Finished;
                }
                if (bOK == false)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToConfirmTheAdditionOfNewTagToDB);
                    goto Finished;
                }
                sSQLCommand = "SELECT MID FROM MODELS WHERE " + sWhere;
                oRequiredInfo = m_TheConfigObj.GetConfigInfo(Pw, sSQLCommand);
                if (oRequiredInfo == null)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTheNewlyAddedTag);
                    goto Finished;
                }

                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                // This method writes no audit log entry. The result of SetInputChangedFlag becomes
                // the return value.
                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// 添加清除配置信息。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        public string AddACleanupSpec()
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];
            string sWhere = "";
            bool bOK;
            // The spec always uses folder "OnLine" and a file mask of one space. The method takes
            // no parameters.
            string sFolder = "OnLine";
            string sFileMask = " ";

            try
            {
                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("CleanupSpec_Added");
                sSQLCommand = "INSERT INTO CleanupSpecs (Folder, Files)  VALUES ("
                                        + String.Format("'{0}'", sFolder) + ","
                                        + String.Format("'{0}'", sFileMask) + ")";
                
                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddNewVariableToDBErr) + sRet;
                    goto Finished; 
                }
                
                // The CleanupSpec_Added stamp is set to 0.0 right after the insert, before the row
                // is confirmed.
                AOLSystemHelper.SetCfgTimeStampByIndex(nTimeStampIndexes[0], 0.0);

                // Both the commit check and the ID query match on the folder alone.
                sWhere = "Folder='" + sFolder + "'";
                sRet = CheckCommitCompletion("CleanupSpecs", "Folder", sWhere, out bOK);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewVariableHasBeenAddedSuccessfullyErr + sRet;
                    goto Finished;
                }
                if (bOK == false)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToConfirmTheAdditionOfNewVariableToDB);
                    goto Finished;
                }

                sSQLCommand = "SELECT ID FROM CleanupSpecs WHERE " + sWhere;
                object oRequiredInfo = m_TheConfigObj.GetConfigInfo(Pw, sSQLCommand);
			    if (oRequiredInfo == null)
			    {
				    sRet = AOLLocalization.Properties.Resources.FailedToRetrieveIDForNewlyAddedCleanUpSpecification;
                    goto Finished;
			    }
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        
        /// <summary>
        /// 添加新的位号。
        /// </summary>
        /// <returns> 错误信息。<br /> 若操作成功，返回空字符串；否则返回操作出错的错误信息。</returns>
        /// <param name="sName">位号名称。</param>
        /// <param name="iTID">新的位号标识符。</param>
        public string AddATag(string sName, out int iTID)
        {
            string sRet = "";
            string sSQLCommand;
            short[] nTimeStampIndexes = new short[1];
            double[] dTimeStamps = new double[1];

            iTID = 0;

            try
            {
                // The name is escaped once and reused in the INSERT and in the filters that find
                // the row again.
                string sNameSql = EscapeSqlText(sName);

                nTimeStampIndexes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Tag_Added");
                // Only TagName is supplied, so every other Tags column is left to the table.
                sSQLCommand = "INSERT INTO Tags (TagName)  VALUES ('" + sNameSql + "')";

                sRet = m_TheConfigObj.ExecuteCommand(Pw, sSQLCommand, true, ref nTimeStampIndexes, ref dTimeStamps);
                if (sRet.Length > 0)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToAddNewTagToDBErr) + sRet;
                    goto Finished;
                }

                string sWhere = "TagName='" + sNameSql + "'";
                bool bOK;
                sRet = CheckCommitCompletion("Tags", "TagName", sWhere, out bOK);
                if (sRet.Length > 0)
                {
                    sRet = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewTagHasBeenAddedSuccessfullyErr + sRet;
                    goto Finished;
                }
                if (bOK == false)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToConfirmTheAdditionOfNewTagToDB);
                    goto Finished;
                }

                sSQLCommand = "SELECT TID FROM Tags WHERE " + sWhere;
                object oRequiredInfo = m_TheConfigObj.GetConfigInfo(Pw, sSQLCommand);
                if (oRequiredInfo == null)
                {
                    sRet = String.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTheNewlyAddedTag);
                    goto Finished;
                }
                // iTID is assigned before the reload below, so the caller gets the new ID even if
                // a later step returns an error.
                iTID = (int)oRequiredInfo;

                //刷新 randomid 后，凡是和位号 id 有关的数据都需要重新读取。
                sRet = GetTagList(false);
                // A failed reload skips the change stamp, the input flag and the log entry,
                // although the tag row already exists.
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
                sRet = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sRet.Length > 0)
                {
                    goto Finished;
                }

                sRet = AOLUtils.AppContentBase.SetInputChangedFlag();
                if (sRet != "")
                {
                    goto Finished;
                }

                // sSQLCommand now holds the TID query, so the log entry is the localized message
                // followed by that SELECT text.
                sRet = LogChange(String.Format(AOLLocalization.Properties.Resources.AddATag, sName) +" "+ sSQLCommand);
                if (sRet.Length > 0)
                {
                    goto Finished;
                }
            }
            catch (Exception e)
            {
                sRet = e.Message + "\r\n" + e.StackTrace;
            }

        Finished:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal: null becomes "", and each single quote is
        /// doubled, e.g. it's becomes it''s. No other character is changed.
        /// </summary>
        private static string EscapeSqlText(string sText)
        {
            return (sText ?? "").Replace("'", "''");
        }
    }
}
