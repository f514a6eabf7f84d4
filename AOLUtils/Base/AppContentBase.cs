using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BelneLia.AlbeDex.RemotingHelper;

namespace AOLUtils
{
    /// <summary>
    /// The state of the client's connection to a project (server object, project object, names,
    /// folders) shared by every client application, and the connection itself.
    /// </summary>
    public class AppContentBase
    {
        #region Static members
        /// <summary>The server-wide object of the server the client is connected to.</summary>
        public static IAOLDCom theAOLDCom;

        /// <summary>The project object (engine and data-server life cycle) of the connected project.</summary>
        public static IAOLProject theAOLProject;

        /// <summary>The server the client is connected to (or asked to connect to on the command line).</summary>
        public static string m_CurrentServer = "";

        private static string m_ProjectName = "";
        /// <summary>The connected project (or the one asked for on the command line).</summary>
        public static string ProjectName
        {
            get { return m_ProjectName; }
            set { m_ProjectName = value ?? ""; }
        }

        private static string m_ProjectTopDir = "";
        /// <summary>The project's top folder on the server, as the server reported it at connection.</summary>
        public static string ProjectTopDir
        {
            get { return m_ProjectTopDir; }
        }

        /// <summary>The kind of client application running.</summary>
        public static AOLAppTypeEnum AOLApplicationType { get; set; }

        /// <summary>Set by SetInputChangedFlag after a configuration input has been changed.</summary>
        public static bool InputChanged { get; set; }

        /// <summary>Name of this machine.</summary>
        public static string CurrentMachineName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>The product's folder under the common application data folder (ProgramData), ending with a separator.</summary>
        public static string AOLSysWorkDirUnderProgramData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlbeDex") + Path.DirectorySeparatorChar; }
        }

        /// <summary>The system work folder (settings database, logs), ending with a separator.</summary>
        public static string AOLSysWorkDir
        {
            get { return AOLSysWorkDirUnderProgramData; }
        }

        /// <summary>The folder that holds the projects.</summary>
        public static string AOLProjWorkDir
        {
            get { return Path.Combine(AOLSysWorkDir, "Projects"); }
        }

        /// <summary>The root of the HTML help.</summary>
        public static string AOLHtmlHelpRoot
        {
            get { return Path.Combine(AOLSysWorkDirUnderProgramData, "HtmlHelp"); }
        }

        /// <summary>The folder of the running programs, ending with a separator.</summary>
        public static string AOLXeqDir
        {
            get
            {
                string sDir = AppDomain.CurrentDomain.BaseDirectory;
                if (!sDir.EndsWith(Path.DirectorySeparatorChar.ToString())) sDir += Path.DirectorySeparatorChar;
                return sDir;
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Flags that a configuration input has changed, so that whoever shows or runs the
        /// configuration knows it must be read again.
        /// </summary>
        public static string SetInputChangedFlag()
        {
            string sErr = "";
            try
            {
                InputChanged = true;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Forgets the connection: server object, project object, names and per-project caches.</summary>
        public static void ReinitializeStaticMembers()
        {
            theAOLDCom = null;
            theAOLProject = null;
            m_CurrentServer = "";
            m_ProjectName = "";
            m_ProjectTopDir = "";
            InputChanged = false;
            ClientAppContent.m_dicResultsetsUView.Clear();
        }

        /// <summary>
        /// Connects the client to a project: gets the server object of sServerName, checks that the
        /// project exists there, and opens it (checked out for edit when bCheckOut) with password sPw.
        /// On success theAOLDCom, theAOLProject, m_CurrentServer, ProjectName and ProjectTopDir are set
        /// and the project's configuration object is handed back in theConfig.
        /// </summary>
        public static string ConnectToProject(string sServerName, string sProjectName, string sPw, bool bCheckOut, out IAOLConfig theConfig)
        {
            string sErr = "";
            IAOLDCom xDCom;
            IAOLProject xProject;
            IAOLConfig xConfig;
            List<string> lstProjectName;
            string sTopDir;
            string sName = "";

            theConfig = null;
            try
            {
                sErr = RemotingUtils.GetDComObjectOnServer(sServerName, out xDCom);
                if (sErr.Length > 0) goto Cleanup;

                // the first round trip tells whether the server answers at all
                try
                {
                    bool bLoaded = xDCom.Loaded;
                }
                catch (Exception err)
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileConnectingToServer, sServerName)
                        + "\r\n" + err.Message + "\r\n" + err.StackTrace;
                    goto Cleanup;
                }

                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto Cleanup;

                // the server's spelling of the name is kept
                if (lstProjectName != null)
                {
                    foreach (string s in lstProjectName)
                    {
                        if (string.Equals(s, sProjectName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sName = s;
                            break;
                        }
                    }
                }
                if (sName.Length == 0)
                {
                    sErr = "Project '" + sProjectName + "' does not exist on server '" + sServerName + "'.";
                    goto Cleanup;
                }

                sErr = xDCom.OpenProject(sName, sPw ?? "", bCheckOut, CurrentMachineName, out xProject, out xConfig, out sTopDir);
                if (sErr.Length > 0) goto Cleanup;

                theAOLDCom = xDCom;
                theAOLProject = xProject;
                m_CurrentServer = sServerName;
                m_ProjectName = sName;
                m_ProjectTopDir = sTopDir ?? "";
                theConfig = xConfig;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion
    }
}
