/*
 * Applies management-console edits to the project configuration database and keeps the in-memory
 * project cache in step with them. The rename methods check the new name against the cache, run an
 * UPDATE through the config object under a config timestamp index, and check that the commit took
 * effect with CheckCommitCompletion. Only after that check do they rename the cached object, then
 * set the database change timestamp, raise the input-changed flag and log the change. The order
 * setters do the update, timestamp and flag only. The three bulk setters stage value/TID pairs in
 * the textTags table, using a format file and a data file in the project work folder, check the
 * row counts, and then join textTags into Tags. Every method returns an empty string on success
 * and otherwise an error message that ends with the routine name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AOLUtils;
using AOLLocalization.Properties;

namespace AlbeDex.WindowsClientAppContent
{
   public partial class WinAppContent: ClientAppContent, IWinAppContent
   {
      /// <summary>
      /// Turns an id or order value that arrives as text into a canonical integer literal, so it
      /// can be appended to SQL without quotes. Bad input throws instead of reaching the SQL text,
      /// and each caller's catch block turns that exception into its returned message.
      /// </summary>
      private static string ToSqlInteger(string sValue)
      {
         // NumberStyles.Integer allows surrounding whitespace and one leading sign, nothing else.
         // For example, " 0042 " gives 42 and then "42", and "+7" gives "7". Null becomes "" and
         // throws FormatException; "12a" also throws FormatException; a value outside the long
         // range throws OverflowException.
         long lValue = long.Parse((sValue ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
         return lValue.ToString(CultureInfo.InvariantCulture);
      }

      #region "Management Console Commands"
      /// <summary>
      /// Renames a DC run in the database and in the cache. Result sets whose conditioned dataset
      /// name depends on the old run name are renamed in the same command batch. It returns "" on
      /// success; any failing step jumps to SubEnd with its message, and the steps after it are not
      /// run.
      /// </summary>
      public string RenameDCRUNS(string sPw, int dcRunid, string sOldName, string sNewName)
      {
         string sMsg = "";
         try
         {
            // Any pending DC run update must finish before the name check, so that NameExists sees
            // current cache contents.
            sMsg = CompleteDCRunUpdate();
            if (sMsg.Length > 0) goto SubEnd;

            bool bIsDCRunNameExist;
            sMsg = TheProjInfo.theDCRunsGroup.NameExists(sNewName, out bIsDCRunNameExist);
            if (sMsg.Length > 0) goto SubEnd;

            // A name already taken stops the rename before the cache or the database is touched.
            if (bIsDCRunNameExist)
            {
               sMsg = String.Format(Resources.DCRunNameAlreadyExistsRenameFailed, sNewName);
               goto SubEnd;
            }

            // The list of run names is taken from the cache before anything is renamed.
            // RenameADCRun receives this list of names as they were before the rename.
            List<string> arrOldNames = TheProjInfo.theDCRunsGroup.dicDCRunByName.Keys.ToList();

            sMsg = CompleteResultSetUpdate();
            if (sMsg.Length > 0) goto SubEnd;

            // Maps each distinct upper-cased conditioned dataset name to an empty value.
            // RenameADCRun gets this map by ref, and later only entries whose value is no longer
            // blank produce an UPDATE.
            Dictionary<string, string> dicConditionedDataset = new Dictionary<string, string>();
            foreach (ResultSet objResult in TheProjInfo.theResultSetsGroup.dicResultSet.Values)
            {
               // Upper-casing makes the key case-insensitive. Result sets named "abc" and "ABC"
               // share one key, so the map never holds duplicates and Add cannot throw.
               string strConditionedDataset = objResult.ConditionedDatasetName.ToUpper();
               if (!dicConditionedDataset.ContainsKey(strConditionedDataset))
                  dicConditionedDataset.Add(strConditionedDataset, "");
            }

            // The old run's input is removed from the cache before the config object renames it.
            sMsg = RemoveDCRunInputFromCache(sOldName);
            if (sMsg != "") goto SubEnd;

            sMsg = TheConfigObj.RenameADCRun(arrOldNames, ref dicConditionedDataset, sOldName, sNewName);
            if (sMsg != "") goto SubEnd;

            // Rebuild the timestamps for DCRUNS and RESULTSETS tables queries.
            short[] arrCfgTimeIndices;
            double[] arrCfgTimeStamps;
            // The arrays hold one slot for the DCRuns name index, plus a second slot only when
            // there is at least one dataset key. For example, result sets named "a", "A" and "b"
            // give the keys "A" and "B", a count of 2, and arrays of length 2. With no result sets
            // the count is 0 and the length is 1.
            if (dicConditionedDataset.Count > 0)
            {
               arrCfgTimeIndices = new short[2];
               arrCfgTimeStamps = new double[2];
            }
            else
            {
               arrCfgTimeIndices = new short[1];
               arrCfgTimeStamps = new double[1];
            }
            List<string> lstSQLUpdateCmds = new List<string>();

            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("DCRuns_Name");
            if (dicConditionedDataset.Count > 0)
               arrCfgTimeIndices[1] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSETS_CONDITIONEDDATASETNAME");

            // Fills the timestamp array for the chosen indices. A failure here stops the rename
            // before any SQL runs.
            sMsg = AOLSystemHelper.GetCfgTimeStampsByIndices(arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;

            // The dataset map is matched again for each result set, so every result set whose
            // upper-cased dataset name got a non-blank new value gets its own UPDATE, keyed by
            // ResultSetID. Single quotes are doubled: O'Brien becomes 'O''Brien'.
            foreach (ResultSet objResult in TheProjInfo.theResultSetsGroup.dicResultSet.Values)
            {
               string strConditionedDataset = objResult.ConditionedDatasetName.ToUpper();
               if (dicConditionedDataset.ContainsKey(strConditionedDataset) &&
                  !string.IsNullOrWhiteSpace(dicConditionedDataset[strConditionedDataset]))
               {
                  lstSQLUpdateCmds.Add("UPDATE ResultSets SET ConditionedDatasetName = '" +
                     dicConditionedDataset[strConditionedDataset].Replace("'", "''") + 
                     "' WHERE ResultSetID=" + objResult.ResultSetID.ToString());
               }
            }
            // The DCRuns row update is added last, after all result set updates. It marks the name
            // as user-entered and uses the integer run id directly.
            lstSQLUpdateCmds.Add("UPDATE DCRuns SET Name = '" + sNewName.Replace("'", "''") + "', [NameUserEntered] = '1' WHERE DCRunID = " + dcRunid.ToString());
            string[] arrCmds = lstSQLUpdateCmds.ToArray();
            // All collected commands go through one call together with the timestamp indices, so
            // the dataset renames and the run rename are submitted as a single batch.
            sMsg = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCfgTimeIndices);
            if (sMsg.Length > 0) goto SubEnd;

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            CheckCommitCompletion("DCRuns", "Name", "Name ='" + sNewName.Replace("'", "''") + "'", out bCommitCompleted);
            // The cache is renamed only when the check reports the new name as committed. If it
            // reports not committed, the cache keeps the old name and the method still continues
            // to the timestamp, flag and log steps.
            if (bCommitCompleted)
            {
               sMsg = TheProjInfo.theDCRunsGroup.RenameDCRun(dcRunid.ToString(), sOldName, sNewName);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingADCRunInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;

            // The message returned by LogChange becomes the method's result, so a logging failure
            // is reported even though the database rename has already happened.
            sMsg = LogChange(String.Format(Resources.RenameDCRunTo, sOldName, sNewName));
         }
         catch (Exception ex)
         {
            // Any exception, including one from ToSqlInteger, turns into a message that carries
            // the stack trace.
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         // Every early exit lands here. A non-empty message gets the declaring type and method
         // signature appended so the caller can tell which routine failed.
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Renames a run sequence. The order of steps matches the DC run rename, but the name check
      /// is a plain boolean check on the sequence cache and the row is chosen by SeqID.
      /// </summary>
      public string RenameASequence(string sPw, string sSeqId, int iMID, string sOldSeqName, string sNewSeqName)
      {
         string sMsg = "";
         try
         {
            if (TheProjInfo.theRunSequencesGroup.RunSeqNameExists(sNewSeqName))
            {
               sMsg = String.Format(Resources.SequenceNameAlreadyExistsRenameFailed, sNewSeqName);
               goto SubEnd;
            }

            //rename in DB, all child sequences with matching schedules will also be renamed in this commit
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("RUNSEQUENCES_NAME");
            // sSeqId must parse as an integer; otherwise ToSqlInteger throws and the catch returns
            // the parse error before any SQL runs.
            string sSQLCmd = "UPDATE RUNSEQUENCES SET Name = '" + sNewSeqName.Replace("'", "''") + "', [NameUserEntered] = '1' WHERE SeqID = " + ToSqlInteger(sSeqId);
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRenamingASequenceErr + sMsg;
               goto SubEnd;
            }

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            // The check is limited to the given MID, so a sequence with the same name under
            // another MID does not count as a confirmed commit.
            CheckCommitCompletion("RUNSEQUENCES", "Name", "Name ='" + sNewSeqName.Replace("'", "''") + "' AND MID=" + iMID.ToString(), out bCommitCompleted);
            if (bCommitCompleted)
            {
               // The cache rename gets the id text exactly as passed in, not its parsed form.
               sMsg = TheProjInfo.theRunSequencesGroup.RenameASequence(sSeqId, sOldSeqName, sNewSeqName);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingASequenceInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;
            sMsg = LogChange(String.Format(Resources.RenameRunSequenceTo, sOldSeqName, sNewSeqName));
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Renames a result set by ResultSetID. It runs the same steps as the sequence rename: name
      /// check, UPDATE, commit check, cache rename, timestamp, flag and log.
      /// </summary>
      public string RenameAResultset(string sPw, string resultSetId, string sOldSeqName, string sNewSeqName)
      {
         string sMsg = "";
         try
         {
            if (TheProjInfo.theResultSetsGroup.ResultSetNameExists(sNewSeqName))
            {
               sMsg = String.Format(Resources.ResultSetNameAlreadyExistsRenameFailed, sNewSeqName);
               goto SubEnd;
            }

            //rename in DB, all child schedule-mapping records will also be renamed in this commit
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSETS_NAME");
            string sSQLCmd = "UPDATE RESULTSETS SET Name = '" + sNewSeqName.Replace("'", "''") + "', [NameUserEntered] = '1' WHERE ResultSetID = " + ToSqlInteger(resultSetId);
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRenamingAResultSetErr + sMsg;
               goto SubEnd;
            }

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            // The check matches on the new name alone, because the name check above keeps result
            // set names unique in the cache.
            CheckCommitCompletion("RESULTSETS", "Name", "Name ='" + sNewSeqName.Replace("'", "''") + "'", out bCommitCompleted);
            if (bCommitCompleted)
            {
               sMsg = TheProjInfo.theResultSetsGroup.RenameAResultSet(resultSetId, sOldSeqName, sNewSeqName);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingAResultSetInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;
            sMsg = LogChange(String.Format(Resources.RenameResultSetTo, sOldSeqName, sNewSeqName));
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Renames a snapshot. The rename happens in three places, in this order: the snapshot file,
      /// the Snapshots row, and then the cache.
      /// </summary>
      public string RenameSnapshots(string sPw, int SnapshotID, string sNameOld, string sNameNew)
      {
         string sMsg = "";
         try
         {
            // GetTagList(false) must succeed before the name check. Its failure is reported with
            // the snapshot-retrieval message.
            sMsg = GetTagList(false);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRetrievingSnapshotInformationErr + sMsg;
               goto SubEnd;
            }

            if (TheProjInfo.theSnapshotsGroup.NameExists(sNameNew))
            {
               sMsg = String.Format(Resources.SnapshotNameAlreadyExistsRenameFailed, sNameNew);
               goto SubEnd;
            }

            // The snapshot file is renamed first. The database row is updated only if the file
            // rename returns "".
            sMsg = m_TheConfigObj.RenameSnapshotFile(sNameOld, sNameNew);
            if (sMsg != "") goto SubEnd;

            //rename in DB
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshots_Name");
            string sSQLCmd = "UPDATE Snapshots SET Name = '" + sNameNew.Replace("'", "''") + "', [NameUserEntered]=1 WHERE SnapshotID = " + SnapshotID.ToString();
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRenamingASnapshotErr + sMsg;
               goto SubEnd;
            }

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            // The filter qualifies the column with the table name, and the new name is escaped the
            // same way as in the UPDATE.
            CheckCommitCompletion("Snapshots", "Snapshots", "Snapshots.Name ='" + sNameNew.Replace("'", "''") + "'", out bCommitCompleted);
            if (bCommitCompleted)
            {
               sMsg = TheProjInfo.theSnapshotsGroup.RenameSnapshotName(SnapshotID.ToString(), sNameOld, sNameNew);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingASnapshotInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;
            sMsg = LogChange(String.Format(Resources.RenameSnapshotTo, sNameOld, sNameNew));
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Renames a results plot in the RESULTSPLOTS table, matching the row on its ID column with
      /// the parsed resultSetId. The steps are the same as for the other renames.
      /// </summary>
      public string RenameAResultsPlots(string sPw, string resultSetId, string sOldRSName, string sNewRSName)
      {
         string sMsg = "";
         try
         {
            if (TheProjInfo.theResultsPlotsGroup.ResultsPlotNameExist(sNewRSName))
            {
               sMsg = String.Format(Resources.ResultsPlotsNameAlreadyExistsRenameFailed, sNewRSName);
               goto SubEnd;
            }

            //rename in DB, all child schedule-mapping records will also be renamed in this commit
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("RESULTSPLOTS_NAME");
            string sSQLCmd = "UPDATE RESULTSPLOTS SET Name = '" + sNewRSName.Replace("'", "''") + "', [NameUserEntered] = '1' WHERE ID = " + ToSqlInteger(resultSetId);
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRenamingAResultSetErr + sMsg;
               goto SubEnd;
            }

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            CheckCommitCompletion("RESULTSPLOTS", "Name", "Name ='" + sNewRSName.Replace("'", "''") + "'", out bCommitCompleted);
            if (bCommitCompleted)
            {
               // The cache rename here takes only the id and the new name; the old name is used
               // only in the log text.
               sMsg = TheProjInfo.theResultsPlotsGroup.RenameAResultSet(resultSetId, sNewRSName);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingAResultSetInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;
            sMsg = LogChange(String.Format(Resources.RenameResultSetTo, sOldRSName, sNewRSName));
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Sets the display order of run sequences by name. It does not check commit completion,
      /// update the cache or log the change.
      /// </summary>
      public string ReSetRunSequencesOrder(string sPw, string order, string name)
      {
         string sMsg = "";
         try
         {
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("RunSequences_Order");
            // The WHERE clause matches on Name, so every RunSequences row with that name gets the
            // new order. [Order] is bracketed because ORDER is a reserved word in T-SQL. A
            // non-integer order throws before the command is built.
            string sSQLCmd = "UPDATE RunSequences SET [Order] = " + ToSqlInteger(order) + " WHERE Name = '" + name.Replace("'", "''") + "'";
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileResetingRunSequencesOrderErr + sMsg;
               goto SubEnd;
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            // The flag call's message is the method's final result.
            sMsg = SetInputChangedFlag();
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Sets the order of one result set. Both the order and the id must parse as integers, and
      /// neither the cache nor the log is touched.
      /// </summary>
      public string SetResultSetOrder(string sPw, string order, string id)
      {
         string sMsg = "";
         try
         {
            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("ResultSets_Order");
            // For example, order " 3" and id "15" produce "UPDATE ResultSets SET [Order] = 3 WHERE
            // ResultSetID = 15".
            string sSQLCmd = "UPDATE ResultSets SET [Order] = " + ToSqlInteger(order) + " WHERE ResultSetID = " + ToSqlInteger(id);
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileResetingResultSetOrderErr + sMsg;
               goto SubEnd;
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Renames a variable within one model, identified by iMID. It refreshes the variable list
      /// before checking the name, so the check uses current data.
      /// </summary>
      public string RenameAVariable(string sPw, string sVarID, string sModelName, int iMID, string sOldNameInDB, string sNewNameInDB)
      {
         string sMsg = "";
         try
         {
            sMsg = GetVarList();
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRetrievingModelInformationErr + sMsg;
               goto SubEnd;
            }
            // Uniqueness is checked per model, so the same variable name may exist under a
            // different MID.
            if (TheProjInfo.theVarGroup.VariableExists(iMID, sNewNameInDB))
            {
               sMsg = String.Format(Resources.VariableNameForModelAlreadyExists, sNewNameInDB, sModelName);
               goto SubEnd;
            }

            short[] arrCfgTimeIndices = new short[1];
            double[] arrCfgTimeStamps = new double[1];
            arrCfgTimeIndices[0] = AOLSystemHelper.GetCfgTimeStampIndex("Variables_Name");
            string sSQLCmd = "UPDATE Variables SET Name = '" + sNewNameInDB.Replace("'", "''") + "', [NameUserEntered] = '1' WHERE VarID = " + ToSqlInteger(sVarID);
            sMsg = m_TheConfigObj.ExecuteCommand(sPw, sSQLCmd, true, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0)
            {
               sMsg = Resources.ErrorEncounteredWhileRenamingAVariableErr + sMsg;
               goto SubEnd;
            }

            //To confirm the commit has the desired effect and realize.
            bool bCommitCompleted;
            // Both the name and the MID must match for the rename to count as committed.
            CheckCommitCompletion("Variables", "Name", "Name ='" + sNewNameInDB.Replace("'", "''") + "' AND MID=" + iMID.ToString(), out bCommitCompleted);
            if (bCommitCompleted)
            {
               sMsg = TheProjInfo.theVarGroup.RenameAVariable(sVarID, sModelName, iMID, sOldNameInDB, sNewNameInDB);
               if (sMsg.Length > 0)
               {
                  sMsg = Resources.ErrorEncounteredWhileRenamingAVariableInCacheErr + sMsg;
                  goto SubEnd;
               }
            }

            // now EOD
            sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            if (sMsg.Length > 0) goto SubEnd;

            sMsg = SetInputChangedFlag();
            if (sMsg != "") goto SubEnd;
            // For the log text, AOLConstants.DoubleQuoteReplacement in stored names is turned back
            // into a real double quote, while the database and the cache keep the replaced form.
            sMsg = LogChange(String.Format(Resources.RenameVariableToForModel, sOldNameInDB.Replace(AOLConstants.DoubleQuoteReplacement, "\""),sNewNameInDB.Replace(AOLConstants.DoubleQuoteReplacement, "\""), sModelName));
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Sets the Validated flag and the current CIMIO device, source, unit and format on many tags
      /// at once. The pairs are first staged in textTags and then joined into Tags by TID. Each
      /// tuple's Item1 is written in the Validated column and Item2 in the TID column. No cache
      /// update, change timestamp or log is done here.
      /// </summary>
      public string SetAllCIMIIO(List<Tuple<string, string>> tidValidatedMap)
      {
         string sMsg = "";
         short[] arrCfgTimeIndices = new short[1];
         double[] arrCfgTimeStamps = new double[1];
         try
         {
            string sSQLCmd;
            //Clear all existing rows in the table.
            sSQLCmd = "DELETE FROM textTags";
            // textTags is emptied first so that the count check after the insert sees only rows
            // from this call.
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;

            //To commit change of clearing table and confirm is fully realized.
            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            // An expected count of 0 confirms that the clear was committed before the bulk insert
            // starts.
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, 0);
            if (sMsg != "") goto SubEnd;

            //A workaround to fix the possible "Insufficient memory resources" error in bulk insert.
            //bulk insert will have a strange error when inserting from string builder. 
            string sProjFolder = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
            string schema;
            sMsg = SQLDBUtils.GetSQLSchemaForTextTagsBulkInsert(AOLConstants.StringSemicolon, out schema);
            if (sMsg != "") goto SubEnd;
            // Schema.fmt is shared by name with the other bulk setters and is deleted and
            // rewritten on each call, so it always matches the current schema.
            string schemaFile = Path.Combine(sProjFolder, "Schema.fmt");
            if (File.Exists(schemaFile)) File.Delete(schemaFile);
            sMsg = FileFolderUtils.PutFileContentWithEncoding(schemaFile, Encoding.Default, schema);
            if (sMsg.Length > 0) goto SubEnd;

            // Create txt data file to be bulk insert into tags.
            StringBuilder sbparams = new StringBuilder();
            // This header line is skipped by firstrow = 2; it only labels the columns in the order
            // of the format file.
            sbparams.Append("Validated;TID");

            for (int i = 0; i < tidValidatedMap.Count; i++)
            {
               // Each pair becomes one CRLF-separated line of semicolon-separated values. For
               // example, ("1", "105") becomes "1;105". An empty list writes only the header, so 0
               // rows are inserted and nothing is updated.
               sbparams.Append("\r\n" + tidValidatedMap[i].Item1 + AOLConstants.StringSemicolon + tidValidatedMap[i].Item2);
            }

            string sFileName = Path.Combine(sProjFolder, "allcimio.txt");
            if (File.Exists(sFileName)) File.Delete(sFileName);

            sMsg = FileFolderUtils.PutFileContent(sFileName, sbparams.ToString());
            if (sMsg.Length > 0) goto SubEnd;

            //Run bulk insert and do a post check.
            sSQLCmd = String.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',  firstrow = 2, FORMATFILE  = '{1}')", sFileName, schemaFile);
            // The paths are inserted unescaped into the BULK INSERT text. The row terminator is
            // given as the escape text \r\n, which matches the CRLF separators written above.
            sMsg = m_TheConfigObj.ExecuteNonQuery(Pw, sSQLCmd);
            if (sMsg.Length > 0) goto SubEnd;

            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            // The staged row count must equal the number of input pairs. Any difference is
            // returned as an error before Tags is changed.
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, tidValidatedMap.Count);
            if (sMsg != "") goto SubEnd;

            // Every matched tag gets the same current CIMIO values, with null treated as "" and
            // quotes doubled, and each value is flagged as user-entered with -1. Validated comes
            // per row from textTags, and only tags whose TID appears in textTags are changed.
            sSQLCmd = "UPDATE Tags SET CIMIODevice='" + (m_CurrentDevice ?? "").Replace("'", "''") + "', CIMIODeviceUserEntered=-1, " +
                      "CIMIOSource='" + (m_CurrentSource ?? "").Replace("'", "''") + "', CIMIOSourceUserEntered=-1, CIMIOUnit='" + (m_CurrentUnit ?? "").Replace("'", "''") + "', " +
                      "CIMIOUnitUserEntered=-1, CIMIOFormat='" + (m_CurrentFormat ?? "").Replace("'", "''") + "', CIMIOFormatUserEntered=-1, " +
                      "Validated=textTags.Validated " +
                      "FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Sets UseDSForOnline per tag in bulk, with the same stage-count-join steps as SetAllCIMIIO.
      /// Item1 carries the UseDSForOnline value and Item2 the TID.
      /// </summary>
      public string SetAllUseDSForOnline(List<Tuple<string, string>> tidAndValues)
      {
         string sMsg = "";
         short[] arrCfgTimeIndices = new short[1];
         double[] arrCfgTimeStamps = new double[1];
         try
         {
            string sSQLCmd;
            //Clear all existing rows in the table.
            sSQLCmd = "DELETE FROM textTags";
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;

            //To commit change of clearing table and confirm is fully realized.
            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, 0);
            if (sMsg != "") goto SubEnd;

            //A workaround to fix the possible "Insufficient memory resources" error in bulk insert.
            //bulk insert will have a strange error when inserting from string builder. 
            string sProjFolder = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
            string schema;
            sMsg = SQLDBUtils.GetSQLSchemaForUseDSForOnlineBulkInsert(AOLConstants.StringSemicolon, out schema);
            if (sMsg != "") goto SubEnd;
            string schemaFile = Path.Combine(sProjFolder, "Schema.fmt");
            if (File.Exists(schemaFile)) File.Delete(schemaFile);
            sMsg = FileFolderUtils.PutFileContentWithEncoding(schemaFile, Encoding.Default, schema);
            if (sMsg.Length > 0) goto SubEnd;

            // Create txt data file to be bulk insert into tags.
            StringBuilder sbparams = new StringBuilder();
            // The header order must match the UseDSForOnline format file, because firstrow = 2
            // skips only this line and does not map the columns.
            sbparams.Append("UseDSForOnline;TID");

            for (int i = 0; i < tidAndValues.Count; i++)
            {
               sbparams.Append("\r\n" + tidAndValues[i].Item1 + AOLConstants.StringSemicolon + tidAndValues[i].Item2);
            }

            string sFileName = Path.Combine(sProjFolder, "allUseDsForOnline.txt");
            if (File.Exists(sFileName)) File.Delete(sFileName);

            sMsg = FileFolderUtils.PutFileContent(sFileName, sbparams.ToString());
            if (sMsg.Length > 0) goto SubEnd;

            //Run bulk insert and do a post check.
            sSQLCmd = String.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',  firstrow = 2, FORMATFILE  = '{1}')", sFileName, schemaFile);
            sMsg = m_TheConfigObj.ExecuteNonQuery(Pw, sSQLCmd);
            if (sMsg.Length > 0) goto SubEnd;

            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            // The staged rows are checked against the input count before Tags is touched.
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, tidAndValues.Count);
            if (sMsg != "") goto SubEnd;

            // Copies each staged value into the tag with the same TID and marks it as
            // user-entered; tags without a staged row keep their value.
            sSQLCmd = "UPDATE Tags SET UseDSForOnline=textTags.UseDSForOnline, UseDSForOnlineUserEntered=-1 "+
                      "FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      /// <summary>
      /// Sets SSTimeSpan per tag in bulk, using the timespan format file and its own data file,
      /// with the same clear, insert, count-check and join steps as the other bulk setters.
      /// </summary>
      public string SetAllSSDTimespan(List<Tuple<string, string>> tidAndValues)
      {
         string sMsg = "";
         short[] arrCfgTimeIndices = new short[1];
         double[] arrCfgTimeStamps = new double[1];
         try
         {
            string sSQLCmd;
            //Clear all existing rows in the table.
            sSQLCmd = "DELETE FROM textTags";
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;

            //To commit change of clearing table and confirm is fully realized.
            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, 0);
            if (sMsg != "") goto SubEnd;

            //Setup an input format file to avoid exceeding the buffer limit in the insert statement.
            string sProjFolder = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
            string schema;
            sMsg = SQLDBUtils.GetSQLSchemaForTimespanBulkInsert(AOLConstants.StringSemicolon, out schema);
            if (sMsg != "") goto SubEnd;
            string schemaFile = Path.Combine(sProjFolder, "Schema.fmt");
            if (File.Exists(schemaFile)) File.Delete(schemaFile);
            sMsg = FileFolderUtils.PutFileContentWithEncoding(schemaFile, Encoding.Default, schema);
            if (sMsg.Length > 0) goto SubEnd;

            // Create txt data file to be bulk insert into tags.
            StringBuilder sbparams = new StringBuilder();
            // Item1 supplies the SSTimeSpan column and Item2 the TID, in that order on each data
            // line.
            sbparams.Append("SSTimeSpan;TID");

            for (int i = 0; i < tidAndValues.Count; i++)
            {
               sbparams.Append("\r\n" + tidAndValues[i].Item1 + AOLConstants.StringSemicolon + tidAndValues[i].Item2);
            }

            string sFileName = Path.Combine(sProjFolder, "allTimespans.txt");
            if (File.Exists(sFileName)) File.Delete(sFileName);

            sMsg = FileFolderUtils.PutFileContent(sFileName, sbparams.ToString());
            if (sMsg.Length > 0) goto SubEnd;

            //Run bulk insert and do a post check.
            sSQLCmd = String.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',  firstrow = 2, FORMATFILE  = '{1}')", sFileName, schemaFile);
            sMsg = m_TheConfigObj.ExecuteNonQuery(Pw, sSQLCmd);
            if (sMsg.Length > 0) goto SubEnd;

            sSQLCmd = "SELECT COUNT(*) As MyCount FROM textTags";
            sMsg = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSQLCmd, tidAndValues.Count);
            if (sMsg != "") goto SubEnd;

            // Only tags whose TID appears in textTags get the new SSTimeSpan, and the user-entered
            // flag is set to -1 for each of them.
            sSQLCmd = "UPDATE Tags SET SSTimeSpan=textTags.SSTimeSpan, SSTimeSpanUserEntered=-1 " +
                      "FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
            // The last command's message is the method's result. Success returns "" without
            // setting the change timestamp or the input-changed flag.
            sMsg = m_TheConfigObj.ExecuteCommand(Pw, sSQLCmd, false, ref arrCfgTimeIndices, ref arrCfgTimeStamps);
            if (sMsg.Length > 0) goto SubEnd;
         }
         catch (Exception ex)
         {
            sMsg = ex.Message + "\r\n" + ex.StackTrace;
         }
         SubEnd:
         if (sMsg.Length > 0) sMsg += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         return sMsg;
      }
      #endregion
   }
}
