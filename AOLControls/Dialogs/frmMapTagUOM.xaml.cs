/*
 * Builds an editable two-column grid that maps each distinct DCS/IMS units text of the tags to a
 * "units type|units" pair from the project's Units and UnitsTypes tables, preloaded from the saved
 * mapping. Window_Loaded loads the GUI options, the distinct units texts and the units list, then
 * fills m_dtMap. It also sets aside, in m_lstOtherEntry, the saved entries for texts that no tag
 * uses now. btnOK_Click rebuilds the entry list from those set-aside entries plus every mapped
 * row, stores it with SetNameFilters and then saves with SaveFilters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Maps the distinct DCS/IMS units texts of the tags (WinAppContent.GetUniqueDcsImsUnits) to
    /// project units and keeps the mapping in this PC's client GUI options (UOM mapping list,
    /// entries "DCS units|units type|units", saved by WinAppContent.SaveFilters).
    /// </summary>
    public partial class frmMapTagUOM : Window
    {
        /// <summary>False once the mapping was saved.</summary>
        public bool m_OperationCanceled = true;

        /// <summary>
        /// The name-filter list under which the mapping entries are read and stored.
        /// </summary>
        private const string FilterType = "UOMMapping";
        /// <summary>
        /// Holds one row per distinct DCS units text; the Units column holds the chosen
        /// "type|units" or an empty value. It stays null if loading failed before it was created.
        /// </summary>
        private DataTable m_dtMap;
        /// <summary>
        /// Saved entries whose DCS text no current tag uses; they are written back unchanged on OK.
        /// </summary>
        private List<string> m_lstOtherEntry = new List<string>();

        public frmMapTagUOM()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            List<string> lstDcsUnits;
            DataTable dtUnits = null;
            try
            {
                // The options are loaded first because the mapping is kept in them and is read
                // below through GetNameFilters.
                sErr = AOLGUIUtils.theWinAppContent.GetGUIOptions();
                if (sErr.Length > 0) goto CleanUp;
                sErr = AOLGUIUtils.theWinAppContent.GetUniqueDcsImsUnits(out lstDcsUnits);
                if (sErr.Length > 0) goto CleanUp;
                sErr = AOLGUIUtils.theWinAppContent.TheConfigObj.GetCliRS(AOLGUIUtils.theWinAppContent.Pw,
                    "SELECT UnitsTypes.Name AS UnitsType, Units.Name AS Units FROM Units INNER JOIN UnitsTypes ON Units.TypeID = UnitsTypes.ID ORDER BY UnitsTypes.Name, Units.Name", out dtUnits);
                if (sErr.Length > 0) goto CleanUp;

                List<string> lstUnits = new List<string>();
                // Each combo item has the form "type|units", for example "Temperature|degC". This
                // is the same form as the last two parts of a saved entry, so a saved value
                // matches an item.
                foreach (DataRow dr in dtUnits.Rows) lstUnits.Add(dr["UnitsType"] + "|" + dr["Units"]);
                ((DataGridComboBoxColumn)grdMap.Columns[1]).ItemsSource = lstUnits;

                // the saved mapping, by DCS units text (case-blind)
                Dictionary<string, string> dicMapped = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                List<string> lstEntry = AOLGUIUtils.theWinAppContent.GetNameFilters(FilterType) ?? new List<string>();
                foreach (string sEntry in lstEntry)
                {
                    string[] arrPart = sEntry.Split(AOLConstants.CharArrayVerticalBar);
                    // Entries that do not have exactly three parts, or that have an empty DCS
                    // text, are ignored; a later entry for the same text overwrites an earlier
                    // one. For example, "DEG C|Temperature|degC" maps "DEG C" to
                    // "Temperature|degC".
                    if (arrPart.Length == 3 && arrPart[0].Length > 0) dicMapped[arrPart[0]] = arrPart[1] + "|" + arrPart[2];
                }

                m_dtMap = new DataTable("UOMMapping");
                m_dtMap.Columns.Add("DcsUnits", typeof(string));
                m_dtMap.Columns.Add("Units", typeof(string));
                HashSet<string> setListed = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string sDcs in lstDcsUnits ?? new List<string>())
                {
                    // Empty texts and case-blind duplicates are skipped, so "degC" and "DEGC"
                    // share one row under the first spelling seen.
                    if (string.IsNullOrEmpty(sDcs) || !setListed.Add(sDcs)) continue;
                    string sUnits;
                    m_dtMap.Rows.Add(sDcs, dicMapped.TryGetValue(sDcs, out sUnits) ? sUnits : "");
                }
                // entries of units texts no tag uses now are kept as they are
                foreach (string sEntry in lstEntry)
                {
                    string[] arrPart = sEntry.Split(AOLConstants.CharArrayVerticalBar);
                    // The test uses the same case-blind set, so only entries with no row in the
                    // grid are set aside.
                    if (arrPart.Length == 3 && arrPart[0].Length > 0 && !setListed.Contains(arrPart[0])) m_lstOtherEntry.Add(sEntry);
                }
                grdMap.ItemsSource = m_dtMap.DefaultView;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            if (dtUnits != null) dtUnits.Dispose();
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                // Commits a cell still being edited so that the last combo choice reaches m_dtMap
                // before it is read.
                grdMap.CommitEdit(DataGridEditingUnit.Row, true);
                List<string> lstEntry = new List<string>(m_lstOtherEntry);
                if (m_dtMap != null)
                {
                    foreach (DataRow dr in m_dtMap.Rows)
                    {
                        // Unmapped rows hold DBNull or an empty string and are left out, which
                        // drops any saved entry for that text.
                        string sUnits = dr["Units"] is string ? (string)dr["Units"] : "";
                        if (sUnits.Length == 0) continue;
                        // Vertical bars are removed from the DCS text so that the entry splits
                        // back into exactly three parts on load. For example, "m3/h" mapped to
                        // "Flow|m3/h" is stored as "m3/h|Flow|m3/h".
                        lstEntry.Add(((string)dr["DcsUnits"]).Replace(";", "").Replace("|", "") + "|" + sUnits.Replace(";", ""));
                    }
                }
                sErr = AOLGUIUtils.theWinAppContent.SetNameFilters(FilterType, lstEntry.ToArray());
                if (sErr.Length > 0) goto CleanUp;
                sErr = AOLGUIUtils.theWinAppContent.SaveFilters();
                if (sErr.Length > 0) goto CleanUp;

                // The cancel flag is cleared only after both storing and saving have succeeded.
                m_OperationCanceled = false;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
