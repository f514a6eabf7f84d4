// Part of the stand-in for the project server (stubs/AOLServer): the project's configuration object
// (IAOLConfig), its SQL-level members and the helpers the view and model pieces use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AOLUtils;

namespace AOLServer
{
    /// <summary>
    /// The configuration database of one project as the clients see it. The client's SQL is T-SQL and is
    /// rewritten for SQLite (Db.Rewrite); every statement that changes a table marks the time stamps of what
    /// it changed (record added / deleted, "TABLE_FIELD" of the columns it sets), besides the stamps the
    /// client names.
    /// </summary>
    public partial class AOLConfig : MarshalByRefObject, IAOLConfig
    {
        #region Members
        private readonly AOLProject m_Project;

        internal AOLConfig(AOLProject xProject)
        {
            m_Project = xProject;
        }

        /// <summary>The objects live as long as the server.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string ProjectName { get { return m_Project.Name; } }
        #endregion

        #region Helpers for the other pieces
        /// <summary>Runs SQL (client T-SQL, rewritten, or the server's own SQL with @p0.. parameters): typed columns.</summary>
        internal DataTable Query(string sSql, params object[] arrParams)
        {
            return m_Project.TheDb.Query(Db.Rewrite(sSql), arrParams);
        }

        /// <summary>Runs a statement (rewritten T-SQL or own SQL with parameters) and marks what it changed.</summary>
        internal int Execute(string sSql, params object[] arrParams)
        {
            string s = Db.Rewrite(sSql);
            int n = m_Project.TheDb.Execute(s, arrParams);
            TouchForSql(s);
            return n;
        }

        /// <summary>The first value of the first row; null when there is no row.</summary>
        internal object Scalar(string sSql, params object[] arrParams)
        {
            return m_Project.TheDb.Scalar(Db.Rewrite(sSql), arrParams);
        }

        /// <summary>"" when sPw is the project's password.</summary>
        internal string CheckPw(string sPw)
        {
            if (string.Equals(sPw ?? "", m_Project.Password ?? "", StringComparison.Ordinal)) return "";
            return "The password given for project " + m_Project.Name + " is not correct.";
        }

        /// <summary>The server's time stamps of the key indices arrIndex.</summary>
        internal double[] GetStamps(short[] arrIndex)
        {
            return m_Project.GetStamps(arrIndex);
        }

        /// <summary>Marks keys (a table, "TABLE_FIELD", "TAG_ADDED" ...) changed now.</summary>
        internal void Touch(params string[] arrKeyU)
        {
            m_Project.Touch(arrKeyU);
        }

        /// <summary>The project's folder.</summary>
        internal string ProjectDir { get { return m_Project.Dir; } }

