/*
 * Carries out the edit, add, rename and delete operations for tags, forms, models and conditioned
 * datasets in the configuration database, plus one lookup of result sets by dataset name. Each
 * write method builds SQL text with EscapeSqlText around string values and runs it through
 * m_TheConfigObj, usually with an array of configuration timestamp indexes from AOLSystemHelper.
 * Most then confirm the change with CheckCommitCompletion or CheckDeleteCompletion. Each write
 * method then calls SetConfigDBChangeTimeStamp and LogChange, and some also update the in-memory
 * groups in TheProjInfo or raise a change event. Every method reports failure as a returned
 * string, where empty means success, and jumps to a shared EndRoutine label that appends the
 * routine name.
 */
using System;
using System.Collections.Generic;
using AOLUtils;
using System.Linq;
using Properties = AOLLocalization.Properties;
using System.Data;


namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        /// <summary>
        /// Writes field values into one tag row. arrFielldName, arrValue and, when not null,
        /// arrUserEntered are parallel arrays read at the same index. A TID of zero first creates
        /// the tag through AddATag and then edits that new row. Returns an empty string on success,
        /// otherwise the error text with the routine name appended.
        /// </summary>
        public string EditATag(string[] arrFielldName, string[] arrValue, bool[] arrUserEntered, int iTID)
        {
            string sErr = "";
            string sCmd;
            // Placeholders only; both arrays are reallocated with one slot per edited field once
            // the field count is known.
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];
            List<string> arrConditions = new List<string>();
            string sWhere = "";
            string sTagName;
            string[] arrSets,arrWhere;
            try
            {
                // Field metadata for the Tags table; each field name is upper-cased before it is
                // looked up here.
                AOLTableInfo theAOLTableInfo = AOLSystemHelper.dicAOLTableInfo["TAGS"];
                if (iTID == 0)
                {
                    // arrValue[0] is taken as the new tag's name, so a caller creating a tag must
                    // put the name first. AddATag hands the new ID back through iTID, and the rest
                    // of the method edits that row.
                    string newTagName = arrValue[0];
                    sErr = AddATag(newTagName, out iTID);
                    // If AddATag fails, the method ends before any UPDATE runs.
                    if(sErr.Length > 0) goto EndRoutine;
                }
                string tid = iTID.ToString();
                // The count comes from the field-name array alone, so arrValue, and arrUserEntered
                // when given, must be at least this long.
                int iNumEntries = arrFielldName.Length;
                arrCfgTimeStampIndex = new short[iNumEntries];
                arrNewCfgTimeStamp = new double[iNumEntries];
                arrSets = new string[iNumEntries];
                arrWhere = new string[iNumEntries];

                for (int i = 0; i < iNumEntries; i++)
                {
                    // Each field has its own timestamp index named Tags_<field>, so ExecuteCommand
                    // receives one index slot per edited column.
                    arrCfgTimeStampIndex[i] = AOLSystemHelper.GetCfgTimeStampIndex("Tags_" + arrFielldName[i]);
                    string key = arrFielldName[i].ToUpper();
                    AOLFieldInfo theFieldInfo = theAOLTableInfo.dicAOLFieldInfo[key];
                    // For data type IDs 4 through 6, a null or empty value is written as an empty
                    // string and matched in the commit check with IS NULL. A non-empty value is
                    // written and matched with the same quoted text.
                    if (theFieldInfo.DataTypeID >= 4 && theFieldInfo.DataTypeID <= 6)
                    {
                        if (string.IsNullOrEmpty(arrValue[i]))
                        {
                            arrSets[i] =arrFielldName[i] + " = ''";
                            arrWhere[i] = arrFielldName[i] + " IS NULL"; 
                        }
                        else
                        {
                            // Only the DataSource attribute gets the N prefix, which makes the
                            // value a Unicode string literal in SQL Server syntax.
                            if (string.Equals(theFieldInfo.AttributeName, "DataSource", StringComparison.InvariantCultureIgnoreCase))
                            {
                                arrSets[i] = arrFielldName[i]+ " = N'" + EscapeSqlText(arrValue[i]) + "'";
                            }
                            else
                            {
                                arrSets[i] = arrFielldName[i] + " = '" + EscapeSqlText(arrValue[i]) + "'";
                            }
                            // The commit-check condition reuses the SET text, so a Description of
                            // Flow yields Description = 'Flow' in both places.
                            arrWhere[i] = arrSets[i];
                        }
                    }
                    else
                    {
                        // Other data types always quote the value, with no special case for empty
                        // input.
                        arrSets[i] = arrFielldName[i] + " = '" + EscapeSqlText(arrValue[i]) + "'";
                        arrWhere[i] = arrSets[i];
                    }
                    // UserEntered flags are added only for columns that have one, as
                    // <Field>UserEntered = 0 or 1. For example, TagName with true gives
                    // TagNameUserEntered = 1. These terms go into the SET list but not into the
                    // commit-check condition.
                    if (arrUserEntered != null)
                    {
                        if (AOLSystemHelper.HasUserEnteredFlag("Tags", arrFielldName[i]))
                        {
                            arrConditions.Add(arrFielldName[i] + "UserEntered = " + System.Convert.ToInt32(arrUserEntered[i]).ToString());
                        }
                    }
                }

                // Without arrUserEntered, or when no edited field has a UserEntered flag,
                // arrConditions is empty and only the field values are set.
                sCmd = "UPDATE Tags SET " + string.Join(", ", arrSets.Concat(arrConditions).ToArray()) + " WHERE TID = " + tid;
                // Runs the UPDATE with the per-field timestamp index array, and arrNewCfgTimeStamp
                // is passed by reference alongside it.
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                // Stopping here on failure keeps the in-memory tag group unchanged when the
                // database write did not succeed.
                if (sErr.Length > 0) goto EndRoutine;

                // change TagGroup cache in memory
                sErr = TheProjInfo.theTagGroup.EditTag(tid, arrFielldName, arrValue);
                if (sErr.Length > 0) goto EndRoutine;

                // check commit completion
                sWhere = "TID = " + tid + " AND " + string.Join(" AND ", arrWhere);
                bool bSuccessfullCommit;
                // Checks Tags against the TID ANDed with every field condition, for example TID =
                // 12 AND TagName = 'T1' AND Units = 'kg'.
                sErr = CheckCommitCompletion("Tags", "TagName", sWhere, out bSuccessfullCommit);
                if (sErr.Length > 0) goto EndRoutine;

                // The change timestamp and then the input-changed flag are set only after the
                // write and its check; a failure in either ends the method before logging.
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = AppContentBase.SetInputChangedFlag();
                if (sErr != "") goto EndRoutine;

                // The name is read back from the updated cache by TID, so the log entry carries
                // the tag's current name together with the full UPDATE text.
                sErr = TheProjInfo.theTagGroup.GetTagNameByTID(tid, out sTagName);
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.EditTag, sTagName, sCmd));
                if(sErr.Length > 0) goto EndRoutine;
            }
            catch(Exception e)
            {
                // Any exception becomes its message plus stack trace and leaves through EndRoutine
                // like every other error.
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                // Appends the reflected type name and the method signature, giving something like
                // Routine=WinAppContent.System.String EditATag(...).
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            // An empty string signals success.
            return sErr;
        }

        /// <summary>
        /// Inserts a new form row with fixed default layout values and returns its FID through
        /// iFID. iFID stays 0 on any failure. The form group is refreshed before the duplicate-name
        /// check and again after the insert, so that the new FID can be read from it.
        /// </summary>
        public string AddAForm(string sPw, string sFormName, out int iFID)
        {
            string sErr = "";
            short[] arrCfgTimeStampIndex = new short[1];
            string sCmd;
            // Receives the current timestamps for the shared form index array
            // AOLSystemHelper.m_arrFormsCfgTimeStampIndex. It is sized to 11 slots and filled by
            // GetCfgTimeStampsByIndices.
            double[] arrFormsCfgTimeStampIndex = new double[11];
            iFID = 0;
            try
            {
                // Refreshes form data first, so that FormNameExists checks against current names.
                sErr = CompleteFormUpdate();
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRetrievingEndUserGUIInformationErr + sErr;
                    goto EndRoutine;
                }

                if (TheProjInfo.theFormGroup.FormNameExists(sFormName))
                {
                    sErr = string.Format(Properties.Resources.FormNameAlreadyExists, sFormName);
                    goto EndRoutine;
                }

                // Reads the timestamps for the shared form index array before the insert, and the
                // same array is then passed by reference to ExecuteCommand.
                sErr = AOLSystemHelper.GetCfgTimeStampsByIndices(AOLSystemHelper.m_arrFormsCfgTimeStampIndex, ref arrFormsCfgTimeStampIndex);
                if (sErr.Length > 0) goto EndRoutine;

                // BackColor, Left, Top, Width, Height and WindowState get fixed literal defaults;
                // only the form name comes from the caller.
                sCmd = "INSERT INTO Forms (FormName, [BackColor], [Left], [Top], [Width], [Height], [WindowState]) VALUES ('" + EscapeSqlText(sFormName) + "', 12632064, -4, -23, 804, 533, 2)";
               
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sCmd, true, 
                    ref AOLSystemHelper.m_arrFormsCfgTimeStampIndex, ref arrFormsCfgTimeStampIndex);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileAddingAFormErr + sErr;
                    goto EndRoutine;
                }

                bool bSuccessfullCommit;
                // Confirms the insert by looking in Forms for a row with the new name.
                sErr = CheckCommitCompletion("Forms", "FormName", "FormName ='" + EscapeSqlText(sFormName) + "'", out bSuccessfullCommit);
                if (sErr.Length > 0) goto EndRoutine;
                //Refresh FormGroup
                sErr = CompleteFormUpdate();
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRetrievingEndUserGUIInformationAfterTheAdditionOfNewFormErr + sErr;
                    goto EndRoutine;
                }

                // The new FID is read from the refreshed form group by name. A result of 0 means
                // the form was not found there, and it is reported as an error even though the
                // insert itself went through.
                int iFIDtemp = TheProjInfo.theFormGroup.GetFIDByName(sFormName);
                if (iFIDtemp == 0)
                {
                    sErr = string.Format(Properties.Resources.FailedToRetrieveFormIDForTheNewlyAddedForm);
                    goto EndRoutine;
                }
                iFID = iFIDtemp;

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.AddNewForm, sFormName));
                if (sErr.Length > 0) goto EndRoutine;

                // The form list notification is raised last, after the change timestamp and the
                // log entry have both been written.
                xFormGroup_FormListChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Renames a form found by its old name. It refuses when the new name already exists in the
        /// refreshed form group or when the old name has no FID.
        /// </summary>
        public string RenameAForm(string sPw,string sFormNameOld, string sFormNameNew)
        {
            string sErr = "";
            string fid;
            string sCmd;
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];
            try
            {
                sErr = CompleteFormUpdate();
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRetrievingEndUserGUIInformationErr + sErr;
                    goto EndRoutine;
                }
                // check if new name exists
                if (TheProjInfo.theFormGroup.FormNameExists(sFormNameNew))
                {
                    sErr = string.Format(Properties.Resources.FormNameAlreadyExistsRenameFailed,sFormNameNew);
                    goto EndRoutine;
                }

                // GetFIDByName gives 0 for an unknown name, which ends the rename before any SQL
                // runs.
                int iFIDtemp = TheProjInfo.theFormGroup.GetFIDByName(sFormNameOld);
                if (iFIDtemp == 0)
                {
                    sErr = string.Format(Properties.Resources.FailedToRetrieveFormIDForGivenFormName,sFormNameOld);
                    goto EndRoutine;
                }

                fid = iFIDtemp.ToString();
                // Only the Forms_FormName timestamp index is sent, since this UPDATE touches just
                // that column.
                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Forms_FormName");
                sCmd = "UPDATE Forms SET FormName = '" + EscapeSqlText(sFormNameNew) + "' WHERE FID = " + fid;
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRenamingAFormErr + sErr;
                    goto EndRoutine;
                }

                bool bSuccessfullCommit;

                CheckCommitCompletion("Forms", "FormName", "FormName ='" + EscapeSqlText(sFormNameNew) + "'", out bSuccessfullCommit);

                // The cached form is renamed only when the commit check reports that the new name
                // is present in Forms.
                if (bSuccessfullCommit)
                {
                    sErr = TheProjInfo.theFormGroup.RenameAForm(fid, sFormNameNew);
                    if (sErr.Length > 0)
                    {
                        sErr = Properties.Resources.ErrorEncounteredWhileRenamingFormInCacheErr + sErr;
                        goto EndRoutine;
                    }
                }

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.RenameFormTo, sFormNameOld, sFormNameNew));
                if (sErr.Length > 0) goto EndRoutine;
                // FormGroupChanged is raised only when it has subscribers, and only after the log
                // entry succeeded.
                if (FormGroupChanged != null) FormGroupChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }
            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Deletes a form by name from the database and then from the form group. Unlike add and
        /// rename, it does not refresh the cache or check that the form exists before the DELETE.
        /// </summary>
        public string DeleteAForm(string sPw, string sFormName)
        {
            string sErr = "";
            string sCmd;
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];
            try
            {
                // Form_Deleted is the single timestamp index for this deletion, and its new value
                // comes back in arrNewCfgTimeStamp[0].
                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Form_Deleted");
                sCmd = "DELETE FROM Forms WHERE FormName ='" + EscapeSqlText(sFormName) + "'";
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = string.Format(Properties.Resources.ErrorEncounteredWhileDeletingFormErr, sFormName) + sErr;
                    goto EndRoutine;
                }

                bool bSucessfullCommit;
                sErr = CheckDeleteCompletion("Forms", "FormName", "FormName ='" + EscapeSqlText(sFormName) + "'", out bSucessfullCommit);

                // Removes the form from the in-memory form group by the same name used in the
                // DELETE.
                sErr = TheProjInfo.theFormGroup.DeleteAForm(sFormName);
                if (sErr.Length > 0) goto EndRoutine;

                // Writes the value that ExecuteCommand placed in arrNewCfgTimeStamp[0] back into
                // AOLSystemHelper under the Form_Deleted index.
                AOLSystemHelper.SetCfgTimeStampByIndex(arrCfgTimeStampIndex[0], arrNewCfgTimeStamp[0]);
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.DeleteForm, sFormName));
                if (sErr.Length > 0) goto EndRoutine;

                // Raises the same form list notification as AddAForm, as the final step.
                xFormGroup_FormListChanged(this, EventArgs.Empty);
            }
            catch(Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }
      

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Adds a model row after checking the database for the name, then creates its SigTIDMIDs
        /// and CRJX records. bSuccessful carries the commit-check result, so it can be true while a
        /// later step still returns an error.
        /// </summary>
        public string AddModel(string sModelName, string sModelPath, string sOnLinePath, string sHistoryRoot, out bool bSuccessful)
        {
            string sErr = "";
            string sCmd;
            int iNumTS;
            short[] arrCfgTimeStampIndex;
            double[] arrNewCfgTimeStamp;
            int iTemp = 0;
            bSuccessful = false;

            try
            {
                // Duplicates are counted in the Models table itself rather than in the cached
                // model group.
                sCmd = "SELECT COUNT(*) As MyCount FROM Models WHERE ModelName = '" + EscapeSqlText(sModelName) + "'";
                sErr = m_TheConfigObj.CountRs(base.Pw, sCmd, out iTemp);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheModelNameExistsInDBAlreadyErr + sErr;
                    goto EndRoutine;
                }
                if (iTemp > 0)
                {
                    sErr = string.Format(Properties.Resources.ModelNameExistsInDatabaseAlready, sModelName);
                    goto EndRoutine;
                }

                // Names ending in .auf or .dynf, in any letter case, make bLP false. Such models
                // get a sixth timestamp index and a SaveModelAfterSuccRun value of 0. For example,
                // Plant.DYNF gives iNumTS 6, while Plant.xyz gives 5.
                bool bLP = !sModelName.EndsWith(".auf", StringComparison.InvariantCultureIgnoreCase) &&
                           !sModelName.EndsWith(".dynf", StringComparison.InvariantCultureIgnoreCase);

                if (bLP)
                {
                    iNumTS = 5;
                }
                else
                {
                    iNumTS = 6;
                }

                arrCfgTimeStampIndex = new short[iNumTS];
                arrNewCfgTimeStamp = new double[iNumTS];

                // Slots 0 to 4 are filled for both kinds of model. Slot 5 exists only when iNumTS
                // is 6, so its assignment must stay under the same condition.
                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Model_Added");
                arrCfgTimeStampIndex[1] = AOLSystemHelper.GetCfgTimeStampIndex("Models_ModelName");
                arrCfgTimeStampIndex[2] = AOLSystemHelper.GetCfgTimeStampIndex("Models_ModelPath");
                arrCfgTimeStampIndex[3] = AOLSystemHelper.GetCfgTimeStampIndex("Models_OnLinePath");
                arrCfgTimeStampIndex[4] = AOLSystemHelper.GetCfgTimeStampIndex("Models_HistoryRoot");
                if (!bLP)
                {
                    arrCfgTimeStampIndex[5] = AOLSystemHelper.GetCfgTimeStampIndex("Models_SaveModelAfterSuccRun");
                }

                // The column list and the value list are extended together, so the optional column
                // and its 0 line up. For a.auf the statement becomes INSERT INTO Models
                // (ModelName, ModelPath, OnLinePath, HistoryRoot, SaveModelAfterSuccRun) VALUES
                // (N'a.auf', N'p', N'o', N'h', 0).
                sCmd = "INSERT INTO Models (ModelName, ModelPath, OnLinePath, HistoryRoot";
                if (!bLP)
                {
                    sCmd = sCmd + ", SaveModelAfterSuccRun";
                }
                sCmd = sCmd + ") VALUES (N'" + EscapeSqlText(sModelName) + "', N'" + EscapeSqlText(sModelPath) + "', N'" + EscapeSqlText(sOnLinePath) + "', N'" + EscapeSqlText(sHistoryRoot) + "'";
                if (!bLP)
                {
                    sCmd += ", 0";
                }
                sCmd = sCmd + ")";

                sErr = m_TheConfigObj.ExecuteCommand(Pw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = string.Format(Properties.Resources.FailedToAddNewModelToDBErr) + sErr;
                    goto EndRoutine;
                }

                string sWhere;
                // The commit check requires a row that matches all four inserted string values.
                sWhere = "ModelName=N'" + EscapeSqlText(sModelName) + "' AND ModelPath=N'" + EscapeSqlText(sModelPath) + "' AND OnLinePath=N'" + EscapeSqlText(sOnLinePath) + "' AND HistoryRoot=N'" + EscapeSqlText(sHistoryRoot) + "'";
                sErr = CheckCommitCompletion("Models", "ModelName", sWhere, out bSuccessful);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewModelHasBeenAddedSuccessfullyErr + sErr;
                    goto EndRoutine;
                }

                // The companion SigTIDMIDs records and then the CRJX records are added by model
                // name, and only after the commit check returned no error.
                sErr = m_TheConfigObj.AddSigTIDMIDsRecordsForAModel(Pw, sModelName);
                if (sErr != "") goto EndRoutine;

                sErr = m_TheConfigObj.AddCRJXRecordsForAModel(Pw, sModelName);
                if (sErr != "") goto EndRoutine;

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.AddNewModel, sModelName));
                if (sErr.Length > 0) goto EndRoutine;
                // ModelGroupChanged is raised only if it has subscribers.
                if (ModelGroupChanged != null)
                {
                    ModelGroupChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Deletes a model and clears Setup references to it. The name drives the DELETE and the
        /// commit check, while iMID drives the Setup update, so the two must refer to the same
        /// model.
        /// </summary>
        public string DeleteModel(string sModelName, int iMID, out bool bSuccessful)
        {
            string sErr = "";
            string sCmd;
            // Nine timestamp indexes cover the model row and the related tables named below. The
            // new-timestamp array takes its length from this array, so the two always match.
            short[] arrCfgTimeStampIndex = new short[9];
            double[] arrNewCfgTimeStamp = new double[arrCfgTimeStampIndex.Length];
            bSuccessful = false;
            try
            {
                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Model_Deleted");
                arrCfgTimeStampIndex[1] = AOLSystemHelper.GetCfgTimeStampIndex("Variable_Deleted");
                arrCfgTimeStampIndex[2] = AOLSystemHelper.GetCfgTimeStampIndex("SigTIDMIDs");
                arrCfgTimeStampIndex[3] = AOLSystemHelper.GetCfgTimeStampIndex("ButtonModel");
                arrCfgTimeStampIndex[4] = AOLSystemHelper.GetCfgTimeStampIndex("CaseScripts");
                arrCfgTimeStampIndex[5] = AOLSystemHelper.GetCfgTimeStampIndex("ReadSupScripts");
                arrCfgTimeStampIndex[6] = AOLSystemHelper.GetCfgTimeStampIndex("Journals");
                arrCfgTimeStampIndex[7] = AOLSystemHelper.GetCfgTimeStampIndex("Xfiles");
                arrCfgTimeStampIndex[8] = AOLSystemHelper.GetCfgTimeStampIndex("Setup_EOModel");

                sCmd = "DELETE FROM MODELS WHERE ModelName='" + EscapeSqlText(sModelName) + "'";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = string.Format(Properties.Resources.FailedToDeleteModelErr, sModelName) + sErr;
                    goto EndRoutine;
                }

                string sWhere;
                sWhere = "ModelName='" + EscapeSqlText(sModelName) + "'";
                // bSuccessful comes from the delete check on ModelName.
                sErr = CheckDeleteCompletion("Models", "ModelName", sWhere, out bSuccessful);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheModelHasBeenDeletedSuccessfullyErr + sErr;
                    goto EndRoutine;
                }

                // Setup rows that point at this MID are reset to 0; for example, iMID 7 gives
                // UPDATE Setup SET EOModel=0 WHERE EOModel=7. This runs through ExecuteNonQuery
                // with no timestamp arrays.
                sCmd = "UPDATE Setup SET EOModel=0 WHERE EOModel=" + iMID.ToString();
                sErr = m_TheConfigObj.ExecuteNonQuery(Pw, sCmd);
                if (sErr.Length > 0)
                {
                    sErr = "Error encountered updating the EOModel field in the Setup table after model deletion.\r\n" + sErr;
                    goto EndRoutine;
                }

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;
                sErr = LogChange(string.Format(Properties.Resources.DeleteModelArgs, sModelName));
                if (sErr.Length > 0) goto EndRoutine;
                if (ModelGroupChanged != null)
                {
                    ModelGroupChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Renames a model by MID after reloading the model list and rejecting a name that is
        /// already present.
        /// </summary>
        public string RenameAModel(string sPw, int iMID, string sNameOld, string sNameNew)
        {
            string sErr = "";
            string sCmd;
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];

            try
            {
                // Reloads the model list, so that NameExists checks current names.
                sErr = GetModelList();
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRetrievingModelInformationErr + sErr;
                    goto EndRoutine;
                }

                // check if new name exists
                if (TheProjInfo.theModelGroup.NameExists(sNameNew))
                {
                     sErr = string.Format(Properties.Resources.ModelNameAlreadyExistsRenameFailed, sNameNew);
                     goto EndRoutine;
                }

                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Models_ModelName");
                sCmd = "UPDATE Models SET ModelName = '" + EscapeSqlText(sNameNew) + "' WHERE MID = " + iMID.ToString();
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRenamingAModelErr + sErr;
                    goto EndRoutine;
                }

                bool bSuccessfullCommit;

                CheckCommitCompletion("Models", "ModelName", "ModelName ='" + EscapeSqlText(sNameNew) + "'", out bSuccessfullCommit);

                // Follow-up updates run only if the new name is found in Models. The stored model
                // run inputs and snapshots are updated first, then the cached model group.
                if (bSuccessfullCommit)
                {
                    sErr = m_TheConfigObj.UpdateModelNameForModelRunInputsAndSnapshots(iMID, sNameOld, sNameNew);
                    if (sErr != "") goto EndRoutine;

                    // The cache is addressed by the MID converted to a string.
                    sErr = TheProjInfo.theModelGroup.RenameAModel(iMID.ToString(), sNameNew);
                    if (sErr.Length > 0)
                    {
                        sErr = Properties.Resources.ErrorEncounteredWhileRenamingModelInCacheErr + sErr;
                        goto EndRoutine;
                    }
                }
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.RenameModelTo, sNameOld, sNameNew));
                if (sErr.Length > 0) goto EndRoutine;
                if (ModelGroupChanged != null)
                {
                    ModelGroupChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Renames a tag by TID and marks the name as user entered. It updates the cached tag group
        /// only when the commit check finds the new name.
        /// </summary>
        public string RenameATag(string sPw, int iTID, string sNameOld, string sNameNew)
        {
            string sErr = "";
            string sCmd;
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];

            try
            {
                // Reloads the tag list, so that the duplicate-name check sees current names.
                sErr = GetTagList(false);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRetrievingTagInformationErr + sErr;
                    goto EndRoutine;
                }

                // check if new name exists
                if (TheProjInfo.theTagGroup.NameExists(sNameNew))
                {
                    sErr = string.Format(Properties.Resources.TagNameAlreadyExistsRenameFailed, sNameNew);
                    goto EndRoutine;
                }

                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("Tags_TagName");
                // TagNameUserEntered is set to '1' together with the name, following the same
                // <Field>UserEntered column pattern that EditATag builds.
                sCmd = "UPDATE Tags SET TagName = '" + EscapeSqlText(sNameNew) + "', [TagNameUserEntered] = '1' WHERE TID = " + iTID.ToString();
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileRenamingATagErr + sErr;
                    goto EndRoutine;
                }

                bool bSuccessfullCommit;

                CheckCommitCompletion("Tags", "TagName", "TagName ='" + EscapeSqlText(sNameNew) + "'", out bSuccessfullCommit);

                if (bSuccessfullCommit)
                {
                    // The cache rename receives both the old and the new name along with the TID.
                    sErr = TheProjInfo.theTagGroup.RenameATag(iTID.ToString(), sNameOld, sNameNew);
                    if (sErr.Length > 0)
                    {
                        sErr = Properties.Resources.ErrorEncounteredWhileRenamingATagInCacheErr + sErr;
                        goto EndRoutine;
                    }
                }

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                // Like EditATag, a tag rename also calls SetInputChangedFlag, which none of the
                // form or model methods here do.
                sErr = AppContentBase.SetInputChangedFlag();
                if (sErr != "") goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.RenameTagTo, sNameOld, sNameNew));
                if (sErr.Length > 0) goto EndRoutine;
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

        EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Renames a conditioned dataset through TheConfigObj, then moves ResultSets rows from the
        /// old dataset name to the new one. Each dataset name is derived from its file name by
        /// dropping the first 17 characters.
        /// </summary>
        public string RenameAConditionedDataset(string sDCRunName, string sOldFileName, string sNewFileName)
        {
            string sErr = "";
            string sCmd;
            short[] arrCfgTimeStampIndex = new short[1];
            double[] arrNewCfgTimeStamp = new double[1];
            bool bSuccessful;
            string oldDatasetName = string.Empty;
            string newDatasetName = string.Empty;

            try
            {
                // The file rename runs first and unconditionally. The checks after it decide only
                // whether ResultSets is updated, and each of them exits with an empty string, that
                // is, success.
                sErr = TheConfigObj.RenameConditionedDataset(sDCRunName, sOldFileName, sNewFileName);
                if (sErr != "") goto EndRoutine;
                if (string.IsNullOrEmpty(sDCRunName) || string.IsNullOrEmpty(sOldFileName) || string.IsNullOrEmpty(sNewFileName))
                    goto EndRoutine;
                // Both file names need at least 18 characters so that Substring(17) leaves at
                // least one. For example, a 20-character file name yields its last 3 characters as
                // the dataset name.
                if (sOldFileName.Length < 18 || sNewFileName.Length < 18)
                    goto EndRoutine;
                oldDatasetName = sOldFileName.Substring(17);
                newDatasetName = sNewFileName.Substring(17);

                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSETS_CONDITIONEDDATASETNAME");
                // Every ResultSets row that holds the old dataset name is switched to the new one
                // in a single statement.
                sCmd = "UPDATE ResultSets SET ConditionedDatasetName = '" + EscapeSqlText(newDatasetName) + "' WHERE ConditionedDatasetName = '" + EscapeSqlText(oldDatasetName) + "'";
                sErr = m_TheConfigObj.ExecuteCommand(base.Pw, sCmd, true, ref arrCfgTimeStampIndex, ref arrNewCfgTimeStamp);
                if (sErr.Length > 0)
                {
                    sErr = Properties.Resources.ErrorEncounteredWhileUpdatingConditionedDatasetNameInResultSetsErr + sErr;
                    goto EndRoutine;
                }

                CheckCommitCompletion("ResultSets", "Name", "Name ='" + EscapeSqlText(newDatasetName) + "'", out bSuccessful);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = AppContentBase.SetInputChangedFlag();
                if (sErr != "") goto EndRoutine;

                sErr = LogChange(string.Format(Properties.Resources.RenameConditionedDatasetNameTo, oldDatasetName, newDatasetName));
                if (sErr.Length > 0) goto EndRoutine;
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Deletes the named conditioned datasets through TheConfigObj and zeroes the DCRun's
        /// epsilon maxima. It then removes the ResultSets rows that referenced those datasets and
        /// prunes snapshots and model run inputs that are no longer referenced. The model run input
        /// cache is cleared on every exit.
        /// </summary>
        public string DeleteConditionedDatasets(string sPw, string DCRunName, string[] arrDatasetsNames)
        {
            string sErr = "";
            string sErrSecondly = "";
            string[] arrCmds;
            short[] arrCfgTimeStampIndex = new short[4];
            string sCmd;
        
            try
            {
                sErr = TheConfigObj.DeleteDatasetByNameOrTimestamp(DCRunName, arrDatasetsNames);
                if (sErr != "") goto EndRoutine;

                // The three MaxEpsilon columns of the named DCRun are zeroed with a plain
                // ExecuteNonQuery, so their timestamps are set separately just below.
                sCmd = string.Format("Update DCRuns Set MaxEpsilonAll = 0, MaxEpsilonPerHour = 0, MaxEpsilonPerDay = 0 WHERE Name='{0}'", EscapeSqlText(DCRunName));
                sErr = m_TheConfigObj.ExecuteNonQuery(base.Pw, sCmd);
                if (sErr != "") goto EndRoutine;
                // Each of the three timestamps is set to -1 directly in AOLSystemHelper rather
                // than through the database write.
                AOLSystemHelper.SetCfgTimeStampByIndex(AOLSystemHelper.GetCfgTimeStampIndex("DCRUNS_MAXEPSILONALL"), -1);
                AOLSystemHelper.SetCfgTimeStampByIndex(AOLSystemHelper.GetCfgTimeStampIndex("DCRUNS_MAXEPSILONPERDAY"), -1);
                AOLSystemHelper.SetCfgTimeStampByIndex(AOLSystemHelper.GetCfgTimeStampIndex("DCRUNS_MAXEPSILONPERHOUR"), -1);

                // Four indexes go with the delete batch: the dataset-name column and the deletion
                // entries for result sets, snapshots and model run inputs.
                arrCfgTimeStampIndex[0] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSETS_CONDITIONEDDATASETNAME");
                arrCfgTimeStampIndex[1] = AOLSystemHelper.GetCfgTimeStampIndex("ResultSet_Deleted");
                arrCfgTimeStampIndex[2] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshot_Deleted");
                arrCfgTimeStampIndex[3] = AOLSystemHelper.GetCfgTimeStampIndex("ModelRunInput_Deleted");

                List<string> collectCmds = new List<string>();

                // Builds one DELETE per dataset name, with single quotes doubled inline, so Run'A
                // becomes ConditionedDatasetName='Run''A'. An empty array gives an empty command
                // list.
                for (int i = 0; i < arrDatasetsNames.Length; i++)
                {
                    collectCmds.Add("DELETE FROM ResultSets WHERE ConditionedDatasetName='" + arrDatasetsNames[i].Replace("'", "''") + "'");
                }
                arrCmds = collectCmds.ToArray();

                sErr = m_TheConfigObj.ExecuteCmdsWithTS(base.Pw, ref arrCmds, ref arrCfgTimeStampIndex);
                if (sErr != "") goto EndRoutine;

                // Pruning runs after the ResultSets rows are gone, snapshots first and then model
                // run inputs.
                sErr = RemoveUnreferencedSnapshots();
                if (sErr != "") goto EndRoutine;

                sErr = RemoveUnreferencedModelRunInputs();
                if (sErr != "") goto EndRoutine;

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto EndRoutine;

                sErr = AppContentBase.SetInputChangedFlag();
                if (sErr != "") goto EndRoutine;

                // Two fixed log entries are written, one for the datasets and one for the result
                // sets.
                sErr = LogChange("Delete conditioned datasets.");
                if (sErr.Length > 0) goto EndRoutine;

                sErr = LogChange("Delete ResultSets.");
                if (sErr.Length > 0) goto EndRoutine;
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            // ClearModelRunInputCache runs on every path, including after an exception. Its error
            // is reported only when the main work succeeded, so the first error is the one
            // returned.
            EndRoutine:
            sErrSecondly = ClearModelRunInputCache();
                 
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            else if (sErrSecondly != "")
            {
                sErr = sErrSecondly + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Finds ResultSets rows whose ConditionedDatasetName is in the given list. Their IDs and
        /// names are returned as parallel string arrays in row order. A null input returns success
        /// with both outputs left null.
        /// </summary>
        public string GetDatasetsReferencedResultSets(string[] arrDCRunNames, out string[] arrResultSetIDs, out string[] arrResultSetNames)
        {
            string sErr = "";
            string sCmd = string.Empty;
            arrResultSetIDs = null;
            arrResultSetNames = null;

            try
            {
                if (arrDCRunNames == null) goto EndRoutine;

                // Each entry is quoted and escaped for the IN list, so {"A", "B"} gives
                // ConditionedDatasetName IN ('A', 'B' ).
                string[] arrDatasetName = arrDCRunNames.Select(x => "'" + EscapeSqlText(x) + "'").ToArray();
                sCmd = "SELECT ResultSetID, Name FROM ResultSets WHERE ConditionedDatasetName IN (" + string.Join(", ", arrDatasetName) + " )";

                DataTable dtRet;
                sErr = TheConfigObj.GetCliRS(base.Pw, sCmd, out dtRet);
                // On any error path both outputs remain null, because they are assigned only after
                // every row has been read.
                if (sErr.Length > 0) goto EndRoutine;

                List<string> collArrResultSetIDs = new List<string>();
                List<string> collarrResultSetNames = new List<string>();
                // Both lists are filled from the same row, so index i of the IDs matches index i
                // of the names. A DBNull value becomes an empty string through ToString.
                foreach (DataRow dr in dtRet.Rows)
                {
                    collArrResultSetIDs.Add(dr["ResultSetID"].ToString());
                    collarrResultSetNames.Add(dr["Name"].ToString());
                }

                arrResultSetIDs = collArrResultSetIDs.ToArray();
                arrResultSetNames = collarrResultSetNames.ToArray();
            }
            catch (Exception e)
            {
                sErr = e.Message + "\r\n" + e.StackTrace;
                goto EndRoutine;
            }

            EndRoutine:
            if (sErr.Length > 0)
            {
                sErr = sErr + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
    }
}
