using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Helpers;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Exports project tables to text tables and imports tags and variables from them (no WPF).
    /// A text table has a header row of field names; fields are separated by ';' and quoted with '"'
    /// (a quote inside a value is doubled). Numbers are written in invariant culture.
    /// </summary>
    public static class TextTableTransfer
    {
        #region SQL of the export tabs
        /// <summary>Tags with their CIM-IO connection (export and import tab "Connectivity").</summary>
        public static readonly string[] ConnectivityFields = { "TagName", "Description", "CIMIODevice", "CIMIOSource",
            "CIMIOUnit", "CIMIOFormat", "DataSource", "UseDSForOnline" };

        public static string SQLConnectivity()
        {
            return "SELECT " + string.Join(", ", ConnectivityFields) + " FROM Tags ORDER BY TagName";
        }

        /// <summary>The variables of model iMID, in the columns AddVariables takes back.</summary>
        public static string SQLVariables(int iMID)
        {
            return "SELECT Name, Description, VariableType, UnitsInModel, UnitsTypeInModel, SpecType FROM Variables WHERE MID = "
                + iMID.ToString(CultureInfo.InvariantCulture) + " ORDER BY Name";
        }

        /// <summary>The variables of all models with the names of their source tags.</summary>
        public static string SQLFoundationEngineering()
        {
            return "SELECT Models.ModelName, Variables.Name, Variables.Description, Variables.UnitsInModel, Tags.TagName AS SourceTagName" +
                " FROM Variables INNER JOIN Models ON Variables.MID = Models.MID LEFT JOIN Tags ON Variables.SourceTag = Tags.TID" +
                " ORDER BY Models.ModelName, Variables.Name";
        }
        #endregion

        #region Text tables
        /// <summary>Quotes a value: "a;b" -> "\"a;b\"", a quote is doubled.</summary>
        public static string QuoteValue(object xValue)
        {
            string sValue = (xValue == null || xValue is DBNull) ? "" : Convert.ToString(xValue, CultureInfo.InvariantCulture);
            return "\"" + sValue.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>sContent = dt as a text table (header row first, lines joined by "\r\n").</summary>
        public static string ToTextTable(DataTable dt, out string sContent)
        {
            string sErr = "";
            sContent = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                string[] arrValue = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++) arrValue[i] = QuoteValue(dt.Columns[i].ColumnName);
                sb.Append(string.Join(AOLConstants.StringSemicolon, arrValue));
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < dt.Columns.Count; i++) arrValue[i] = QuoteValue(dr[i]);
                    sb.Append("\r\n").Append(string.Join(AOLConstants.StringSemicolon, arrValue));
                }
                sContent = sb.ToString();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Splits a text table into its header and rows. Quoted values may hold ';', quotes (doubled)
        /// and line breaks; blank lines are skipped; a row shorter than the header is padded with "".
        /// </summary>
        public static string ParseTextTable(string sContent, out string[] arrHeader, out List<string[]> lstRow)
        {
            string sErr = "";
            arrHeader = new string[0];
            lstRow = new List<string[]>();
            try
            {
                List<List<string>> lstLine = AOLGUILogic.SplitDelimitedRecords(sContent, ';');
                if (lstLine.Count == 0) goto Cleanup;

                arrHeader = lstLine[0].ConvertAll(x => x.Trim()).ToArray();
                for (int i = 1; i < lstLine.Count; i++)
                {
                    string[] arrValue = new string[arrHeader.Length];
                    for (int j = 0; j < arrValue.Length; j++) arrValue[j] = j < lstLine[i].Count ? lstLine[i][j] : "";
                    lstRow.Add(arrValue);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>A DataTable of text columns arrHeader holding lstRow.</summary>
        public static DataTable ToDataTable(string[] arrHeader, List<string[]> lstRow)
        {
            DataTable dt = new DataTable("TextTable");
            foreach (string sCol in arrHeader)
            {
                string sName = sCol;
                for (int i = 2; dt.Columns.Contains(sName); i++) sName = sCol + i.ToString();
                dt.Columns.Add(sName, typeof(string));
            }
            foreach (string[] arrRow in lstRow) dt.Rows.Add(arrRow);
            return dt;
        }

        /// <summary>The schema.ini section that describes text table sFileName with columns arrHeader (all text).</summary>
        public static string BuildSchemaIni(string sFileName, string[] arrHeader)
        {
            List<string> lst = new List<string>();
            lst.Add("[" + sFileName + "]");
            lst.Add("ColNameHeader = True");
            lst.Add("Format = Delimited(" + AOLConstants.StringSemicolon + ")");
            lst.Add("CharacterSet = Unicode");
            for (int i = 0; i < arrHeader.Length; i++) lst.Add("Col" + (i + 1).ToString() + "=" + arrHeader[i] + " Text");
            return string.Join("\r\n", lst);
        }
        #endregion

        #region Export
        /// <summary>Runs sSQL on the project's configuration database and writes the rows to sFilePathName.</summary>
        public static string ExportToTextFile(WinAppContent xContent, string sSQL, string sFilePathName, out int nRows)
        {
            string sErr = "";
            DataTable dt = null;
            string sContent;
            nRows = 0;
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Cleanup;
                }
                sErr = xContent.TheConfigObj.GetCliRS(xContent.Pw, sSQL, out dt);
                if (sErr.Length > 0) goto Cleanup;

                sErr = ToTextTable(dt, out sContent);
                if (sErr.Length > 0) goto Cleanup;

                File.WriteAllText(sFilePathName, sContent, Encoding.Unicode);
                nRows = dt.Rows.Count;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (dt != null) dt.Dispose();
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Import
        /// <summary>
        /// Imports the tags of text table sFilePathName: each row adds the tag named in column TagName
        /// or, when it exists, edits it (WinAppContent.EditATag; the values count as user entered).
        /// The other columns must be Tags fields, and among arrAllowedField when that is not null.
        /// </summary>
        public static string ImportTags(WinAppContent xContent, string sFilePathName, string[] arrAllowedField, out int nAdded, out int nUpdated)
        {
            string sErr = "";
            string[] arrHeader;
            List<string[]> lstRow;
            nAdded = 0;
            nUpdated = 0;
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Cleanup;
                }
                sErr = ParseTextTable(File.ReadAllText(sFilePathName), out arrHeader, out lstRow);
                if (sErr.Length > 0) goto Cleanup;

                // the columns to write, TagName first (EditATag takes the first value as the name of a new tag)
                AOLTableInfo xTagsInfo = AOLSystemHelper.dicAOLTableInfo["TAGS"];
                List<int> lstCol = new List<int>();
                int iNameCol = -1;
                for (int i = 0; i < arrHeader.Length; i++)
                {
                    string sFieldU = arrHeader[i].ToUpper();
                    if (sFieldU == "TAGNAME") { iNameCol = i; continue; }
                    if (sFieldU == "TID" || sFieldU.EndsWith("USERENTERED")) continue;
                    bool bAllowed = xTagsInfo.dicAOLFieldInfo.ContainsKey(sFieldU);
                    if (bAllowed && arrAllowedField != null)
                        bAllowed = Array.Exists(arrAllowedField, x => x.Equals(arrHeader[i], StringComparison.InvariantCultureIgnoreCase));
                    if (!bAllowed)
                    {
                        sErr = "Column '" + arrHeader[i] + "' of file " + sFilePathName + " is not a tag field that can be imported here.";
                        goto Cleanup;
                    }
                    lstCol.Add(i);
                }
                if (iNameCol < 0)
                {
                    sErr = "File " + sFilePathName + " has no column TagName.";
                    goto Cleanup;
                }
                lstCol.Insert(0, iNameCol);

                string[] arrField = new string[lstCol.Count];
                bool[] arrUserEntered = new bool[lstCol.Count];
                for (int j = 0; j < lstCol.Count; j++)
                {
                    arrField[j] = xTagsInfo.dicAOLFieldInfo[arrHeader[lstCol[j]].ToUpper()].AttributeName;
                    arrUserEntered[j] = true;
                }

                foreach (string[] arrRow in lstRow)
                {
                    string sName = arrRow[iNameCol].Trim();
                    if (sName.Length == 0) continue;

                    string[] arrValue = new string[lstCol.Count];
                    for (int j = 0; j < lstCol.Count; j++)
                    {
                        arrValue[j] = j == 0 ? sName : NormalizeValue(xTagsInfo.dicAOLFieldInfo[arrHeader[lstCol[j]].ToUpper()], arrRow[lstCol[j]]);
                    }

                    string sTID;
                    sErr = xContent.GetTIDByName(sName, out sTID);
                    if (sErr.Length > 0) goto Cleanup;
                    int iTID;
                    if (!int.TryParse(sTID, out iTID)) iTID = 0;

                    sErr = xContent.EditATag(arrField, arrValue, arrUserEntered, iTID);
                    if (sErr.Length > 0)
                    {
                        sErr = "Tag " + sName + ":\r\n" + sErr;
                        goto Cleanup;
                    }
                    if (iTID == 0) nAdded++;
                    else nUpdated++;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Adds the variables of text table sFilePathName to model iMID through WinAppContent.AddVariables
        /// (the file content with its schema.ini section); nRedundant = the rows the model already had.
        /// </summary>
        public static string ImportVariables(WinAppContent xContent, int iMID, string sFilePathName, out int nAdded, out int nRedundant)
        {
            string sErr = "";
            string[] arrHeader;
            List<string[]> lstRow;
            string sContent, sContentOut;
            nAdded = 0;
            nRedundant = 0;
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Cleanup;
                }
                sContent = File.ReadAllText(sFilePathName);
                sErr = ParseTextTable(sContent, out arrHeader, out lstRow);
                if (sErr.Length > 0) goto Cleanup;
                if (!Array.Exists(arrHeader, x => x.Equals("Name", StringComparison.InvariantCultureIgnoreCase)))
                {
                    sErr = "File " + sFilePathName + " has no column Name.";
                    goto Cleanup;
                }
                if (lstRow.Count == 0) goto Cleanup;

                sErr = xContent.AddVariables(iMID, (short)AOLVeriableTypeEnum.AOLVTandXVar, lstRow.Count,
                    BuildSchemaIni(Path.GetFileName(sFilePathName), arrHeader), sContent, out nAdded, out nRedundant, out sContentOut);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Adds the variables in the rows of dt (text table columns, one of them Name) to model iMID.</summary>
        public static string AddVariablesFromTable(WinAppContent xContent, int iMID, DataTable dt, out int nAdded, out int nRedundant)
        {
            string sErr = "";
            string sContent, sContentOut;
            nAdded = 0;
            nRedundant = 0;
            try
            {
                if (dt.Rows.Count == 0) goto Cleanup;
                sErr = ToTextTable(dt, out sContent);
                if (sErr.Length > 0) goto Cleanup;

                string[] arrHeader = new string[dt.Columns.Count];
                for (int i = 0; i < arrHeader.Length; i++) arrHeader[i] = dt.Columns[i].ColumnName;
                sErr = xContent.AddVariables(iMID, (short)AOLVeriableTypeEnum.AOLVTandXVar, dt.Rows.Count,
                    BuildSchemaIni("Variables.txt", arrHeader), sContent, out nAdded, out nRedundant, out sContentOut);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Booleans become "1"/"0" (the export writes True/False); other values stay.</summary>
        private static string NormalizeValue(AOLFieldInfo xField, string sValue)
        {
            bool bValue;
            if (xField.DataTypeID == (int)AOLDataTypeEnum.ttBoolean && bool.TryParse(sValue.Trim(), out bValue))
                return bValue ? "1" : "0";
            return sValue;
        }
        #endregion

        private static string AddRoutine(string sErr, MethodBase xMethod)
        {
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }
    }
}
