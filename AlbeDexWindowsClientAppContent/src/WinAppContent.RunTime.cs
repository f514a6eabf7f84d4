/*
 * Runtime side of the client content object. It reads and writes tag values through the data
 * server and pulls runtime GUI configuration, forms and live tag and model values from the engine
 * into m_RTProjInfo. It also stores and reloads per-machine last-run and local values, and drives
 * load, start and stop of the data server and engine. Every routine returns error text with the
 * routine name appended, or an empty string when no error occurred, which includes several cases
 * where the needed engine or server is absent and nothing is done. The lifecycle routines take the
 * shared project lock, release it, then call GetProjectStatus to refresh the cached loaded/running
 * flags and drop unloaded server or engine references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

using AOLLocalization.Properties;
using AOLUtils;
using BelneLia.AlbeDex;
using BelneLia.AlbeDex.RemotingHelper;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : AOLUtils.ClientAppContent, IWinAppContent
    {
        //GetValFromPendingAndCache
        public string GetValFromPendingAndCache(string sTableName, string sFieldName, string sID, string sID2, out object xObj)
        {
            // Looks a field up first in the pending-change group and then in the tag or variable
            // cache. The value comes back through xObj, and the string is empty on success or
            // holds the error.
            string functionReturnValue = "";
            string sTable = "";
            string sUpper = "";
            string hashKey = "";

            // xObj is set to null first so it has a defined value on every return, including the
            // catch path.
            xObj = null;

            try
            {
                // Only the switch uses the upper-cased name; the hash keys below keep sTableName's
                // casing exactly as passed.
                sUpper = sTableName.ToUpper();
                switch (sUpper)
                {
                    //Client.PendingChanges_Cache
                    case "TAGS":
                        // Pending changes are keyed as Table_Field_ID, so sTableName "Tags",
                        // sFieldName "Desc" and sID "12" give "Tags_Desc_12". sID2 is not part of
                        // the key.
                        hashKey = sTableName + "_" + sFieldName + "_" + sID;
                        xObj = base.TheProjInfo.thePChangeGroup.GetValByKey(hashKey);
                        // Both null and DBNull count as no pending change, so the cached tag
                        // property is read instead. A DBNull returned by GetProp itself is not
                        // null and passes the check after the switch.
                        if(xObj == null || xObj == DBNull.Value)
                        {
                            // A non-empty result from GetProp is its error text and ends the
                            // lookup without the null check below.
                            functionReturnValue = base.TheProjInfo.theTagGroup.GetProp(sID, sFieldName, out xObj);
                            if (functionReturnValue.Length > 0)
                            {
                                goto EarlyExit;
                            }
                        }
                        break;
                    // Same two-step lookup as TAGS, against the variable group instead of the tag
                    // group.
                    case "VARIABLES":
                        hashKey = sTableName + "_" + sFieldName + "_" + sID;
                        xObj = base.TheProjInfo.thePChangeGroup.GetValByKey(hashKey);
                        if(xObj == null || xObj == DBNull.Value)
                        {
                            functionReturnValue = base.TheProjInfo.theVarGroup.GetProp(sID, sFieldName, out xObj);
                            if (functionReturnValue.Length > 0)
                            {
                                goto EarlyExit;
                            }
                        }
                        break;
                    default:
                        // Any other table name is rejected, with the name placed into the resource
                        // message.
                        functionReturnValue = string.Format(Resources.UnexpectedTableNameEncountered, sTableName);
                        goto EarlyExit;

                }

                // Reached after either source; a null result, from pending changes or the cache,
                // is reported as an error rather than handed back as a value.
                if (xObj == null)
                {
                    functionReturnValue = Resources.RetrievedValueIsNULL;
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                // Exceptions are turned into message plus stack trace, so callers see failures
                // only through the returned string.
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                // Every routine in this file appends this trailer to an error: the reflected type
                // name, a dot, and the method's signature text as MethodBase prints it.
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //GetTagInfo
        public string GetTagInfo(int iTID, bool bRequireCfgInfo, out TagInfo xTagInfo, out bool bSSDIsDown)
        {
            // Fills a TagInfo for one tag ID from the data server. bSSDIsDown is set before the
            // try so the caller receives it even when the routine exits early or fails.
            string functionReturnValue = "";

            xTagInfo = null;

            //only supported in RTApp
            bSSDIsDown = m_TheDataServer == null;

            try
            {
                // Tag ID 0 is rejected with an error, but bSSDIsDown has already been set by then.
                if (iTID == 0)
                {
                    functionReturnValue = Resources.TagIDIsZero;
                    goto EarlyExit;
                }

                // With no data server the routine returns an empty string and a null xTagInfo;
                // callers must check bSSDIsDown to tell this apart from a filled result.
                if (bSSDIsDown)
                {
                    goto EarlyExit;
                }

                xTagInfo = new TagInfo();
                // The request carries the ID as text plus the flag asking the server for
                // configuration details.
                xTagInfo.TID = iTID.ToString();
                xTagInfo.RequireCfgInfo = bRequireCfgInfo;
                // A ref argument must match the parameter type exactly, so the TagInfo is passed
                // through an ITagInfo variable, and the server may replace the object it refers
                // to.
                ITagInfo newTagInfo;
                newTagInfo = xTagInfo;

                m_TheDataServer.GetTagInfo(ref newTagInfo);

                // The 'as' cast yields null if the server hands back some other ITagInfo
                // implementation.
                xTagInfo = newTagInfo as TagInfo;

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //SetTagInfo
        public string SetTagInfo(int iTID, string sTagName, string sValue, short iQual)
        {
            // Writes a value and quality for one tag through the data server; sTagName is used
            // only in the error text.
            string functionReturnValue = "";

            try
            {
                // Writes are refused unless the project is checked out for editing, and this check
                // comes before the tag ID check.
                if (!m_AuthorizedToEditProject)
                {
                    functionReturnValue = Resources.ThisProjectIsPasswordProtectedSettingTagValueQualityIsAllowedOnlyIfYouCheckOutThisProjectBBB;
                    goto EarlyExit;
                }

                if (iTID == 0)
                {
                    functionReturnValue = Resources.GivenTagIDIsZero;
                    goto EarlyExit;
                }

                // The value travels as text in CharVal together with the quality. The server
                // receives the object by ref and fills in fields such as ValueDataType.
                TagInfo newTagInfo = new TagInfo();
                newTagInfo.TID = iTID.ToString();
                newTagInfo.Qual = iQual;
                newTagInfo.CharVal = sValue;


                m_TheDataServer.SetTagInfo(ref newTagInfo);


                //validate
                if (newTagInfo.ValueDataType == 2)
                {
                    // ValueDataType is read from what the server filled in, so this check can only
                    // follow the call. For type 2 the message names float, and text that
                    // float.TryParse rejects produces that message as the result.
                    float newVal;
                    if (!float.TryParse(sValue, out newVal))
                    {
                        functionReturnValue = string.Format(Resources.TagHasADataTypeOfFloatButEnteredValueIsNonNumericValueSettingFailed, sTagName);
                    }
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //GetAllRTInfo
        public string GetAllRTInfo(out bool bLocked, out bool bSSDOff, out int iFlag)
        {
            // Pulls live values for all tags from the data server in one call and copies them onto
            // the tags of base.TheProjInfo, not m_RTProjInfo. Each tag is flagged by whether this
            // batch carried data for it.
            String functionReturnValue = "";

            double xAsOf = 0D;
            string sTIDs = null;
            string sVals = null;
            string sQuals = null;
            string sAvgVals = null;
            string sAvgQuals = null;
            string sSSDevs = null;
            string sSSInds = null;
            string sSSQuals = null;
            string sCharVals = null;
            bLocked = false;
            bSSDOff = false;
            iFlag = 0;

            try
            {
                xAsOf = DateTime.Now.ToOADate();
                //Invalidate anything that may be left over from a possible earlier client wins case
                base.TheProjInfo.theTagGroup.InvalidateRTInfoOrder();
                //assign for SCADA only, GetValFromSSD trigger
                iFlag = 1;
                //assign for FORM only, SetFormInfo trigger
                iFlag += 2;
                //assign for BUTTN only, SetButtnInfo trigger
                iFlag += 4;
                //assign for MODEL only, SetModelInfo trigger
                iFlag += 8;
                //assign for GRIDV & GRIDH only, SetGridInfo trigger
                iFlag += 16;
                //assign for IMAGE only, SetImageInfo trigger
                iFlag += 32;
                //assign for LABEL only, SetLabelInfo trigger
                iFlag += 64;
                //assign for TAGVAL,TAGLBL,TAGVAL,TAGUNT and BTNSTATE only, SetTagInfo trigger
                iFlag += 128;

                // By here iFlag is 1+2+4+8+16+32+64+128 = 255, with every trigger bit set. With no
                // data server, bSSDOff reports that, and the routine returns without touching any
                // tag.
                if (m_TheDataServer == null)
                {
                    bSSDOff = true;
                    goto EarlyExit;
                }

                // Each out string is a semicolon-separated list with one entry per tag, in the
                // same order as sTIDs; bLocked comes from the server.
                functionReturnValue = m_TheDataServer.GetAllRTInfo(out sTIDs, out sVals, out sQuals, out sAvgVals, out sAvgQuals, out sSSDevs, out sSSInds, out sSSQuals, out sCharVals, out bLocked);

                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // When the server reports itself locked, tag values and flags stay as the previous
                // call left them.
                if (bLocked)
                {
                    goto EarlyExit;
                }

                // Every tag's flag is cleared before the update, so a tag absent from this batch
                // ends up marked as having no runtime info. With an empty sTIDs, all tags end up
                // cleared.
                foreach (Tag theTag in TheProjInfo.theTagGroup.dicTag.Values)
                {
                    theTag.HasRTInfoForDBrowser = false;
                }

                if (sTIDs.Length == 0)
                {
                    goto EarlyExit;
                }

                // The nine lists are parallel: index i of each belongs to arrTIDs[i]. For example,
                // sTIDs "3;7" with sVals "1.5;0" gives tag 3 the value 1.5 and tag 7 the value 0.
                string[] arrTIDs = sTIDs.Split(AOLConstants.CharArraySemicolon);
                string[] arrVals = sVals.Split(AOLConstants.CharArraySemicolon);
                string[] arrQuals = sQuals.Split(AOLConstants.CharArraySemicolon);
                string[] arrAvgVals = sAvgVals.Split(AOLConstants.CharArraySemicolon);
                string[] arrAvgQuals = sAvgQuals.Split(AOLConstants.CharArraySemicolon);
                string[] arrSSDevs = sSSDevs.Split(AOLConstants.CharArraySemicolon);
                string[] arrSSInds = sSSInds.Split(AOLConstants.CharArraySemicolon);
                string[] arrSSQuals = sSSQuals.Split(AOLConstants.CharArraySemicolon);
                string[] arrCharVals = sCharVals.Split(AOLConstants.CharArraySemicolon);

                Tag aTag;

                for(int i = 0; i < arrTIDs.Length; i++)
                {
                    try
                    {
                        // IDs missing from dicTag throw KeyNotFoundException and are skipped
                        // without an error.
                        aTag = TheProjInfo.theTagGroup.dicTag[arrTIDs[i]];
                    }
                    catch
                    {
                        continue;
                    }

                    // Numbers are parsed with NumberStyles.Any and AOLConstants.Culture_enUS. A
                    // parse failure ends the loop through the outer catch, leaving tags before it
                    // updated and the rest with their flag cleared.
                    aTag.Value = double.Parse(arrVals[i], NumberStyles.Any, AOLConstants.Culture_enUS);
                    aTag.Quality = short.Parse(arrQuals[i], NumberStyles.Any, AOLConstants.Culture_enUS);
                    // AvgVal, SSDev and SSIndicator are stored as text but go through float first,
                    // so the stored text is float.ToString() output rather than the server's own
                    // text. AvgQual, SSQual and CharVal are copied unchanged.
                    aTag.AvgVal = float.Parse(arrAvgVals[i], NumberStyles.Any, AOLConstants.Culture_enUS).ToString();
                    aTag.AvgQual = arrAvgQuals[i];
                    aTag.SSDev = float.Parse(arrSSDevs[i], NumberStyles.Any, AOLConstants.Culture_enUS).ToString();
                    aTag.SSIndicator = float.Parse(arrSSInds[i], NumberStyles.Any, AOLConstants.Culture_enUS).ToString();
                    aTag.SSQual = arrSSQuals[i];
                    aTag.CharVal = arrCharVals[i];
                    aTag.HasRTInfoForDBrowser = true;

                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //InitializeRTProjInfo
        public string InitializeRTProjInfo()
        {
            // Creates the runtime project info on the first call only; later calls keep the
            // existing object and its cache.
            String functionReturnValue = "";

            try
            {
                if (m_RTProjInfo == null)
                {
                    //Instantiate project info object
                    m_RTProjInfo = new ProjInfo();
                    m_RTProjInfo.IsRTInfo = true;
                }



            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //TerminateRTProjInfo
        public string TerminateRTProjInfo()
        {
            // Clears the runtime cache and drops the object, so the next InitializeRTProjInfo
            // builds a new one.
            String functionReturnValue = "";

            try
            {
                if (m_RTProjInfo != null)
                {
                    //Clear all cached infomation
                    m_RTProjInfo.ClearCache();
                    m_RTProjInfo = null;
                }
            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //GetRTGuiFormsInfo
        public string GetRTGuiFormsInfo()
        {
            // Fetches the forms table content from the engine as text and hands it to the runtime
            // form group. With no engine it returns empty without loading anything.
            String functionReturnValue = "";

            string sTextForms;

            try
            {
                if (m_TheEngine == null)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_TheEngine.GetTableContent((int)TABLENAMES.FORMS, "Forms", "FormName", out sTextForms);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // The form group parses the text, and any error text it returns becomes this
                // routine's result.
                functionReturnValue = m_RTProjInfo.theFormGroup.SetTextForms(sTextForms);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //GetRTGuiConfigInfo
        public string GetRTGuiConfigInfo()
        {
            // Loads the runtime GUI configuration once. Fifteen display tables plus tag and model
            // text come from the engine in one call and are fed to the matching groups of
            // m_RTProjInfo. RTInfoInitialized is set only after every step succeeds; on any
            // failure the partial cache is cleared so a later call starts over.
            string functionReturnValue = "";

            // iCount must equal the number of queries filled in below, since it sizes all three
            // arrays.
            short iCount = 15;
            short[] arrTIDs = null;
            string[] arrSQL = null;
            DataTable[] arrDataTable = null;

            try
            {
                arrTIDs = new short[iCount];
                arrSQL = new string[iCount];
                arrDataTable = new DataTable[iCount];

                if (m_RTProjInfo == null)
                {
                    goto EarlyExit;
                }

                // If the configuration is already loaded, the routine returns empty without
                // querying the engine again.
                if (m_RTProjInfo.RTInfoInitialized)
                {
                    goto EarlyExit;
                }

                // Index i of arrSQL, arrTIDs and arrDataTable refers to the same table, and the
                // Set calls below read arrDataTable by these fixed indexes. Adding or reordering a
                // query means changing both places.
                arrSQL[0] = "SELECT * FROM ButtonCondDisp ORDER BY CondID";
                arrTIDs[0] = (short)TABLENAMES.BUTTONCONDDISP;
                arrSQL[1] = "SELECT * FROM ButtonDisplay ORDER BY ButtonID";
                arrTIDs[1] = (short)TABLENAMES.BUTTONDISPLAY;
                arrSQL[2] = "SELECT * FROM ButtonModel ORDER BY ID";
                arrTIDs[2] = (short)TABLENAMES.BUTTONMODEL;
                arrSQL[3] = "SELECT * FROM GridColumn ORDER BY ColID";
                arrTIDs[3] = (short)TABLENAMES.GRIDCOLUMN;
                arrSQL[4] = "SELECT * FROM GridCondDisp ORDER BY CondID";
                arrTIDs[4] = (short)TABLENAMES.GRIDCONDDISP;
                arrSQL[5] = "SELECT * FROM GridDisplay ORDER BY GridID";
                arrTIDs[5] = (short)TABLENAMES.GRIDDISPLAY;
                arrSQL[6] = "SELECT * FROM GridRow ORDER BY RowID";
                arrTIDs[6] = (short)TABLENAMES.GRIDROW;
                arrSQL[7] = "SELECT * FROM ImageCondDisp ORDER BY CondID";
                arrTIDs[7] = (short)TABLENAMES.IMAGECONDDISP;
                arrSQL[8] = "SELECT * FROM ImageDisplay ORDER BY ImageID";
                arrTIDs[8] = (short)TABLENAMES.IMAGEDISPLAY;
                arrSQL[9] = "SELECT * FROM LabelCondDisp ORDER BY CondID";
                arrTIDs[9] = (short)TABLENAMES.LABELCONDDISP;
                arrSQL[10] = "SELECT * FROM LabelDisplay ORDER BY LabelID";
                arrTIDs[10] = (short)TABLENAMES.LABELDISPLAY;
                arrSQL[11] = "SELECT * FROM TagDisplay ORDER BY TID, FID";
                arrTIDs[11] = (short)TABLENAMES.TAGDISPLAY;
                arrSQL[12] = "SELECT * FROM TagLabelCondDisp ORDER BY CondID";
                arrTIDs[12] = (short)TABLENAMES.TAGLABELCONDDISP;
                arrSQL[13] = "SELECT * FROM TagUnitsCondDisp ORDER BY CondID";
                arrTIDs[13] = (short)TABLENAMES.TAGUNITSCONDDISP;
                arrSQL[14] = "SELECT * FROM TagValueCondDisp ORDER BY CondID";
                arrTIDs[14] = (short)TABLENAMES.TAGVALUECONDDISP;

                string sTextAll;
                // The engine fills arrDataTable by ref and also returns the tag and model
                // definitions as one text.
                functionReturnValue = m_TheEngine.GetRTGUIRS(arrSQL, arrTIDs, ref arrDataTable, out sTextAll);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // The text is split on the table separator line; piece 0 holds the tags and piece
                // 1 the models. If there are fewer than two pieces, the index throws and the catch
                // reports it.
                string[] arrTxtAll = sTextAll.Split(new string[1] { "\r\nTable-\r\n"}, StringSplitOptions.None);

                // Tags and models are set first, then the fifteen display tables in index order,
                // and SetRunTimeTIDs last; the first non-empty result stops the chain.
                functionReturnValue = m_RTProjInfo.theTagGroup.SetTextTags(arrTxtAll[0]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theModelGroup.SetTextModels(arrTxtAll[1]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theButtonCondDispGroup.SetButtonCondDisp(arrDataTable[0]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theButtonDisplayGroup.SetButtonDisplay(arrDataTable[1]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theButtonModelGroup.SetButtonModel(arrDataTable[2]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theGridColumnGroup.SetGridColumn(arrDataTable[3]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theGridCondDispGroup.SetGridCondDisp(arrDataTable[4]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theGridDisplayGroup.SetGridDisplay(arrDataTable[5]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theGridRowGroup.SetGridRow(arrDataTable[6]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theImageCondDispGroup.SetImageCondDisp(arrDataTable[7]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theImageDisplayGroup.SetImageDisplay(arrDataTable[8]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theLabelCondDispGroup.SetLabelCondDisp(arrDataTable[9]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theLabelDisplayGroup.SetLabelDisplay(arrDataTable[10]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theTagDisplayGroup.SetTagDisplay(arrDataTable[11]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theTagLabelCondDispGroup.SetTagLabelCondDisp(arrDataTable[12]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theTagUnitsCondDispGroup.SetTagUnitsCondDisp(arrDataTable[13]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_RTProjInfo.theTagValueCondDispGroup.SetTagValueCondDisp(arrDataTable[14]);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // Runs only after every group is filled, and like the others its result decides
                // whether RTInfoInitialized gets set.
                functionReturnValue = m_RTProjInfo.SetRunTimeTIDs();
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // Setting the flag as the very last step is what lets the cleanup below keep the
                // cache.
                m_RTProjInfo.RTInfoInitialized = true;
            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (arrDataTable != null)
            {
                // The DataTables are cleared and disposed on every exit path, success or not.
                for (int i = 0; i < arrDataTable.Length; i++)
                {
                    if (arrDataTable[i] != null)
                    {
                        arrDataTable[i].Clear();
                        arrDataTable[i].Dispose();
                        arrDataTable[i] = null;
                    }
                }
            }

            // If loading did not finish, the partly filled cache is dropped. On the
            // already-initialized exit the flag is true, so nothing is cleared.
            if ((m_RTProjInfo != null) && !m_RTProjInfo.RTInfoInitialized)
            {
                m_RTProjInfo.ClearCache();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //GetRunTimeTagInfo
        public string GetRunTimeTagInfo(string sRunTimeTIDs)
        {
            // Asks the engine for the current values of the listed tags, given as
            // semicolon-separated IDs, and copies them into m_RTProjInfo. It then reads the server
            // time and each model's last completion time from the engine's extra text.
            string functionReturnValue = "";

            string[] arrTemp = null;
            double[] theVals = null;
            string[] theCharVals = null;
            short[] theQuals = null;
            bool[] theIsSets = null;
            string sTemp = "";
            string[] arrTemp2;
            string[] arrTemp3;
            int MID;
            int iCount;

            string sTest = string.Empty;

            try
            {
                // An empty ID list gives a count of zero and a null arrTemp, and the engine is
                // still called for the server time and model times.
                if (sRunTimeTIDs.Length > 0)
                {
                    arrTemp = sRunTimeTIDs.Split(AOLConstants.CharArraySemicolon);
                    iCount = arrTemp.Length;
                }
                else
                {
                    iCount = 0;
                }


                if (m_TheEngine == null)
                {
                    goto EarlyExit;
                }

                // These arrays are replaced by the engine's out values, which are read at the same
                // indexes as arrTemp.
                theVals = new double[iCount];
                theCharVals = new string[iCount];
                theQuals = new short[iCount];
                theIsSets = new bool[iCount];

                functionReturnValue = m_TheEngine.GetRunTimeInfo(m_ClientObjForEngine.ClientID, iCount, arrTemp, out theVals, out theCharVals, out theQuals, out theIsSets, out sTemp);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                for (short iTags = 0; iTags < iCount; iTags++)
                {
                    // Each ID must exist in dicTag; an unknown one throws and ends the routine
                    // through the catch, leaving earlier tags updated.
                    Tag aTag = m_RTProjInfo.theTagGroup.dicTag[arrTemp[iTags]];
                    aTag.Value = theVals[iTags];
                    aTag.CharVal = theCharVals[iTags];
                    aTag.Quality = theQuals[iTags];
                    aTag.IsSet = theIsSets[iTags];
                }

                arrTemp3 = sTemp.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.None);

                m_RTProjInfo.ServerTime = double.Parse(arrTemp3[0], NumberStyles.Any, AOLConstants.Culture_enUS);

                if (arrTemp3[1].Length > 0)
                {
                    arrTemp = arrTemp3[1].Split(AOLConstants.CharArraySemicolon);   //Model Names
                    arrTemp2 = arrTemp3[2].Split(AOLConstants.CharArraySemicolon);  //Model Execution Times

                    for (int i = 0; i < arrTemp.Length; i++)
                    {
                        // GetMIDByModelName returns 0 for a name it does not know, which stops the
                        // routine with an error naming that model.
                        MID = m_RTProjInfo.theModelGroup.GetMIDByModelName(arrTemp[i]);
                        if (MID == 0)
                        {
                            functionReturnValue = string.Format(Resources.UnknownModelNameReturnedFromEngine, arrTemp[i]);
                            goto EarlyExit;
                        }

                        // Empty or "0" times leave LastRunCompleted unchanged. For example, names
                        // "A;B" with times "0;x" touch only model B.
                        if ((arrTemp2[i].Length > 0) && (arrTemp2[i] != "0"))
                        {
                            // sTest keeps the raw times so that, if the parse throws, the error
                            // text includes them; it is emptied once the parse succeeds.
                            sTest = "arrTemp3: " + string.Join(" | ", arrTemp2);
                            DateTime xTest = DateTime.FromOADate(double.Parse(arrTemp2[i], NumberStyles.Any, AOLConstants.Culture_enUS));

                            sTest = string.Empty;
                            m_RTProjInfo.theModelGroup.dicModel[MID.ToString()].LastRunCompleted = xTest;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                // Only a failure during that time parse leaves sTest non-empty.
                if(sTest.Length > 0)
                {
                    functionReturnValue = functionReturnValue + "\r\n" + sTest;
                }
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //SaveLastRunInfo
        public string SaveLastRunInfo(bool bCalledFromEng)
        {
            // Writes one line per entry of m_dicLastRunInfo to the machine-named Runinfo file in
            // the project folder, through the engine. Nothing is written when the engine is absent
            // or the dictionary is empty.
            string functionReturnValue = "";

            // The array is reused for each row; String.Join builds a new string each time, so
            // overwriting the array does not change lines already added.
            string[] arrTemp = new string[3];
            string sFilePath;
            string sText;
            List<string> lstTemp = null;

            try
            {
                sFilePath = AOLUtils.AppContentBase.CurrentMachineName + "_Runinfo.txt";

                if (m_TheEngine == null)
                {
                    goto EarlyExit;
                }
                if (m_dicLastRunInfo.Count <= 0)
                {
                    goto EarlyExit;
                }

                lstTemp = new List<string>();
                {
                    foreach (AOLUtils.LastRunInfo theRunInfo in m_dicLastRunInfo.Values)
                    {
                        arrTemp[0] = theRunInfo.ModelName;
                        // Each line is model name, timestamp and run length separated by tabs,
                        // which LoadLastRunInfo recognises by the presence of a tab.
                        arrTemp[1] = theRunInfo.TimeStamp.ToString("MM/dd/yyyy HH:mm:ss");
                        arrTemp[2] = theRunInfo.LengthOfRun.ToString();

                        lstTemp.Add(String.Join("\t", arrTemp));
                    }
                }

                // Lines are joined with CRLF, and the whole content is passed to the engine in one
                // call.
                sText = String.Join("\r\n", lstTemp);

                functionReturnValue = m_TheEngine.PutContentToProjFolder(sFilePath, sText);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //LoadLastRunInfo
        public string LoadLastRunInfo(bool bCalledFromEng)
        {
            // Reads the per-machine Runinfo file and updates the timestamp and run length of
            // models already in m_dicLastRunInfo. A missing or empty file is not an error.
            string functionReturnValue = "";
            
            string sAllText = "";
            char[] cSplitChars = null;
            string[] arrLines;
            string[] arrRunInfo;
            AOLUtils.LastRunInfo theRunInfo;
            string sModelUpper;

            try
            {
                //Ignore not found
                if(!m_TheEngine.GetFileContentWithASCIIEncodingDefault("", AOLUtils.AppContentBase.CurrentMachineName + "_Runinfo.txt", out sAllText))
                {
                    goto EarlyExit;
                }
                if(sAllText.Length == 0)
                {
                    goto EarlyExit;
                }

                //use tab if any tab found, else comma
                if (sAllText.IndexOf("\t") >= 0)
                {
                    // Tab is used whenever the file holds a tab anywhere; otherwise every line is
                    // split on commas.
                    cSplitChars = AOLConstants.CharTabArray;
                }
                else
                {
                    cSplitChars = AOLConstants.CharArrayComma;
                }

                // Empty lines are dropped here, and lines that hold only whitespace are skipped
                // after trimming.
                arrLines = sAllText.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.RemoveEmptyEntries);
                
                for (int i = 0; i < arrLines.Length; i++)
                {
                    arrLines[i] = arrLines[i].Trim();

                    if (arrLines[i].Length == 0)
                    {
                        continue;
                    }

                    arrRunInfo = arrLines[i].Split(cSplitChars);

                    // A line with fewer than three fields aborts the whole load with an error,
                    // though lines before it have already been applied. Extra fields are ignored.
                    if (arrRunInfo.Length < 3)
                    {
                        functionReturnValue = string.Format(Resources.LineContainsFewerThanNFields, arrLines[i], "3");
                        goto EarlyExit;
                    }

                    try
                    {
                        // Names are trimmed and upper-cased for the lookup, so "model1 " matches a
                        // key "MODEL1". Models not in the dictionary are skipped; the file cannot
                        // add new ones.
                        sModelUpper = arrRunInfo[0].Trim().ToUpper();
                        theRunInfo = m_dicLastRunInfo[sModelUpper];
                    }
                    catch
                    {
                        continue;
                    }

                    // Timestamp and run length are parsed with AOLConstants.Culture_enUS; a bad
                    // value throws and stops the load through the outer catch.
                    theRunInfo.TimeStamp = Convert.ToDateTime(arrRunInfo[1], AOLConstants.Culture_enUS);
                    theRunInfo.LengthOfRun = short.Parse(arrRunInfo[2], NumberStyles.Any, AOLConstants.Culture_enUS);
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //SaveLocalValue
        public string SaveLocalValue()
        {
            // Has the engine store this client's local values under the current machine name. With
            // no engine it returns empty and does nothing.
            string functionReturnValue = "";

            try
            {
                if (m_TheEngine == null)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_TheEngine.SaveLocalValue(m_ClientObjForEngine.ClientID, AppContentBase.CurrentMachineName);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //LoadLocalValue
        public string LoadLocalValue()
        {
            // Counterpart of SaveLocalValue using the same client ID and machine name, so values
            // are requested under the name they were saved with.
            string functionReturnValue = "";

            try
            {
                if (m_TheEngine == null)
                {
                    goto EarlyExit;
                }

                functionReturnValue = m_TheEngine.LoadLocalValue(m_ClientObjForEngine.ClientID, AppContentBase.CurrentMachineName);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //GetProjectStatus
        public string GetProjectStatus(bool bWait)
        {
            // Queries the shared project object for four flags: data server loaded and running,
            // engine loaded and running. It caches them in the m_ fields and drops the server or
            // engine reference when it is reported unloaded. bWait is passed on to ObtainLock.
            string functionReturnValue = "";

            short[] infoType;
            string[] infoValues;
            bool bLocked = false;

            try
            {
                // Without a project object nothing is queried, and the cached flags keep their
                // previous values.
                if (AppContentBase.theAOLProject == null)
                {
                    goto EarlyExit;
                }

                infoType = new short[4];
                infoValues = new string[4];

                // infoValues[i] answers infoType[i], and the parse below reads them in this same
                // order.
                infoType[0] = (short)GetProjectStatusCode.SSDLoaded;
                infoType[1] = (short)GetProjectStatusCode.SSDRunning;
                infoType[2] = (short)GetProjectStatusCode.EngLoaded;
                infoType[3] = (short)GetProjectStatusCode.EngRunning;

                functionReturnValue = AOLProjectObjectLock.ObtainLock(bWait);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                functionReturnValue = AppContentBase.theAOLProject.GetParams(ref infoType, ref infoValues);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                // The lock is released right after GetParams, so parsing and clearing the
                // references happen outside it.
                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                // Each value must parse as a bool, such as "True" or "False" in any case. Other
                // text throws, and the flags assigned before it keep their new values.
                m_SSDLoaded = bool.Parse(infoValues[0]);
                m_SSDRunning = bool.Parse(infoValues[1]);
                m_EngLoaded = bool.Parse(infoValues[2]);
                m_EngRunning = bool.Parse(infoValues[3]);

                // An unloaded data server or engine has its reference dropped, which is what the
                // null checks in the other routines here test.
                if (!m_SSDLoaded)
                {
                    if (m_TheDataServer != null)
                    {
                        m_TheDataServer = null;
                    }
                }
                if (!m_EngLoaded)
                {
                    if (m_TheEngine != null)
                    {
                        m_TheEngine = null;
                    }
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if(bLocked)
            {
                // Runs only when the routine left between taking the lock and the unlock above.
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //LoadDataServer
        public string LoadDataServer()
        {
            // Loads the data server through the project object while holding the lock, then
            // refreshes the status. The lock is released first because GetProjectStatus takes the
            // same lock itself.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                functionReturnValue = AppContentBase.theAOLProject.LoadSSD(true, false, false, true);
                if (functionReturnValue.Length > 0)
                {
                    // The load error is kept, with the resource message pointing to the SSD log
                    // placed in front of it.
                    functionReturnValue = Resources.ErrorLoadingSSDCheckSsdLogLogForMoreInfo + "\r\n" + functionReturnValue;
                    goto EarlyExit;
                }

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                // The refresh updates the cached flags, and clears m_TheDataServer or m_TheEngine
                // if either is reported unloaded.
                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                // bLocked is still true here only when an error or exception came before the
                // unlock above.
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }




        //StartDataServer
        public string StartDataServer()
        {
            // Same lock, call, unlock and refresh sequence as LoadDataServer, using StartSSD, with
            // its error prefixed by the start message.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                functionReturnValue = AppContentBase.theAOLProject.StartSSD();
                if (functionReturnValue.Length > 0)
                {
                    functionReturnValue = Resources.ErrorStartingDataServerCheckSsdLogLogForMoreInfo + "\r\n" + functionReturnValue;
                    goto EarlyExit;
                }

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }




        //StopDataServer
        public string StopDataServer()
        {
            // Stops the data server under the lock. No result is taken from the stop call, so only
            // the lock or the status refresh can report an error.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                AppContentBase.theAOLProject.StopDataServer();

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //LoadEngine
        public string LoadEngine()
        {
            // Loads the engine under the lock. Besides LoadEng's own error text, a load that
            // leaves EngLoaded false is reported with the resource message.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                functionReturnValue = AppContentBase.theAOLProject.LoadEng(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }


                // This check catches a load that returned no error text but did not leave the
                // engine loaded.
                if (!AppContentBase.theAOLProject.EngLoaded)
                {
                    functionReturnValue = string.Format(Resources.FailedToLoadEnginePleaseCheckEngineLogAndAlbeDexServiceLogForMoreInformation);
                    goto EarlyExit;
                }

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }



        //StartEngine
        public string StartEngine()
        {
            // Starts the engine through StartIt under the lock, then refreshes the status like the
            // other lifecycle routines.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                functionReturnValue = AppContentBase.theAOLProject.StartIt();
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


        //StopEngine
        public string StopEngine()
        {
            // Stops the engine under the lock without taking a result from StopIt. The status
            // refresh afterwards clears m_TheEngine if the engine reports unloaded.
            string functionReturnValue = "";

            bool bLocked = false;

            try
            {
                functionReturnValue = AOLProjectObjectLock.ObtainLock(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }
                bLocked = true;

                AppContentBase.theAOLProject.StopIt();

                if (bLocked)
                {
                    bLocked = false;
                    AOLProjectObjectLock.UnLock();
                }

                functionReturnValue = GetProjectStatus(true);
                if (functionReturnValue.Length > 0)
                {
                    goto EarlyExit;
                }

            }

            catch (Exception ex)
            {
                functionReturnValue = ex.Message + "\r\n" + ex.StackTrace;
            }

        EarlyExit:

            if (bLocked)
            {
                // Only a failure in obtaining the lock or an exception during StopIt reaches this
                // with the lock still held.
                bLocked = false;
                AOLProjectObjectLock.UnLock();
            }

            if (functionReturnValue.Length > 0)
            {
                functionReturnValue = functionReturnValue + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod();
            }

            return functionReturnValue;
        }


    }
}
