// Part of the stand-in for the project server (stubs/AOLServer): the model, variable, tag and file
// operations of IAOLConfig. Files live in the project folder: a model's offline files in Models.ModelPath
// (else OffLine), its online copy in OnLine\<model folder> (Hist\<model folder> for history) with its
// variable database ModelVarDB.txt there; DCRuns\<run name>\<conditioned dataset files> (17-character
// time prefix, then the dataset name); Snapshots\<name>[.ext]; ModelRunInputs\<name>[.ext].
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AOLUtils;

namespace AOLServer
{
    public partial class AOLConfig
    {
        private const string VDBFileName = "ModelVarDB.txt";
        private const string VDBHeader = "Block;Name;Description;UnitsType;Units;SpecType;VariableType";
        private const int DatasetPrefixLength = 17;
        private static readonly string[] s_arrCRJXTables = { "CaseScripts", "ReadSupScripts", "Journals", "Xfiles" };

        #region Helpers
        /// <summary>The name and the offline, online and history folders of model iMID.</summary>
        private string ModelDirs(int iMID, out string sModelName, out string sOffDir, out string sOnDir, out string sHistDir)
        {
            sModelName = sOffDir = sOnDir = sHistDir = "";
            DataTable dt = Query("SELECT ModelName, ModelPath FROM Models WHERE MID = @p0", iMID);
            if (dt.Rows.Count == 0) return "No model has the MID " + iMID.ToString() + ".";
            sModelName = Convert.ToString(dt.Rows[0][0]);
            string sFolder;
            string sErr = StringUtils.ModelNameToModelFolderName(sModelName, out sFolder);
            if (sErr.Length > 0) return sErr;
            sOffDir = Convert.ToString(dt.Rows[0][1]);
            if (sOffDir.Trim().Length == 0) sOffDir = Path.Combine(ProjectDir, "OffLine");
            sOnDir = Path.Combine(ProjectDir, "OnLine", sFolder);
            sHistDir = Path.Combine(ProjectDir, "Hist", sFolder);
            return "";
        }

        /// <summary>iMID = the MID of model sModelName; an error when there is no such model.</summary>
        private string MIDOf(string sModelName, out int iMID)
        {
            object x = Scalar("SELECT MID FROM Models WHERE ModelName = @p0", sModelName ?? "");
            iMID = (x == null || x == DBNull.Value) ? 0 : Convert.ToInt32(x);
            return iMID == 0 ? "Model " + sModelName + " does not exist." : "";
        }

