/*
 * Caches units and units types in two record groups, keyed by UID and by ID, and keeps the
 * ";"-joined UID lists the server sent for each units type and sort order. SetUnits,
 * SetCustomUnits and LoadBuiltIn replace the record groups and then empty the order lists, so no
 * kept order outlives the records it was sent with. Name lookups pick a name column by application
 * type or model type, and fall back to the Name column where that column is empty or nothing
 * matches. Public methods catch exceptions and return error text through ProjRecord.Routine, with
 * "" meaning success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>A cached row of Units or of UnitsTypes.</summary>
    public class UnitsRecord : ProjRecord
    {
    }

    /// <summary>
    /// The cached units (table Units, by UID) and units types (table UnitsTypes, by ID), and the unit
    /// id lists per type and sort order that the server sent.
    /// </summary>
    public class UnitsGroup
    {
        /// <summary>
        /// Units rows keyed by UID text; UnitsOfType and FindUnits scan its values, and
        /// UnknownUnits reads type names from m_xTypes.
        /// </summary>
        internal readonly RecordGroup<UnitsRecord> m_xUnits = new RecordGroup<UnitsRecord>("Units", "Units", "UID", "Name");
        internal readonly RecordGroup<UnitsRecord> m_xTypes = new RecordGroup<UnitsRecord>("UnitsTypes", "UnitsTypes", "ID", "Name");
        /// <summary>
        /// Key is OrderKey(type id, order), e.g. "3|2"; value is the ";"-joined UIDs. Only
        /// SetUnitsOrder adds entries, and every load or ClearCache empties it.
        /// </summary>
        private readonly Dictionary<string, string> m_dicUnitsOrder = new Dictionary<string, string>();

        #region Loading
        public void ClearCache()
        {
            // All three stores are emptied, so lookups find nothing until one of the loading
            // methods runs again.
            m_xUnits.ClearRecords();
            m_xTypes.ClearRecords();
            m_dicUnitsOrder.Clear();
        }

        /// <summary>Refills the units from dtUnits and the units types from dtUnitTypes (a null table leaves its part as it is).</summary>
        public string SetUnits(DataTable dtUnits, DataTable dtUnitTypes)
        {
            string sErr = "";
            try
            {
                // A null table skips its group, but a non-null one replaces the whole group rather
                // than adding to it.
                if (dtUnits != null) m_xUnits.Replace(dtUnits);
                if (dtUnitTypes != null) m_xTypes.Replace(dtUnitTypes);
                // The order lists are cleared even when both tables are null and nothing was
                // replaced.
                m_dicUnitsOrder.Clear();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refills the units from the rows of Units in dt.</summary>
        public string SetCustomUnits(DataTable dt)
        {
            string sErr = "";
            try
            {
                // Here the text Replace returns becomes the result. The order lists are cleared
                // even when dt is null or Replace reported an error.
                if (dt != null) sErr = m_xUnits.Replace(dt);
                m_dicUnitsOrder.Clear();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Keeps the UIDs of type sUTID in the order iOrder: the first column of dt, row by row.</summary>
        public string SetUnitsOrder(string sUTID, short iOrder, DataTable dt)
        {
            string sErr = "";
            try
            {
                List<string> lst = new List<string>();
                // Only the first column is read. A null or columnless table stores "", which
                // GetUnitsOrder cannot tell apart from a type and order that were never kept.
                if (dt != null && dt.Columns.Count > 0)
                    foreach (DataRow dr in dt.Rows) lst.Add(RecordGroup<UnitsRecord>.KeyText(dr[0]));
                // A second call for the same type and order overwrites the earlier list.
                m_dicUnitsOrder[OrderKey(sUTID, iOrder)] = string.Join(";", lst);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The ";"-joined UIDs of type sUTID in the order iOrder, "" when not kept.</summary>
        public string GetUnitsOrder(string sUTID, short iOrder)
        {
            string s;
            // A missing key gives "" rather than an error.
            return m_dicUnitsOrder.TryGetValue(OrderKey(sUTID, iOrder), out s) ? s : "";
        }

        private static string OrderKey(string sUTID, short iOrder)
        {
            // A null id counts as "" and spaces are trimmed, so OrderKey(" 3 ", 2) and
            // OrderKey("3", 2) both give "3|2".
            return (sUTID ?? "").Trim() + "|" + iOrder.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each entry reads type id | type name | units name | Factor | Offset | base flag, where
        /// "1" marks the base units. For example, 212 F gives 212 * 0.5555555555555556 -
        /// 17.77777777777778 = 100 in C, and 14.696 psia gives about 101.33 kPa.
        /// </summary>
        private static readonly string[] s_arrBuiltIn = {
            "1|Temperature|C|1|0|1", "1|Temperature|F|0.5555555555555556|-17.77777777777778|0", "1|Temperature|K|1|-273.15|0", "1|Temperature|R|0.5555555555555556|-273.15|0",
            "2|Pressure|kPa|1|0|1", "2|Pressure|bar|100|0|0", "2|Pressure|MPa|1000|0|0", "2|Pressure|psia|6.894757293168361|0|0", "2|Pressure|atm|101.325|0|0",
            "3|Mass Flow|kg/h|1|0|1", "3|Mass Flow|kg/s|3600|0|0", "3|Mass Flow|tonne/h|1000|0|0", "3|Mass Flow|lb/hr|0.45359237|0|0",
            "4|Volume Flow|m3/h|1|0|1", "4|Volume Flow|L/min|0.06|0|0", "4|Volume Flow|barrel/day|0.006624471|0|0", "4|Volume Flow|ft3/h|0.028316846592|0|0",
            "5|Power|kW|1|0|1", "5|Power|W|0.001|0|0", "5|Power|MW|1000|0|0", "5|Power|Btu/hr|0.00029307107|0|0",
            "6|Length|m|1|0|1", "6|Length|mm|0.001|0|0", "6|Length|ft|0.3048|0|0", "6|Length|in|0.0254|0|0",
            "7|Fraction|fraction|1|0|1", "7|Fraction|%|0.01|0|0",
            "8|Time|s|1|0|1", "8|Time|min|60|0|0", "8|Time|h|3600|0|0" };

        /// <summary>Fills the cache with the built-in units (value in base units = value * Factor + Offset).</summary>
        internal void LoadBuiltIn()
        {
            // The types table is built from the type id and name alone; Removable is always false.
            DataTable dtTypes = new DataTable("UnitsTypes");
            foreach (string s in new[] { "ID", "UnitsType", "Name", "NameInHYSYS" }) dtTypes.Columns.Add(s, typeof(string));
            dtTypes.Columns.Add("Removable", typeof(bool));
            DataTable dtUnits = new DataTable("Units");
            foreach (string s in new[] { "UID", "Name", "NameInHYSYS", "NameInACM" }) dtUnits.Columns.Add(s, typeof(string));
            dtUnits.Columns.Add("TypeID", typeof(int));
            dtUnits.Columns.Add("Factor", typeof(double));
            dtUnits.Columns.Add("Offset", typeof(double));
            dtUnits.Columns.Add("IsBaseUnits", typeof(bool));
            dtUnits.Columns.Add("Removable", typeof(bool));
            dtUnits.Columns.Add("UsedInAPlus", typeof(bool));
            int iUID = 0;
            foreach (string sRow in s_arrBuiltIn)
            {
                string[] a = sRow.Split('|');
                // A type row is added the first time its id appears. Select searches the whole
                // table, so rows of one type need not be next to each other. The type name fills
                // UnitsType, Name and NameInHYSYS alike.
                if (dtTypes.Select("ID = '" + a[0] + "'").Length == 0) dtTypes.Rows.Add(a[0], a[1], a[1], a[1], false);
                // UIDs count up from 1 in array order: C is "1", F is "2" and kPa is "5". Moving
                // an entry in s_arrBuiltIn therefore changes the UIDs of the entries after it.
                iUID++;
                // The units name fills all three name columns. Removable is false, UsedInAPlus is
                // true, and IsBaseUnits is true only when the last part is "1".
                dtUnits.Rows.Add(iUID.ToString(CultureInfo.InvariantCulture), a[2], a[2], a[2], int.Parse(a[0], CultureInfo.InvariantCulture),
                    double.Parse(a[3], CultureInfo.InvariantCulture), double.Parse(a[4], CultureInfo.InvariantCulture), a[5] == "1", false, true);
            }
            // The types are replaced before the units, and then the order lists are cleared as in
            // the other loaders.
            m_xTypes.Replace(dtTypes);
            m_xUnits.Replace(dtUnits);
            m_dicUnitsOrder.Clear();
        }
        #endregion

        #region Naming by application and model type
        /// <summary>The Units/UnitsTypes column that holds the names an application type uses.</summary>
        private static string NameFieldOfApp(AOLAppTypeEnum iAppType)
        {
            // Only HYSYS has its own column; every other application type uses Name.
            return iAppType == AOLAppTypeEnum.HYSYS ? "NameInHYSYS" : "Name";
        }

        /// <summary>The name column a model type uses; sUsedFlag = the flag a units (type) needs for it ("" = none).</summary>
        private static string NameFieldOfModel(ModelTypeEnum iModelType, out string sUsedFlag)
        {
            // The choice rests on the upper-cased enum name: one containing "HYSYS" gets
            // NameInHYSYS; otherwise one containing "ACM" gets NameInACM; otherwise one containing
            // "PLUS" gets Name with the UsedInAPlus flag; anything else gets Name with no flag.
            string s = iModelType.ToString().ToUpperInvariant();
            sUsedFlag = "";
            if (s.Contains("HYSYS")) return "NameInHYSYS";
            if (s.Contains("ACM")) return "NameInACM";
            if (s.Contains("PLUS")) sUsedFlag = "UsedInAPlus";
            return "Name";
        }

        private IEnumerable<UnitsRecord> UnitsOfType(int iTypeID)
        {
            // This is a linear scan over every cached unit, run again on each call.
            return m_xUnits.m_dic.Values.Where(x => x.IntVal("TypeID") == iTypeID);
        }

        private static bool Named(UnitsRecord x, string sField, string sName)
        {
            // An empty value in sField falls back to Name. The match ignores case and surrounding
            // spaces, and a null sName counts as "".
            string s = x.StrVal(sField);
            if (s.Length == 0) s = x.StrVal("Name");
            return string.Equals(s.Trim(), (sName ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The units of type iTypeID named sName in the name column sField (or in Name).</summary>
        private UnitsRecord FindUnits(int iTypeID, string sField, string sName)
        {
            List<UnitsRecord> lst = UnitsOfType(iTypeID).ToList();
            // The first pass matches on sField, falling back to Name for each record. The second
            // pass catches units whose sField holds a different non-empty name but whose Name
            // equals sName. Among duplicates, the first value the dictionary yields wins. The
            // result is null when neither pass matches.
            return lst.FirstOrDefault(x => Named(x, sField, sName)) ?? lst.FirstOrDefault(x => Named(x, "Name", sName));
        }

        private string TypeLists(Func<UnitsRecord, bool> fUse, string sNameFld, out int[] arrID, out string[] arrName)
        {
            // The selected types are sorted by sNameFld, ignoring case. Each display name falls
            // back to Name where sNameFld is empty. The method always returns "", so callers see
            // only errors that come from exceptions.
            List<UnitsRecord> lst = m_xTypes.m_dic.Values.Where(fUse).ToList();
            lst.Sort((a, b) => string.Compare(a.StrVal(sNameFld), b.StrVal(sNameFld), StringComparison.InvariantCultureIgnoreCase));
            arrID = lst.Select(x => x.IntVal("ID")).ToArray();
            arrName = lst.Select(x => x.StrVal(sNameFld).Length > 0 ? x.StrVal(sNameFld) : x.StrVal("Name")).ToArray();
            return "";
        }
        #endregion

        #region Type lists
        /// <summary>The units types the current application uses (HYSYS: those with a HYSYS name), by display name.</summary>
        public string GetUnitTypeListByAOLAppType(out int[] arrUTypeID, out string[] arrUTypeName)
        {
            string sErr = "";
            // The outputs are set to null first, so they stay null if an exception is thrown
            // before TypeLists assigns them.
            arrUTypeID = null;
            arrUTypeName = null;
            try
            {
                // For an application other than HYSYS the column is Name and every type is kept.
                // For HYSYS only types with a non-empty NameInHYSYS are kept. In both cases the
                // types are sorted and shown by Name.
                string sFld = NameFieldOfApp(AppContentBase.AOLApplicationType);
                sErr = TypeLists(x => sFld == "Name" || x.StrVal(sFld).Length > 0, "Name", out arrUTypeID, out arrUTypeName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string GetUnitTypeNameListByAOLAppType(out string[] arrUTypeName)
        {
            int[] arrID;
            // Only the names are passed on; the id array is dropped.
            return GetUnitTypeListByAOLAppType(out arrID, out arrUTypeName);
        }

        /// <summary>The units types that have a HYSYS name, by display name.</summary>
        public string GetUnitTypeListForHYSYSEOVar(out int[] arrUTypeID, out string[] arrUTypeName)
        {
            string sErr = "";
            arrUTypeID = null;
            arrUTypeName = null;
            try
            {
                // This ignores the current application type and keeps only the types that have a
                // HYSYS name.
                sErr = TypeLists(x => x.StrVal("NameInHYSYS").Length > 0, "Name", out arrUTypeID, out arrUTypeName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The units types a model type can use (named for it, or used in Aspen Plus), by display name.</summary>
        public string GetUnitTypeUTIDDisplayNameListsByModelType(ModelTypeEnum iModelType, out int[] arrUTypeID, out string[] arrUTypeName)
        {
            string sErr = "";
            arrUTypeID = null;
            arrUTypeName = null;
            try
            {
                string sFlag;
                string sFld = NameFieldOfModel(iModelType, out sFlag);
                // A type is kept when the model's column is Name or holds a value for that type,
                // and, for models that need a flag, when that flag is true. For a model type whose
                // name contains "PLUS", only types with UsedInAPlus set are kept.
                sErr = TypeLists(x => (sFld == "Name" || x.StrVal(sFld).Length > 0) && (sFlag.Length == 0 || x.Fld(sFlag).GetBoolValue()), "Name", out arrUTypeID, out arrUTypeName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Validation
        /// <summary>sUNameOut = the AlbeDex name of the units of type iUnitRow that the current application calls sUName.</summary>
        public string ValidateUnitsNameByAppType(UOMPurposeEnum iUOMPurpose, int iUnitRow, string sUName, out string sUNameOut)
        {
            string sErr = "";
            sUNameOut = "";
            try
            {
                // iUnitRow is used as the units type id. The result is the found unit's Name
                // column, whatever column matched.
                UnitsRecord x = FindUnits(iUnitRow, NameFieldOfApp(AppContentBase.AOLApplicationType), sUName);
                if (x == null) sErr = UnknownUnits(sUName, iUnitRow);
                else sUNameOut = x.StrVal("Name");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>sUNameOut = the AlbeDex name of the units of type iUnitRow that models of type iModelType call sUName.</summary>
        public string ValidateUnitsNameByModelType(ModelTypeEnum iModelType, int iUnitRow, string sUName, out string sUNameOut)
        {
            string sErr = "";
            sUNameOut = "";
            try
            {
                string sFlag;
                // The unit is matched in the model type's name column; as in the application
                // version, the output is its Name.
                UnitsRecord x = FindUnits(iUnitRow, NameFieldOfModel(iModelType, out sFlag), sUName);
                if (x == null) sErr = UnknownUnits(sUName, iUnitRow);
                else sUNameOut = x.StrVal("Name");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>sUTypeNameOut = the display name of the units type that application iAOLAppType calls sUTypeName.</summary>
        public string ValidateUnitTypeNameByAppType(AOLAppTypeEnum iAOLAppType, string sUTypeName, out string sUTypeNameOut)
        {
            string sErr = "";
            sUTypeNameOut = "";
            try
            {
                string sFld = NameFieldOfApp(iAOLAppType);
                // The first pass uses the application's column, falling back to Name where that is
                // empty. The second pass also accepts a match on Name or on UnitsType.
                UnitsRecord x = m_xTypes.m_dic.Values.FirstOrDefault(t => Named(t, sFld, sUTypeName))
                    ?? m_xTypes.m_dic.Values.FirstOrDefault(t => Named(t, "Name", sUTypeName) || Named(t, "UnitsType", sUTypeName));
                if (x == null) sErr = "Units type " + sUTypeName + " is not defined.";
                else sUTypeNameOut = x.StrVal("Name");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>sUID = the UID of the units of type iUnitRow that application iAOLAppType calls sName, "" when there is none.</summary>
        public string GetUIDByNameByAppType(UOMPurposeEnum iUOMPurpose, AOLAppTypeEnum iAOLAppType, int iUnitRow, string sName, out string sUID)
        {
            string sErr = "";
            sUID = "";
            try
            {
                UnitsRecord x = FindUnits(iUnitRow, NameFieldOfApp(iAOLAppType), sName);
                // m_sKey is the UID text. An unknown name leaves sUID as "" and returns no error,
                // unlike the Validate methods.
                if (x != null) sUID = x.m_sKey;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        private string UnknownUnits(string sUName, int iTypeID)
        {
            // This uses the type's name when it is cached and its id otherwise, e.g. "Units X is
            // not defined for units type Pressure." for built-in type 2.
            string sType = m_xTypes.NameOf(iTypeID.ToString(CultureInfo.InvariantCulture));
            return "Units " + sUName + " is not defined for units type " + (sType.Length > 0 ? sType : iTypeID.ToString(CultureInfo.InvariantCulture)) + ".";
        }
        #endregion
    }
}
