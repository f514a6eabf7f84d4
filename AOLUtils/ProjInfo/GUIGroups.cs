/*
 * Keeps client-side caches of the end-user GUI and script tables, one class per table, each fixing
 * the table name and its id column(s) in RecordGroup. Every public setter passes its DataTable and
 * its own MethodBase to SetRows. SetRows refills the whole cache through Replace, which prunes
 * records absent from the rows and resets the fields of the ones kept. A non-empty return is error
 * text naming the routine; "" means success. Only ButtonDisplayGroup exposes its records, through
 * dicButtonDisplay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>A cached row of an end-user GUI or script table.</summary>
    public class GUIRecord : ProjRecord
    {
    }

    /// <summary>A cached row of ButtonDisplay.</summary>
    public class ButtonDisplay : ProjRecord
    {
    }

    /// <summary>The cache of one end-user GUI or script table, refilled whole from its rows.</summary>
    public class GUIGroup<T> : RecordGroup<T> where T : ProjRecord, new()
    {
        /// <summary>
        /// The view equals the table name and the name field is "". So renames never count as list
        /// changes, and ByName files every record under the same empty key. sIDFlds is split on
        /// commas, so a list such as "TID,FID" gives a two-part key.
        /// </summary>
        internal GUIGroup(string sTable, string sIDFlds) : base(sTable, sTable, sIDFlds, "")
        {
        }

        /// <summary>
        /// A null dt clears the cache. Rows marked Deleted are skipped. A missing id column throws
        /// before any record is touched, so the cache stays as it was and the message comes back as
        /// text.
        /// </summary>
        internal string SetRows(DataTable dt, MethodBase xMethod)
        {
            // Replace already appends its own "Routine=" line to an error, so a failure carries
            // two such lines: first Replace's, then the public setter's.
            return ProjRecord.Routine(Replace(dt), xMethod);
        }
    }

    public class ButtonCondDispGroup : GUIGroup<GUIRecord>
    {
        public ButtonCondDispGroup() : base("ButtonCondDisp", "CondID") { }
        public string SetButtonCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class ButtonDisplayGroup : GUIGroup<ButtonDisplay>
    {
        /// <summary>
        /// Typed as ButtonDisplay rather than GUIRecord, so dicButtonDisplay hands out
        /// ButtonDisplay records keyed by ButtonID text.
        /// </summary>
        public ButtonDisplayGroup() : base("ButtonDisplay", "ButtonID") { }
        /// <summary>The buttons by ButtonID text.</summary>
        public Dictionary<string, ButtonDisplay> dicButtonDisplay { get { return m_dic; } }
        public string SetButtonDisplay(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class ButtonModelGroup : GUIGroup<GUIRecord>
    {
        public ButtonModelGroup() : base("ButtonModel", "ID") { }
        public string SetButtonModel(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class GridColumnGroup : GUIGroup<GUIRecord>
    {
        public GridColumnGroup() : base("GridColumn", "ColID") { }
        public string SetGridColumn(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class GridCondDispGroup : GUIGroup<GUIRecord>
    {
        public GridCondDispGroup() : base("GridCondDisp", "CondID") { }
        public string SetGridCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class GridDisplayGroup : GUIGroup<GUIRecord>
    {
        public GridDisplayGroup() : base("GridDisplay", "GridID") { }
        public string SetGridDisplay(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class GridRowGroup : GUIGroup<GUIRecord>
    {
        public GridRowGroup() : base("GridRow", "RowID") { }
        public string SetGridRow(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class ImageCondDispGroup : GUIGroup<GUIRecord>
    {
        public ImageCondDispGroup() : base("ImageCondDisp", "CondID") { }
        public string SetImageCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class ImageDisplayGroup : GUIGroup<GUIRecord>
    {
        public ImageDisplayGroup() : base("ImageDisplay", "ImageID") { }
        public string SetImageDisplay(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class LabelCondDispGroup : GUIGroup<GUIRecord>
    {
        public LabelCondDispGroup() : base("LabelCondDisp", "CondID") { }
        public string SetLabelCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class LabelDisplayGroup : GUIGroup<GUIRecord>
    {
        public LabelDisplayGroup() : base("LabelDisplay", "LabelID") { }
        public string SetLabelDisplay(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    /// <summary>TagDisplay rows by "TID_FID".</summary>
    public class TagDisplayGroup : GUIGroup<GUIRecord>
    {
        /// <summary>
        /// Keys join both values with "_". For example, TID 12 and FID 3 give "12_3", since KeyText
        /// writes a whole 12.0 as "12". FindRecord("12", "3") tries "12" and then "12_3".
        /// </summary>
        public TagDisplayGroup() : base("TagDisplay", "TID,FID") { }
        public string SetTagDisplay(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class TagLabelCondDispGroup : GUIGroup<GUIRecord>
    {
        public TagLabelCondDispGroup() : base("TagLabelCondDisp", "CondID") { }
        public string SetTagLabelCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class TagUnitsCondDispGroup : GUIGroup<GUIRecord>
    {
        public TagUnitsCondDispGroup() : base("TagUnitsCondDisp", "CondID") { }
        public string SetTagUnitsCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class TagValueCondDispGroup : GUIGroup<GUIRecord>
    {
        public TagValueCondDispGroup() : base("TagValueCondDisp", "CondID") { }
        public string SetTagValueCondDisp(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class CaseScriptsGroup : GUIGroup<GUIRecord>
    {
        /// <summary>
        /// AutoID-keyed like the other script tables; each setter replaces the whole table, not
        /// only the rows given.
        /// </summary>
        public CaseScriptsGroup() : base("CaseScripts", "AutoID") { }
        public string SetCaseScripts(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class JournalsGroup : GUIGroup<GUIRecord>
    {
        public JournalsGroup() : base("Journals", "AutoID") { }
        public string SetJournals(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class ReadSupScriptsGroup : GUIGroup<GUIRecord>
    {
        public ReadSupScriptsGroup() : base("ReadSupScripts", "AutoID") { }
        public string SetReadSupScripts(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }

    public class XfilesGroup : GUIGroup<GUIRecord>
    {
        public XfilesGroup() : base("Xfiles", "AutoID") { }
        public string SetXfiles(DataTable dt) { return SetRows(dt, MethodBase.GetCurrentMethod()); }
    }
}
