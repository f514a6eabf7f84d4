using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Run time: the run-time forms and data kept across engine loads, messages, the service and its log, the change log.</summary>
    public static partial class AOLGUIUtils
    {
        #region Threads
        /// <summary>Runs fn on the UI thread (the engine calls back on its own threads) and returns its result.</summary>
        private static string OnUIThread(Func<string> fn)
        {
            Dispatcher xDispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (xDispatcher == null || xDispatcher.CheckAccess()) return fn();
            return xDispatcher.Invoke(fn);
        }
        #endregion

        #region Run-time forms and data
        /// <summary>
        /// Closes the run-time forms (pagRTChild screens) of xWindow; with bClearList the run-time
        /// cache (forms list included) and the last-run list are cleared too.
        /// </summary>
        public static string CloseRTForms(bool bClearList, CommonShellWindow xWindow)
        {
            string sErr = "";
            try
            {
                sErr = OnUIThread(() =>
                {
                    xWindow.CloseScreens(s => s.Content is pagRTChild);
                    if (!bClearList) return "";
                    WinAppContent.m_dicLastRunInfo.Clear();
                    return theWinAppContent.RTProjInfo != null ? theWinAppContent.RTProjInfo.ClearCache() : "";
                });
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
        /// Saves what the run time keeps across engine loads: the local values (unless the engine asks,
        /// bCalledFromEng, for it saves them itself) and the last run of each model.
        /// </summary>
        public static string Save_RunTimeInfo(bool bCalledFromEng)
        {
            string sErr = "";
            try
            {
                if (theWinAppContent.m_TheEngine == null || theWinAppContent.ClientObjForEngine == null) goto Done;
                if (!bCalledFromEng && (sErr = theWinAppContent.SaveLocalValue()).Length > 0) goto Done;
                sErr = theWinAppContent.SaveLastRunInfo(bCalledFromEng);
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
        /// Loads the run-time information of the loaded engine: the main window's own routine
        /// (IAOLMainWindow.Load_RunTimeInfo), called on its UI thread.
        /// </summary>
        public static string Load_RunTimeInfo(bool bCalledFromEng)
        {
            string sErr = "";
            try
            {
                if (theWinAppContent.m_AOLMainWindow != null)
                    sErr = OnUIThread(() => theWinAppContent.m_AOLMainWindow.Load_RunTimeInfo(bCalledFromEng));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Shows why the engine load was denied (instead of the load error); "" once shown.</summary>
        public static string DisplayDenialMessage(Window xOwner, string sDenialMessage)
        {
            string sErr = "";
            try
            {
                AOLMessage.Show(xOwner, "The engine could not be loaded:\r\n" + sDenialMessage);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion

        #region Messages
        /// <summary>
        /// Shows a message: modelessly when it comes from the engine (bCalledFromEng; the engine must
        /// not wait for the user), else in a message box of the main window. It also goes to the
        /// messages kept for the control panels.
        /// </summary>
        public static void IssueMessage(bool bCalledFromEng, string sMessage)
        {
            if (string.IsNullOrEmpty(sMessage)) return;
            m_PersistedMessageQueue.Enqueue(sMessage);
            if (bCalledFromEng)
                NonModalMsgBox(sMessage);
            else
                OnUIThread(() => { AOLMessage.Show(GetMainShellWindow(), sMessage); return ""; });
        }

        /// <summary>Shows sMessage in a modeless window (from any thread).</summary>
        public static void NonModalMsgBox(string sMessage)
        {
            Dispatcher xDispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            Action show = () => KeepModelessWindow(ShowTextWindow(GetMainShellWindow(), AOLConstants.MSG_TITLE, sMessage, false));
            if (xDispatcher == null || xDispatcher.CheckAccess()) show();
            else xDispatcher.BeginInvoke(show);
        }
        #endregion

        #region Service and logs
        /// <summary>
        /// Whether the AlbeDex service runs on this machine (bRunning). The user is told when it does
        /// not run, and warned when its interactive substitute runs in its place.
        /// </summary>
        public static string CheckServiceStatus(Window xOwner, out bool bRunning)
        {
            string sErr = "";
            bRunning = false;
            try
            {
                bool bTurnedOff, bService;
                string sMsg;
                int nErrCode;
                AOLServiceRunnerEnum eRunner;
                if ((sErr = ServiceUtils.GetAOLServiceStatus(out bTurnedOff, out sMsg, out nErrCode, out eRunner)).Length > 0) goto Done;
                bRunning = !bTurnedOff;
                if (bTurnedOff)
                {
                    AOLMessage.Show(xOwner, string.Format(AOLLocalization.Properties.Resources.ServiceIsCurrentlyNotRunningPleaseStartThisServiceFirstIfThisServiceCannotAutomaticallyStBBB, AppUtils.ProductName));
                    goto Done;
                }
                if ((sErr = ServiceUtils.IsAOLServiceRunning(out bService)).Length > 0) goto Done;
                if (!bService)
                    AOLMessage.Show(xOwner, string.Format(AOLLocalization.Properties.Resources.IsCurrentlyUsedAsASubstituteForServiceWeStronglyRecommendThatYouSwitchToUseServiceForProjBBB,
                        FileNames.AOLServiceInteractiveCMDNNN_Exe, AppUtils.ProductName, AppUtils.ProductName, AppUtils.ProductName));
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
        /// Shows the AlbeDex service log (AOLSysWorkDir\AOLService.log): read here when no project is
        /// connected (bNoProject) or the server is this machine, else through the project's server.
        /// </summary>
        public static void OnServiceLog(bool bNoProject)
        {
            string sErr = "";
            try
            {
                string sFile = Path.Combine(AppContentBase.AOLSysWorkDir, FileNames.ServiceLogFileName);
                string sContent;
                if (bNoProject || theWinAppContent.IsLocalServer)
                {
                    if (!File.Exists(sFile))
                    {
                        sErr = "The service log " + sFile + " does not exist.";
                        goto Done;
                    }
                    using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader sr = new StreamReader(fs))
                        sContent = sr.ReadToEnd();
                }
                else if ((sErr = theWinAppContent.TheConfigObj.GetFileContentFromProjectTopDir(sFile, out sContent)).Length > 0) goto Done;
                KeepModelessWindow(ShowTextWindow(GetMainShellWindow(), AppUtils.ProductName + " service log", sContent, false));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetMainShellWindow(), sErr);
            }
        }

        /// <summary>Shows the change log sLog (tab-separated, first line the header, as WinAppContent.GetChangeLog gives it) under sTitle.</summary>
        public static void OnViewChangeLog(Window xOwner, string sTitle, string sLog)
        {
            string sErr = "";
            DataTable dt;
            try
            {
                if ((sErr = AOLGUILogic.ParseDelimitedText(sLog, '\t', out dt)).Length > 0) goto Done;
                KeepModelessWindow(ShowTableWindow(xOwner, sTitle, dt.Rows.Count.ToString() + " change(s)", dt, false));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(xOwner, sErr);
            }
        }
        #endregion
    }
}