        /// <summary>The files and folders of sDir named sName, with or without an extension (case-blind).</summary>
        private static List<string> Entries(string sDir, string sName)
        {
            if (!Directory.Exists(sDir) || string.IsNullOrEmpty(sName)) return new List<string>();
            return Directory.GetFileSystemEntries(sDir).Where(s => string.Equals(Path.GetFileName(s), sName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(s), sName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static void DeleteEntry(string sPath)
        {
            if (Directory.Exists(sPath)) Directory.Delete(sPath, true);
            else if (File.Exists(sPath)) File.Delete(sPath);
        }

        /// <summary>Renames the entries of sDir named sOld (keeping their extension) to sNew.</summary>
        private static string RenameEntries(string sDir, string sOld, string sNew)
        {
            foreach (string sPath in Entries(sDir, sOld))
            {
                bool bExt = !string.Equals(Path.GetFileName(sPath), sOld, StringComparison.OrdinalIgnoreCase);
                string sTarget = Path.Combine(sDir, sNew + (bExt ? Path.GetExtension(sPath) : ""));
                if (string.Equals(sTarget, sPath, StringComparison.Ordinal)) continue;
                if ((File.Exists(sTarget) || Directory.Exists(sTarget)) && !string.Equals(sTarget, sPath, StringComparison.OrdinalIgnoreCase))
                    return sTarget + " exists already.";
                if (Directory.Exists(sPath)) Directory.Move(sPath, sTarget); else File.Move(sPath, sTarget);
            }
            return "";
        }

        /// <summary>s with every sOld replaced by sNew (case-blind).</summary>
        private static string ReplaceText(string s, string sOld, string sNew)
        {
            return Regex.Replace(s ?? "", Regex.Escape(sOld), (sNew ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>sValue as a value of the type the schema gives sTable.sField (DBNull for an empty non-text value).</summary>
        private static object Typed(string sTable, string sField, string sValue)
        {
            short nType;
            AOLSystemHelper.GetAOLDataType(sTable, sField, out nType);
            string s = (sValue ?? "").Trim();
            if (nType == (short)AOLDataTypeEnum.ttAnsiString || nType == (short)AOLDataTypeEnum.ttAnsiShortString) return sValue ?? "";
            if (s.Length == 0) return DBNull.Value;
            if (nType == (short)AOLDataTypeEnum.ttBoolean)
            {
                bool b;
                return bool.TryParse(s, out b) ? b : double.Parse(s, CultureInfo.InvariantCulture) != 0;
            }
            if (nType == (short)AOLDataTypeEnum.ttInt16 || nType == (short)AOLDataTypeEnum.ttInt32) return Convert.ToInt32(double.Parse(s, CultureInfo.InvariantCulture));
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        private static void Post(ICallBackAgent xAgent, string sMessage)
        {
            if (xAgent != null) xAgent.MessageToClient(sMessage);
        }

        /// <summary>Writes the variable database of model iMID (its variables) to sOnDir\ModelVarDB.txt.</summary>
        private void WriteVDB(int iMID, string sOnDir)
        {
            DataTable dt = Query("SELECT Name, Description, UnitsTypeInModel, UnitsInModel, SpecType, VariableType FROM Variables WHERE MID = @p0 ORDER BY Name", iMID);
            StringBuilder sb = new StringBuilder(VDBHeader);
            foreach (DataRow r in dt.Rows)
            {
                string sName = Convert.ToString(r[0]);
                string[] arrPart = sName.Split(new char[] { '.', '/', ':' }, StringSplitOptions.RemoveEmptyEntries);
                sb.Append("\r\n").Append(string.Join(";", new string[] { arrPart.Length > 1 ? arrPart[0] : "", sName, Convert.ToString(r[1]), Convert.ToString(r[2]),
                    Convert.ToString(r[3]), Convert.ToString(r[4], CultureInfo.InvariantCulture), Convert.ToString(r[5], CultureInfo.InvariantCulture) }.Select(s => s.Replace(";", ","))));
            }
            Directory.CreateDirectory(sOnDir);
            File.WriteAllText(Path.Combine(sOnDir, VDBFileName), sb.ToString(), Encoding.UTF8);
        }

        /// <summary>Resets the tag links of model iMID's variables that point to tags that do not exist; the number reset.</summary>
        private int ResetDanglingLinks(int iMID)
        {
            int n = 0;
            for (int i = 1; i < AOLConstants.garrVTLinkFldName.Length; i++)
            {
                string sFld = AOLConstants.garrVTLinkFldName[i], sWhere = " WHERE MID = @p0 AND [" + sFld + "] > 0 AND [" + sFld + "] NOT IN (SELECT TID FROM Tags)";
                if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Variables" + sWhere, iMID)) > 0) n += Execute("UPDATE Variables SET [" + sFld + "] = 0" + sWhere, iMID);
            }
            return n;
        }
        #endregion

        #region Tags
        /// <summary>The value of tag sTagName: the stand-in has no DCS, so it is the tag's manual input value (iRet 1 when there is no such tag).</summary>
        public string GetDCSValue(string sTagName, short iDataType, string sCIMIODevice, string sCIMIOSource, string sCIMIOUnit, string sCIMIOFormat, string sDataSource, bool bUseDSForOnline, float fPDBackupInUseForReading, ref float fValue, ref string sCValue, ref short iQual, ref short iRet, ref string sMisc)
        {
            string sErr = "";
            try
            {
                DataTable dt = Query("SELECT ManualInputValue, ManualInputValueString FROM Tags WHERE TagName = @p0", sTagName ?? "");
                if (dt.Rows.Count == 0)
                {
                    iRet = 1;
                    sMisc = "Tag " + sTagName + " does not exist.";
                    goto Done;
                }
                if (iDataType >= (short)AOLDataTypeEnum.ttAnsiString && iDataType <= (short)AOLDataTypeEnum.ttAnsiShortString)
                    sCValue = Convert.ToString(dt.Rows[0][1]);
                else
                    fValue = dt.Rows[0][0] == DBNull.Value ? 0f : Convert.ToSingle(dt.Rows[0][0]);
                iQual = 0;
                iRet = 0;
                sMisc = "No DCS connection on this server (device " + sCIMIODevice + "): the value is the tag's manual input value.";
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Clears the initialization tag of tag sTID (its type changed).</summary>
        public string ClearInitTag(string sPw, string sTID)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                Execute("UPDATE Tags SET InitTag = 0 WHERE TID = @p0", int.Parse(sTID, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameCIMIODevice(string sPw, string sOldDeviceName, string sNewDeviceName)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                Execute("UPDATE Tags SET CIMIODevice = @p1 WHERE CIMIODevice = @p0", sOldDeviceName ?? "", sNewDeviceName ?? "");
                Touch("Device_List");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Variables
        /// <summary>
        /// Adds the variables of sFileContentIn (a text file described by the schema.ini text sSchemaIni: header
        /// flag, delimiter, ColN=field type) to model iMID with type iVarType; names the model has already are
        /// counted redundant. sFileContentOut = "VarID;Name" of each added variable.
        /// </summary>
        public string AddVariables(string sPw, int iMID, short iVarType, int nTotalToAdd, string sSchemaIni, string sFileContentIn, string sClientFolder, out int nAdded, out int nRedundant, out string sFileContentOut)
        {
            string sErr = "";
            nAdded = nRedundant = 0;
            sFileContentOut = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                bool bHeader = false;
                char cDelim = ';';
                SortedDictionary<int, string> dicCol = new SortedDictionary<int, string>();
                foreach (string sLine in (sSchemaIni ?? "").Split(AOLConstants.CharArrayNewLine, StringSplitOptions.RemoveEmptyEntries))
                {
                    Match m;
                    if ((m = Regex.Match(sLine, @"^\s*ColNameHeader\s*=\s*(\w+)", RegexOptions.IgnoreCase)).Success) bHeader = m.Groups[1].Value.Equals("True", StringComparison.OrdinalIgnoreCase);
                    else if ((m = Regex.Match(sLine, @"^\s*Format\s*=\s*Delimited\((.)\)", RegexOptions.IgnoreCase)).Success) cDelim = m.Groups[1].Value[0];
                    else if (Regex.IsMatch(sLine, @"^\s*Format\s*=\s*TabDelimited", RegexOptions.IgnoreCase)) cDelim = '\t';
                    else if (Regex.IsMatch(sLine, @"^\s*Format\s*=\s*CSVDelimited", RegexOptions.IgnoreCase)) cDelim = ',';
                    else if ((m = Regex.Match(sLine, "^\\s*Col(\\d+)\\s*=\\s*\"?([^\" ]+)\"?", RegexOptions.IgnoreCase)).Success) dicCol[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
                }
                List<string> lstCol = dicCol.Values.ToList();
                int iName = lstCol.FindIndex(s => s.Equals("Name", StringComparison.OrdinalIgnoreCase));
                if (iName < 0)
                {
                    sErr = "The schema of the variables file names no Name column.";
                    goto Done;
                }
                List<string> lstLine = (sFileContentIn ?? "").Split(AOLConstants.CharArrayNewLine, StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().Length > 0).Skip(bHeader ? 1 : 0).ToList();
                if (nTotalToAdd > 0 && lstLine.Count != nTotalToAdd)
                {
                    sErr = nTotalToAdd.ToString() + " variables were to be added but the file holds " + lstLine.Count.ToString() + ".";
                    goto Done;
                }
                List<int> lstFld = Enumerable.Range(0, lstCol.Count).Where(i => AOLSystemHelper.dicAOLTableInfo["VARIABLES"].dicAOLFieldInfo.ContainsKey(lstCol[i].ToUpper())
                    && !lstCol[i].Equals("MID", StringComparison.OrdinalIgnoreCase) && !lstCol[i].Equals("VariableType", StringComparison.OrdinalIgnoreCase)
                    && !lstCol[i].Equals("VarID", StringComparison.OrdinalIgnoreCase)).ToList();
                string sSql = "INSERT INTO Variables (MID, VariableType" + string.Concat(lstFld.Select(i => ", [" + lstCol[i] + "]")) + ") VALUES (@p0, @p1"
                    + string.Concat(Enumerable.Range(0, lstFld.Count).Select(i => ", @p" + (i + 2).ToString())) + ")";
                StringBuilder sbOut = new StringBuilder("VarID;Name");
                foreach (string sLine in lstLine)
                {
                    string[] arrVal = sLine.Split(cDelim).Select(s => s.Trim().Trim('"')).ToArray();
                    string sName = iName < arrVal.Length ? arrVal[iName] : "";
                    if (sName.Length == 0 || Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Variables WHERE MID = @p0 AND Name = @p1", iMID, sName)) > 0)
                    {
                        nRedundant++;
                        continue;
                    }
                    List<object> lstPar = new List<object> { iMID, (int)iVarType };
                    lstPar.AddRange(lstFld.Select(i => Typed("Variables", lstCol[i], i < arrVal.Length ? arrVal[i] : "")));
                    Execute(sSql, lstPar.ToArray());
                    sbOut.Append("\r\n").Append(Convert.ToString(Scalar("SELECT MAX(VarID) FROM Variables WHERE MID = @p0 AND Name = @p1", iMID, sName))).Append(";").Append(sName);
                    nAdded++;
                }
                sFileContentOut = sbOut.ToString();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The lines of model iMID's variable database (header line first, ';'-separated) of block sBlockName ("" any)
        /// whose name matches sVarNameFilter, of spec type iSpec (-1 any) and variable type iVariableType (0 any).
        /// </summary>
        public string GetModelVariableList(string sPw, int iMID, string sBlockName, string sVarNameFilter, AOLSpecEnum iSpec, int iVariableType, string sClientFolder, out string sBuffer)
        {
            string sErr = "";
            sBuffer = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                string sName, sOff, sOn, sHist, sPat;
                if ((sErr = ModelDirs(iMID, out sName, out sOff, out sOn, out sHist)).Length > 0) goto Done;
                string sFile = Path.Combine(sOn, VDBFileName);
                if (!File.Exists(sFile)) goto Done;
                if ((sErr = StringUtils.FilterToPattern(string.IsNullOrEmpty(sVarNameFilter) ? "*" : sVarNameFilter, out sPat)).Length > 0) goto Done;
                List<string> lstOut = new List<string> { VDBHeader };
                foreach (string sLine in File.ReadAllLines(sFile).Skip(1).Where(s => s.Trim().Length > 0))
                {
                    string[] a = sLine.Split(';');
                    if (a.Length < 7) continue;
                    if (!string.IsNullOrEmpty(sBlockName) && !a[0].Equals(sBlockName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!Regex.IsMatch(a[1], sPat, RegexOptions.IgnoreCase)) continue;
                    if ((int)iSpec != (int)AOLSpecEnum.AOLSunitVarAny && a[5] != ((int)iSpec).ToString(CultureInfo.InvariantCulture)) continue;
                    if (iVariableType != (int)AOLVeriableTypeEnum.AOLVTandXVar && a[6] != iVariableType.ToString(CultureInfo.InvariantCulture)) continue;
                    lstOut.Add(sLine);
                }
                sBuffer = string.Join("\r\n", lstOut);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Runs the units updates sSQLs (statements separated by ';' or line breaks outside quotes).</summary>
        public string UpdateUnitsByUnitsInModel(string sPw, string sSQLs)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                foreach (Match m in Regex.Matches(sSQLs ?? "", @"(?:'[^']*'|[^;\r\n'])+"))
                {
                    if (m.Value.Trim().Length > 0) Execute(m.Value.Trim());
                }
                Touch("Variables_PhysicalTypeDisplayName");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Models
        /// <summary>Date (last write) and block and variable counts of model iMID's variable database; bRefreshVDB when they differ from the client's.</summary>
        public string GetVDBInfo(int iMID, ref DateTime dtVDBTimeStamp, out bool bRefreshVDB, ref int nBlocks, ref int nVars)
        {
            string sErr = "";
            bRefreshVDB = false;
            try
            {
                string sName, sOff, sOn, sHist;
                if ((sErr = ModelDirs(iMID, out sName, out sOff, out sOn, out sHist)).Length > 0) goto Done;
                string sFile = Path.Combine(sOn, VDBFileName);
                DateTime dt = File.Exists(sFile) ? File.GetLastWriteTime(sFile) : DateTime.MinValue;
                bRefreshVDB = dt != dtVDBTimeStamp || nBlocks < 0 || nVars < 0;
                if (!bRefreshVDB) goto Done;
                List<string[]> lst = dt == DateTime.MinValue ? new List<string[]>() : File.ReadAllLines(sFile).Skip(1).Where(s => s.Trim().Length > 0).Select(s => s.Split(';')).ToList();
                dtVDBTimeStamp = dt;
                nVars = lst.Count;
                nBlocks = lst.Where(a => a[0].Length > 0).Select(a => a[0].ToUpperInvariant()).Distinct().Count();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string DeleteModelVarDB(int iMID)
        {
            string sErr = "";
            try
            {
                string sName, sOff, sOn, sHist;
                if ((sErr = ModelDirs(iMID, out sName, out sOff, out sOn, out sHist)).Length > 0) goto Done;
                DeleteEntry(Path.Combine(sOn, VDBFileName));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The folders, then the files, of model iMID's offline folder (sTypes "Folder"/"File").</summary>
        public string GetOfflineContent(int iMID, out string sNames, out string sTypes)
        {
            string sErr = "";
            sNames = sTypes = "";
            try
            {
                string sName, sOff, sOn, sHist;
                if ((sErr = ModelDirs(iMID, out sName, out sOff, out sOn, out sHist)).Length > 0) goto Done;
                if (!Directory.Exists(sOff))
                {
                    sErr = "The offline folder " + sOff + " does not exist.";
                    goto Done;
                }
                List<string> lstName = Directory.GetDirectories(sOff).Select(Path.GetFileName).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();
                int nFolders = lstName.Count;
                lstName.AddRange(Directory.GetFiles(sOff).Select(Path.GetFileName).OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
                sNames = string.Join(";", lstName);
                sTypes = string.Join(";", lstName.Select((s, i) => i < nFolders ? FileFolderUtils.TypeFolder : FileFolderUtils.TypeFile));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Copies the files and folders sNames (types sTypes, ';'-separated) from sFromPath to sToPath.</summary>
        public string CopyFilesAndFolders(string sNames, string sTypes, string sFromPath, string sToPath)
        {
            string sErr = "";
            try
            {
                string[] arrName = (sNames ?? "").Length == 0 ? new string[0] : sNames.Split(';');
                string[] arrType = (sTypes ?? "").Length == 0 ? new string[0] : sTypes.Split(';');
                if (arrName.Length != arrType.Length)
                {
                    sErr = "The list holds " + arrName.Length.ToString() + " names but " + arrType.Length.ToString() + " types.";
                    goto Done;
                }
                Directory.CreateDirectory(sToPath);
                for (int i = 0; i < arrName.Length; i++)
                {
                    string sFrom = Path.Combine(sFromPath, arrName[i]), sTo = Path.Combine(sToPath, arrName[i]);
                    if (arrType[i].Trim().Equals(FileFolderUtils.TypeFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        if ((sErr = FileFolderUtils.CopyFolder(sFrom, sTo)).Length > 0) goto Done;
                    }
                    else
                    {
                        File.Copy(sFrom, sTo, true);
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Adds to model sModelName the signals of SigTIDs it does not have in SigTIDMIDs yet.</summary>
        public string AddSigTIDMIDsRecordsForAModel(string sPw, string sModelName)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                int iMID;
                if ((sErr = MIDOf(sModelName, out iMID)).Length > 0) goto Done;
                Execute("INSERT INTO SigTIDMIDs (MID, SigName, TID, Description) SELECT @p0, SigName, TID, Description FROM SigTIDs WHERE SigName NOT IN (SELECT SigName FROM SigTIDMIDs WHERE MID = @p0)", iMID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Gives model sModelName its default record (named after the model, empty content) in CaseScripts, ReadSupScripts, Journals and Xfiles where it has none.</summary>
        public string AddCRJXRecordsForAModel(string sPw, string sModelName)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                int iMID;
                if ((sErr = MIDOf(sModelName, out iMID)).Length > 0) goto Done;
                foreach (string sTable in s_arrCRJXTables) DefaultRecords(sTable, iMID, false);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Adds the default record of model iMID to sTable (bReset: after deleting the model's records; else only when it has none).</summary>
        private void DefaultRecords(string sTable, int iMID, bool bReset)
        {
            if (bReset) Execute("DELETE FROM " + sTable + " WHERE MID = @p0", iMID);
            else if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + sTable + " WHERE MID = @p0", iMID)) > 0) return;
            Execute("INSERT INTO " + sTable + " (MID, Name, Content) SELECT MID, ModelName, '' FROM Models WHERE MID = @p0", iMID);
        }

        /// <summary>Empties the content of the records of model iMID (all models for iMID &lt;= 0) in sTable.</summary>
        private string ClearRecords(string sPw, string sTable, int iMID, MethodBase xMethod)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                Execute("UPDATE " + sTable + " SET Content = '' WHERE MID = @p0 OR @p0 <= 0", iMID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, xMethod);
        }

        /// <summary>Puts back the default records of model iMID (every model for iMID &lt;= 0) in sTable.</summary>
        private string ResetRecords(string sPw, string sTable, int iMID, MethodBase xMethod)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                DataTable dt = Query("SELECT MID FROM Models WHERE MID = @p0 OR @p0 <= 0", iMID);
                if (iMID > 0 && dt.Rows.Count == 0)
                {
                    sErr = "No model has the MID " + iMID.ToString() + ".";
                    goto Done;
                }
                foreach (DataRow r in dt.Rows) DefaultRecords(sTable, Convert.ToInt32(r[0]), true);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, xMethod);
        }

        public string ClearJournals(string sPw, int iMID)
        { return ClearRecords(sPw, "Journals", iMID, MethodBase.GetCurrentMethod()); }

        public string ClearReadSupScripts(string sPw, int iMID)
        { return ClearRecords(sPw, "ReadSupScripts", iMID, MethodBase.GetCurrentMethod()); }

        public string DefaultJournals(string sPw, string sMID)
        {
            int iMID;
            if (!int.TryParse((sMID ?? "").Trim(), out iMID)) return Routine("The MID " + sMID + " is not a number.", MethodBase.GetCurrentMethod());
            return ResetRecords(sPw, "Journals", iMID, MethodBase.GetCurrentMethod());
        }

        public string DefaultReadSupScripts(string sPw, int iMID)
        { return ResetRecords(sPw, "ReadSupScripts", iMID, MethodBase.GetCurrentMethod()); }

        /// <summary>Writes the new model name into the names of model iMID's run inputs and of their snapshots, and renames their files.</summary>
        public string UpdateModelNameForModelRunInputsAndSnapshots(int iMID, string sNameOld, string sNameNew)
        {
            string sErr = "";
            try
            {
                if (string.IsNullOrEmpty(sNameOld)) goto Done;
                DataTable dtMRI = Query("SELECT ID, Name FROM ModelRunInputs WHERE MID = @p0", iMID);
                DataTable dtSnap = Query("SELECT DISTINCT Snapshots.SnapshotID, Snapshots.Name FROM Snapshots INNER JOIN ResultSets ON (Snapshots.SnapshotID = ResultSets.PreRunSnapshotID"
                    + " OR Snapshots.SnapshotID = ResultSets.PostRunSnapshotID OR Snapshots.ResultSetID = ResultSets.ResultSetID) INNER JOIN ModelRunInputs ON ResultSets.ModelRunInputID = ModelRunInputs.ID"
                    + " WHERE ModelRunInputs.MID = @p0", iMID);
                foreach (DataRow r in dtMRI.Rows)
                {
                    string sOld = Convert.ToString(r[1]), sNew = ReplaceText(sOld, sNameOld, sNameNew);
                    if (sNew == sOld) continue;
                    if ((sErr = RenameEntries(Path.Combine(ProjectDir, "ModelRunInputs"), sOld, sNew)).Length > 0) goto Done;
                    Execute("UPDATE ModelRunInputs SET Name = @p1 WHERE ID = @p0", r[0], sNew);
                }
                foreach (DataRow r in dtSnap.Rows)
                {
                    string sOld = Convert.ToString(r[1]), sNew = ReplaceText(sOld, sNameOld, sNameNew);
                    if (sNew == sOld) continue;
                    if ((sErr = RenameEntries(Path.Combine(ProjectDir, "Snapshots"), sOld, sNew)).Length > 0) goto Done;
                    Execute("UPDATE Snapshots SET Name = @p1 WHERE SnapshotID = @p0", r[0], sNew);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Keeps the AI block configuration files of model sModelName (the server's table ModelAIBlockCfgXML beside Models).</summary>
        public string UpdatePathToAIBlockCfgXMLInModelsTable(string sModelName, ModelTypeEnum iModelType, List<string> lstPathToAIBlockCfgXML)
        {
            string sErr = "";
            try
            {
                int iMID;
                if ((sErr = MIDOf(sModelName, out iMID)).Length > 0) goto Done;
                Execute("CREATE TABLE IF NOT EXISTS ModelAIBlockCfgXML (ModelName TEXT COLLATE NOCASE, ModelType INTEGER, PathToAIBlockCfgXML TEXT COLLATE NOCASE)");
                Execute("DELETE FROM ModelAIBlockCfgXML WHERE ModelName = @p0", sModelName);
                foreach (string sPath in lstPathToAIBlockCfgXML ?? new List<string>())
                    Execute("INSERT INTO ModelAIBlockCfgXML (ModelName, ModelType, PathToAIBlockCfgXML) VALUES (@p0, @p1, @p2)", sModelName, (int)iModelType, sPath);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Offline to online for model iMID: copies sNames/sTypes (default: the model and its AI block folder) from
        /// the offline folder to OnLine\&lt;model folder&gt; (and Hist when bGenBoth), resets dangling tag links of its
        /// variables, writes its variable database, and hands back its AI block configuration files and their XML.
        /// </summary>
        public string OffToOn(string sClientFolder, bool bDoCopy, bool bCheckDanglingVar, string sNames, string sTypes, bool bGenBoth, int iMID, bool bGenVarList, int iMaxNumberOfNodesPerBatch, int iWaitTime, bool bHasHEOSubflowsheet, ref ICallBackAgent xCallBackAgent, out List<string> lstPathToAIBlock, out List<string> lstAIBlockCfgXML)
        {
            string sErr = "";
            lstPathToAIBlock = new List<string>();
            lstAIBlockCfgXML = new List<string>();
            try
            {
                string sName, sOff, sOn, sHist;
                if ((sErr = ModelDirs(iMID, out sName, out sOff, out sOn, out sHist)).Length > 0) goto Done;
                if (bDoCopy)
                {
                    if (string.IsNullOrEmpty(sNames))
                    {
                        List<string> lstEntry = Entries(sOff, sName).Concat(Entries(sOff, ConfigUtils.AIBlockFolderName)).ToList();
                        sNames = string.Join(";", lstEntry.Select(Path.GetFileName));
                        sTypes = string.Join(";", lstEntry.Select(s => Directory.Exists(s) ? FileFolderUtils.TypeFolder : FileFolderUtils.TypeFile));
                    }
                    foreach (string sTarget in bGenBoth ? new[] { sOn, sHist } : new[] { sOn })
                    {
                        Post(xCallBackAgent, "Copying " + sNames + " of " + sName + " to " + sTarget);
                        if ((sErr = CopyFilesAndFolders(sNames, sTypes, sOff, sTarget)).Length > 0) goto Done;
                    }
                }
                if (bCheckDanglingVar)
                    Post(xCallBackAgent, ResetDanglingLinks(iMID).ToString() + " tag links of variables of " + sName + " pointed to no tag and were reset.");
                if (bGenVarList)
                {
                    WriteVDB(iMID, sOn);
                    Post(xCallBackAgent, "Variable database of " + sName + " written.");
                }
                string sAIDir = Path.Combine(bDoCopy ? sOn : sOff, ConfigUtils.AIBlockFolderName);
                if (Directory.Exists(sAIDir))
                    lstPathToAIBlock.AddRange(Directory.GetFiles(sAIDir, "*.xml").OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
                int iBatch = iMaxNumberOfNodesPerBatch > 0 ? iMaxNumberOfNodesPerBatch : Math.Max(1, lstPathToAIBlock.Count);
                for (int i = 0; i < lstPathToAIBlock.Count; i += iBatch)
                {
                    int iLast = Math.Min(lstPathToAIBlock.Count, i + iBatch);
                    for (int j = i; j < iLast; j++) lstAIBlockCfgXML.Add(File.ReadAllText(lstPathToAIBlock[j]));
                    Post(xCallBackAgent, "AI blocks " + (i + 1).ToString() + "-" + iLast.ToString() + " of " + lstPathToAIBlock.Count.ToString() + " read.");
                }
                Post(xCallBackAgent, "Offline to online done for " + sName + ".");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>OffToOn for every model in run order (variable database when iVarListFlag != 0); the maps are keyed by upper-cased model name.</summary>
        public string OffToOnForAllModels(string sClientFolder, bool bDoCopy, bool bCheckDanglingVar, short iVarListFlag, ref ICallBackAgent xCallBackAgent, out Dictionary<string, Tuple<string, short>> dicModelNameUModelNameModelTypeMap, out Dictionary<string, List<string>> dicModelNameUPathToAIBlockMap, out Dictionary<string, List<string>> dicModelNameUAIBlockCfgXMLMap)
        {
            string sErr = "";
            dicModelNameUModelNameModelTypeMap = new Dictionary<string, Tuple<string, short>>();
            dicModelNameUPathToAIBlockMap = new Dictionary<string, List<string>>();
            dicModelNameUAIBlockCfgXMLMap = new Dictionary<string, List<string>>();
            try
            {
                DataTable dt = Query("SELECT MID, ModelName, NumberOfNodesPerBatch, WaitAfterOpen FROM Models ORDER BY RunOrder, MID");
                foreach (DataRow r in dt.Rows)
                {
                    string sName = Convert.ToString(r[1]);
                    List<string> lstPath, lstXML;
                    if ((sErr = OffToOn(sClientFolder, bDoCopy, bCheckDanglingVar, "", "", false, Convert.ToInt32(r[0]), iVarListFlag != 0, IntOf(r[2]), IntOf(r[3]), false,
                        ref xCallBackAgent, out lstPath, out lstXML)).Length > 0) goto Done;
                    dicModelNameUModelNameModelTypeMap[sName.ToUpper()] = Tuple.Create(sName, TypeUtils.GetModelType(sName));
                    dicModelNameUPathToAIBlockMap[sName.ToUpper()] = lstPath;
                    dicModelNameUAIBlockCfgXMLMap[sName.ToUpper()] = lstXML;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Setup
        public string UpdateTreatSuspectedAsGood(string sPw, short nTreatSusp)
        {
            string sErr = "";
            try
            {
                sErr = CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                Execute("UPDATE Setup SET TreatSuspectedAsGood = @p0", nTreatSusp != 0);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Runs, datasets, snapshots, run inputs
        private string DCRunDir(string sDCRunName) { return Path.Combine(ProjectDir, "DCRuns", sDCRunName ?? ""); }

        /// <summary>Deletes the folder (and files) of data-conditioning run sDCRunName.</summary>
        public string DeleteDCRunFile(string sDCRunName)
        {
            string sErr = "";
            try
            {
                foreach (string s in Entries(Path.Combine(ProjectDir, "DCRuns"), sDCRunName)) DeleteEntry(s);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Renames run sOldName's folder to sNewName; each conditioned dataset of dicConditionedDataset (upper-cased
        /// names) that carries the run's name (and not that of a longer run name of lstOldNames) gets its new name
        /// as value, and its file is renamed.
        /// </summary>
        public string RenameADCRun(List<string> lstOldNames, ref Dictionary<string, string> dicConditionedDataset, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                if ((sErr = RenameEntries(Path.Combine(ProjectDir, "DCRuns"), sOldName, sNewName)).Length > 0) goto Done;
                string sDir = DCRunDir(sNewName), sOldU = sOldName.ToUpper();
                string[] arrFile = Directory.Exists(sDir) ? Directory.GetFiles(sDir) : new string[0];
                foreach (string sKey in dicConditionedDataset.Keys.ToList())
                {
                    if (!sKey.StartsWith(sOldU, StringComparison.OrdinalIgnoreCase)) continue;
                    if ((lstOldNames ?? new List<string>()).Any(n => n.Length > sOldName.Length && n.StartsWith(sOldName, StringComparison.OrdinalIgnoreCase)
                        && sKey.StartsWith(n, StringComparison.OrdinalIgnoreCase))) continue;
                    string sFile = arrFile.FirstOrDefault(f => Path.GetFileName(f).Length > DatasetPrefixLength && Path.GetFileName(f).Substring(DatasetPrefixLength).Equals(sKey, StringComparison.OrdinalIgnoreCase));
                    string sDataset = sFile == null ? sKey : Path.GetFileName(sFile).Substring(DatasetPrefixLength);
                    string sNewDataset = sNewName + sDataset.Substring(sOldName.Length);
                    if (sFile != null) File.Move(sFile, Path.Combine(sDir, Path.GetFileName(sFile).Substring(0, DatasetPrefixLength) + sNewDataset));
                    dicConditionedDataset[sKey] = sNewDataset;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameConditionedDataset(string sDCRunName, string sOldFileName, string sNewFileName)
        {
            string sErr = "";
            try
            {
                string sFrom = Path.Combine(DCRunDir(sDCRunName), sOldFileName ?? ""), sTo = Path.Combine(DCRunDir(sDCRunName), sNewFileName ?? "");
                if (!File.Exists(sFrom)) sErr = "The conditioned dataset " + sOldFileName + " of run " + sDCRunName + " does not exist.";
                else if (File.Exists(sTo)) sErr = "The conditioned dataset " + sNewFileName + " of run " + sDCRunName + " exists already.";
                else File.Move(sFrom, sTo);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Deletes the conditioned dataset files of run sDCRunName whose dataset name, file name or time prefix is in arrDatasetName.</summary>
        public string DeleteDatasetByNameOrTimestamp(string sDCRunName, string[] arrDatasetName)
        {
            string sErr = "";
            try
            {
                string sDir = DCRunDir(sDCRunName);
                if (!Directory.Exists(sDir) || arrDatasetName == null) goto Done;
                HashSet<string> hs = new HashSet<string>(arrDatasetName.Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
                foreach (string sFile in Directory.GetFiles(sDir))
                {
                    string sFileName = Path.GetFileName(sFile), sBase = Path.GetFileNameWithoutExtension(sFile);
                    string sStamp = sFileName.Substring(0, Math.Min(DatasetPrefixLength, sFileName.Length));
                    if (hs.Contains(sFileName) || hs.Contains(sBase) || hs.Contains(sStamp) || hs.Contains(sStamp.Trim('_', '-', ' '))
                        || (sFileName.Length > DatasetPrefixLength && (hs.Contains(sFileName.Substring(DatasetPrefixLength)) || (sBase.Length > DatasetPrefixLength && hs.Contains(sBase.Substring(DatasetPrefixLength))))))
                        File.Delete(sFile);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Deletes the files of the model run input named sModelRunInputID (the caller passes the name).</summary>
        public string DeleteModelRunInputFile(string sModelRunInputID)
        {
            string sErr = "";
            try
            {
                foreach (string s in Entries(Path.Combine(ProjectDir, "ModelRunInputs"), sModelRunInputID)) DeleteEntry(s);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string DeleteSnapshotFile(string sSnapshotName)
        {
            string sErr = "";
            try
            {
                foreach (string s in Entries(Path.Combine(ProjectDir, "Snapshots"), sSnapshotName)) DeleteEntry(s);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameSnapshotFile(string sNameOld, string sNameNew)
        {
            string sErr = "";
            try
            {
                sErr = RenameEntries(Path.Combine(ProjectDir, "Snapshots"), sNameOld, sNameNew);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
