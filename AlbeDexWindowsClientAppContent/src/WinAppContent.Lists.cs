/*
 * Answers list and lookup requests over the project's units, variables, tags and models, mostly
 * from the in-memory groups under TheProjInfo. Most lookups first call a refresh routine
 * (GetVarList, GetTagList or GetModelList) that pulls changes from m_TheConfigObj, and then read
 * the group dictionaries, which are keyed by ID strings. Ordered lists come back as
 * semicolon-joined ID strings; the group caches each order per order index and builds it on
 * demand, and name filters are wildcard strings turned into case-insensitive regular expressions.
 * Model settings look first in thePChangeGroup's pending values, then fall back to the cached
 * Model or to a SQL query through GetConfigInfo. Nearly every method returns an error string that
 * is empty on success; on failure it carries the message and stack trace with the routine name
 * appended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Security;
using AOLUtils;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        #region Public

        #region Global Settings
        /// <summary>
        /// Asks the config object for the server culture name and, on success, stores both the name
        /// and a CultureInfo built from it in m_ServerCultureName and m_ServerCulture. An unknown
        /// culture name makes the CultureInfo constructor throw, which is caught and returned as
        /// text.
        /// </summary>
        private string GetServerCulture()
        {
            string sRet = ""; 
            try
            {
                string sCultureName;

                sRet = TheConfigObj.GetServerCulture(out sCultureName);
                // On a config error both culture fields keep their previous values, because the
                // assignments below are skipped.
                if (sRet.Length > 0) goto Cleanup;

                m_ServerCultureName = sCultureName;
                m_ServerCulture = new System.Globalization.CultureInfo(sCultureName);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                // Appends the declaring type and method signature so the caller can tell which
                // routine the error text came from.
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Decides whether the data tab applies to a model, or to a variable in it. For AspenPlus,
        /// Aspen_Plus and ACM models it is true only when the model's APRunType is Variable. For
        /// HYSYS it is true only when iVarID is positive, the model runs in RTO mode and the
        /// variable is an HEO variable for the model's object list. Any other model type leaves it
        /// false.
        /// </summary>
        public string IsDataTabApplicable(string sModelName, int iVarID, out bool bIsDataTabApplicable)
        {
            string sRet = "";
            bIsDataTabApplicable = false;

            try
            {
                ModelTypeEnum iModelType = (ModelTypeEnum)TypeUtils.GetModelType(sModelName);

                // Refreshes the model cache before the MID lookup. Errors from this call and from
                // the two calls below are returned straight away, so they skip the Cleanup block
                // and do not get the routine suffix.
                sRet = GetModelList();
                if (sRet.Length > 0) return sRet;
            
                Int32 iMID = TheProjInfo.theModelGroup.GetMIDByModelName(sModelName);
                // dicModel is keyed by the MID as a string; a name with no model makes this
                // indexer throw, and that surfaces as an error string from the catch block.
                Model tmpModel = TheProjInfo.theModelGroup.dicModel[iMID.ToString()];
                short iAPRunType = tmpModel.APRunType.GetShortValue();

                if (iModelType == ModelTypeEnum.AspenPlus || iModelType == ModelTypeEnum.Aspen_Plus || iModelType == ModelTypeEnum.ACM)
                {
                    if (iAPRunType == (short)APlusRunType.Variable)
                        bIsDataTabApplicable = true;
                    else
                        bIsDataTabApplicable = false;
                    
                }
                else if(iModelType == ModelTypeEnum.HYSYS )
                {
                    // A HYSYS check needs a real variable, so an ID of zero or below gives false
                    // without reading any variable data.
                    if (iVarID <= 0)
                    {
                        bIsDataTabApplicable = false;
                        goto Cleanup;
                    }

                    if (!tmpModel.RunModelInRTOMode.GetBoolValue())
                    {
                        bIsDataTabApplicable = false;
                        goto Cleanup;
                    }

                    string sVToExclude;

                    sRet = GetVarGSpec(0, 0, "*", out sVToExclude);
                    if (sRet.Length > 0) return sRet;

                    bool bIsHeoVariable;

                    // Variable names are stored with AOLConstants.DoubleQuoteReplacement in place
                    // of double quotes, so these are restored before the name is tested against
                    // the model's object list. A missing iVarID key makes the dicVar indexer
                    // throw.
                    sRet = HYSYSModelUtils.IsHEOVariable(TheProjInfo.theVarGroup.dicVar[iVarID.ToString()].Name.GetStringValue().Replace(AOLConstants.DoubleQuoteReplacement, "\""), tmpModel.ObjectList, out bIsHeoVariable);
                    if (sRet != "") return sRet;

                    if (bIsHeoVariable)
                        bIsDataTabApplicable = true;

                }
                    
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;

        }


        #endregion
        #region Units
        /// <summary>
        /// Passes the call to the base implementation, adding this instance's config object and Pw.
        /// </summary>
        public string GetAllUnits(Int16 iOrderIndex, bool bNeedIDs, out string sIDs)
        {
            return base.GetAllUnits(m_TheConfigObj, Pw, iOrderIndex, bNeedIDs, out sIDs);
        }

        /// <summary>
        /// Returns in sUIDs the ordered unit IDs for one unit type, as the units group's cache
        /// holds them. If the cache has no order for this type and order index, bNeedIDs asks the
        /// server to run the ORDER BY query built here. The cached Units timestamp goes to the
        /// server by ref on every call, so any changed units data returned in dtUnitsTimestamp is
        /// applied even when the order was already cached.
        /// </summary>
        public string GetUnitsByType(string sUTID, Int16 iOrderIndex, out string sUIDs)
        {
            string sRet = "";
            Int16 iUnitsIndex;
            double fUnitsTimestamp;

            bool bNeedIDs;
            string sIDs;
            DataTable dtIDs = null;
            DataTable dtUnitsTimestamp = null;

            sUIDs = "";

            try
            {
                iUnitsIndex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                fUnitsTimestamp = AOLSystemHelper.GetCfgTimeStampByIndex(iUnitsIndex);

                sUIDs = TheProjInfo.theUnitsGroup.GetUnitsOrder(sUTID, iOrderIndex);
                bNeedIDs = (sUIDs.Length == 0);

                int iUTID;
                // A non-numeric sUTID leaves iUTID at 0, so only an integer ever enters the SQL
                // text and the query then asks for TypeID = 0.
                int.TryParse(sUTID, out iUTID);

                sIDs = "SELECT UID FROM Units INNER JOIN UnitsTypes ON Units.TypeID = UnitsTypes.ID WHERE TypeID = " + iUTID.ToString() + " ORDER BY ";


                // Each branch matches the order index that AOLSystemHelper gives for one Units
                // column. IsBaseUnits and Removable also sort by name, so rows with equal flags
                // keep a stable name order.
                if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "UID"))
                {
                    sIDs = sIDs + "UID";
                }
                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "Name"))
                {
                    sIDs = sIDs + "Units.Name";
                }
                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "Factor"))
                {
                    sIDs = sIDs + "Factor";
                }
                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "Offset"))
                {
                    sIDs = sIDs + "Offset";
                }
                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "IsBaseUnits"))
                {
                    sIDs = sIDs + "IsBaseUnits, Units.Name";
                }
                else if (iOrderIndex == AOLSystemHelper.GetOrderIndex("Units", "Removable"))
                {
                    sIDs = sIDs + "Units.Removable, Units.Name";
                }
                else
                {
                    // An order index that matches no column yields a localized error before the
                    // server is called.
                    sRet = string.Format(AOLLocalization.Properties.Resources.UnknownSortingOrderIOrder, iOrderIndex.ToString());
                }

                if (sRet.Length > 0) goto Cleanup;

                // fUnitsTimestamp is passed by ref, so on return it holds the timestamp to store
                // for the Units data that came back.
                sRet = m_TheConfigObj.GetUnitsByType(Pw, bNeedIDs, sIDs, out dtIDs, out dtUnitsTimestamp, ref fUnitsTimestamp);
                if (sRet.Length > 0) goto Cleanup;

                // Writes the refreshed units and timestamp before touching the order cache, so a
                // failure here leaves the cached order as it was.
                sRet = UpdateUnitsAndTimestamp(iUnitsIndex, fUnitsTimestamp, dtUnitsTimestamp);
                if (sRet.Length > 0) goto Cleanup;

                // No ID table means the server sent no order, so sUIDs keeps the cached value read
                // above, which may be empty.
                if (dtIDs == null) goto Cleanup;

                sRet = TheProjInfo.theUnitsGroup.SetUnitsOrder(sUTID, iOrderIndex, dtIDs);
                if (sRet.Length > 0) goto Cleanup;

                // Reads the order back from the cache after storing it, so sUIDs has the same
                // format whether it came from the cache or from the server.
                sUIDs = TheProjInfo.theUnitsGroup.GetUnitsOrder(sUTID, iOrderIndex);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Reached on every path, including errors and exceptions, so both returned tables are
        // cleared and disposed exactly once.
        Cleanup:
            if (dtIDs != null)
            {
                dtIDs.Clear();
                dtIDs.Dispose();
                dtIDs = null;
            }

            if (dtUnitsTimestamp != null)
            {
                dtUnitsTimestamp.Clear();
                dtUnitsTimestamp.Dispose();
                dtUnitsTimestamp = null;
            }

            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        #endregion

        #region Variable
        public string GetVarList()
        {
            string sRet = "";

            Int16[] arrIndex;
            double[] arrTimestamp;
            bool[] arrChanged;
            DataTable dtVars = null;
                    
            try
            {
                // Looks up the index, stored timestamp and a changed flag for seven
                // variable-related keys; the three arrays are parallel, one slot per key in this
                // order.
                sRet = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(new string[] { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_VariableType", "Variables_MID", "Variables_XID" }, out arrIndex, out arrTimestamp, out arrChanged);
                if (sRet.Length > 0) goto Cleanup;

                // The server receives the stored timestamps by ref and may replace them; dtVars
                // carries the variable rows to apply.
                sRet = m_TheConfigObj.GetVarList(Pw, out dtVars, ref arrTimestamp);
                if (sRet != "") goto Cleanup;

                // A null table means there is nothing to apply, so the stored timestamps are left
                // untouched.
                if (dtVars == null) goto Cleanup;

                // Marks in arrChanged each key whose timestamp differs from the stored one, so
                // InitVarList can rebuild only the parts of the variable list that changed.
                sRet = AOLSystemHelper.SetChangedArray(arrIndex, arrTimestamp, ref arrChanged);
                if (sRet.Length > 0) goto Cleanup;

                sRet = TheProjInfo.theVarGroup.InitVarList(dtVars, arrChanged);
                if (sRet.Length > 0) goto Cleanup;

                // Stored timestamps advance only after InitVarList succeeds. If any earlier step
                // fails they keep their old values, and the next call compares against those.
                sRet = AOLSystemHelper.UpdateTimestamsByChangedArray(arrIndex, arrTimestamp, arrChanged);
                if (sRet.Length > 0) goto Cleanup;
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (dtVars != null)
            {
                dtVars.Clear();
                dtVars.Dispose();
                dtVars = null;
            }

            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Returns in sVIDs the semicolon-joined IDs of variables in name order, kept only if they
        /// belong to model MFilter (0 means any model) and their names match the wildcard sFilter.
        /// It reads the variable cache as it stands and does not call GetVarList first. Example:
        /// with order "3;7;9", MFilter 2 and filter "P*", only variable 7, in model 2 and named
        /// "Pump1", matches, so sVIDs becomes "7".
        /// </summary>
        public string GetVarListEx(int MFilter, string sFilter, out string sVIDs)
        {
            string sRet = "";
            List<string> lstVIDs = null;

            sVIDs = "";

            try
            {
                short iOrderIndex;

                iOrderIndex = AOLSystemHelper.GetOrderIndex("Variables", "Name");

                sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
                // An empty cached order for the name index makes the group sort by name and return
                // that order.
                if (sVIDs.Length == 0)
                {
                    sRet = TheProjInfo.theVarGroup.SortVarListByName(out sVIDs);
                    if (sRet.Length > 0) goto Cleanup;
                }

                string sPat;
                string sNewFilter;

                // An empty filter is treated as "*", which matches every name.
                if (sFilter.Length == 0)
                    sNewFilter = "*";
                else
                    sNewFilter = sFilter;

                // With no model filter and a match-all pattern the full ordered list is already
                // the answer, so the per-variable scan is skipped; an empty list also ends here
                // with an empty result.
                if ((MFilter == 0 && sNewFilter.Equals("*", StringComparison.InvariantCultureIgnoreCase)) || (sVIDs.Length == 0))
                    goto Cleanup;

                string[] arrVID = sVIDs.Split(AOLConstants.CharArraySemicolon);

                lstVIDs = new List<string>();
                // Converts the wildcard filter into the regular expression that each name is
                // tested against below.
                sRet = StringUtils.FilterToPattern(sNewFilter, out sPat);
                if (sRet.Length > 0) goto Cleanup;

                string sVID;
                Var tmpVar;
                for (int iPos = 0; iPos < arrVID.Length; iPos++)
                {
                    sVID = arrVID[iPos].ToString();
                    // An ID in the cached order with no entry in dicVar makes this indexer throw,
                    // which ends the method with an error string.
                    tmpVar = TheProjInfo.theVarGroup.dicVar[sVID];

                    
                    // MFilter 0 matches the variables of every model, as in the shortcut above.
                    // The wildcard pattern match ignores case.
                    if ((MFilter == 0 || MFilter == tmpVar.MIDB) && (System.Text.RegularExpressions.Regex.IsMatch(tmpVar.Name.GetStringValue(), sPat, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                    {
                        lstVIDs.Add(sVID);
                    }
                }

                // No matches gives an empty string rather than the unfiltered list.
                if (lstVIDs.Count > 0)
                    sVIDs = string.Join(AOLConstants.StringSemicolon, lstVIDs);
                else
                    sVIDs = "";

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            ArrayUtils.NullAStringList(ref lstVIDs);

            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Refreshes the variable cache, then asks the variable group whether sVarName exists in
        /// model iMID. bExist stays false if the refresh fails.
        /// </summary>
        public string VariableExist(Int32 iMID, string sVarName, out bool bExist)
        {
            string sRet = "";
            bExist = false;

            try
            {
                sRet = GetVarList();
                if (sRet.Length > 0) goto Cleanup;

                bExist = TheProjInfo.theVarGroup.VariableExists(iMID, sVarName);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Returns the variable ID for a name within model iMID, as the variable group reports it,
        /// after refreshing the variable cache.
        /// </summary>
        public string GetVIDByName(string sName, Int32 iMID)
        {
            string sRet = "";
            string sVID = "";

            try
            {
                sRet = GetVarList();
                if (sRet.Length > 0) goto Cleanup;

                sVID = TheProjInfo.theVarGroup.GetVIDByName(sName, iMID);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // The return value is the ID rather than an error string, so failures are raised
                // as an Exception that carries the full error text.
                throw new Exception(sRet);
            }
            return sVID;
        }
        #endregion

        #region Tags
        public string GetTagList(bool bIsFirstTime)
        {
            // Passes the call to the base implementation with this instance's config object;
            // lookups below pass false for bIsFirstTime.
            return base.GetTagList(m_TheConfigObj, bIsFirstTime);
        }

        /// <summary>
        /// Refreshes the tag cache and then lets the tag group resolve the name, so its error text,
        /// such as for a name it cannot resolve, is returned with this routine's suffix.
        /// </summary>
        public string GetTIDByName(String sTagName, out String sTID)
        {
            string sRet = "";
            sTID = "";

            try
            {
                sRet = GetTagList(false);
                if (sRet.Length > 0) goto Cleanup;

                sRet = TheProjInfo.theTagGroup.GetTIDByName(sTagName, out sTID);
                if (sRet.Length > 0) goto Cleanup;

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Works like GetVarListEx, but filters tags by a type bitmask and name, and refreshes the
        /// tag cache first. A tag passes when TagTypes shares any bit with its TagType2. Example:
        /// TagTypes 5 keeps a tag of type 4, since 5 &amp; 4 = 4 &gt; 0, and drops a tag of type 2,
        /// since 5 &amp; 2 = 0.
        /// </summary>
        public string GetTagListEx(short TagTypes, string sFilter, out string sTIDs)
        {
            string sRet = "";
            List<string> lstTIDs = null;

            sTIDs = "";

            try
            {
                sRet = GetTagList(false);
                if (sRet.Length > 0) goto Cleanup;

                Int16 iOrderIndex;
                iOrderIndex = AOLSystemHelper.GetOrderIndex("Tags", "TagName");

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                if (sTIDs.Length == 0)
                {
                    sRet = TheProjInfo.theTagGroup.SortTagListByName(out sTIDs);
                    if (sRet.Length > 0) goto Cleanup;
                }

                string sPat;
                string sNewFilter;

                if (sFilter.Length == 0)
                    sNewFilter = "*";
                else
                    sNewFilter = sFilter;

                // AnyType with a match-all pattern returns the whole name-ordered list without
                // looking at each tag; an empty list ends here too.
                if ((TagTypes == (short)TagTypeEnum.AnyType && sNewFilter.Equals("*", StringComparison.InvariantCultureIgnoreCase)) || (sTIDs.Length == 0))
                    goto Cleanup;

                string[] arrTID = sTIDs.Split(AOLConstants.CharArraySemicolon);

                lstTIDs = new List<string>();
                sRet = StringUtils.FilterToPattern(sNewFilter, out sPat);
                if (sRet.Length > 0) goto Cleanup;

                string sTID;
                Tag tmpTag;
                for (int iPos = 0; iPos < arrTID.Length; iPos++)
                {
                    sTID = arrTID[iPos].ToString();
                    tmpTag = TheProjInfo.theTagGroup.dicTag[sTID];

                    if (((TagTypes & tmpTag.TagType2) > 0)
                        && (System.Text.RegularExpressions.Regex.IsMatch(tmpTag.TagName.GetStringValue(), sPat, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                    {
                        lstTIDs.Add(sTID);
                    }
                }

                // An empty match set yields an empty string, not the unfiltered list.
                if (lstTIDs.Count > 0)
                    sTIDs = string.Join(AOLConstants.StringSemicolon, lstTIDs);
                else
                    sTIDs = "";

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            ArrayUtils.NullAStringList(ref lstTIDs);

            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Convenience overload that asks for every tag type with a match-all filter.
        /// </summary>
        public string GetTagNameTIDList(out string[] arrTagName, out Int32[] arrTID)
        {

            string sRet = "";

            arrTagName = null;
            arrTID = null;

            try
            {
                sRet = GetTagNameTIDList(((short)TagTypeEnum.AnyType), "*", out arrTagName, out arrTID);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;

        }

        /// <summary>
        /// Returns the matching tags as two parallel arrays in tag-name order: arrTID[i] and
        /// arrTagName[i] describe the same tag. Unlike GetTagListEx it has no shortcut, so every
        /// tag in the order is checked against the bitmask and pattern.
        /// </summary>
        public string GetTagNameTIDList(short TagTypes, string sFilter, out string[] arrTagName, out Int32[] arrTID)
        {

            string sRet = "";
            string[] arrTIDs;
            List<string> lstTagName = null;
            List<int> lstTID = null;

            arrTagName = null;
            arrTID = null;

            try
            {
                string sPat;
                string sTagName;
                Tag tmpTag;
                string sTID;
                string sTIDs = "";
                string sNewFilter;

                sRet = GetTagList(false);
                if (sRet.Length > 0) goto Cleanup;

                Int16 iOrderIndex;
                iOrderIndex = AOLSystemHelper.GetOrderIndex("Tags", "TagName");

                sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
                if (sTIDs.Length == 0)
                {
                    sRet = TheProjInfo.theTagGroup.SortTagListByName(out sTIDs);
                    if (sRet.Length > 0) goto Cleanup;
                }

                if (sFilter.Length == 0)
                    sNewFilter = "*";
                else
                    sNewFilter = sFilter;


                arrTIDs = sTIDs.Split(AOLConstants.CharArraySemicolon);

                lstTagName = new List<string>();
                lstTID = new List<int>();
                sRet = StringUtils.FilterToPattern(sNewFilter, out sPat);
                if (sRet.Length > 0) goto Cleanup;

                for (int iPos = 0; iPos < arrTIDs.Length; iPos++)
                {
                    sTID = arrTIDs[iPos].ToString();
                    tmpTag = TheProjInfo.theTagGroup.dicTag[sTID];

                    if (((TagTypes & tmpTag.TagType2) > 0)
                        && (System.Text.RegularExpressions.Regex.IsMatch(tmpTag.TagName.GetStringValue(), sPat, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                    {
                        lstTID.Add(tmpTag.TID);
                        lstTagName.Add(tmpTag.TagName.GetStringValue());
                    }
                }

                // Both arrays stay null when nothing matches, so callers must check for null
                // rather than for a zero length.
                if (lstTID.Count > 0)
                {
                    arrTID = lstTID.ToArray();
                    arrTagName = lstTagName.ToArray();
                }


            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            ArrayUtils.NullAStringList(ref lstTagName);
            ArrayUtils.NullAIntList(ref lstTID);

            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Refreshes the tag cache, then asks the tag group whether sTagName exists; bExist stays
        /// false on any error.
        /// </summary>
        public string TagExist(string sTagName, out bool bExist)
        {
            string sRet = "";
            bExist = false;

            try
            {
                sRet = GetTagList(false);
                if (sRet.Length > 0) goto Cleanup;

                bExist = TheProjInfo.theTagGroup.TagExists(sTagName);
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        #endregion

        #region Model
        
        public string GetModelList()
        {
            // Passes the call to the base implementation with this instance's config object and
            // Pw.
            return base.GetModelList(m_TheConfigObj, Pw);
        }

        /// <summary>
        /// Returns in lstModelName the names of all cached models, sorted, after refreshing the
        /// model cache. It also subscribes xModelGroup_ModelChanged to the current model group.
        /// lstModelName is created before anything else, so it is never null even when an error is
        /// returned.
        /// </summary>
        public string GetModelNameList(out List<string> lstModelName)
        {
            string sRet = "";

            lstModelName = new List<string>();

            try
            {
                ModelGroup tmpModelGroup = TheProjInfo.theModelGroup;

                if (tmpModelGroup != null)
                {
                    // ensure we don't double add the event handlers
                    tmpModelGroup.ModelChanged -= new EventHandler(xModelGroup_ModelChanged);
                    // Removing the handler first means repeated calls leave at most one
                    // subscription from this method.
                    tmpModelGroup.ModelChanged += new EventHandler(xModelGroup_ModelChanged);
                
                }

                sRet = GetModelList();
                if (sRet.Length > 0) goto Cleanup;

                // The group reference was taken before the refresh, so its dictionary count is
                // checked after the refresh has run.
                if (tmpModelGroup.dicModel.Count == 0) goto Cleanup;

                foreach (Model tmpModel in tmpModelGroup.dicModel.Values)
                {
                    lstModelName.Add(tmpModel.ModelName.GetStringValue());
                }
                // List.Sort with no comparer uses the default string comparison for the current
                // culture.
                lstModelName.Sort();

            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;

        }
        
        /// <summary>
        /// Refreshes the model cache and scans for a model whose name equals sModelName ignoring
        /// case under the invariant culture, stopping at the first hit.
        /// </summary>
        public string ModelNameExist(string sModelName, out bool bExist)
        {
            string sRet = "";
            bExist = false;

            try
            {
                ModelGroup tmpModelGroup = TheProjInfo.theModelGroup;

                sRet = GetModelList();
                if (sRet.Length > 0) goto Cleanup;

                if (tmpModelGroup.dicModel.Count == 0) goto Cleanup;

                foreach (Model tmpModel in tmpModelGroup.dicModel.Values)
                {
                    if (sModelName.Equals(tmpModel.ModelName.GetStringValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        bExist = true;
                        goto Cleanup;
                    }
                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Checks whether a model matches a name given without its extension. For each model, the
        /// model's own extension is appended to sModelNameWOExt and the result is compared ignoring
        /// case. Example: "Plant" against a model named "plant.bkp" builds "Plant.bkp", which
        /// matches, so bExist is true and sModelName is "Plant.bkp", with the caller's casing.
        /// </summary>
        public string ModelNameWOExtExist(string sModelNameWOExt, out bool bExist, out string sModelName)
        {
            string sRet = "";
            sModelName = "";

            bExist = false;

            try
            {
                ModelGroup tmpModelGroup = TheProjInfo.theModelGroup;

                sRet = GetModelList();
                if (sRet.Length > 0) goto Cleanup;

                if (tmpModelGroup.dicModel.Count == 0) goto Cleanup;

                foreach (Model tmpModel in tmpModelGroup.dicModel.Values)
                {

                    sModelName = sModelNameWOExt + System.IO.Path.GetExtension(tmpModel.ModelName.GetStringValue());
 
                    if(sModelName.Equals(tmpModel.ModelName.GetStringValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        bExist = true;
                        goto Cleanup;
                    }
                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Returns in iMID the MIDB of the first model whose name matches ignoring case; iMID stays
        /// 0 when no model matches or the refresh fails.
        /// </summary>
        public string GetMIDbyModelName(string sModelName, out Int32 iMID)
        {
            string sRet = "";
            iMID = 0;

            try
            {
                ModelGroup tmpModelGroup = TheProjInfo.theModelGroup;

                sRet = GetModelList();
                if (sRet.Length > 0) goto Cleanup;

                if (tmpModelGroup.dicModel.Count == 0) goto Cleanup;

                foreach (Model tmpModel in tmpModelGroup.dicModel.Values)
                {
                    if (sModelName.Equals(tmpModel.ModelName.GetStringValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        iMID = tmpModel.MIDB;
                        goto Cleanup;
                    }

                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Reads a model's RunModelInRTOMode flag. A pending value in thePChangeGroup keyed by iMID
        /// wins; without one, the value is queried from the Models table by model name. The cast to
        /// Boolean throws if the stored value is not a boolean, and that error is returned as text.
        /// </summary>
        public string GetModelRTOModeByID(Int32 iMID, string sModelName, out Boolean isRTOMode)
        {
            string sRet = string.Empty;
            object oObj;
            string sSql = string.Empty;
            isRTOMode = false;

            try
            {
                oObj = TheProjInfo.thePChangeGroup.GetVal("Models", "RunModelInRTOMode", iMID.ToString(), "");
                if (oObj == DBNull.Value)
                {
                    // Single quotes in the name are doubled so it can sit inside the SQL string
                    // literal; a null name is treated as empty.
                    sSql = "SELECT RunModelInRTOMode, RunModelInRTOModeUserEntered FROM Models WHERE ModelName='" + (sModelName ?? "").Replace("'", "''") + "'";
                    oObj = GetConfigInfo("", sSql);
                    if (oObj == DBNull.Value)
                    {
                        // No value from either source is reported as a localized failure, and
                        // isRTOMode stays false.
                        sRet = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveModelRuntype);
                        goto Cleanup;
                    }
                    isRTOMode = (Boolean)oObj;
                }
                else
                {
                    isRTOMode = (Boolean)oObj;
                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Returns a model's type, derived from its name by TypeUtils, and its APRunType and object
        /// list, each taken from a pending change when thePChangeGroup has one and otherwise from
        /// the cached Model for iMID. The cached model must exist, or the dictionary lookup throws.
        /// </summary>
        public string GetModelInfoByMID(Int32 iMID, string sModelName, out ModelTypeEnum iModelType, out APlusRunType iAPRunType, out string sObjectList)
        {
            string sRet = "";
            iModelType = 0;
            iAPRunType = 0;
            sObjectList = "";
            
            try
            {
                sRet = GetModelList();
                if (sRet != "") goto Cleanup;

                iModelType = (ModelTypeEnum)TypeUtils.GetModelType(sModelName);

                ProjInfo tmpProjInfo = TheProjInfo;
                PChangeGroup tmpPChangeGroup = tmpProjInfo.thePChangeGroup;

                string sKey = iMID.ToString();
                Model tmpModel = tmpProjInfo.theModelGroup.dicModel[sKey];

                object oObj;

                Int16 iRunType = 0;
                oObj = tmpPChangeGroup.GetVal("Models", "APRUNTYPE", sKey, "");
                if (oObj == DBNull.Value)
                {
                    iRunType = tmpModel.APRunType.GetShortValue();
                }
                else
                {
                    // Unboxing with a short cast only succeeds if the pending value is boxed as
                    // Int16; any other boxed type throws InvalidCastException.
                    iRunType = (short)oObj;
                }

                iAPRunType = (APlusRunType)iRunType;

                oObj = tmpPChangeGroup.GetVal("Models", "OBJECTLIST", sKey, "");
                if (oObj == DBNull.Value)
                {
                    sObjectList = tmpModel.ObjectList;
                }
                else
                {
                    sObjectList = oObj.ToString();

                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Same lookup as the object-list part of GetModelInfoByMID: a pending OBJECTLIST value
        /// wins over the cached model's ObjectList.
        /// </summary>
        public string GetObjectListByMID(Int32 iMID, string sModelName, out string sObjectList)
        {
            string sRet = "";
            sObjectList = "";

            try
            {
                sRet = GetModelList();
                if (sRet != "") goto Cleanup;

                ProjInfo tmpProjInfo = TheProjInfo;
                PChangeGroup tmpPChangeGroup = tmpProjInfo.thePChangeGroup;

                string sKey = iMID.ToString();
                Model tmpModel = tmpProjInfo.theModelGroup.dicModel[sKey];

                object oObj;

                oObj = tmpPChangeGroup.GetVal("Models", "OBJECTLIST", sKey, "");
                if (oObj == DBNull.Value)
                {
                    sObjectList = tmpModel.ObjectList;
                }
                else
                {
                    sObjectList = oObj.ToString();

                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Gathers three values for a model: its node-per-batch count, whether that count was user
        /// entered, and the field default from AOLSystemHelper. The outputs start as -1, false and
        /// -1, and any output already set before a later step fails keeps its new value. Each cast
        /// needs the exact boxed type, Int32 or bool.
        /// </summary>
        public string GetMaxNumberOfNodesPerBatchInfoByMID(Int32 iMID, out Int32 iMaxNumberOfNodesPerBatch, out bool bMaxNumberOfNodesPerBatchUserEntered, out Int32 iDefaultNumberOfNodesPerBatch)
        {
            string sRet = "";
            iMaxNumberOfNodesPerBatch = -1;
            bMaxNumberOfNodesPerBatchUserEntered = false;
            iDefaultNumberOfNodesPerBatch = -1;

            try
            {
                object oObj;

                sRet = GetMaxNumberOfNodesPerBatchByMID(iMID, "NumberOfNodesPerBatch", out oObj);
                if (sRet != "") goto Cleanup;

                iMaxNumberOfNodesPerBatch = (Int32)oObj;

                sRet = GetMaxNumberOfNodesPerBatchByMID(iMID, "NumberOfNodesPerBatchUserEntered", out oObj);
                if (sRet != "") goto Cleanup;

                bMaxNumberOfNodesPerBatchUserEntered = (bool)oObj;

                sRet = AOLSystemHelper.GetFldDefault("Models", "NumberOfNodesPerBatch", out oObj);
                if (sRet != "") goto Cleanup;

                iDefaultNumberOfNodesPerBatch = (Int32)oObj;
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
            Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
        /// <summary>
        /// Reads the setup flag ImportInfoFromAIModel through GetConfigInfo. If the value is null
        /// or DBNull an error is returned and the output keeps its initial true.
        /// </summary>
        public string GetImportInfoFromAIModelFlag(out bool bImportInfoFromAIModel)
        {
            string sRet = "";
            object oObj = null;
            bImportInfoFromAIModel = true;
            try
            {
                oObj = GetConfigInfo("Setup_ImportInfoFromAIModel", "SELECT ImportInfoFromAIModel FROM Setup");
                if (oObj == DBNull.Value || oObj == null)
                {
                    sRet = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, "ImportInfoFromAIModel");
                    goto Cleanup;
                }
                bImportInfoFromAIModel = (Boolean)oObj;
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Reads one Models field for a model, first as a pending change under the upper-cased
        /// field name, then from the table. The field name is concatenated into the SQL, so it must
        /// look like a plain identifier; anything else is refused with an error before any query
        /// runs.
        /// </summary>
        public string GetMaxNumberOfNodesPerBatchByMID(Int32 iMID, string sFieldName, out object xObj)
        {
            string sRet = "";
            xObj = null;

            try
            {
                PChangeGroup tmpPChangeGroup = TheProjInfo.thePChangeGroup;

                xObj = tmpPChangeGroup.GetVal("Models", sFieldName.ToUpper(), iMID.ToString(), "");
                if (xObj == DBNull.Value || xObj == null)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(sFieldName, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    {
                        sRet = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, sFieldName);
                        goto Cleanup;
                    }

                    string sSql;

                    // The MID is formatted from an integer and quoted, so only digits and an
                    // optional minus sign enter the WHERE clause.
                    sSql = "SELECT " + sFieldName + " FROM Models WHERE MID='" + iMID.ToString() +"'";

                    xObj = GetConfigInfo("", sSql);
                    if (xObj == DBNull.Value || xObj == null)
                    {
                        sRet = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, sFieldName);
                        goto Cleanup;
                    }
                }
            }
            catch (Exception ex)
            {
                sRet = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sRet.Length > 0)
            {
                sRet = sRet + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sRet;
        }
      
        #endregion // Model


        public event EventHandler ModelGroupChanged;
        public event EventHandler FormGroupChanged;
        #endregion // Public
    }

}
