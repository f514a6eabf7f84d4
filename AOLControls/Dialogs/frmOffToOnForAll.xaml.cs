/*
 * Runs the off-line to on-line conversion of all models on a background thread, while a 500 ms
 * DispatcherTimer on the UI thread polls the server's message queue into txtLog. btnRun_Click
 * reads the check boxes, disables Run and Close, and starts both the thread and the timer. Once
 * the thread has ended, Timer_Tick stops the timer, enables the buttons again and, if the worker
 * returned no error, stores the AI block configuration paths for each model. The worker writes
 * m_sWorkerResult, m_dicModel and m_dicPathToAIBlock; the UI thread reads them only after IsAlive
 * has turned false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Converts every model of the project from off-line to on-line (WinAppContent.OffToOnForAllModels)
    /// on a worker thread and shows the server's progress messages; the AI block configuration paths
    /// the conversion found are stored in the Models table.
    /// </summary>
    public partial class frmOffToOnForAll : Window
    {
        #region Fields
        /// <summary>
        /// Non-null while a run is in progress. Timer_Tick sets it to null at the end, which also
        /// lets Run start again and lets the window close.
        /// </summary>
        private Thread m_Worker;
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Written by the worker; empty means the conversion succeeded.
        /// </summary>
        private string m_sWorkerResult = "";
        /// <summary>
        /// Keyed by model key; each value is a pair passed on as Item1 and as Item2 cast to
        /// ModelTypeEnum.
        /// </summary>
        private Dictionary<string, Tuple<string, short>> m_dicModel;
        /// <summary>
        /// The configuration paths found for each key, matched to m_dicModel by the same key.
        /// </summary>
        private Dictionary<string, List<string>> m_dicPathToAIBlock;
        #endregion

        public frmOffToOnForAll()
        {
            InitializeComponent();
        }

        #region Handlers
        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                // A second click while the worker exists does nothing.
                if (m_Worker != null) goto CleanUp;
                // The check boxes are read here on the UI thread and captured by the lambda,
                // because WPF controls may only be read on their own thread.
                bool bDoCopy = chkCopy.IsChecked == true;
                bool bCheckDanglingVar = chkDangling.IsChecked == true;
                short iVarListFlag = (short)(chkVarList.IsChecked == true ? 1 : 0);

                btnRun.IsEnabled = btnClose.IsEnabled = false;
                txtLog.Clear();
                txtStatus.Text = "Converting the models...";
                m_sWorkerResult = "";
                m_Worker = new Thread(() =>
                {
                    Dictionary<string, List<string>> dicAIBlockCfgXML;
                    try
                    {
                        m_sWorkerResult = AOLGUIUtils.theWinAppContent.OffToOnForAllModels(bDoCopy, bCheckDanglingVar, iVarListFlag,
                            out m_dicModel, out m_dicPathToAIBlock, out dicAIBlockCfgXML);
                    }
                    catch (Exception ex)
                    {
                        m_sWorkerResult = ex.Message + "\r\n" + ex.StackTrace;
                    }
                });
                // A background thread does not keep the process alive if the application exits
                // during a run.
                m_Worker.IsBackground = true;
                // The timer is bound to this window's Dispatcher, so Timer_Tick runs on the UI
                // thread and may update the controls.
                m_Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, Timer_Tick, Dispatcher);
                m_Worker.Start();
                m_Timer.Start();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Shows the queued progress messages; when the worker is done, finishes the run.</summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            string sErr = "";
            try
            {
                // IsAlive is read before the queue is drained, so the final tick also shows every
                // message posted before the thread ended.
                bool bDone = !m_Worker.IsAlive;
                // a failed read of the progress messages is shown in the status line, not in a message box per tick
                string sErrMsg = ShowMessages();
                if (sErrMsg.Length > 0) txtStatus.Text = sErrMsg;
                if (!bDone) goto CleanUp;

                m_Timer.Stop();
                // Setting this to null lets Window_Closing allow closing and lets btnRun_Click
                // start a new run.
                m_Worker = null;
                btnRun.IsEnabled = btnClose.IsEnabled = true;
                sErr = m_sWorkerResult;
                if (sErr.Length > 0)
                {
                    txtStatus.Text = "The conversion failed.";
                    goto CleanUp;
                }
                // The paths are stored only after the worker reported success.
                sErr = StoreAIBlockPaths();
                txtStatus.Text = sErr.Length > 0 ? "The conversion is done; storing the AI block paths failed." : "The conversion is done.";
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // the conversion runs on the server; the window stays until it is done
            if (m_Worker != null) e.Cancel = true;
        }
        #endregion

        #region Work
        private string ShowMessages()
        {
            string[] arrMsg;
            int nMsg;
            // Empties the server's queue of progress messages; only the first nMsg entries of
            // arrMsg are used.
            string sErr = AOLGUIUtils.theWinAppContent.GetAllElementsFromOff2OnMsgQueue(out arrMsg, out nMsg);
            if (sErr.Length == 0 && arrMsg != null)
            {
                for (int i = 0; i < nMsg; i++) txtLog.AppendText(arrMsg[i] + "\r\n");
                // Scrolls only when lines were added, so a quiet tick leaves the view where the
                // user put it.
                if (nMsg > 0) txtLog.ScrollToEnd();
            }
            return sErr;
        }

        /// <summary>Stores the AI block configuration paths found for each model (UpdatePathToAIBlockCfgXMLInModelsTable).</summary>
        private string StoreAIBlockPaths()
        {
            string sErr = "";
            try
            {
                // Nothing is stored when the worker did not fill either dictionary.
                if (m_dicModel == null || m_dicPathToAIBlock == null) goto CleanUp;
                foreach (KeyValuePair<string, List<string>> kv in m_dicPathToAIBlock)
                {
                    Tuple<string, short> xModel;
                    // Keys with no paths, or with no matching model, are skipped.
                    if (kv.Value == null || kv.Value.Count == 0 || !m_dicModel.TryGetValue(kv.Key, out xModel)) continue;
                    sErr = AOLGUIUtils.theWinAppContent.TheConfigObj.UpdatePathToAIBlockCfgXMLInModelsTable(xModel.Item1, (ModelTypeEnum)xModel.Item2, kv.Value);
                    // Stops at the first failure; the models handled before it keep their updated
                    // paths.
                    if (sErr.Length > 0) goto CleanUp;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
        #endregion
    }
}
