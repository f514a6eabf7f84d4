/*
 * Serves two actions, chosen by m_Action before the window is shown: opening an existing project
 * on a server, or creating and registering a new one there. Window_Loaded sets the title, shows
 * the new-name box only for creation, fills the server combo box with recent servers and lists the
 * projects of the chosen server. btnOK_Click either registers the new project through
 * CreateProject or takes the selected project, then sets the result fields and DialogResult.
 * Errors travel as strings, with empty meaning success, and the handlers show them through
 * ShowError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using AlbeDex.WindowsClientAppContent;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Chooses a project on a server to open (DlgFunctionLoadProject) or registers a new one there
    /// (DlgFunctionCreateProject). The caller connects afterwards with m_ServerName, m_ProjectName and
    /// m_CheckOutForEdit; the password goes to theWinAppContent.Pw when no project is connected.
    /// </summary>
    public partial class frmProjectManage : Window
    {
        #region Fields
        /// <summary>
        /// Set by the caller before the window is shown; Window_Loaded, ListProjects, the
        /// double-click handler and btnOK_Click all branch on it.
        /// </summary>
        public AOLPMFunctionEnum m_Action = AOLPMFunctionEnum.DlgFunctionLoadProject;
        /// <summary>
        /// Works as both input and output: a preset server name is put in the combo box first, and
        /// OK writes back the chosen server.
        /// </summary>
        public string m_ServerName = "";
        /// <summary>
        /// A preset name selects that row when listing; OK writes back the chosen or created
        /// project.
        /// </summary>
        public string m_ProjectName = "";
        public bool m_CheckOutForEdit = false;
        /// <summary>True when a project was chosen to open.</summary>
        public bool m_ConnectToProject { get; set; }
        /// <summary>True when a new project was registered on the server.</summary>
        public bool m_ProjectCreated { get; set; }

        /// <summary>
        /// A sorted copy of the listed names, used to find the index of the project to preselect.
        /// </summary>
        private List<string> m_lstProjectName = new List<string>();
        #endregion

        public frmProjectManage()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            List<string> lstServer;
            try
            {
                bool bCreate = m_Action == AOLPMFunctionEnum.DlgFunctionCreateProject;
                Title = bCreate ? "New Project" : "Open Project";
                // The new-name label and box are shown only when creating; otherwise they are
                // collapsed and take no space.
                lblNewName.Visibility = txtNewName.Visibility = bCreate ? Visibility.Visible : Visibility.Collapsed;

                // the recent servers are a convenience: an unreachable settings database leaves the list empty
                if (WinAppContent.GetRecentServerNameList(out lstServer).Length == 0 && lstServer != null)
                {
                    foreach (string s in lstServer) cboServer.Items.Add(s);
                }
                // The server is chosen in this order: the caller's preset, then the current
                // connection's server, then the first recent server, then "LocalHost". For
                // example, with no preset, no current server and recent servers SRV1 and SRV2,
                // SRV1 is used.
                cboServer.Text = m_ServerName.Length > 0 ? m_ServerName
                    : (!string.IsNullOrEmpty(AppContentBase.m_CurrentServer) ? AppContentBase.m_CurrentServer
                    : (cboServer.Items.Count > 0 ? cboServer.Items[0].ToString() : "LocalHost"));
                // Projects are listed for both actions, so a new name can be compared against the
                // existing ones.
                sErr = ListProjects();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            ShowError(ListProjects(), MethodBase.GetCurrentMethod());
        }

        private void lstProjects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click confirms only in open mode and only with a selected project; in
            // create mode it does nothing.
            if (m_Action == AOLPMFunctionEnum.DlgFunctionLoadProject && lstProjects.SelectedItem != null)
                btnOK_Click(sender, e);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                if (cboServer.Text.Trim().Length == 0)
                {
                    sErr = "Please enter a server name.";
                    goto CleanUp;
                }
                if (m_Action == AOLPMFunctionEnum.DlgFunctionCreateProject)
                {
                    sErr = CreateProject();
                    if (sErr.Length > 0) goto CleanUp;
                    // Creating does not set m_ConnectToProject, so the caller can tell a creation
                    // from a choice to open.
                    m_ProjectCreated = true;
                }
                else
                {
                    if (lstProjects.SelectedItem == null)
                    {
                        sErr = "Please select a project.";
                        goto CleanUp;
                    }
                    // The server is taken from the combo box text as it is when OK is clicked.
                    m_ServerName = cboServer.Text.Trim();
                    m_ProjectName = lstProjects.SelectedItem.ToString();
                    m_ConnectToProject = true;
                }
                // This is recorded for both actions.
                m_CheckOutForEdit = chkCheckOut.IsChecked == true;
                // the password is for the connection this window makes; a connected window keeps its own
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null) AOLGUIUtils.theWinAppContent.Pw = pwdProject.Password;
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

        #region Work
        /// <summary>Fills the list with the projects of the server in cboServer.</summary>
        private string ListProjects()
        {
            string sErr = "";
            List<string> lstProjectName;
            try
            {
                // The list is cleared first, so a failed or empty listing leaves nothing from a
                // previous server.
                lstProjects.Items.Clear();
                m_lstProjectName.Clear();
                // An empty server name gives an empty list and no error.
                if (cboServer.Text.Trim().Length == 0) goto CleanUp;

                sErr = WinAppContent.GetProjectNameList(cboServer.Text.Trim(), out lstProjectName);
                if (sErr.Length > 0) goto CleanUp;
                if (lstProjectName == null) goto CleanUp;

                lstProjectName.Sort(StringComparer.InvariantCultureIgnoreCase);
                m_lstProjectName.AddRange(lstProjectName);
                foreach (string s in lstProjectName) lstProjects.Items.Add(s);
                if (m_Action == AOLPMFunctionEnum.DlgFunctionLoadProject)
                {
                    // Preselects the caller's project, or else the currently open one, compared
                    // case-blind; FindIndex returns -1 when it is absent, which leaves no row
                    // selected.
                    int i = m_lstProjectName.FindIndex(x => x.Equals(m_ProjectName.Length > 0 ? m_ProjectName : AppContentBase.ProjectName, StringComparison.InvariantCultureIgnoreCase));
                    lstProjects.SelectedIndex = i;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Registers project txtNewName on the server in the project work folder, with its model
        /// folders OffLine, OnLine and Hist, as the copy of an example is registered.
        /// </summary>
        private string CreateProject()
        {
            string sErr = "";
            IAOLDCom xDCom;
            List<string> lstProjectName;
            try
            {
                string sServer = cboServer.Text.Trim();
                string sName = txtNewName.Text.Trim();
                string sPw = pwdProject.Password;
                // The name becomes a folder under the project work folder, so characters invalid
                // in a file name, such as "?", are rejected.
                if (sName.Length == 0 || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    sErr = "Please enter a valid project name.";
                    goto CleanUp;
                }

                sErr = RemotingUtils.GetDComObjectOnServer(sServer, out xDCom);
                if (sErr.Length > 0) goto CleanUp;
                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto CleanUp;
                // Names are compared case-blind, as in the registration dialog.
                if (lstProjectName != null && lstProjectName.Exists(x => x.Equals(sName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    sErr = "Project " + sName + " already exists on server " + sServer + ".";
                    goto CleanUp;
                }

                // The folder path is built from this machine's AppContentBase.AOLProjWorkDir and
                // passed to the server.
                string sProjDir = Path.Combine(AppContentBase.AOLProjWorkDir, sName);
                sErr = xDCom.RegProject(AppContentBase.AOLApplicationType, sProjDir, sName, sPw);
                if (sErr.Length > 0) goto CleanUp;

                // The server is given the configuration file path and the three model folders
                // before those folders are created below.
                sErr = xDCom.SetModelPathes(sName, Path.Combine(sProjDir, FileNames.ConfigDataFileName),
                    Path.Combine(sProjDir, "OffLine"), Path.Combine(sProjDir, "OnLine"), Path.Combine(sProjDir, "Hist"), sPw);
                if (sErr.Length > 0) goto CleanUp;
                foreach (string sSub in new string[] { "OffLine", "OnLine", "Hist" })
                {
                    string sPath = Path.Combine(sProjDir, sSub);
                    // Directory.CreateDirectory also creates sProjDir if it is missing; existing
                    // folders are left alone.
                    if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                }

                // The result fields are set only after every step has succeeded.
                m_ServerName = sServer;
                m_ProjectName = sName;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            // An empty string means no error, so nothing is shown.
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
        #endregion
    }
}
