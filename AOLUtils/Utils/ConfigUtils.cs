using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BelneLia.AspenCxs;

namespace AOLUtils
{
    /// <summary>
    /// Configuration work done in the client: the project's work folder for files the server
    /// reads (BULK INSERT), and the offline-to-online conversion of a model in the simulator case.
    /// The AI blocks of a case are its blocks that have a configuration file
    /// "AIBlocks\&lt;block name&gt;.xml" beside the case file.
    /// </summary>
    public static class ConfigUtils
    {
        #region Members
        /// <summary>The folder, beside the case file, that holds the AI block configuration files.</summary>
        public const string AIBlockFolderName = "AIBlocks";

        /// <summary>The case the last OffToOnInsimulator worked on (left open for reading its AI blocks).</summary>
        public static CxsCase m_CxsCase = null;

        /// <summary>The AI block configuration files (full paths) the last OffToOnInsimulator found.</summary>
        public static List<string> m_lstPathToAIBlock = new List<string>();
        #endregion

        #region Folders
        /// <summary>
        /// The project's "Config" work folder under the system work folder:
        /// AOLSysWorkDir\&lt;project name made folder-safe&gt;\Config. The files the server reads
        /// (BULK INSERT data and format files) are written there.
        /// </summary>
        public static string AOLSysWorkDirModifiedProjectNameConfig
        {
            get
            {
                string sProject = AppContentBase.ProjectName ?? "";
                StringBuilder sb = new StringBuilder(sProject.Length);
                char[] arrInvalid = Path.GetInvalidFileNameChars();
                foreach (char c in sProject) sb.Append(Array.IndexOf(arrInvalid, c) >= 0 || c == '\\' || c == '/' || c == ':' ? '_' : c);
                string sFolder = sb.ToString().Trim();
                if (sFolder.Length == 0) sFolder = "_NoProject";
                return Path.Combine(AppContentBase.AOLSysWorkDir, sFolder, "Config");
            }
        }
        #endregion