        private static readonly Regex m_rxInsert = new Regex(@"^\s*INSERT\s+(?:INTO\s+)?\[?(\w+)\]?", RegexOptions.IgnoreCase);
        private static readonly Regex m_rxDelete = new Regex(@"^\s*DELETE\s+(?:FROM\s+)?\[?(\w+)\]?", RegexOptions.IgnoreCase);
        private static readonly Regex m_rxUpdate = new Regex(@"^\s*UPDATE\s+\[?(\w+)\]?\s+SET\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Marks the keys a statement (SQLite form) changes: INSERT -> "&lt;RECORD&gt;_ADDED", DELETE ->
        /// "&lt;RECORD&gt;_DELETED" (or the table's single stamp), UPDATE -> "TABLE_FIELD" of each column set.
        /// </summary>
        private void TouchForSql(string sSql)
        {
            List<string> lstKey = new List<string>();
            string s = Regex.Replace(sSql ?? "", @"'([^']|'')*'", "''");
            Match m;
            if ((m = m_rxInsert.Match(s)).Success) lstKey.AddRange(RecordEventKeys(m.Groups[1].Value, "_ADDED"));
            else if ((m = m_rxDelete.Match(s)).Success) lstKey.AddRange(RecordEventKeys(m.Groups[1].Value, "_DELETED"));
            else if ((m = m_rxUpdate.Match(s)).Success)
            {
                string sTableU = m.Groups[1].Value.ToUpperInvariant();
                string sSet = Regex.Split(m.Groups[2].Value, @"\s(?:FROM|WHERE)\s", RegexOptions.IgnoreCase)[0];
                int iDepth = 0, iStart = 0;
                List<string> lstAssign = new List<string>();
                for (int i = 0; i <= sSet.Length; i++)
                {
                    if (i == sSet.Length || (sSet[i] == ',' && iDepth == 0)) { lstAssign.Add(sSet.Substring(iStart, i - iStart)); iStart = i + 1; continue; }
                    if (sSet[i] == '(') iDepth++;
                    else if (sSet[i] == ')') iDepth--;
                }
                foreach (string sAssign in lstAssign)
                {
                    int iEq = sAssign.IndexOf('=');
                    if (iEq <= 0) continue;
                    string sField = sAssign.Substring(0, iEq).Trim();
                    int iDot = sField.LastIndexOf('.');
                    if (iDot >= 0) sField = sField.Substring(iDot + 1);
                    lstKey.Add(sTableU + "_" + sField.Trim('[', ']', ' ').ToUpperInvariant());
                }
            }
            if (lstKey.Count > 0) m_Project.Touch(lstKey);
        }

        /// <summary>The keys of a record added / deleted in a table: the table's single stamp, else "TAG_ADDED" ...</summary>
        private static IEnumerable<string> RecordEventKeys(string sTable, string sEvent)
        {
            string sTableU = sTable.ToUpperInvariant();
            List<string> lst = new List<string>();
            if (Array.IndexOf(AOLSystemHelper.CfgTimeStampKeys, sTableU) >= 0 || sTableU == "UNITSTYPES") { lst.Add(sTableU); return lst; }
            string sRecord = sTableU.EndsWith("S") ? sTableU.Substring(0, sTableU.Length - 1) : sTableU;
            lst.Add(sRecord + sEvent);
            return lst;
        }

        /// <summary>
        /// Runs client statements (T-SQL, BULK INSERT) in one transaction, statement i with the values
        /// lstValue[i] (@p0 ...; none when lstValue is null), and marks what they changed.
        /// </summary>
        private int RunClientSql(IList<string> lstSql, IList<object[]> lstValue = null)
        {
            List<string> lst = new List<string>();
            List<object[]> lstVal = new List<object[]>();
            for (int i = 0; i < lstSql.Count; i++)
            {
                string s = lstSql[i];
                if (string.IsNullOrWhiteSpace(s)) continue;
                lst.Add(Db.IsBulkInsert(s) ? s : Db.Rewrite(s));
                lstVal.Add(lstValue != null && i < lstValue.Count ? lstValue[i] : null);
            }
            int n = m_Project.TheDb.ExecuteInTransaction(lst, lstVal);
            foreach (string s in lst)
            {
                if (Db.IsBulkInsert(s))
                {
                    Match m = Regex.Match(s, @"^\s*BULK\s+INSERT\s+(?:\S+\.)?\[?(\w+)\]?", RegexOptions.IgnoreCase);
                    if (m.Success) m_Project.Touch(RecordEventKeys(m.Groups[1].Value, "_ADDED"));
                }
                else TouchForSql(s);
            }
            return n;
        }

        /// <summary>The count a confirm query gives: the value of SELECT COUNT(..) .., else the number of rows.</summary>
        private int CountOf(string sSql)
        {
            DataTable dt = Query(sSql);
            if (Regex.IsMatch(sSql, @"^\s*SELECT\s+COUNT\s*\(", RegexOptions.IgnoreCase) && dt.Rows.Count == 1 && dt.Columns.Count >= 1)
                return dt.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[0][0], CultureInfo.InvariantCulture);
            return dt.Rows.Count;
        }

        private static string Fail(string sErr, MethodBase xMethod)
        {
            return sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
        }
        #endregion

        #region Plain SQL
        public string GetCliRS(string sPw, string sSQL, out DataTable rs)
        {
            return GetCliRS(sPw, sSQL, null, out rs);
        }

