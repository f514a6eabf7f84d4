// The library's one short example: connects a WinAppContent to a project on a project server, adds a tag,
// commits its description and prints the tags read back from the server.
//   mono AlbeDexExample.exe <server> <project> <password> <tag name> [<description>]
// The server's port comes from the app setting AOLServerPort, else the environment variable AOLSERVER_PORT (default 8087).
using System;
using System.Collections.Generic;
using System.Reflection;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using AlbeDex.WindowsClientAppContent;

namespace AlbeDex.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: AlbeDexExample.exe <server> <project> <password> <tag name> [<description>]");
                return 2;
            }
            string sErr = Run(args[0], args[1], args[2], args[3], args.Length > 4 ? args[4] : "");
            if (sErr.Length > 0)
            {
                Console.Error.WriteLine(sErr);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Connects to project sProjectName on sServerName (registering it with password sPw when the server does
        /// not list it), adds the tag sTagName, commits its description and prints the project's tags.
        /// </summary>
        private static string Run(string sServerName, string sProjectName, string sPw, string sTagName, string sDescription)
        {
            string sErr = "";
            IAOLDCom xDCom;
            IAOLConfig xConfig;
            List<string> lstProjectName;
            int iTID, nCount;
            try
            {
                // register the project when the server does not list it...
                sErr = RemotingUtils.GetDComObjectOnServer(sServerName, out xDCom);
                if (sErr.Length > 0) goto Finished;
                sErr = xDCom.GetProjectNameList(out lstProjectName);
                if (sErr.Length > 0) goto Finished;
                if (!lstProjectName.Exists(s => s.Equals(sProjectName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    sErr = xDCom.RegProject(AOLAppTypeEnum.AlbeDex, "", sProjectName, sPw);
                    if (sErr.Length > 0) goto Finished;
                    Console.WriteLine("Registered project " + sProjectName + " on " + sServerName + ".");
                }

                // connect (checked out for edit) and load the client's cache...
                sErr = AppContentBase.ConnectToProject(sServerName, sProjectName, sPw, true, out xConfig);
                if (sErr.Length > 0) goto Finished;
                Console.WriteLine("Connected to " + AppContentBase.ProjectName + " (" + AppContentBase.ProjectTopDir + ").");

                WinAppContent xContent = new WinAppContent(AOLAppTypeEnum.AlbeDex);
                xContent.TheConfigObj = xConfig;
                xContent.Pw = sPw;
                sErr = xContent.GetGUIOptions();
                if (sErr.Length > 0) goto Finished;
                sErr = xContent.InitCache(true, false);
                if (sErr.Length > 0) goto Finished;

                // the jobs: add the tag (a name neither blank nor taken), commit its description (at once or as a pending change)...
                sErr = xContent.ValidateTagName(sTagName, out sTagName);
                if (sErr.Length > 0) goto Finished;
                sErr = xContent.AddATag(sTagName, out iTID);
                if (sErr.Length > 0) goto Finished;
                Console.WriteLine("Added tag " + sTagName + " (TID " + iTID + ").");
                sErr = xContent.CommitChange("Tags", "Description", iTID.ToString(), "", sDescription);
                if (sErr.Length > 0) goto Finished;
                sErr = xContent.CommitChangesToDB(out nCount);
                if (sErr.Length > 0) goto Finished;

                // ...and read the tag list back from the server
                sErr = xContent.GetTagList(false);
                if (sErr.Length > 0) goto Finished;
                Console.WriteLine(xContent.TheProjInfo.theTagGroup.dicTag.Count + " tag(s):");
                foreach (Tag xTag in xContent.TheProjInfo.theTagGroup.dicTag.Values)
                {
                    object xDescription;
                    sErr = xTag.GetProp("Description", out xDescription);
                    if (sErr.Length > 0) goto Finished;
                    Console.WriteLine("  " + xTag.TID + "\t" + xTag.TagName.GetStringValue() + "\t" + Convert.ToString(xDescription));
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Finished:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
