/*
 * Builds a page with a model filter, a saved-view picker and a read-only grid of variables with
 * their tag links. On Loaded, RefreshPage calls UpdateForm(true), which first refills both
 * pickers. It then asks WinAppContent for the links of the chosen model and binds the grid to a
 * record table. That table has VarID, the fixed link columns and any extra columns from the chosen
 * view. Changing either picker reruns UpdateForm(false), unless m_bFilling is set while a picker
 * is being refilled. Each step returns an error string that gets the routine name appended, and
 * ShowError shows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Interfaces;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// The variable-tag mapping screen: the variables of one model (or all) with the tags they are
    /// linked to, through WinAppContent's variable-tag link view; a saved grid view adds its columns.
    /// Its cells are edited through WinAppContent (AOLGUIUtils.EditThroughCommitChange).
    /// </summary>
    public class pagVariables_MapMain : UserControl, IAOLPage
    {
        #region Members
        /// <summary>The page id of the variable-tag mapping screen (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 3;
        private const int HelpContextID = 3000;
        /// <summary>
        /// First entry of the model picker. When it is selected, iMID stays 0 in UpdateForm, and a
        /// model carrying exactly this name would be taken for it.
        /// </summary>
        private const string AllModels = "(All models)";
        /// <summary>
        /// First entry of the view picker. It has no entry in m_dicGridView unless a saved view
        /// bears the same name, so choosing it shows only VarID and the fixed link columns.
        /// </summary>
        private const string NoView = "(Links)";

        /// <summary>
        /// Always shown, right after VarID. Columns from a saved view are appended after these,
        /// skipping any that differ only in case.
        /// </summary>
        private static readonly string[] s_arrLinkColumns = new string[] { "Name", "SourceTag", "TargetTag", "RTOResultsValue", "FullCaseOutTag" };

        private readonly ComboBox m_cboModel = new ComboBox { MinWidth = 200, Margin = new Thickness(4) };
        private readonly ComboBox m_cboGridView = new ComboBox { MinWidth = 160, Margin = new Thickness(4) };
        private readonly DataGrid m_Grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
        /// <summary>
        /// Maps view name to its spec string. UpdateGridViewsCombobox replaces the whole map, and
        /// UpdateForm looks up the view picker's selected name in it.
        /// </summary>
        private Dictionary<string, string> m_dicGridView = new Dictionary<string, string>();
        /// <summary>
        /// True while a picker's ItemsSource and SelectedItem are being replaced. It keeps the
        /// SelectionChanged handlers from reloading the grid halfway through a fill.
        /// </summary>
        private bool m_bFilling;
        #endregion

        public pagVariables_MapMain()
        {
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(new TextBlock { Text = "Model:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) });
            bar.Children.Add(m_cboModel);
            bar.Children.Add(new TextBlock { Text = "View:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) });
            bar.Children.Add(m_cboGridView);
            // As the last child of the DockPanel, the grid takes the room left under the
            // top-docked bar.
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(m_Grid);
            Content = panel;
            // Edits are keyed by VarID, which UpdateForm always puts first in the column list.
            AOLGUIUtils.EditThroughCommitChange(m_Grid, "Variables", "VarID");
            // The IsLoaded test ignores selection changes before the page is shown, because the
            // Loaded handler does the first full refresh.
            m_cboModel.SelectionChanged += (s, e) => { if (!m_bFilling && IsLoaded) ShowError(UpdateForm(false)); };
            m_cboGridView.SelectionChanged += (s, e) => { if (!m_bFilling && IsLoaded) ShowError(UpdateForm(false)); };
            // Loaded can fire again when the page is put back into the visual tree, and each time
            // rereads the pickers and the grid.
            Loaded += (s, e) => RefreshPage();
        }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        public void RefreshPage()
        {
            ShowError(UpdateForm(true));
        }
        #endregion

        /// <summary>Shows the variables of model sModelName ("" = all models).</summary>
        public void RefreshModelFilter(string sModelName)
        {
            // A null or empty name becomes AllModels, and FillModels also falls back to AllModels
            // for a name not in the list.
            string sErr = FillModels(string.IsNullOrEmpty(sModelName) ? AllModels : sModelName);
            // The grid is reread only when the model list loaded; the view list is kept as it is.
            if (sErr.Length == 0) sErr = UpdateForm(false);
            ShowError(sErr);
        }

        /// <summary>Reads the variables of the chosen model again (bRefresh: the model list and grid views too) and shows them.</summary>
        public string UpdateForm(bool bRefresh)
        {
            string sErr = "";
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                // With no configuration object the method returns "" and leaves the grid
                // unchanged.
                if (x.TheConfigObj == null) goto Done;
                if (bRefresh)
                {
                    // Passing the current selection keeps it after the refill if that model still
                    // exists.
                    if ((sErr = FillModels(m_cboModel.SelectedItem as string)).Length > 0) goto Done;
                    // Passing false keeps UpdateGridViewsCombobox from calling UpdateForm back,
                    // which would loop.
                    if ((sErr = UpdateGridViewsCombobox(false, "")).Length > 0) goto Done;
                }
                int iMID = 0;
                string sModel = m_cboModel.SelectedItem as string;
                // The MID lookup runs only for a real model name, so for AllModels or no selection
                // iMID stays 0 when passed to GetVTLinks.
                if (sModel != null && sModel != AllModels && (sErr = x.GetMIDbyModelName(sModel, out iMID)).Length > 0) goto Done;
                string sVIDs;
                if ((sErr = x.GetVTLinks(AOLSystemHelper.GetOrderIndex("Variables", "Name"), iMID, "*", out sVIDs)).Length > 0) goto Done;
                // For example, if the view spec parses to A, Name, Descr, Skip(1) drops A. Name is
                // already present, so only Descr is appended after the fixed columns.
                List<string> lstColumn = new[] { "VarID" }.Concat(s_arrLinkColumns).ToList();
                string sView = m_cboGridView.SelectedItem as string, sSpec;
                if (sView != null && m_dicGridView.TryGetValue(sView, out sSpec))
                    foreach (string sCol in AOLGUILogic.ParseGridViewSpec(sSpec).Skip(1))
                        if (!lstColumn.Contains(sCol, StringComparer.OrdinalIgnoreCase)) lstColumn.Add(sCol);
                // Any variable ID in sVIDs that is not a key of dicVar reaches BuildRecordTable as
                // null from the lambda.
                VarGroup xVars = x.TheProjInfo.theVarGroup;
                TagGroup xTags = x.TheProjInfo.theTagGroup;
                m_Grid.ItemsSource = AOLGUILogic.BuildRecordTable(sVIDs, lstColumn.ToArray(),
                    sID => { Var v; return xVars.dicVar.TryGetValue(sID, out v) ? v : null; },
                    AOLConstants.garrVTLinkFldName, xTags.GetTagNameFromTID).DefaultView;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Reached by goto with sErr empty when there is no configuration, so the routine name is
        // appended only to real errors.
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Reads the saved grid views again; with bUpdate and sViewName that view is chosen and shown.</summary>
        public string UpdateGridViewsCombobox(bool bUpdate, string sViewName)
        {
            string sErr = "";
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null) goto Done;
                // With bUpdate and a name, that name is selected; otherwise the current selection
                // is carried over the reload.
                string sSelected = bUpdate && !string.IsNullOrEmpty(sViewName) ? sViewName : m_cboGridView.SelectedItem as string;
                if ((sErr = AOLGUIUtils.theWinAppContent.GetTableViews(out m_dicGridView)).Length > 0) goto Done;
                List<string> lst = new List<string> { NoView };
                // Saved views follow NoView, sorted by name without regard to case.
                lst.AddRange(m_dicGridView.Keys.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
                m_bFilling = true;
                m_cboGridView.ItemsSource = lst;
                // A name no longer present, or none at all, falls back to NoView.
                m_cboGridView.SelectedItem = lst.FirstOrDefault(s => string.Equals(s, sSelected, StringComparison.OrdinalIgnoreCase)) ?? NoView;
                m_bFilling = false;
                // Only the bUpdate path reloads the grid; UpdateForm(true) calls with false.
                if (bUpdate) sErr = UpdateForm(false);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            m_bFilling = false;
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Fills the model filter (all models first) and selects sSelect (else all models).</summary>
        private string FillModels(string sSelect)
        {
            List<string> lstModel;
            // Errors are returned without a routine suffix; UpdateForm adds its own, and
            // RefreshModelFilter shows them as they are.
            string sErr = AOLGUIUtils.theWinAppContent.GetModelNameList(out lstModel);
            if (sErr.Length > 0) return sErr;
            List<string> lst = new List<string> { AllModels };
            lst.AddRange(lstModel);
            m_bFilling = true;
            m_cboModel.ItemsSource = lst;
            // The match ignores case; a null or unknown sSelect selects AllModels.
            m_cboModel.SelectedItem = lst.FirstOrDefault(s => string.Equals(s, sSelect, StringComparison.OrdinalIgnoreCase)) ?? AllModels;
            m_bFilling = false;
            return "";
        }

        private void ShowError(string sErr)
        {
            // An empty or null string shows nothing, so callers can pass every result straight in.
            if (!string.IsNullOrEmpty(sErr)) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
    }
}
