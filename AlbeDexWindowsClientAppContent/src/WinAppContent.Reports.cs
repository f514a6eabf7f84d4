/*
 * Builds four tab-separated text reports over the loaded project: output tags by device, the tag
 * links of selected X variables, tag parameter case links, and the variables of one model that
 * have no source tag. Each method fills the same set of out values for the caller: form and frame
 * captions, the report text (a header row, then data rows, joined by CRLF), a record-count status
 * line, a tab-separated column width list and a fixed column count of 2. Data comes from the tag,
 * variable, signal and model groups of TheProjInfo; the unlinked-variable report also asks
 * m_TheConfigObj for the model's variable list. Each method returns an empty string on success;
 * otherwise it returns the error text followed by the routine's name. ReportOutputTags marks
 * Var.Updated flags as temporary state and clears them again before it returns.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using AOLUtils;
using System.Reflection;
using AOLLocalization.Properties;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        /// <summary>
        /// For each TID in the semicolon-separated sTIDs whose tag's CIMIO device matches
        /// sCIMIODeviceFilter, emits one row per output role that tag plays. Roles are average or
        /// steady-state tag type, each Var field that points at this TID, and an output signal for
        /// type 7 tags. A single tag can therefore produce several rows, one per role. Rows are
        /// numbered by position, so the numbering runs 1..n across the report rather than one
        /// number per tag.
        /// </summary>
        public string ReportOutputTags(string sCIMIODeviceFilter, string sTIDs, string sVIDs,
            out string sFormCaption, out string sFrameCaption, out string sFileContent, out string sStatusText,
                out string sColWidth, out short nFixedCol)
        {
            // strRet carries the error state for the whole method: any helper that returns a
            // non-empty string stops the work with a jump to PreReturn, and the same non-empty
            // text becomes the return value.
            string strRet = "";            

            // Both collections are declared outside the try so the cleanup after PreReturn can
            // reach them, whatever point the method fails at.
            Dictionary<string, string> dicSignalTIDName = null;
            List<string> lstReport = null;

            sFormCaption = Resources.AllOutputTagsReport;
            sFrameCaption = Resources.AllOutputTagsReport;
            sStatusText = "";
            sFileContent = "";
            // One width per report column (Number, TagName, CIMIODevice, OutputType). If a column
            // is added to sFields, a width must be added here too so the two stay the same length.
            sColWidth = "40\t200\t100\t267";
            nFixedCol = 2;

            try
            {
                // The dictionary maps a TID string to a key of dicSigTIDs, as the lookups at the
                // signal step below show; it is only consulted for tags of type 7.
                strRet = TheProjInfo.theSigTIDsGroup.GetSignalTIDNameDictionary(out dicSignalTIDName);

                if (strRet.Length > 0)
                    goto PreReturn;

                // Even when the helper reports no error, a null dictionary is treated as a
                // failure, because the signal step below calls ContainsKey on it.
                if (dicSignalTIDName == null)
                {
                    strRet = string.Format(Resources.FailedToCreateNewCollection) + " dicSignalTIDName.";
                    goto PreReturn;
                }

                lstReport = new List<string>();
                // sFields is one row buffer reused for every row. string.Join copies its current
                // contents into a new string, so overwriting the slots later does not change rows
                // already added.
                string[] sFields = new string[4];
                
                sFields[0] = Resources.Number;
                sFields[1] = Resources.TagName;
                sFields[2] = Resources.CIMIODevice;
                sFields[3] = Resources.OutputType;
                
                // The header row sits at index 0 of lstReport. Because of this, lstReport.Count
                // read before an Add equals the new row's 1-based number, and the record count
                // shown in the status line is Count minus 1.
                lstReport.Add(string.Join("\t", sFields));
                
                Tag theTag = null;
                SigTIDs theSigTIDs = null;
                short nTagType;
                string scTIDTagNameString;
                int nTID;

                // Turns the device filter into a regular expression pattern; it is matched with
                // IgnoreCase, so device names are compared without regard to case.
                strRet = StringUtils.FilterToPattern(sCIMIODeviceFilter, out scTIDTagNameString);
                if (strRet.Length > 0)
                    goto PreReturn;

                // With an empty sTIDs, no row is added and the report holds only the header, with
                // a status count of 0.
                if (sTIDs.Length > 0)
                {
                    // Each element must be a key of dicTag and must parse as an int. An element
                    // that fails either test throws, and the exception is caught below as the
                    // method's error.
                    string[] sTIDArray = sTIDs.Split(AOLConstants.CharArraySemicolon);
                    string sSignalTIDKey;
                    
                    // Clears Updated on every Var before the marking pass, so marks left from any
                    // earlier use of the flags do not count here.
                    TheProjInfo.theVarGroup.InitUpdateFlag();

                    // The marking pass sets Updated on each Var that links at least one of the
                    // twelve output fields to a tag (a value above 0). The per-tag loop below then
                    // only looks at marked vars, and it checks the same twelve fields.
                    foreach (Var TheVar in TheProjInfo.theVarGroup.dicVar.Values)
                    {
                        // The else-if chain stops at the first linked field, because a single link
                        // is enough to mark the Var.
                        if (TheVar.TargetTag.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.RTOResultsValue.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.FullCaseOutTag.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.ShadowPrice.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.ActiveConstraint.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.RTOResultsMove.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.ImplementFlag.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.ImplementMove.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.ImplementTarget.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.CtrlLastUpdateTime1.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.CtrlLastUpdateTime2.GetIntValue() > 0)
                            TheVar.Updated = true;
                        else if (TheVar.DMCPUpdateFlag.GetIntValue() > 0)
                            TheVar.Updated = true;
                    }

                    for (int i = 0; i < sTIDArray.Length; i++)
                    {
                        // The dictionary indexer is used directly, so a TID with no tag throws
                        // instead of being skipped.
                        theTag = TheProjInfo.theTagGroup.dicTag[sTIDArray[i]];

                        // Tags whose device does not match the filter pattern add no row of any
                        // kind, including signal rows.
                        if (Regex.IsMatch(theTag.CIMIODevice.GetStringValue(), scTIDTagNameString, RegexOptions.IgnoreCase))
                        {
                            // The TID is parsed to an int so it can be compared with the Var link
                            // fields, which are read through GetIntValue.
                            nTID = int.Parse(sTIDArray[i]);
                            nTagType = theTag.TagType.GetShortValue();

                            if (nTagType == 5)  // AverageOutput
                            {
                                // Rows for tag types 5 and 6 are added before the Var link rows,
                                // so for one tag the type row comes first in the report.
                                sFields[0] = lstReport.Count.ToString();
                                sFields[1] = theTag.TagName.GetStringValue();
                                sFields[2] = theTag.CIMIODevice.GetStringValue();
                                sFields[3] = Resources.AverageOutput;
                                
                                lstReport.Add(string.Join("\t", sFields));
                            }

                            if (nTagType == 6)  // SteadyStateOutput
                            {
                                sFields[0] = lstReport.Count.ToString();
                                sFields[1] = theTag.TagName.GetStringValue();
                                sFields[2] = theTag.CIMIODevice.GetStringValue();
                                sFields[3] = Resources.SteadyStateOutput;
                                
                                lstReport.Add(string.Join("\t", sFields));
                            }

                            // This loop scans every marked Var once per matching TID, so its cost
                            // is the number of TIDs times the number of marked vars. One Var can
                            // add several rows for the same tag if more than one of its fields
                            // point at it, and several vars can all point at the same tag.
                            foreach (Var TheVar in TheProjInfo.theVarGroup.dicVar.Values)
                            {
                                if (TheVar.Updated)
                                {
                                    // Slots 1 and 2 are set for each marked Var, before any field
                                    // checks. Every row added in this block then shows the current
                                    // tag, while slots 0 and 3 are set only when a field matches.
                                    sFields[1] = theTag.TagName.GetStringValue();
                                    sFields[2] = theTag.CIMIODevice.GetStringValue();
                                    
                                    if (TheVar.TargetTag.GetIntValue() == nTID)
                                    {
                                        // Count is read before Add, so the new row's number equals
                                        // its index in lstReport. For example, with the header and
                                        // three rows already present, this row is numbered 4.
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.XVariableParameterOutput;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.RTOResultsValue.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.XVariableOptimzationTarget;;
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.FullCaseOutTag.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.XVariableFullOptimzationOutput;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.ShadowPrice.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.XVariableShadowPriceOutput;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.ActiveConstraint.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.XVariableActiveConstraintOutput;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.RTOResultsMove.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.AOLCalculatedMove;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.ImplementFlag.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.ImplementationMoveFlag;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.ImplementMove.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.ImplementationMoveValue;
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.ImplementTarget.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.ImplementationTargetValue;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.CtrlLastUpdateTime1.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.LoopUpdateTimeStamp1;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    if (TheVar.CtrlLastUpdateTime2.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.LoopUpdateTimeStamp2;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }

                                    // The twelve checks here match the twelve fields of the
                                    // marking pass. A field checked here but not in that pass
                                    // would never be reached for a Var that links only that field.
                                    if (TheVar.DMCPUpdateFlag.GetIntValue() == nTID)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[3] = Resources.DMCplusExternalTargetFlag;
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }
                                }
                            }

                            // Signal rows apply only to tags of type 7 that have an entry in
                            // dicSignalTIDName. The ContainsKey check avoids a throw for type 7
                            // tags that have no signal entry, and an empty key is skipped.
                            if (nTagType == 7 && dicSignalTIDName.ContainsKey(sTIDArray[i]))
                            {
                                sSignalTIDKey = dicSignalTIDName[sTIDArray[i]];
                                if (sSignalTIDKey.Length > 0)
                                {
                                    // The dicSigTIDs indexer throws if the key is missing; the
                                    // catch below turns that into the method's error.
                                    theSigTIDs = TheProjInfo.theSigTIDsGroup.dicSigTIDs[sSignalTIDKey];
                                    if (theSigTIDs.IsOutput)
                                    {
                                        sFields[0] = lstReport.Count.ToString();
                                        sFields[1] = theTag.TagName.GetStringValue();
                                        sFields[2] = theTag.CIMIODevice.GetStringValue();
                                        // The output type text for a signal is built from a fixed
                                        // "SIGNAL - " prefix plus the signal's own description,
                                        // not from a resource string.
                                        sFields[3] = "SIGNAL - " + theSigTIDs.Description.GetStringValue();
                                        
                                        lstReport.Add(string.Join("\t", sFields));
                                    }
                                }
                            }
                        }
                    }
                }

                // Rows are joined with CRLF and no trailing line break. If an exception occurs
                // before this line, sFileContent stays "".
                sFileContent = string.Join("\r\n", lstReport);

                // The header row is excluded from the count: a report of one header and three rows
                // shows 3.
                sStatusText = string.Format(Resources.OfRecords, (lstReport.Count - 1).ToString());

            }
            catch (Exception ex)
            {
                // On an exception the message and stack trace become the return value, and
                // sFileContent and sStatusText keep any value they had already been given.
                strRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            // PreReturn is reached from every path: an early goto, normal completion or the catch.
            // The Updated flags are reset here so that the marks made above are not left set on
            // the shared Var objects after return.
            PreReturn:

            TheProjInfo.theVarGroup.InitUpdateFlag();
            ArrayUtils.NullAStringStringDictionary(ref dicSignalTIDName);
            ArrayUtils.NullAStringList(ref lstReport);
            // The suffix names the class and the method signature as MethodBase.ToString gives it,
            // so a caller can tell which report failed.
            if (strRet.Length > 0)
                strRet = strRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name +
                    "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            return strRet;
        }

        /// <summary>
        /// Builds one row per Var in the semicolon-separated sVIDs that has at least one positive
        /// tag link. The row shows the Var's name, the tag name for each of its 29 link fields, and
        /// the name of its model.
        /// </summary>
        public string ReportXTLinks(string sTIDs, string sVIDs,
            out string sFormCaption, out string sFrameCaption, out string sFileContent, out string sStatusText,
                out string sColWidth, out short nFixedCol)
        {
            string strRet = "";

            Dictionary<string, string> dicSignalTIDName = null;
            List<string> lstReport = null;

            sFormCaption = Resources.XVariableTagLinks;
            sFrameCaption = Resources.XVariableTagLinks;
            sStatusText = "";
            sFileContent = "";
            // One width per column: 40 for Number, 300 for Name, 67 for the final ModelName, and
            // 133 for each tag column in between. Adding a column means adding a width here in the
            // same position.
            sColWidth = "40\t300\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t133\t67";
            nFixedCol = 2;

            try
            {
                // These constants give each column's index. They are used both for the header and
                // for every data row, so the column order is set in one place. ModelName (31) is
                // the last index, which is why sFields has 32 slots.
                const short Number = 0;
                const short Name = 1;
                const short SourceTag = 2;
                const short AlternateSourceTag = 3;
                const short RTOResultsValue = 4;
                const short RTOResultsMove = 5;
                const short SetPoint = 6;
                const short DMCLow = 7;
                const short DMCHigh = 8;
                const short UpperBound1 = 9;
                const short UpperBound2 = 10;
                const short StepBound = 11;
                const short LowerBound1 = 12;
                const short LowerBound2 = 13;
                const short ActiveConstraint = 14;
                const short CtrlDV1 = 15;
                const short CtrlDV2 = 16;
                const short CtrlDV3 = 17;
                const short OptDV = 18;
                const short StartPosition = 19;
                const short DMCplusUpdateFlag = 20;
                const short RampFlag = 21;
                const short RampMove = 22;
                const short RampTarget = 23;
                const short CtrlLastRunTime1 = 24;
                const short CtrlLastRunTime2 = 25;
                const short CtrlLastUpdateTime1 = 26;
                const short CtrlLastUpdateTime2 = 27;
                const short FullCaseOutput = 28;
                const short ParamCaseOutput = 29;
                const short ShadowPrice = 30;
                const short ModelName = 31;

                lstReport = new List<string>();
                string[] sFields = new string[32];
                sFields[Number] = Resources.Number;
                sFields[Name] = Resources.Name;
                sFields[SourceTag] = Resources.SourceTag;
                sFields[AlternateSourceTag] = Resources.AlternateSourceTag;
                sFields[RTOResultsValue] = Resources.RTOResultsValue;
                sFields[RTOResultsMove] = Resources.RTOResultsMove;
                sFields[SetPoint] = Resources.SetPoint;
                sFields[DMCLow] = Resources.DMCLow;
                sFields[DMCHigh] = Resources.DMCHigh;
                sFields[UpperBound1] = Resources.UpperBound1;
                sFields[UpperBound2] = Resources.UpperBound2;
                sFields[StepBound] = Resources.StepBound;
                sFields[LowerBound1] = Resources.LowerBound1;
                sFields[LowerBound2] = Resources.LowerBound2;
                sFields[ActiveConstraint] = Resources.ActiveConstraint;
                sFields[CtrlDV1] = Resources.CtrlDV1;
                sFields[CtrlDV2] = Resources.CtrlDV2;
                sFields[CtrlDV3] = Resources.CtrlDV3;
                sFields[OptDV] = Resources.OptDV;
                sFields[StartPosition] = Resources.StartPosition;
                sFields[DMCplusUpdateFlag] = Resources.DMCplusUpdateFlag;
                sFields[RampFlag] = Resources.RampFlag;
                sFields[RampMove] = Resources.RampMove;
                sFields[RampTarget] = Resources.RampTarget;
                sFields[CtrlLastRunTime1] = Resources.CtrlLastRunTime1;
                sFields[CtrlLastRunTime2] = Resources.CtrlLastRunTime2;
                sFields[CtrlLastUpdateTime1] = Resources.CtrlLastUpdateTime1;
                sFields[CtrlLastUpdateTime2] = Resources.CtrlLastUpdateTime2;
                sFields[FullCaseOutput] = Resources.FullCaseOutput;
                sFields[ParamCaseOutput] = Resources.ParamCaseOutput;
                sFields[ShadowPrice] = Resources.ShadowPrice;
                sFields[ModelName] = Resources.ModelName;

                lstReport.Add(string.Join("\t", sFields));

                if (sVIDs.Length > 0)
                {
                    // Each element must be a key of dicVar; a missing VID throws and is reported
                    // through the catch.
                    string[] sVIDArray = sVIDs.Split(AOLConstants.CharArraySemicolon);
                    int nTID;

                    for (int i = 0; i < sVIDArray.Length; i++)
                    {
                        Var varRef = TheProjInfo.theVarGroup.dicVar[sVIDArray[i]];

                        int nTempNum;
                        // Adds the 29 link fields of the Var together; only the total decides
                        // whether a row is written, and the values left in nTID are overwritten
                        // below. For example, a Var whose only link is SetPoint = 12 gives a total
                        // of 12 and gets a row, while a Var with every field 0 gives 0 and is
                        // skipped.
                        nTempNum = (nTID = varRef.SourceTag.GetIntValue()) +
                            (nTID = varRef.AltSourceTag.GetIntValue()) +
                            (nTID = varRef.RTOResultsValue.GetIntValue()) +
                            (nTID = varRef.RTOResultsMove.GetIntValue()) +
                            (nTID = varRef.SetPoint.GetIntValue()) +
                            (nTID = varRef.DMCLow.GetIntValue()) +
                            (nTID = varRef.DMCHigh.GetIntValue()) +
                            (nTID = varRef.BoundsUpper1Tag.GetIntValue()) +
                            (nTID = varRef.BoundsUpper2Tag.GetIntValue()) +
                            (nTID = varRef.Step_Renamed.GetIntValue()) +
                            (nTID = varRef.BoundsLower1Tag.GetIntValue()) +
                            (nTID = varRef.BoundsLower2Tag.GetIntValue()) +
                            (nTID = varRef.ActiveConstraint.GetIntValue()) +
                            (nTID = varRef.CtrlDV1.GetIntValue()) +
                            (nTID = varRef.CtrlDV2.GetIntValue()) +
                            (nTID = varRef.CtrlDV3.GetIntValue()) +
                            (nTID = varRef.OptDV.GetIntValue()) +
                            (nTID = varRef.StartPosition.GetIntValue()) +
                            (nTID = varRef.DMCPUpdateFlag.GetIntValue()) +
                            (nTID = varRef.ImplementFlag.GetIntValue()) +
                            (nTID = varRef.ImplementMove.GetIntValue()) +
                            (nTID = varRef.ImplementTarget.GetIntValue()) +
                            (nTID = varRef.CtrlLastRunTime1.GetIntValue()) +
                            (nTID = varRef.CtrlLastRunTime2.GetIntValue()) +
                            (nTID = varRef.CtrlLastUpdateTime1.GetIntValue()) +
                            (nTID = varRef.CtrlLastUpdateTime2.GetIntValue()) +
                            (nTID = varRef.FullCaseOutTag.GetIntValue()) +
                            (nTID = varRef.TargetTag.GetIntValue()) +
                            (nTID = varRef.ShadowPrice.GetIntValue());

                        if (nTempNum > 0)
                        {
                            sFields[Number] = lstReport.Count.ToString();
                            // The name is converted with FromADOReadyString, then RemoveVarPrefix
                            // edits it by ref inside the array slot itself, so the prefix-free
                            // name is what ends up in the Name column.
                            sFields[Name] = StringUtils.FromADOReadyString(varRef.Name.GetStringValue());
                            string sShortVarName = ""; ;
                            strRet = NameUtils.RemoveVarPrefix(ref sFields[Name], ref sShortVarName);
                            if (strRet.Length > 0)
                                goto PreReturn;

                            // Each link below follows the same rule: a TID above 0 is looked up in
                            // dicTag by its string form and its tag name shown; 0 or less gives an
                            // empty cell. The else branch is needed because sFields is reused, and
                            // without it the cell would keep the previous Var's tag name.
                            nTID = varRef.SourceTag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[SourceTag] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[SourceTag] = "";

                            nTID = varRef.AltSourceTag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[AlternateSourceTag] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[AlternateSourceTag] = "";

                            nTID = varRef.RTOResultsValue.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[RTOResultsValue] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[RTOResultsValue] = "";

                            nTID = varRef.RTOResultsMove.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[RTOResultsMove] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[RTOResultsMove] = "";

                            nTID = varRef.SetPoint.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[SetPoint] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[SetPoint] = "";

                            nTID = varRef.DMCLow.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[DMCLow] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[DMCLow] = "";

                            nTID = varRef.DMCHigh.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[DMCHigh] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[DMCHigh] = "";

                            nTID = varRef.BoundsUpper1Tag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[UpperBound1] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[UpperBound1] = "";

                            nTID = varRef.BoundsUpper2Tag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[UpperBound2] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[UpperBound2] = "";

                            // The StepBound column is filled from the Var's Step_Renamed field.
                            nTID = varRef.Step_Renamed.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[StepBound] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[StepBound] = "";
                            nTID = varRef.BoundsLower1Tag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[LowerBound1] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[LowerBound1] = "";

                            nTID = varRef.BoundsLower2Tag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[LowerBound2] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[LowerBound2] = "";

                            nTID = varRef.ActiveConstraint.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[ActiveConstraint] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[ActiveConstraint] = "";

                            nTID = varRef.CtrlDV1.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlDV1] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlDV1] = "";

                            nTID = varRef.CtrlDV2.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlDV2] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlDV2] = "";

                            nTID = varRef.CtrlDV3.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlDV3] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlDV3] = "";

                            nTID = varRef.OptDV.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[OptDV] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[OptDV] = "";

                            nTID = varRef.StartPosition.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[StartPosition] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[StartPosition] = "";
                            // The DMCplusUpdateFlag column is filled from DMCPUpdateFlag.
                            nTID = varRef.DMCPUpdateFlag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[DMCplusUpdateFlag] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[DMCplusUpdateFlag] = "";

                            // The three Ramp columns are filled from the Implement fields:
                            // RampFlag from ImplementFlag, RampMove from ImplementMove and
                            // RampTarget from ImplementTarget.
                            nTID = varRef.ImplementFlag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[RampFlag] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[RampFlag] = "";
                            nTID = varRef.ImplementMove.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[RampMove] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[RampMove] = "";
                            nTID = varRef.ImplementTarget.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[RampTarget] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[RampTarget] = "";
                            nTID = varRef.CtrlLastRunTime1.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlLastRunTime1] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlLastRunTime1] = "";

                            nTID = varRef.CtrlLastRunTime2.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlLastRunTime2] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlLastRunTime2] = "";

                            nTID = varRef.CtrlLastUpdateTime1.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlLastUpdateTime1] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlLastUpdateTime1] = "";

                            nTID = varRef.CtrlLastUpdateTime2.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[CtrlLastUpdateTime2] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[CtrlLastUpdateTime2] = "";

                            nTID = varRef.FullCaseOutTag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[FullCaseOutput] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[FullCaseOutput] = "";

                            // The ParamCaseOutput column is filled from TargetTag.
                            nTID = varRef.TargetTag.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[ParamCaseOutput] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[ParamCaseOutput] = "";
                            nTID = varRef.ShadowPrice.GetIntValue();
                            if (nTID > 0)
                            {
                                sFields[ShadowPrice] = TheProjInfo.theTagGroup.dicTag[nTID.ToString()].TagName.GetStringValue();
                            }
                            else
                                sFields[ShadowPrice] = "";
                            // The model is looked up by the Var's MIDB value converted to a
                            // string. A Var whose model is not in dicModel throws, and the whole
                            // report fails rather than skipping that row.
                            Model MyMod = TheProjInfo.theModelGroup.dicModel[(varRef.MIDB.ToString())];
                            sFields[ModelName] = MyMod.ModelName.GetStringValue();

                            lstReport.Add(string.Join("\t", sFields));
                        }
                    }
                }

                // As in the other reports, rows are joined with CRLF and the header is left out of
                // the record count.
                sFileContent = string.Join("\r\n", lstReport);

                sStatusText = string.Format(Resources.OfRecords, (lstReport.Count - 1).ToString());

            }
            catch (Exception ex)
            {
                strRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Shared cleanup for the success, goto and exception paths, followed by the same
            // routine-name suffix on errors.
            PreReturn:

            ArrayUtils.NullAStringStringDictionary(ref dicSignalTIDName);
            ArrayUtils.NullAStringList(ref lstReport);
            if (strRet.Length > 0)
                strRet = strRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name +
                    "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            return strRet;
        }

        /// <summary>
        /// Lists each tag that matches the device filter and has a non-empty ParameterName. For
        /// each, it shows how the tag takes part in case 1 and case 2 (In, Out or In/Out) and
        /// whether it is an output after the full case.
        /// </summary>
        public string ReportTagParamLinks(string sCIMIODeviceFilter, string sTIDs, string sVIDs,
            out string sFormCaption, out string sFrameCaption, out string sFileContent, out string sStatusText,
                out string sColWidth, out short nFixedCol)
        {
            string strRet = "";            
            List<string> lstReport = null;

            sFormCaption = Resources.TagParameterLinkReport;
            sFrameCaption = Resources.TagParameterLinkReport;
            sStatusText = "";
            sFileContent = "";
            sColWidth = "40\t167\t133\t80\t80\t80";
            nFixedCol = 2;

            try
            {
                lstReport = new List<string>();
                // Six slots, matching the six widths in sColWidth. Each data row rewrites all six
                // slots, so no value is carried over from the row before.
                string[] sFields = new string[6];
                sFields[0] = Resources.Number;
                sFields[1] = Resources.TagName;
                sFields[2] = Resources.Parameter;
                sFields[3] = Resources.Case1;
                sFields[4] = Resources.Case2;
                sFields[5] = Resources.Fullcase;
                
                lstReport.Add(string.Join("\t", sFields));

                Tag theTag;

                string scTIDTagNameString;
                strRet = StringUtils.FilterToPattern(sCIMIODeviceFilter, out scTIDTagNameString);
                if (strRet.Length > 0)
                    goto PreReturn;

                if (sTIDs.Length > 0)
                {
                    // Each element must be a key of dicTag; a TID with no tag throws and ends the
                    // report through the catch.
                    string[] sTIDArray = sTIDs.Split(AOLConstants.CharArraySemicolon);

                    for (int i = 0; i < sTIDArray.Length; i++)
                    {
                        theTag = TheProjInfo.theTagGroup.dicTag[sTIDArray[i]];

                        // Two nested conditions decide whether a row is written: the device must
                        // match the filter pattern, and the tag must have a parameter name. A tag
                        // that fails either one is skipped silently.
                        if (Regex.IsMatch(theTag.CIMIODevice.GetStringValue(), scTIDTagNameString, RegexOptions.IgnoreCase))
                            if (theTag.ParameterName.GetStringValue().Length > 0)
                            {
                                sFields[0] = lstReport.Count.ToString();
                                sFields[1] = theTag.TagName.GetStringValue();
                                sFields[2] = theTag.ParameterName.GetStringValue();
                                // Case text comes from two flags. Both set gives "In/Out", only
                                // the input flag gives "In", only the output flag gives "Out", and
                                // neither gives an empty cell. For example, InputBeforeCase1 false
                                // and OutputAfterCase1 true gives "Out".
                                if (theTag.InputBeforeCase1.GetBoolValue() && theTag.OutputAfterCase1.GetBoolValue())
                                    sFields[3] = "In/Out";
                                else
                                    if (theTag.InputBeforeCase1.GetBoolValue())
                                    sFields[3] = "In";
                                else
                                        if (theTag.OutputAfterCase1.GetBoolValue())
                                    sFields[3] = "Out";
                                else
                                    sFields[3] = "";
                                // Case 2 uses the same four-way rule as case 1, with its own pair
                                // of flags.
                                if (theTag.InputBeforeCase2.GetBoolValue() && theTag.OutputAfterCase2.GetBoolValue())
                                    sFields[4] = "In/Out";
                                else
                                        if (theTag.InputBeforeCase2.GetBoolValue())
                                    sFields[4] = "In";
                                else
                                            if (theTag.OutputAfterCase2.GetBoolValue())
                                    sFields[4] = "Out";
                                else
                                                    sFields[4] = "";
                                // The full case has only an output flag, so this cell is either
                                // "Out" or empty.
                                if (theTag.OutputAfterFullCase.GetBoolValue())
                                    sFields[5] = "Out";
                                else
                                    sFields[5] = "";
                                lstReport.Add(string.Join("\t", sFields));
                            }
                    }
                }

                // The header is at index 0, so row numbers start at 1 and the status count is
                // Count minus 1.
                sFileContent = string.Join("\r\n", lstReport);

                sStatusText = string.Format(Resources.OfRecords, (lstReport.Count - 1).ToString());
            }
            catch (Exception ex)
            {
                strRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            PreReturn:            
            ArrayUtils.NullAStringList(ref lstReport);
            if (strRet.Length > 0)
                strRet = strRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name +
                    "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            return strRet;
        }

        /// <summary>
        /// Lists the variables of model iMID, filtered by sVarNameFilter, that are known to the
        /// project but have no positive SourceTag link. The variable list comes from the
        /// configuration object, and the link data comes from theVarGroup.
        /// </summary>
        public string ReportUnlinkedVars(int iMID, string sVarNameFilter,
            out string sFormCaption, out string sFrameCaption, out string sFileContent, out string sStatusText,
                out string sColWidth, out short nFixedCol)
        {
            string strRet = "";
            List<string> lstReport = null;
            // The filter text is placed into both captions, so the window shows which filter
            // produced the list.
            sFormCaption = string.Format(Resources.ModelVariablesWithoutSourceTagLinkFilter, sVarNameFilter);
            sFrameCaption = string.Format(Resources.ModelVariablesWithoutSourceTagLinkFilter, sVarNameFilter);
            sStatusText = "";
            sFileContent = "";
            sColWidth = "40\t400\t100";
            nFixedCol = 2;
            
            try
            {
                string strModelName;
                // The model name is fetched before the list is built. If iMID is not known, the
                // method returns that error with sFileContent still empty.
                strRet = TheProjInfo.theModelGroup.GetModelNameByMID(iMID.ToString(),out strModelName);
                if (strRet.Length > 0)
                    goto PreReturn;

                lstReport = new List<string>();
                string[] sFields = new string[3];
                sFields[0] = Resources.Number;
                sFields[1] = Resources.Name;
                sFields[2] = Resources.ModelName;

                lstReport.Add(string.Join("\t", sFields));

                string strBuffer;

                // The returned buffer is text. The first line is a semicolon-separated header, and
                // each later line is one variable record with fields in the same order.
                strRet = m_TheConfigObj.GetModelVariableList(Pw, iMID, "", sVarNameFilter, AOLSpecEnum.AOLSunitVarAny, (int)AOLVeriableTypeEnum.AOLVTandXVar, m_ClientFolder, out strBuffer);
                if (strRet.Length > 0)
                    goto PreReturn;

                string strVarList = strBuffer;

                if (strVarList.Length > 0)
                {
                    string[] ss = strVarList.Split(AOLConstants.CharArrayNewLine);
                    string sName;
                    string sVID;
                    int position = -1;
                    string[] neededString;

                    // The name column is the first header field whose text contains "Name"; since
                    // "LongName" also contains "Name", whichever of the two comes first wins. For
                    // example, the header "VID;LongName;Name" gives position 1.
                    string[] namearray = ss[0].Split(AOLConstants.CharArraySemicolon);

                    if (namearray.Length > 0)
                    {
                        for (int fieldNum = 0; fieldNum < namearray.Length; fieldNum++)
                        {
                            if ((namearray[fieldNum].Contains("LongName")) || (namearray[fieldNum].Contains("Name")))
                            {
                                position = fieldNum;
                                break;
                            }
                        }
                    }

                    for (int i = 1; i < ss.Length; i++)
                    {
                        if (ss[i].Trim().Length > 0)
                        {
                            neededString = ss[i].Split(AOLConstants.CharArraySemicolon);
                            // If no header field contains "Name", position stays -1 and field 0 of
                            // each record is used as the name.
                            if (position != -1)
                            {
                                // A record with fewer fields than position + 1 makes this index
                                // throw, and the catch turns that into the method's error.
                                sName = neededString[position];
                            }
                            else
                            {
                                sName = neededString[0];
                            }

                            // The name is stripped of double quotes before it is used in any
                            // lookup or shown in the report.
                            StringUtils.RemoveDoubleQuoteForAString(ref sName);

                            // The lookup key is the full name built from iMID and the upper-cased
                            // name. Variables the project does not know under that key are left
                            // out of the report, even if they have no link.
                            if (TheProjInfo.theVarGroup.dicVarByName.ContainsKey(Var.GetVarFullName(iMID, sName.ToUpper())))
                            {
                                sVID = TheProjInfo.theVarGroup.GetVIDByName(sName, iMID);
                                // A row is written when the VID is empty, equals "0", or names a
                                // Var whose SourceTag is 0 or less. The || short-circuits, so
                                // dicVar is only indexed when the VID is neither empty nor "0".
                                if (sVID.Length <= 0 || sVID.Equals("0", StringComparison.InvariantCultureIgnoreCase)
                                    || TheProjInfo.theVarGroup.dicVar[sVID].SourceTag.GetIntValue() <= 0)
                                {
                                    sFields[0] = lstReport.Count.ToString();
                                    sFields[1] = sName;
                                    // The model column holds the same name on every row, since all
                                    // rows come from the one model iMID.
                                    sFields[2] = strModelName;
                                    
                                    lstReport.Add(string.Join("\t", sFields));
                                }
                            }
                        }
                    }
                }

                sFileContent = string.Join("\r\n", lstReport);

                // This report formats its count with NumberOfRecords instead of the OfRecords
                // string used by the other three, again with the header row excluded.
                sStatusText = string.Format(Resources.NumberOfRecords, (lstReport.Count - 1).ToString());
            }
            catch (Exception ex)
            {
                strRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Shared cleanup for every path, followed by the routine-name suffix when strRet holds
            // an error.
            PreReturn:
            ArrayUtils.NullAStringList(ref lstReport);
            if (strRet.Length > 0)
                strRet = strRet + "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name +
                    "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            return strRet;
        }
    }
}
