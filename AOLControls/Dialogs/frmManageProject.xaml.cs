/*
 * Shows a grid of the projects registered on a server, with the user who has each one checked out,
 * and registers an existing project folder on that server. Listing and registration both obtain an
 * IAOLDCom object for the server named in txtServer through RemotingUtils. Registration rejects a
 * name already on the server, then calls RegProject and UpdateProjectName and lists the projects
 * again. ListProjects returns its error text, while the handlers show theirs; an empty string
 * always means success, and goto CleanUp stops at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;

using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Lists the projects of a server with the user who has each checked out (IAOLDCom), and
    /// registers an existing project folder on the server under a name (RegProject, UpdateProjectName).
    /// </summary>
    public partial class frmManageProject : Window
    {
        public frmManageProject()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the server of the current connection, or "LocalHost" when none is set.
            txtServer.Text = !string.IsNullOrEmpty(AppContentBase.m_CurrentServer) ? AppContentBase.m_CurrentServer : "LocalHost";
            // The list is fetched as soon as the window opens, so an unreachable server is
            // reported at once.
            ShowError(ListProjects(), MethodBase.GetCurrentMethod());
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            ShowError(ListProjects(), MethodBase.GetCurrentMethod());
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = false;
                // The folder dialog starts at the folder already typed in, or otherwise at the
                // project work folder.
                dlg.SelectedPath = txtFolder.Text.Length > 0 ? txtFolder.Text : AppContentBase.AOLProjWorkDir;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                txtFolder.Text = dlg.SelectedPath;
                // The name is filled in only when the name box is empty, so a typed name is kept.
                // TrimEnd removes a trailing separator so that GetFileName returns the last
                // folder; for example, "C:\Proj\Plant1\" gives "Plant1".
                if (txtName.Text.Trim().Length == 0) txtName.Text = Path.GetFileName(dlg.SelectedPath.TrimEnd(Path.DirectorySeparatorChar));
            }
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            IAOLDCom xDCom;
            List<string> lstProjectName;
            bool bLocal;
            try
            {
                string sServer = txtServer.Text.Trim();
                string sDir = txtFolder.Text.Trim();
                string sName = txtName.Text.Trim();
                string sPw = pwdProject.Password;
                // The configuration file is expected directly inside the chosen project folder.
                string sCfgFile = Path.Combine(sDir, FileNames.ConfigDataFileName);
                if (sDir.Length == 0 || sName.Length == 0)
                {
                    sErr = "Please enter the project folder and name.";
                    goto CleanUp;
                }
                sErr = NetUtils.IsLocalHost(sServer, out bLocal);
                if (sErr.Length > 0) goto CleanUp;
                // The file is checked only when the server is this machine; for any other server,
                // the path is not checked here.
                if (bLocal && !File.Exists(sCfgFile))
                {
                    sErr = "File " + sCfgFile + " does not exist. Please select an AlbeDex project folder.";
                    goto CleanUp;
                }

                sErr = RemotingUtils.GetDComObjectOnServer(sServer, out xDCom);
                if (sErr.Length > 0) goto CleanUp;
                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto CleanUp;
                // Names are compared case-blind, so "plant1" counts as a duplicate of "Plant1".
                if (lstProjectName != null && lstProjectName.Exists(x => x.Equals(sName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    sErr = "Project " + sName + " already exists on server " + sServer + ".";
                    goto CleanUp;
                }
                sErr = xDCom.RegProject(AppContentBase.AOLApplicationType, sDir, sName, sPw);
                if (sErr.Length > 0) goto CleanUp;
                // RegProject has already succeeded by this point, so a failure here comes after
                // the project is registered under the name.
                sErr = xDCom.UpdateProjectName(sCfgFile, sName, sPw);
                if (sErr.Length > 0) goto CleanUp;

                // Listing again shows the new project; a listing error is shown as this handler's
                // error.
                sErr = ListProjects();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>Fills the grid with the projects of the server and who has each checked out.</summary>
        private string ListProjects()
        {
            string sErr = "";
            IAOLDCom xDCom;
            List<string> lstProjectName;
            try
            {
                // The grid is cleared first, so a failed listing leaves it empty instead of
                // showing the previous server's projects.
                grdProjects.ItemsSource = null;
                sErr = RemotingUtils.GetDComObjectOnServer(txtServer.Text.Trim(), out xDCom);
                if (sErr.Length > 0) goto CleanUp;
                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto CleanUp;

                DataTable dt = new DataTable("Projects");
                dt.Columns.Add("Project", typeof(string));
                dt.Columns.Add("Checked out by", typeof(string));
                if (lstProjectName != null)
                {
                    // The list is sorted in place, case-blind, before it is turned into rows.
                    lstProjectName.Sort(StringComparer.InvariantCultureIgnoreCase);
                    foreach (string sName in lstProjectName)
                    {
                        string sOwner;
                        // This makes one server call per project. The first failing owner lookup
                        // stops the loop, and the grid stays empty because ItemsSource is set only
                        // after the loop ends.
                        sErr = xDCom.GetProjectOwner(sName, out sOwner);
                        if (sErr.Length > 0) goto CleanUp;
                        dt.Rows.Add(sName, sOwner);
                    }
                }
                grdProjects.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // The routine is added here, and ShowError adds the caller's routine again, so the message
        // names both.
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
