/*
 * Builds a run-time control panel entirely in code as four tabs: status, messages, run-time
 * graphics and tag values. While loaded, each instance is registered in
 * WinAppContent.m_dicControlPanel under its own key. On Loaded it fills the messages, the graphics
 * list and the status text. The status text is read from the static flags of WinAppContent and
 * AppUtils, and the tag grid is rebuilt only while its tab is selected. Every worker returns an
 * error string instead of throwing, and ShowError turns a non-empty one into a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// The run-time control panel: the state of the data server and engine, their messages, the
    /// run-time graphics of the engine (a double click opens one) and the run-time values of the tags.
    /// It registers itself in WinAppContent.m_dicControlPanel while loaded, so the polling timer drives it.
    /// </summary>
    public class pagAOL_ControlPanel : UserControl, IAOLControlPanel, IAOLPage
    {
        #region Members
        /// <summary>The page id of the control panel (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 4;
        private const int HelpContextID = 4000;
        /// <summary>
        /// These indexes follow the order in which the constructor adds the tabs (index 1 is
        /// Messages), so reordering the tabs there breaks ShowSelecedTab, UpdateRTUGUI and the
        /// tag-values refresh.
        /// </summary>
        public const int TabStatus = 0;
        public const int TabRunTimeGUI = 2;
        public const int TabTagValues = 3;

        /// <summary>
        /// Each construction takes the next value, so no two panels share a key in
        /// WinAppContent.m_dicControlPanel.
        /// </summary>
        private static int s_iNextKey = 1;
        private readonly int m_iKey;
        /// <summary>
        /// Keeps InitializeControlPanel from copying the persisted queue twice; a second copy would
        /// replace the box's text and drop lines added with bPersist true, which never enter the
        /// queue.
        /// </summary>
        private bool m_bMessagesShown;

        private readonly TabControl m_Tabs = new TabControl();
        private readonly TextBlock m_txtStatus = new TextBlock { Margin = new Thickness(8), FontFamily = new System.Windows.Media.FontFamily("Consolas") };
        private readonly TextBox m_txtMessages = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, TextWrapping = TextWrapping.Wrap };
        private readonly ListBox m_lstForms = new ListBox();
        private readonly DataGrid m_gridTags = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
        /// <summary>
        /// Held as a field so UpdateRTUGUI can collapse or show this one tab.
        /// </summary>
        private readonly TabItem m_tabRunTimeGUI;
        #endregion

        public pagAOL_ControlPanel()
        {
            m_iKey = s_iNextKey++;
            m_Tabs.Items.Add(new TabItem { Header = "Status", Content = new ScrollViewer { Content = m_txtStatus } });
            m_Tabs.Items.Add(new TabItem { Header = "Messages", Content = m_txtMessages });
            m_tabRunTimeGUI = new TabItem { Header = "Run-time graphics", Content = m_lstForms };
            m_Tabs.Items.Add(m_tabRunTimeGUI);
            m_Tabs.Items.Add(new TabItem { Header = "Tag values", Content = m_gridTags });
            Content = m_Tabs;
            // ItemsSource is a list of form names, so SelectedItem is a string, or null when
            // nothing is selected.
            m_lstForms.MouseDoubleClick += (s, e) => OpenRunTimeGraphic(m_lstForms.SelectedItem as string);
            // SelectionChanged also bubbles up from the DataGrid and ListBox inside the tabs;
            // without the OriginalSource check, selecting a grid row would read the tag values
            // again.
            m_Tabs.SelectionChanged += (s, e) => { if (e.OriginalSource == m_Tabs && m_Tabs.SelectedIndex == TabTagValues) ShowError(UpdateTagValues()); };
            Loaded += (s, e) =>
            {
                // The indexer assignment is used because Loaded can fire again after an Unloaded;
                // it registers the panel before the first fill.
                WinAppContent.m_dicControlPanel[m_iKey] = this;
                ShowError(InitializeControlPanel());
                ShowError(BuildTabUGUI());
                ShowError(UpdateDisplay());
            };
            // Removes the panel from the shared dictionary so a closed tab no longer receives
            // updates.
            Unloaded += (s, e) => WinAppContent.m_dicControlPanel.Remove(m_iKey);
        }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>
        /// Leaves out InitializeControlPanel, so a refresh never reloads the messages.
        /// </summary>
        public void RefreshPage()
        {
            ShowError(BuildTabUGUI());
            ShowError(UpdateDisplay());
        }
        #endregion

        #region IAOLControlPanel
        /// <summary>Shows the messages kept so far (once) and the run-time graphics tab as the engine allows.</summary>
        public string InitializeControlPanel()
        {
            string sErr = "";
            try
            {
                if (!m_bMessagesShown)
                {
                    StringBuilder sb = new StringBuilder();
                    // ToArray works on a snapshot of the queue; a null entry shows as a blank
                    // line.
                    foreach (object x in AOLGUIUtils.m_PersistedMessageQueue.ToArray()) sb.AppendLine(x == null ? "" : x.ToString());
                    m_txtMessages.Text = sb.ToString();
                    m_txtMessages.ScrollToEnd();
                    m_bMessagesShown = true;
                }
                UpdateRTUGUI();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>Shows the state of the data server and engine (and the tag values when their tab is shown).</summary>
        public string UpdateDisplay()
        {
            string sErr = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Project:                 " + AppContentBase.ProjectName);
                sb.AppendLine("Data server loaded:      " + WinAppContent.m_SSDLoaded.ToString());
                sb.AppendLine("Data server running:     " + WinAppContent.m_SSDRunning.ToString());
                sb.AppendLine("Engine loaded:           " + WinAppContent.m_EngLoaded.ToString());
                sb.AppendLine("Engine running:          " + WinAppContent.m_EngRunning.ToString());
                sb.AppendLine("Seconds since resolve:   " + WinAppContent.m_SecondsSinceLastResolve);
                sb.AppendLine("EO model type:           " + AppUtils.m_EOModelType.ToString());
                sb.AppendLine("Case 1 / 2 solution mode: " + AppUtils.m_Case1_Solution_Mode.ToString() + " / " + AppUtils.m_Case2_Solution_Mode.ToString());
                sb.AppendLine("HEO case 1 / 2 mode:     " + AppUtils.m_HEOCase1_Solution_Mode + " / " + AppUtils.m_HEOCase2_Solution_Mode);
                // A model whose TimeStamp is DateTime.MinValue (never run) shows "-" in place of a
                // time.
                foreach (LastRunInfo xRun in WinAppContent.m_dicLastRunInfo.Values)
                    sb.AppendLine("Last run of " + xRun.ModelName + ": " + (xRun.TimeStamp == DateTime.MinValue ? "-" : xRun.TimeStamp.ToString(CultureInfo.CurrentCulture)) + " (" + xRun.LengthOfRun.ToString() + " s)");
                m_txtStatus.Text = sb.ToString();
                // The data server is read only while the tag grid is visible; an error from it
                // becomes this method's result.
                if (m_Tabs.SelectedIndex == TabTagValues) sErr = UpdateTagValues();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            // An error from UpdateTagValues already names that routine, so it ends up carrying two
            // Routine lines.
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Adds sLines to the messages; lines not yet kept (bPersist false) are kept for the panels opened later.</summary>
        public string AddLines(string sLines, bool bPersist)
        {
            string sErr = "";
            try
            {
                // Lines not yet kept are queued here, so a panel opened later shows them through
                // InitializeControlPanel; with bPersist true the line only appears in this panel.
                if (!bPersist) AOLGUIUtils.m_PersistedMessageQueue.Enqueue(sLines);
                m_txtMessages.AppendText((sLines ?? "") + "\r\n");
                m_txtMessages.ScrollToEnd();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>Lists the run-time graphics of the loaded engine.</summary>
        public string BuildTabUGUI()
        {
            string sErr = "";
            try
            {
                ProjInfo xRT = AOLGUIUtils.theWinAppContent.RTProjInfo;
                // Without run-time project info the list becomes empty; otherwise the names are
                // sorted ignoring case in the current culture.
                m_lstForms.ItemsSource = xRT == null ? new List<string>()
                    : xRT.theFormGroup.dicForm.Values.Select(f => f.FormName.GetStringValue()).OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase).ToList();
                // Run after the list is rebuilt, so the tab's visibility matches the current
                // engine and forms.
                UpdateRTUGUI();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion

        /// <summary>Selects tab iTab (0 status, 1 messages, 2 run-time graphics, 3 tag values).</summary>
        public void ShowSelecedTab(int iTab)
        {
            // An index out of range, or one naming a collapsed tab, is ignored; for example, 2
            // while the graphics tab is collapsed leaves the selection unchanged.
            if (iTab >= 0 && iTab < m_Tabs.Items.Count && ((TabItem)m_Tabs.Items[iTab]).Visibility == Visibility.Visible) m_Tabs.SelectedIndex = iTab;
        }

        /// <summary>Shows the run-time graphics tab only while an engine with graphics is connected.</summary>
        public void UpdateRTUGUI()
        {
            ProjInfo xRT = AOLGUIUtils.theWinAppContent.RTProjInfo;
            // All three must hold: an engine object, run-time project info and at least one form.
            bool bShow = AOLGUIUtils.theWinAppContent.m_TheEngine != null && xRT != null && xRT.theFormGroup.dicForm.Count > 0;
            m_tabRunTimeGUI.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            // Moves the selection off the graphics tab when it collapses, so a hidden tab is never
            // left selected.
            if (!bShow && m_Tabs.SelectedIndex == TabRunTimeGUI) m_Tabs.SelectedIndex = TabStatus;
        }

        /// <summary>Reads the run-time values of the tags from the data server and shows them.</summary>
        private string UpdateTagValues()
        {
            string sErr = "";
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                DataTable dt = new DataTable();
                dt.Columns.Add("TagName", typeof(string));
                dt.Columns.Add("Value", typeof(string));
                dt.Columns.Add("Quality", typeof(short));
                // Without a configuration object or data server, the grid gets an empty table with
                // the columns, which clears any earlier values.
                if (x.TheConfigObj != null && x.m_TheDataServer != null)
                {
                    bool bLocked, bSSDOff;
                    int iFlag;
                    // On a failed read the jump skips the ItemsSource assignment, so the grid
                    // keeps its previous values.
                    if ((sErr = x.GetAllRTInfo(out bLocked, out bSSDOff, out iFlag)).Length > 0) goto Done;
                    foreach (Tag t in x.TheProjInfo.theTagGroup.dicTag.Values.OrderBy(t => t.TagName.GetStringValue(), StringComparer.CurrentCultureIgnoreCase))
                        dt.Rows.Add(t.TagName.GetStringValue(), string.IsNullOrEmpty(t.CharVal) ? t.Value.ToString(CultureInfo.CurrentCulture) : t.CharVal, t.Quality);
                }
                m_gridTags.ItemsSource = dt.DefaultView;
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

        /// <summary>Opens run-time graphic sFormName as the ribbon's run-time graphic button does.</summary>
        private void OpenRunTimeGraphic(string sFormName)
        {
            // Returns quietly when nothing is selected or the page is not hosted in a
            // CommonShellWindow.
            CommonShellWindow xWindow = Window.GetWindow(this) as CommonShellWindow;
            if (string.IsNullOrEmpty(sFormName) || xWindow == null) return;
            // The subject has key Status and screen type UserGUIRTChild; with this reuse option, a
            // tab that already shows the same graphic is reused.
            xWindow.ShowScreen(new ShowScreenEventArgs
            {
                ScreenFactoryKey = WinAppContent.AOLConfigurationScreenFactory,
                ScreenSubject = new ConfigurationScreenSubject
                {
                    Key = "Status",
                    ShowFormArgs = new ShowFormArgs { Name = sFormName, NodeText = sFormName, ScreenType = AOLConstants.UserGUIRTChild }
                },
                ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                CreateNewTab = true
            });
        }

        private void ShowError(string sErr)
        {
            // An empty or null string shows nothing, so callers can pass every result straight in.
            if (!string.IsNullOrEmpty(sErr)) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
    }
}
