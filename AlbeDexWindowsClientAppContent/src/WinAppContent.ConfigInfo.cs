/*
 * Provides a client's configuration lookups: units-name validation, CIM-IO device lists, tag data
 * types, model paths, control and parameter pairs, the change log and variable definitions. Every
 * public method reports failure as a returned error string, empty on success, with the exception
 * text and the reflected routine name appended, and hands data back through out parameters. Most
 * lookups first read a value cached in TheProjInfo.thePChangeGroup under a "Table_Column_ID" key
 * and only query m_TheConfigObj with Pw when the cache returns DBNull. Device and
 * variable-definition reads pass stored configuration timestamps by reference, save the returned
 * timestamps and merge any returned tables into TheProjInfo groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Data;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using AOLLocalization;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent
    {
        #region Misc Routines
        ///<summary>validate unit names by model type</summary>
        public string ValidateUnitsNameByModelType(ModelTypeEnum iModelType, Int32 iUnitRow, string sUName, out string sUNameOut)
        {
            string err;
            // The out value is cleared first, so a caller always gets an empty name rather than a
            // stale one when an error string comes back.
            sUNameOut = "";

            try
            {
                // Custom units are loaded before validating, so names are checked against the
                // current units list; if loading fails its error is returned and validation is
                // skipped.
                err = GetCustomUnits();
                if (err.Length == 0)
                    err = TheProjInfo.theUnitsGroup.ValidateUnitsNameByModelType(iModelType, iUnitRow, sUName, out sUNameOut);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            // The routine name, taken by reflection, is appended only when there is an error, so a
            // successful call still returns an empty string that callers can test with Length ==
            // 0.
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>validate unit type name by app type</summary>
        /// <param name="sUTypeName">string, unit type name to validate</param>
        /// <param name="sUTypeNameOut">string, validated unit type name</param>
        /// <returns>err string</returns>
        public string ValidateUnitTypeNameByAppType(string sUTypeName, out string sUTypeNameOut)
        {
            // Forwards to the overload below, using the application type held in
            // AppContentBase.AOLApplicationType.
            return ValidateUnitTypeNameByAppType(AppContentBase.AOLApplicationType, sUTypeName, out sUTypeNameOut);
        }

        /// <summary>validate unit type name by app type</summary>
        public string ValidateUnitTypeNameByAppType(AOLAppTypeEnum iAOLAppType, string sUTypeName, out string sUTypeNameOut)
        {
            string err;
            sUTypeNameOut = "";

            try
            {
                // Same order as the units-name check: load custom units, and run the type-name
                // check only if that load succeeded.
                err = GetCustomUnits();
                if (err.Length == 0)
                    err = TheProjInfo.theUnitsGroup.ValidateUnitTypeNameByAppType(iAOLAppType, sUTypeName, out sUTypeNameOut);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>
        /// Resolves a unit name to its UID for a given purpose, application type and unit row,
        /// after refreshing custom units; sUID stays empty on any failure.
        /// </summary>
        public string GetUIDByNameByAppType(UOMPurposeEnum iUOMPurpose, AOLAppTypeEnum iAOLAppType, Int32 iUnitRow, string sName, out string sUID)
        {
            string err;
            sUID = "";

            try
            {
                err = GetCustomUnits();
                if (err.Length == 0)
                    err = TheProjInfo.theUnitsGroup.GetUIDByNameByAppType(iUOMPurpose, iAOLAppType, iUnitRow, sName, out sUID);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        ///<summary>Get a list of device objects.</summary>
        public string GetAllCIMIODevice(out string[,] xDeviceInfo)
        {
            string err = "";
            short IDeviceTimeStampIndex;
            double dDeviceTimestampInProject;
            xDeviceInfo = null;

            try
            {
                // Looks up the timestamp slot for the device list and reads the timestamp stored
                // in the project for that slot.
                IDeviceTimeStampIndex = AOLSystemHelper.GetCfgTimeStampIndex("Device_List");
                dDeviceTimestampInProject = AOLSystemHelper.GetCfgTimeStampByIndex(IDeviceTimeStampIndex);
                // The stored timestamp and the arrDeviceInfo field are both passed by reference,
                // so the server call can replace the device table and hand back a new timestamp.
                err = m_TheConfigObj.GetAllCIMIODevice(ref dDeviceTimestampInProject, ref arrDeviceInfo);
                if (err.Length > 0)
                    goto label1;

                // The new timestamp is saved only after the server call succeeds; the goto above
                // skips this, so a failed call leaves the stored timestamp unchanged.
                AOLSystemHelper.SetCfgTimeStampByIndex(IDeviceTimeStampIndex, dDeviceTimestampInProject);
                // The output has two rows and one column per device; for example, three devices
                // give a 2 x 3 array whose row 0 GetCIMIODeviceNameList reads as device names.
                xDeviceInfo = new string[2, arrDeviceInfo.GetLength(1)];
                for (int iRow = 0; iRow < arrDeviceInfo.GetLength(0); iRow++)
                {
                    for (int iCol = 0; iCol < arrDeviceInfo.GetLength(1); iCol++)
                    {
                        xDeviceInfo[iRow, iCol] = arrDeviceInfo[iRow, iCol];
                    }
                }
            }
            catch (Exception exc)
            {
                err = exc.Message + "\r\n" + exc.StackTrace;
            }

        // Shared exit for the early goto and for normal completion; xDeviceInfo stays null
        // whenever an error is returned.
        label1:
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        public string GetCIMIODeviceNameList(out string[] arrCIMIODeviceName)
        {
            string err = "";
            List<string> lstCIMIODeviceName = null;
            string[,] arrCIMIODevice = null;
            arrCIMIODeviceName = null;

            try
            {
                // Goes through GetAllCIMIODevice so the device-list timestamp is checked and
                // updated the same way as on a direct device query.
                err = GetAllCIMIODevice(out arrCIMIODevice);    // use cfg timestamp to detect change
                if (err.Length > 0)
                    goto label1;

                lstCIMIODeviceName = new List<string>();
                // Each column of the device array is one device, and row 0 holds its name.
                for (int i = 0; i < arrCIMIODevice.GetLength(1); i++)
                {
                    lstCIMIODeviceName.Add(arrCIMIODevice[0, i]);
                }
                // With zero devices the out array stays null rather than becoming an empty array,
                // so callers must check for null.
                if (lstCIMIODeviceName.Count > 0)
                {
                    arrCIMIODeviceName = lstCIMIODeviceName.ToArray();
                }
            }
            catch (Exception exc)
            {
                err = exc.Message + "\r\n" + exc.StackTrace;
            }
        label1:
            ArrayUtils.NullAStringList(ref lstCIMIODeviceName);
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        ///<summary>wait until all record sets are updated to their target counts.</summary>
        public string ConfirmRSCount(bool bUseDCOM, string sAOLProjDBPathName, string sConfigDBNameU, string sAOLPw, string sAOLVersion, string sPw, string[] arrTableName, Int32[] arrRSCountTarget,
            bool bIsTextTable)
        {
            // Polls record counts until every table matches its target count or the attempt limit
            // is reached; arrTableName and arrRSCountTarget are matched by index and must be the
            // same length.
            string err = "", sErr, sSQL;
            Int32[] arrRSCount;
            DataTable dt = null;
            Int16 iMaxAttemptCount;
            string sTableNameLower, sTableName; // arrTableName($i) -> sTableNameLower/sTableName
            Int16 i_Counter = 0;
            int iCount = 0;

            try
            {
                i_Counter = 0;
                // With the 500 ms initial pause and 2 s between rounds, fifty rounds give about
                // 100 seconds of waiting, not counting query time.
                iMaxAttemptCount = 50;  // total time = 2 * 50 = 100 seconds
                System.Threading.Thread.Sleep(500);
                arrRSCount = new int[arrTableName.Length];
                while (true)
                {
                    i_Counter++;

                    #region get current record counts
                    for (int i = 0; i < arrTableName.Length; i++)
                    {
                        // Despite its name this holds the table name unchanged; every comparison
                        // below ignores case, so no lowering is needed.
                        sTableNameLower = arrTableName[i].ToString();
                        // For text tables the queried name gets a "text" prefix, e.g. "Tags"
                        // becomes "textTags", while the special cases below still match on the
                        // unprefixed name.
                        if (bIsTextTable)
                            sTableName = "text" + arrTableName[i];
                        else
                            sTableName = arrTableName[i];

                        // For the TAGS table under the "11.1" version string, rows with TagType 7
                        // are left out of the count; other versions count every row.
                        if (sTableNameLower.Equals("TAGS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (sAOLVersion.Equals("11.1", StringComparison.InvariantCultureIgnoreCase))
                                sSQL = "SELECT COUNT(*) As MyCount FROM " + sTableName + " WHERE TagType <> 7";
                            else
                                sSQL = "SELECT COUNT(*) As MyCount FROM " + sTableName;
                        }
                        else if (sTableNameLower.Equals("UNITS", StringComparison.InvariantCultureIgnoreCase) ||
                            sTableNameLower.Equals("UNITSTYPES", StringComparison.InvariantCultureIgnoreCase))
                            sSQL = "SELECT COUNT(*) As MyCount FROM " + sTableName + " WHERE Removable = 1";
                        else if (sTableNameLower.Equals("SIGTDIS", StringComparison.InvariantCultureIgnoreCase) && sAOLVersion.Equals("11.1", StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        else
                            sSQL = "SELECT COUNT(*) As MyCount FROM " + sTableName;

                        // bUseDCOM picks the DCOM object, which needs the project database path
                        // and config name, otherwise the config object with sPw; any count error
                        // ends the wait at once.
                        if (bUseDCOM)
                        {
                            err = theAOLDCom.CountRs(sAOLPw, sAOLProjDBPathName, sConfigDBNameU, sSQL, out iCount);
                            if (err.Length > 0)
                                goto label1;
                        }
                        else
                        {
                            err = m_TheConfigObj.CountRs(sPw, sSQL, out iCount);
                            if (err.Length > 0)
                                goto label1;
                        }

                        // Counts are stored by table index so the comparison pass can line them up
                        // with arrRSCountTarget.
                        arrRSCount[i] = iCount;
                        if (dt != null)
                        {
                            dt.Clear();
                            dt.Dispose();
                            dt = null;
                        }
                    }
                    #endregion

                    #region if all tables has target count then done
                    sErr = "";
                    // Every mismatched table adds one formatted line, so a final failure lists all
                    // tables still short, not only the first.
                    for (int i = 0; i < arrTableName.Length; i++)
                    {
                        //there's issue writing 11.1 SigtDis
                        sTableNameLower = arrTableName[i].ToString();
                        if (sTableNameLower.Equals("SIGTDIS", StringComparison.InvariantCultureIgnoreCase) && sAOLVersion.Equals("11.1", StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        // For example, a target of 120 with 118 rows counted adds a line naming
                        // the table, 118 and 120.
                        if (arrRSCountTarget[i] != arrRSCount[i])
                        {
                            sErr = sErr + string.Format(AOLLocalization.Properties.Resources.RecordCountMismatchForTableRSCountInDBRSCountInText, arrTableName[i], arrRSCount[i].ToString(), arrRSCountTarget[i].ToString()) + "\r\n";
                        }
                    }
                    // An empty mismatch text means all checked tables reached their targets; err
                    // is still empty, so the method returns success.
                    if (sErr.Length == 0) // all recordsets are updated
                        break;
                    #endregion

                    #region do we need to wait more?
                        // On the fiftieth round the last mismatch list becomes the returned error
                        // instead of waiting again.
                        if (i_Counter >= iMaxAttemptCount) // have waited enough, so exit
                        {
                            err = sErr;
                            goto label1;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(2000); // wait for 2 secs then retry
                        }
                    #endregion
                }
            }
            catch (Exception exc)
            {
                err = exc.Message + "\r\n" + exc.StackTrace;
            }
        // Shared exit for count errors, timeout and exceptions; the table release here runs on
        // every path.
        label1:
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        #endregion

        #region Get Config RS Var
        /// <summary>get config info</summary>
        public object GetConfigInfo(string sKey, string sSQL)
        {
            string err = "";
            // DBNull is the marker for a value not found in the local cache, and it is the
            // starting value when no key is given.
            Object oVal = Convert.DBNull;

            try
            {   // if key is available, first try to get from local value
                // An empty key skips the cache and always goes to the server query.
                if (sKey.Length > 0)
                    oVal = TheProjInfo.thePChangeGroup.GetValByKey(sKey);

                // The server is queried only on a cache miss, so a cached value, once present,
                // takes precedence over the database.
                if (oVal == Convert.DBNull)
                    oVal = m_TheConfigObj.GetConfigInfo(Pw, sSQL);
            }
            catch (Exception exc)
            {
                err = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (err.Length > 0)
            {
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // Unlike the other methods, this one throws on failure instead of returning an
                // error string; the callers in this class wrap it in their own try blocks and turn
                // the exception into their error result.
                throw new Exception(err);
            }
            return oVal;
        }

        /// <summary>get one tag's data type - tid</summary>
        public string GetTagDataTypeByID(string sTID, out Int16 iDataType)
        {
            string err = "";
            iDataType = 0;
            try
            {
                Object oDataType;
                int iTID;
                // A non-numeric sTID parses to 0, so the query then asks for TID = 0.
                int.TryParse(sTID, out iTID);
                string SQL = "SELECT ValueDataType FROM Tags WHERE TID = " + iTID.ToString();
                // The cache key uses sTID as given, not the parsed number, so "007" and "7" use
                // different keys but the same query.
                string sKey = "Tags_ValueDataType_" + sTID;

                oDataType = GetConfigInfo(sKey, SQL);
                // The value is unboxed directly as Int16, so the column must come back as a short;
                // any other boxed type throws and is reported through the catch.
                if (oDataType != null)
                    iDataType = (Int16)oDataType;
                else
                    err = AOLLocalization.Properties.Resources.FailedToRetrievedTagDatatype;
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        /// <summary>get one tag's data type - name</summary>
        public string GetTagDataTypeByname(string sName, out Int16 iDataType)
        {
            string err = "";
            iDataType = 0;
            try
            {
                string sTID;

                // The tag name is first resolved to its TID through the tag group, and a lookup
                // error stops here.
                err = TheProjInfo.theTagGroup.GetTIDByName(sName, out sTID);
                if (err.Length > 0)
                    goto labelE;
                int TID;
                // The TID must be numeric before querying; otherwise a localized "failed to
                // retrieve tag ID" message naming the tag is returned.
                if (!int.TryParse(sTID, out TID))
                {
                    err = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTag, sName);
                    goto labelE;
                }
                err = GetTagDataTypeByID(sTID, out iDataType);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
        labelE:

            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        /// <summary>get APlus external version</summary>
        public string GetAPlusExternalVersion(out string sAPlusExternalVersion)
        {
            string err = "";
            object oVal = null;

            // The default external version is set first, so it remains the result whenever the
            // lookup throws or returns null.
            sAPlusExternalVersion = VersionHelper.DefaultSimulatorExternalVersion;

            try
            {
                string SQL = "SELECT Miscellaneous FROM Setup";
                string sKey = "Setup_Miscellaneous";
                oVal = GetConfigInfo(sKey, SQL);
                // A DBNull column turns into an empty string through ToString, not into the
                // default.
                if (oVal != null)
                    sAPlusExternalVersion = oVal.ToString();
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>get Control pair</summary>
        public string GetCtrlPair(int iVID, out int iManipulatedPair, out int iControlledPair)
        {
            string err = "";
            object oVal = null;
            object oVal1 = null;
            iManipulatedPair = 0;
            iControlledPair = 0;

            try
            {
                string sKey, sKey1;
                string sVID = iVID.ToString();
                sKey = "Variables_ManipulatedPair_" + sVID;
                sKey1 = "Variables_ControlledPair_" + sVID;
                // Both pair values are looked up in the local cache by keys built from the
                // variable ID, e.g. "Variables_ManipulatedPair_12".
                oVal = TheProjInfo.thePChangeGroup.GetValByKey(sKey);
                oVal1 = TheProjInfo.thePChangeGroup.GetValByKey(sKey1);
                // If either value is missing the server fills both outputs in one call.
                if (oVal == Convert.DBNull || oVal1 == Convert.DBNull) // if one of them is null
                {
                    err = m_TheConfigObj.GetCtrlPair(iVID, ref iManipulatedPair, ref iControlledPair);
                    if (err.Length > 0)
                        goto label1;
                }

                // Cached values then override what the server returned; for example, a cached
                // ManipulatedPair of 5 with no cached ControlledPair gives 5 and the server's
                // ControlledPair.
                if (oVal != Convert.DBNull)
                    iManipulatedPair = (int)oVal;
                if (oVal1 != Convert.DBNull)
                    iControlledPair = (int)oVal1;
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            label1:
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>get xparameter pair</summary>
        public string GetParamPair(int iVID, out int iParameterPair, out int iPairedTo, out int iSecMeas, out int iAlternateTo)
        {
            string err = "";
            object oVal = null;
            object oVal1 = null;
            object oVal2 = null;
            object oVal3 = null;
            iParameterPair = 0;
            iPairedTo = 0;
            iSecMeas = 0;
            iAlternateTo = 0;

            try
            {
                string sKey, sKey1, sKey2, sKey3;
                string sVID = iVID.ToString();
                sKey = "Variables_ParameterPair_" + sVID;
                sKey1 = "Variables_PairedTo_" + sVID;
                sKey2 = "Variables_SecMeas_" + sVID;
                sKey3 = "Variables_AlternateTo_" + sVID;
                // Four cache lookups use the same key scheme, one per pairing column of the
                // variable.
                oVal = TheProjInfo.thePChangeGroup.GetValByKey(sKey);
                oVal1 = TheProjInfo.thePChangeGroup.GetValByKey(sKey1);
                oVal2 = TheProjInfo.thePChangeGroup.GetValByKey(sKey2);
                oVal3 = TheProjInfo.thePChangeGroup.GetValByKey(sKey3);
                // One missing value is enough to fetch all four from the server; the checks below
                // then put cached values back over the server results.
                if (oVal == Convert.DBNull || oVal1 == Convert.DBNull || oVal2 == Convert.DBNull || oVal3 == Convert.DBNull) // if one of them is null
                {
                    err = m_TheConfigObj.GetParamPair(iVID, ref iParameterPair, ref iPairedTo, ref iSecMeas, ref iAlternateTo);
                    if (err.Length > 0)
                        goto label1;
                }

                if (oVal != Convert.DBNull)
                    iParameterPair = (int)oVal;
                if (oVal1 != Convert.DBNull)
                    iPairedTo = (int)oVal1;
                if (oVal2 != Convert.DBNull)
                    iSecMeas = (int)oVal2;
                if (oVal3 != Convert.DBNull)
                    iAlternateTo = (int)oVal3;
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            label1:
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>for MisaVo EQ ST, get one model's model path, runtype and MID</summary>
        public string GetModelPath(string sModelName, out string sModelPath, out short iSolType, out int iMID)
        {
            string err = "";
            DataTable dt = null;
            sModelPath = "";
            iSolType = 0;
            iMID = 0;

            try
            {
                string SQL;
                // Single quotes in the model name are doubled for the SQL literal, e.g. A'B
                // becomes A''B, and a null name is treated as empty.
                SQL = "SELECT ModelName, ModelNameUserEntered, ModelPath, ModelPathUserEntered, MID, ApRunType, ApRunTypeUserEntered FROM Models WHERE ModelName='" + (sModelName ?? "").Replace("'", "''") + "'";
                err = m_TheConfigObj.GetCliRS(Pw, SQL, out dt);
                if (err.Length > 0)
                    goto label1;

                // Only the first matching row is read; if no row matches, the row access throws
                // and the catch turns it into the error string.
                sModelPath = dt.Rows[0]["ModelPath"].ToString(); // [MODELPATH]
                // ApRunType is unboxed as Int16 and MID as int, so the columns must come back with
                // exactly those types.
                iSolType = (Int16)dt.Rows[0]["ApRunType"];  // [APRUNTYPE]
                iMID = (int)dt.Rows[0]["MID"];
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
        label1:

            if (dt != null)
            {
                // The result table is cleared and disposed on every exit path, including after a
                // failed query.
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        /// <summary>
        /// Same lookup as GetModelPath, but it also returns the model's ObjectList column.
        /// </summary>
        public string GetModelPathEx(string sModelName, out string sModelPath, out short iAPlusRunType, out int iMID, out string sObjectList)
        {
            string err = "";
            DataTable dt = null;
            sModelPath = "";
            iAPlusRunType = 0;
            iMID = 0;
            sObjectList = "";

            try
            {
                string SQL;
                SQL = "SELECT ModelName, ModelNameUserEntered, ModelPath, ModelPathUserEntered, MID, ApRunType, ApRunTypeUserEntered, ObjectList FROM Models WHERE ModelName='" + (sModelName ?? "").Replace("'", "''") + "'";
                err = m_TheConfigObj.GetCliRS(Pw, SQL, out dt);
                if (err.Length > 0)
                    goto label1;

                sModelPath = dt.Rows[0]["ModelPath"].ToString(); // [MODELPATH]
                iAPlusRunType = (Int16)dt.Rows[0]["ApRunType"];  // [APRUNTYPE]
                iMID = (int)dt.Rows[0]["MID"];
                // A null ObjectList leaves sObjectList empty instead of producing a DBNull string.
                if (dt.Rows[0]["ObjectList"] != Convert.DBNull)
                    sObjectList = dt.Rows[0]["ObjectList"].ToString();
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
        label1:

            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }
        #endregion

        #region Config, Project file related
        ///<summary>Get Content of ChangeLogs.txt in Ascending order</summary>
        public string GetChangeLog(out string sFileContent)
        {
            string err = "", sSQL, sSchemaIni, sChangeLogFilePathName="ChangeLogs.txt", sContent="", sTemp;
            string[] arrColLabel, arrColDataType, arrSchemaColLabel, arrChangeLog, arrLine;
            List<string> lstSchemaIni = null;
            sFileContent = "";
            List<string> lstColHeader = new List<string>();
            string sColHeader = string.Empty;
            try
            {
                // Five parallel arrays describe the columns: schema names for SQL and schema.ini,
                // localized labels for the header line, and the schema.ini data types.
                arrSchemaColLabel = new string[5];
                arrColLabel = new string[5];
                arrColDataType = new string[5];
                lstSchemaIni = new List<string>();
                arrSchemaColLabel[0] = "Time";
                arrSchemaColLabel[1] = "User";
                arrSchemaColLabel[2] = "PCName";
                arrSchemaColLabel[3] = "Program";
                arrSchemaColLabel[4] = "Change";

                arrColLabel[0] = AOLLocalization.Properties.Resources.Time;
                arrColLabel[1] = AOLLocalization.Properties.Resources.User;
                arrColLabel[2] = AOLLocalization.Properties.Resources.PCName;
                arrColLabel[3] = AOLLocalization.Properties.Resources.Program;
                arrColLabel[4] = AOLLocalization.Properties.Resources.Change;

                arrColDataType[0] = "Date";
                arrColDataType[1] = "Text";
                arrColDataType[2] = "Text";
                arrColDataType[3] = "Text";
                arrColDataType[4] = "LongChar";
                // Schema.ini lines for the export: a section named after the file, a header row,
                // semicolon delimiting and Unicode text.
                lstSchemaIni.Add("[" + sChangeLogFilePathName + "]");
                lstSchemaIni.Add("ColNameHeader = True");
                lstSchemaIni.Add("Format = Delimited(" + AOLConstants.StringSemicolon + ")");
                lstSchemaIni.Add("CharacterSet = Unicode");
                for (int i = 0; i < arrSchemaColLabel.Length; i++)
                {
                    lstColHeader.Add(StringUtils.AddDoubleQuoteToLeftAndRight(arrSchemaColLabel[i]));
                    // Each column adds a line such as "Col1=Time Date"; the name is then
                    // bracketed, e.g. [Time], for the SELECT below.
                    lstSchemaIni.Add("Col" + (i + 1).ToString() + "=" + arrSchemaColLabel[i] + " " + arrColDataType[i]);
                    arrSchemaColLabel[i] = "[" + arrSchemaColLabel[i] + "]";
                }
                sSchemaIni = string.Join("\r\n", lstSchemaIni);
                // Rows are ordered by Time, which gives the ascending order the summary promises.
                sSQL = "SELECT " + string.Join(", ", arrSchemaColLabel) + " FROM [BBBBB].[dbo].[ChangeLogs] ORDER BY Time";
                sColHeader = string.Join(AOLConstants.StringSemicolon, lstColHeader);
                // The server writes the ChangeLogs table into a text file in the client folder,
                // using the schema and the quoted semicolon header.
                err = m_TheConfigObj.Table2TxtFile(Pw, "ChangeLogs", sSchemaIni, sSQL, m_ClientFolder, sColHeader);
                if (err.Length > 0)
                {
                    goto label1;
                }
                // The file is then moved and read back from the project's top directory as one
                // string.
                err = m_TheConfigObj.MoveFile(Pw, m_ClientFolder, "", sChangeLogFilePathName, sChangeLogFilePathName);
                if (err.Length > 0)
                {
                    goto label1;
                }
                err = m_TheConfigObj.GetFileContentFromProjectTopDir(sChangeLogFilePathName, out sContent);
                if (err.Length > 0)
                {
                    goto label1;
                }
                // Empty lines are dropped by the split; the first remaining line is the header
                // written above.
                arrChangeLog = sContent.Split(AOLConstants.StringArrayNewLine, StringSplitOptions.RemoveEmptyEntries);
                // The schema list is reused to collect the tab-separated output lines.
                lstSchemaIni.Clear(); // we will reuse lst
                for (int i = 0; i < arrChangeLog.Length; i++)
                {
                    if (arrChangeLog[i].Length == 0)
                        continue;
                    // Fields are split on the same semicolon used as the export delimiter, and
                    // their surrounding quotes are removed next.
                    arrLine = arrChangeLog[i].Split(AOLConstants.CharArraySemicolon);
                    for (int j = 0; j < arrLine.Length; j++)
                    {
                        StringUtils.RemoveDoubleQuoteForAString(ref arrLine[j]);
                        // convert first column into human readable text
                        if (j == 0 && i > 0)
                        {
                            sTemp = arrLine[j];
                            try
                            {
                                double dVal;
                                // A numeric time is read as an OLE Automation date and converted
                                // with ToLocalTime, which treats the unspecified-kind value as
                                // UTC.
                                if (double.TryParse(sTemp,
                                    NumberStyles.Any, CultureInfo.InvariantCulture, out dVal))
                                {
                                    arrLine[j] = DateTime.FromOADate(dVal).ToLocalTime().ToString();
                                }
                                else
                                {
                                    // Non-numeric text is parsed as a date string; if that throws
                                    // too, the catch keeps the text as it was.
                                    arrLine[j] = Convert.ToDateTime(arrLine[j]).ToString();
                                }
                            }
                            catch
                            {
                                arrLine[j] = sTemp;
                            }
                        }
                        // convert doubled double quotes to a single double quote in 5th Column
                        if (j == 4 && !string.IsNullOrEmpty(arrLine[j]))
                        {
                            // The Change column holds quotes doubled by the delimited format; each
                            // pair is turned back into one quote.
                            arrLine[j] = arrLine[j].Replace("\"\"", "\"");
                        }
                        if (i == 0)
                        {
                            // The header row's fields are replaced by the localized labels, so the
                            // header can have at most five fields.
                            arrLine[j] = arrColLabel[j];
                        }
                    }
                    // Output lines are tab-separated, not semicolon-separated like the exported
                    // file.
                    lstSchemaIni.Add(string.Join("\t", arrLine));
                }
                // With no lines the content stays an empty string.
                if (lstSchemaIni.Count > 0)
                    sFileContent = string.Join("\r\n", lstSchemaIni);
            }
            catch (Exception exc)
            {
                err = exc.Message + "\r\n" + exc.StackTrace;
            }
        label1:
            ArrayUtils.NullAStringList(ref lstSchemaIni);
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        ///<summary>get ft password</summary>
        public string GetFTPassword(out string sOut)
        {
            string err = "";
            sOut = "";

            try
            {
                object o = GetConfigInfo("Setup_FTPassword", "SELECT FTPassword FROM Setup");
                // A missing value, from cache or server, is treated as empty.
                if (o == Convert.DBNull)
                    sOut = "";
                else
                    sOut = o.ToString();
                // An empty password is replaced by a fixed built-in default, so sOut is never
                // empty after a successful call.
                if (sOut.Length == 0)
                    sOut = "1234";
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }

        ///<summary>returns Unique DCSOutputTags Units and IMSOutputTags Units</summary>
        public string GetUniqueDcsImsUnits(out List<string> lstUnits)
        {
            string err = "";
            lstUnits = null;
            try
            {
                // Passes straight to the config object with Pw; lstUnits is whatever that call
                // returns, and null if it throws.
                err = m_TheConfigObj.GetUniqueDcsImsUnits(Pw, out lstUnits);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        ///<summary>runsequence records of current group</summary>
        ///<param name="iOrderIndex">if 0 then pick the VIDs from out side (this happens when other functions ask this, i.e. Get Resultset). Else, this function will rearrange VIDs and pick from AOL.</param>
        public string GetRunSequences(Int16 iOrderIndex, out string sContent)
        {
            // The wrappers from here on pass this instance's config object and Pw to the overloads
            // that take them explicitly.
            return GetRunSequences(m_TheConfigObj, Pw, iOrderIndex, out sContent);
        }

        ///<summary>resultset records of current group</summary>
        ///<param name="iOrderIndex">if 0 then pick the VIDs from out side (this happens when other functions ask this, i.e. Get Snapshot). Else, this function will rearrange VIDs and pick from AOL.</param>
        public string GetResultSets(TableView xTableView, Int16 iOrderIndex, PChangeGroup xPChangeGroup, int iSeqIDFilter, string sFilter, out string sResultSetIDs)
        {
            return GetResultSets(xTableView, m_TheConfigObj, Pw, iOrderIndex, xPChangeGroup, iSeqIDFilter, sFilter, out sResultSetIDs);
        }

        ///<summary>dcrun records of current group</summary>
        public string GetDCRuns(Int16 iOrderIndex, out string sContent)
        {
            return GetDCRuns(m_TheConfigObj, Pw, iOrderIndex, out sContent);
        }

        ///<summary>modelruninput records of current group</summary>
        public string GetModelRunInputs(Int16 iOrderIndex, out string sContent)
        {
            return GetModelRunInputs(m_TheConfigObj, Pw, iOrderIndex, out sContent);
        }

        ///<summary>snapshot records of current group</summary>
        ///<param name="iOrderIndex">if 0 then pick the VIDs from out side (this happens when other functions ask this, i.e. Get Snapshot Dependency). Else, this function will rearrange VIDs and pick from AOL.</param>
        public string GetSnapshots(TableView xTableView, Int16 iOrderIndex, PChangeGroup xPChangeGroup, ResultSetsGroup xResultSetsGroup, out string sContent)
        {
            return GetSnapshots(m_TheConfigObj, Pw, xTableView, iOrderIndex, xPChangeGroup, xResultSetsGroup, out sContent);
        }

        /// <summary>
        /// Convenience overload: orders by the Variables Name index, MID 0 and no filter, and
        /// discards the VID list.
        /// </summary>
        public string GetInSimulatorVarDef()
        {
            string sVIDs;
            return GetInSimulatorVarDef(AOLSystemHelper.GetOrderIndex("Variables", "Name"), 0, "", out sVIDs);
        }

        ///<summary>get ModelRunInput Group records and create table content</summary>
        public string GetInSimulatorVarDef(Int16 iOrderIndex, int iMID, string sFilter, out string sVIDs)
        {
            string err = "";
            short[] arrTagsIndexTimestampNames, arrModelListIndexTimestampNames, arrVarDefIndexTimestampNames;
            Int16 iUnitsIndex;
            double[] arrTagsIndexTimestamps, arrModelListIndexTimestamps, arrVarDefIndexTimestamps;
            double dUnitsIndexTimestampInProject;
            bool[] arrChangedArrayTag, arrChangedArrayModelList, arrChangedArrayVarDef;
            bool bOrder;
            DataTable dtUnitsFromServer = null;
            DataTable dtModelListFromServer = null;
            DataTable dtTagsFromServer = null;
            DataTable dtVariablesFromServer = null;
            sVIDs = "";
            try
            {
                // The stored units timestamp is read so the server can report whether units
                // changed.
                iUnitsIndex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
                dUnitsIndexTimestampInProject = AOLSystemHelper.GetCfgTimeStampByIndex(iUnitsIndex);
                // Tag and model-list timestamp arrays are prepared next; each produces names,
                // timestamps and changed flags.
                err = GetIndexTimestampChangedArraysForTag(out arrTagsIndexTimestampNames, out arrTagsIndexTimestamps, out arrChangedArrayTag);
                if (err.Length > 0)
                    goto label1;

                err = AOLSystemHelper.GetArraysForModelList(out arrModelListIndexTimestampNames, out arrModelListIndexTimestamps,
                    out arrChangedArrayModelList);
                if (err.Length > 0)
                    goto label1;

                // These keys list every variable-definition column whose timestamp is tracked,
                // plus the add and delete markers.
                string[] astrKeys_VarDef = { "Variable_Added", "Variable_Deleted", "Variables_Name", "Variables_Description", "Variables_VarUnitsType", "Variables_VariableUnits",
                "Variables_PhysicalTypeDisplayName", "Variables_SourceTag", "Variables_SourceTagType", "Variables_Critical",
                "Variables_UnitsTypeInModel", "Variables_UnitsInModel", "Variables_SpecType", "Variables_TargetTag", "Variables_RTOResultsValue", "Variables_VariableType", "Variables_MID",
                };
                err = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(astrKeys_VarDef, out arrVarDefIndexTimestampNames,
                    out arrVarDefIndexTimestamps, out arrChangedArrayVarDef);
                if (err.Length > 0)
                    goto label1;

                // If the local variable group already has an order for this index, bOrder tells
                // the server an ordering exists.
                sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
                bOrder = sVIDs.Length > 0;

                // One server call takes all the timestamps by reference and may return tables for
                // variables, units, tags and the model list.
                err = m_TheConfigObj.GetInSimulatorVarDef(Pw, bOrder, iOrderIndex, ref arrVarDefIndexTimestamps,
                    out dtVariablesFromServer, ref dUnitsIndexTimestampInProject, out dtUnitsFromServer,
                    ref arrTagsIndexTimestamps, out dtTagsFromServer, ref arrModelListIndexTimestamps,
                    out dtModelListFromServer);
                if (err.Length > 0)
                    goto label1;

                // Units are applied and their timestamp saved before tags and models, which are
                // merged only when their tables came back.
                err = UpdateUnitsAndTimestamp(iUnitsIndex, dUnitsIndexTimestampInProject, dtUnitsFromServer);
                if (err.Length > 0)
                    goto label1;

                if (dtTagsFromServer != null) // panel
                {
                    // Changed flags are computed from the timestamps returned by the server before
                    // the tag table is merged, so only flagged columns are updated.
                    err = AOLSystemHelper.SetChangedArray(arrTagsIndexTimestampNames, arrTagsIndexTimestamps, ref arrChangedArrayTag);
                    if (err.Length > 0)
                        goto label1;

                    err = UpdateTagListAndTimestamp(arrTagsIndexTimestampNames, arrTagsIndexTimestamps, arrChangedArrayTag, dtTagsFromServer);
                    if (err.Length > 0)
                        goto label1;
                }
                if (dtModelListFromServer != null) // panel
                {
                    err = AOLSystemHelper.SetChangedArray(arrModelListIndexTimestampNames, arrModelListIndexTimestamps, ref arrChangedArrayModelList);
                    if (err.Length > 0)
                        goto label1;

                    err = UpdateModelListAndTimestamp(arrModelListIndexTimestampNames, arrModelListIndexTimestamps, arrChangedArrayModelList, dtModelListFromServer);
                    if (err.Length > 0)
                        goto label1;
                }

                // With no variable table returned, the VID list is rebuilt from the local variable
                // group with the order, MID and filter.
                if (dtVariablesFromServer == null)
                {
                    err = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
                    goto label1;
                }

                // The same changed-flag step is applied to the variable definitions before they
                // are merged into the variable group.
                err = AOLSystemHelper.SetChangedArray(arrVarDefIndexTimestampNames, arrVarDefIndexTimestamps, ref arrChangedArrayVarDef);
                if (err.Length > 0)
                    goto label1;

                err = TheProjInfo.theVarGroup.SetInSimulatorVarDef(iOrderIndex, arrChangedArrayVarDef, dtVariablesFromServer, iMID, sFilter, out sVIDs);
                if (err.Length > 0)
                    goto label1;

                // Variable timestamps are stored only after the merge succeeds, so a failed merge
                // does not advance them.
                err = AOLSystemHelper.UpdateTimestamsByChangedArray(arrVarDefIndexTimestampNames, arrVarDefIndexTimestamps, arrChangedArrayVarDef);
                if (err.Length > 0)
                    goto label1;
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }

        // All four server tables are released here on every path, whether or not they were used.
        label1:
            if (dtVariablesFromServer != null)
            {
                dtVariablesFromServer.Clear();
                dtVariablesFromServer.Dispose();
                dtVariablesFromServer = null;
            }
            if (dtUnitsFromServer != null)
            {
                dtUnitsFromServer.Clear();
                dtUnitsFromServer.Dispose();
                dtUnitsFromServer = null;
            }
            if (dtModelListFromServer != null)
            {
                dtModelListFromServer.Clear();
                dtModelListFromServer.Dispose();
                dtModelListFromServer = null;
            }
            if (dtTagsFromServer != null)
            {
                dtTagsFromServer.Clear();
                dtTagsFromServer.Dispose();
                dtTagsFromServer = null;
            }
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return err;
        }

        #endregion

        #region Causality
        /// <summary>for WCF</summary>
        public static string DeleteFile(string sFilePathName, out bool bDone)
        {
            // Static, so it needs no instance state; it reaches the DCOM object on the local host
            // on its own.
            string err = "", sHostName;
            IAOLDCom m_TheAOLDCom = null;
            bDone = false;

            try
            {
                // The local host name is resolved first, and that name is used to obtain the DCOM
                // object.
                err = NetUtils.GetLocalHostName(out sHostName, true);
                if (err.Length > 0)
                    goto label1;

                err = RemotingUtils.GetDComObjectOnServer(sHostName, out m_TheAOLDCom);
                if (err.Length > 0)
                    goto label1;

                // bDone comes from the DCOM call; it stays false if any earlier step failed.
                err = m_TheAOLDCom.DeleteFile(sFilePathName, out bDone);
            }
            catch (Exception exc) { err = exc.Message + "\r\n" + exc.StackTrace; }
            label1:

            m_TheAOLDCom = null;
            if (err.Length > 0)
                err = err + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

            return err;
        }
        #endregion
    }
}
