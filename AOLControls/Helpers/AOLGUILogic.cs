using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Helpers
{
    /// <summary>
    /// The logic of AOLGUIUtils that needs no WPF type: text tables, names, SQL of form cloning and
    /// tag validation, report and import parsing, the AI block variables. Methods return an error
    /// string, "" meaning success.
    /// </summary>
    public static partial class AOLGUILogic
    {
        #region Members
        /// <summary>Tags.Validated: the tag's value was read through its CIM-IO device.</summary>
        public const short TagValidatedOK = 1;
        /// <summary>Tags.Validated: the read through the tag's CIM-IO device failed.</summary>
        public const short TagValidatedFailed = 0;
        /// <summary>Tags.Validated: the tag has a CIM-IO device and waits for validation.</summary>
        public const short TagValidatedPending = 3;

        /// <summary>The tables of a graphic (form) that are keyed by its FID, copied by CloneAForm.</summary>
        public static readonly string[] FormDisplayTables = new string[]
        {
            "TagDisplay", "LabelDisplay", "ImageDisplay", "ButtonDisplay", "GridDisplay",
            "TagLabelCondDisp", "TagUnitsCondDisp", "TagValueCondDisp"
        };

        /// <summary>The Forms columns a clone takes over from its source (all but FID and FormName).</summary>
        public static readonly string[] FormAttributeColumns = new string[]
        {
            "Description", "BackColor", "Left", "Top", "Width", "Height", "WindowState"
        };

        /// <summary>The Tags columns an imported tag table may set (besides TagName).</summary>
        public static readonly string[] ImportableTagColumns = new string[]
        {
            "Description", "CIMIODevice", "CIMIOSource", "CIMIOUnit", "CIMIOFormat", "DataSource"
        };

        #endregion

        private static string Routine(string sErr, MethodBase xMethod)
        {
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }

        #region Text tables
        /// <summary>
        /// The records of a cSep-separated text, each the list of its fields as written: a field in double
        /// quotes may hold the separator and line breaks, and a doubled quote inside stands for one quote;
        /// blank lines are skipped.
        /// </summary>
        public static List<List<string>> SplitDelimitedRecords(string sText, char cSep)
        {
            List<List<string>> lstRecord = new List<List<string>>();
            List<string> lstField = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool bInQuotes = false, bLineHasText = false;
            string s = sText ?? "";
            for (int i = 0; i <= s.Length; i++)
            {
                char c = i < s.Length ? s[i] : '\n';
                if (bInQuotes && i < s.Length)
                {
                    if (c == '"')
                    {
                        if (i + 1 < s.Length && s[i + 1] == '"') { sb.Append('"'); i++; }
                        else bInQuotes = false;
                    }
                    else sb.Append(c);
                    continue;
                }
                if (c == '"') { bInQuotes = true; bLineHasText = true; }
                else if (c == cSep) { lstField.Add(sb.ToString()); sb.Clear(); bLineHasText = true; }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                    if (bLineHasText || sb.ToString().Trim().Length > 0)
                    {
                        lstField.Add(sb.ToString());
                        lstRecord.Add(lstField);
                    }
                    lstField = new List<string>();
                    sb.Clear();
                    bLineHasText = false;
                }
                else sb.Append(c);
            }
            return lstRecord;
        }

        /// <summary>The fields of one line of a cSep-separated text (SplitDelimitedRecords), each trimmed.</summary>
        public static List<string> SplitDelimitedLine(string sLine, char cSep)
        {
            List<List<string>> lstRecord = SplitDelimitedRecords(sLine, cSep);
            return lstRecord.Count == 0 ? new List<string> { "" } : lstRecord[0].ConvertAll(s => s.Trim());
        }

        /// <summary>
        /// A DataTable (string columns) of a cSep-separated text whose first non-empty line is the
        /// header. A row with more fields than the header is an error; missing fields are "".
        /// </summary>
        public static string ParseDelimitedText(string sText, char cSep, out DataTable dt)
        {
            string sErr = "";
            dt = new DataTable();
            try
            {
                string[] arrLine = (sText ?? "").Split(AOLConstants.StringArrayNewLine, StringSplitOptions.RemoveEmptyEntries);
                bool bHeader = true;
                int iLine = 0;
                foreach (string sLine in arrLine)
                {
                    iLine++;
                    if (sLine.Trim().Length == 0) continue;
                    List<string> lst = SplitDelimitedLine(sLine, cSep);
                    if (bHeader)
                    {
                        foreach (string sCol in lst)
                        {
                            string sName = sCol.Length > 0 ? sCol : "Column" + (dt.Columns.Count + 1).ToString();
                            while (dt.Columns.Contains(sName)) sName += "_";
                            dt.Columns.Add(sName, typeof(string));
                        }
                        bHeader = false;
                        continue;
                    }
                    if (lst.Count > dt.Columns.Count)
                    {
                        sErr = "Line " + iLine.ToString() + " has " + lst.Count.ToString() + " fields, the header " + dt.Columns.Count.ToString() + ".";
                        goto Done;
                    }
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < dt.Columns.Count; i++) dr[i] = i < lst.Count ? lst[i] : "";
                    dt.Rows.Add(dr);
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

        #region Names
        /// <summary>
        /// A name for a copy of sName that none of lstExisting has (case-blind): "Copy of X",
        /// then "Copy (2) of X", "Copy (3) of X" ...
        /// </summary>
        public static string GetCopyName(string sName, IEnumerable<string> lstExisting)
        {
            HashSet<string> hs = new HashSet<string>(lstExisting ?? new string[0], StringComparer.OrdinalIgnoreCase);
            string sCopy = "Copy of " + sName;
            for (int i = 2; hs.Contains(sCopy); i++) sCopy = "Copy (" + i.ToString() + ") of " + sName;
            return sCopy;
        }

        /// <summary>A name "sBase", "sBase2", "sBase3" ... that none of lstExisting has (case-blind).</summary>
        public static string GetNewName(string sBase, IEnumerable<string> lstExisting)
        {
            HashSet<string> hs = new HashSet<string>(lstExisting ?? new string[0], StringComparer.OrdinalIgnoreCase);
            string sName = sBase;
            for (int i = 2; hs.Contains(sName); i++) sName = sBase + i.ToString();
            return sName;
        }

        /// <summary>The full path of a model file: its folder (sModelPath, else sProjectTopDir\OffLine) and its name.</summary>
        public static string GetModelFilePath(string sModelPath, string sModelName, string sProjectTopDir)
        {
            string sDir = string.IsNullOrEmpty(sModelPath) ? Path.Combine(sProjectTopDir ?? "", "OffLine") : sModelPath;
            return Path.Combine(sDir, sModelName ?? "");
        }

        /// <summary>Whether the open model file sOpenPath is the model sModelName (its file name, case-blind).</summary>
        public static bool IsOpenModel(string sOpenPath, string sModelName)
        {
            if (string.IsNullOrEmpty(sOpenPath) || string.IsNullOrEmpty(sModelName)) return false;
            return string.Equals(Path.GetFileName(sOpenPath), sModelName, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region SQL
        /// <summary>
        /// The SQL (each statement with its values @p0 = iOldFID, @p1 = iNewFID) that copies graphic iOldFID
        /// into the new graphic iNewFID: the Forms attributes and the rows of every FormDisplayTables table
        /// (identity columns left to the database), using the project schema (AOLSystemHelper.dicAOLTableInfo).
        /// </summary>
        public static string BuildCloneFormSQL(int iOldFID, int iNewFID, out List<KeyValuePair<string, object[]>> lstSQL)
        {
            string sErr = "";
            lstSQL = new List<KeyValuePair<string, object[]>>();
            object[] arrValue = new object[] { iOldFID, iNewFID };
            try
            {
                if (AOLSystemHelper.dicAOLTableInfo.Count == 0 && (sErr = AOLSystemHelper.InitializeSchema()).Length > 0) goto Done;
                List<string> lstSet = new List<string>();
                foreach (string sCol in FormAttributeColumns)
                    lstSet.Add("[" + sCol + "]=(SELECT [" + sCol + "] FROM Forms WHERE FID=@p0)");
                lstSQL.Add(new KeyValuePair<string, object[]>("UPDATE Forms SET " + string.Join(", ", lstSet) + " WHERE FID=@p1", arrValue));
                foreach (string sTable in FormDisplayTables)
                {
                    AOLTableInfo xInfo;
                    if (!AOLSystemHelper.dicAOLTableInfo.TryGetValue(sTable.ToUpper(), out xInfo))
                    {
                        sErr = "The project schema has no table " + sTable + ".";
                        goto Done;
                    }
                    List<string> lstCol = new List<string>();
                    List<string> lstVal = new List<string>();
                    foreach (AOLFieldInfo xFld in xInfo.dicAOLFieldInfo.Values)
                    {
                        string sFld = xFld.AttributeName;
                        if (AOLSystemHelper.IsIdentity(sTable, sFld)) continue;
                        lstCol.Add("[" + sFld + "]");
                        lstVal.Add(string.Equals(sFld, "FID", StringComparison.OrdinalIgnoreCase) ? "@p1" : "[" + sFld + "]");
                    }
                    lstSQL.Add(new KeyValuePair<string, object[]>("INSERT INTO " + xInfo.Name + " (" + string.Join(", ", lstCol) + ") SELECT " + string.Join(", ", lstVal)
                        + " FROM " + xInfo.Name + " WHERE FID=@p0", arrValue));
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The tags to validate: those waiting for it (Validated = 3), or with bAll every tag with a CIM-IO device.</summary>
        public static string GetTagsToValidateSQL(bool bAll)
        {
            string sSQL = "SELECT TID, TagName, ValueDataType, CIMIODevice, CIMIOSource, CIMIOUnit, CIMIOFormat, DataSource, UseDSForOnline FROM Tags WHERE ";
            if (bAll)
                sSQL += "NOT CIMIODevice IS NULL AND CIMIODevice <> '' AND CIMIODevice <> 'None' AND CIMIODevice <> '(None)'";
            else
                sSQL += "Validated = " + TagValidatedPending.ToString();
            return sSQL + " ORDER BY TagName";
        }

        /// <summary>The Validated code of a device read: OK when it gave no error, no failure code and a good quality (0).</summary>
        public static short GetValidatedCode(string sReadErr, short iRet, short iQual)
        {
            return (string.IsNullOrEmpty(sReadErr) && iRet == 0 && iQual == 0) ? TagValidatedOK : TagValidatedFailed;
        }

        /// <summary>
        /// One UPDATE per Validated code (@p0), setting it for the TIDs (@p1 ...) of dicTIDCode (in groups of
        /// at most iBatch), each with its values.
        /// </summary>
        public static List<KeyValuePair<string, object[]>> BuildValidatedUpdateSQL(Dictionary<int, short> dicTIDCode, int iBatch)
        {
            List<KeyValuePair<string, object[]>> lstSQL = new List<KeyValuePair<string, object[]>>();
            if (dicTIDCode == null) return lstSQL;
            if (iBatch <= 0) iBatch = 500;
            foreach (IGrouping<short, int> grp in dicTIDCode.GroupBy(kv => kv.Value, kv => kv.Key).OrderBy(g => g.Key))
            {
                List<int> lstTID = grp.OrderBy(i => i).ToList();
                for (int i = 0; i < lstTID.Count; i += iBatch)
                {
                    List<object> lstValue = new List<object> { (int)grp.Key };
                    lstValue.AddRange(lstTID.Skip(i).Take(iBatch).Cast<object>());
                    string sIn = string.Join(",", Enumerable.Range(1, lstValue.Count - 1).Select(k => "@p" + k.ToString(CultureInfo.InvariantCulture)));
                    lstSQL.Add(new KeyValuePair<string, object[]>("UPDATE Tags SET Validated = @p0, ValidatedUserEntered = 0 WHERE TID IN (" + sIn + ")", lstValue.ToArray()));
                }
            }
            return lstSQL;
        }

        /// <summary>The SQL (each statement with its value @p0) that makes sServerName the latest entry of the recent servers (RecentComputerNames).</summary>
        public static List<KeyValuePair<string, object[]>> BuildRecentServerSQL(string sServerName)
        {
            object[] arrValue = new object[] { sServerName ?? "" };
            return new List<KeyValuePair<string, object[]>>
            {
                new KeyValuePair<string, object[]>("DELETE FROM RecentComputerNames WHERE Name = @p0", arrValue),
                new KeyValuePair<string, object[]>("INSERT INTO RecentComputerNames (Name) VALUES (@p0)", arrValue)
            };
        }
        #endregion

        #region Graphic items
        /// <summary>The Height of a line: a LabelDisplay row without caption this high or lower is drawn as a line.</summary>
        public const int LineThickness = 2;

        /// <summary>The conditional displays of a graphic item, deleted with it (those of a tag are keyed by TID and FID).</summary>
        private static readonly Dictionary<string, string[]> m_dicItemDependents = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "TagDisplay", new string[] { "TagLabelCondDisp", "TagUnitsCondDisp", "TagValueCondDisp" } },
            { "LabelDisplay", new string[] { "LabelCondDisp" } },
            { "ImageDisplay", new string[] { "ImageCondDisp" } },
            { "ButtonDisplay", new string[] { "ButtonCondDisp", "ButtonModel" } },
            { "GridDisplay", new string[] { "GridColumn", "GridRow", "GridCondDisp" } }
        };

        /// <summary>The form display table of the items a palette tool (PaletteFlag name) adds ("" for none); a line is a LabelDisplay row.</summary>
        public static string GetDisplayTable(string sFlag)
        {
            switch (sFlag ?? "")
            {
                case "Tag": return "TagDisplay";
                case "Label":
                case "Line": return "LabelDisplay";
                case "Image": return "ImageDisplay";
                case "Button": return "ButtonDisplay";
                case "Grid": return "GridDisplay";
            }
            return "";
        }

        /// <summary>The column that tells a graphic's items of sTable apart: TID for TagDisplay, else the table's own ID (LabelID ...).</summary>
        public static string GetDisplayKeyColumn(string sTable)
        {
            return string.Equals(sTable, "TagDisplay", StringComparison.OrdinalIgnoreCase) ? "TID" : sTable.Substring(0, sTable.Length - "Display".Length) + "ID";
        }

        /// <summary>Whether a LabelDisplay row (its caption and height) is a line.</summary>
        public static bool IsLine(string sCaption, double dHeight)
        {
            return string.IsNullOrEmpty(sCaption) && dHeight > 0 && dHeight <= LineThickness;
        }

        /// <summary>
        /// The values of a new item of palette tool sFlag at (iLeft, iTop) on graphic iFID; sText is the TID of a
        /// tag, the file of an image, else unused.
        /// </summary>
        public static Dictionary<string, object> NewDisplayItem(string sFlag, int iFID, int iLeft, int iTop, string sText)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FID", iFID }, { "Left", iLeft }, { "Top", iTop } };
            switch (sFlag)
            {
                case "Tag": dic["TID"] = Convert.ToInt32(sText, CultureInfo.InvariantCulture); break;
                case "Label": dic["Caption"] = "Label"; break;
                case "Line": dic["Caption"] = ""; dic["Width"] = 100; dic["Height"] = LineThickness; break;
                case "Image": dic["ImageFile"] = sText ?? ""; break;
                case "Button": dic["Caption"] = "Button"; dic["Width"] = 75; dic["Height"] = 23; break;
                case "Grid": dic["Caption"] = "Grid"; dic["Width"] = 200; dic["Height"] = 100; break;
            }
            return dic;
        }

        /// <summary>The values of a row (by column name), to paste it later with BuildInsertDisplayItemSQL.</summary>
        public static Dictionary<string, object> GetRowValues(DataRow dr)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn dc in dr.Table.Columns) dic[dc.ColumnName] = dr[dc];
            return dic;
        }

        /// <summary>
        /// The INSERT of an item of form display table sTable with the values of dicValue (schema columns only;
        /// the auto-numbered key left out): xSQL = (table, SQL, its values @p0 ...).
        /// </summary>
        public static string BuildInsertDisplayItemSQL(string sTable, IDictionary<string, object> dicValue, out Tuple<string, string, object[]> xSQL)
        {
            string sErr = "";
            xSQL = null;
            try
            {
                if (AOLSystemHelper.dicAOLTableInfo.Count == 0 && (sErr = AOLSystemHelper.InitializeSchema()).Length > 0) goto Done;
                AOLTableInfo xInfo;
                if (!AOLSystemHelper.dicAOLTableInfo.TryGetValue(sTable.ToUpper(), out xInfo))
                {
                    sErr = "The project schema has no table " + sTable + ".";
                    goto Done;
                }
                List<string> lstCol = new List<string>(), lstParam = new List<string>();
                List<object> lstValue = new List<object>();
                foreach (AOLFieldInfo xFld in xInfo.dicAOLFieldInfo.Values)
                {
                    object x;
                    if (AOLSystemHelper.IsIdentity(sTable, xFld.AttributeName) || !dicValue.TryGetValue(xFld.AttributeName, out x)) continue;
                    lstCol.Add("[" + xFld.AttributeName + "]");
                    lstParam.Add("@p" + lstValue.Count.ToString(CultureInfo.InvariantCulture));
                    lstValue.Add(ParamValue(x, xFld.DataTypeID));
                }
                xSQL = Tuple.Create(sTable, "INSERT INTO " + xInfo.Name + " (" + string.Join(", ", lstCol) + ") VALUES (" + string.Join(", ", lstParam) + ")", lstValue.ToArray());
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>A value of AOL data type iType as its parameter: text a string, booleans bool, integers int, reals double, null DBNull.</summary>
        private static object ParamValue(object x, int iType)
        {
            if (x == null || x == DBNull.Value) return DBNull.Value;
            if (iType == (int)AOLDataTypeEnum.ttAnsiString || iType == (int)AOLDataTypeEnum.ttAnsiShortString)
                return Convert.ToString(x, CultureInfo.InvariantCulture);
            if (iType == (int)AOLDataTypeEnum.ttBoolean) return Convert.ToBoolean(x, CultureInfo.InvariantCulture);
            if (iType == (int)AOLDataTypeEnum.ttInt16 || iType == (int)AOLDataTypeEnum.ttInt32) return Convert.ToInt32(x, CultureInfo.InvariantCulture);
            return Convert.ToDouble(x, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The DELETEs of item iKey (GetDisplayKeyColumn) of graphic iFID in sTable and of its conditional displays,
        /// each as (table, SQL, its values @p0 = iKey, @p1 = iFID).
        /// </summary>
        public static List<Tuple<string, string, object[]>> BuildDeleteDisplayItemSQL(string sTable, int iFID, int iKey)
        {
            string sKeyCol = GetDisplayKeyColumn(sTable);
            object[] arrValue = new object[] { iKey, iFID };
            List<Tuple<string, string, object[]>> lst = new List<Tuple<string, string, object[]>>();
            string[] arrDep;
            if (m_dicItemDependents.TryGetValue(sTable, out arrDep))
            {
                foreach (string sDep in arrDep)
                    lst.Add(Tuple.Create(sDep, "DELETE FROM " + sDep + " WHERE [" + sKeyCol + "]=@p0" + (sKeyCol == "TID" ? " AND FID=@p1" : ""), arrValue));
            }
            lst.Add(Tuple.Create(sTable, "DELETE FROM " + sTable + " WHERE FID=@p1 AND [" + sKeyCol + "]=@p0", arrValue));
            return lst;
        }

        /// <summary>Runs each (table, SQL, values) of lstSQL stamping its table's configuration time stamp, then marks the project changed.</summary>
        public static string ExecuteDisplaySQL(IAOLConfig xConfig, string sPw, IEnumerable<Tuple<string, string, object[]>> lstSQL)
        {
            string sErr = "";
            try
            {
                if (AOLSystemHelper.dicAOLTableInfo.Count == 0 && (sErr = AOLSystemHelper.InitializeSchema()).Length > 0) goto Done;
                foreach (Tuple<string, string, object[]> x in lstSQL)
                {
                    short[] arrIndex = new short[] { AOLSystemHelper.GetCfgTimeStampIndex(x.Item1) };
                    double[] arrTimeStamp = new double[] { AOLSystemHelper.GetCfgTimeStampByIndex(arrIndex[0]) };
                    if ((sErr = xConfig.ExecuteCommand(sPw, x.Item2, x.Item3, true, ref arrIndex, ref arrTimeStamp)).Length > 0) goto Done;
                }
                sErr = xConfig.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Imports
        /// <summary>
        /// The tags of an imported tag table (first line the header, one tag a line, cSep-separated):
        /// a TagName column is required; the other columns must be among ImportableTagColumns
        /// (case-blind; they come back spelled as there). Rows with a blank name are skipped; a name
        /// given twice is an error.
        /// </summary>
        public static string ParseTagImport(string sText, char cSep, out List<string> lstColumn, out List<KeyValuePair<string, string[]>> lstTag)
        {
            string sErr = "";
            DataTable dt = null;
            lstColumn = new List<string>();
            lstTag = new List<KeyValuePair<string, string[]>>();
            try
            {
                if ((sErr = ParseDelimitedText(sText, cSep, out dt)).Length > 0) goto Done;
                int iName = -1;
                List<int> lstIndex = new List<int>();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string sCol = dt.Columns[i].ColumnName.Trim();
                    if (sCol.Equals("TagName", StringComparison.OrdinalIgnoreCase)) { iName = i; continue; }
                    string sKnown = ImportableTagColumns.FirstOrDefault(c => c.Equals(sCol, StringComparison.OrdinalIgnoreCase));
                    if (sKnown == null)
                    {
                        sErr = "The column " + sCol + " cannot be imported; the known columns are TagName, " + string.Join(", ", ImportableTagColumns) + ".";
                        goto Done;
                    }
                    lstColumn.Add(sKnown);
                    lstIndex.Add(i);
                }
                if (iName < 0)
                {
                    sErr = "The file has no TagName column.";
                    goto Done;
                }
                HashSet<string> hs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow dr in dt.Rows)
                {
                    string sName = dr[iName].ToString().Trim();
                    if (sName.Length == 0) continue;
                    if (!hs.Add(sName))
                    {
                        sErr = "The tag " + sName + " is given more than once.";
                        goto Done;
                    }
                    lstTag.Add(new KeyValuePair<string, string[]>(sName, lstIndex.Select(i => dr[i].ToString()).ToArray()));
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            SQLDBUtils.ClearDataTable(ref dt);
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The variables of an AI block configuration file (sXml) of block sBlock: "block.name" of each
        /// element below the root that has a Name attribute, in document order, without repeats.
        /// </summary>
        public static string GetAIBlockVariables(string sBlock, string sXml, List<string> lstVariable)
        {
            string sErr = "";
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(sXml ?? "");
                HashSet<string> hs = new HashSet<string>(lstVariable, StringComparer.OrdinalIgnoreCase);
                foreach (XmlNode xNode in xDoc.DocumentElement.SelectNodes(".//*[@Name]"))
                {
                    string sName = sBlock + "." + xNode.Attributes["Name"].Value.Trim();
                    if (xNode.Attributes["Name"].Value.Trim().Length > 0 && hs.Add(sName)) lstVariable.Add(sName);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The schema.ini and the data of a one-column (Name) variable list for IAOLConfig.AddVariables.</summary>
        public static void BuildVariableListFile(List<string> lstVariable, string sFileName, out string sSchemaIni, out string sContent)
        {
            sSchemaIni = string.Join("\r\n", new string[]
            {
                "[" + sFileName + "]", "ColNameHeader = True", "Format = Delimited(" + AOLConstants.StringSemicolon + ")",
                "CharacterSet = Unicode", "Col1=Name Text"
            });
            StringBuilder sb = new StringBuilder("Name");
            foreach (string s in lstVariable) sb.Append("\r\n" + StringUtils.AddDoubleQuoteToLeftAndRight(s.Replace("\"", AOLConstants.DoubleQuoteReplacement)));
            sContent = sb.ToString();
        }
        #endregion

        #region Ending the session
        /// <summary>
        /// Ends the configuration session: the name filters and column widths of this PC are saved, the
        /// check-out this PC holds on the project is given back and the configuration object is let go
        /// (no project is open afterwards).
        /// </summary>
        public static string EndConfig(WinAppContent xContent)
        {
            string sErr = "";
            try
            {
                if (xContent.TheConfigObj == null) goto Done;
                if ((sErr = xContent.SaveFilters()).Length > 0) goto Done;
                if ((sErr = xContent.SaveColumnWidth()).Length > 0) goto Done;
                if (AppContentBase.theAOLDCom != null
                    && (sErr = AppContentBase.theAOLDCom.CheckInProject(AppContentBase.ProjectName, AppContentBase.CurrentMachineName)).Length > 0) goto Done;
                xContent.TheConfigObj = null;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion

        #region Reports
        /// <summary>
        /// The fields that UpdateCacheForDBReport loads for the database reports that have no report
        /// builder of their own (the keys of their cases), shown per selected variable (sVIDs) or, for
        /// SandStone, per selected tag (sTIDs). A variable's link field (AOLConstants.garrVTLinkFldName) holds a TID, MID a model.
        /// </summary>
        private static readonly Dictionary<DBReportValues, string[]> m_dicReportField = new Dictionary<DBReportValues, string[]>
        {
            { DBReportValues.EOVariablesPairings, new[] { "Name", "ParameterPair", "SecMeas", "PairedTo", "AlternateTo", "ManipulatedPair", "ControlledPair", "VariableType", "MID" } },
            { DBReportValues.EOVariableBounds, new[] { "Name", "PhysicalTypeDisplayName", "VarUnitsType", "VariableUnits", "BoundsUpper1Tag", "BoundsUpper1Flag",
                "BoundsUpper2Tag", "BoundsUpper2Flag", "BoundsLower1Tag", "BoundsLower1Flag", "BoundsLower2Tag", "BoundsLower2Flag",
                "Step", "StepCase", "OptCaseValidityLowerLimit", "OptCaseValidityUpperLimit", "VariableType", "MID" } },
            { DBReportValues.SandStone, new[] { "TagName", "Description", "LowLimit", "UpperLimit", "AveragePeriod", "SSTimeSpan", "TagType" } },
            { DBReportValues.SolutionImplementation, new[] { "Name", "RTOResultsValue", "RTOResultsMove", "SetPoint", "DMCHigh", "DMCLow",
                "OptDV", "CtrlDV1", "CtrlDV2", "CtrlDV3", "ImplementFlag", "ImplementMove", "ImplementTarget", "StartPosition",
                "CtrlLastRunTime1", "CtrlLastRunTime2", "CtrlLastUpdateTime1", "CtrlLastUpdateTime2",
                "DMCPUpdateFlag", "ImplementationPeriod", "ImplementationDelay", "DMCCritical", "MID" } }
        };

        /// <summary>
        /// Brings xContent's cache up to date for database report iRptType (a DBReportValues value) and
        /// builds the report: its caption, status text and content (tab-separated lines, a header first).
        /// </summary>
        public static string BuildDBReport(WinAppContent xContent, short iRptType, out string sFormCaption, out string sStatus, out string sContent)
        {
            string sErr = "";
            sFormCaption = ((DBReportValues)iRptType).ToString();
            sStatus = "";
            sContent = "";
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Done;
                }
                string sTIDs, sVIDs, sFrameCaption, sColWidth;
                short nFixedCol;
                if ((sErr = xContent.UpdateCacheForDBReport(iRptType, out sTIDs, out sVIDs)).Length > 0) goto Done;
                ProjInfo xProj = xContent.TheProjInfo;
                switch ((DBReportValues)iRptType)
                {
                    case DBReportValues.SSPVAvgPVs:
                        sErr = xContent.ReportAvgSSDTags(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllTagEOScriptLinks:
                        sErr = xContent.ReportTagParamLinks("", sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllOutTags:
                        sErr = xContent.ReportOutputTags("", sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllUnlinkedTags:
                        sErr = xContent.ReportUnlinkedTags(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.EOVTLinks:
                    case DBReportValues.VariableIOLinks:
                        sErr = xContent.ReportXTLinks(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllUnlinkedPlantVariables:
                        // the unlinked variables of every model, numbered through
                        List<string> lstLine = new List<string>();
                        foreach (Model xModel in xProj.theModelGroup.dicModel.Values.ToList())
                        {
                            string sModelContent;
                            if ((sErr = xContent.ReportUnlinkedVars(xModel.MIDB, "*", out sFormCaption, out sFrameCaption, out sModelContent, out sStatus, out sColWidth, out nFixedCol)).Length > 0) goto Done;
                            string[] arrLine = sModelContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            if (lstLine.Count == 0 && arrLine.Length > 0) lstLine.Add(arrLine[0]);
                            foreach (string sLine in arrLine.Skip(1))
                                lstLine.Add(lstLine.Count.ToString(CultureInfo.InvariantCulture) + sLine.Substring(Math.Max(0, sLine.IndexOf('\t'))));
                        }
                        sContent = string.Join("\r\n", lstLine);
                        break;
                    case DBReportValues.EOVariablesPairings:
                    case DBReportValues.EOVariableBounds:
                    case DBReportValues.SandStone:
                    case DBReportValues.SolutionImplementation:
                        string[] arrField = m_dicReportField[(DBReportValues)iRptType];
                        DataTable dt = iRptType == (short)DBReportValues.SandStone
                            ? BuildRecordTable(sTIDs, arrField, sID => { Tag t; return xProj.theTagGroup.dicTag.TryGetValue(sID, out t) ? t : null; }, null, null)
                            : BuildRecordTable(sVIDs, arrField, sID => { Var v; return xProj.theVarGroup.dicVar.TryGetValue(sID, out v) ? v : null; }, AOLConstants.garrVTLinkFldName, xProj.theTagGroup.GetTagNameFromTID);
                        StringBuilder sb = new StringBuilder(AOLLocalization.Properties.Resources.Number + "\t" + string.Join("\t", arrField));
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Columns.Contains("MID"))
                            {
                                string sModel;
                                if ((sErr = xProj.theModelGroup.GetModelNameByMID((string)dt.Rows[i]["MID"], out sModel)).Length > 0) goto Done;
                                dt.Rows[i]["MID"] = sModel;
                            }
                            sb.Append("\r\n" + (i + 1).ToString(CultureInfo.InvariantCulture) + "\t" + string.Join("\t", dt.Rows[i].ItemArray));
                        }
                        sContent = sb.ToString();
                        break;
                    default:
                        sErr = AOLLocalization.Properties.Resources.UnexpectedDatabaseReportType;
                        break;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>The IDs of a ';'-separated ID list.</summary>
        public static List<string> SplitIDs(string sIDs)
        {
            return (sIDs ?? "").Split(AOLConstants.CharArraySemicolon, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }
        #endregion

        #region Page tables
        /// <summary>
        /// A table (string columns arrColumn) of the records fnFind gives for the IDs of sIDs
        /// (';'-separated), in that order; a missing field is "", an unknown ID skipped. A column
        /// whose name is in arrTagLink holds a TID and is shown as the tag's name (fnTagName).
        /// </summary>
        public static DataTable BuildRecordTable(string sIDs, string[] arrColumn, Func<string, ProjRecord> fnFind, string[] arrTagLink, Func<string, string> fnTagName)
        {
            DataTable dt = new DataTable();
            foreach (string sCol in arrColumn) dt.Columns.Add(sCol, typeof(string));
            HashSet<string> hsLink = new HashSet<string>(arrTagLink ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (string sID in SplitIDs(sIDs))
            {
                ProjRecord x = fnFind(sID);
                if (x == null) continue;
                DataRow dr = dt.NewRow();
                for (int i = 0; i < arrColumn.Length; i++)
                {
                    object xVal;
                    string sVal = x.GetProp(arrColumn[i], out xVal).Length == 0 && xVal != null && xVal != DBNull.Value ? Convert.ToString(xVal, CultureInfo.InvariantCulture) : "";
                    if (hsLink.Contains(arrColumn[i]) && fnTagName != null) sVal = sVal.Length == 0 || sVal == "0" ? "" : fnTagName(sVal);
                    dr[i] = sVal;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>The Tags columns of a grid view specification (names separated by ';' or ','; TagName always first).</summary>
        public static string[] ParseGridViewSpec(string sSpec)
        {
            List<string> lst = new List<string> { "TagName" };
            foreach (string s in (sSpec ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sCol = s.Trim();
                if (sCol.Length > 0 && !lst.Contains(sCol, StringComparer.OrdinalIgnoreCase)) lst.Add(sCol);
            }
            return lst.ToArray();
        }
        #endregion
    }
}
