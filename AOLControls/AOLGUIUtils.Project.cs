using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.AOLControls.Helpers;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>The project session: pending changes, ending the session, recent servers, other sessions, migration, exit.</summary>
    public static partial class AOLGUIUtils
    {
        #region Members
        /// <summary>The message shown when an edit is asked for on a project opened read-only.</summary>
        private const string CannotEditMessage = "This project is not checked out for editing: it cannot be changed in this session.";

        /// <summary>The modeless windows opened by AOLGUIUtils (messages, logs), closed at exit.</summary>
        private static readonly List<Window> m_lstModelessWindow = new List<Window>();
        #endregion

        #region Pending changes
        /// <summary>
        /// Asks whether the pending changes are to be saved: Yes commits them, No drops them, Cancel
        /// sets bCanceled (nothing done). Nothing is asked when no change is pending.
        /// </summary>
        public static string CommitPChangesToDB(out bool bCanceled)
        {
            string sErr = "";
            bCanceled = false;
            try
            {
                if (theWinAppContent.TheConfigObj == null || theWinAppContent.TheProjInfo == null) goto Done;
                int nPending = theWinAppContent.TheProjInfo.thePChangeGroup.dicPChange.Count;
                if (nPending == 0) goto Done;
                MessageBoxResult eAnswer = MessageBox.Show(GetMainShellWindow(),
                    nPending.ToString() + " change(s) are pending. Do you want to save them to the project?",
                    AOLConstants.MSG_TITLE, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (eAnswer == MessageBoxResult.Cancel)
                {
                    bCanceled = true;
                    goto Done;
                }
                if (eAnswer == MessageBoxResult.No)
                {
                    theWinAppContent.TheProjInfo.thePChangeGroup.dicPChange.Clear();
                    goto Done;
                }
                int nCommitted;
                sErr = theWinAppContent.CommitChangesToDB(out nCommitted);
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
        /// Commits the pending changes without asking. With sTableName given, only when a change of that
        /// field of record (sID, sID2) is pending; with all empty, whenever any change is pending.
        /// </summary>
        public static string CommitLastChange(string sTableName, string sFieldName, string sID, string sID2)
        {
            string sErr = "";
            try
            {
                if (theWinAppContent.TheConfigObj == null || theWinAppContent.TheProjInfo == null) goto Done;
                PChangeGroup xGroup = theWinAppContent.TheProjInfo.thePChangeGroup;
                if (xGroup.dicPChange.Count == 0) goto Done;
                if (!string.IsNullOrEmpty(sTableName) && xGroup.GetVal(sTableName, sFieldName, sID, sID2) == null) goto Done;
                int nCommitted;
                sErr = theWinAppContent.CommitChangesToDB(out nCommitted);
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

        /// <summary>Tells the user that the project cannot be edited in this session.</summary>
        public static void CannotEdit()
        {
            AOLMessage.Show(GetMainShellWindow(), CannotEditMessage);
        }
        #endregion

        #region Ending the session
        /// <summary>Ends the configuration session (AOLGUILogic.EndConfig).</summary>
        public static string EndConfig()
        {
            return AOLGUILogic.EndConfig(theWinAppContent);
        }

        /// <summary>
        /// Puts the closing project at the top of the user's recent projects (AOLRecentProjects) and its
        /// server at the top of the recent servers (RecentComputerNames of the server's settings).
        /// </summary>
        public static string UpdateRecentProjects()
        {
            string sErr = "";
            try
            {
                if (AppContentBase.theAOLDCom == null || string.IsNullOrEmpty(AppContentBase.m_CurrentServer)) goto Done;
                if ((sErr = AOLRecentProjects.Add(AppContentBase.m_CurrentServer, AppContentBase.ProjectName, WinAppContent.m_CheckOutForEdit)).Length > 0) goto Done;
                foreach (KeyValuePair<string, object[]> kv in AOLGUILogic.BuildRecentServerSQL(AppContentBase.m_CurrentServer))
                {
                    if ((sErr = AppContentBase.theAOLDCom.ExecuteNonQueryForAOLSettingsDB(kv.Key, kv.Value)).Length > 0) goto Done;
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
        /// The exit of the main window: the model open in its simulator is closed and the modeless
        /// windows opened here are closed. Running it twice does no harm.
        /// </summary>
        public static void OnMainWindowExit(Window xMainWindow)
        {
            string sErr = "";
            try
            {
                sErr = CloseHYSYSModel(xMainWindow);
                foreach (Window w in m_lstModelessWindow.ToArray())
                {
                    if (w.IsLoaded) w.Close();
                }
                m_lstModelessWindow.Clear();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(xMainWindow, sErr);
            }
        }

        /// <summary>Keeps a modeless window so that it is closed at exit.</summary>
        private static void KeepModelessWindow(Window w)
        {
            m_lstModelessWindow.Add(w);
            w.Closed += (s, e) => m_lstModelessWindow.Remove(w);
        }
        #endregion

        #region Other sessions
        /// <summary>An error when project sProjectName is not registered on the server of xDCom.</summary>
        public static string CheckProjectReference(IAOLDCom xDCom, string sProjectName)
        {
            string sErr = "";
            try
            {
                List<string> lstName;
                if ((sErr = xDCom.GetProjectNameList(out lstName)).Length > 0) goto Done;
                if (lstName == null || !lstName.Exists(s => string.Equals(s, sProjectName, StringComparison.OrdinalIgnoreCase)))
                    sErr = "The project '" + sProjectName + "' is not registered on the server.";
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
        /// Whether machine sMachineName is already connected to project sProjectName of the server of
        /// xDCom: this session is connected to a project of that name, or the machine holds its check-out.
        /// </summary>
        public static string IsClientOnTheList(string sMachineName, IAOLDCom xDCom, string sProjectName, out bool bOnTheList)
        {
            string sErr = "";
            bOnTheList = false;
            try
            {
                if (theWinAppContent != null && theWinAppContent.TheConfigObj != null
                    && string.Equals(AppContentBase.ProjectName, sProjectName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(sMachineName, AppContentBase.CurrentMachineName, StringComparison.OrdinalIgnoreCase))
                {
                    bOnTheList = true;
                    goto Done;
                }
                string sOwner;
                if ((sErr = xDCom.GetProjectOwner(sProjectName, out sOwner)).Length > 0) goto Done;
                bOnTheList = string.Equals((sOwner ?? "").Trim(), sMachineName, StringComparison.OrdinalIgnoreCase);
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

        /// <summary>Starts another session of this program that connects to sProjectName on sServerName (command line /SERVERNAME:...).</summary>
        public static string LaunchANewAlbeDexSesion(string sServerName, string sProjectName, bool bCheckOutForEdit)
        {
            string sErr = "";
            try
            {
                Assembly xEntry = Assembly.GetEntryAssembly();
                string sExe = xEntry != null ? xEntry.Location : Process.GetCurrentProcess().MainModule.FileName;
                string sArg = "\"/SERVERNAME:" + sServerName + "|PROJECT:" + sProjectName + "|CHECKOUT:" + bCheckOutForEdit.ToString() + "\"";
                Process.Start(new ProcessStartInfo(sExe, sArg) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(sExe) });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion

        #region Migration
        /// <summary>
        /// Migrates the files of a project of a previous version (sPrevVersion) copied to sTargetDir:
        /// its configuration file sConfigFilePrev becomes FileNames.ConfigDataFileName and its run-info
        /// file sRunInfoFilePrev the run-info file of this version; the previous files are kept as
        /// "&lt;file&gt;.&lt;sPrevVersion&gt;_&lt;sTimeSuffix&gt;". sSourceDir is the folder the project was copied
        /// from (its files are read when the copy lacks them). With bRegisterProject the migrated project
        /// is registered on the server (xDCom) as sProjectName. nWaitSeconds = how long to wait for the
        /// copied files to appear. sPw = the migrated project's password ("" = the default one);
        /// bCopyRunInfo = the run-info data was carried over (or there was none). Unless bSilent the
        /// user is told what was migrated.
        /// </summary>
        public static string MigratePostV11ProjectFiles(bool bSilent, int nWaitSeconds, string sSourceDir, string sTargetDir, string sProjectName,
            Window xOwner, string sConfigFilePrev, string sRunInfoFilePrev, IAOLDCom xDCom, string sPrevVersion, string sServerName,
            bool bRegisterProject, string sTimeSuffix, out string sPw, out bool bCopyRunInfo)
        {
            string sErr = "";
            sPw = "";
            bCopyRunInfo = false;
            try
            {
                string sOldConfig = Path.Combine(sTargetDir, sConfigFilePrev);
                for (int i = 0; i < nWaitSeconds * 10 && !File.Exists(sOldConfig); i++) Thread.Sleep(100);
                if (!File.Exists(sOldConfig) && File.Exists(Path.Combine(sSourceDir, sConfigFilePrev)))
                    File.Copy(Path.Combine(sSourceDir, sConfigFilePrev), sOldConfig);
                if (!File.Exists(sOldConfig))
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.FileDoesNotExistPleaseSelectAnAlbeDexProjectFolderToCopyAndOpen, sOldConfig);
                    goto Done;
                }
                string sSuffix = "." + sPrevVersion + "_" + sTimeSuffix;
                string sNewConfig = Path.Combine(sTargetDir, FileNames.ConfigDataFileName);
                if (!File.Exists(sNewConfig)) File.Copy(sOldConfig, sNewConfig);
                File.Move(sOldConfig, sOldConfig + sSuffix);

                string sOldRunInfo = Path.Combine(sTargetDir, sRunInfoFilePrev);
                if (!File.Exists(sOldRunInfo) && File.Exists(Path.Combine(sSourceDir, sRunInfoFilePrev)))
                    File.Copy(Path.Combine(sSourceDir, sRunInfoFilePrev), sOldRunInfo);
                if (File.Exists(sOldRunInfo))
                {
                    string sNewRunInfo = Path.Combine(sTargetDir, Path.ChangeExtension(sRunInfoFilePrev, Path.GetExtension(FileNames.ConfigDataFileName)));
                    if (!File.Exists(sNewRunInfo)) File.Copy(sOldRunInfo, sNewRunInfo);
                    File.Move(sOldRunInfo, sOldRunInfo + sSuffix);
                }
                bCopyRunInfo = true;

                if (bRegisterProject)
                {
                    if ((sErr = xDCom.RegProject(AOLAppTypeEnum.AlbeDex, sTargetDir, sProjectName, sPw)).Length > 0)
                    {
                        sErr = string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileConnectingToServer, sServerName) + "\r\n" + sErr;
                        goto Done;
                    }
                }
                if (!bSilent)
                    AOLMessage.Show(xOwner, "The project files of version " + sPrevVersion + " have been migrated in " + sTargetDir + ".");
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
        #endregion
    }
}
