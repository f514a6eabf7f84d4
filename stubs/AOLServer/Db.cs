// Part of the stand-in for the project server (stubs/AOLServer): SQLite access, databases made from the
// project schema, the rewrite of the client's T-SQL into SQLite and BULK INSERT from a data file.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AOLUtils;
using Mono.Data.Sqlite;

namespace AOLServer
{
    /// <summary>
    /// One SQLite database file, kept open; every call is serialized on the connection. Columns of the
    /// tables handed back carry the CLR type of their schema type (Boolean, Int16, Int32, Single, Double, String).
    /// </summary>
    internal class Db
    {
        #region Members
        private readonly SqliteConnection m_cn;
        private readonly object m_xLock = new object();
        #endregion

        #region Open and create
        private Db(string sFilePath)
        {
            m_cn = new SqliteConnection("Data Source=" + sFilePath + ";Version=3;");
            m_cn.Open();
            using (SqliteCommand cmd = m_cn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_keys=OFF;";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens (creating it when missing) the database sFilePath and adds the tables and columns of the
        /// schema tables of kind sDbKind ("project" or "settings") that it lacks.
        /// </summary>
        public static string Open(string sFilePath, string sDbKind, out Db xDb)
        {
            string sErr = "";
            xDb = null;
            try
            {
                sErr = AOLServerSchema.Load();
                if (sErr.Length > 0) goto Done;
                string sDir = Path.GetDirectoryName(sFilePath);
                if (sDir.Length > 0 && !Directory.Exists(sDir)) Directory.CreateDirectory(sDir);
                Db x = new Db(sFilePath);
                foreach (AOLSystemHelper.SchemaTable xTable in AOLServerSchema.Tables)
                {
                    if (!xTable.DbKind.Equals(sDbKind, StringComparison.OrdinalIgnoreCase)) continue;
                    x.EnsureTable(xTable);
                }
                xDb = x;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0) sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Creates the table when missing, else adds the columns it lacks.</summary>
        private void EnsureTable(AOLSystemHelper.SchemaTable xTable)
        {
            DataTable dt = Query("SELECT name FROM sqlite_master WHERE type='table' AND name=@p0 COLLATE NOCASE", xTable.Name);
            if (dt.Rows.Count == 0)
            {
                Execute(AOLServerSchema.CreateTableSql(xTable));
                return;
            }
            DataTable dtCols = Query("PRAGMA table_info([" + xTable.Name + "])");
            HashSet<string> hsCol = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow dr in dtCols.Rows) hsCol.Add(dr["name"].ToString());
            foreach (AOLSystemHelper.SchemaField xField in xTable.Fields)
            {
                if (hsCol.Contains(xField.Name)) continue;
                Execute("ALTER TABLE [" + xTable.Name + "] ADD COLUMN " + AOLServerSchema.ColumnSql(xField, false));
            }
        }

        /// <summary>Closes the connection.</summary>
        public void Close()
        {
            lock (m_xLock) m_cn.Close();
        }
        #endregion

        #region Running SQL
        private SqliteCommand MakeCommand(string sSql, object[] arrParams)
        {
            SqliteCommand cmd = m_cn.CreateCommand();
            cmd.CommandText = sSql;
            if (arrParams != null)
            {
                for (int i = 0; i < arrParams.Length; i++)
                {
                    object x = arrParams[i];
                    if (x is bool) x = (bool)x ? 1 : 0;
                    cmd.Parameters.Add(new SqliteParameter("@p" + i.ToString(CultureInfo.InvariantCulture), x ?? DBNull.Value));
                }
            }
            return cmd;
        }

        /// <summary>Runs a query (SQLite SQL, values as @p0, @p1 ...): the rows with typed columns.</summary>
        public DataTable Query(string sSql, params object[] arrParams)
        {
            lock (m_xLock)
            {
                using (SqliteCommand cmd = MakeCommand(sSql, arrParams))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    return ReadTable(r);
                }
            }
        }

        /// <summary>Runs a statement (SQLite SQL, values as @p0 ...): the number of rows changed.</summary>
        public int Execute(string sSql, params object[] arrParams)
        {
            lock (m_xLock)
            {
                using (SqliteCommand cmd = MakeCommand(sSql, arrParams))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The first value of the first row (typed as Query types it); null when there is no row.</summary>
        public object Scalar(string sSql, params object[] arrParams)
        {
            DataTable dt = Query(sSql, arrParams);
            if (dt.Rows.Count == 0 || dt.Columns.Count == 0) return null;
            return dt.Rows[0][0];
        }

        /// <summary>
        /// Runs statements (SQLite SQL or BULK INSERT) in one transaction, statement i with the values
        /// lstValue[i] (@p0 ...; none when lstValue is null); the rows changed in all.
        /// </summary>
        public int ExecuteInTransaction(IList<string> lstSql, IList<object[]> lstValue = null)
        {
            lock (m_xLock)
            {
                int n = 0;
                using (SqliteTransaction tr = m_cn.BeginTransaction())
                {
                    for (int i = 0; i < lstSql.Count; i++)
                    {
                        string sSql = lstSql[i];
                        if (IsBulkInsert(sSql))
                        {
                            n += BulkInsert(sSql, tr);
                            continue;
                        }
                        using (SqliteCommand cmd = MakeCommand(sSql, lstValue == null ? null : lstValue[i]))
                        {
                            cmd.Transaction = tr;
                            n += cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
                return n;
            }
        }

        /// <summary>Copies the rows of a reader into a DataTable whose columns have the schema types.</summary>
        private static DataTable ReadTable(SqliteDataReader r)
        {
            DataTable dt = new DataTable("Table");
            int nCol = r.FieldCount;
            if (nCol == 0) return dt;
            Type[] arrSchemaType = new Type[nCol];
            DataTable dtSchema = null;
            try { dtSchema = r.GetSchemaTable(); } catch (Exception) { dtSchema = null; }
            for (int i = 0; i < nCol; i++)
            {
                string sBaseTable = "", sBaseCol = "";
                if (dtSchema != null && i < dtSchema.Rows.Count)
                {
                    sBaseTable = dtSchema.Rows[i]["BaseTableName"] as string ?? "";
                    sBaseCol = dtSchema.Rows[i]["BaseColumnName"] as string ?? "";
                }
                arrSchemaType[i] = AOLServerSchema.ClrType(sBaseTable, sBaseCol);
            }
            List<object[]> lstRow = new List<object[]>();
            while (r.Read())
            {
                object[] arr = new object[nCol];
                for (int i = 0; i < nCol; i++)
                {
                    if (r.IsDBNull(i)) { arr[i] = DBNull.Value; continue; }
                    Type t = arrSchemaType[i];
                    if (t == typeof(double) || t == typeof(float)) arr[i] = r.GetDouble(i);
                    else arr[i] = r.GetValue(i);
                }
                lstRow.Add(arr);
            }
            // columns without a schema field take the type of their values (integers as Int32 when they fit)
            for (int i = 0; i < nCol; i++)
            {
                if (arrSchemaType[i] != null) continue;
                Type t = null;
                bool bFitsInt32 = true;
                foreach (object[] arr in lstRow)
                {
                    object x = arr[i];
                    if (x == DBNull.Value) continue;
                    if (x is long) { if ((long)x < int.MinValue || (long)x > int.MaxValue) bFitsInt32 = false; if (t == null) t = typeof(long); }
                    else if (x is double || x is float) { if (t == null || t == typeof(long)) t = typeof(double); }
                    else if (x is string) t = typeof(string);
                    else if (x is byte[]) { t = typeof(byte[]); break; }
                }
                if (t == null) t = r.GetFieldType(i) == typeof(string) ? typeof(string) : typeof(int);
                if (t == typeof(long) && bFitsInt32) t = typeof(int);
                arrSchemaType[i] = t;
            }
            for (int i = 0; i < nCol; i++)
            {
                string sName = r.GetName(i);
                string sUnique = sName;
                for (int k = 1; dt.Columns.Contains(sUnique); k++) sUnique = sName + k.ToString(CultureInfo.InvariantCulture);
                dt.Columns.Add(sUnique, arrSchemaType[i]);
            }
            dt.BeginLoadData();
            foreach (object[] arr in lstRow)
            {
                for (int i = 0; i < nCol; i++) arr[i] = ToType(arr[i], arrSchemaType[i]);
                dt.Rows.Add(arr);
            }
            dt.EndLoadData();
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>A stored value as CLR type t (DBNull stays; text that does not convert becomes DBNull).</summary>
        internal static object ToType(object x, Type t)
        {
            if (x == null || x == DBNull.Value) return DBNull.Value;
            if (t == typeof(string)) return x is double ? ((double)x).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(x, CultureInfo.InvariantCulture);
            if (t == typeof(byte[])) return x;
            try
            {
                if (t == typeof(bool))
                {
                    if (x is string)
                    {
                        bool b; double d;
                        if (bool.TryParse((string)x, out b)) return b;
                        if (double.TryParse((string)x, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                        return DBNull.Value;
                    }
                    return Convert.ToDouble(x, CultureInfo.InvariantCulture) != 0;
                }
                if (x is string && ((string)x).Trim().Length == 0) return DBNull.Value;
                if (x is string && (t == typeof(short) || t == typeof(int) || t == typeof(long)))
                    x = double.Parse((string)x, NumberStyles.Float, CultureInfo.InvariantCulture);
                if (t == typeof(short)) return Convert.ToInt16(x, CultureInfo.InvariantCulture);
                if (t == typeof(int)) return Convert.ToInt32(x, CultureInfo.InvariantCulture);
                if (t == typeof(long)) return Convert.ToInt64(x, CultureInfo.InvariantCulture);
                if (t == typeof(float)) return Convert.ToSingle(x, CultureInfo.InvariantCulture);
                if (t == typeof(double)) return Convert.ToDouble(x, CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return DBNull.Value; }
            catch (OverflowException) { return DBNull.Value; }
            catch (InvalidCastException) { return DBNull.Value; }
            return x;
        }
        #endregion

        #region T-SQL to SQLite
        private static readonly Regex m_rxThreePart = new Regex(@"(?:\[[^\]]*\]|\w+)\s*\.\s*(?:\[dbo\]|dbo)\s*\.\s*(\[[^\]]*\]|\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex m_rxTwoPartDbo = new Regex(@"(?<![\w\]\.])(?:\[dbo\]|dbo)\s*\.\s*(\[[^\]]*\]|\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex m_rxTop = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex m_rxUnicodeLiteral = new Regex(@"(?<![\w\]])[Nn](\u0001\d+\u0001)");
        private static readonly Regex m_rxUpdateJoin = new Regex(@"^\s*UPDATE\s+(\[?\w+\]?)\s+SET\s+(.*?)\s+FROM\s+(\[?\w+\]?)(?:\s+(?:AS\s+)?(?!INNER\b|JOIN\b|LEFT\b)(\w+))?\s+(?:INNER\s+)?JOIN\s+(\[?\w+\]?)\s+ON\s+(.*?)(?:\s+WHERE\s+(.*?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex m_rxUpdate = new Regex(@"^\s*UPDATE\s+(\[?\w+\]?)\s+SET\s+", RegexOptions.IgnoreCase);
        private static readonly Regex m_rxBulk = new Regex(@"^\s*BULK\s+INSERT\s+(\S+)\s+FROM\s+(\u0001\d+\u0001)\s*WITH\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Replaces the string literals of sSql by markers \u0001n\u0001 (lstLiteral[n] = the literal with its
        /// quotes), so that rewrites never touch the text inside quotes.
        /// </summary>
        private static string MaskLiterals(string sSql, List<string> lstLiteral)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sSql.Length)
            {
                char c = sSql[i];
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < sSql.Length)
                    {
                        if (sSql[j] == '\'')
                        {
                            if (j + 1 < sSql.Length && sSql[j + 1] == '\'') { j += 2; continue; }
                            break;
                        }
                        j++;
                    }
                    int iEnd = Math.Min(j, sSql.Length - 1);
                    lstLiteral.Add(sSql.Substring(i, iEnd - i + 1));
                    sb.Append('\u0001').Append((lstLiteral.Count - 1).ToString(CultureInfo.InvariantCulture)).Append('\u0001');
                    i = iEnd + 1;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        private static string UnmaskLiterals(string sSql, List<string> lstLiteral)
        {
            return Regex.Replace(sSql, @"\u0001(\d+)\u0001", m => lstLiteral[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
        }

        /// <summary>
        /// The client's T-SQL as SQLite runs it: [db].[dbo].[t] -> t, N'..' -> '..', SELECT TOP n .. -> .. LIMIT n,
        /// UPDATE t SET .. FROM t INNER JOIN t2 ON c [WHERE w] -> UPDATE t SET .. FROM t2 WHERE c [AND w],
        /// SET t.f = .. -> SET f = ... Other SQL is left as it is.
        /// </summary>
        public static string Rewrite(string sSql)
        {
            if (string.IsNullOrEmpty(sSql)) return sSql ?? "";
            List<string> lstLiteral = new List<string>();
            string s = MaskLiterals(sSql, lstLiteral);
            s = m_rxThreePart.Replace(s, "$1");
            s = m_rxTwoPartDbo.Replace(s, "$1");
            s = m_rxUnicodeLiteral.Replace(s, "$1");
            Match m = m_rxTop.Match(s);
            if (m.Success)
            {
                s = s.Substring(0, m.Groups[1].Index + m.Groups[1].Length) + s.Substring(m.Index + m.Length);
                s = s.TrimEnd();
                if (s.EndsWith(";")) s = s.Substring(0, s.Length - 1);
                s += " LIMIT " + m.Groups[2].Value;
            }
            m = m_rxUpdateJoin.Match(s);
            if (m.Success)
            {
                string sTarget = m.Groups[1].Value, sSet = m.Groups[2].Value, sFrom = m.Groups[3].Value;
                string sAlias = m.Groups[4].Value, sJoin = m.Groups[5].Value, sOn = m.Groups[6].Value, sWhere = m.Groups[7].Value;
                string sOther = sJoin;
                if (Bare(sJoin).Equals(Bare(sTarget), StringComparison.OrdinalIgnoreCase)) sOther = sFrom;
                if (sAlias.Length > 0) sOn = Regex.Replace(sOn, @"(?<![\w\.])" + Regex.Escape(sAlias) + @"\.", Bare(sTarget) + ".", RegexOptions.IgnoreCase);
                s = "UPDATE " + sTarget + " SET " + sSet + " FROM " + sOther + " WHERE (" + sOn + ")" + (sWhere.Length > 0 ? " AND (" + sWhere + ")" : "");
            }
            m = m_rxUpdate.Match(s);
            if (m.Success)
            {
                // SQLite takes no table prefix on the columns being set
                string sT = Regex.Escape(Bare(m.Groups[1].Value));
                int iSet = m.Index + m.Length;
                int iFrom = IndexOfWord(s, iSet, "FROM");
                int iWhere = IndexOfWord(s, iSet, "WHERE");
                int iEnd = s.Length;
                if (iFrom >= 0) iEnd = iFrom;
                if (iWhere >= 0 && iWhere < iEnd) iEnd = iWhere;
                string sSet = s.Substring(iSet, iEnd - iSet);
                sSet = Regex.Replace(sSet, @"(^|,)(\s*)\[?" + sT + @"\]?\.(?=\[?\w+\]?\s*=)", "$1$2", RegexOptions.IgnoreCase);
                s = s.Substring(0, iSet) + sSet + s.Substring(iEnd);
            }
            return UnmaskLiterals(s, lstLiteral);
        }

        private static string Bare(string sName)
        {
            return sName.Trim().TrimStart('[').TrimEnd(']');
        }

        private static int IndexOfWord(string s, int iStart, string sWord)
        {
            Match m = new Regex(@"\b" + sWord + @"\b", RegexOptions.IgnoreCase).Match(s, iStart);
            return m.Success ? m.Index : -1;
        }
        #endregion

        #region BULK INSERT
        /// <summary>True when sSql is a T-SQL BULK INSERT.</summary>
        public static bool IsBulkInsert(string sSql)
        {
            return Regex.IsMatch(sSql ?? "", @"^\s*BULK\s+INSERT\s", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// BULK INSERT t FROM 'file' WITH (fieldterminator=.., rowterminator=.., firstrow=n, FORMATFILE='fmt'):
        /// reads the non-XML format file (data field -> column name) and the data file, and inserts the rows
        /// with parameters. Without a format file the fields go to the table's columns in order.
        /// </summary>
        private int BulkInsert(string sSql, SqliteTransaction tr)
        {
            List<string> lstLiteral = new List<string>();
            string s = MaskLiterals(sSql, lstLiteral);
            Match m = m_rxBulk.Match(s);
            if (!m.Success) throw new Exception("BULK INSERT not understood: " + sSql);
            string sTable = Bare(m_rxThreePart.Replace(m.Groups[1].Value, "$1"));
            string sDataFile = Unquote(UnmaskLiterals(m.Groups[2].Value, lstLiteral));
            Dictionary<string, string> dicOpt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sOpt in m.Groups[3].Value.Split(','))
            {
                int iEq = sOpt.IndexOf('=');
                if (iEq < 0) continue;
                string sVal = UnmaskLiterals(sOpt.Substring(iEq + 1).Trim(), lstLiteral);
                dicOpt[sOpt.Substring(0, iEq).Trim()] = Unquote(sVal);
            }
            // Options other than FIELDTERMINATOR, ROWTERMINATOR, FIRSTROW and FORMATFILE are
            // collected but never used, and options without '=' (such as KEEPNULLS or TABLOCK) are
            // skipped. SQL Server applies those options.
            string sFieldTerm = dicOpt.ContainsKey("FIELDTERMINATOR") ? Unescape(dicOpt["FIELDTERMINATOR"]) : "\t";
            string sRowTerm = dicOpt.ContainsKey("ROWTERMINATOR") ? Unescape(dicOpt["ROWTERMINATOR"]) : "\r\n";
            int iFirstRow = dicOpt.ContainsKey("FIRSTROW") ? int.Parse(dicOpt["FIRSTROW"], CultureInfo.InvariantCulture) : 1;

            List<string> lstColumn = new List<string>();
            if (dicOpt.ContainsKey("FORMATFILE"))
            {
                string[] arrFmt = File.ReadAllText(dicOpt["FORMATFILE"], Encoding.Default).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                int nField = int.Parse(arrFmt[1].Trim(), CultureInfo.InvariantCulture);
                for (int i = 0; i < nField; i++)
                {
                    // host order, type, prefix, length, "terminator", server order, column name, collation
                    List<string> lstTok = new List<string>();
                    foreach (Match mt in Regex.Matches(arrFmt[2 + i], "\"[^\"]*\"|\\S+")) lstTok.Add(mt.Value);
                    int iServerOrder = int.Parse(lstTok[5], CultureInfo.InvariantCulture);
                    // In this stub, only the server column name of a format-file line decides
                    // which column a field goes to. SQL Server maps each field by the server
                    // column order and does not require that name to match the table's column.
                    lstColumn.Add(iServerOrder == 0 ? "" : lstTok[6]);
                }
            }
            else
            {
                foreach (DataRow dr in Query("PRAGMA table_info([" + sTable + "])").Rows) lstColumn.Add(dr["name"].ToString());
            }

            string sData = File.ReadAllText(sDataFile, Encoding.Default);
            if (sRowTerm == "\n") sData = sData.Replace("\r\n", "\n");
            string[] arrLine = sData.Split(new string[] { sRowTerm }, StringSplitOptions.None);
            List<string> lstUsed = new List<string>();
            List<int> lstFieldIdx = new List<int>();
            for (int i = 0; i < lstColumn.Count; i++)
            {
                if (lstColumn[i].Length == 0) continue;
                lstUsed.Add("[" + lstColumn[i] + "]");
                lstFieldIdx.Add(i);
            }
            StringBuilder sbIns = new StringBuilder("INSERT INTO [" + sTable + "] (" + string.Join(", ", lstUsed) + ") VALUES (");
            for (int i = 0; i < lstUsed.Count; i++) sbIns.Append(i > 0 ? ", @p" : "@p").Append(i.ToString(CultureInfo.InvariantCulture));
            sbIns.Append(")");
            int n = 0;
            for (int iLine = iFirstRow - 1; iLine < arrLine.Length; iLine++)
            {
                if (arrLine[iLine].Length == 0 && iLine == arrLine.Length - 1) break;
                // Every line is split at the FIELDTERMINATOR option alone, and the terminators
                // given per field in a format file are ignored. SQL Server ends each field at the
                // terminator its format-file line names.
                string[] arrField = arrLine[iLine].Split(new string[] { sFieldTerm }, StringSplitOptions.None);
                object[] arrVal = new object[lstFieldIdx.Count];
                for (int k = 0; k < lstFieldIdx.Count; k++)
                {
                    int iField = lstFieldIdx[k];
                    // An empty field is bound as an explicit NULL, and in SQLite that overrides a
                    // column DEFAULT. SQL Server BULK INSERT without KEEPNULLS puts the column's
                    // default value in that case.
                    arrVal[k] = iField < arrField.Length && arrField[iField].Length > 0 ? (object)arrField[iField] : DBNull.Value;
                }
                using (SqliteCommand cmd = MakeCommand(sbIns.ToString(), arrVal))
                {
                    cmd.Transaction = tr;
                    n += cmd.ExecuteNonQuery();
                }
            }
            return n;
        }

        private static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'') s = s.Substring(1, s.Length - 2).Replace("''", "'");
            return s;
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t");
        }
        #endregion
    }

    /// <summary>The project schema as AOLSystemHelper reads it (SchemaTables), as the stand-in's databases need it.</summary>
    internal static class AOLServerSchema
    {
        /// <summary>The tables of the schema file, in file order.</summary>
        public static List<AOLSystemHelper.SchemaTable> Tables { get { return AOLSystemHelper.SchemaTables; } }

        /// <summary>Makes sure AOLSystemHelper has read the schema file embedded in AOLUtils.</summary>
        public static string Load()
        {
            return Tables.Count > 0 ? "" : AOLSystemHelper.InitializeSchema();
        }

        /// <summary>The schema table named sTable (case-blind), null when none.</summary>
        public static AOLSystemHelper.SchemaTable GetTable(string sTable)
        {
            return Tables.Find(t => string.Equals(t.Name, sTable ?? "", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The CLR type of a schema field; null when the field is not in the schema.</summary>
        public static Type ClrType(string sTable, string sField)
        {
            if (string.IsNullOrEmpty(sTable) || string.IsNullOrEmpty(sField)) return null;
            AOLSystemHelper.SchemaField f = AOLSystemHelper.GetSchemaField(sTable, sField);
            return f == null ? null : AdoToClr(f.AdoType);
        }

        private static Type AdoToClr(string sAdo)
        {
            switch (sAdo)
            {
                case "adBoolean": return typeof(bool);
                case "adSmallInt": return typeof(short);
                case "adInteger": return typeof(int);
                case "adSingle": return typeof(float);
                case "adDouble": return typeof(double);
                default: return typeof(string);
            }
        }

        private static string SqliteType(string sAdo)
        {
            switch (sAdo)
            {
                case "adBoolean":
                case "adSmallInt":
                case "adInteger": return "INTEGER";
                case "adSingle":
                case "adDouble": return "REAL";
                default: return "TEXT COLLATE NOCASE";
            }
        }

        /// <summary>The column definition of a field (bInTable: the single-key identity column becomes the rowid).</summary>
        public static string ColumnSql(AOLSystemHelper.SchemaField f, bool bRowId)
        {
            string s = "[" + f.Name + "] " + SqliteType(f.AdoType);
            if (bRowId) return "[" + f.Name + "] INTEGER PRIMARY KEY AUTOINCREMENT";
            if (f.Default != null)
            {
                string sType = SqliteType(f.AdoType);
                if (sType.StartsWith("TEXT")) s += " DEFAULT '" + f.Default.Replace("'", "''") + "'";
                else
                {
                    double d;
                    if (double.TryParse(f.Default, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) s += " DEFAULT " + f.Default;
                    else if (f.Default.Equals("true", StringComparison.OrdinalIgnoreCase)) s += " DEFAULT 1";
                    else if (f.Default.Equals("false", StringComparison.OrdinalIgnoreCase)) s += " DEFAULT 0";
                }
            }
            return s;
        }

        /// <summary>CREATE TABLE of a schema table.</summary>
        public static string CreateTableSql(AOLSystemHelper.SchemaTable t)
        {
            List<AOLSystemHelper.SchemaField> lstKey = t.Fields.FindAll(f => f.Key);
            bool bRowId = lstKey.Count == 1 && lstKey[0].Identity && lstKey[0].AdoType == "adInteger";
            List<string> lst = new List<string>();
            foreach (AOLSystemHelper.SchemaField f in t.Fields) lst.Add(ColumnSql(f, bRowId && f.Key));
            if (!bRowId && lstKey.Count > 0)
            {
                List<string> lstK = new List<string>();
                foreach (AOLSystemHelper.SchemaField f in lstKey) lstK.Add("[" + f.Name + "]");
                lst.Add("PRIMARY KEY (" + string.Join(", ", lstK) + ")");
            }
            return "CREATE TABLE [" + t.Name + "] (" + string.Join(", ", lst) + ")";
        }
    }
}
