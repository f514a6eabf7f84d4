/*
 * Builds the tags screen as five tabs of data grids: four with fixed column lists and one whose
 * columns come from a saved grid view picked in a combo box. A tab's data is read only on demand:
 * on Loaded, on a tab change, on a view change, or through ShowSelecedTab. LoadTab asks
 * WinAppContent for the tag ids of a tab, builds a table of those tags' fields with TID as the
 * first column, and binds it to that tab's grid. Every method returns an error string, empty on
 * success, and ShowError shows it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.AlbeDex.AOLControls.TagScreens;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// The tags screen: one tab per tag view of WinAppContent (definition, CIM-IO, formula,
    /// conditioning) and a tab showing the tags through a saved grid view; their cells are edited
    /// through WinAppContent (AOLGUIUtils.EditThroughCommitChange).
    /// </summary>
    public class pagConfig_Tags : UserControl, IAOLPage
    {
        #region Members
        /// <summary>The page id of the tags screen (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 2;
        private const int HelpContextID = 2000;

        private readonly TabControl m_Tabs = new TabControl();
        /// <summary>
        /// The grid, the header and the tab share the same index, so AOLScreenIndex values serve
        /// directly as tab indexes.
        /// </summary>
        private readonly DataGrid[] m_arrGrid = new DataGrid[5];
        private readonly ComboBox m_cboGridView = new ComboBox { MinWidth = 200, Margin = new Thickness(4) };
        /// <summary>
        /// Maps each saved view name to its spec; each call of UpdateGridViewsCombobox replaces it.
        /// </summary>
        private Dictionary<string, string> m_dicGridView = new Dictionary<string, string>();

        /// <summary>The columns of the view tabs (AOLScreenIndex 0..3).</summary>
        private static readonly string[][] s_arrColumns = new string[][]
        {
            new string[] { "TagName", "Description", "TagType", "ValueDataType", "Section" },
            new string[] { "TagName", "CIMIODevice", "CIMIOSource", "CIMIOUnit", "CIMIOFormat", "DataSource", "Validated" },
            new string[] { "TagName", "Formula", "InitTag", "OverrideTag" },
            new string[] { "TagName", "AveragePeriod", "AverageTag", "SSTimeSpan", "SSOutputTag" }
        };
        private static readonly string[] s_arrTabHeader = new string[] { "Definition", "CIM-IO", "Formula", "Conditioning", "Grid view" };
        #endregion

        public pagConfig_Tags()
        {
            for (int i = 0; i < m_arrGrid.Length; i++)
            {
                // The grids are read-only; cell edits are wired through EditThroughCommitChange on
                // table "Tags" with key column "TID".
                m_arrGrid[i] = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
                AOLGUIUtils.EditThroughCommitChange(m_arrGrid[i], "Tags", "TID");
                UIElement content = m_arrGrid[i];
                // Only the grid-view tab gets a bar with the view selector above its grid.
                if (i == (int)AOLScreenIndex.TagsTagsGridView)
                {
                    DockPanel panel = new DockPanel();
                    StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
                    bar.Children.Add(new TextBlock { Text = "View:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) });
                    bar.Children.Add(m_cboGridView);
                    DockPanel.SetDock(bar, Dock.Top);
                    panel.Children.Add(bar);
                    panel.Children.Add(m_arrGrid[i]);
                    content = panel;
                }
                m_Tabs.Items.Add(new TabItem { Header = s_arrTabHeader[i], Content = content });
            }
            // Changes raised before the page is loaded are ignored; the first Loaded reads
            // everything through RefreshPage.
            m_cboGridView.SelectionChanged += (s, e) => { if (IsLoaded) ShowError(LoadTab((int)AOLScreenIndex.TagsTagsGridView)); };
            // SelectionChanged is a routed event that also bubbles up from the ComboBox and the
            // DataGrids inside the tabs. Only the tab control's own change reloads a tab.
            m_Tabs.SelectionChanged += (s, e) => { if (e.OriginalSource == m_Tabs && IsLoaded) ShowError(LoadTab(m_Tabs.SelectedIndex)); };
            Content = m_Tabs;
            Loaded += (s, e) => RefreshPage();
        }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>Reads the grid views and the tab shown again.</summary>
        public void RefreshPage()
        {
            // The views are read first so the grid-view tab finds its selection; with no tab
            // selected (-1), tab 0 is loaded.
            string sErr = UpdateGridViewsCombobox(false, "");
            if (sErr.Length == 0) sErr = LoadTab(m_Tabs.SelectedIndex < 0 ? 0 : m_Tabs.SelectedIndex);
            ShowError(sErr);
        }
        #endregion

        /// <summary>Selects tab iTab (an AOLScreenIndex value) and shows its data.</summary>
        public void ShowSelecedTab(int iTab)
        {
            // An index out of range is ignored. Changing SelectedIndex reloads through the tab
            // handler, so a load is only called directly when the tab is already shown.
            if (iTab < 0 || iTab >= m_Tabs.Items.Count) return;
            if (m_Tabs.SelectedIndex != iTab) m_Tabs.SelectedIndex = iTab;
            else ShowError(LoadTab(iTab));
        }

        /// <summary>Reads the saved grid views again; with bUpdate and sViewName the view sViewName is selected and shown.</summary>
        public string UpdateGridViewsCombobox(bool bUpdate, string sViewName)
        {
            string sErr = "";
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null) goto Done;
                // Keeps the current selection unless a new view name comes with bUpdate; a view
                // just saved as "Pumps" is selected by passing true and "Pumps".
                string sSelected = bUpdate && !string.IsNullOrEmpty(sViewName) ? sViewName : m_cboGridView.SelectedItem as string;
                if ((sErr = AOLGUIUtils.theWinAppContent.GetTableViews(out m_dicGridView)).Length > 0) goto Done;
                // Names are sorted case-insensitively and the selection is found again ignoring
                // case. A name that is gone leaves no selection, so the grid-view tab shows an
                // empty grid.
                List<string> lstName = m_dicGridView.Keys.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();
                m_cboGridView.ItemsSource = lstName;
                m_cboGridView.SelectedItem = lstName.FirstOrDefault(s => string.Equals(s, sSelected, StringComparison.OrdinalIgnoreCase));
                // Reloads directly when asked to, and only while the grid-view tab is shown.
                if (bUpdate && m_Tabs.SelectedIndex == (int)AOLScreenIndex.TagsTagsGridView) sErr = LoadTab(m_Tabs.SelectedIndex);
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

        /// <summary>Reads the tags of tab iTab through WinAppContent's view and shows them.</summary>
        private string LoadTab(int iTab)
        {
            string sErr = "";
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                if (x.TheConfigObj == null || iTab < 0) goto Done;
                // Every tab is ordered by TagName and covers every tag type with pattern "*".
                short iOrder = AOLSystemHelper.GetOrderIndex("Tags", "TagName");
                short iTypes = (short)TagTypeEnum.AnyType;
                string sTIDs = "";
                string[] arrColumn;
                // Each fixed tab fills sTIDs from its own query; the grid-view tab matches no case
                // and gets its ids below.
                switch ((AOLScreenIndex)iTab)
                {
                    case AOLScreenIndex.TagsDefinition: sErr = x.GetTagDef(iOrder, iTypes, "*", out sTIDs); break;
                    case AOLScreenIndex.TagsCIMIO: sErr = x.GetCimIO(iOrder, iTypes, "*", out sTIDs); break;
                    case AOLScreenIndex.TagsFormula: sErr = x.GetFormula(iOrder, iTypes, "*", out sTIDs); break;
                    case AOLScreenIndex.TagsConditioning: sErr = x.GetTagAveragePeriodCheckFrozen(iOrder, iTypes, "*", out sTIDs); break;
                }
                if (sErr.Length > 0) goto Done;
                if (iTab == (int)AOLScreenIndex.TagsTagsGridView)
                {
                    string sView = m_cboGridView.SelectedItem as string, sSpec;
                    // With no view selected, or a name missing from the dictionary, the grid is
                    // emptied and no error is returned.
                    if (sView == null || !m_dicGridView.TryGetValue(sView, out sSpec))
                    {
                        m_arrGrid[iTab].ItemsSource = null;
                        goto Done;
                    }
                    // The spec becomes the column list, those fields are requested, and then the
                    // tag ids are read through a TagTableView.
                    arrColumn = AOLGUILogic.ParseGridViewSpec(sSpec);
                    if ((sErr = x.GetRSForTagFields(arrColumn.ToList())).Length > 0) goto Done;
                    if ((sErr = x.GetRSForATagsView(new TagTableView(), iOrder, out sTIDs)).Length > 0) goto Done;
                }
                else arrColumn = s_arrColumns[iTab];
                TagGroup xTags = x.TheProjInfo.theTagGroup;
                // TID is put first, so the Formula tab gets TID, TagName, Formula, InitTag and
                // OverrideTag. An id missing from dicTag yields a null tag for its row.
                DataTable dt = AOLGUILogic.BuildRecordTable(sTIDs, new[] { "TID" }.Concat(arrColumn).ToArray(),
                    sID => { Tag t; return xTags.dicTag.TryGetValue(sID, out t) ? t : null; },
                    AOLGUILogic.TagLinkColumns["Tags"], xTags.GetTagNameFromTID);
                // Formula cells are replaced by the text CellText returns for them.
                if (dt.Columns.Contains("Formula"))
                    foreach (DataRow dr in dt.Rows) dr["Formula"] = AOLGUILogic.CellText(x, "Tags", "Formula", dr["Formula"]);
                m_arrGrid[iTab].ItemsSource = dt.DefaultView;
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

        private void ShowError(string sErr)
        {
            // Empty or null strings are skipped, so callers can pass any result without checking
            // it.
            if (!string.IsNullOrEmpty(sErr)) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
    }
}
