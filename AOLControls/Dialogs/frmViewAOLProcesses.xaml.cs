/*
 * A dialog that lists every project on a server together with its owner. For the project this
 * client is connected to, it also shows the load and run state of the data server and the engine.
 * Loading the window and Refresh both call ListProcesses. ListProcesses gets a DCOM object for the
 * server named in the text box, asks it for the project names and each owner, and builds a new
 * DataTable for the grid. The state columns are read from WinAppContent fields after
 * GetProjectStatus(true) has been called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;

using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using AlbeDex.WindowsClientAppContent;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Lists the projects of a server with who has each checked out, and for the connected project
    /// the state of its data server and engine (WinAppContent.GetProjectStatus).
    /// </summary>
    public partial class frmViewAOLProcesses : Window
    {
        /// <summary>
        /// Set by the caller before showing; an empty server name falls back to "LocalHost", and
        /// the project name picks the row that starts selected.
        /// </summary>
        public string m_InitialServerName = "";
        public string m_InitialProjectName = "";

        public frmViewAOLProcesses()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtServer.Text = !string.IsNullOrEmpty(m_InitialServerName) ? m_InitialServerName : "LocalHost";
            ShowError(ListProcesses(), MethodBase.GetCurrentMethod());
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ShowError(ListProcesses(), MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>Fills the grid: project, owner, data server and engine state.</summary>
        private string ListProcesses()
        {
            // Returns an empty string on success; otherwise the error, already tagged with this
            // routine's name.
            string sErr = "";
            IAOLDCom xDCom;
            List<string> lstProjectName;
            try
            {
                // The grid is cleared first, so any failure below leaves it empty rather than
                // showing the previous server's list.
                grdProcesses.ItemsSource = null;
                string sServer = txtServer.Text.Trim();
                sErr = RemotingUtils.GetDComObjectOnServer(sServer, out xDCom);
                if (sErr.Length > 0) goto CleanUp;
                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto CleanUp;

                // the connected project: its state comes from the project object
                bool bConnected = AOLGUIUtils.theWinAppContent.TheConfigObj != null && AppContentBase.theAOLProject != null
                    && string.Equals(sServer, AOLGUIUtils.theWinAppContent.AOLServerName, StringComparison.InvariantCultureIgnoreCase);
                // Counts as connected only when a configuration object and a project exist and the
                // typed server equals AOLServerName, ignoring case.
                if (bConnected)
                {
                    // Called before the m_SSD and m_Eng fields are read in the loop, so the rows
                    // read them after this call.
                    sErr = AOLGUIUtils.theWinAppContent.GetProjectStatus(true);
                    if (sErr.Length > 0) goto CleanUp;
                }

                DataTable dt = new DataTable("Processes");
                dt.Columns.Add("Project", typeof(string));
                dt.Columns.Add("Checked out by", typeof(string));
                dt.Columns.Add("Data server", typeof(string));
                dt.Columns.Add("Engine", typeof(string));
                // Stays -1, which means no row is selected, when m_InitialProjectName matches no
                // project.
                int iSelected = -1;
                if (lstProjectName != null)
                {
                    // Sorting before the rows are added makes the grid order and iSelected agree.
                    lstProjectName.Sort(StringComparer.InvariantCultureIgnoreCase);
                    foreach (string sName in lstProjectName)
                    {
                        string sOwner;
                        // This is one remote call per project, and the first failure abandons the
                        // whole list.
                        sErr = xDCom.GetProjectOwner(sName, out sOwner);
                        if (sErr.Length > 0) goto CleanUp;
                        // Only the row of the connected project gets state text; every other row
                        // leaves both state columns blank.
                        bool bThis = bConnected && sName.Equals(AppContentBase.ProjectName, StringComparison.InvariantCultureIgnoreCase);
                        dt.Rows.Add(sName, sOwner,
                            bThis ? State(WinAppContent.m_SSDLoaded, WinAppContent.m_SSDRunning) : "",
                            bThis ? State(WinAppContent.m_EngLoaded, WinAppContent.m_EngRunning) : "");
                        // If several names match ignoring case, the last one wins.
                        if (sName.Equals(m_InitialProjectName ?? "", StringComparison.InvariantCultureIgnoreCase)) iSelected = dt.Rows.Count - 1;
                    }
                }
                grdProcesses.ItemsSource = dt.DefaultView;
                grdProcesses.SelectedIndex = iSelected;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // The error is tagged here, and ShowError appends the caller's routine as a second line.
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Gives "Not loaded" whenever bLoaded is false, whatever bRunning is; for example, loaded
        /// but not running gives "Loaded, paused".
        /// </summary>
        private static string State(bool bLoaded, bool bRunning)
        {
            return !bLoaded ? "Not loaded" : (bRunning ? "Running" : "Loaded, paused");
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
