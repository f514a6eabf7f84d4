using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Pages and help: refreshing the open pages, finding the page or help form of an element, text windows.</summary>
    public static partial class AOLGUIUtils
    {
        #region Help
        // Html5HelpFilePath is declared in AOLGUIUtils.Start.cs.

        /// <summary>The nearest IAOLPage at or above element in the visual (else logical) tree; null when none.</summary>
        public static string GetIAOLPage(FrameworkElement element, out IAOLPage page)
        {
            string sErr = "";
            page = null;
            try
            {
                DependencyObject x = element;
                while (x != null && page == null)
                {
                    page = x as IAOLPage;
                    x = GetParentElement(x);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>The nearest IAOLHelpForm at or above element (its window included); null when none.</summary>
        public static string GetIAOLHelpForm(FrameworkElement element, out IAOLHelpForm form)
        {
            string sErr = "";
            form = null;
            try
            {
                DependencyObject x = element;
                while (x != null && form == null)
                {
                    form = x as IAOLHelpForm;
                    x = GetParentElement(x);
                }
                if (form == null && element != null) form = Window.GetWindow(element) as IAOLHelpForm;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        private static DependencyObject GetParentElement(DependencyObject x)
        {
            DependencyObject xParent = (x is Visual || x is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(x) : null;
            return xParent ?? LogicalTreeHelper.GetParent(x);
        }
        #endregion

        #region Refreshing pages
        /// <summary>The shell window the project is shown in: the client's main window, else the application's.</summary>
        internal static CommonShellWindow GetMainShellWindow()
        {
            CommonShellWindow xWindow = theWinAppContent != null ? theWinAppContent.m_AOLMainWindow as CommonShellWindow : null;
            if (xWindow == null && Application.Current != null) xWindow = Application.Current.MainWindow as CommonShellWindow;
            return xWindow;
        }

        /// <summary>
        /// Refreshes the open pages of the main window after a data change: each IAOLPage (only those
        /// opened with screen type args.PageType when given) and each AOLTabPage; on a full-refresh-only
        /// update the page that made the change (args.SourceId) is left alone unless args.RefreshSelf.
        /// </summary>
        public static string RefreshPages(AOLRefreshPagesArgs args)
        {
            string sErr = "";
            try
            {
                if (WinAppContent.m_UnitTypeChangeInProgress || !WinAppContent.m_RefrshPages) goto Done;
                if (args == null) goto Done;
                CommonShellWindow xWindow = GetMainShellWindow();
                if (xWindow == null) goto Done;
                bool bSkipSource = args.UpdateType == UpdateTypeEnum.Refresh_FULLREFRESH_ONLY && !args.RefreshSelf;
                foreach (ScreenContentControl scr in xWindow.SelectScreens().ToList())
                {
                    IAOLPage page = scr.Content as IAOLPage;
                    if (page == null)
                    {
                        AOLTabPage tabPage = scr.Content as AOLTabPage;
                        if (tabPage != null && !(bSkipSource && tabPage.ID == args.SourceId))
                        {
                            if ((sErr = tabPage.UpdateForm(true)).Length > 0) goto Done;
                        }
                        continue;
                    }
                    if (bSkipSource && page.AOLPage == args.SourceId) continue;
                    if (!string.IsNullOrEmpty(args.PageType))
                    {
                        ConfigurationScreenSubject xSubject = scr.ScreenSubject as ConfigurationScreenSubject;
                        if (xSubject == null || xSubject.ShowFormArgs == null || xSubject.ShowFormArgs.ScreenType != args.PageType) continue;
                    }
                    page.RefreshPage();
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

        /// <summary>
        /// Refreshes the open detail pages of table sTableNameU: the variable pages for VARIABLES (and
        /// MODELS), the tag pages for TAGS, the run-time control panels for anything else they show.
        /// </summary>
        public static void UpdateDetailsFroms(string sTableNameU)
        {
            string sErr = "";
            try
            {
                CommonShellWindow xWindow = GetMainShellWindow();
                if (xWindow == null) return;
                string sTable = (sTableNameU ?? "").ToUpper();
                foreach (ScreenContentControl scr in xWindow.SelectScreens().ToList())
                {
                    bool bRefresh;
                    if (sTable == "VARIABLES" || sTable == "MODELS") bRefresh = scr.Content is pagVariables_MapMain;
                    else if (sTable == "TAGS") bRefresh = scr.Content is pagConfig_Tags;
                    else bRefresh = scr.Content is IAOLPage;
                    if (bRefresh) ((IAOLPage)scr.Content).RefreshPage();
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetMainShellWindow(), sErr);
            }
        }
        #endregion

        #region Editing the configuration grids
        /// <summary>
        /// Lets the cells of a configuration grid be edited, unless the session is read-only: an edited cell
        /// is written through AOLGUILogic.CommitCellEdit with the row's ID (column sIDColumn, not shown) and
        /// the column's field (the row's "Field" where the grid lists one field a row); the cell then shows
        /// the value read back, or, with the error shown, its old value.
        /// </summary>
        public static void EditThroughCommitChange(DataGrid xGrid, string sTable, string sIDColumn)
        {
            xGrid.IsReadOnly = !theWinAppContent.ProjectCanBeEdited;
            xGrid.AutoGeneratingColumn += (s, e) =>
            {
                if (e.PropertyName == sIDColumn) e.Cancel = true;
                else if (e.PropertyName == "Field") e.Column.IsReadOnly = true;
            };
            xGrid.CellEditEnding += (s, e) =>
            {
                DataRowView xRow = e.Row.Item as DataRowView;
                TextBox xBox = e.EditingElement as TextBox;
                if (e.EditAction != DataGridEditAction.Commit || xRow == null || xBox == null) return;
                string sOld = Convert.ToString(xRow[e.Column.SortMemberPath]);
                if (xBox.Text == sOld) return;
                if (!theWinAppContent.ProjectCanBeEdited)
                {
                    xBox.Text = sOld;
                    CannotEdit();
                    return;
                }
                string sField = xRow.Row.Table.Columns.Contains("Field") ? Convert.ToString(xRow["Field"]) : e.Column.SortMemberPath;
                string sShown;
                string sErr = AOLGUILogic.CommitCellEdit(theWinAppContent, sTable, sField, Convert.ToString(xRow[sIDColumn]), xBox.Text, out sShown);
                xBox.Text = sErr.Length > 0 ? sOld : sShown;
                if (sErr.Length > 0) AOLMessage.Show(GetMainShellWindow(), sErr);
            };
        }
        #endregion

        #region Text and table windows
        /// <summary>A window that shows dt read-only in a grid (a table report or log), modal when bModal.</summary>
        private static Window ShowTableWindow(Window xOwner, string sTitle, string sStatus, DataTable dt, bool bModal)
        {
            DataGrid grid = new DataGrid
            {
                IsReadOnly = true,
                AutoGenerateColumns = true,
                CanUserAddRows = false,
                ItemsSource = dt.DefaultView
            };
            DockPanel panel = new DockPanel { Margin = new Thickness(8) };
            if (!string.IsNullOrEmpty(sStatus))
            {
                TextBlock status = new TextBlock { Text = sStatus, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
                DockPanel.SetDock(status, Dock.Bottom);
                panel.Children.Add(status);
            }
            panel.Children.Add(grid);
            return ShowContentWindow(xOwner, sTitle, panel, bModal, 800, 500);
        }

        /// <summary>A window that shows sText read-only (selectable, scrollable), modal when bModal.</summary>
        private static Window ShowTextWindow(Window xOwner, string sTitle, string sText, bool bModal)
        {
            TextBox box = new TextBox
            {
                Text = sText ?? "",
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                FontFamily = new FontFamily("Consolas"),
                Margin = new Thickness(8)
            };
            return ShowContentWindow(xOwner, sTitle, box, bModal, 700, 450);
        }

        private static Window ShowContentWindow(Window xOwner, string sTitle, UIElement xContent, bool bModal, double dWidth, double dHeight)
        {
            DockPanel root = new DockPanel();
            Window window = new Window
            {
                Title = sTitle ?? AOLConstants.MSG_TITLE,
                Width = dWidth,
                Height = dHeight,
                Content = root,
                WindowStartupLocation = xOwner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (xOwner != null && xOwner.IsLoaded) window.Owner = xOwner;
            Button ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => window.Close();
            DockPanel.SetDock(ok, Dock.Bottom);
            root.Children.Add(ok);
            root.Children.Add(xContent);
            if (bModal) window.ShowDialog();
            else window.Show();
            return window;
        }
        #endregion
    }
}
