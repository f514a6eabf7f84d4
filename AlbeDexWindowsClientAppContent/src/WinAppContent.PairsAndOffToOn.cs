using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Data;
using BelneLia.AlbeDex.RemotingHelper;
using BelneLia.AspenCxs;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using AOLLocalization.Properties;


namespace AlbeDex.WindowsClientAppContent
{
   /// <summary>
   /// Client logical application content class for Windows-based client applications. 
   /// This class extends the base class ClientAppContent.
   /// </summary>
   public partial class WinAppContent : ClientAppContent, IWinAppContent
   {
      #region Wrappers

          /// <summary>
          /// Wrapper for AOLConfig.UpdateUnitsByUnitsInModel
          /// </summary>
          /// <param name="sSQLs">Array of SQL statements. Use Unknown for unknown unit.</param>
          /// <returns></returns>
         public string UpdateUnitsByUnitsInModel(string sSQLs)
         {
            string sMsg = "";
            string sUpdate = "";

            try
            {
               // A failure from the configuration object skips both the change log and the time
               // stamp, and its message goes straight to the tail through errH.
               if ((sMsg = m_TheConfigObj.UpdateUnitsByUnitsInModel(Pw, sSQLs)).Length > 0)
               {
                  goto errH;
               }

               string sChg = "Variable units have been updated using units in model.";
               // The log result is kept apart from sMsg because it is not an error: on success it
               // becomes the returned text, so a caller can get a non-empty string even when
               // nothing failed.
               sUpdate = LogChange(sChg);
               
               // From here only this call decides the error path. If it fails, its message
               // replaces the log text; if it succeeds, sMsg stays empty and the log text is
               // returned at the tail.
               if ((sMsg = m_TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            // Shared exit: an error message takes precedence over the log text, and whichever is
            // returned gets the Routine= suffix naming this class and method.
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }
            else if (sUpdate.Length > 0)
            {
               sMsg = sUpdate + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Wrapper for m_Off2OnMessageQueue.GetAllElements.
         /// </summary>
         /// <param name="arrMsg"></param>
         /// <param name="nMsg"></param>
         /// <returns></returns>
         public string GetAllElementsFromOff2OnMsgQueue(out string[] arrMsg, out int nMsg)
         {
            string sMsg = "";
            nMsg = 0;
            arrMsg = null;

            try
            {
               // When no run has created a queue, or a run's tail has already dropped it, the
               // method returns an empty string with arrMsg left null and nMsg at 0, so callers
               // must allow for a null array.
               if (m_Off2OnMessageQueue != null)
               {
                  // Only the assignment matters here: a message from the queue stays in sMsg and
                  // gets the routine suffix below.
                  if ((sMsg = m_Off2OnMessageQueue.GetAllElements(out arrMsg, out nMsg)).Length > 0)
                  {
                  }
               }
            }
            catch (System.Exception ex)
            {
               sMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

      #endregion

      #region Other Public Methods

         /// <summary>
         /// Set the column widths in the GUI.
         /// </summary>
         /// <returns></returns>
         public string SetupColumnWidth()
         {
            string sMsg = "";

            try
            {
               // Widths are initialized before the stored setting is read. A DBNull or blank
               // setting jumps to errH with no message, which leaves the initialized widths in
               // place and counts as success.
               AOLSystemHelper.InitializeColumnWidth();

               string sItem;
               string sCW;

               object obj = null;

               obj = dicClintGUIOption["COLUMNWIDTH"];
               if (obj == DBNull.Value)
               {
                  goto errH;
               }
               sCW = obj.ToString().Trim();
               if (sCW.Length == 0)
               {
                  goto errH;
               }
               
               string[] arrItem;
               int iWidth;
               string[] arrColonSplit;

               // Each non-blank item must split into exactly two parts whose second part is an
               // integer. For example, an item whose width part is 120 sets its key to 120, while
               // an item with three parts or a non-numeric width is skipped without failing the
               // rest of the setting.
               arrItem = sCW.Split(AOLConstants.CharArraySemicolon);
               foreach (string x in arrItem)
               {
                  sItem = x.Trim();
                  if (sItem.Length == 0)
                  {
                     continue;
                  }
                  
                  arrColonSplit = sItem.Split(AOLConstants.CharArrayColon);
                  if (arrColonSplit.Length != 2)
                  {
                     continue;
                  }

                  if (!Int32.TryParse(arrColonSplit[1], out iWidth))
                  {
                     continue;
                  }
                  // The key is passed exactly as it came from the split of the trimmed item, so
                  // spaces next to the separator stay in the key. Int32.TryParse with its default
                  // style accepts surrounding spaces in the width.
                  AOLSystemHelper.SetColumnWidthByKey(arrColonSplit[0], iWidth);
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Save the column widths in the GUI.
         /// </summary>
         /// <returns></returns>
         public string SaveColumnWidth()
         {
            string sMsg = "";
            string sCW = "";

            try
            {
               // A serialization failure stops the method before any database work; on success sCW
               // holds the text to store.
               if ((sMsg = AOLSystemHelper.ColumnWidthToLongString(out sCW)).Length > 0)
               {
                  goto errH;
               }

               string sDBPath = Path.Combine(AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
               string sSQL;
               int iCount;
               string sColName;
               // Each application type keeps its widths in its own column of the same per-machine
               // row. Anything other than AlbeDex or HYSYS falls through to the Aspen Plus column.
               if (AOLApplicationType == AOLAppTypeEnum.AlbeDex)
               {
                  sColName = "ColumnWidthInAlbeDex";
               }
               else if (AOLApplicationType == AOLAppTypeEnum.HYSYS)
               {
                  sColName = "ColumnWidthInHYSYS";
               }
               else
               {
                  sColName = "ColumnWidthInAspenPlus";
               }

               // The machine name is escaped once and reused in the count, insert and update
               // statements; sCW is escaped where it is placed in a statement.
               string sPCName = QuoteSqlValue(CurrentMachineName);
               if ((sMsg = CountRsForAOLSettingsDB("SELECT COUNT(*) As MyCount " +
                  "FROM CliGUIOptions WHERE PCName = '" + sPCName + "'", out iCount)).Length > 0)
               {
                  goto errH;
               }
               // There is one row per machine. The first save inserts a row holding only the
               // machine name and this application type's column, and later saves update just that
               // column, leaving the other types' columns untouched.
               if (iCount <= 0)
               {
                  sSQL = "INSERT INTO CliGUIOptions (PCName, " + sColName + ") VALUES ('" +
                     sPCName + "', '" + QuoteSqlValue(sCW) + "')";
               }
               else
               {
                  sSQL = "UPDATE CliGUIOptions SET PCName = '" + sPCName + "', " + 
                     sColName + " = '" + QuoteSqlValue(sCW) + "' WHERE PCName = '" + sPCName + "'";
               }
               // The execute result is the method's result; an empty string means the widths were
               // stored.
               if ((sMsg = ExecuteNonQueryForAOLSettingsDB(sSQL)).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Check the db to see if there are options that need to be fixed before start.
         /// </summary>
         /// <returns></returns>
         public string FixBeforeStart()
         {
            string sMsg = "";
            object obj = null;

            try
            {
               string sSQL = "SELECT StartCycDataSource FROM Setup";
               // A DBNull value leaves nothing to check, so the method exits through errH as
               // success without changing anything.
               if ((obj = GetConfigInfo("", sSQL)) == DBNull.Value)
               {
                  goto errH;
               }

               // The cast needs the value to come back boxed as a short; any other type throws and
               // is reported through the catch.
               short iStartCycDataSource = (short)obj;
               // Values 1 and 2 are kept as they are. Any other value, for example 0, is replaced
               // by 1 and committed, so after a successful call the setting is 1 or 2.
               if (iStartCycDataSource == 2 || iStartCycDataSource == 1)
               {
                  goto errH;
               }

               iStartCycDataSource = 1;
               obj = iStartCycDataSource;
               if ((sMsg = CommitChange("Setup", "StartCycDataSource", "", "", obj)).Length > 0)
               {
               }

            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Delete obsolete formulas in Tags.
         /// </summary>
         /// <returns></returns>
         public string DeleteObsoleteFormula()
         {
            string sMsg = "";
            string[] arrSQLs = null;
            
            try
            {
               arrSQLs = new string[2];
               // Clears the formula text on each tag whose type is not the formula type; the extra
               // condition limits the update to rows that still carry text.
               arrSQLs[0] = "UPDATE Tags SET Formula = '' WHERE TagType <> " + ((short)AOLUtils.CfgTagTypeEnum.Formula).ToString() +
                  " AND NOT Formula = ''";
               // In the same way, resets InitTag to 0 on tags not of the init type, touching only
               // rows where it is non-zero.
               arrSQLs[1] = "UPDATE Tags SET InitTag=0 WHERE TagType <> " + ((short)AOLUtils.CfgTagTypeEnum.Init).ToString() +
                  " AND NOT InitTag=0";
               // Both statements go to the configuration object in one call with the current
               // password, and its message, if any, becomes the result.
               if ((sMsg = m_TheConfigObj.ExecuteCommands(Pw, arrSQLs)).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }
         /// <summary>
         /// Check to see if the two variables can be paired.
         /// </summary>
         /// <param name="iVID"></param>
         /// <param name="iParentVID"></param>
         /// <returns></returns>
         public string CheckCtrlPair(int iVID, int iParentVID)
         {
            string sMsg = "";

            try
            {
               // A variable cannot be its own partner, and this check needs no database read.
               if (iVID == iParentVID)
               {
                  sMsg = Resources.VariableCannotPairWithItself;
                  goto errH;
               }

               int iControlledPair;
               int iControlledPair2;

               // The candidate iVID is read first. A non-zero first value rejects it outright, and
               // its second value may be non-zero only when it already points at this same parent.
               if ((sMsg = GetCtrlPair(iVID, out iControlledPair, out iControlledPair2)).Length > 0)
               {
                  goto errH;
               }
               if (iControlledPair != 0)
               {
                  sMsg = Resources.TheSelectedVariableItselfIsAControlledVariableAndThereforeCannotServeAsAManipulatedVariable;
                  goto errH;
               }
               // Example: pairing variable 7 under parent 3 passes when 7's second value is 0 or 3
               // and fails when it is 5. Re-saving an existing pairing is therefore accepted.
               if (iControlledPair2 != 0 && iControlledPair2 != iParentVID)
               {
                  sMsg = Resources.TheSelectedVariableAlreadyServesAsAManipulatedVariableForAnotherVariable;
                  goto errH;
               }

               // The parent is read into the same locals, overwriting the candidate's values. A
               // parent with any non-zero second value is rejected.
               if ((sMsg = GetCtrlPair(iParentVID, out iControlledPair, out iControlledPair2)).Length > 0)
               {
                  goto errH;
               }
               if (iControlledPair2 != 0)
               {
                  sMsg = Resources.TheVariableServesAsAManipulatedVariableForAnotherVariableAndThereforeCannotHaveAManipulatBBB;
                  goto errH;
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Check to see if the two variables can be paired.
         /// </summary>
         /// <param name="sFieldNameU">sFieldName.ToUpper()</param>
         /// <param name="iVID"></param>
         /// <param name="iParentVID"></param>
         /// <returns></returns>
         public string CheckParamPair(string sFieldNameU, int iVID, int iParentVID)
         {
            string sMsg = "";

            try
            {
               if (iVID == iParentVID)
               {
                  sMsg = Resources.VariableCannotPairWithItself;
                  goto errH;
               }

               int iParameterPair;
               int iParameterPair2;
               int iSecondaryMeasurementPair;
               int iSecondaryMeasurementPair2;

               // Two pairing kinds share this check and exclude each other, and sFieldNameU
               // chooses which rules apply. A field name matching neither kind passes every rule
               // after the self-pair test.
               if ((sMsg = GetParamPair(iVID, out iParameterPair, out iParameterPair2, 
                  out iSecondaryMeasurementPair, out iSecondaryMeasurementPair2)).Length > 0)
               {
                  goto errH;
               }

               // For a parameter pair the candidate must have no pairing of either kind of its
               // own. Its parameter second value may be non-zero only when it equals this parent,
               // and a non-zero secondary measurement second value rejects it.
               if (sFieldNameU == "PARAMETERPAIR")
               {
                  if (iParameterPair != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasAParameterPairAndThereforeCannotBeUsedAsAParameterPair;
                     goto errH;
                  }
                  if (iParameterPair2 != 0 && iParameterPair2 != iParentVID)
                  {
                     sMsg = Resources.TheSelectedVariableServesAsAParameterPairForAVariableAndThereforeCannotHaveAParameterPaiBBB;
                     goto errH;
                  }
                  if (iSecondaryMeasurementPair != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasASecondaryMeasurementPairAndThereforeCannotBeUsedAsAParameterPair;
                     goto errH;
                  }
                  if (iSecondaryMeasurementPair2 != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasAlreadyServedAsASecondaryMeasurementPairForAVariableAndThereforeCanCCC;
                     goto errH;
                  }
               }
               // For a secondary measurement the rules mirror the parameter case: the candidate's
               // secondary second value may equal this parent, and any parameter value on it,
               // first or second, rejects it.
               if (sFieldNameU.Equals("SECMEAS", StringComparison.InvariantCultureIgnoreCase))
               {
                  if (iSecondaryMeasurementPair != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasASecondaryMeasurementPairAndThereforeCannotBeUsedAsASecondaryMeasurBBB;
                     goto errH;
                  }
                  if (iSecondaryMeasurementPair2 != 0 && iSecondaryMeasurementPair2 != iParentVID)
                  {
                     sMsg = Resources.TheSelectedVariableHasAlreadyServedAsASecondaryMeasurementPairForAVariableAndThereforeCanBBB;
                     goto errH;
                  }
                  if (iParameterPair != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasAParameterPairAndThereforeCannotBeUsedAsASecondaryMeasurementPair;
                     goto errH;
                  }
                  if (iParameterPair2 != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasAlreadyServedAsAParameterPairForAVariableAndThereforeCannotBeUsedAsBBB;
                     goto errH;
                  }
               }

               // The parent is checked only after every candidate rule has passed, and its values
               // overwrite the same locals.
               if ((sMsg = GetParamPair(iParentVID, out iParameterPair, out iParameterPair2, 
                  out iSecondaryMeasurementPair, out iSecondaryMeasurementPair2)).Length > 0)
               {
                  goto errH;
               }

               // A parent with a non-zero second value of either kind cannot take a parameter
               // pair.
               if (sFieldNameU.Equals("PARAMETERPAIR", StringComparison.InvariantCultureIgnoreCase))
               {
                  if (iParameterPair2 != 0)
                  {
                     sMsg = Resources.TheVariableServesAsAParameterPairForAnotherVariableAndThereforeCannotHaveAParameterPairOBBB;
                     goto errH;
                  }
                  if (iSecondaryMeasurementPair2 != 0)
                  {
                     sMsg = Resources.TheSelectedVariableHasAlreadyServedAsASecondaryMeasurementPairForAVariableAndThereforeCanCCC;
                     goto errH;
                  }
               }
               if (sFieldNameU.Equals("SECMEAS", StringComparison.InvariantCultureIgnoreCase))
               {
                  // For a secondary measurement the parent is rejected when its secondary second
                  // value is non-zero and differs from iParentVID, or when its parameter second
                  // value is non-zero.
                  if (iSecondaryMeasurementPair2 != 0 && iSecondaryMeasurementPair2 != iParentVID)
                  {
                     sMsg = Resources.TheVariableServesAsASecondaryMeasurementPairForAVariableAndThereforeCannotHaveASecondaryMBBB;
                     goto errH;
                  }
                  if (iParameterPair2 != 0)
                  {
                     sMsg = Resources.TheVariableServesAsAParameterPairForAVariableAndThereforeCannotHaveASecondaryMeasurementPBBB;
                     goto errH;
                  }
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Remove old pair.
         /// </summary>
         /// <param name="sPw"></param>
         /// <param name="sFieldName"></param>
         /// <param name="iVID"></param>
         /// <param name="iNewPairID"></param>
         /// <returns></returns>
         public string RemoveOldPair(string sPw, string sFieldName, int iVID, int iNewPairID, out int iOldPairID)
         {
            string sMsg = "";
            string sVID;
            string sCacheItemPath;
            string sSQL;
            object obj;
            string sPairFieldName;
            string sAlsoSet;
            object objVal;

            iOldPairID = 0;
            try
            {
               sVID = iVID.ToString();
               // The cache entry name joins table, field and ID. For example, field
               // ManipulatedPair and variable 10 give Variables_ManipulatedPair_10.
               sCacheItemPath = "Variables_" + sFieldName + "_" + sVID;
               sSQL = "SELECT " + sFieldName + " FROM Variables WHERE VarID = " + sVID;
               // A DBNull field means there is no current partner and gives 0. Any other value
               // must be a boxed int for the cast to succeed.
               if ((obj = GetConfigInfo(sCacheItemPath, sSQL)) == DBNull.Value)
               {
                  iOldPairID = 0;
               }
               else
               {
                  iOldPairID = (int)obj;
               }

               // GetPairFieldName upper-cases its input itself, so sFieldName may be in any case;
               // an unrecognized name yields an empty field name.
               sPairFieldName = GetPairFieldName(sFieldName);
               // The old partner's reverse field is cleared only when there was a partner and it
               // changes. Example: variable 10 moving from partner 4 to 6 sets row 4's reverse
               // field to 0 and reports 4; keeping 4, or having no partner, commits nothing.
               if (iNewPairID != iOldPairID && iOldPairID != 0)
               {
                  sAlsoSet = "";
                  objVal = 0;
                  if ((sMsg = CommitChange("Variables", sPairFieldName, iOldPairID.ToString(), 
                     sAlsoSet, objVal)).Length > 0)
                  {
                  }
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Add new pairs.
         /// </summary>
         /// <param name="sPw"></param>
         /// <param name="sFieldName"></param>
         /// <param name="iVID"></param>
         /// <param name="iNewPairID"></param>
         /// <returns></returns>
         public string AddNewPair(string sPw, string sFieldName, int iVID, int iNewPairID, int iOldPairID)
         {
            string sMsg = "";
            string sPairFieldName;
            object obj;
            string sAlsoSet = "";

            try
            {
               // Nothing is written when the new ID is 0, which means no partner, or when it
               // equals the old ID reported by RemoveOldPair, because the reverse link already
               // exists then.
               if (iNewPairID != 0 && iNewPairID != iOldPairID)
               {
                  obj = DBNull.Value;
                  obj = iVID;

                  sPairFieldName = GetPairFieldName(sFieldName.ToUpper());

                  // Continuing the example, row 6 gets its reverse field set to 10, the variable
                  // being edited. This method does not write the forward field on iVID.
                  if ((sMsg = CommitChange("Variables", sPairFieldName, iNewPairID.ToString(), 
                     sAlsoSet, obj)).Length > 0)
                  {
                  }
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Get the name of the field that holds the reverse side of a pair.
         /// </summary>
         /// <param name="sFieldName"></param>
         /// <returns></returns>
         private static string GetPairFieldName(string sFieldName)
         {
            string sMsg = "";
            string sPairFieldName = "";

            try
            {
               // Maps each forward pair field to the field on the partner's row that points back.
               // Any other name returns an empty string rather than failing.
               switch (sFieldName.ToUpper())
               {
                  case "MANIPULATEDPAIR":
                     sPairFieldName = "ControlledPair";
                     break;
                  case "PARAMETERPAIR":
                     sPairFieldName = "PairedTo";
                     break;
                  case "SECMEAS":
                     sPairFieldName = "AlternateTo";
                     break;
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
               // Only a null field name can get here, through ToUpper. It is rethrown with the
               // routine name added, because this method has no error string to return.
               throw new System.Exception(sMsg);
            }

            return sPairFieldName;
         }

         /// <summary>
         /// Escape a value for use inside a quoted SQL string literal.
         /// </summary>
         /// <param name="sValue"></param>
         /// <returns></returns>
         private static string QuoteSqlValue(string sValue)
         {
            // Doubling each single quote keeps the value inside its quoted literal, so a'b becomes
            // a''b. Null becomes an empty string, so callers can concatenate without checking.
            return sValue == null ? "" : sValue.Replace("'", "''");
         }

         /// <summary>
         /// Init. Validated field in Tags.
         /// </summary>
         /// <returns></returns>
         public string InitValidationFlagForAllTags()
         {
            string sMsg = "";
            string[] arrSQL = null;
            short [] arrItems = null;

            try
            {
               arrSQL = new string[2];
               arrItems = new short[1];
               // The one time stamp index looked up for Tags_Validated is passed to
               // ExecuteCmdsWithTS together with the two statements.
               arrItems[0] = AOLSystemHelper.GetCfgTimeStampIndex("Tags_Validated");
               // Tags with no device, meaning empty, 'None', '(None)' or NULL, get Validated 2.
               arrSQL[0] = "UPDATE Tags SET Validated = 2 WHERE CIMIODevice = '' OR CIMIODevice = 'None' OR CIMIODevice = '(None)' " +
                  "OR CIMIODevice IS NULL";
               // This condition is the exact complement of the first, so together the two
               // statements set every tag to 2 or 3.
               arrSQL[1] = "UPDATE Tags SET Validated = 3 WHERE CIMIODevice <> '' AND CIMIODevice <> 'None' " +
                  "AND CIMIODevice <> '(None)' AND NOT CIMIODevice IS NULL";

               if ((sMsg = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrSQL, ref arrItems)).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Wrapper for AOLConfig.CheckUnknownLink
         /// </summary>
         /// <param name="bUseDCOM"></param>
         /// <param name="sAOLProjDBPathName"></param>
         /// <param name="sConfigDBNameU"></param>
         /// <param name="sPw"></param>
         /// <param name="sTableName"></param>
         /// <param name="nIDs"></param>
         /// <param name="sIDFldName"></param>
         /// <param name="sID2FldName"></param>
         /// <param name="sFieldName"></param>
         /// <param name="sMsg"></param>
         /// <returns></returns>
         public string CheckUnknownLink(bool bUseDCOM, string sAOLProjDBPathName, string sConfigDBNameU, 
            string sPw, string sTableName, int nIDs, string sIDFldName, string sID2FldName, string sFieldName, 
            out string sMsg, HashSet<string> hsUnknownLinkNameUToIgnore)
         {
            string sErrMsg = "";
            string sSQL;
            DataTable rsQ = null;
            // There are two outputs. The return value reports failures only, while sMsg collects
            // one warning line per unrecognized link, each starting with a line break.
            sMsg = "";

            try
            {
               // Rows come from the table named text plus sTableName, where the companion column
               // (the field name with 2 appended) is 0 and the bracketed text field is non-empty.
               // For example, field Unit gives WHERE Unit2 = 0 with [Unit] non-empty.
               if (nIDs == 1)
               {
                  sSQL = "SELECT " + sIDFldName + ", [" + sFieldName + "] FROM text" + sTableName +
                     " WHERE " + sFieldName + "2 = 0 AND (NOT [" + sFieldName + "] IS NULL) AND ([" +
                     sFieldName + "] <> '')";
               }
               else
               {
                  // With two IDs the second ID column is selected as well, so the warning can name
                  // the item within its parent.
                  sSQL = "SELECT " + sIDFldName + ", " + sID2FldName + ", [" + sFieldName + "] FROM text" + sTableName +
                     " WHERE " + sFieldName + "2 = 0 AND (NOT [" + sFieldName + "] IS NULL) AND ([" +
                     sFieldName + "] <> '')";
               }

               // With bUseDCOM the query goes through theAOLDCom with the given password and
               // database paths. Otherwise the local configuration object runs it with Pw, and the
               // path arguments are not used.
               if (bUseDCOM)
               {
                  if ((sErrMsg = theAOLDCom.GetCliRS(sPw, sAOLProjDBPathName, sConfigDBNameU,
                     sSQL, out rsQ)).Length > 0)
                  {
                     goto errH;
                  }
               }
               else
               {
                  if ((sErrMsg = m_TheConfigObj.GetCliRS(Pw, sSQL, out rsQ)).Length > 0)
                  {
                     goto errH;
                  }
               }

               // No matching rows exits through errH with both outputs empty.
               if (rsQ.Rows.Count == 0)
               {
                  goto errH;
               }

               string sID;
               string sLinkNameU;
               foreach (DataRow x in rsQ.Rows)
               {
                  sLinkNameU = x[sFieldName].ToString();
                  // The ignore set is checked against the upper-cased link name, so it must hold
                  // upper-case entries; the warning still shows the name as stored.
                  if (hsUnknownLinkNameUToIgnore.Contains(sLinkNameU.ToUpper()))
                  {
                     continue;
                  }

                  // Example: with one ID column, row ID A appears as "A". With two, IDs A and B
                  // appear as "B" in "A", with the second ID first.
                  if (nIDs == 1)
                  {
                     sID = "\"" + x[sIDFldName].ToString() + "\"";
                  }
                  else
                  {
                     sID = "\"" + x[sID2FldName].ToString() + "\" in \"" + x[sIDFldName].ToString() + "\"";
                  }
                  sMsg += "\r\n" + String.Format(Resources.ForIsnTRecognizedItWillBeIgnored,
                        sFieldName, sLinkNameU, sID);
               }
            }
            catch (System.Exception e)
            {
               sErrMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sErrMsg.Length > 0)
            {
               sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrMsg;
         }

         /// <summary>
         /// Offline to online operation.
         /// </summary>
         /// <returns></returns>
         public string OffToOn(BelneLia.AspenCxs.CxsCase xCxsCase, bool bDoCopy, bool bOpenFromOfflineWithinAOL,
            string sAOLProjectTopDir, string sNamesSelected, string sTypesSelected,
            bool bCheckDanglingVar, string sNames, string sTypes, bool bGenBoth,
            int iMID, bool bGenVarList, int iMaxNumberOfNodesPerBatch, int iWaitTime,
            bool bHasHEOSubflowsheetFromUserInput,
            out List<string> lstPathToAIBlock, out List<string> lstAIBlockCfgXML)
         {
            string sMsg = "";
            // This is the number of one-second checks the tail makes while waiting for the
            // progress queue to empty, so the wait is about five seconds at most.
            int iLingerCount = 5;
            AOLUtils.ICallBackAgent MyCallBackAgent = null;
            lstPathToAIBlock = new List<string>();
            lstAIBlockCfgXML = new List<string>();

            try
            {
               // A queue left over from an earlier run is dequeued and dropped, so this run starts
               // on a fresh queue.
               if (m_Off2OnMessageQueue != null)
               {
                  m_Off2OnMessageQueue.Dequeue();
                  m_Off2OnMessageQueue = null;
               }
               m_Off2OnMessageQueue = new AOLUtils.AOLMessageQueue();
               MyCallBackAgent = new AOLUtils.CallBackAgent();
               // The callback agent gets the same queue that GetAllElementsFromOff2OnMsgQueue
               // reads, and the tail undoes this link.
               MyCallBackAgent.MessageQueue = m_Off2OnMessageQueue;

               string sModelName;
               if ((sMsg = TheProjInfo.theModelGroup.GetModelNameByMID(iMID.ToString(), out sModelName)).Length > 0)
               {
                  goto errH;
               }

               // The type derived from the model name chooses the helper that builds the block
               // configuration XML further down.
               AOLUtils.ModelTypeEnum eModelType = (AOLUtils.ModelTypeEnum)AOLUtils.TypeUtils.GetModelType(sModelName);
               // For the EO application type the configuration object does the whole conversion
               // and fills both output lists itself. The file copy, the static ConfigUtils list
               // and the type-specific XML helpers are used only on the other branch.
               if (AppContentBase.AOLApplicationType == AOLAppTypeEnum.EO)
               {
                  if ((sMsg = m_TheConfigObj.OffToOn(m_ClientFolder, bDoCopy, bCheckDanglingVar,
                     sNames, sTypes, bGenBoth, iMID, bGenVarList, iMaxNumberOfNodesPerBatch, iWaitTime,
                     bHasHEOSubflowsheetFromUserInput,
                     ref MyCallBackAgent, out lstPathToAIBlock, out lstAIBlockCfgXML)).Length > 0)
                  {
                     goto errH;
                  }
               }
               else
               {
                  // Files are copied only when the run opens from offline within the application
                  // and the selection is non-empty. They go from <top>\OffLine to
                  // <top>\OnLine\<model folder>; for example, top C:\P and folder M give
                  // C:\P\OnLine\M.
                  if (bOpenFromOfflineWithinAOL && sNamesSelected != "")
                  {
                     string sModelFolderName;
                     if ((sMsg = StringUtils.ModelNameToModelFolderName(sModelName, out sModelFolderName)) != "")
                     {
                        goto errH;
                     }

                     string sFromPath = Path.Combine(sAOLProjectTopDir, "OffLine");
                     string sToPath = Path.Combine(sAOLProjectTopDir, "OnLine", sModelFolderName);
                     if ((sMsg = m_TheConfigObj.CopyFilesAndFolders(sNamesSelected, sTypesSelected, 
                        sFromPath, sToPath)) != "")
                     {
                        goto errH;
                     }
                  }
                  // After this call, the steps below read the static
                  // ConfigUtils.m_lstPathToAIBlock and ConfigUtils.m_CxsCase rather than this
                  // method's arguments.
                  if ((sMsg = ConfigUtils.OffToOnInsimulator(TheProjInfo, TheProjInfo.theUnitsGroup,
                     xCxsCase, TheConfigObj, m_ClientFolder, 
                     bGenBoth, iMID, iMaxNumberOfNodesPerBatch, ref MyCallBackAgent, true)).Length > 0)
                  {
                     goto errH;
                  }
                  // Items are copied one by one, so the caller's list is a separate list from the
                  // static one.
                  for (int i = 0; i < ConfigUtils.m_lstPathToAIBlock.Count; i++)
                  {
                     lstPathToAIBlock.Add(ConfigUtils.m_lstPathToAIBlock[i]);
                  }
                  // XML is fetched only when there are block paths, using the helper for the model
                  // type. For any other model type, lstAIBlockCfgXML stays empty while the paths
                  // are still returned.
                  if (lstPathToAIBlock.Count > 0)
                  {
                     if (eModelType == ModelTypeEnum.HYSYS || eModelType == ModelTypeEnum.HYSYS_DYNAMIC)
                     {
                        if ((sMsg = HYSYSModelUtils.GetAIBlockCfgXML(ConfigUtils.m_CxsCase, lstPathToAIBlock,
                           out lstAIBlockCfgXML)) != "")
                        {
                           goto errH;
                        }
                     }
                     else if (eModelType == ModelTypeEnum.ASPENPLUS || eModelType == ModelTypeEnum.CUSTOM_AO ||
                        eModelType == ModelTypeEnum.ASPENPLUS_DYNAMIC)
                     {
                        if ((sMsg = APlusModelUtils.GetAIBlockCfgXML(ConfigUtils.m_CxsCase, lstPathToAIBlock,
                           out lstAIBlockCfgXML)) != "")
                        {
                           goto errH;
                        }
                     }
                  }
               }

               // The configuration change time stamp is set only when dangling variables were
               // checked. If that fails, the message is returned and the log entry is skipped.
               if (bCheckDanglingVar)
               {
                  if ((sMsg = TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0)
                  {
                     goto errH;
                  }
               }

               // Whatever LogChange returns becomes the result, so a run that succeeds can still
               // return non-empty text with the routine suffix.
               if ((sMsg = LogChange(String.Format(Resources.OfflineToOnlineOperationFor, sModelName))).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            // Cleanup runs on success and on every error path. Its own exceptions are swallowed so
            // they never replace sMsg.
            errH:
            try
            {
               if (MyCallBackAgent != null)
               {
                  MyCallBackAgent.MessageQueue = null;
                  MyCallBackAgent = null;
               }
               if (m_Off2OnMessageQueue != null)
               {
                  // Example: if the queue is found empty on the third check, two seconds were
                  // spent before it is dropped. If it still holds messages after five checks,
                  // Dequeue is called and the queue is dropped anyway.
                  for (int i = 1; i <= iLingerCount; i++)
                  {
                     if (m_Off2OnMessageQueue.Count > 0)
                     {
                        Thread.Sleep(1000);
                     }
                     else
                     {
                        m_Off2OnMessageQueue = null;
                        break;
                     }
                  }
                  if (m_Off2OnMessageQueue != null)
                  {
                     m_Off2OnMessageQueue.Dequeue();
                     m_Off2OnMessageQueue = null;
                  }
               }
            }
            catch
            {
            }

            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

          /// <summary>
          /// Offline to online operation for all models.
          /// </summary>
          /// <param name="bDoCopy"></param>
          /// <param name="bCheckDanglingVar"></param>
          /// <param name="iVarListFlag"></param>
          /// <param name="dicModelNameUModelNameModelTypeMap"></param>
          /// <param name="dicModelNameUPathToAIBlockMap"></param>
          /// <param name="dicModelNameUAIBlockCfgXMLMap"></param>
          /// <returns></returns>
         public string OffToOnForAllModels(bool bDoCopy, bool bCheckDanglingVar, short iVarListFlag,
            out Dictionary<string, Tuple<string, short>> dicModelNameUModelNameModelTypeMap,
            out Dictionary<string, List<string>> dicModelNameUPathToAIBlockMap,
            out Dictionary<string, List<string>> dicModelNameUAIBlockCfgXMLMap)
         {
            string sMsg = "";
            int iLingerCount = 5;
            AOLUtils.ICallBackAgent MyCallBackAgent = null;
            dicModelNameUModelNameModelTypeMap = new Dictionary<string, Tuple<string, short>>();
            dicModelNameUPathToAIBlockMap = new Dictionary<string, List<string>>();
            dicModelNameUAIBlockCfgXMLMap = new Dictionary<string, List<string>>();

            try
            {
               // The queue life cycle matches OffToOn: any old queue is dequeued and replaced, and
               // the agent is linked to the new one.
               if (m_Off2OnMessageQueue != null)
               {
                  m_Off2OnMessageQueue.Dequeue();
                  m_Off2OnMessageQueue = null;
               }
               m_Off2OnMessageQueue = new AOLUtils.AOLMessageQueue();
               MyCallBackAgent = new AOLUtils.CallBackAgent();
               MyCallBackAgent.MessageQueue = m_Off2OnMessageQueue;

               // The configuration object converts every model and supplies all three maps through
               // the out arguments, replacing the empty ones created above. iVarListFlag is passed
               // through unchanged.
               if ((sMsg = m_TheConfigObj.OffToOnForAllModels(m_ClientFolder, bDoCopy, bCheckDanglingVar,
                  iVarListFlag, ref MyCallBackAgent,
                  out dicModelNameUModelNameModelTypeMap, out dicModelNameUPathToAIBlockMap, out dicModelNameUAIBlockCfgXMLMap)).Length > 0)
               {
                  goto errH;
               }

               // As in OffToOn, the change time stamp is set only with bCheckDanglingVar, and the
               // log result becomes the return value.
               if (bCheckDanglingVar)
               {
                  if ((sMsg = TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0)
                  {
                     goto errH;
                  }
               }

               if ((sMsg = LogChange(Resources.OfflineToOnlineOperationForAllModels)).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            try
            {
               if (MyCallBackAgent != null)
               {
                  MyCallBackAgent.MessageQueue = null;
                  MyCallBackAgent = null;
               }
               if (m_Off2OnMessageQueue != null)
               {
                  // Waits for up to five one-second checks for the queue to empty, then drops it,
                  // as in OffToOn.
                  for (int i = 1; i <= iLingerCount; i++)
                  {
                     if (m_Off2OnMessageQueue.Count > 0)
                     {
                        Thread.Sleep(1000);
                     }
                     else
                     {
                        m_Off2OnMessageQueue = null;
                        break;
                     }
                  }
                  if (m_Off2OnMessageQueue != null)
                  {
                     m_Off2OnMessageQueue.Dequeue();
                     m_Off2OnMessageQueue = null;
                  }
               }
            }
            catch
            {
            }

            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Set FT Password.
         /// </summary>
         /// <param name="sNewFTPW"></param>
         /// <returns></returns>
         public bool SetFTPassword(string sNewFTPW)
         {
            string sErrMsg = "";
            bool bRts = false;

            try
            {
               // SetConfigInfo writes the new value to the FTPassword field of Setup, and bRts
               // carries its flag out as this method's result.
               if ((sErrMsg = SetConfigInfo(Pw, "Setup", "FTPassword", "", "", "", "", true, true,
                  sNewFTPW, out bRts)).Length > 0)
               {
                  goto errH;
               }
            }
            catch (System.Exception e)
            {
               sErrMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sErrMsg.Length > 0)
            {
               sErrMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
               // Unlike most methods here, this one throws on failure instead of returning text,
               // so callers must catch the exception.
               throw new System.Exception(sErrMsg);
            }

            return bRts;
         }


         /// <summary>
         /// Verify FT Password.
         /// </summary>
         /// <param name="sFTPassword"></param>
         /// <param name="bVerified"></param>
         /// <returns></returns>
         public string VerifyFTPassword(string sFTPassword, out bool bVerified)
         {
            string sMsg = "";
            bVerified = false;

            try
            {
               // If the stored password cannot be read, bVerified stays false and the message is
               // returned.
               if ((sMsg = GetFTPassword(out string sPWStored)).Length > 0)
               {
                  goto errH;
               }

               if (sPWStored.Length == 0)
               {
                  // An empty stored value is replaced by a fixed default before the comparison.
                  sPWStored = "1234";
               }
               // The stored value and sFTPassword both go through the same EncryptUtils.Decryption
               // call, and the comparison is a case-sensitive match of the two results.
               if (EncryptUtils.Decryption(sPWStored).Equals(EncryptUtils.Decryption(sFTPassword),
                        StringComparison.InvariantCulture))
               {
                  bVerified = true;
               }
               else
               {
                  bVerified = false;
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            errH:
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

         /// <summary>
         /// Delete a formula.
         /// </summary>
         /// <param name="sTagName"></param>
         /// <returns></returns>
         public string DeleteAFormula(string sTagName)
         {
            string sMsg = "";
            DataTable rsTmp = null;
            object objVal;
            string sTID = "";
            string sAlso = "";

            try
            {
               string sSQL;
               // Only a tag of the formula type with this exact name matches, and the name is
               // escaped for the literal.
               sSQL = "SELECT TID, TagName, Formula, Formula2 FROM Tags WHERE TagName ='" +
                  QuoteSqlValue(sTagName) + "' AND TagType =" + ((short)AOLUtils.CfgTagTypeEnum.Formula).ToString();
               if ((sMsg = m_TheConfigObj.GetCliRS(Pw, sSQL, out rsTmp)).Length > 0)
               {
                  goto errH;
               }

               if (rsTmp == null)
               {
                  sMsg = string.Format(Resources.FailedToGetRecordsetSSQL) + sSQL;
                  goto errH;
               }
               if (rsTmp.Rows.Count <= 0)
               {
                  sMsg = string.Format(Resources.TagRecordForNotFound, sTagName);
                  goto errH;
               }
               // When several rows match, only the first row's TID is used.
               sTID = rsTmp.Rows[0]["TID"].ToString();
               // The table is released as soon as the ID is read. Setting it to null stops the
               // tail from releasing it a second time.
               if (rsTmp != null)
               {
                  rsTmp.Clear();
                  rsTmp.Dispose();
                  rsTmp = null;
               }
               
               objVal = "";
               // Formula and Formula2 are cleared in two separate commits. A failure on the first
               // skips the second, so a failed call can leave Formula2 set.
               if ((sMsg = CommitChange("Tags", "Formula", sTID, sAlso, objVal)).Length > 0)
               {
                  goto errH;
               }
               objVal = "";
               if ((sMsg = CommitChange("Tags", "Formula2", sTID, sAlso, objVal)).Length > 0)
               {
               }
            }
            catch (System.Exception e)
            {
               sMsg = e.Message + "\r\n" + e.StackTrace;
            }
            // Releases the table on early exits that happen before it was freed above.
            errH:
            if (rsTmp != null)
            {
               rsTmp.Clear();
               rsTmp.Dispose();
               rsTmp = null;
            }
            if (sMsg.Length > 0)
            {
               sMsg += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name +
                  "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sMsg;
         }

      #endregion
   }
}
