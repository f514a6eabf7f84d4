// Part of the stand-in for the project server (stubs/AOLServer): the server-wide object (IAOLDCom) with the
// registry of projects, the server-wide settings database and the server's file and registry services.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AOLUtils;

namespace AOLServer
{
    /// <summary>
    /// The server-wide object, published as RemotingUtils.AOLDComObjectUri. The data folder holds the settings
    /// database (FileNames.AOLSettingsDataFileName: the settings tables of the schema, the registry of projects
    /// "Projects" and the stand-in's registry values "RegValues") and, under Projects/, the folders of the
    /// projects created without a folder of their own.
    /// </summary>
    public class AOLDCom : MarshalByRefObject, IAOLDCom
    {
        #region Members
        private readonly object m_xLock = new object();
        private readonly string m_sDataDir;
        private readonly Dictionary<string, AOLProject> m_dicProject = new Dictionary<string, AOLProject>(StringComparer.OrdinalIgnoreCase);
        private bool m_bLoaded;
        private string m_sOpenError = "";

        /// <summary>The settings database.</summary>
        internal Db SettingsDb { get; private set; }

        internal AOLDCom(string sDataDir)
        {
            m_sDataDir = sDataDir;
        }

        /// <summary>Opens the settings database (the tables it lacks are created).</summary>
        internal string Open()
        {
            string sErr = "";
            try
            {
                Directory.CreateDirectory(m_sDataDir);
                Db xDb;
                sErr = Db.Open(Path.Combine(m_sDataDir, FileNames.AOLSettingsDataFileName), "settings", out xDb);
                if (sErr.Length > 0) goto Done;
                xDb.Execute("CREATE TABLE IF NOT EXISTS Projects (Name TEXT COLLATE NOCASE PRIMARY KEY, Folder TEXT, Password TEXT, AppType INTEGER DEFAULT 0, AutoLoad INTEGER DEFAULT 0, Created REAL, ConfigChanged REAL)");
                xDb.Execute("CREATE TABLE IF NOT EXISTS RegValues (Path TEXT COLLATE NOCASE, Name TEXT COLLATE NOCASE, Value TEXT, PRIMARY KEY (Path, Name))");
                SettingsDb = xDb;
                m_bLoaded = true;
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            if (sErr.Length > 0)
            {
                sErr = Fail(sErr, MethodBase.GetCurrentMethod());
                m_sOpenError = sErr;
            }
            return sErr;
        }

        /// <summary>The objects live as long as the server.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string Fail(string sErr, MethodBase xMethod)
        {
            return sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
        }

        public bool Loaded { get { return m_bLoaded; } }

        public string WaitforOpenToComplete()
        {
            return m_bLoaded ? "" : "The server's settings database is not open. " + m_sOpenError;
        }
        #endregion

        #region Registry of projects
        /// <summary>The registry row of a project (case-blind), null when not registered.</summary>
        private DataRow GetProjectRow(string sProjectName)
        {
            DataTable dt = SettingsDb.Query("SELECT Name, Folder, Password, AppType FROM Projects WHERE Name=@p0", sProjectName ?? "");
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>The registry row of the project in folder sDir (the folder, or the database file in it); null when none.</summary>
        private DataRow GetProjectRowByPath(string sPath)
        {
            string sDir = NormDir(sPath);
            foreach (DataRow dr in SettingsDb.Query("SELECT Name, Folder, Password, AppType FROM Projects").Rows)
            {
                if (string.Equals(NormDir(dr["Folder"].ToString()), sDir, StringComparison.OrdinalIgnoreCase)) return dr;
            }
            return null;
        }

        /// <summary>A folder without trailing separator; a path to the database file gives its folder.</summary>
        private static string NormDir(string sPath)
        {
            string s = (sPath ?? "").Trim();
            if (s.EndsWith(FileNames.ConfigDataFileName, StringComparison.OrdinalIgnoreCase)) s = Path.GetDirectoryName(s);
            try { s = Path.GetFullPath(s); } catch (Exception) { }
            return s.TrimEnd(Path.DirectorySeparatorChar, '/', '\\');
        }

        /// <summary>The open project sProjectName (opened now when needed).</summary>
        private string GetProject(string sProjectName, out AOLProject xProject)
        {
            string sErr = "";
            xProject = null;
            lock (m_xLock)
            {
                DataRow dr = GetProjectRow(sProjectName);
                if (dr == null) return "Project '" + sProjectName + "' is not registered on this server.";
                string sName = dr["Name"].ToString();
                if (m_dicProject.TryGetValue(sName, out xProject))
                {
                    xProject.Password = dr["Password"].ToString();
                    return "";
                }
                sErr = AOLProject.Open(this, sName, dr["Folder"].ToString(), dr["Password"].ToString(), out xProject);
                if (sErr.Length > 0) return sErr;
                m_dicProject[sName] = xProject;
            }
            return sErr;
        }

        public string GetProjectNameList(out List<string> lstProjectName)
        {
            string sErr = "";
            lstProjectName = new List<string>();
            try
            {
                foreach (DataRow dr in SettingsDb.Query("SELECT Name FROM Projects ORDER BY Name").Rows) lstProjectName.Add(dr["Name"].ToString());
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>sProjectName when no project and no folder of the project area has that name, else sProjectName_n.</summary>
        public string GetDefaultProjectName(string sProjectName, out string sDefaultProjectName)
        {
            string sErr = "";
            sDefaultProjectName = "";
            try
            {
                string sBase = (sProjectName ?? "").Trim();
                if (sBase.Length == 0) sBase = "Project";
                string sCandidate = sBase;
                for (int i = 1; GetProjectRow(sCandidate) != null || Directory.Exists(Path.Combine(ProjectsDir, sCandidate))
                    || Directory.Exists(Path.Combine(AppContentBase.AOLProjWorkDir, sCandidate)); i++)
                    sCandidate = sBase + "_" + i.ToString(CultureInfo.InvariantCulture);
                sDefaultProjectName = sCandidate;
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The folder of projects registered without a folder.</summary>
        private string ProjectsDir { get { return Path.Combine(m_sDataDir, "Projects"); } }

        /// <summary>The machine that has the project checked out for edit ("" when none).</summary>
        public string GetProjectOwner(string sProjectName, out string sActiveUser)
        {
            string sErr = "";
            sActiveUser = "";
            try
            {
                if (GetProjectRow(sProjectName) == null) { sErr = "Project '" + sProjectName + "' is not registered on this server."; goto Done; }
                lock (m_xLock)
                {
                    foreach (KeyValuePair<string, AOLProject> kv in m_dicProject)
                        if (string.Equals(kv.Key, sProjectName, StringComparison.OrdinalIgnoreCase)) sActiveUser = kv.Value.Owner ?? "";
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>
        /// Opens a registered project with its password; with bCheckOut the project is checked out for edit by
        /// sMachineName (refused while another machine has it). The check-out lasts until that machine checks the
        /// project in.
        /// </summary>
        public string OpenProject(string sProjectName, string sPw, bool bCheckOut, string sMachineName, out IAOLProject theProject, out IAOLConfig theConfig, out string sProjectTopDir)
        {
            string sErr = "";
            theProject = null;
            theConfig = null;
            sProjectTopDir = "";
            try
            {
                AOLProject x;
                sErr = GetProject(sProjectName, out x);
                if (sErr.Length > 0) goto Done;
                sErr = x.Config.CheckPw(sPw);
                if (sErr.Length > 0) goto Done;
                if (bCheckOut)
                {
                    lock (m_xLock)
                    {
                        if ((x.Owner ?? "").Length > 0 && !string.Equals(x.Owner, sMachineName ?? "", StringComparison.OrdinalIgnoreCase))
                        {
                            sErr = "Project '" + x.Name + "' is checked out by " + x.Owner + ".";
                            goto Done;
                        }
                        x.Owner = sMachineName ?? "";
                    }
                }
                theProject = x;
                theConfig = x.Config;
                sProjectTopDir = x.Dir;
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Clears the project's owner when it is sMachineName; another machine's check-out stays.</summary>
        public string CheckInProject(string sProjectName, string sMachineName)
        {
            string sErr = "";
            try
            {
                AOLProject x;
                sErr = GetProject(sProjectName, out x);
                if (sErr.Length > 0) goto Done;
                lock (m_xLock)
                {
                    if (string.Equals(x.Owner ?? "", sMachineName ?? "", StringComparison.OrdinalIgnoreCase)) x.Owner = "";
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>
        /// Registers the project sProjectName in folder sProjectDir ("" = a new folder under the data folder's
        /// Projects) with password sPw: the folder and its database are created when missing, a database there is
        /// completed with the schema tables it lacks. A name already registered for another folder is refused.
        /// </summary>
        public string RegProject(AOLAppTypeEnum iAOLAppType, string sProjectDir, string sProjectName, string sPw)
        {
            string sErr = "";
            try
            {
                string sName = (sProjectName ?? "").Trim();
                if (sName.Length == 0 || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) { sErr = "'" + sProjectName + "' is not a valid project name."; goto Done; }
                string sDir = string.IsNullOrWhiteSpace(sProjectDir) ? Path.Combine(ProjectsDir, sName) : NormDir(sProjectDir);
                lock (m_xLock)
                {
                    DataRow dr = GetProjectRow(sName);
                    if (dr != null && !string.Equals(NormDir(dr["Folder"].ToString()), sDir, StringComparison.OrdinalIgnoreCase))
                    {
                        sErr = "Project '" + dr["Name"] + "' is already registered for folder " + dr["Folder"] + ".";
                        goto Done;
                    }
                    DataRow drDir = GetProjectRowByPath(sDir);
                    if (drDir != null && !string.Equals(drDir["Name"].ToString(), sName, StringComparison.OrdinalIgnoreCase))
                    {
                        sErr = "Folder " + sDir + " is already registered as project '" + drDir["Name"] + "'.";
                        goto Done;
                    }
                    Directory.CreateDirectory(sDir);
                    Db xDb;
                    sErr = Db.Open(Path.Combine(sDir, FileNames.ConfigDataFileName), "project", out xDb);
                    if (sErr.Length > 0) goto Done;
                    if (Convert.ToInt32(xDb.Scalar("SELECT COUNT(*) FROM Setup"), CultureInfo.InvariantCulture) == 0) xDb.Execute("INSERT INTO Setup (EOModel) VALUES (0)");
                    xDb.Close();
                    if (dr == null)
                        SettingsDb.Execute("INSERT INTO Projects (Name, Folder, Password, AppType, AutoLoad, Created) VALUES (@p0, @p1, @p2, @p3, 0, @p4)",
                            sName, sDir, sPw ?? "", (int)iAOLAppType, DateTime.UtcNow.ToOADate());
                    else
                        SettingsDb.Execute("UPDATE Projects SET Password=@p0, AppType=@p1 WHERE Name=@p2", sPw ?? "", (int)iAOLAppType, sName);
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Gives the project whose database is sCfgDBPathName the name sProjectName (its password must be sPw).</summary>
        public string UpdateProjectName(string sCfgDBPathName, string sProjectName, string sPw)
        {
            string sErr = "";
            try
            {
                lock (m_xLock)
                {
                    DataRow dr = GetProjectRowByPath(sCfgDBPathName);
                    if (dr == null) { sErr = "No project is registered for " + sCfgDBPathName + "."; goto Done; }
                    if (!string.Equals(dr["Password"].ToString(), sPw ?? "", StringComparison.Ordinal)) { sErr = "The password given for project " + dr["Name"] + " is not correct."; goto Done; }
                    string sOld = dr["Name"].ToString();
                    if (string.Equals(sOld, sProjectName, StringComparison.Ordinal)) goto Done;
                    DataRow drOther = GetProjectRow(sProjectName);
                    if (drOther != null && !string.Equals(drOther["Name"].ToString(), sOld, StringComparison.OrdinalIgnoreCase)) { sErr = "Project '" + sProjectName + "' already exists."; goto Done; }
                    SettingsDb.Execute("UPDATE Projects SET Name=@p0 WHERE Name=@p1", sProjectName, sOld);
                    AOLProject x;
                    if (m_dicProject.TryGetValue(sOld, out x))
                    {
                        m_dicProject.Remove(sOld);
                        x.Name = sProjectName;
                        m_dicProject[sProjectName] = x;
                    }
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The database of a project given by its path: the open project's when registered, else the file itself.</summary>
        private string WithProjectDb(string sCfgDBPathName, string sPw, bool bCheckPw, Action<Db> xAction)
        {
            DataRow dr = GetProjectRowByPath(sCfgDBPathName);
            if (dr != null)
            {
                if (bCheckPw && !string.Equals(dr["Password"].ToString(), sPw ?? "", StringComparison.Ordinal)) return "The password given for project " + dr["Name"] + " is not correct.";
                AOLProject x;
                string sErr = GetProject(dr["Name"].ToString(), out x);
                if (sErr.Length > 0) return sErr;
                xAction(x.TheDb);
                return "";
            }
            string sFile = sCfgDBPathName.EndsWith(FileNames.ConfigDataFileName, StringComparison.OrdinalIgnoreCase) ? sCfgDBPathName : Path.Combine(sCfgDBPathName, FileNames.ConfigDataFileName);
            if (!File.Exists(sFile)) return "Project database " + sFile + " does not exist.";
            Db xDb;
            string sOpenErr = Db.Open(sFile, "project", out xDb);
            if (sOpenErr.Length > 0) return sOpenErr;
            try { xAction(xDb); } finally { xDb.Close(); }
            return "";
        }

        /// <summary>Sets the folders of every model of the project: model files under sOffLinePath, online files under sOnLinePath, history under sHistPath.</summary>
        public string SetModelPathes(string sProjectName, string sCfgDBPathName, string sOffLinePath, string sOnLinePath, string sHistPath, string sPw)
        {
            string sErr = "";
            try
            {
                sErr = WithProjectDb(sCfgDBPathName, sPw, true, xDb =>
                {
                    foreach (DataRow dr in xDb.Query("SELECT MID, ModelPath, OnLinePath FROM Models").Rows)
                    {
                        xDb.Execute("UPDATE Models SET ModelPath=@p0, OnLinePath=@p1, HistoryRoot=@p2 WHERE MID=@p3",
                            InFolder(sOffLinePath, dr["ModelPath"]), InFolder(sOnLinePath, dr["OnLinePath"]), sHistPath ?? "", dr["MID"]);
                    }
                });
                if (sErr.Length == 0) TouchModels(sCfgDBPathName, "MODELS_MODELPATH", "MODELS_ONLINEPATH", "MODELS_HISTORYROOT");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>sFolder joined with the file name of the old path when it names a file, else sFolder.</summary>
        private static string InFolder(string sFolder, object xOld)
        {
            string sOld = xOld == DBNull.Value ? "" : xOld.ToString();
            string sFile = sOld.Substring(Math.Max(sOld.LastIndexOf('\\'), sOld.LastIndexOf('/')) + 1);
            if (sFile.Length == 0 || sFile.IndexOf('.') < 0) return sFolder ?? "";
            return Path.Combine(sFolder ?? "", sFile);
        }

        private void TouchModels(string sCfgDBPathName, params string[] arrKey)
        {
            DataRow dr = GetProjectRowByPath(sCfgDBPathName);
            AOLProject x;
            if (dr != null && m_dicProject.TryGetValue(dr["Name"].ToString(), out x)) x.Touch(arrKey);
        }

        /// <summary>Replaces the folder sOldProjectPath by sNewProjectPath at the start of the model paths of the project in sNewProjectPath.</summary>
        public string CheckModelPathes(string sOldProjectPath, string sNewProjectPath, string sPw)
        {
            string sErr = "";
            try
            {
                string sOld = NormDir(sOldProjectPath), sNew = NormDir(sNewProjectPath);
                sErr = WithProjectDb(sNewProjectPath, sPw, true, xDb =>
                {
                    foreach (DataRow dr in xDb.Query("SELECT MID, ModelPath, OnLinePath, HistoryRoot FROM Models").Rows)
                    {
                        xDb.Execute("UPDATE Models SET ModelPath=@p0, OnLinePath=@p1, HistoryRoot=@p2 WHERE MID=@p3",
                            Rebase(dr["ModelPath"], sOld, sNew), Rebase(dr["OnLinePath"], sOld, sNew), Rebase(dr["HistoryRoot"], sOld, sNew), dr["MID"]);
                    }
                });
                if (sErr.Length == 0) TouchModels(sNewProjectPath, "MODELS_MODELPATH", "MODELS_ONLINEPATH", "MODELS_HISTORYROOT");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        private static object Rebase(object xPath, string sOld, string sNew)
        {
            if (xPath == DBNull.Value) return DBNull.Value;
            string s = xPath.ToString();
            if (sOld.Length > 0 && s.StartsWith(sOld, StringComparison.OrdinalIgnoreCase)) return sNew + s.Substring(sOld.Length);
            return s;
        }

        /// <summary>Deletes the per-machine files of a project folder (client layouts, run info, local values) left by other machines.</summary>
        public string CleanSettingFiles(string sProjectDir, string sProjectName, string sMachineName)
        {
            string sErr = "";
            try
            {
                if (!Directory.Exists(sProjectDir)) goto Done;
                foreach (string sSuffix in new string[] { "_AOLClient_Layout.txt", "_Runinfo.txt", Engine.LocalValueFileSuffix })
                {
                    foreach (string sFile in Directory.GetFiles(sProjectDir, "*" + sSuffix))
                    {
                        File.Delete(sFile);
                    }
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Adds a tag of type Signal (7) for each data server signal (SigTIDs.SigName) that has no tag yet, and links them.</summary>
        public string AddSignalTags(string sProjectName, string sConfigDBPathName)
        {
            string sErr = "";
            try
            {
                bool bAdded = false;
                sErr = WithProjectDb(sConfigDBPathName, "", false, xDb =>
                {
                    foreach (string sSig in DataServer.SignalNames)
                    {
                        object xTID = xDb.Scalar("SELECT TID FROM Tags WHERE TagName=@p0", sSig);
                        if (xTID == null)
                        {
                            xDb.Execute("INSERT INTO Tags (TagName, TagType) VALUES (@p0, 7)", sSig);
                            xTID = xDb.Scalar("SELECT TID FROM Tags WHERE TagName=@p0", sSig);
                            bAdded = true;
                        }
                        if (xDb.Scalar("SELECT SigName FROM SigTIDs WHERE SigName=@p0", sSig) == null)
                        {
                            xDb.Execute("INSERT INTO SigTIDs (SigName, TID) VALUES (@p0, @p1)", sSig, xTID);
                            bAdded = true;
                        }
                    }
                });
                if (sErr.Length == 0 && bAdded) TouchModels(sConfigDBPathName, "TAG_ADDED", "SIGTIDS");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string GetCliRS(string sPw, string sProjDBPathName, string sConfigDBNameU, string sSQL, out DataTable rs)
        {
            string sErr = "";
            DataTable dt = null;
            try
            {
                sErr = WithProjectDb(ProjectDbPath(sProjDBPathName, sConfigDBNameU), sPw, true, xDb => { dt = xDb.Query(Db.Rewrite(sSQL)); });
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            rs = dt;
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string CountRs(string sPw, string sProjDBPathName, string sConfigDBNameU, string sSQL, out int nCount)
        {
            string sErr = "";
            int n = 0;
            try
            {
                sErr = WithProjectDb(ProjectDbPath(sProjDBPathName, sConfigDBNameU), sPw, true, xDb => { n = CountOf(xDb, sSQL); });
            }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            nCount = n;
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The database path of (folder or file, database name).</summary>
        private static string ProjectDbPath(string sProjDBPathName, string sConfigDBNameU)
        {
            string s = sProjDBPathName ?? "";
            if (Directory.Exists(s)) s = Path.Combine(s, string.IsNullOrEmpty(sConfigDBNameU) ? FileNames.ConfigDataFileName : sConfigDBNameU);
            return s;
        }

        /// <summary>The value of SELECT COUNT(..) .., else the number of rows.</summary>
        private static int CountOf(Db xDb, string sSql)
        {
            DataTable dt = xDb.Query(Db.Rewrite(sSql));
            if (Regex.IsMatch(sSql, @"^\s*SELECT\s+COUNT\s*\(", RegexOptions.IgnoreCase) && dt.Rows.Count == 1 && dt.Columns.Count >= 1)
                return dt.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[0][0], CultureInfo.InvariantCulture);
            return dt.Rows.Count;
        }
        #endregion

        #region Settings database
        public string GetAOLSettingsRS(string sSQL, out DataTable rs)
        {
            string sErr = "";
            rs = null;
            try { rs = SettingsDb.Query(Db.Rewrite(sSQL)); }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ExecuteNonQueryForAOLSettingsDB(string sSQL)
        {
            return ExecuteNonQueryForAOLSettingsDB(sSQL, null);
        }

        public string ExecuteNonQueryForAOLSettingsDB(string sSQL, object[] arrValue)
        {
            string sErr = "";
            try { SettingsDb.ExecuteInTransaction(new string[] { Db.IsBulkInsert(sSQL) ? sSQL : Db.Rewrite(sSQL) }, new object[][] { arrValue }); }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string ChangeAndConfirmForAOLSettingsDB(string sSQLChange, string sSQLConfirm, int nCountTarget)
        {
            string sErr = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(sSQLChange)) SettingsDb.Execute(Db.Rewrite(sSQLChange));
                if (!string.IsNullOrWhiteSpace(sSQLConfirm))
                {
                    int n = CountOf(SettingsDb, sSQLConfirm);
                    if (n != nCountTarget) sErr = "The change was not confirmed: " + n.ToString(CultureInfo.InvariantCulture) + " counted where " + nCountTarget.ToString(CultureInfo.InvariantCulture) + " were expected (" + sSQLConfirm + ").";
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string CountRsForAOLSettingsDB(string sSQL, out int nCount)
        {
            string sErr = "";
            nCount = 0;
            try { nCount = CountOf(SettingsDb, sSQL); }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string GetConfigInfoForAOLSettingsDB(string sSQL, out object xObj)
        {
            string sErr = "";
            xObj = null;
            try { xObj = SettingsDb.Scalar(Db.Rewrite(sSQL)); }
            catch (Exception ex) { sErr = ex.Message + "\r\nSQL: " + sSQL + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>
        /// Writes the changes of rs (rows added, changed, deleted; read by sSQL from one settings table) to that
        /// table, matching rows by the table's key, and hands back the rows sSQL now reads.
        /// </summary>
        public string CommitCliRSForAOLSettingsDB(string sSQL, ref DataTable rs)
        {
            string sErr = "";
            try
            {
                Match m = Regex.Match(Db.Rewrite(sSQL), @"\bFROM\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
                if (!m.Success) { sErr = "No table in " + sSQL + "."; goto Done; }
                AOLSystemHelper.SchemaTable xTable = AOLServerSchema.GetTable(m.Groups[1].Value);
                if (xTable == null) { sErr = "Table " + m.Groups[1].Value + " is not in the schema."; goto Done; }
                List<string> lstKey = new List<string>();
                foreach (AOLSystemHelper.SchemaField f in xTable.Fields) if (f.Key) lstKey.Add(f.Name);
                if (rs != null)
                {
                    List<string> lstSql = new List<string>();
                    foreach (DataRow dr in rs.Rows)
                    {
                        if (dr.RowState == DataRowState.Unchanged) continue;
                        DataRowVersion xKeyVer = dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                        if (dr.RowState == DataRowState.Modified) xKeyVer = DataRowVersion.Original;
                        List<object> lstVal = new List<object>();
                        List<string> lstCond = new List<string>();
                        foreach (string sKey in lstKey)
                        {
                            if (!rs.Columns.Contains(sKey)) continue;
                            lstCond.Add("[" + sKey + "]=@p" + lstVal.Count.ToString(CultureInfo.InvariantCulture));
                            lstVal.Add(dr[sKey, xKeyVer]);
                        }
                        if (dr.RowState == DataRowState.Deleted)
                        {
                            if (lstCond.Count > 0) SettingsDb.Execute("DELETE FROM [" + xTable.Name + "] WHERE " + string.Join(" AND ", lstCond), lstVal.ToArray());
                            continue;
                        }
                        List<string> lstCol = new List<string>();
                        List<object> lstColVal = new List<object>();
                        foreach (DataColumn c in rs.Columns)
                        {
                            if (AOLServerSchema.ClrType(xTable.Name, c.ColumnName) == null) continue;
                            AOLSystemHelper.SchemaField f = xTable.Fields.Find(x => x.Name.Equals(c.ColumnName, StringComparison.OrdinalIgnoreCase));
                            if (f.Identity && dr.RowState == DataRowState.Added && dr[c] == DBNull.Value) continue;
                            lstCol.Add(f.Name);
                            lstColVal.Add(dr[c]);
                        }
                        if (lstCol.Count == 0) continue;
                        if (dr.RowState == DataRowState.Added)
                        {
                            List<string> lstP = new List<string>();
                            for (int i = 0; i < lstCol.Count; i++) lstP.Add("@p" + i.ToString(CultureInfo.InvariantCulture));
                            SettingsDb.Execute("INSERT INTO [" + xTable.Name + "] ([" + string.Join("], [", lstCol) + "]) VALUES (" + string.Join(", ", lstP) + ")", lstColVal.ToArray());
                        }
                        else if (lstCond.Count > 0)
                        {
                            List<string> lstSet = new List<string>();
                            List<object> lstAll = new List<object>();
                            for (int i = 0; i < lstCol.Count; i++) { lstSet.Add("[" + lstCol[i] + "]=@p" + i.ToString(CultureInfo.InvariantCulture)); lstAll.Add(lstColVal[i]); }
                            List<string> lstCond2 = new List<string>();
                            for (int i = 0; i < lstCond.Count; i++)
                            {
                                lstCond2.Add(lstCond[i].Substring(0, lstCond[i].IndexOf('=')) + "=@p" + (lstAll.Count).ToString(CultureInfo.InvariantCulture));
                                lstAll.Add(lstVal[i]);
                            }
                            SettingsDb.Execute("UPDATE [" + xTable.Name + "] SET " + string.Join(", ", lstSet) + " WHERE " + string.Join(" AND ", lstCond2), lstAll.ToArray());
                        }
                    }
                }
                rs = SettingsDb.Query(Db.Rewrite(sSQL));
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }
        #endregion

        #region Files, registry, licences, languages
        public string CopyFile(string sSourceFilePathName, string sDestinationFilePathName, bool bOverride)
        {
            string sErr = "";
            try
            {
                string sDir = Path.GetDirectoryName(sDestinationFilePathName);
                if (!string.IsNullOrEmpty(sDir)) Directory.CreateDirectory(sDir);
                File.Copy(sSourceFilePathName, sDestinationFilePathName, bOverride);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string DeleteFile(string sFilePathName, out bool bDone)
        {
            string sErr = "";
            bDone = false;
            try
            {
                if (File.Exists(sFilePathName))
                {
                    File.Delete(sFilePathName);
                    bDone = !File.Exists(sFilePathName);
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string PutFileContent(string sFilePathName, Encoding xEncoding, string sFileContent)
        {
            string sErr = "";
            try
            {
                string sDir = Path.GetDirectoryName(sFilePathName);
                if (!string.IsNullOrEmpty(sDir)) Directory.CreateDirectory(sDir);
                File.WriteAllText(sFilePathName, sFileContent ?? "", xEncoding ?? Encoding.UTF8);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The stand-in keeps registry values in its settings database (RegValues).</summary>
        public string SetRegValue(string sPath, string sValueName, string sValue)
        {
            string sErr = "";
            try { SettingsDb.Execute("INSERT OR REPLACE INTO RegValues (Path, Name, Value) VALUES (@p0, @p1, @p2)", sPath ?? "", sValueName ?? "", sValue ?? ""); }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string SetDWORDRegValue(string sPath, string sValueName, int iValue)
        {
            return SetRegValue(sPath, sValueName, iValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Licence queries always refuse: no licence option (0).</summary>
        public string GetLanroVexRTOLicenseOption(out int iLanroVexRTOLicenseOption)
        {
            iLanroVexRTOLicenseOption = 0;
            return "";
        }

        /// <summary>
        /// The culture for server messages (the registry value "ServerCulture" when set, else the server's culture)
        /// as a three-letter Windows name, and the languages installed: English plus each culture with a folder of
        /// satellite resources beside the server.
        /// </summary>
        public string GetLocaleForServerMessagesInRegistryAndAOLInstalledLanguages(out string sThreeLetterNameServerCultureInRegistry, out List<string> lstName, out List<string> lstDisplayName, out List<string> lstThreeLetterWindowsLanguageName)
        {
            string sErr = "";
            sThreeLetterNameServerCultureInRegistry = "";
            lstName = new List<string>();
            lstDisplayName = new List<string>();
            lstThreeLetterWindowsLanguageName = new List<string>();
            try
            {
                List<CultureInfo> lstCulture = new List<CultureInfo> { new CultureInfo("en-US") };
                string sExeDir = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string sDir in Directory.GetDirectories(sExeDir))
                {
                    CultureInfo c;
                    try { c = new CultureInfo(Path.GetFileName(sDir)); } catch (Exception) { continue; }
                    if (c.Name.Length == 0 || Directory.GetFiles(sDir, "*.resources.dll").Length == 0) continue;
                    if (!lstCulture.Exists(k => k.Name == c.Name)) lstCulture.Add(c);
                }
                foreach (CultureInfo c in lstCulture)
                {
                    lstName.Add(c.Name);
                    lstDisplayName.Add(c.DisplayName);
                    lstThreeLetterWindowsLanguageName.Add(c.ThreeLetterWindowsLanguageName);
                }
                object xVal = SettingsDb.Scalar("SELECT Value FROM RegValues WHERE Name='ServerCulture'");
                CultureInfo xServer = CultureInfo.CurrentCulture.Name.Length > 0 ? CultureInfo.CurrentCulture : lstCulture[0];
                if (xVal != null && xVal != DBNull.Value)
                {
                    string sVal = xVal.ToString();
                    CultureInfo c = lstCulture.Find(k => k.Name.Equals(sVal, StringComparison.OrdinalIgnoreCase) || k.ThreeLetterWindowsLanguageName.Equals(sVal, StringComparison.OrdinalIgnoreCase));
                    if (c != null) xServer = c;
                }
                sThreeLetterNameServerCultureInRegistry = xServer.ThreeLetterWindowsLanguageName;
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }
        #endregion
    }
}
