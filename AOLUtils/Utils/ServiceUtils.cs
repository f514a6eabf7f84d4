using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>
    /// The state of the project server (the AOL service) on this machine, from the processes that
    /// run here: the service program, or its interactive substitute (FileNames.AOLServiceInteractiveCMDNNN_Exe).
    /// </summary>
    public static class ServiceUtils
    {
        /// <summary>The program of the AOL service (the project server).</summary>
        public const string AOLServiceExe = "AOLServer.exe";

        /// <summary>Whether the AOL service program runs on this machine.</summary>
        public static string IsAOLServiceRunning(out bool bRunning)
        {
            string sErr = "";
            bRunning = false;
            try
            {
                bRunning = IsProgramRunning(AOLServiceExe);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>Whether the interactive substitute of the service runs on this machine.</summary>
        public static string IsIneractiveServiceRunning(out bool bRunning)
        {
            string sErr = "";
            bRunning = false;
            try
            {
                bRunning = IsProgramRunning(FileNames.AOLServiceInteractiveCMDNNN_Exe);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// The state of the AOL service on this machine: bTurnedOff when neither the service nor its
        /// interactive substitute runs. sMsg and nErrCode (0) carry no problem when the state could be read.
        /// </summary>
        public static string GetAOLServiceStatus(out bool bTurnedOff, out string sMsg, out int nErrCode, out AOLServiceRunnerEnum eRunner)
        {
            string sErr = "";
            bool bService, bInteractive;
            bTurnedOff = true;
            sMsg = "";
            nErrCode = 0;
            eRunner = AOLServiceRunnerEnum.COM;
            try
            {
                if ((sErr = IsAOLServiceRunning(out bService)).Length > 0) goto Done;
                if ((sErr = IsIneractiveServiceRunning(out bInteractive)).Length > 0) goto Done;
                bTurnedOff = !bService && !bInteractive;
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

        /// <summary>Whether a process of the program sExe (file name, with or without ".exe") runs here.</summary>
        private static bool IsProgramRunning(string sExe)
        {
            string sName = Path.GetFileNameWithoutExtension(sExe ?? "");
            if (sName.Length == 0) return false;
            Process[] arr = Process.GetProcessesByName(sName);
            bool bFound = arr.Length > 0;
            foreach (Process p in arr) p.Dispose();
            return bFound;
        }
    }
}
