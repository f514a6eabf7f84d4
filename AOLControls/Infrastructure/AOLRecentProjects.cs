/*
 * Keeps the user's recently opened projects as a newest-first list in a text file. Add reads the
 * current list through Load, removes any earlier entry for the same server and project, puts the
 * new entry first, trims the list to MaxCount and rewrites the whole file. Both methods report
 * failure by returning an error text with the routine name instead of throwing; an empty string
 * means success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AOLUtils;

namespace BelneLia.AlbeDex.Infrastructure
{
    /// <summary>A project the user opened: server, project and whether it was checked out for edit.</summary>
    public class AOLRecentProject
    {
        public string ServerName { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public bool CheckOutForEdit { get; set; }

        public override string ToString()
        {
            return ProjectName + " (" + ServerName + ")";
        }
    }

    /// <summary>
    /// The user's recently opened projects, newest first, kept in a text file under the user's
    /// application data folder (one "server|project|checkout" a line).
    /// </summary>
    public static class AOLRecentProjects
    {
        public const int MaxCount = 10;

        /// <summary>The file of the list; tests may point it elsewhere.</summary>
        public static string FilePathName { get; set; } = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppUtils.ProductName), "RecentProjects.txt");

        /// <summary>The list, newest first; empty when nothing was opened yet.</summary>
        public static string Load(out List<AOLRecentProject> lstRecent)
        {
            string sErr = "";
            lstRecent = new List<AOLRecentProject>();
            try
            {
                // A missing file is not an error: the list stays empty and the returned text stays
                // empty.
                if (!File.Exists(FilePathName)) goto Cleanup;
                foreach (string sLine in File.ReadAllLines(FilePathName))
                {
                    string[] arrPart = sLine.Split(AOLConstants.CharArrayVerticalBar);
                    // A line that doesn't split into exactly three parts, or that has a blank
                    // server or project, is skipped without an error.
                    if (arrPart.Length != 3 || arrPart[0].Trim().Length == 0 || arrPart[1].Trim().Length == 0) continue;
                    bool bCheckOut;
                    // A flag that doesn't parse leaves bCheckOut false, so the entry is still
                    // kept.
                    bool.TryParse(arrPart[2].Trim(), out bCheckOut);
                    lstRecent.Add(new AOLRecentProject { ServerName = arrPart[0].Trim(), ProjectName = arrPart[1].Trim(), CheckOutForEdit = bCheckOut });
                }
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

        /// <summary>Puts the project at the top of the list (once), keeping at most MaxCount entries.</summary>
        public static string Add(string sServerName, string sProjectName, bool bCheckOutForEdit)
        {
            string sErr = "";
            List<AOLRecentProject> lstRecent;
            try
            {
                // If the file can't be read, Add stops here and doesn't overwrite the file with
                // only the new entry.
                sErr = Load(out lstRecent);
                if (sErr.Length > 0) goto Cleanup;
                // The match ignores case, so "SRV" and "srv" name the same project; the new
                // spelling and checkout flag replace the old ones.
                lstRecent.RemoveAll(x => string.Equals(x.ServerName, sServerName, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(x.ProjectName, sProjectName, StringComparison.InvariantCultureIgnoreCase));
                lstRecent.Insert(0, new AOLRecentProject { ServerName = sServerName, ProjectName = sProjectName, CheckOutForEdit = bCheckOutForEdit });
                // Example: with 10 stored entries, inserting an eleventh gives Count 11, and
                // RemoveRange(10, 1) drops the oldest.
                if (lstRecent.Count > MaxCount)
                    lstRecent.RemoveRange(MaxCount, lstRecent.Count - MaxCount);
                var lstLine = new List<string>();
                foreach (AOLRecentProject x in lstRecent)
                    lstLine.Add(x.ServerName + "|" + x.ProjectName + "|" + x.CheckOutForEdit.ToString());
                // The folder may not exist on first use; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePathName));
                File.WriteAllLines(FilePathName, lstLine);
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
    }
}
