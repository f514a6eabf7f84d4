using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// File and folder helpers. Lists of files and folders travel as two ';'-separated strings of
    /// the same length: the names and their types, "File" or "Folder".
    /// </summary>
    public static class FileFolderUtils
    {
        #region Members
        /// <summary>The type of a file in a names/types list.</summary>
        public const string TypeFile = "File";
        /// <summary>The type of a folder in a names/types list.</summary>
        public const string TypeFolder = "Folder";
        #endregion

        #region Files
        /// <summary>Writes sContent to sFileName (UTF-8, no byte order mark), creating its folder when needed.</summary>
        public static string PutFileContent(string sFileName, string sContent)
        {
            return PutFileContentWithEncoding(sFileName, new UTF8Encoding(false), sContent);
        }

        /// <summary>Writes sContent to sFileName in xEncoding, creating its folder when needed.</summary>
        public static string PutFileContentWithEncoding(string sFileName, Encoding xEncoding, string sContent)
        {
            string sErr = "";
            try
            {
                string sDir = Path.GetDirectoryName(Path.GetFullPath(sFileName));
                if (!string.IsNullOrEmpty(sDir) && !Directory.Exists(sDir)) Directory.CreateDirectory(sDir);
                File.WriteAllText(sFileName, sContent ?? "", xEncoding ?? Encoding.Default);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Splits a path into its last part (the file name, or the last folder) and the folder that
        /// holds it, e.g. "C:\Proj\OffLine\Col.bkp" gives "Col.bkp" and "C:\Proj\OffLine".
        /// </summary>
        public static string DividePath(string sPathName, out string sFileName, out string sFolder)
        {
            string sErr = "";
            sFileName = "";
            sFolder = "";
            try
            {
                string s = (sPathName ?? "").Trim().TrimEnd('\\', '/');
                if (s.Length == 0)
                {
                    sErr = "The path is empty.";
                }
                else
                {
                    int iPos = s.LastIndexOfAny(new char[] { '\\', '/' });
                    sFileName = iPos >= 0 ? s.Substring(iPos + 1) : s;
                    sFolder = iPos >= 0 ? s.Substring(0, iPos) : "";
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Seconds to wait after a model file was opened, from the size of the file sModelName in
        /// sFolder: 5 seconds, plus 1 second for every started MB.
        /// </summary>
        public static string GetSecondsToWaitAfterOpenedModelFileFromFileSize(string sFolder, string sModelName, out int iWaitTime)
        {
            string sErr = "";
            iWaitTime = 0;
            try
            {
                string sFile = Path.Combine(sFolder ?? "", sModelName ?? "");
                FileInfo xInfo = new FileInfo(sFile);
                if (!xInfo.Exists)
                {
                    sErr = "The model file " + sFile + " does not exist.";
                }
                else
                {
                    const long lMB = 1024L * 1024L;
                    iWaitTime = 5 + (int)((xInfo.Length + lMB - 1) / lMB);
                }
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

        #region Folders
        /// <summary>Copies the folder sSource with all its files and subfolders to sTarget (created when missing; files there are overwritten).</summary>
        public static string CopyFolder(string sSource, string sTarget)
        {
            string sErr = "";
            try
            {
                if (!Directory.Exists(sSource))
                {
                    sErr = "The folder " + sSource + " does not exist.";
                    goto Done;
                }
                string sSourceFull = Path.GetFullPath(sSource).TrimEnd(Path.DirectorySeparatorChar);
                string sTargetFull = Path.GetFullPath(sTarget).TrimEnd(Path.DirectorySeparatorChar);
                if ((sTargetFull + Path.DirectorySeparatorChar).StartsWith(sSourceFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    sErr = "The folder " + sTarget + " lies inside " + sSource + ".";
                    goto Done;
                }
                Directory.CreateDirectory(sTargetFull);
                foreach (string sDir in Directory.GetDirectories(sSourceFull, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(sTargetFull, sDir.Substring(sSourceFull.Length + 1)));
                }
                foreach (string sFile in Directory.GetFiles(sSourceFull, "*", SearchOption.AllDirectories))
                {
                    File.Copy(sFile, Path.Combine(sTargetFull, sFile.Substring(sSourceFull.Length + 1)), true);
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
        /// Narrows a names/types list: keeps the entries whose name matches one of the masks in
        /// sFilter (wildcards * and ?, several masks separated by ';' or ','; empty = all, case-blind),
        /// and drops the folders when bFileOnly.
        /// </summary>
        public static string FilterFileFolderList(string sFilter, bool bFileOnly, ref string sNames, ref string sTypes)
        {
            string sErr = "";
            try
            {
                string[] arrNames = (sNames ?? "").Length == 0 ? new string[0] : sNames.Split(';');
                string[] arrTypes = (sTypes ?? "").Length == 0 ? new string[0] : sTypes.Split(';');
                if (arrNames.Length != arrTypes.Length)
                {
                    sErr = "The list holds " + arrNames.Length.ToString() + " names but " + arrTypes.Length.ToString() + " types.";
                    goto Done;
                }

                List<Regex> lstMask = new List<Regex>();
                foreach (string sMask in (sFilter ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (sMask.Trim().Length == 0) continue;
                    string sPattern;
                    sErr = StringUtils.FilterToPattern(sMask, out sPattern);
                    if (sErr.Length > 0) goto Done;
                    lstMask.Add(new Regex(sPattern, RegexOptions.IgnoreCase));
                }

                List<string> lstNames = new List<string>();
                List<string> lstTypes = new List<string>();
                for (int i = 0; i < arrNames.Length; i++)
                {
                    if (bFileOnly && arrTypes[i].Trim().Equals(TypeFolder, StringComparison.OrdinalIgnoreCase)) continue;
                    bool bMatch = lstMask.Count == 0;
                    foreach (Regex xMask in lstMask)
                    {
                        if (xMask.IsMatch(arrNames[i])) { bMatch = true; break; }
                    }
                    if (!bMatch) continue;
                    lstNames.Add(arrNames[i]);
                    lstTypes.Add(arrTypes[i]);
                }
                sNames = string.Join(";", lstNames);
                sTypes = string.Join(";", lstTypes);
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