        #region Offline to online
        /// <summary>
        /// Converts model iMID from offline to online in the simulator: opens the offline model file
        /// (ModelPath\ModelName, or the project's OffLine folder) in xCxsCase, has the server copy it
        /// (with its AI block folder) to OnLine\&lt;model folder&gt; (and to Hist\&lt;model folder&gt;
        /// when bGenBoth), and collects the AI block configuration files into m_lstPathToAIBlock,
        /// reporting progress to xCallBackAgent's queue in batches of iMaxNumberOfNodesPerBatch blocks.
        /// The case stays open (m_CxsCase) when bKeepCaseOpen, else it is closed at the end.
        /// </summary>
        public static string OffToOnInsimulator(ProjInfo xProjInfo, UnitsGroup xUnitsGroup, CxsCase xCxsCase, IAOLConfig xConfig,
            string sClientFolder, bool bGenBoth, int iMID, int iMaxNumberOfNodesPerBatch, ref ICallBackAgent xCallBackAgent, bool bKeepCaseOpen)
        {
            string sErr = "";
            List<string> lstPath;
            m_lstPathToAIBlock.Clear();
            m_CxsCase = null;
            try
            {
                if (xProjInfo == null || xCxsCase == null || xConfig == null)
                {
                    sErr = "The project information, the simulator case and the configuration object are all needed.";
                    goto Done;
                }
                Model xModel;
                if (!xProjInfo.theModelGroup.dicModel.TryGetValue(iMID.ToString(), out xModel))
                {
                    sErr = "No model has the MID " + iMID.ToString() + ".";
                    goto Done;
                }
                string sModelName = xModel.ModelName.GetStringValue();
                string sOffDir = xModel.ModelPath.GetStringValue();
                if (string.IsNullOrEmpty(sOffDir)) sOffDir = Path.Combine(AppContentBase.ProjectTopDir, "OffLine");
                string sOffFile = Path.Combine(sOffDir, sModelName);

                Post(xCallBackAgent, "Opening " + sOffFile);
                if (!string.Equals(xCxsCase.CasePath, Path.GetFullPath(sOffFile), StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(xCxsCase.CasePath) && (sErr = xCxsCase.Close()).Length > 0) goto Done;
                    if ((sErr = xCxsCase.Open(sOffFile)).Length > 0) goto Done;
                }

                if ((sErr = CollectAIBlockCfgFiles(xCxsCase, out lstPath)).Length > 0) goto Done;

                string sModelFolder;
                if ((sErr = StringUtils.ModelNameToModelFolderName(sModelName, out sModelFolder)).Length > 0) goto Done;
                List<string> lstTarget = new List<string> { Path.Combine(AppContentBase.ProjectTopDir, "OnLine", sModelFolder) };
                if (bGenBoth) lstTarget.Add(Path.Combine(AppContentBase.ProjectTopDir, "Hist", sModelFolder));
                string sNames = sModelName;
                string sTypes = FileFolderUtils.TypeFile;
                if (lstPath.Count > 0)
                {
                    sNames += ";" + AIBlockFolderName;
                    sTypes += ";" + FileFolderUtils.TypeFolder;
                }
                foreach (string sTarget in lstTarget)
                {
                    Post(xCallBackAgent, "Copying " + sModelName + " to " + sTarget);
                    if ((sErr = xConfig.CopyFilesAndFolders(sNames, sTypes, sOffDir, sTarget)).Length > 0) goto Done;
                }

                int iBatch = iMaxNumberOfNodesPerBatch > 0 ? iMaxNumberOfNodesPerBatch : Math.Max(1, lstPath.Count);
                for (int i = 0; i < lstPath.Count; i += iBatch)
                {
                    int iLast = Math.Min(lstPath.Count, i + iBatch);
                    List<string> lstBlock = new List<string>();
                    for (int j = i; j < iLast; j++) lstBlock.Add(Path.GetFileNameWithoutExtension(lstPath[j]));
                    Post(xCallBackAgent, "AI blocks " + (i + 1).ToString() + "-" + iLast.ToString() + " of " + lstPath.Count.ToString() + ": " + string.Join(", ", lstBlock));
                    m_lstPathToAIBlock.AddRange(lstPath.GetRange(i, iLast - i));
                }
                Post(xCallBackAgent, "Offline to online done for " + sModelName + ".");

                m_CxsCase = xCxsCase;
                if (!bKeepCaseOpen && (sErr = xCxsCase.Close()).Length > 0) goto Done;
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

        /// <summary>Puts a progress message in the callback agent's queue, if it has one.</summary>
        private static void Post(ICallBackAgent xCallBackAgent, string sMessage)
        {
            if (xCallBackAgent == null) return;
            AOLMessageQueue xQueue = xCallBackAgent.MessageQueue;
            if (xQueue != null) xQueue.Enqueue(sMessage);
        }
        #endregion

        #region AI blocks
        /// <summary>The AI block configuration files (full paths, in block order) of the open case xCase.</summary>
        internal static string CollectAIBlockCfgFiles(CxsCase xCase, out List<string> lstPath)
        {
            string sErr = "";
            lstPath = new List<string>();
            try
            {
                if (xCase == null || string.IsNullOrEmpty(xCase.CasePath))
                {
                    sErr = "No simulator case is open.";
                    goto Done;
                }
                string sDir = Path.Combine(Path.GetDirectoryName(xCase.CasePath), AIBlockFolderName);
                foreach (string sBlock in xCase.GetBlockNames())
                {
                    string sFile = Path.Combine(sDir, sBlock + ".xml");
                    if (File.Exists(sFile)) lstPath.Add(sFile);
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
        /// The contents (XML text) of the AI block configuration files lstPath, in the same order; a
        /// relative path is taken from the AI block folder of the case xCase.
        /// </summary>
        internal static string ReadAIBlockCfgFiles(CxsCase xCase, List<string> lstPath, out List<string> lstXML)
        {
            string sErr = "";
            lstXML = new List<string>();
            try
            {
                if (lstPath == null) goto Done;
                foreach (string sPath in lstPath)
                {
                    string sFile = sPath ?? "";
                    if (!Path.IsPathRooted(sFile))
                    {
                        if (xCase == null || string.IsNullOrEmpty(xCase.CasePath))
                        {
                            sErr = "No simulator case is open to find " + sFile + ".";
                            goto Done;
                        }
                        sFile = Path.Combine(Path.GetDirectoryName(xCase.CasePath), AIBlockFolderName, sFile);
                    }
                    if (!File.Exists(sFile))
                    {
                        sErr = "The AI block configuration file " + sFile + " does not exist.";
                        goto Done;
                    }
                    lstXML.Add(File.ReadAllText(sFile));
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
        #endregion
    }
}
