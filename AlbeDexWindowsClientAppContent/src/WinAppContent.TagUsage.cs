/*
 * Answers lookup questions about tags, signals, variables, unit types and setup values for the
 * WinAppContent class. Most methods first load or refresh a cache in TheProjInfo, using
 * GetTagList, GetVarList, GetWholeTable, GetAllUnits, UpdateTagTagLinks or CompleteSetupUpdate,
 * and then read the in-memory groups. GetLinks is the exception: it queries m_TheConfigObj with
 * SQL. The usage checks look up a key built from table, field and row id in
 * TheProjInfo.thePChangeGroup, and a non-null, non-DBNull value stored there overrides the cached
 * record's value. Every method except GetSetupProp returns an error string that is empty on
 * success, using goto ExitRoutine to skip the remaining steps and appending the reflected type and
 * method signature on failure; GetSetupProp throws instead.
 */
using System;
using System.Linq;
using AOLUtils;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using AOLLocalization;

namespace AlbeDex.WindowsClientAppContent
{
   public partial class WinAppContent : ClientAppContent, IWinAppContent
   {
      /// <summary>
      /// Collects the AutoIDs of SigTIDMID records whose MIDB equals iMID and returns them joined
      /// by AOLConstants.StringSemicolon. iOrderIndex is compared against the order indexes
      /// AOLSystemHelper gives for SigName, Description and TID; any other value is an error. A
      /// model with no matching signals yields an empty sAutoIDs and no error.
      /// </summary>
      public string GetModelWiseSignals(int iMID, short iOrderIndex, out string sAutoIDs)
      {
         string strErr = "";

         // Set before the try, so sAutoIDs is empty on every error path and on the early exit
         // below.
         sAutoIDs = "";
         try
         {
            // Tags are loaded because the TID branch resolves tag names through
            // theTagGroup.dicTag.
            strErr = GetTagList(false);
            if (strErr.Length > 0) goto ExitRoutine;

            strErr = GetWholeTable("SigTIDMIDs");
            if (strErr.Length > 0) goto ExitRoutine;

            // With no signal records at all, the method leaves with an empty error and an empty
            // sAutoIDs.
            if (TheProjInfo.theSigTIDMIDsGroup.dicSigTIDMID.Count() == 0) goto ExitRoutine;

            var ids = default(string[]);
            // In the SigName branch the AutoIDs keep the dictionary's enumeration order; nothing
            // is sorted here.
            if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDMIDs", "SigName"))
            {
               var lstSigName = new List<string>();
               foreach (SigTIDMID xSigTIDMID in TheProjInfo.theSigTIDMIDsGroup.dicSigTIDMID.Values)
               {
                  if (xSigTIDMID.MIDB == iMID)
                  {
                     lstSigName.Add(xSigTIDMID.AutoID.ToString());
                  }
               }
               ids = lstSigName.ToArray();
            }
            else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDMIDs", "Description"))
            {
               // lstSigName and lstTemp are filled in lock step, so lstTemp[k] is the sort key of
               // lstSigName[k].
               var lstSigName = new List<string>();
               var lstTemp = new List<string>();
               foreach (SigTIDMID xSigTIDMID in TheProjInfo.theSigTIDMIDsGroup.dicSigTIDMID.Values)
               {
                  if (xSigTIDMID.MIDB == iMID)
                  {
                     lstSigName.Add(xSigTIDMID.AutoID.ToString());
                     lstTemp.Add(xSigTIDMID.Description.GetStringValue());
                  }
               }

               // indexes starts as the identity permutation 0..n-1. After the sort, the loop below
               // reads indexes[i] as the position in lstSigName of the i-th sorted key. For
               // example, with ids {"7","3","9"}, if indexes becomes {1,0,2}, the output is
               // {"3","7","9"}.
               var indexes = new int[lstSigName.Count];
               for (int i = 0; i < indexes.Length; i++)
               {
                  indexes[i] = i;
               }
               string[] arrTemp = lstTemp.ToArray();
               // A non-empty result from the sort aborts the method before ids is built, so
               // sAutoIDs stays empty.
               strErr = AOLSort.ShellSortStrings(ref arrTemp, ref indexes, StringComparison.InvariantCulture);
               if (strErr.Length > 0) goto ExitRoutine;
               // ToArray only gives an array of the right length; the loop overwrites every
               // element.
               ids = lstSigName.ToArray();
               for (int i = 0; i < ids.Length; i++)
               {
                  ids[i] = lstSigName[indexes[i]];
               }
            }
            else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("SigTIDMIDs", "TID"))
            {
               var lstSigName = new List<string>();
               var lstTemp = new List<string>();
               foreach (SigTIDMID xSigTIDMID in TheProjInfo.theSigTIDMIDsGroup.dicSigTIDMID.Values)
               {
                  if (xSigTIDMID.MIDB == iMID)
                  {
                     lstSigName.Add(xSigTIDMID.AutoID.ToString());
                     // Signals whose TID is 0 or less get an empty string as their sort key
                     // instead of a tag name.
                     if (xSigTIDMID.TID.GetIntValue() > 0)
                     {
                        string sTID = xSigTIDMID.TID.ToString();
                        // If the TID is not a key of dicTag, the indexer throws
                        // KeyNotFoundException, and the catch returns its message and stack trace.
                        Tag xTag = TheProjInfo.theTagGroup.dicTag[sTID];
                        lstTemp.Add(xTag.TagName.GetStringValue());
                     }
                     else
                     {
                        lstTemp.Add("");
                     }
                  }
               }

               var indexes = new int[lstSigName.Count];
               for (int i = 0; i < indexes.Length; i++)
               {
                  indexes[i] = i;
               }
               string[] arrTemp = lstTemp.ToArray();
               strErr = AOLSort.ShellSortStrings(ref arrTemp, ref indexes, StringComparison.InvariantCulture);
               if (strErr.Length > 0) goto ExitRoutine;
               ids = lstSigName.ToArray();
               for (int i = 0; i < ids.Length; i++)
               {
                  ids[i] = lstSigName[indexes[i]];
               }
            }
            else
            {
               // An unknown iOrderIndex is reported through a localized format string that
               // includes the value.
               strErr = string.Format(AOLLocalization.Properties.Resources.UnknownSortingOrderIOrder, iOrderIndex.ToString());
               goto ExitRoutine;
            }

            // Done
            sAutoIDs = string.Join(AOLConstants.StringSemicolon, ids);
         }
      catch (Exception ex)
      {
         // Exceptions from any step are turned into the returned error text instead of
         // propagating.
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         // The routine identity is appended only when there is an error, so a successful call
         // returns exactly "".
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Refreshes the block and variable counts for model iMID. The model's cached timestamp and
   /// counts are read first and passed by ref to m_TheConfigObj.GetVDBInfo, which may replace them.
   /// The results are then written back to the model with SetVDBInfo and returned through the out
   /// parameters.
   /// </summary>
   public string GetVDBInfo(int iMID, out int nBlocks, out int nVars)
   {
      string strErr = "";

      // -1 is what callers receive if the model lookup below throws before the cached values are
      // read.
      nBlocks = -1;
      nVars = -1;
      try
      {
         // The model is looked up by the string form of iMID; a missing key throws and is caught.
         var xModel = TheProjInfo.theModelGroup.dicModel[iMID.ToString()];

         // Get Current VDB Info
         DateTime dtVDBTimeStamp;
         xModel.GetVDBInfo(out dtVDBTimeStamp, out nBlocks, out nVars);

         // Update VDB Info
         bool bRefreshVDB;
         // The timestamp, nBlocks and nVars go in by ref carrying the cached values, so the config
         // object receives the current cache state and can overwrite it.
         strErr = m_TheConfigObj.GetVDBInfo(iMID, ref dtVDBTimeStamp, out bRefreshVDB, ref nBlocks, ref nVars);
         if (strErr.Length > 0)
         {
            // On failure the cache is overwritten with -1 counts together with whatever timestamp
            // dtVDBTimeStamp holds after the failed call.
            nBlocks = -1;
            nVars = -1;
            xModel.SetVDBInfo(dtVDBTimeStamp, nBlocks, nVars);
            goto ExitRoutine;
         }

         // Save VDB Info to local cache
         xModel.SetVDBInfo(dtVDBTimeStamp, nBlocks, nVars);
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Lists everything that references tag iTID. The tag outputs cover tags whose InitTag,
   /// SSOutputTag or AverageTag equals iTID, or whose formula contains "[iTID]". The variable
   /// outputs cover variables where any of the 31 link fields equals iTID. Each count equals the
   /// length of its two parallel arrays. Each name entry is a formatted name followed by the label
   /// of the matching field, so one record can appear more than once.
   /// </summary>
   public string GetLinks(int iTID, out int nTLinks, out string[] arrTName, out int[] arrTID, out int nVLinks, out string[] arrVName, out int[] arrVID)
   {
      string strErr = "";

      // Lists for tag names and IDs
      var lstTName = default(List<string>);
      var lstTID = default(List<int>);

      // Lists for variable names and IDs
      var lstVName = default(List<string>);
      var lstVID = default(List<int>);

      // Holds the 31 link field names taken from garrVTLinkFldName entries 1..31.
      string[] arrConstraintFlds = new string[31];
      string sID;
      string sCIDLike;
      string strSql;
      string hStrFld;
      string hStrFormula;
      string hStrProtectedFormula;
      DataTable dtblTemp = default(DataTable);

      // Reset output variables to initial value
      nTLinks = 0;
      nVLinks = 0;
      arrTID = default(int[]);
      arrTName = default(string[]);
      arrVID = default(int[]);
      arrVName = default(string[]);

      try
      {
         // Get all fields' names that might contain values of intrest
         sID = iTID.ToString();
         // Rows are selected by the three id columns, and every advanced tag with a non-null
         // formula is selected whatever its text. The formula test needs EncryptUtils to decode
         // protected formulas, so it is done in code below. sID comes from an int, so only digits
         // are spliced into the query.
         strSql = "SELECT " + "TID" + ", " + "TagName" + ", " + "TagType" + ", " + "InitTag" + ", " + "SSOutputTag" + ", " + "AverageTag" + ", " + "Formula" + " FROM " + "Tags" + " WHERE " + "InitTag" + " = " + sID + " OR " + "SSOutputTag" + " = " + sID + " OR " + "AverageTag" + " = " + sID + " OR " + "(TagType = " + ((short)AOLConstants.AOLTagTypeEnum.TTYPE_ADVANCED).ToString() + " AND Formula IS NOT NULL)" + " ORDER BY " + "TagName";
         strErr = m_TheConfigObj.GetCliRS(Pw, strSql, out dtblTemp);
         if (strErr.Length > 0) goto ExitRoutine;

         // The brackets keep matches exact. For iTID 42 the pattern is "[42]", which matches a
         // formula containing "[42]" but not one containing "[142]".
         sCIDLike = "[" + sID + "]";
         lstTID = new List<int>();
         lstTName = new List<string>();
         if (dtblTemp.Rows.Count > 0)
         {
            lstTID.Clear();
            lstTName.Clear();
            // One row can add up to four entries. For example, a tag whose InitTag and AverageTag
            // are both 42 gives two entries with the same TID and different suffixes.
            foreach (DataRow dataRow in dtblTemp.Rows)
            {
               // A DBNull in these id columns makes the (int) cast throw; the catch turns that
               // into the returned error.
               if ((int)dataRow["InitTag"] == iTID)
               {
                  lstTID.Add((int)dataRow["TID"]);
                  lstTName.Add(StringUtils.AOLFormatStr(dataRow["TagName"].ToString(), 52, true) + "InitTag");
               }
               if ((int)dataRow["SSOutputTag"] == iTID)
               {
                  lstTID.Add((int)dataRow["TID"]);
                  lstTName.Add(StringUtils.AOLFormatStr(dataRow["TagName"].ToString(), 52, true) + "SSOutputTag");
               }

               if ((int)dataRow["AverageTag"] == iTID)
               {
                  lstTID.Add((int)dataRow["TID"]);
                  lstTName.Add(StringUtils.AOLFormatStr(dataRow["TagName"].ToString(), 52, true) + "AverageTag");
               }

               // DataRow returns DBNull.Value rather than null for an empty cell. DBNull's
               // ToString gives an empty string, which never contains sCIDLike.
               if (dataRow["Formula"] != null)
               {
                  hStrProtectedFormula = dataRow["Formula"].ToString();
                  // Protected formulas are converted to plain text with CyperToPlainStr before the
                  // search; other formulas are searched as stored.
                  if (EncryptUtils.isProtectedFormula(hStrProtectedFormula))
                  {
                     hStrFormula = EncryptUtils.CyperToPlainStr(hStrProtectedFormula);
                  }
                  else
                  {
                     hStrFormula = hStrProtectedFormula;
                  }
                  if (hStrFormula.IndexOf(sCIDLike) >= 0)
                  {
                     lstTID.Add((int)dataRow["TID"]);
                     lstTName.Add(StringUtils.AOLFormatStr(dataRow["TagName"].ToString(), 52, true) + "Formula");
                  }
               }
            }
         }
         // The tag outputs are committed before the variable query runs. If that query fails, the
         // tag results are still returned while the variable outputs keep their reset values.
         nTLinks = lstTID.Count;
         arrTID = lstTID.ToArray();
         arrTName = lstTName.ToArray();

         // Delete temporary object
         if (dtblTemp != null)
         {
            // The first table is released here because dtblTemp is reused as the out target of the
            // second query.
            dtblTemp.Clear();
            dtblTemp.Dispose();
            dtblTemp = null;
         }

         // Get constraints, 
         short nIdx = 0;
         // Copies garrVTLinkFldName[1..31] into arrConstraintFlds[0..30], so nIdx is always i - 1.
         for (short i = 1; i <= 31; i++)
         {
            arrConstraintFlds[nIdx] = AOLConstants.garrVTLinkFldName[i];
            nIdx++;
         }
         // Builds one equality per field joined by OR. With two fields A and B and sID 42 this
         // gives "A = 42 OR B = 42"; here all 31 fields are included.
         hStrFld = string.Join(" = " + sID + " OR ", arrConstraintFlds) + " = " + sID;

         // Get all variables, that might containing values of intrest, {SP, MV, OV, DV, CV, FF, VC}-SS, {SP, MV, OV, DV, CV, FF, VC}-Low, {SP, MV, OV, DV, CV, FF, VC}-High, {SP, MV, OV, DV, CV, FF, VC}-Override
         strSql = "SELECT " + "VarID" + ", " + "Name" + ", " + string.Join(", ", arrConstraintFlds) + ", " + "ModelName" + "  FROM " + "Variables" + " INNER JOIN " + "Models" + " ON " + "Variables" + "." + "MID" + "=" + "Models" + "." + "MID" + " WHERE " + hStrFld + " ORDER BY " + "Name";
         // The SELECT puts VarID at column 0, Name at 1, the 31 link fields at 2..32 and ModelName
         // after them. The loop below reads link field nIdx at position nIdx + 2 and depends on
         // this order.
         strErr = m_TheConfigObj.GetCliRS(Pw, strSql, out dtblTemp);
         if (strErr.Length > 0) goto ExitRoutine;

         lstVID = new List<int>();
         lstVName = new List<string>();
         if (dtblTemp.Rows.Count > 0)
         {
            foreach (DataRow dataRow in dtblTemp.Rows)
            {
               nIdx = 0;
               // Each matching link field adds its own entry, so a variable linked to iTID through
               // several fields is listed several times, once per field label.
               for (int i = 1; i <= 31; i++)
               {
                  if ((int)dataRow[nIdx + 2] == iTID)
                  {
                     arrConstraintFlds[nIdx] = AOLConstants.garrVTLinkFldName[i];
                     lstVID.Add((int)dataRow["VarID"]);
                     string name = dataRow["Name"].ToString();
                     string removed = string.Empty;
                     // RemoveVarPrefix edits name by ref, and the display text uses the edited
                     // name followed by the model name.
                     NameUtils.RemoveVarPrefix(ref name, ref removed);
                     lstVName.Add(StringUtils.AOLFormatStr(name + "     " + dataRow["ModelName"].ToString(), 130, true) + AOLConstants.garrVTLinkFldName[i]);
                  }
                  nIdx++;
               }
            }
         }
         nVLinks = lstVID.Count;
         arrVID = lstVID.ToArray();
         arrVName = lstVName.ToArray();
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      // Delete output variables
      ArrayUtils.NullAStringList(ref lstTName);
      ArrayUtils.NullAStringList(ref lstVName);
      ArrayUtils.NullAIntList(ref lstTID);
      ArrayUtils.NullAIntList(ref lstVID);

      //Delete temporary variables
      if (dtblTemp != null)
      {
         dtblTemp.Clear();
         dtblTemp.Dispose();
         dtblTemp = null;
      }

      if (strErr.Length > 0)
      {
         // The routine identity is appended to both query failures and caught exceptions.
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Returns through sTID the first tag id that theTagGroup.Get1stTID finds for the filter and the
   /// TagTypes value. The tag list is loaded first so the group has data to search.
   /// </summary>
   public string Get1stTID(short TagTypes, string sFilter, out string sTID)
   {
      string strErr = "";
      sTID = "";
      try
      {
         string strFilter;
         // An empty filter is replaced by "*" before it reaches the group. A null sFilter throws
         // on Length and is reported through the catch.
         if (sFilter.Length == 0)
         {
            strFilter = "*";
         }
         else
         {
            strFilter = sFilter;
         }

         strErr = GetTagList(false);
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theTagGroup.Get1stTID(strFilter, TagTypes, out sTID);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Works like Get1stTID but for variables: the variable list is loaded, then
   /// theVarGroup.Get1stVID is given the filter and MFilter and returns the first id through sVID.
   /// </summary>
   public string Get1stVID(int MFilter, string sFilter, out string sVID)
   {
      string strErr = "";
      sVID = "";
      try
      {
         string strFilter;
         // An empty filter becomes "*", matching Get1stTID.
         if (sFilter.Length == 0)
         {
            strFilter = "*";
         }
         else
         {
            strFilter = sFilter;
         }

         strErr = GetVarList();
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theVarGroup.Get1stVID(strFilter, MFilter, out sVID);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Loads all units in the TypeID order and then lets theUnitsGroup build the parallel id and
   /// name arrays for the app type. strOrderBy is received but not used further. If any step fails,
   /// both arrays stay null unless the group call had already assigned them.
   /// </summary>
   public string GetUnitTypeListByAOLAppType(out int[] arrUTypeID, out string[] arrUTypeName)
   {
      string strErr = "";
      arrUTypeID = null;
      arrUTypeName = null;

      try
      {
         string strOrderBy;
         // The units cache must be filled before theUnitsGroup can build its lists.
         strErr = GetAllUnits(AOLSystemHelper.GetOrderIndex("AllUnits", "TypeID"), false, out strOrderBy);
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theUnitsGroup.GetUnitTypeListByAOLAppType(out arrUTypeID, out arrUTypeName);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }

   /// <summary>
   /// Same load-then-delegate sequence as GetUnitTypeListByAOLAppType; the id and name arrays come
   /// from theUnitsGroup.GetUnitTypeListForHYSYSEOVar.
   /// </summary>
   public string GetUnitTypeListForHYSYSEOVar(out int[] arrUTypeID, out string[] arrUTypeName)
   {
      string strErr = "";
      arrUTypeID = null;
      arrUTypeName = null;

      try
      {
         string strOrderBy;
         strErr = GetAllUnits(AOLSystemHelper.GetOrderIndex("AllUnits", "TypeID"), false, out strOrderBy);
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theUnitsGroup.GetUnitTypeListForHYSYSEOVar(out arrUTypeID, out arrUTypeName);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
   ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }

   /// <summary>
   /// Loads the units in the TypeID order, then asks theUnitsGroup for the ids and display names
   /// that belong to iModelType.
   /// </summary>
   public string GetUnitTypeListByModelType(ModelTypeEnum iModelType, out int[] arrUTypeID, out string[] arrUTypeName)
   {
      string strErr = "";
      arrUTypeID = null;
      arrUTypeName = null;

      try
      {
         string strOrderBy;
         strErr = GetAllUnits(AOLSystemHelper.GetOrderIndex("AllUnits", "TypeID"), false, out strOrderBy);
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theUnitsGroup.GetUnitTypeUTIDDisplayNameListsByModelType(iModelType, out arrUTypeID, out arrUTypeName);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Returns only the names list. The units are loaded in the same order as the sibling methods
   /// before theUnitsGroup is asked for it.
   /// </summary>
   public string GetUnitTypeNameListByAOLAppType(out string[] arrUTypeName)
   {
      string strErr = "";
      arrUTypeName = null;

      try
      {
         string strOrderBy;
         strErr = GetAllUnits(AOLSystemHelper.GetOrderIndex("AllUnits", "TypeID"), false, out strOrderBy);
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theUnitsGroup.GetUnitTypeNameListByAOLAppType(out arrUTypeName);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   /// <summary>
   /// Returns the setup property's value as an object instead of an error string. After
   /// CompleteSetupUpdate, the value is read with theSetup.GetProp.
   /// </summary>
   public object GetSetupProp(string sPropertyName)
   {
      string strErr = "";
      object objVal = null;

      try
      {
         strErr = CompleteSetupUpdate();
         if (strErr.Length > 0) goto ExitRoutine;

         strErr = TheProjInfo.theSetupGroup.theSetup.GetProp(sPropertyName, out objVal);
         if (strErr.Length > 0) goto ExitRoutine;
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
         // Both GetProp failures and caught exceptions are rethrown as a plain Exception whose
         // message carries the details and the routine name, so callers must catch.
         throw new Exception(strErr);
      }
      return objVal;
   }

   /// <summary>
   /// Finds a signal that uses tag iTID. SigTIDs is searched first, then SigTIDMIDs. A hit in the
   /// second pass overwrites sSigName and also sets sModelName, so sModelName stays empty when only
   /// the first pass matches. Each pass stops at its first match. There is no zero check, so with
   /// iTID 0 a signal whose TID reads 0 counts as a match.
   /// </summary>
   public string TagUsedAsSignal(ModelGroup xModelGroup, int iTID, out string sSigName, out string sModelName)
   {
      string strErr = "";
      string strTableName;
      string strFld;
      object obj = null;
      int nTID;
      string strMID;

      sSigName = "";
      sModelName = "";
      try
      {
         // Check if updating needed
         strTableName = "SigTIDs";
         // GetWholeTable makes sure theSigTIDsGroup holds the table before it is enumerated.
         strErr = GetWholeTable(strTableName);
         if (strErr.Length > 0)
         {
            // The localized prefix is placed in front of the underlying error text.
            strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutSignalTags) + strErr;
            goto ExitRoutine;
         }

         // The key prefix is "SigTIDs_TID_", and the signal name is appended. For a signal named
         // S1 the key is "SigTIDs_TID_S1".
         strFld = strTableName + "_" + "TID" + "_";
         foreach (SigTIDs xSigTIDs in TheProjInfo.theSigTIDsGroup.dicSigTIDs.Values)
         {
            PChangeGroup thePCg = TheProjInfo.thePChangeGroup;
            string sid = strFld + xSigTIDs.SigName;
            // A stored value for this key overrides the record's TID. Convert.ToInt32 throws on a
            // value that is not numeric, and the catch reports it.
            obj = thePCg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               nTID = xSigTIDs.TID.GetIntValue();
            }
            else
            {
               nTID = System.Convert.ToInt32(obj);
            }
            if (nTID == iTID)
            {
               sSigName = xSigTIDs.SigName;
               break;
            }
         }

         // Check if updating needed
         strTableName = "SigTIDMIDs";
         strErr = GetWholeTable(strTableName);
         if (strErr.Length > 0)
         {
            strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutSignalTags) + strErr;
            goto ExitRoutine;
         }

         strFld = strTableName + "_" + "TID" + "_";
         foreach (SigTIDMID xSigTIDMID in TheProjInfo.theSigTIDMIDsGroup.dicSigTIDMID.Values)
         {
            PChangeGroup thePCg = TheProjInfo.thePChangeGroup;
            string sid = strFld + xSigTIDMID.SigName;
            obj = thePCg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               nTID = xSigTIDMID.TID.GetIntValue();
            }
            else
            {
               nTID = System.Convert.ToInt32(obj);
            }
            if (nTID == iTID)
            {
               strMID = xSigTIDMID.MIDB.ToString();
               // The model name is looked up in the xModelGroup passed by the caller, not in
               // TheProjInfo. A MIDB that is not one of its keys throws.
               sModelName = xModelGroup.dicModel[strMID].ModelName.GetStringValue();
               sSigName = xSigTIDMID.SigName;
               break;
            }
         }
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }

   /// <summary>
   /// Resolves a tag name to its TID and a type text to its code, then runs the id-based check. The
   /// tag links and sections are refreshed here first. An unknown name gives a localized error.
   /// </summary>
   public string TagUsedAs(string sTagname, string sTagType, out bool bChangeBack)
   {
      string strErr = "";
      bChangeBack = false;
      try
      {
         strErr = UpdateTagTagLinks();
         if (strErr.Length > 0)
         {
            strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutTagTagLinks) + strErr;
            goto ExitRoutine;
         }

         strErr = GetWholeTable("Sections");
         if (strErr.Length > 0) goto ExitRoutine;

         int nTID;
         string sTID;
         strErr = TheProjInfo.theTagGroup.GetTIDByName(sTagname, out sTID);
         if (strErr.Length > 0) goto ExitRoutine;

         if (sTID == "")
         {
            strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDViaTagName, sTagname);
            goto ExitRoutine;
         }

         // sTID is non-empty at this point, but a non-numeric value would make int.Parse throw
         // into the catch.
         nTID = int.Parse(sTID);
         // AOLLists.S2I maps the type text to the short code that the overload compares against
         // the tag-type enum.
         short sTType = AOLLists.S2I(AOLConstListEnum.List_TagType, sTagType);
         // bRefreshData is false because the refresh was already done above.
         strErr = TagUsedAs(nTID, sTType, false, out bChangeBack);
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }

   /// <summary>
   /// Checks whether tag iTID is still referenced in a role tied to type iTagType. On the first
   /// reference found, it returns a localized message naming the tag and the referencing item and
   /// sets bChangeBack to true. That makes bChangeBack the only way to tell this case from other
   /// errors, since the message also gets the routine suffix.
   /// </summary>
   public string TagUsedAs(int iTID, short iTagType, bool bRefreshData, out bool bChangeBack)
   {
      string strErr = ""; // Return value
      string strTableName; // 存放表名的变量
      string strFld; // 存放表内要查询的字段的变量
      object obj = null; // 接收查询出来的结果用的
      int nTID;
      string strTName = "";
      bChangeBack = false;
      try
     {
         // For any other type there is nothing to check, so the method returns "" with bChangeBack
         // false.
         if (iTagType != (short)AOLConstants.AOLTagTypeEnum.TTYPE_SIGNAL &&
                       iTagType != (short)AOLConstants.AOLTagTypeEnum.TTYPE_SS &&
                       iTagType != (short)AOLConstants.AOLTagTypeEnum.TTYPE_AVERAGE &&
                       iTagType != (short)AOLConstants.AOLTagTypeEnum.TTYPE_LOCAL)
         {
            goto ExitRoutine;
         }
         string sTID = iTID.ToString();
         PChangeGroup thePCg = TheProjInfo.thePChangeGroup;
         // Callers that have already refreshed the tag links and sections pass false to skip
         // reloading them.
         if (bRefreshData)
         {
            strErr = UpdateTagTagLinks();
            if (strErr.Length > 0)
            {
               strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutTagTagLinks) + strErr;
               goto ExitRoutine;
            }
            strErr = GetWholeTable("Sections");
            if (strErr.Length > 0) goto ExitRoutine;
         }
         var theTagGroup = TheProjInfo.theTagGroup;
         var theSectionsGroup = TheProjInfo.theSectionsGroup;
         // strTName is the checked tag's own name, used as the first argument of every message
         // below.
         strTName = theTagGroup.GetTagNameFromTID(sTID);
         if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_SIGNAL)
         {
            // Check if updating needed
            strTableName = "SigTIDs";
            strErr = GetWholeTable(strTableName);
            if (strErr.Length > 0)
            {
               strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutSignalTags) + strErr;
               goto ExitRoutine;
            }

            strFld = strTableName + "_" + "TID" + "_";
            foreach (SigTIDs xSigTIDs in TheProjInfo.theSigTIDsGroup.dicSigTIDs.Values)
            {
               string sid = strFld + xSigTIDs.SigName;
               obj = thePCg.GetValByKey(sid);
               if (obj == null || obj == System.DBNull.Value)
               {
                  nTID = xSigTIDs.TID.GetIntValue();
               }
               else
               {
                  nTID = System.Convert.ToInt32(obj);
               }
               // The nTID != 0 test means links holding 0 never match, even when iTID is 0.
               if (nTID != 0 && nTID == iTID)
               {
                  string sSigName = xSigTIDs.SigName;
                  strErr = string.Format(AOLLocalization.Properties.Resources.TagIsUsedAsASignalTagForItsTypeMustBeSignal, strTName, sSigName);
                  bChangeBack = true;
                  goto ExitRoutine;
               }
            }
         }
         else if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_SS || iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_AVERAGE)
         {
            // The SS and average types share one loop; the type decides both the key field and the
            // record field. For the average type and tag 17, the key is "Tags_AverageTag_17".
            strTableName = "Tags";
            if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_AVERAGE)
            {
               strFld = strTableName + "_" + "AverageTag" + "_";
            }
            else
            {
               strFld = strTableName + "_" + "SSOutputTag" + "_";
            }

            foreach (Tag xTag in theTagGroup.dicTag.Values)
            {
               string sid = strFld + xTag.TID.ToString();
               obj = thePCg.GetValByKey(sid);
               if (obj == null || obj == System.DBNull.Value)
               {
                  if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_AVERAGE)
                  {
                     nTID = xTag.AverageTag.GetIntValue();
                  }
                  else
                  {
                     nTID = xTag.SSOutputTag.GetIntValue();
                  }
               }
               else
               {
                  nTID = System.Convert.ToInt32(obj);
               }
               // The second message argument is the name of the tag that holds the reference, not
               // the checked tag.
               if (nTID != 0 && nTID == iTID)
               {
                  if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_AVERAGE)
                  {
                     strErr = string.Format(AOLLocalization.Properties.Resources.TagIsUsedAsAnAverageTagForItsTypeMustBeAverage, strTName, xTag.TagName.GetStringValue());
                  }
                  else
                  {
                     strErr = string.Format(AOLLocalization.Properties.Resources.TagIsUsedAsAnSSDOutputTagForItsTypeMustBeSSD, strTName, xTag.TagName.GetStringValue());
                  }
                  bChangeBack = true;
                  goto ExitRoutine;
               }
            }
         }
         else if (iTagType == (short)AOLConstants.AOLTagTypeEnum.TTYPE_LOCAL)
         {
            // Sections are checked by SolutionSSD for every section, then by RampSSD. The first
            // hit in that order ends the method.
            strTableName = "Sections";
            var arrFldName = new List<string>();
            arrFldName.Add("SolutionSSD");
            arrFldName.Add("RampSSD");
            foreach (string sFldName in arrFldName)
            {
               strFld = strTableName + "_" + sFldName + "_";

               foreach (Sections xSection in theSectionsGroup.dicSections.Values)
               {
                  // The key uses the section ID. For example, "Sections_RampSSD_3" holds a stored
                  // override of section 3's RampSSD.
                  string sid = strFld + xSection.ID.ToString();
                  obj = thePCg.GetValByKey(sid);
                  nTID = 0;
                  if (obj == null || obj == System.DBNull.Value)
                  {
                     if (sFldName.Equals("SolutionSSD"))
                     {
                        nTID = xSection.SolutionSSD.GetIntValue();
                     }
                     else if (sFldName.Equals("RampSSD"))
                     {
                        nTID = xSection.RampSSD.GetIntValue();
                     }
                  }
                  else
                  {
                     nTID = System.Convert.ToInt32(obj);
                  }
                  if (nTID != 0 && nTID == iTID)
                  {
                     if (sFldName.Equals("SolutionSSD"))
                     {
                        strErr = string.Format(AOLLocalization.Properties.Resources.TagIsUsedAsASolutionSSDForItsTypeMustBeLocalGUI, strTName, xSection.Name.GetStringValue());
                     }
                     else if (sFldName.Equals("RampSSD"))
                     {
                        strErr = string.Format(AOLLocalization.Properties.Resources.TagIsUsedAsARampSSDForItsTypeMustBeLocalGUI, strTName, xSection.Name.GetStringValue());
                     }
                     if (strErr != "")
                     {
                        bChangeBack = true;
                        goto ExitRoutine;
                     }
                  }
               }
            }
         }
      }
      catch (Exception ex)
      {
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
   //Not very accurate, but can do a fast check
   public string TagRefByTag(int iTID, out bool bUsed, out string sTagName)
   {
      // Scans every tag for a reference to iTID through InitTag, OverrideTag, SSOutputTag or
      // AverageTag. For tags whose type is advanced, it also searches the formula for "[iTID]".
      // The scan stops at the first hit and reports the referencing tag's name. Unlike GetLinks,
      // it reads the cached tags with the thePChangeGroup overlay instead of querying the
      // database. There is no zero check on the link fields.
      string strErr = "";
      string sid = "";
      string strStopWords = "";
      string hStr_Tags_InitTag = "";
      string hStr_Tags_OverrideTag = "";
      string hStr_Tags_SSOutputTag = "";
      string hStr_Tags_AverageTag = "";
      string hStr_Tags_Formula = "";
      string hStr_Tags_TagType = "";
      int hInt32;
      string hStrKey = "";
      string hStrFormula = "";
      int hInt32_1;
      string hStrProtectedFormula = "";

      bUsed = false;
      sTagName = "";
      try
      {
         // The brackets make "[5]" match only exact id references, not ids such as 15 or 51.
         strStopWords = "[" + iTID.ToString() + "]";
         strErr = UpdateTagTagLinks();
         if (strErr.Length > 0)
         {
            strErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutTagTagLinks) + strErr;
            goto ExitRoutine;
         }
         // Each key is a prefix followed by the tag's TID. For tag 5, the InitTag key is
         // "Tags_InitTag_5".
         hStr_Tags_InitTag = "Tags_InitTag_";
         hStr_Tags_OverrideTag = "Tags_OverrideTag_";
         hStr_Tags_SSOutputTag = "Tags_SSOutputTag_";
         hStr_Tags_AverageTag = "Tags_AverageTag_";
         hStr_Tags_Formula = "Tags_Formula_";
         hStr_Tags_TagType = "Tags_TagType_";
         foreach (Tag xTag in TheProjInfo.theTagGroup.dicTag.Values)
         {
            PChangeGroup Pcg = TheProjInfo.thePChangeGroup;
            hStrKey = xTag.TID.ToString();
            hStrKey = hStr_Tags_InitTag + hStrKey;
            sid = hStrKey;
            object obj = Pcg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               hInt32 = xTag.InitTag.GetIntValue();
            }
            else
            {
               hInt32 = System.Convert.ToInt32(obj);
            }
            // break leaves the whole scan, so only the first referencing tag found in dictionary
            // order is reported.
            if (hInt32 == iTID)
            {
               bUsed = true;
               sTagName = xTag.TagName.GetStringValue();
               break;
            }
            hStrKey = xTag.TID.ToString();
            hStrKey = hStr_Tags_OverrideTag + hStrKey;
            sid = hStrKey;
             obj = Pcg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               hInt32 = xTag.OverrideTag.GetIntValue();
            }
            else
            {
               hInt32 = System.Convert.ToInt32(obj);
            }
            if (hInt32 == iTID)
            {
               bUsed = true;
               sTagName = xTag.TagName.GetStringValue();
               break;
            }
            hStrKey = xTag.TID.ToString();
            hStrKey = hStr_Tags_SSOutputTag + hStrKey;
            sid = hStrKey;
            obj = Pcg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               hInt32 = xTag.SSOutputTag.GetIntValue();
            }
            else
            {
               hInt32 = System.Convert.ToInt32(obj);
            }
            if (hInt32 == iTID)
            {
               bUsed = true;
               sTagName = xTag.TagName.GetStringValue();
               break;
            }
            hStrKey = xTag.TID.ToString();
            hStrKey = hStr_Tags_AverageTag + hStrKey;
            sid = hStrKey;
            obj = Pcg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               hInt32 = xTag.AverageTag.GetIntValue();
            }
            else
            {
               hInt32 = System.Convert.ToInt32(obj);
            }
            if (hInt32 == iTID)
            {
               bUsed = true;
               sTagName = xTag.TagName.GetStringValue();
               break;
            }
            hStrKey = xTag.TID.ToString();
            hStrKey = hStr_Tags_TagType + hStrKey;
            sid = hStrKey;
            // The tag type also honors a stored override before it decides whether the formula is
            // searched.
            obj = Pcg.GetValByKey(sid);
            if (obj == null || obj == System.DBNull.Value)
            {
               hInt32_1 = xTag.TagType.GetShortValue();
            }
            else
            {
               hInt32_1 = System.Convert.ToInt32(obj);
            }
            if (hInt32_1 == (short)AOLConstants.AOLTagTypeEnum.TTYPE_ADVANCED)
            {
               hStrKey = xTag.TID.ToString();
               hStrKey = hStr_Tags_Formula + hStrKey;
               sid = hStrKey;
               // A stored formula override replaces the record's formula text.
               obj = Pcg.GetValByKey(sid);
               if (obj == null || obj == System.DBNull.Value)
               {
                  hStrFormula = xTag.Formula.GetStringValue();
               }
               else
               {
                  hStrFormula = obj.ToString();
               }
               // Despite its name, hStrProtectedFormula ends up holding the plain text that is
               // searched: decoded for protected formulas, unchanged otherwise.
               if (EncryptUtils.isProtectedFormula(hStrFormula))
               {
                  hStrProtectedFormula = EncryptUtils.CyperToPlainStr(hStrFormula);
               }
               else
               {
                  hStrProtectedFormula = hStrFormula;
               }
               // A formula hit counts as a reference just like a matching link field.
               if (hStrProtectedFormula.IndexOf(strStopWords) >= 0)
               {
                  bUsed = true;
                  sTagName = xTag.TagName.GetStringValue();
                  break;
               }
            }
         }
      }
      catch (Exception ex)
      {
         // A caught exception leaves bUsed and sTagName as they were when the exception occurred.
         strErr = ex.Message + "\r\n" + ex.StackTrace;
      }
      ExitRoutine:
      if (strErr.Length > 0)
      {
         strErr = strErr + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
      }
      return strErr;
   }
}

}
