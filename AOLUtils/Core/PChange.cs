using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// A pending (not yet committed) change of one field of one record. Its key is
    /// StringUtils.GetKey(TableName, FieldName) + "_" + ID (nothing for the id-less Setup row, e.g.
    /// "SETUP_MISCELLANEOUS"), plus "_" + ID2 when the record has a second id, e.g. "TAGS_AVERAGETAG_15";
    /// keys compare case-blind.
    /// </summary>
    public class PChange : IComparable<PChange>
    {
        /// <summary>Tables committed first, in this order; every other table follows.</summary>
        private static readonly string[] m_arrCommitOrder = new string[]
        {
            "UNITSTYPES", "UNITS", "SECTIONS", "TAGS", "MODELS", "VARIABLES", "SIGTIDS", "SIGTIDMIDS"
        };

        private readonly long m_iSeq;

        public PChange(string sTableName, string sFieldName, string sID, string sID2, string sIDFldName, string sIDFldName2, object xOldVal, object xNewVal, long iSeq)
        {
            TableName = sTableName ?? "";
            FieldName = sFieldName ?? "";
            ID = sID ?? "";
            ID2 = sID2 ?? "";
            IDFldName = sIDFldName ?? "";
            IDFldName2 = sIDFldName2 ?? "";
            OldVal = xOldVal;
            NewVal = xNewVal;
            m_iSeq = iSeq;
        }

        public string TableName { get; private set; }
        public string FieldName { get; private set; }
        public string ID { get; private set; }
        public string ID2 { get; private set; }
        /// <summary>The id column(s) of the table (SchemaUtils.GetIDFldName).</summary>
        public string IDFldName { get; private set; }
        public string IDFldName2 { get; private set; }
        /// <summary>The value before the first pending change.</summary>
        public object OldVal { get; private set; }
        /// <summary>The value to commit (a plain value or an AOLFieldValue).</summary>
        public object NewVal { get; set; }

        public string GetKey()
        {
            return MakeKey(TableName, FieldName, ID, ID2);
        }

        internal static string MakeKey(string sTableName, string sFieldName, string sID, string sID2)
        {
            string sKey = StringUtils.GetKey(sTableName, sFieldName);
            if (!string.IsNullOrEmpty(sID)) sKey += "_" + sID;
            if (!string.IsNullOrEmpty(sID2)) sKey += "_" + sID2;
            return sKey;
        }

        /// <summary>Commit order: tables by m_arrCommitOrder, then the order the changes were made in.</summary>
        public int CompareTo(PChange other)
        {
            if (other == null) return 1;
            int iRank = TableRank(TableName).CompareTo(TableRank(other.TableName));
            if (iRank != 0) return iRank;
            return m_iSeq.CompareTo(other.m_iSeq);
        }

        private static int TableRank(string sTableName)
        {
            int i = Array.IndexOf(m_arrCommitOrder, (sTableName ?? "").ToUpper());
            return i >= 0 ? i : m_arrCommitOrder.Length;
        }
    }

    /// <summary>The pending changes of a project, by key (PChange.GetKey), waiting to be committed.</summary>
    public class PChangeGroup
    {
        private long m_iNextSeq;

        public Dictionary<string, PChange> dicPChange { get; } = new Dictionary<string, PChange>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Records that field sFieldName of record (sID, sID2) of table sTableName is to become xNewVal.
        /// A field already pending keeps its first old value and takes the new value.
        /// </summary>
        public string AddChange(string sTableName, string sFieldName, string sID, string sID2, object xOldVal, object xNewVal)
        {
            string sErr = "";
            string sIDFldName, sIDFldName2;
            PChange xChange;
            try
            {
                sErr = SchemaUtils.GetIDFldName((sTableName ?? "").ToUpper(), sID, sID2, out sIDFldName, out sIDFldName2);
                if (sErr.Length > 0) goto Done;

                string sKey = PChange.MakeKey(sTableName, sFieldName, sID, sID2);
                if (dicPChange.TryGetValue(sKey, out xChange))
                {
                    xChange.NewVal = xNewVal;
                }
                else
                {
                    dicPChange[sKey] = new PChange(sTableName, sFieldName, sID, sID2, sIDFldName, sIDFldName2, xOldVal, xNewVal, m_iNextSeq++);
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

        /// <summary>The pending value of the field (an AOLFieldValue gives its value); DBNull.Value when none is pending.</summary>
        public object GetVal(string sTableName, string sFieldName, string sID, string sID2)
        {
            return GetValByKey(PChange.MakeKey(sTableName, sFieldName, sID, sID2));
        }

        /// <summary>The pending value under sKey (e.g. "Tags_AverageTag_15"); DBNull.Value when none is pending.</summary>
        public object GetValByKey(string sKey)
        {
            PChange xChange;
            if (sKey == null || !dicPChange.TryGetValue(sKey, out xChange)) return DBNull.Value;
            AOLFieldValue xFieldValue = xChange.NewVal as AOLFieldValue;
            return xFieldValue != null ? xFieldValue.TheValue : xChange.NewVal;
        }
    }
}
