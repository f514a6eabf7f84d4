/*
 * Reads and edits the client's configuration database for calculated-tag formulas, run sequences,
 * results plots, data-conditioning runs and cleanup specs, and prunes the in-memory run-input
 * caches to match the project's current run lists. Most methods return an error string that is
 * empty on success, jump to a shared Cleanup label on the first failure, and append the failing
 * routine's name there. Writes follow a common order: run the SQL together with the configuration
 * timestamp indices it touches, confirm the row through CheckCommitCompletion or
 * CheckDeleteCompletion, then call SetConfigDBChangeTimeStamp and usually SetInputChangedFlag and
 * LogChange. Text values are put into SQL with single quotes doubled, and numeric or ID inputs are
 * formatted or parsed before use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using AOLUtils;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent, IAppContentBase
    {
        /// <summary>
        /// Switches one calculated tag's formula between protected and plain form and writes the
        /// result to both the Formula and Formula2 columns of that tag's row. When encrypting, sOut
        /// becomes "PROTECTED:" plus the encrypted formula, and sOut2 is a display string built
        /// only from the length of the ConvertFormu("I2S") output. When decrypting, sOut is the
        /// recovered plain formula and sOut2 is its ConvertFormu2("I2S") form. Asking for the state
        /// the formula is already in returns an error, and nothing is written.
        /// </summary>
        public string EncryptAFTag(string sTagName, bool bEncrypt, out string sOut, out string sOut2)
        {
            string sError = "";
            DataTable dtRs = null;
            DataTable dtRs2 = null;
            DataRow dr;
            string sTID;
            string sWhereClause = "";
            sOut = "";
            sOut2 = "";
            try
            {
                // The full TagName/TID table is loaded only for decryption, because ConvertFormu2
                // takes it by ref. Encryption converts through TheProjInfo.theTagGroup instead.
                if (!bEncrypt)
                {
                    string strSQL2 = "SELECT TagName, TID FROM Tags";
                    sError = m_TheConfigObj.GetCliRS(Pw, strSQL2, out dtRs2);
                    if (sError.Length > 0)
                        goto Cleanup;
                }

                // Quotes in the name are doubled, so A'B is sent as 'A''B'. The TagType filter
                // means a tag with this name that is not a calculated tag gives the not-found
                // error below.
                string strSQL = "SELECT TID, TagName, Formula, Formula2 FROM Tags WHERE TagName ='" +
                                (sTagName ?? "").Replace("'", "''") + "' AND TagType =" + ((short)AOLEnums.TagType.Calculated).ToString();

                sError = m_TheConfigObj.GetCliRS(Pw, strSQL, out dtRs);

                if (sError.Length > 0)
                    goto Cleanup;
                if (dtRs == null)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToGetRecordsetSSQL) + strSQL;

                    goto Cleanup;
                }

                // An empty result gives the TagRecordForNotFound error. When several rows match,
                // only the first row's TID and formula are used.
                if (dtRs.Rows.Count <= 0)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.TagRecordForNotFound, sTagName);
                    goto Cleanup;
                }

                dr = dtRs.Rows[0];
                sTID = dr["TID"].ToString();

                string sFormula;
                // A NULL Formula column is handled as an empty formula.
                if (dr["Formula"] == DBNull.Value)
                {
                    sFormula = "";
                } 
                else
                {
                    sFormula = dr["Formula"].ToString();
                }
                // The first table is released as soon as its TID and formula have been copied out.
                // Setting it to null keeps Cleanup from clearing it a second time.
                if (dtRs != null)
                {
                    dtRs.Clear();
                    dtRs.Dispose();
                    dtRs = null;
                }


                object varValue;
                if (bEncrypt)
                {
                    // A formula that is already protected is refused, so it is never wrapped in a
                    // second "PROTECTED:" layer.
                    if (!EncryptUtils.isProtectedFormula(sFormula))
                    {
                        sOut = "PROTECTED:" + EncryptUtils.Encryption(sFormula);
                        string sFormu2;
                        sError = TheProjInfo.theTagGroup.ConvertFormu("I2S", sFormula, out sFormu2);
                        if (sError.Length > 0)
                            goto Cleanup;

                        // Only the length of the converted formula reaches Formula2, so the stored
                        // value shows how long the formula is without holding its text.
                        sOut2 = EncryptUtils.CyperToDisplayStr(sFormu2.Length);

                    }
                    else
                    {
                        sError = string.Format(AOLLocalization.Properties.Resources.FormulaHasAlreadyBeenEncrypted, sFormula);
                        goto Cleanup;
                    }
                }
                else // when bEncrypt == false
                {
                    if (EncryptUtils.isProtectedFormula(sFormula))
                    {
                        // The plain text replaces sFormula, so ConvertFormu2 works on the
                        // decrypted formula and not on the protected one.
                        sOut = EncryptUtils.CyperToPlainStr(sFormula);
                        sFormula = sOut;
                        sError = EncryptUtils.ConvertFormu2("I2S", null, ref dtRs2, sFormula, out sOut2);
                        if (sError.Length > 0)
                            goto Cleanup;
                    }
                    else
                    {
                        sError = AOLLocalization.Properties.Resources.FormulaIsCurrentlyNotEncrypted;
                        goto Cleanup;
                    }
                }


                // Formula is committed before Formula2. If the second CommitChange fails, the
                // first change is not undone here. An empty sWhereClause leaves the row to be
                // chosen by sTID.
                varValue = sOut;
                sError = CommitChange("Tags", "Formula", sTID, sWhereClause, varValue);
                if (sError.Length > 0)
                    goto Cleanup;

                
                varValue = sOut2;
                sError = CommitChange("Tags", "Formula2", sTID, sWhereClause, varValue);
                if (sError.Length > 0)
                    goto Cleanup;

            }
            catch (System.Exception err)
            {
                // An exception becomes the error string, made of its message and stack trace, and
                // control then falls through to Cleanup like any other failure.
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            // Both the goto jumps and the normal end of the try block arrive here, so each table
            // is disposed on every path that reaches this point.
            Cleanup:
            if (dtRs != null)
            {
                dtRs.Clear();
                dtRs.Dispose();
                dtRs = null;
            }
            if (dtRs2 != null)
            {
                dtRs2.Clear();
                dtRs2.Dispose();
                dtRs2 = null;
            }
            if (sError.Length > 0)
            {
                // The suffix names the class and the method signature, so a message that passes up
                // through several routines shows where it started.
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Applies the same protect or unprotect change to each calculated tag, but writes only the
        /// Formula column. nNumberOfFormulaTags counts every calculated tag that was read,
        /// including tags skipped because they were already in the requested state. For example,
        /// with 5 calculated tags of which 2 are protected, encrypting returns a count of 5 and
        /// makes 3 commits. The commits run one at a time and stop at the first failure, so the
        /// earlier ones stay in place.
        /// </summary>
        public string EncryptAll(bool bEncrypt, out int nNumberOfFormulaTags)
        {
            string sError = "";

            DataTable dtRs = null;

            string strSQL;

            string sTID;
            string sWhereClause = "";

            object varValue;
            List<string> lstTIDs = null;
            List<string> lstFormulas = null;

            nNumberOfFormulaTags = 0;

            try
            {
                strSQL = "SELECT TID, TagName, Formula FROM Tags WHERE TagType =" +
                                ((short)AOLEnums.TagType.Calculated).ToString();

                sError = m_TheConfigObj.GetCliRS(Pw, strSQL, out dtRs);

                if (sError.Length > 0)
                    goto Cleanup;
                if (dtRs == null)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToGetRecordsetSSQL) + strSQL;
                    goto Cleanup;
                }

                // The count is set before the empty check, so a project with no calculated tags
                // returns 0 with an empty error.
                nNumberOfFormulaTags = dtRs.Rows.Count;
                if (dtRs.Rows.Count <= 0)
                {
                    goto Cleanup;
                }

                lstTIDs = new List<string>();
                lstFormulas = new List<string>();

                // The two lists are built in step, so index i in lstTIDs always pairs with index i
                // in lstFormulas during the commit loop.
                foreach (DataRow dr in dtRs.Rows)
                {
                    string sFormula;
                    if (dr["Formula"] == DBNull.Value)
                    {
                        sFormula = "";
                    }
                    else
                    {
                        sFormula = dr["Formula"].ToString();
                    }

                    if (bEncrypt)
                    {
                        if (!EncryptUtils.isProtectedFormula(sFormula))
                        {
                            lstTIDs.Add(dr["TID"].ToString());
                            lstFormulas.Add("PROTECTED:" + EncryptUtils.Encryption(sFormula));
                        }

                    } else // when bEncrypt == false
                    {
                        if (EncryptUtils.isProtectedFormula(sFormula))
                        {
                            lstTIDs.Add(dr["TID"].ToString());
                            lstFormulas.Add(EncryptUtils.CyperToPlainStr(sFormula));
                        }
                    }
                }

                // The recordset is released before any commit starts. Only the two lists are
                // needed from this point on.
                if (dtRs != null)
                {
                    dtRs.Clear();
                    dtRs.Dispose();
                    dtRs = null;
                }

                // When every tag is already in the requested state, the method succeeds without
                // writing anything.
                if (lstTIDs.Count == 0)
                {
                    goto Cleanup;
                }


                for (int i = 0; i < lstTIDs.Count; i++ )
                {
                    sTID = lstTIDs[i];
                    varValue = lstFormulas[i];

                    sError = CommitChange("Tags", "Formula", sTID, sWhereClause, varValue);
                    if (sError.Length > 0)
                        goto Cleanup;
                }



            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (dtRs != null)
            {
                dtRs.Clear();
                dtRs.Dispose();
                dtRs = null;
            }

            AOLUtils.ArrayUtils.NullAStringList(ref lstTIDs);
            AOLUtils.ArrayUtils.NullAStringList(ref lstFormulas);
            
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        public static string TagValidation(bool bDoAll)
        {
            string retStr = "";

            return retStr;
        }

        /// <summary>
        /// Static lookup of project names on a named server. It gets the remote object, reads its
        /// Loaded property inside its own try block so that a connection failure is reported with
        /// the server's name, and then asks that object for the list. lstProjectName stays null
        /// unless the final call sets it.
        /// </summary>
        public static string GetProjectNameList(string sServerName, out List<string> lstProjectName)
        {
            string retStr = "";
            lstProjectName = null;

            try
            {
                IAOLDCom aOLDCom;
                retStr = BelneLia.AlbeDex.RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out aOLDCom);
                if (retStr.Length > 0)
                    goto Cleanup;

                bool bLoaded;
                try
                {
                    // The property read serves as the connection probe. An exception here is
                    // turned into ErrorEncounteredWhileConnectingToServer instead of the generic
                    // catch text.
                    bLoaded = aOLDCom.Loaded;
                }
                catch (System.Exception err)
                {
                    retStr = string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileConnectingToServer, 
                        sServerName ) + "\r\n" + err.Message + "\r\n" + err.StackTrace;
                    goto Cleanup;
                }
                retStr = aOLDCom.GetProjectNameList(out lstProjectName);
                if (retStr.Length > 0)
                    goto Cleanup;
            }
            catch (System.Exception err)
            {
                retStr = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return retStr;            
        }

        /// <summary>
        /// Converts a formula written with tag names into its ID form using ConvertFormu("S2I"). A
        /// protected formula is not converted: sFormulaInTIDs stays empty and no error is returned.
        /// An empty formula likewise gives an empty result.
        /// </summary>
        public string ValidateFormula(string sFormulaInTagNames, out string sFormulaInTIDs)
        {
            string sError = "";
            sFormulaInTIDs = "";

            try
            {
                if (!EncryptUtils.isProtectedFormula(sFormulaInTagNames))
                {
                    if (sFormulaInTagNames.Length > 0)
                    {

                        sError = TheProjInfo.theTagGroup.ConvertFormu("S2I", sFormulaInTagNames, out sFormulaInTIDs);
                        if (sError.Length > 0)
                            goto Cleanup;
                    }
                    else
                    {
                        sFormulaInTIDs = ""; ;
                    }
                }

            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sError;
        }

        /// <summary>
        /// Inserts a run sequence for model iMID and returns its new SeqID. The row's Order comes
        /// from GetNextID, and the insert runs through ExecuteCmdsWithTS with a copied set of
        /// run-sequence timestamp indices. The row is then confirmed by name and MID, its SeqID is
        /// read back, and the database-change timestamp and input-changed flag are set.
        /// </summary>
        public string AddRunSequence(string sName, string defaultName, int iMID, out int iSeqID)
        {
            string sError = "";

            iSeqID = 0;
            try
            {
                string strSQL;

                // get the next ID
                int nextID = m_TheConfigObj.GetNextID(AOLTableIDs.RunSequences.ToString(), "Order");

                string sMID = iMID.ToString();
                string sNameSql = (sName ?? "").Replace("'", "''");

                short[] arrCfgChangedIndices;
                // The index array passed to ExecuteCmdsWithTS comes from
                // ArrayUtils.CreateCopyArray over the shared run-sequence timestamp index table. A
                // non-empty error here stops the method before any insert runs.
                sError = ArrayUtils.CreateCopyArray(AOLUtils.AOLSystemHelper.m_arrRunSequencesCfgTimeStampIndex,
                    (int)RunSequencesTimeStampFieldIdx.NumberOfFields,
                    (int)RunSequencesTimeStampFieldIdx.RunSequencesAdded,
                    (int)RunSequencesTimeStampFieldIdx.NumberOfFields - 1,
                    out arrCfgChangedIndices);
                if (sError != "")
                    goto Cleanup;

                string[] strSQLs = new string[1];
                // NameUserEntered is set to '1' only when the caller's name differs from
                // defaultName. Otherwise that column is left out of the insert.
                if (sName != defaultName)
                {
                    strSQLs[0] = "INSERT INTO RunSequences (Name, NameUserEntered, MID, [Order]) " +
                        " VALUES ('" + sNameSql + "', '1',  " + sMID + ", " + nextID.ToString() + ")";
                }
                else
                {
                    strSQLs[0] = "INSERT INTO RunSequences (Name, MID, [Order]) " +
                        " VALUES ('" + sNameSql + "', " + sMID + ", " + nextID.ToString() + ")";
                }
                sError = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref strSQLs, ref arrCfgChangedIndices);
                if (sError.Length > 0)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToAddNewRunSequenceToDBErr) + sError;
                    goto Cleanup;
                }

                bool bAdded;
                string sWhereClause;

                // The same name-and-MID clause is used both to confirm the insert and to look up
                // its SeqID.
                sWhereClause = "Name='" + sNameSql + "' AND MID=" + sMID;
                sError = CheckCommitCompletion(AOLTableIDs.RunSequences.ToString(), "Name", sWhereClause, out bAdded);
                if (sError.Length > 0)
                {
                    sError = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewRunSequenceHasBeenAddedSuccessfullyErr + sError;
                    goto Cleanup;
                }

                if (!bAdded)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToConfirmTheAdditionOfNewRunSequenceToDB);
                    goto Cleanup;
                }

                strSQL = "SELECT SeqID FROM RunSequences WHERE " + sWhereClause;
                object oSeqID = m_TheConfigObj.GetConfigInfo(Pw, strSQL);
                if (oSeqID == null)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveRunSequenceIDForTheNewlyAddedName);
                    goto Cleanup;
                }

                // The unboxing cast needs the value to be a boxed int. Any other type throws, and
                // the catch reports it.
                iSeqID = (int)oSeqID;

                // update the DBConfigTimeStamp field
                sError = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sError.Length > 0)
                    goto Cleanup;

                // The result of this last step is what the method returns.
                sError = SetInputChangedFlag();
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Saves a results plot's fields as one UPDATE statement keyed by ID. With isAddNew it
        /// first creates the row through AddResultsPlot, which sets iRSId. arrtFiedls, arrValues
        /// and a non-null arrUserEntered are read by the same index, so a shorter array throws
        /// inside the loop and ends in the catch. After the UPDATE, the in-memory results-plot
        /// group is updated, the change is checked, and the timestamp, input-changed flag and
        /// change log are written.
        /// </summary>
        public string EditAResultsPlot(string sName, string sIncludedRS, string[] arrtFiedls,
            string[] arrValues, bool[] arrUserEntered, bool isAddNew, ref int iRSId)
        {
            string sError = string.Empty;
            int iNumCommands;
            string strSQL = string.Empty;
            string strSQL2 = string.Empty;
            short[] arrCfgChangedIndices = null;
            double[] arrCfgChangedValues = null;
            string[] arrToCompare = null;
            string[] arrSelectToCompare = null;
            List<string> lstFormat = new List<string>();
            string strToFormat = string.Empty;
            AOLTableInfo aolTableInfo = null;
            AOLFieldInfo aolFieldInfo = null;
            try
            {
                if (isAddNew)
                {
                    sError = AddResultsPlot(sName, sIncludedRS, out iRSId);
                    if (sError.Length > 0)
                        goto Cleanup;
                    CompleteResultsPlotUpdate();
                }

                // The dictionary indexer throws when the table key is missing. A null entry ends
                // the method here with an empty error and no UPDATE.
                aolTableInfo = AOLSystemHelper.dicAOLTableInfo[AOLTableIDs.RESULTSPLOTS.ToString()];
                if (aolTableInfo == null)
                {
                    goto Cleanup;
                }

                string sRsId = iRSId.ToString();

                // Each field gets one timestamp index, one SET clause and one check clause at the
                // same position.
                iNumCommands = arrtFiedls.Length;
                arrCfgChangedIndices = new short[iNumCommands];
                arrCfgChangedValues = new double[iNumCommands];
                arrToCompare = new string[iNumCommands];
                arrSelectToCompare = new string[iNumCommands];
                for (int i = 0; i < iNumCommands; i++)
                {
                    arrCfgChangedIndices[i] = AOLSystemHelper.GetCfgTimeStampIndex(AOLTableIDs.RESULTSPLOTS.ToString() + "_" + arrtFiedls[i]);
                    strToFormat = arrtFiedls[i].ToUpper();
                    // Field names are matched upper-cased against the table's field info. An
                    // unknown field throws KeyNotFoundException, which the catch reports.
                    aolFieldInfo = aolTableInfo.dicAOLFieldInfo[strToFormat];
                    // Data types from adVarChar through adVarWChar are treated as text and quoted.
                    // For a null or empty value, the SET clause writes '' while the check clause
                    // uses IS NULL. For example, an empty value for a field F gives "F = ''" in
                    // the UPDATE and "F IS NULL" in the check.
                    if (aolFieldInfo.DataTypeID >= (int)AOLEnums.DataTypeID.adVarChar && aolFieldInfo.DataTypeID <= (int)AOLEnums.DataTypeID.adVarWChar)
                    {
                        if (string.IsNullOrEmpty(arrValues[i]))
                        {
                            arrToCompare[i] = arrtFiedls[i] + " = ''";
                            arrSelectToCompare[i] = arrtFiedls[i] + " IS NULL";
                        }
                        else
                        {
                            arrToCompare[i] = arrtFiedls[i] + " = '" + arrValues[i].Replace("'", "''") + "'";
                            arrSelectToCompare[i] = arrToCompare[i];
                        }
                    }
                    else
                    {
                        // Any other type must parse as a number or a boolean, otherwise the method
                        // stops before any SQL runs. The value is trimmed, so " 3.5 " becomes "F =
                        // 3.5".
                        if (!IsNumericOrBooleanLiteral(arrValues[i]))
                        {
                            sError = "Invalid value for field " + arrtFiedls[i] + ": " + arrValues[i];
                            goto Cleanup;
                        }
                        arrToCompare[i] = arrtFiedls[i] + " = " + arrValues[i].Trim();
                        arrSelectToCompare[i] = arrToCompare[i];
                    }
                    // A matching <field>UserEntered column is set to 1 or 0 only when flags were
                    // supplied and the table defines such a flag for that field.
                    if (arrUserEntered != null &&
                        AOLSystemHelper.HasUserEnteredFlag(AOLTableIDs.RESULTSPLOTS.ToString(), arrtFiedls[i]))
                    {
                        lstFormat.Add(arrtFiedls[i] + "UserEntered = " + Convert.ToInt32(arrUserEntered[i]).ToString());
                    }
                }

                // lstFormat is created at the start, so this test only decides whether the
                // UserEntered assignments are appended after the field assignments.
                if (lstFormat == null || lstFormat.Count == 0)
                {
                    strSQL = "UPDATE " + AOLTableIDs.RESULTSPLOTS.ToString() + " SET " + string.Join(", ", arrToCompare) +
                        " WHERE ID = " + sRsId;
                }
                else
                {
                    strSQL = "UPDATE " + AOLTableIDs.RESULTSPLOTS.ToString() + " SET " + string.Join(", ", arrToCompare) +
                    ", " + string.Join(", ", lstFormat.ToArray()) + " WHERE ID = " + sRsId;
                }
                // The SQL runs together with the per-field timestamp indices gathered in the loop.
                sError = m_TheConfigObj.ExecuteCommand(Pw, strSQL, true, ref arrCfgChangedIndices, ref arrCfgChangedValues);
                if (sError.Length > 0)
                    goto Cleanup;

                // The in-memory results-plot group is updated only after the database UPDATE has
                // succeeded.
                sError = TheProjInfo.theResultsPlotsGroup.EditResultsPlot(sRsId, arrtFiedls, arrValues);
                if (sError.Length > 0)
                    goto Cleanup;

                bool bIsRenamed;
                // The check looks for a row with this ID that matches every field comparison at
                // once, joined with AND.
                strSQL2 = "ID = " + sRsId + " AND " + string.Join(" AND ", arrSelectToCompare);
                sError = CheckCommitCompletion(AOLTableIDs.RESULTSPLOTS.ToString(), "Name", strSQL2, out bIsRenamed);
                if (sError.Length > 0)
                    goto Cleanup;

                sError = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sError.Length > 0)
                    goto Cleanup;

                sError = SetInputChangedFlag();
                if (sError != "")
                    goto Cleanup;

                // The change log entry includes the full UPDATE text as well as the plot name.
                if (isAddNew)
                {
                    sError = LogChange(string.Format("Add a resultsplots \"{0}\": {1}", sName, strSQL));
                }
                else
                {
                    sError = LogChange(string.Format("Edit a resultsplots \"{0}\": {1}", sName, strSQL));
                }
                if (sError.Length > 0)
                    goto Cleanup;
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }


        /// <summary>
        /// Accepts a value that parses as a floating-point number in invariant culture or as a
        /// boolean, and returns false for null. "1.5" and "-2e3" pass, "1,5" fails because
        /// thousands separators are not allowed, and "True" or "false" pass in any letter case.
        /// </summary>
        private static bool IsNumericOrBooleanLiteral(string sValue)
        {
            if (sValue == null)
                return false;
            double dValue;
            bool bValue;
            return double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ||
                bool.TryParse(sValue, out bValue);
        }

        /// <summary>
        /// Creates a results-plot row holding only NAME and IncludedResultsSets and returns its ID.
        /// A name that already exists is refused before the insert. Only the RecordCreated slot of
        /// the five timestamp indices is filled, and the other four stay 0. After the ID is read
        /// back, the database timestamp and change log are updated, but the input-changed flag is
        /// not set here.
        /// </summary>
        public string AddResultsPlot(string sName, string sIncludedRS, out int iRSId)
        {
            string sError = "";

            string strSQL;
            short[] arrCfgChangedIndices = new short[5];
            double[] arrCfgChangedValues = new double[5];
            int iCount = 0;

            string sWhereClause;
            bool bAdded = false;
            object oModelId = null;

            iRSId = 0;
            try
            {
                string sNameSql = (sName ?? "").Replace("'", "''");

                // The duplicate test uses the quote-doubled name, so it compares the same text
                // that the insert will store.
                strSQL = "SELECT COUNT(*) As MyCount FROM ResultsPlots WHERE Name = '" + sNameSql + "'";
                sError = m_TheConfigObj.CountRs(Pw, strSQL, out iCount);
                if (sError.Length > 0)
                {
                    sError = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheModelNameExistsInDBAlreadyErr + sError;

                    goto Cleanup;
                }

                if (iCount > 0)
                {

                    sError = string.Format(AOLLocalization.Properties.Resources.AlreadyExistsPleaseSpecifyADifferentName, sName);
                    goto Cleanup;
                }

                arrCfgChangedIndices[(int)AOLEnums.ResultsPlotsTimeStampFieldIndices.RecordCreated] =
                    AOLSystemHelper.GetCfgTimeStampIndex("RESULTSPLOT_ADDED");

                strSQL = "INSERT INTO ResultsPlots (NAME, IncludedResultsSets) " +
                    " VALUES" + (
                    string.Format(
                        "('{0}', '{1}')",
                        sNameSql,
                        (sIncludedRS ?? "").Replace("'", "''")));
                sError = m_TheConfigObj.ExecuteCommand(Pw, strSQL, true, ref arrCfgChangedIndices, ref arrCfgChangedValues);
                if (sError.Length > 0)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToAddNewModelToDBErr) + sError;
                    goto Cleanup;
                }

                // The new row is confirmed and then found again by the same NAME clause, which the
                // duplicate check above makes unique at insert time.
                sWhereClause = string.Format("NAME='{0}'", sNameSql);
                sError = CheckCommitCompletion(AOLTableIDs.ResultsPlots.ToString(), "NAME", sWhereClause, out bAdded);
                if (sError.Length > 0)
                {
                    sError = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewModelHasBeenAddedSuccessfullyErr + sError;
                    goto Cleanup;
                }

                if (!bAdded)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToConfirmTheAdditionOfNewTagToDB);
                    goto Cleanup;
                }

                strSQL = "SELECT ID FROM " + AOLTableIDs.ResultsPlots.ToString() + " WHERE " + sWhereClause;
                oModelId = m_TheConfigObj.GetConfigInfo(Pw, strSQL);
                if (oModelId == null)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTheNewlyAddedTag);
                    goto Cleanup;
                }

                // The ID must come back as a boxed int, otherwise the cast throws and the catch
                // reports it.
                iRSId = (int)oModelId;

                // update the DBConfigTimeStamp field
                sError = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sError.Length > 0)
                    goto Cleanup;

                sError = LogChange("Add new results plot \"" + sName + "\".");
                if (sError.Length > 0)
                    goto Cleanup;
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }


            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Deletes one results plot by its numeric ID and records the "RESULTSPLOT_Deleted"
        /// timestamp index with the DELETE. It then checks the deletion and sets the
        /// database-change timestamp and input-changed flag, but writes no change-log entry.
        /// </summary>
        public string DeleteAResultsPlots(int iRSID)
        {
            string sError = "";
            string strSQL;
            short[] arrCfgChangedIndices = new short[1];
            double[] arrCfgChangedValues;
            bool bDeleted = false;
            string sWhereClause;

            try
            {
                arrCfgChangedIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSPLOT_Deleted");
                strSQL = "DELETE FROM ResultsPlots WHERE ID=" + iRSID.ToString();
                arrCfgChangedValues = new double[arrCfgChangedIndices.Length];
                sError = m_TheConfigObj.ExecuteCommand(Pw, strSQL, true, ref arrCfgChangedIndices, ref arrCfgChangedValues);
                if (sError.Length > 0)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToDeleteResultsplots, sError);
                    goto Cleanup;
                }

                sWhereClause = "ID=" + iRSID.ToString();
                sError = CheckDeleteCompletion(AOLTableIDs.ResultsPlots.ToString(), "ID", sWhereClause, out bDeleted);
                if (sError.Length > 0)
                    goto Cleanup;

                // update the DBConfigTimeStamp field
                sError = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sError.Length > 0)
                    goto Cleanup;

                sError = SetInputChangedFlag();
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }


        /// <summary>
        /// Clear the DCRunInput Cache
        /// </summary>
        /// <returns></returns>
        public string ClearDCRunInputCache()
        {
            // Marks every cached data-conditioning run input as unreferenced, then re-marks each
            // whose upper-cased name is still a key in the project's DC run group, and removes the
            // rest. CompleteDCRunUpdate runs first, so the group is up to date before it is
            // compared with the cache.
            string sError = "";

            bool bDeleted = false;

            try
            {
                sError = CompleteDCRunUpdate();
                if (sError != "")
                    goto Cleanup;


                foreach (DCRunInputs dcRunInput in m_dicDCRunNameUDCRunInputs.Values)
                {
                    dcRunInput.IsReferenced = false;
                }

                // Only names already in the cache are marked. Group entries with no cached input
                // are ignored.
                foreach (string DCRunNameUpper in TheProjInfo.theDCRunsGroup.dicDCRunByName.Keys)
                {
                    if (m_dicDCRunNameUDCRunInputs.ContainsKey(DCRunNameUpper))
                    {
                        m_dicDCRunNameUDCRunInputs[DCRunNameUpper].IsReferenced = true;
                    }
                }

                // Each pass removes at most one entry and then restarts, because removing from a
                // dictionary during a foreach invalidates the enumerator. For example, with A, B
                // and C cached and only A and C still in the group, the first pass removes B and
                // the second pass finds nothing and ends the loop.
                do
                {
                    bDeleted = false;
                    foreach (DCRunInputs dcRunInput in m_dicDCRunNameUDCRunInputs.Values)
                    {
                        if (!dcRunInput.IsReferenced)
                        {
                            // If the entry being removed is the current one, m_CurrentDCRunInputs
                            // is cleared so that it never points at an entry no longer in the
                            // cache.
                            if (m_CurrentDCRunInputs != null && dcRunInput.NameU == m_CurrentDCRunInputs.NameU)
                            {
                                m_CurrentDCRunInputs = null;
                            }
                            // The entry is removed by its NameU, which must equal its dictionary
                            // key for the removal to take effect.
                            m_dicDCRunNameUDCRunInputs.Remove(dcRunInput.NameU);
                            bDeleted = true;
                            break;
                        }
                    }

                } while (bDeleted);
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        public string ClearModelRunInputCache()
        {
            string sError = "";

            bool bDeleted = false;

            try
            {
                // Works like the DC run cache pruning, but for model run inputs, using
                // CompleteModelRunInputUpdate and the model run input group's keys.
                sError = CompleteModelRunInputUpdate();
                if (sError != "")
                    goto Cleanup;

                foreach(ModelRunInputs modelRunInputs in m_dicModelRunNameUModelRunInputs.Values)
                {
                    modelRunInputs.IsReferenced = false;
                }

                foreach (string modelRunNameUpper in TheProjInfo.theModelRunInputsGroup.dicModelRunInputByName.Keys)
                {
                    if (m_dicModelRunNameUModelRunInputs.ContainsKey(modelRunNameUpper))
                    {
                        m_dicModelRunNameUModelRunInputs[modelRunNameUpper].IsReferenced = true;
                    }
                }

                // The loop restarts after each single removal so that the dictionary is never
                // changed while it is being enumerated, and it also clears m_CurrentModelRunInputs
                // when that entry is removed.
                do
                {
                    bDeleted = false;
                    foreach (ModelRunInputs modelRunInput in m_dicModelRunNameUModelRunInputs.Values)
                    {
                        if (!modelRunInput.IsReferenced)
                        {
                            if (m_CurrentModelRunInputs != null &&  modelRunInput.NameU == m_CurrentModelRunInputs.NameU)
                            {
                                m_CurrentModelRunInputs = null;
                            }
                            m_dicModelRunNameUModelRunInputs.Remove(modelRunInput.NameU);
                            bDeleted = true;
                            break;
                        }
                    }

                } while (bDeleted);
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Delete data conditioning run
        /// </summary>
        /// <param name="sDCRunName"></param>
        /// <param name="bSuccessful"></param>
        /// <returns></returns>
        public string DeleteADCRun(string sDCRunName, out bool bSuccessful)
        {
            // Deletes a data-conditioning run in a fixed order: its run file, then its DCRuns row,
            // a deletion check, removal of snapshots and model run inputs that are no longer
            // referenced, the timestamp, the input-changed flag and the change log, and finally
            // its cached inputs. If the file deletion fails, the database is not touched. If a
            // later step fails, the earlier steps are not undone.
            string sError = "";
            string strSQL;
            short[] arrCfgChangedIndices = new short[3];
            bSuccessful = false;

            try
            {
                sError = m_TheConfigObj.DeleteDCRunFile(sDCRunName);
                if (sError.Length > 0)
                    goto Cleanup;

                // Three timestamp indices go with the one DELETE, covering the deleted run, its
                // result sets and its snapshots, each placed by its enum position.
                arrCfgChangedIndices[(int)AOLEnums.DCRunsTimeStampFieldIndices.RecordDeleted] = AOLSystemHelper.GetCfgTimeStampIndex("DCRun_Deleted");
                arrCfgChangedIndices[(int)AOLEnums.DCRunsTimeStampFieldIndices.ResultsetsDeleted] = AOLSystemHelper.GetCfgTimeStampIndex("ResultSet_Deleted");
                arrCfgChangedIndices[(int)AOLEnums.DCRunsTimeStampFieldIndices.SnapshotsDeleted] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshot_Deleted");

                string sDCRunNameSql = (sDCRunName ?? "").Replace("'", "''");
                strSQL = "DELETE FROM DCRuns WHERE Name='" + sDCRunNameSql + "'";
                double[] arrCfgChangedValues = new double[arrCfgChangedIndices.Length];
                sError = m_TheConfigObj.ExecuteCommand(Pw, strSQL, true, ref arrCfgChangedIndices, ref arrCfgChangedValues);
                if (sError.Length > 0)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.FailedToDeleteDataConditioningRun,
                        sDCRunName) + sError;
                    goto Cleanup;
                }

                string sWhereClause;
                sWhereClause = "Name='" + sDCRunNameSql + "'";
                sError = CheckDeleteCompletion(AOLTableIDs.DCRuns.ToString(), "Name", sWhereClause, out bSuccessful);
                if (sError.Length > 0)
                {
                    sError = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheDataConditioningRunHasBeenDeletedSuccessfullyErr + sError;
                    goto Cleanup;
                }

                // The snapshot and model-run-input cleanup runs only after the deletion has been
                // checked, so it works against the table without this run.
                sError = RemoveUnreferencedSnapshots();
                if (sError != "")
                    goto Cleanup;

                sError = RemoveUnreferencedModelRunInputs();
                if (sError != "")
                    goto Cleanup;

                // update the DBConfigTimeStamp field
                sError = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sError.Length > 0)
                    goto Cleanup;

                sError = SetInputChangedFlag();
                if (sError != "")
                    goto Cleanup;

                sError = LogChange(string.Format(AOLLocalization.Properties.Resources.DeleteDataConditioningRunPeriod, sDCRunName));
                if (sError.Length > 0)
                    goto Cleanup;

                // The cache is keyed by upper-cased run name, so the given name is upper-cased
                // before the lookup and removal.
                if (m_dicDCRunNameUDCRunInputs.ContainsKey(sDCRunName.ToUpper()))
                {
                    m_dicDCRunNameUDCRunInputs.Remove(sDCRunName.ToUpper());
                }
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Deletes a cleanup spec by ID. The ID is written into the SQL as a quoted string, for
        /// example ID='5', both in the DELETE and in the deletion check. It then sets the
        /// database-change timestamp and the input-changed flag.
        /// </summary>
        public string DeleteACleanupSpec(int iCleanupSpecID, out bool bSuccessful)
        {
            string retStr = "";
            string strSQL;
            short[] arrCfgChangedIndices = new short[1];

            bSuccessful = false;

            try
            {
                arrCfgChangedIndices[0]= AOLUtils.AOLSystemHelper.GetCfgTimeStampIndex("CleanupSpec_Deleted");
                strSQL = "DELETE FROM CleanupSpecs WHERE ID='" + iCleanupSpecID.ToString() + "'";
                double[] arrCfgChangedValues = new double[arrCfgChangedIndices.Length];
                retStr = m_TheConfigObj.ExecuteCommand(Pw, strSQL,
                     true, ref arrCfgChangedIndices, ref arrCfgChangedValues);
                if (retStr.Length > 0)
                {
                    retStr = AOLLocalization.Properties.Resources.FailedToDelete + " " + retStr;
                    goto Cleanup;
                }

                string sWhereClause;
                sWhereClause = "ID='" + iCleanupSpecID.ToString() + "'";
                retStr = CheckDeleteCompletion("CleanupSpecs", "ID", sWhereClause, out bSuccessful);
                if (retStr.Length > 0)
                {
                    retStr = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheDataConditioningRunHasBeenDeletedSuccessfullyErr + retStr;
                    goto Cleanup;
                }


                // update the DBConfigTimeStamp field
                retStr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (retStr.Length > 0)
                    goto Cleanup;

                retStr = SetInputChangedFlag();
            }
            catch (System.Exception err)
            {
                retStr = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (retStr.Length > 0)
            {
                retStr = retStr + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return retStr;
        }

        /// <summary>
        /// Get the IDs and names of the result sets referenced by the specified DCRuns
        /// </summary>
        /// <param name="arrDCRunIDs"></param>
        /// <param name="arrResultSetIDs"></param>
        /// <param name="arrResultSetNames"></param>
        /// <returns></returns>
        public string GetDCRunsReferencedResultSets(string[] arrDCRunIDs, out string[] arrResultSetIDs, out string[] arrResultSetNames)
        {
            // Returns the IDs and names of the result sets whose DCRunID is in the given list, as
            // two arrays that line up by index. A null input succeeds and leaves both outputs
            // null.
            string sError = "";
            string strSQL = string.Empty;

            arrResultSetIDs = null;
            arrResultSetNames = null;
            try
            {
                if (arrDCRunIDs == null)
                    goto Cleanup;

                List<string> lstDCRunIDs = new List<string>();
                foreach (string sDCRunID in arrDCRunIDs)
                {
                    long lDCRunID;
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign, so "
                    // 7" is accepted. Re-formatting the parsed value means only digits and a sign
                    // reach the SQL. Any ID that does not parse ends the method with an error.
                    if (!long.TryParse(sDCRunID, NumberStyles.Integer, CultureInfo.InvariantCulture, out lDCRunID))
                    {
                        sError = "Invalid DCRun ID: " + sDCRunID;
                        goto Cleanup;
                    }
                    lstDCRunIDs.Add(lDCRunID.ToString(CultureInfo.InvariantCulture));
                }

                // For input {"12", " 7"}, the list becomes "12, 7" and the query filters on
                // DCRunID IN (12, 7).
                strSQL = "SELECT ResultSetID, Name FROM ResultSets WHERE DCRunID IN (" + string.Join(", ", lstDCRunIDs.ToArray()) + ")";
                DataTable dtRs;
                sError = TheConfigObj.GetCliRS(Pw, strSQL, out dtRs);
                if (sError.Length > 0)
                    goto Cleanup;

                List<string> lstIds = new List<string>();
                List<string> lstNames = new List<string>();
                // Each row adds its ID and its name at the same position, so arrResultSetIDs[i]
                // belongs with arrResultSetNames[i].
                foreach (DataRow row in dtRs.Rows)
                {
                    lstIds.Add(row["ResultSetID"].ToString());
                    lstNames.Add(row["Name"].ToString());
                }

                arrResultSetIDs = lstIds.ToArray();
                arrResultSetNames = lstNames.ToArray();
            }
            catch (System.Exception err)
            {
                sError = err.Message + "\r\n" + err.StackTrace;
            }

            Cleanup:
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }
            return sError;
        }
    }
}