        public string GetCliRS(string sPw, string sSQL, object[] arrValue, out DataTable rs)
        {
            string sErr = "";
            rs = null;
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                rs = Query(sSQL, arrValue);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string CountRs(string sPw, string sSQL, out int nCount)
        {
            string sErr = "";
            nCount = 0;
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                nCount = CountOf(sSQL);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The first value of the query's first row; null when there is no row. A wrong password or bad SQL throws.</summary>
        public object GetConfigInfo(string sPw, string sSQL)
        {
            string sErr = CheckPw(sPw);
            if (sErr.Length > 0) throw new Exception(Fail(sErr, MethodBase.GetCurrentMethod()));
            return Scalar(sSQL);
        }

        public string ExecuteNonQuery(string sPw, string sSQL)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                RunClientSql(new string[] { sSQL });
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ExecuteCommands(string sPw, string[] arrSQL)
        {
            return ExecuteCommands(sPw, arrSQL, null);
        }

        public string ExecuteCommands(string sPw, string[] arrSQL, object[][] arrValue)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                if (arrSQL != null) RunClientSql(arrSQL, arrValue);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ExecuteCommand(string sPw, string sSQL, bool bStamp, ref short[] arrIndex, ref double[] arrTimeStamp)
        {
            return ExecuteCommand(sPw, sSQL, null, bStamp, ref arrIndex, ref arrTimeStamp);
        }

        public string ExecuteCommand(string sPw, string sSQL, object[] arrValue, bool bStamp, ref short[] arrIndex, ref double[] arrTimeStamp)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                RunClientSql(new string[] { sSQL }, new object[][] { arrValue });
                if (bStamp && arrIndex != null)
                {
                    m_Project.TouchIndex(arrIndex);
                    arrTimeStamp = m_Project.GetStamps(arrIndex);
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ExecuteCmdsWithTS(string sPw, ref string[] arrSQL, ref short[] arrIndex)
        {
            return ExecuteCmdsWithTS(sPw, ref arrSQL, null, ref arrIndex);
        }

        public string ExecuteCmdsWithTS(string sPw, ref string[] arrSQL, object[][] arrValue, ref short[] arrIndex)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                if (arrSQL != null) RunClientSql(arrSQL, arrValue);
                if (arrIndex != null) m_Project.TouchIndex(arrIndex);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Runs sSQLChange (when given), then checks that sSQLConfirm counts nCountTarget.</summary>
        public string ChangeAndConfirm(string sPw, string sSQLChange, string sSQLConfirm, int nCountTarget)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                if (!string.IsNullOrWhiteSpace(sSQLChange)) RunClientSql(new string[] { sSQLChange });
                if (!string.IsNullOrWhiteSpace(sSQLConfirm))
                {
                    int n = CountOf(sSQLConfirm);
                    if (n != nCountTarget)
                        sErr = "The change was not confirmed: " + n.ToString(CultureInfo.InvariantCulture) + " counted where "
                            + nCountTarget.ToString(CultureInfo.InvariantCulture) + " were expected (" + sSQLConfirm + ").";
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string CommitChange(string sPw, short nTimeStampIndex, string sSQL, ref double dTimeStamp)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                RunClientSql(new string[] { sSQL });
                dTimeStamp = m_Project.TouchIndex(new short[] { nTimeStampIndex });
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Records in the registry that the project's configuration changed now.</summary>
        public string SetConfigDBChangeTimeStamp()
        {
            string sErr = "";
            try
            {
                m_Project.DCom.SettingsDb.Execute("UPDATE Projects SET ConfigChanged=@p0 WHERE Name=@p1", DateTime.UtcNow.ToOADate(), m_Project.Name);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>One more than the largest sFieldName of sTableName (1 for an empty table).</summary>
        public int GetNextID(string sTableName, string sFieldName)
        {
            object x = m_Project.TheDb.Scalar("SELECT MAX([" + sFieldName.Trim('[', ']') + "]) FROM [" + sTableName.Trim('[', ']') + "]");
            if (x == null || x == DBNull.Value) return 1;
            return Convert.ToInt32(x, CultureInfo.InvariantCulture) + 1;
        }

        /// <summary>
        /// Writes the rows of sSQL to a text file in the client folder: the file named in the first section of
        /// sSchemaIni ("[name]"), its Format delimiter (default ';'), header sColHeader, texts in double quotes.
        /// </summary>
        public string Table2TxtFile(string sPw, string sTableName, string sSchemaIni, string sSQL, string sClientFolder, string sColHeader)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                Match m = Regex.Match(sSchemaIni ?? "", @"^\s*\[([^\]]+)\]", RegexOptions.Multiline);
                string sFile = m.Success ? m.Groups[1].Value : sTableName + ".txt";
                string sDelim = ";";
                Match mD = Regex.Match(sSchemaIni ?? "", @"Format\s*=\s*Delimited\((.)\)", RegexOptions.IgnoreCase);
                if (mD.Success) sDelim = mD.Groups[1].Value;
                Encoding xEnc = Regex.IsMatch(sSchemaIni ?? "", @"CharacterSet\s*=\s*Unicode", RegexOptions.IgnoreCase) ? Encoding.Unicode : Encoding.UTF8;
                DataTable dt = Query(sSQL);
                StringBuilder sb = new StringBuilder();
                sb.Append(sColHeader ?? "").Append("\r\n");
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (i > 0) sb.Append(sDelim);
                        object x = dr[i];
                        if (x == DBNull.Value) continue;
                        if (x is string) sb.Append('"').Append(((string)x).Replace("\"", "\"\"")).Append('"');
                        else if (x is IFormattable) sb.Append(((IFormattable)x).ToString(null, CultureInfo.InvariantCulture));
                        else sb.Append(x.ToString());
                    }
                    sb.Append("\r\n");
                }
                string sPath = Path.Combine(ClientDir(sClientFolder), sFile);
                Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                File.WriteAllText(sPath, sb.ToString(), xEnc);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }
        #endregion

        #region Files, log, settings
        /// <summary>The server-side folder of a client folder: the folder itself when rooted, else under the project's ClientFiles.</summary>
        private string ClientDir(string sClientFolder)
        {
            if (!string.IsNullOrEmpty(sClientFolder) && Path.IsPathRooted(sClientFolder)) return sClientFolder;
            return Path.Combine(m_Project.Dir, "ClientFiles", sClientFolder ?? "");
        }

        /// <summary>A path under the project folder (a rooted path stays as it is).</summary>
        private string InProject(string sPath)
        {
            if (string.IsNullOrEmpty(sPath)) return m_Project.Dir;
            return Path.IsPathRooted(sPath) ? sPath : Path.Combine(m_Project.Dir, sPath);
        }

        public string GetFileContentFromProjectTopDir(string sFilePathName, out string sContent)
        {
            string sErr = "";
            sContent = "";
            try
            {
                string sPath = InProject(sFilePathName);
                if (!File.Exists(sPath)) sErr = "File " + sPath + " does not exist.";
                else sContent = File.ReadAllText(sPath);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Moves sFromFilePathName of the client folder to sToFilePathName of the server folder (under the project folder).</summary>
        public string MoveFile(string sPw, string sClientFolder, string sServerFolder, string sFromFilePathName, string sToFilePathName)
        {
            string sErr = "";
            try
            {
                if ((sErr = CheckPw(sPw)).Length > 0) goto Done;
                string sFrom = Path.IsPathRooted(sFromFilePathName) ? sFromFilePathName : Path.Combine(ClientDir(sClientFolder), sFromFilePathName);
                string sTo = Path.IsPathRooted(sToFilePathName) ? sToFilePathName : Path.Combine(InProject(sServerFolder), sToFilePathName);
                if (!File.Exists(sFrom)) { sErr = "File " + sFrom + " does not exist."; goto Done; }
                if (!string.Equals(Path.GetFullPath(sFrom), Path.GetFullPath(sTo), StringComparison.Ordinal))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sTo));
                    if (File.Exists(sTo)) File.Delete(sTo);
                    File.Move(sFrom, sTo);
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string LogChange(string sUser, string sPCName, string sProgram, string sChange)
        {
            string sErr = "";
            try
            {
                m_Project.TheDb.Execute("INSERT INTO ChangeLogs ([Time], [User], PCName, Program, Change) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    DateTime.UtcNow.ToOADate(), sUser ?? "", sPCName ?? "", sProgram ?? "", sChange ?? "");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ClearChangeLog()
        {
            string sErr = "";
            try
            {
                m_Project.TheDb.Execute("DELETE FROM ChangeLogs");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The culture of the server process (en-US when it runs under the invariant culture).</summary>
        public string GetServerCulture(out string sCultureName)
        {
            sCultureName = CultureInfo.CurrentCulture.Name;
            if (string.IsNullOrEmpty(sCultureName)) sCultureName = "en-US";
            return "";
        }

        /// <summary>The content of a settings file of the project (a relative path is under the project folder).</summary>
        public string GetAppSettings(string sFilePathName, out string sSettings, out bool bFileFound)
        {
            string sErr = "";
            sSettings = "";
            bFileFound = false;
            try
            {
                string sPath = InProject(sFilePathName);
                if (File.Exists(sPath))
                {
                    sSettings = File.ReadAllText(sPath);
                    bFileFound = true;
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string SaveAppSettings(string sFilePathName, string sSettings)
        {
            string sErr = "";
            try
            {
                string sPath = InProject(sFilePathName);
                string sDir = Path.GetDirectoryName(sPath);
                if (sDir.Length > 0) Directory.CreateDirectory(sDir);
                File.WriteAllText(sPath, sSettings ?? "");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }
        #endregion
    }
}
