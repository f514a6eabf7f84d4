/*
 * Maps project table names to their key fields so that callers can name the field or fields that
 * pick one row. GetIDFldName trims the table name, looks it up case-blind, and returns the first
 * key field, plus the second only when a second id value is supplied and the table's key has two
 * fields, which in this map is only TAGDISPLAY. On an unknown table, or a second id for a
 * single-field table, both out names are "" and the error text ends with the routine name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Facts of the project schema that SQL is built from: the id (key) fields of the tables.</summary>
    public static class SchemaUtils
    {
        #region Members
        /// <summary>Upper-case table name → its key field(s), as in the project schema file.</summary>
        private static readonly Dictionary<string, string[]> m_dicIDFlds = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "TAGS", new[] { "TID" } },
            { "TEXTTAGS", new[] { "TID" } },
            { "VARIABLES", new[] { "VarID" } },
            { "MODELS", new[] { "MID" } },
            { "UNITS", new[] { "UID" } },
            { "UNITSTYPES", new[] { "ID" } },
            { "FORMS", new[] { "FID" } },
            { "SECTIONS", new[] { "ID" } },
            { "SIGTIDS", new[] { "SigName" } },
            { "SIGTIDMIDS", new[] { "AutoID" } },
            { "SETUP", new[] { "ID" } },
            { "CLEANUPSPECS", new[] { "ID" } },
            { "RUNSEQUENCES", new[] { "SeqID" } },
            { "RESULTSETS", new[] { "ResultSetID" } },
            { "RESULTSPLOTS", new[] { "ID" } },
            { "DCRUNS", new[] { "DCRunID" } },
            { "SNAPSHOTS", new[] { "SnapshotID" } },
            { "MODELRUNINPUTS", new[] { "ID" } },
            { "GRIDVIEWS", new[] { "ID" } },
            { "BADDATASLICES", new[] { "AutoID" } },
            { "BADDATASLICETAGS", new[] { "AutoID" } },
            { "PATTERNS", new[] { "AutoID" } },
            { "PATTERNTAGS", new[] { "AutoID" } },
            { "PATTERNMATCHS", new[] { "AutoID" } },
            { "TRAININGOBJECTS", new[] { "AutoID" } },
            { "TRAININGOBJTAGS", new[] { "AutoID" } },
            { "TRAINEDVARS", new[] { "AutoID" } },
            { "NNLAYERS", new[] { "AutoID" } },
            { "TRAININGRESULTS", new[] { "AutoID" } },
            { "CASESCRIPTS", new[] { "AutoID" } },
            { "READSUPSCRIPTS", new[] { "AutoID" } },
            { "JOURNALS", new[] { "AutoID" } },
            { "XFILES", new[] { "AutoID" } },
            { "BUTTONDISPLAY", new[] { "ButtonID" } },
            { "BUTTONCONDDISP", new[] { "CondID" } },
            { "BUTTONMODEL", new[] { "ID" } },
            { "GRIDDISPLAY", new[] { "GridID" } },
            { "GRIDCOLUMN", new[] { "ColID" } },
            { "GRIDROW", new[] { "RowID" } },
            { "GRIDCONDDISP", new[] { "CondID" } },
            { "IMAGEDISPLAY", new[] { "ImageID" } },
            { "IMAGECONDDISP", new[] { "CondID" } },
            { "LABELDISPLAY", new[] { "LabelID" } },
            { "LABELCONDDISP", new[] { "CondID" } },
            { "TAGDISPLAY", new[] { "TID", "FID" } },
            { "TAGLABELCONDDISP", new[] { "CondID" } },
            { "TAGUNITSCONDDISP", new[] { "CondID" } },
            { "TAGVALUECONDDISP", new[] { "CondID" } },
            { "CHANGELOGS", new[] { "ID" } },
            { "CLIGUIOPTIONS", new[] { "PCName" } },
            { "RECENTCOMPUTERNAMES", new[] { "ID" } },
        };
        #endregion

        /// <summary>
        /// The id fields that pick the row sID (and sID2) of sTableName: sIDFldName, and sIDFldName2
        /// when sID2 is given (only tables with a two-field key have one). Setup is a single-row
        /// table: with no sID both names are "" (the row needs no WHERE).
        /// </summary>
        public static string GetIDFldName(string sTableName, string sID, string sID2, out string sIDFldName, out string sIDFldName2)
        {
            string sErr = "";
            string[] arrFld;
            sIDFldName = "";
            sIDFldName2 = "";
            try
            {
                // Trimming lets " Tags " match TAGS; a null name becomes "" and fails the lookup
                // with the not-in-schema error.
                string sTable = (sTableName ?? "").Trim();
                // The map compares with OrdinalIgnoreCase, so "textTags" and "TEXTTAGS" find the
                // same entry.
                if (!m_dicIDFlds.TryGetValue(sTable, out arrFld))
                {
                    sErr = "The table " + sTableName + " is not in the project schema.";
                    goto Done;
                }
                // Only SETUP gets this exemption; any other table with an empty sID still gets its
                // key field, e.g. ("Models", "", "") gives "MID".
                if (sTable.Equals("SETUP", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(sID))
                    goto Done;
                // The value of sID is not checked here; it only matters whether it is empty, and
                // only for SETUP.
                sIDFldName = arrFld[0];
                // sID2 alone decides whether a second field is asked for: ("TagDisplay", "5", "3")
                // gives "TID" and "FID", while ("TagDisplay", "5", "") gives only "TID".
                if (!string.IsNullOrEmpty(sID2))
                {
                    // A second id for a single-field table is an error rather than being ignored,
                    // e.g. ("Tags", "5", "3") fails.
                    if (arrFld.Length < 2)
                    {
                        sErr = "The table " + sTableName + " has a single id field (" + arrFld[0] + "); a second id (" + sID2 + ") cannot be used.";
                        // Cleared so that on this error both out names are "", as on the
                        // unknown-table error.
                        sIDFldName = "";
                        goto Done;
                    }
                    sIDFldName2 = arrFld[1];
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Both error paths and the exception path meet here, so the routine line is added once and
        // only when there is error text.
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
