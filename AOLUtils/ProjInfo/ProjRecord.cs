using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    #region FieldValue
    /// <summary>
    /// The value of one column of a cached record, with the state of its &lt;column&gt;UserEntered flag.
    /// </summary>
    public class FieldValue
    {
        private readonly object m_xValue;
        private readonly bool m_bUserEntered;

        public FieldValue(object xValue, bool bUserEntered)
        {
            m_xValue = (xValue == DBNull.Value) ? null : xValue;
            m_bUserEntered = bUserEntered;
        }

        /// <summary>The raw value (null for NULL or a column not cached).</summary>
        public object TheValue { get { return m_xValue; } }

        /// <summary>True when the column's UserEntered flag is set.</summary>
        public bool IsUserEntered { get { return m_bUserEntered; } }

        public string GetStringValue()
        {
            return ToText(m_xValue);
        }

        public int GetIntValue()
        {
            double d;
            if (!ToDouble(m_xValue, out d)) return 0;
            if (d >= int.MaxValue) return int.MaxValue;
            if (d <= int.MinValue) return int.MinValue;
            return (int)Math.Round(d);
        }

        public short GetShortValue()
        {
            int i = GetIntValue();
            if (i > short.MaxValue) return short.MaxValue;
            if (i < short.MinValue) return short.MinValue;
            return (short)i;
        }

        public bool GetBoolValue()
        {
            if (m_xValue is bool) return (bool)m_xValue;
            bool b;
            if (m_xValue is string && bool.TryParse(((string)m_xValue).Trim(), out b)) return b;
            double d;
            return ToDouble(m_xValue, out d) && d != 0;
        }

        public override string ToString()
        {
            return GetStringValue();
        }

        internal static string ToText(object xValue)
        {
            if (xValue == null || xValue == DBNull.Value) return "";
            return Convert.ToString(xValue, CultureInfo.InvariantCulture);
        }

        internal static bool ToDouble(object xValue, out double d)
        {
            d = 0;
            if (xValue == null || xValue == DBNull.Value) return false;
            if (xValue is bool) { d = (bool)xValue ? 1 : 0; return true; }
            if (xValue is string)
            {
                string s = ((string)xValue).Trim();
                if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return true;
                bool b;
                if (bool.TryParse(s, out b)) { d = b ? 1 : 0; return true; }
                return false;
            }
            if (xValue is DateTime) { d = ((DateTime)xValue).ToOADate(); return true; }
            if (xValue is IConvertible)
            {
                try { d = Convert.ToDouble(xValue, CultureInfo.InvariantCulture); return true; }
                catch (Exception) { return false; }
            }
            return false;
        }
    }
    #endregion

    #region ProjRecord
    /// <summary>
    /// One cached row of a configuration table: the columns fetched so far, by name (case-blind).
    /// </summary>
    public class ProjRecord
    {
        internal readonly Dictionary<string, object> m_dicFld = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal string m_sKey = "";

        internal FieldValue Fld(string sName)
        {
            object xFlag;
            bool bUserEntered = m_dicFld.TryGetValue(sName + "UserEntered", out xFlag) && new FieldValue(xFlag, false).GetBoolValue();
            return new FieldValue(Val(sName), bUserEntered);
        }

        internal object Val(string sName)
        {
            object x;
            return m_dicFld.TryGetValue(sName, out x) ? x : null;
        }

        internal int IntVal(string sName) { return Fld(sName).GetIntValue(); }

        internal string StrVal(string sName) { return FieldValue.ToText(Val(sName)); }

        internal void SetVal(string sName, object xValue)
        {
            m_dicFld[sName] = Normalize(xValue);
        }

        internal void LoadRow(DataRow dr)
        {
            foreach (DataColumn dc in dr.Table.Columns)
                m_dicFld[dc.ColumnName] = Normalize(dr[dc]);
        }

        /// <summary>Reads a field of the record by column or property name (Step_Renamed is column Step, MIDB is MID).</summary>
        public string GetProp(string sName, out object xVal)
        {
            string sErr = "";
            xVal = null;
            try
            {
                string sFld = FieldOfProp(sName);
                if (!m_dicFld.TryGetValue(sFld, out xVal))
                    sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveValueFor, sName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return Routine(sErr, MethodBase.GetCurrentMethod());
        }

        internal static string FieldOfProp(string sName)
        {
            if (sName.EndsWith("_Renamed", StringComparison.OrdinalIgnoreCase)) return sName.Substring(0, sName.Length - 8);
            if (sName.Equals("MIDB", StringComparison.OrdinalIgnoreCase)) return "MID";
            return sName;
        }

        internal static object Normalize(object xValue)
        {
            if (xValue == null || xValue == DBNull.Value) return null;
            if (xValue is long || xValue is short || xValue is byte || xValue is sbyte || xValue is ushort || xValue is uint || xValue is ulong)
            {
                decimal m = Convert.ToDecimal(xValue, CultureInfo.InvariantCulture);
                if (m >= int.MinValue && m <= int.MaxValue) return (int)m;
                return xValue;
            }
            if (xValue is decimal) return Convert.ToDouble(xValue, CultureInfo.InvariantCulture);
            return xValue;
        }

        internal static string Routine(string sErr, MethodBase xMethod)
        {
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }
    }
    #endregion

    #region GroupWithOrder
    /// <summary>
    /// A cached table with the id lists built per sort order (order index of AOLSystemHelper.GetOrderIndex).
    /// </summary>
    public abstract class GroupWithOrder
    {
        internal readonly string m_sTable;
        internal readonly string m_sView;
        internal readonly string[] m_arrIDFld;
        internal readonly string m_sNameFld;
        internal readonly Dictionary<short, string> m_dicOrder = new Dictionary<short, string>();

        protected GroupWithOrder(string sTable, string sView, string sIDFlds, string sNameFld)
        {
            m_sTable = sTable;
            m_sView = sView;
            m_arrIDFld = sIDFlds.Split(',');
            m_sNameFld = sNameFld;
        }

        /// <summary>The ";"-joined ids in the order iOrder, "" when that order has not been built since the last change.</summary>
        public string GetOrder(short iOrder)
        {
            string s;
            return m_dicOrder.TryGetValue(iOrder, out s) ? s : "";
        }

        internal abstract ProjRecord FindRecord(string sID, string sID2);

        internal abstract void ClearRecords();

        internal abstract IEnumerable<ProjRecord> AllRecords();

        internal abstract void FieldChanged(string sField);
    }

    /// <summary>
    /// The cache of one table: records by id (the id column's value as text; "a_b" for two id columns).
    /// </summary>
    public class RecordGroup<T> : GroupWithOrder where T : ProjRecord, new()
    {
        internal readonly Dictionary<string, T> m_dic = new Dictionary<string, T>();
        internal readonly List<string> m_lstCols = new List<string>();
        private Dictionary<string, T> m_dicByName;

        internal RecordGroup(string sTable, string sView, string sIDFlds, string sNameFld)
            : base(sTable, sView, sIDFlds, sNameFld)
        {
        }

        #region Loading
        internal static string KeyText(object xValue)
        {
            xValue = ProjRecord.Normalize(xValue);
            if (xValue is double || xValue is float)
            {
                double d = Convert.ToDouble(xValue, CultureInfo.InvariantCulture);
                if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return ((long)d).ToString(CultureInfo.InvariantCulture);
            }
            return FieldValue.ToText(xValue);
        }

        internal string KeyOfRow(DataRow dr)
        {
            return string.Join("_", m_arrIDFld.Select(f => KeyText(dr[f])));
        }

        /// <summary>
        /// Takes every row of dt into the cache (new records are added, the columns of dt replace those
        /// of cached records); with bPrune the cache keeps only the records of dt.
        /// </summary>
        internal void Merge(DataTable dt, bool bPrune)
        {
            Merge(dt, bPrune, false);
        }

        private void Merge(DataTable dt, bool bPrune, bool bResetFields)
        {
            if (dt == null) return;
            foreach (string sFld in m_arrIDFld)
                if (!dt.Columns.Contains(sFld))
                    throw new Exception("Column " + sFld + " is missing from the rows given for table " + m_sTable + ".");
            foreach (DataColumn dc in dt.Columns)
                if (!m_lstCols.Contains(dc.ColumnName, StringComparer.OrdinalIgnoreCase)) m_lstCols.Add(dc.ColumnName);

            bool bListChanged = false;
            bool bHasName = m_sNameFld.Length > 0 && dt.Columns.Contains(m_sNameFld);
            HashSet<string> setSeen = new HashSet<string>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr.RowState == DataRowState.Deleted) continue;
                string sKey = KeyOfRow(dr);
                setSeen.Add(sKey);
                T x;
                if (!m_dic.TryGetValue(sKey, out x))
                {
                    x = new T();
                    x.m_sKey = sKey;
                    m_dic.Add(sKey, x);
                    bListChanged = true;
                }
                else if (bHasName && !string.Equals(x.StrVal(m_sNameFld), FieldValue.ToText(dr[m_sNameFld]), StringComparison.Ordinal))
                {
                    bListChanged = true;
                }
                if (bResetFields) x.m_dicFld.Clear();
                x.LoadRow(dr);
            }
            if (bPrune)
            {
                foreach (string sKey in m_dic.Keys.Where(k => !setSeen.Contains(k)).ToList())
                {
                    m_dic.Remove(sKey);
                    bListChanged = true;
                }
            }
            Changed(bListChanged);
        }

        /// <summary>Takes the rows of dt, the whole list when the changed flags announce added or deleted records; returns the error text of xMethod.</summary>
        internal string MergeChanged(DataTable dt, bool[] arrChanged, MethodBase xMethod)
        {
            string sErr = "";
            try
            {
                Merge(dt, IsFullList(arrChanged));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, xMethod);
        }

        /// <summary>Refills the whole cache from the text table sText; returns the error text of xMethod.</summary>
        internal string ReplaceFromText(string sText, MethodBase xMethod)
        {
            string sErr = "";
            try
            {
                sErr = Replace(TextToTable(sText));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, xMethod);
        }

        /// <summary>Refills the whole cache from dt (enumerated in name order with bInNameOrder); returns the error text, "" on success.</summary>
        internal string Replace(DataTable dt, bool bInNameOrder = false)
        {
            string sErr = "";
            try
            {
                if (dt == null)
                    ClearRecords();
                else
                    Merge(dt, true, true);
                if (bInNameOrder) SortStorage(m_sNameFld);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>True when the changed flags announce added or deleted records (flags 0 and 1), so the rows are the whole list.</summary>
        internal static bool IsFullList(bool[] arrChanged)
        {
            return arrChanged == null || arrChanged.Length < 2 || arrChanged[0] || arrChanged[1];
        }

        /// <summary>Reorders the dictionary so that enumerating it follows the field sFld.</summary>
        internal void SortStorage(string sFld)
        {
            List<T> lst = m_dic.Values.ToList();
            lst.Sort((a, b) => CompareBy(a, b, sFld));
            m_dic.Clear();
            foreach (T x in lst) m_dic.Add(x.m_sKey, x);
        }

        /// <summary>
        /// Text of a table: lines separated by CR LF, values by tab; the first line holds the column
        /// names when it names the id column, otherwise the columns are the id and the name column.
        /// </summary>
        internal DataTable TextToTable(string sText)
        {
            DataTable dt = new DataTable(m_sTable);
            string[] arrLine = (sText ?? "").Replace("\r\n", "\n").Split('\n').Where(s => s.Trim().Length > 0).ToArray();
            int iFirst = 0;
            string[] arrCol = new string[] { m_arrIDFld[0], m_sNameFld };
            if (arrLine.Length > 0)
            {
                string[] arrHead = arrLine[0].Split('\t').Select(s => s.Trim()).ToArray();
                if (arrHead.Contains(m_arrIDFld[0], StringComparer.OrdinalIgnoreCase))
                {
                    arrCol = arrHead;
                    iFirst = 1;
                }
            }
            foreach (string sCol in arrCol) dt.Columns.Add(sCol, typeof(string));
            for (int i = iFirst; i < arrLine.Length; i++)
            {
                string[] arrVal = arrLine[i].Split('\t');
                DataRow dr = dt.NewRow();
                for (int j = 0; j < arrCol.Length; j++) dr[j] = j < arrVal.Length ? arrVal[j] : "";
                dt.Rows.Add(dr);
            }
            return dt;
        }
        #endregion

        #region Changes
        /// <summary>Called after every change of the cache; bListChanged: records added, removed or renamed.</summary>
        internal virtual void Changed(bool bListChanged)
        {
            m_dicOrder.Clear();
            m_dicByName = null;
        }

        internal override void FieldChanged(string sField)
        {
            Changed(m_sNameFld.Length > 0 && sField.Equals(m_sNameFld, StringComparison.OrdinalIgnoreCase));
        }

        internal override IEnumerable<ProjRecord> AllRecords()
        {
            return m_dic.Values;
        }

        internal override void ClearRecords()
        {
            bool bHad = m_dic.Count > 0;
            m_dic.Clear();
            Changed(bHad);
        }

        /// <summary>Sets fields of a record from text values, adding the record when it is not cached.</summary>
        internal void EditFields(string sID, string[] arrField, string[] arrValue)
        {
            T x;
            if (!m_dic.TryGetValue(sID, out x))
            {
                x = new T();
                x.m_sKey = sID;
                x.SetVal(m_arrIDFld[0], sID);
                m_dic.Add(sID, x);
                Changed(true);
            }
            bool bName = false;
            for (int i = 0; i < arrField.Length; i++)
            {
                x.SetVal(arrField[i], arrValue[i]);
                if (arrField[i].Equals(m_sNameFld, StringComparison.OrdinalIgnoreCase)) bName = true;
            }
            Changed(bName);
        }

        /// <summary>Renames the record sID; an error when it is not cached.</summary>
        internal string RenameRecord(string sID, string sNewName)
        {
            T x;
            if (!m_dic.TryGetValue(sID ?? "", out x))
                return m_sTable + " record " + sID + " is not in the cache.";
            x.SetVal(m_sNameFld, sNewName);
            Changed(true);
            return "";
        }
        #endregion

        #region Lookups
        internal virtual string NameKey(T x)
        {
            return x.StrVal(m_sNameFld).ToUpperInvariant();
        }

        /// <summary>The records by upper-cased name (first record of a name wins).</summary>
        internal Dictionary<string, T> ByName
        {
            get
            {
                if (m_dicByName == null)
                {
                    Dictionary<string, T> dic = new Dictionary<string, T>();
                    foreach (T x in m_dic.Values)
                    {
                        string s = NameKey(x);
                        if (!dic.ContainsKey(s)) dic.Add(s, x);
                    }
                    m_dicByName = dic;
                }
                return m_dicByName;
            }
        }

        internal T RecordByName(string sName)
        {
            T x;
            return ByName.TryGetValue((sName ?? "").ToUpperInvariant(), out x) ? x : null;
        }

        internal string KeyByName(string sName)
        {
            T x = RecordByName(sName);
            return x == null ? "" : x.m_sKey;
        }

        internal string NameOf(string sID)
        {
            T x;
            return m_dic.TryGetValue(sID ?? "", out x) ? x.StrVal(m_sNameFld) : "";
        }

        internal override ProjRecord FindRecord(string sID, string sID2)
        {
            T x;
            sID = sID ?? "";
            sID2 = sID2 ?? "";
            if (m_dic.TryGetValue(sID, out x)) return x;
            if (sID2.Length > 0 && m_dic.TryGetValue(sID + "_" + sID2, out x)) return x;
            string sFld, sFld2;
            if (SchemaUtils.GetIDFldName(m_sTable.ToUpper(), sID, sID2, out sFld, out sFld2).Length > 0 || string.IsNullOrEmpty(sFld)) return null;
            return m_dic.Values.FirstOrDefault(r => SameText(r.Val(sFld), sID) && (string.IsNullOrEmpty(sFld2) || SameText(r.Val(sFld2), sID2)));
        }

        private static bool SameText(object xValue, string s)
        {
            return string.Equals(KeyText(xValue), s, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Orders
        /// <summary>The field an order index sorts by: the cached column whose order index in the view is iOrder, else the id.</summary>
        internal string OrderField(short iOrder)
        {
            List<string> lst = new List<string>(m_arrIDFld);
            if (m_sNameFld.Length > 0) lst.Add(m_sNameFld);
            lst.AddRange(m_lstCols);
            foreach (string sFld in lst)
            {
                try
                {
                    if (AOLSystemHelper.GetOrderIndex(m_sView, sFld) == iOrder) return sFld;
                }
                catch (Exception)
                {
                }
            }
            return m_arrIDFld[0];
        }

        internal static int CompareBy(T a, T b, string sFld)
        {
            object xa = a.Val(sFld), xb = b.Val(sFld);
            double da, db;
            int i;
            if (FieldValue.ToDouble(xa, out da) && FieldValue.ToDouble(xb, out db))
                i = da.CompareTo(db);
            else
                i = string.Compare(FieldValue.ToText(xa), FieldValue.ToText(xb), StringComparison.InvariantCultureIgnoreCase);
            if (i != 0) return i;
            long la, lb;
            if (long.TryParse(a.m_sKey, out la) && long.TryParse(b.m_sKey, out lb)) return la.CompareTo(lb);
            return string.CompareOrdinal(a.m_sKey, b.m_sKey);
        }

        /// <summary>Builds and keeps the id list of the order iOrder.</summary>
        internal string BuildOrder(short iOrder)
        {
            return BuildOrder(iOrder, OrderField(iOrder));
        }

        internal string BuildOrder(short iOrder, string sFld)
        {
            List<T> lst = m_dic.Values.ToList();
            lst.Sort((a, b) => CompareBy(a, b, sFld));
            string s = string.Join(";", lst.Select(x => x.m_sKey));
            m_dicOrder[iOrder] = s;
            return s;
        }

        /// <summary>Builds the name order and keeps it under the view's order index of the name field.</summary>
        internal string BuildNameOrder()
        {
            short iOrder;
            try
            {
                iOrder = AOLSystemHelper.GetOrderIndex(m_sView, m_sNameFld);
            }
            catch (Exception)
            {
                iOrder = short.MinValue;
            }
            return BuildOrder(iOrder, m_sNameFld);
        }

        /// <summary>The ids of the order iOrder (built when missing) whose record passes fMatch and whose name matches the filter.</summary>
        internal string OrderFiltered(short iOrder, Func<T, bool> fMatch, string sFilter, out string sIDs)
        {
            sIDs = "";
            string sOrder = GetOrder(iOrder);
            if (sOrder.Length == 0) sOrder = BuildOrder(iOrder);
            if (sOrder.Length == 0) return "";
            string sPat;
            string sErr = StringUtils.FilterToPattern(string.IsNullOrEmpty(sFilter) ? "*" : sFilter, out sPat);
            if (sErr.Length > 0) return sErr;
            Regex xRegex = new Regex(sPat, RegexOptions.IgnoreCase);
            List<string> lst = new List<string>();
            foreach (string sKey in sOrder.Split(';'))
            {
                T x;
                if (!m_dic.TryGetValue(sKey, out x)) continue;
                if (fMatch(x) && xRegex.IsMatch(x.StrVal(m_sNameFld))) lst.Add(sKey);
            }
            sIDs = string.Join(";", lst);
            return "";
        }
        #endregion

        #region Tag links
        private static readonly Regex s_xTIDRef = new Regex(@"\[(\d+)\]");

        /// <summary>"[TID]" for every tag id > 0 held in the fields arrFld of the records, and for each "[TID]" in the text fields arrTextFld.</summary>
        internal string TagLinks(string[] arrFld, string[] arrTextFld)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (T x in m_dic.Values)
            {
                foreach (string sFld in arrFld)
                {
                    int iTID = x.IntVal(sFld);
                    if (iTID > 0) sb.Append("[").Append(iTID.ToString(CultureInfo.InvariantCulture)).Append("]");
                }
                foreach (string sFld in arrTextFld)
                    foreach (Match m in s_xTIDRef.Matches(x.StrVal(sFld)))
                        sb.Append(m.Value);
            }
            return sb.ToString();
        }
        #endregion
    }
    #endregion
}
