using System;
using System.Reflection;

using AOLUtils;
using AlbeDex.WindowsClientAppContent;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>Runs every check of WinAppContent.ConfigDBConsistencyCheck and collects its messages (no WPF).</summary>
    public static class ConfigCheckRunner
    {
        /// <summary>
        /// Runs all consistency checks of the connected project (fixing what they find when bDoFix).
        /// nProblems = the bad records found in all; sLog = the check's messages, one a line.
        /// </summary>
        public static string Run(WinAppContent xContent, bool bDoFix, out int nProblems, out string sLog)
        {
            string sErr = "";
            AOLMessageQueue xQueue = new AOLMessageQueue();
            ICallBackAgent xAgent = new CallBackAgent();
            int[] arrFound;
            string[] arrMsg;
            int nMsg;
            nProblems = 0;
            sLog = "";
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Cleanup;
                }

                // a run with no check selected tells how many checks there are
                sErr = xContent.ConfigDBConsistencyCheck(null, null, null, false, out arrFound);
                if (sErr.Length > 0) goto Cleanup;

                bool[] arrSelected = new bool[arrFound.Length];
                for (int i = 0; i < arrSelected.Length; i++) arrSelected[i] = true;

                xAgent.MessageQueue = xQueue;
                string sErrCheck = xContent.ConfigDBConsistencyCheck(null, xAgent, arrSelected, bDoFix, out arrFound);

                sErr = xQueue.GetAllElements(out arrMsg, out nMsg);
                if (sErr.Length > 0) goto Cleanup;
                sLog = string.Join("\r\n", arrMsg);

                sErr = sErrCheck;
                if (sErr.Length > 0) goto Cleanup;
                foreach (int n in arrFound) nProblems += n;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            xAgent.MessageQueue = null;
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
