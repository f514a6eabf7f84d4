using System;
using System.Data;
using System.Reflection;
using System.Text;

namespace AOLUtils
{
    /// <summary>
    /// Database helpers: releasing a DataTable, and the BULK INSERT format files (SQL Server,
    /// non-XML) of the textTags work table. Each bulk insert reads a data file whose fields are
    /// separated by the given terminator, one row per line ("\r\n"), after one header row.
    /// </summary>
    public static class SQLDBUtils
    {
        #region Members
        /// <summary>The version line of the format files.</summary>
        private const string m_FormatVersion = "10.0";

        /// <summary>The columns of textTags in table order (the server column order of a format file).</summary>
        private static readonly string[] m_arrTextTagsColumns = new string[]
        {
            "TID", "TagName", "Section", "CIMIODevice", "Validated", "UseDSForOnline", "SSTimeSpan", "AveragePeriod", "DataSource", "ADSAValidated"
        };

        /// <summary>The longest host field of each textTags column (text columns hold up to 255 characters).</summary>
        private static readonly int[] m_arrTextTagsLengths = new int[] { 12, 510, 12, 510, 7, 5, 12, 12, 510, 7 };
        #endregion

        #region DataTable
        /// <summary>Empties and disposes dt and sets it to null.</summary>
        public static void ClearDataTable(ref DataTable dt)
        {
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
            }
            dt = null;
        }
        #endregion

        #region Bulk insert format files of textTags
        /// <summary>Format file of the data file "Validated;TID" (SetAllCIMIO).</summary>
        public static string GetSQLSchemaForTextTagsBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "Validated", "TID" }, out sSchema);
        }

        /// <summary>Format file of the data file "UseDSForOnline;TID".</summary>
        public static string GetSQLSchemaForUseDSForOnlineBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "UseDSForOnline", "TID" }, out sSchema);
        }

        /// <summary>Format file of the data file "SSTimeSpan;TID".</summary>
        public static string GetSQLSchemaForTimespanBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "SSTimeSpan", "TID" }, out sSchema);
        }

        /// <summary>Format file of the data file "AveragePeriod;TID".</summary>
        public static string GetSQLSchemaForAveragePeriodBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "AveragePeriod", "TID" }, out sSchema);
        }

        /// <summary>Format file of the data file "DataSource;ADSAValidated;TID".</summary>
        public static string GetSQLSchemaForRenameDataSourceBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "DataSource", "ADSAValidated", "TID" }, out sSchema);
        }

        /// <summary>Format file of the data file "CIMIODevice;Validated;TID".</summary>
        public static string GetSQLSchemaForRenameCIMIODeviceBulkInsert(string sFieldTerminator, out string sSchema)
        {
            return GetTextTagsFormat(sFieldTerminator, new string[] { "CIMIODevice", "Validated", "TID" }, out sSchema);
        }

        /// <summary>
        /// A non-XML format file for textTags whose data file holds arrFields in this order:
        /// version line, field count, then per field: host order, SQLCHAR, prefix 0, length,
        /// terminator (sFieldTerminator, "\r\n" for the last), server column order, column name, collation "".
        /// </summary>
        private static string GetTextTagsFormat(string sFieldTerminator, string[] arrFields, out string sSchema)
        {
            string sErr = "";
            sSchema = "";
            try
            {
                if (string.IsNullOrEmpty(sFieldTerminator))
                {
                    sErr = "The field terminator is empty.";
                    goto Done;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(m_FormatVersion + "\r\n");
                sb.Append(arrFields.Length.ToString() + "\r\n");
                for (int i = 0; i < arrFields.Length; i++)
                {
                    int iCol = Array.FindIndex(m_arrTextTagsColumns, s => s.Equals(arrFields[i], StringComparison.OrdinalIgnoreCase));
                    if (iCol < 0)
                    {
                        sErr = "textTags has no column " + arrFields[i] + ".";
                        goto Done;
                    }
                    string sTerm = i < arrFields.Length - 1 ? EscapeTerminator(sFieldTerminator) : "\\r\\n";
                    sb.Append(string.Format("{0,-8}{1,-8}{2,-8}{3,-8}{4,-8}{5,-8}{6,-15} {7}\r\n",
                        (i + 1).ToString(), "SQLCHAR", "0", m_arrTextTagsLengths[iCol].ToString(),
                        "\"" + sTerm + "\"", (iCol + 1).ToString(), m_arrTextTagsColumns[iCol], "\"\""));
                }
                sSchema = sb.ToString();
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

        /// <summary>A terminator as written in a format file (\t, \r, \n and \\ as escapes).</summary>
        private static string EscapeTerminator(string sTerm)
        {
            return sTerm.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }
        #endregion
    }
}
