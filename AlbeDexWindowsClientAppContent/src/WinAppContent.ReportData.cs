/*
 * Builds the unlinked-tags report and refreshes the locally cached tag, model, variable,
 * signal-set and section data that database reports read. ReportUnlinkedTags collects the link
 * strings of four project groups, walks the supplied tag IDs, and keeps as report rows only tags
 * that have no parameter name and appear in none of those strings. UpdateCacheForDBReport chooses,
 * per report type, which change-tracking keys and timestamp arrays to load, asks the configuration
 * object for the data tables, applies each returned table to the matching group in TheProjInfo and
 * then stores the new timestamps. Both methods return an empty string on success or an error text
 * ending with the routine name, and both route every early exit through one label that releases
 * working data.
 */
using System;
using System.Collections.Generic;
using AOLUtils;
using System.Reflection;
using BelneLia.AspenCxs.Common;
using BelneLia.AspenCxs.Common.Unit;
using BelneLia.AlbeDex.RemotingHelper;
using System.Data;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent
            , AOLUtils.IWinAppContent

    {
        /// <summary>
        /// Generate a report for unlinked tags and save the report into sFileContent and sStatusText. 
        /// </summary>
        /// <param name="sTIDs">A string of concatenated tag IDs.  A tag ID is the index to the tag in the tag group.</param>
        /// <param name="sVIDs">A string of concatenated variable IDs.  A variable ID is the index to the variable in the variable group.</param>
        /// <param name="sFormCaption">The caption of the report</param>
        /// <param name="sFrameCaption">The name of the tab in the database explorer</param>
        /// <param name="sFileContent">The report</param>
        /// <param name="sStatusText">The summary of the report</param>
        /// <param name="sColWidth">The width of the columns in the list view</param>
        /// <param name="nFixedCol">The number of columns fixed in the list view</param>
        /// <returns>An error message string, empty string if no error.</returns>
        public string ReportUnlinkedTags(string sTIDs, string sVIDs,
            out string sFormCaption, out string sFrameCaption, out string sFileContent, out string sStatusText,
            out string sColWidth, out short nFixedCol)
        {
            // sErrMsg stays empty unless a step fails; every failure jumps to lblExit, so the
            // remaining steps are skipped and the routine suffix is appended exactly once.
            string sErrMsg = "";
            string[] saTID;
            List<string> lsLinesOut = null;
            Tag theTag;
            string sSigTagLinks;
            string sModelTagLinks;
            string sVarTagLinks;
            string sTagTagLinks;
            // saCols is one reusable buffer: the header and every row are written into it and then
            // joined; string.Join builds a new string each time, so overwriting the buffer for the
            // next row leaves lines already added unchanged.
            string[] saCols = null;

            sFormCaption = AOLLocalization.Properties.Resources.UnlinkedTags;
            sFrameCaption = AOLLocalization.Properties.Resources.UnlinkedTags;
            sStatusText = "";
            sFileContent = "";

            // Five tab-separated widths, one for each of the five columns built below (number, tag
            // name, device, time span, average period); nFixedCol = 2 covers the number and name
            // columns.
            sColWidth = "40\t267\t100\t80\t80";
            nFixedCol = 2;

            try
            {
                // All four link strings are fetched before any row is built, so each tag test
                // below is a plain substring search; if any group returns an error the report is
                // abandoned and sFileContent and sStatusText stay empty.
                sErrMsg = TheProjInfo.theSigTIDsGroup.AllTagLinks(out sSigTagLinks);
                if (sErrMsg.Length > 0) goto lblExit;


                sErrMsg = TheProjInfo.theModelGroup.AllTagLinks(out sModelTagLinks);
                if (sErrMsg.Length > 0) goto lblExit;

                sErrMsg = TheProjInfo.theVarGroup.AllTagLinks(out sVarTagLinks);
                if (sErrMsg.Length > 0) goto lblExit;

                sErrMsg = TheProjInfo.theTagGroup.AllTagLinks(out sTagTagLinks);
                if (sErrMsg.Length > 0) goto lblExit;

                // The header row is the first entry of lsLinesOut, which is why row numbering and
                // the record count below are both offset by one.
                lsLinesOut = new List<string>();
                saCols = new string[5];
                saCols[0] = AOLLocalization.Properties.Resources.Number;
                saCols[1] = AOLLocalization.Properties.Resources.TagName;
                saCols[2] = AOLLocalization.Properties.Resources.CIMIODevice;
                saCols[3] = AOLLocalization.Properties.Resources.SSDTimeSpan;
                saCols[4] = AOLLocalization.Properties.Resources.AveragePeriod;
                lsLinesOut.Add(string.Join("\t", saCols));
                // An empty sTIDs produces a report holding only the header row, and the status
                // then reads "# of records: 0".
                if (sTIDs.Length > 0)
                {
                    // sTIDs is split on semicolons and each piece is used as a key into dicTag; a
                    // key that is not present makes the dictionary indexer throw
                    // KeyNotFoundException, which the catch turns into the error text, dropping
                    // the rows built so far. A trailing semicolon yields an empty piece that is
                    // looked up like any other key.
                    saTID = sTIDs.Split(AOLConstants.CharArraySemicolon);
                    string sTagRef;
                    for (int i = 0; i < saTID.Length; i++)
                    {
                        theTag = TheProjInfo.theTagGroup.dicTag[saTID[i]];

                        // A tag with a non-empty parameter name counts as linked and is never
                        // listed, whatever the link strings contain.
                        if (theTag.ParameterName.GetStringValue().Length > 0) continue;

                        // Searching for the bracketed form keeps IDs from matching inside longer
                        // IDs: for tag "5" the search text is "[5]", so a link string containing
                        // only "[15]" does not count as a link to tag 5.
                        sTagRef = "[" + saTID[i] + "]";

                        // A tag is reported only if its bracketed ID appears in none of the four
                        // link strings; the first match skips it. The Length checks only shorten
                        // the work, since IndexOf of a non-empty value in an empty string already
                        // returns -1.
                        if (sSigTagLinks.Length > 0 && sSigTagLinks.IndexOf(sTagRef) >= 0) continue;

                        if (sModelTagLinks.Length > 0 && sModelTagLinks.IndexOf(sTagRef) >= 0) continue;

                        if (sVarTagLinks.Length > 0 && sVarTagLinks.IndexOf(sTagRef) >= 0) continue;

                        if (sTagTagLinks.Length > 0 && sTagTagLinks.IndexOf(sTagRef) >= 0) continue;

                        // The row number is the list size before the row is added: with the header
                        // at position 0 the first listed tag gets "1", the next "2", so numbers
                        // stay consecutive even when tags in between are skipped.
                        saCols[0] = lsLinesOut.Count.ToString();
                        saCols[1] = theTag.TagName.GetStringValue();
                        saCols[2] = theTag.CIMIODevice.GetStringValue();
                        // The time span and average period are read as integers and written in
                        // decimal; the other two columns are written as their string values.
                        saCols[3] = theTag.SSTimeSpan.GetIntValue().ToString();
                        saCols[4] = theTag.AveragePeriod.GetIntValue().ToString();
                        lsLinesOut.Add(string.Join("\t", saCols));
                    }
                }

                // Lines are joined with CRLF between them and no trailing line break, header
                // first.
                sFileContent = string.Join("\r\n", lsLinesOut);

                // One is subtracted so the header is not counted: a header plus 3 tag rows gives 4
                // lines and "# of records: 3".
                sStatusText = "# of records: " + (lsLinesOut.Count - 1).ToString();

            }
            catch (Exception exc)
            {
                // The exception message and stack trace replace any earlier text; the out report
                // strings keep the empty values set at the start when the exception comes before
                // they are built.
                sErrMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

        // Reached after normal completion, after the catch and by every goto; when a group error
        // exits early the list was never created, so lsLinesOut is still null when passed here.
        lblExit:
            ArrayUtils.NullAStringList(ref lsLinesOut);
            // The suffix is the reflected type name plus the method's signature text, added only
            // on error so that a successful return stays an empty string.
            if (sErrMsg.Length > 0)
                sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            return sErrMsg;
        }
        /// <summary>
        /// Update the cache before generating a data base report
        /// </summary>
        public string UpdateCacheForDBReport(short iRptType, out string sTIDs, out string sVIDs)
        {
            // For each handled iRptType the same pattern repeats: load change-tracking arrays
            // (index, timestamp, changed flag) for the needed kinds, read the current tag or
            // variable order, fetch tables with GetDBRptRSs, then for each table that came back
            // mark the changed entries, apply the table to its project group and store the new
            // timestamps.
            string sErrMsg = "";
            string[] saKey;
            // Three array triples are used: iMIDToIndex, pdTagTimestamp and pbTagChanged for tags;
            // iMIDIndex, pdVarTimestamp and pbVarChanged for variables; piMIDIndex,
            // pdMIDMIDTimestamp and pbMIDChanged1 for models. A triple a case does not load stays
            // null and is passed to GetDBRptRSs as null.
            short[] iMIDToIndex = null;
            short[] iMIDIndex = null;
            short[] piMIDIndex = null;
            short iSigSetIndex;
            short iSectionsIndex;
            // The table locals start as null because lblExit can be reached before GetDBRptRSs
            // assigns them, and the cleanup there tests each one for null before disposing it.
            DataTable dtTag = null;
            double[] pdTagTimestamp = null;
            bool[] pbTagChanged = null;
            short iTagOrder;
            DataTable dtVar = null;
            DataTable dtMID = null;
            bool bHasTagOrder = false;
            double[] pdVarTimestamp = null;
            bool[] pbVarChanged = null;
            short iVarOrder;
            bool bHasVarOrder = false;
            double[] pdMIDMIDTimestamp = null;
            bool[] pbMIDChanged1 = null;
            // Both single config timestamps start at -1.0; only cases 8 and 9 replace them with
            // stored values, so every other case passes -1.0 to GetDBRptRSs.
            double dSigSetTimestamp = -1.0;
            DataTable dtSigSet = null;
            double dSectionTimestamp = -1.0;
            DataTable dtSection = null;


            // sTIDs and sVIDs are returned even on error, holding whatever the chosen case
            // assigned before the failure, or empty if it assigned nothing.
            sTIDs = "";
            sVIDs = "";
            try
            {
                // Both order indexes are looked up once before the switch: most cases pass them to
                // GetOrder, GetDBRptRSs and the group setters, and cases 3 and 11 need only
                // iVarOrder.
                iTagOrder = AOLSystemHelper.GetOrderIndex("Tags", "TagName");
                iVarOrder = AOLSystemHelper.GetOrderIndex("Variables", "Name");

                // Handled values are 0, 1, 2, 3, 6, 7, 8, 9, 10, 11 and 12; any other value, such
                // as 4 or 5, falls to default and returns the localized unexpected-type message
                // with the routine suffix.
                switch (iRptType)
                {
                    case 0:
                        // The listed tag events and columns are the keys whose change timestamps
                        // decide which tags count as changed for this report.
                        saKey = new string[] { "Tag_Added", "Tag_Deleted",
                            "Tags_TagName", "Tags_SSOutputTag", "Tags_AverageTag", "Tags_TagType"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        // The GetOrder result is both returned as sTIDs and tested: bHasTagOrder
                        // is true only for a non-empty order and tells GetDBRptRSs whether an
                        // order exists.
                        sTIDs = TheProjInfo.theTagGroup.GetOrder(iTagOrder);
                        bHasTagOrder = (sTIDs.Length > 0);
                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;

                        // The variable key set comes from a helper rather than a literal list;
                        // cases 6 and 10 use the same helper, so all three track the same variable
                        // columns.
                        sErrMsg = AOLSystemHelper.GetKeyArrayForVarSourceTagLink(out saKey);
                        if (sErrMsg != "") goto lblExit;
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);

                        // GetDBRptRSs receives the arrays and timestamps for every kind; timestamp
                        // arrays and values passed by ref may be changed by it, and any out table
                        // may come back null, which the blocks below treat as nothing to apply.
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;

                        if (dtTag != null)
                        {

                            // SetChangedArray must run before the setter, because the setter reads
                            // pbTagChanged to decide which entries to update; the timestamps are
                            // stored only after the setter returns no error, since an error jumps
                            // past the storing call.
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            // The setter's out value replaces the sTIDs taken from GetOrder, so
                            // the caller receives the ID list produced after the table is applied;
                            // if no tag table comes back the GetOrder value is kept.
                            sErrMsg = TheProjInfo.theTagGroup.SetTagAvgSSD(
                                iTagOrder, 127, "*", pbTagChanged,
                                dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtMID != null)
                        {
                            // UpdateModelListAndTimestamps takes the index and timestamp arrays
                            // itself, so no separate timestamp-storing call follows, unlike the
                            // tag and variable blocks.
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            // The variable source-tag links are applied with the same pattern, and
                            // sVIDs is replaced by the setter's out value.
                            sErrMsg = TheProjInfo.theVarGroup.SetVarSourceTagLink(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;

                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }

                        break;
                    // Case 1 loads no tag arrays: bHasTagOrder stays false and the tag timestamp
                    // array is passed as null; a tag table, if returned, is not applied here and
                    // is only disposed at the exit.
                    case 1:
                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;


                        // These variable columns and events decide which variables count as
                        // changed for this report; the same mark, apply, store sequence follows
                        // with SetXPair.
                        saKey = new string[] { "Variable_Added", "Variable_Deleted",
                            "Variables_Name", "Variables_ParameterPair", "Variables_SecMeas",
                            "Variables_PairedTo", "Variables_AlternateTo",
                            "Variables_ManipulatedPair", "Variables_ControlledPair",
                            "Variables_VariableType", "Variables_MID"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;

                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            sErrMsg = TheProjInfo.theVarGroup.SetXPair(iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }

                        break;
                    case 2:
                        // Case 2 loads tag arrays with GetArraysForTagList instead of a key list
                        // and reads no tag order, so bHasTagOrder stays false and sTIDs is
                        // returned empty.
                        sErrMsg = AOLSystemHelper.GetArraysForTagList(out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;

                        saKey = new string[] { "Variable_Added", "Variable_Deleted",
                            "Variables_Name", "Variables_SourceTag", "Variables_AltSourceTag",
                            "Variables_TargetTag", "Variables_RTOResultsValue",
                            "Variables_VariableType", "Variables_MID"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;

                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            // UpdateTagList takes only the changed flags and the table and has no
                            // out ID list, which is why sTIDs is not updated in this case.
                            sErrMsg = TheProjInfo.theTagGroup.UpdateTagList(pbTagChanged, dtTag);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            // Variable I/O links are applied with SetVarIOLink, and sVIDs is
                            // replaced by its out value.
                            sErrMsg = TheProjInfo.theVarGroup.SetVarIOLink(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }

                        break;
                    case 3:
                        // Case 3 fetches no tables: GetVarGBounds, called on this instance,
                        // produces sVIDs from the variable order index, so the cleanup at the exit
                        // has nothing to dispose.
                        sErrMsg = GetVarGBounds(
                            iVarOrder, 0, "*", out sVIDs);
                        if (sErrMsg.Length > 0) goto lblExit;
                        break;
                    case 6:
                        // Case 6 follows case 0 step for step but tracks a different tag column
                        // set and applies tags with SetAvgSSDLimit.
                        saKey = new string[] { "Tag_Added", "Tag_Deleted",
                            "Tags_TagName", "Tags_Description",
                            "Tags_LowLimit", "Tags_UpperLimit",
                            "Tags_AveragePeriod", "Tags_SSTimeSpan", "Tags_TagType"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sTIDs = TheProjInfo.theTagGroup.GetOrder(iTagOrder);
                        bHasTagOrder = (sTIDs.Length > 0);

                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sErrMsg = AOLSystemHelper.GetKeyArrayForVarSourceTagLink(out saKey);
                        if (sErrMsg != "") goto lblExit;
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);

                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;

                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            sErrMsg = TheProjInfo.theTagGroup.SetAvgSSDLimit(
                                iTagOrder, 127, "*", pbTagChanged,
                                dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            sErrMsg = TheProjInfo.theVarGroup.SetVarSourceTagLink(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;

                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }
                        break;
                    case 7:
                        // Case 7 uses the tag-list arrays as case 2 does, so sTIDs stays empty;
                        // the long variable key list decides which variables SetRampCfg refreshes.
                        sErrMsg = AOLSystemHelper.GetArraysForTagList(out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;
                        saKey = new string[] { "Variable_Added", "Variable_Deleted",
                            "Variables_Name", "Variables_RTOResultsValue", "Variables_RTOResultsMove",
                            "Variables_SetPoint", "Variables_DMCHigh", "Variables_DMCLow",
                            "Variables_OptDV", "Variables_CtrlDV1", "Variables_CtrlDV2", "Variables_CtrlDV3",
                            "Variables_ImplementFlag", "Variables_ImplementMove", "Variables_ImplementTarget", "Variables_StartPosition",
                            "Variables_CtrlLastRunTime1", "Variables_CtrlLastRunTime2", "Variables_CtrlLastUpdateTime1", "Variables_CtrlLastUpdateTime2",
                            "Variables_DMCPUpdateFlag", "Variables_ImplementationPeriod", "Variables_ImplementationDelay", "Variables_DMCCritical",
                            "Variables_MID"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;


                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            sErrMsg = TheProjInfo.theTagGroup.UpdateTagList(pbTagChanged, dtTag);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            sErrMsg = TheProjInfo.theVarGroup.SetRampCfg(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;

                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }

                        break;
                    case 8:
                        // The signal-set timestamp is read from its stored slot before the fetch
                        // and passed by ref; it is written back only after SetSigTIDs succeeds, so
                        // a failed apply leaves the stored value unchanged.
                        iSigSetIndex = AOLSystemHelper.GetCfgTimeStampIndex("SigTIDs");
                        dSigSetTimestamp = AOLSystemHelper.GetCfgTimeStampByIndex(iSigSetIndex);

                        saKey = new string[] { "Tag_Added", "Tag_Deleted",
                            "Tags_TagName", "Tags_CIMIODevice", "Tags_TagType",
                            "Tags_OutPutToIMD"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sTIDs = TheProjInfo.theTagGroup.GetOrder(iTagOrder);
                        bHasTagOrder = (sTIDs.Length > 0);

                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;

                        saKey = new string[] { "Variable_Added", "Variable_Deleted",
                            "Variables_Name", "Variables_TargetTag", "Variables_RTOResultsValue",
                            "Variables_FullCaseOutTag", "Variables_ShadowPrice", "Variables_ActiveConstraint",
                            "Variables_RTOResultsMove","Variables_ImplementFlag","Variables_ImplementMove","Variables_ImplementTarget",
                            "Variables_CtrlLastUpdateTime1","Variables_CtrlLastUpdateTime2","Variables_DMCPUpdateFlag",
                            "Variables_VariableType", "Variables_MID"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;


                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            // Case 8 applies the tag table with SetCimIODevice, whose out value
                            // replaces sTIDs.
                            sErrMsg = TheProjInfo.theTagGroup.SetCimIODevice(
                                iTagOrder, 127, "*", pbTagChanged,
                                dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtSigSet != null)
                        {
                            // The signal-set table uses no changed-flag arrays: the whole table
                            // goes to SetSigTIDs and a single config timestamp is stored for it.
                            sErrMsg = TheProjInfo.theSigTIDsGroup.SetSigTIDs(dtSigSet);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.SetCfgTimeStampByIndex(iSigSetIndex, dSigSetTimestamp);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            // Variable output tags are applied with SetOutputTag, and sVIDs is
                            // replaced by its out value.
                            sErrMsg = TheProjInfo.theVarGroup.SetOutputTag(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;

                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }
                        break;
                    case 9:
                        // Case 9 reads both single config timestamps, for the signal set and for
                        // the sections, because it may receive both tables.
                        iSigSetIndex = AOLSystemHelper.GetCfgTimeStampIndex("SigTIDs");
                        dSigSetTimestamp = AOLSystemHelper.GetCfgTimeStampByIndex(iSigSetIndex);
                        iSectionsIndex = AOLSystemHelper.GetCfgTimeStampIndex("Sections");
                        dSectionTimestamp = AOLSystemHelper.GetCfgTimeStampByIndex(iSectionsIndex);

                        saKey = new string[] { "Tag_Added", "Tag_Deleted",
                            "Tags_TagName", "Tags_InitTag", "Tags_SSOutputTag", "Tags_AverageTag",
                            "Tags_Formula", "Tags_OutPutToIMD",
                            "Tags_CIMIODevice", "Tags_ParameterName", "Tags_SSTimeSpan", "Tags_AveragePeriod", "Tags_TagType"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sTIDs = TheProjInfo.theTagGroup.GetOrder(iTagOrder);
                        bHasTagOrder = (sTIDs.Length > 0);

                        // Model arrays here come from GetArrayForModelTagLinkList and variable
                        // keys from GetKeyArrayForVTLink, unlike the list-based helpers the other
                        // cases use.
                        sErrMsg = AOLSystemHelper.GetArrayForModelTagLinkList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg != "") goto lblExit;

                        sErrMsg = AOLSystemHelper.GetKeyArrayForVTLink(out saKey);
                        if (sErrMsg != "") goto lblExit;
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;


                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            // Tag-to-tag links are applied with SetTTLinks, whose out value
                            // replaces sTIDs.
                            sErrMsg = TheProjInfo.theTagGroup.SetTTLinks(
                                    iTagOrder, 127, "*", pbTagChanged,
                                    dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtSigSet != null)
                        {
                            sErrMsg = TheProjInfo.theSigTIDsGroup.SetSigTIDs(dtSigSet);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.SetCfgTimeStampByIndex(iSigSetIndex, dSigSetTimestamp);
                        }
                        if (dtSection != null)
                        {
                            // The sections table is applied as a whole, like the signal set, and
                            // its timestamp is stored only after SetSections returns no error.
                            sErrMsg = TheProjInfo.theSectionsGroup.SetSections(dtSection);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.SetCfgTimeStampByIndex(iSectionsIndex, dSectionTimestamp);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            // SetModelTagLink takes no timestamp array, so here the model
                            // timestamps are stored by a separate UpdateTimestamsByChangedArray
                            // call after a successful apply.
                            sErrMsg = TheProjInfo.theModelGroup.SetModelTagLink(dtMID, pbMIDChanged1);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(piMIDIndex, pdMIDMIDTimestamp, pbMIDChanged1);
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            sErrMsg = TheProjInfo.theVarGroup.SetVTLinks(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }

                        break;
                    case 10:
                        // Case 10 pairs the tag-list arrays of case 2 with the source-tag link
                        // flow of case 0: bHasTagOrder stays false, and sTIDs becomes non-empty
                        // only if a tag table comes back and SetTagAvgSSD fills it.
                        sErrMsg = AOLSystemHelper.GetArraysForTagList(out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sErrMsg = AOLSystemHelper.GetArraysForModelList(out piMIDIndex, out pdMIDMIDTimestamp, out pbMIDChanged1);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sErrMsg = AOLSystemHelper.GetKeyArrayForVarSourceTagLink(out saKey);
                        if (sErrMsg != "") goto lblExit;
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDIndex, out pdVarTimestamp, out pbVarChanged);
                        if (sErrMsg.Length > 0) goto lblExit;

                        sVIDs = TheProjInfo.theVarGroup.GetOrder(iVarOrder);
                        bHasVarOrder = (sVIDs.Length > 0);
                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;


                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            sErrMsg = TheProjInfo.theTagGroup.SetTagAvgSSD(
                                iTagOrder, 127, "*", pbTagChanged,
                                dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        if (dtMID != null)
                        {
                            AOLSystemHelper.SetChangedArray(piMIDIndex, pdMIDMIDTimestamp, ref pbMIDChanged1);
                            sErrMsg = TheProjInfo.theModelGroup.UpdateModelListAndTimestamps(pbMIDChanged1, dtMID, piMIDIndex, pdMIDMIDTimestamp);
                            if (sErrMsg.Length > 0) goto lblExit;
                        }
                        if (dtVar != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDIndex, pdVarTimestamp, ref pbVarChanged);
                            sErrMsg = TheProjInfo.theVarGroup.SetVarSourceTagLink(
                                iVarOrder, pbVarChanged, dtVar,
                                0, "*", out sVIDs);
                            if (sErrMsg.Length > 0) goto lblExit;

                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDIndex, pdVarTimestamp, pbVarChanged);
                        }
                        break;
                    case 11:
                        // Case 11 fetches no tables: GetVTLinks, called on this instance, produces
                        // sVIDs from the variable order index.
                        sErrMsg = GetVTLinks(
                            iVarOrder, 0, "*", out sVIDs);
                        if (sErrMsg.Length > 0) goto lblExit;
                        break;
                    case 12:
                        // Case 12 handles tags only: no model or variable arrays are loaded, so
                        // bHasVarOrder stays false and the model and variable timestamp arrays are
                        // passed as null.
                        saKey = new string[] { "Tag_Added", "Tag_Deleted",
                            "Tags_TagName", "Tags_CIMIODevice", "Tags_ParameterName",
                            "Tags_InputBeforeCase1", "Tags_OutputAfterCase1",
                            "Tags_InputBeforeCase2","Tags_OutputAfterCase2", "Tags_OutputAfterFullCase",
                            "Tags_TagType"};
                        sErrMsg = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(saKey,
                            out iMIDToIndex, out pdTagTimestamp, out pbTagChanged);
                        if (sErrMsg.Length > 0) goto lblExit;
                        sTIDs = TheProjInfo.theTagGroup.GetOrder(iTagOrder);
                        bHasTagOrder = (sTIDs.Length > 0);

                        sErrMsg = m_TheConfigObj.GetDBRptRSs(iRptType, Pw, bHasTagOrder, iTagOrder, ref pdTagTimestamp, out dtTag,
                            out dtMID, ref pdMIDMIDTimestamp, bHasVarOrder, iVarOrder, ref pdVarTimestamp, out dtVar,
                            ref dSigSetTimestamp, out dtSigSet,
                            ref dSectionTimestamp, out dtSection);
                        if (sErrMsg.Length > 0) goto lblExit;

                        if (dtTag != null)
                        {
                            AOLSystemHelper.SetChangedArray(iMIDToIndex, pdTagTimestamp, ref pbTagChanged);
                            // Tag parameter links are applied with SetTagParamLink, whose out
                            // value replaces sTIDs.
                            sErrMsg = TheProjInfo.theTagGroup.SetTagParamLink(
                                iTagOrder, 127, "*", pbTagChanged,
                                dtTag, out sTIDs);
                            if (sErrMsg.Length > 0) goto lblExit;
                            AOLSystemHelper.UpdateTimestamsByChangedArray(iMIDToIndex, pdTagTimestamp, pbTagChanged);
                        }
                        break;
                    default:
                        // The localized message alone is returned, with the routine suffix added
                        // at the exit; sTIDs and sVIDs stay empty.
                        sErrMsg = AOLLocalization.Properties.Resources.UnexpectedDatabaseReportType;
                        break;
                }
            }
            catch (Exception exc)
            {
                // The exception message and stack trace replace any earlier text; control then
                // falls through to lblExit, so fetched tables are still released.
                sErrMsg = exc.Message + "\r\n" + exc.StackTrace;
            }
        // Reached on success, after the catch and from every goto; each table is cleared, disposed
        // and set to null, including tables the case did not apply, such as a tag table returned
        // in case 1.
        lblExit:
            if (dtTag != null)
            {
                dtTag.Clear();
                dtTag.Dispose();
                dtTag = null;
            }
            if (dtMID != null)
            {
                dtMID.Clear();
                dtMID.Dispose();
                dtMID = null;
            }
            if (dtVar != null)
            {
                dtVar.Clear();
                dtVar.Dispose();
                dtVar = null;
            }
            if (dtSigSet != null)
            {
                dtSigSet.Clear();
                dtSigSet.Dispose();
                dtSigSet = null;
            }
            if (dtSection != null)
            {
                dtSection.Clear();
                dtSection.Dispose();
                dtSection = null;
            }
            // The suffix names the reflected type and the method signature, added only on error so
            // that a successful return stays an empty string.
            if (sErrMsg.Length > 0)
                sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            return sErrMsg;
        }


    }
}
