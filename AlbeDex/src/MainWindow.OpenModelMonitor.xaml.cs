/*
 * Keeps the main window's ribbon and lifecycle in step with an externally opened simulation case
 * and with the background service. Choosing a model in cboModelName may close a case opened
 * earlier for variable copy and paste. It then shows either the open or the close ribbon button.
 * StartMonitoringHYSYSOPenModel runs a one-second DispatcherTimer whose tick resets those buttons
 * once the case held in AOLGUIUtils is gone or hidden. Shared state lives in AOLGUIUtils static
 * fields plus the timer and its busy flag. Each handler collects failures in a status string,
 * appends the routine name and usually shows it with AOLMessage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonShell = BelneLia.Visualisation.CommonShell;
using Practices = Microsoft.Practices.Composite;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.OutlookBar;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Modularity;

using AlbeDex;
using AlbeDex.Events.MainToShell;
using AlbeDex.Events.ShellToMain;
using AlbeDex.Events.ShellToAPC;
using AlbeDex.Events.APCToShell;
using AlbeDex.Events.ExecToShell;
using AlbeDex.Events.ShellToExec;
using AlbeDex.Events.ResultsToShell;
using AlbeDex.Events.ShellToResults;

using BelneLia.AOL;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.Visualisation.Infrastructure.Wpf;
using BelneLia.Visualisation.CommonShell;
using BelneLia.AlbeDex.RibbonExtensions;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.Infrastructure;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Microsoft.Practices.Composite.EventRelay;
using BelneLia.AlbeDex.Infrastructure.Service;
using AOLUtils;
using Hysys = Interop.AspenHYSYSCASELib;
using AlbeDex.Properties;
using Infragistics.Windows.Editors.Events;
using System.Windows.Controls.Primitives;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml.Xsl;
using AlbeDex.Events;
using HTMLHelp;
using BelneLia.HtmlHelp.HelpInfrastructure;
using BelneLia.HtmlHelp.HelpIntegration;

namespace AlbeDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow
    {
        /// <summary>
        /// Reacts to a new model selection in two phases. First, unless a one-shot flag suppresses
        /// it, it closes the case at AOLGUIUtils.m_OpenModelPathName when that differs from the new
        /// selection and the user confirms. Then it decides which of the open, close and import
        /// ribbon buttons show for the selected model type. Every failure jumps to StatusNotEmpty
        /// and is reported in a message box.
        /// </summary>
        private void cboModelName_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string sStatus = "";

            try
            {
                // The flag is consumed here. It skips the close check for exactly one selection
                // change and is cleared, so the next change is checked again.
                if (AOLGUIUtils.m_DoNotCloseHYSYSModelOnCboModelNameSelectionChange)
                {
                    AOLGUIUtils.m_DoNotCloseHYSYSModelOnCboModelNameSelectionChange = false;
                }
                else if (AOLGUIUtils.m_OpenModelPathName.Length > 0)
                {
                    // DividePath splits the open path into file name and folder; a non-empty
                    // return means the split failed and is reported.
                    sStatus = FileFolderUtils.DividePath(AOLGUIUtils.m_OpenModelPathName, out string sModelFileName, out string sModelFolder);
                    if (sStatus.Length > 0)
                        goto StatusNotEmpty;
                    // Names compare case-insensitively, so re-selecting the same file in different
                    // casing does not prompt. A null selection skips the close entirely.
                    if (cboModelName.SelectedItem != null && !sModelFileName.Equals(cboModelName.SelectedItem.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        string sMsgModelBeenOpened = string.Format(AOLLocalization.Properties.Resources.ModelIsCurrentlyOpenedByAlbeDexForVariableCopyPasteAndWillBeClosed, AOLGUIUtils.m_OpenModelPathName);
                        // Cancel keeps the case open and puts the combo back on its file name, so
                        // the selection matches the model that is still open. If that assignment
                        // raises this handler again, the names now match and no prompt follows.
                        if (MessageBoxResult.Cancel == MessageBox.Show(sMsgModelBeenOpened, AOLUtils.AOLConstants.MSG_TITLE, MessageBoxButton.OKCancel))
                        {
                            cboModelName.SelectedItem = sModelFileName;
                            goto StatusNotEmpty;
                        }
                        // Closing must succeed before OnHYSYSModelClosed runs its follow-up. If
                        // either one fails, the handler stops before the button logic below.
                        sStatus = AOLGUIUtils.CloseHYSYSModel(GetWindow(this));
                        if (sStatus.Length > 0)
                            goto StatusNotEmpty;
                        sStatus = OnHYSYSModelClosed();
                        if (sStatus.Length > 0)
                            goto StatusNotEmpty;
                    }
                }

                Boolean bRunMDE = false;
                string sDesc = "";
                // A null selection becomes an empty string here and in the lookups below, so
                // ToString is never called on null.
                short nModelType = TypeUtils.GetModelType((cboModelName.SelectedItem ?? "").ToString());
                // Only these three case types look up a run type. The MID is found by model name,
                // then the model info by MID. Any run type other than APlus makes the model get
                // the same button treatment as the two app types below.
                if (nModelType == (short)ModelTypeEnum.APC_ASPENONE_HYSIM_CASE || nModelType == (short)ModelTypeEnum.APC_HYSYS_CASE || nModelType == (short)ModelTypeEnum.APC_REALTIME_SS_HYSTEM_TRAINER)
                {
                    sStatus = AOLGUIUtils.theWinAppContent.GetMIDbyModelName((cboModelName.SelectedItem ?? "").ToString(), out int nMID);
                    if (sStatus != "")
                        goto StatusNotEmpty;
                    sStatus = AOLGUIUtils.theWinAppContent.GetModelInfoByMID(nMID, (cboModelName.SelectedItem ?? "").ToString(), out ModelTypeEnum nProductType, out APlusRunType nRunType, out sDesc);
                    if (sStatus != "")
                        goto StatusNotEmpty;
                    if (nRunType != APlusRunType.APlus)
                        bRunMDE = true;
                }
                if (nModelType == (short)ModelTypeEnum.APC_ONLINE_HYSTEM_APP || nModelType == (short)ModelTypeEnum.APC_REALTIME_HYSTEM_APP|| bRunMDE)
                {
                    // The separator is prepended so only a whole file name matches. For example,
                    // with an open path ending in \XA, selecting A does not match, so the open
                    // button is shown rather than close.
                    if (AOLGUIUtils.m_OpenModelPathName.EndsWith(Path.DirectorySeparatorChar + (cboModelName.SelectedItem ?? "").ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Visible;
                        igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                        igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                        // The import button is hidden whenever the selected model is not the open
                        // one; no branch of this handler makes it visible.
                        igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // Every other model type gets none of the three buttons.
                    igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Collapsed;
                    igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                    igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                }

                // All four tooltip properties are raised because the visible button may have
                // changed, so bindings re-read caption and content.
                OnPropertyChanged("OpenModelBtnTooltipCaption");
                OnPropertyChanged("OpenModelBtnTooltipContent");
                OnPropertyChanged("CloseModelBtnTooltipCaption");
                OnPropertyChanged("CloseModelBtnTooltipContent");
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

        StatusNotEmpty:
            if (sStatus.Length > 0)
            {
                // The routine name comes from reflection, so the message identifies which handler
                // failed.
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), sStatus);
            }
        }

        /// <summary>
        /// Sends Ctrl+X to whichever control has keyboard focus, and SendWait blocks until the
        /// keystroke is processed. Marking the mouse event handled stops it from routing further.
        /// </summary>
        private void btnCut_Click(object sender, MouseButtonEventArgs e)
        {
            string sStatus = "";

            try
            {
                System.Windows.Forms.SendKeys.SendWait("^x");
                e.Handled = true;

            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), sStatus);
            }
        }

        /// <summary>
        /// Same pattern as btnCut_Click, sending Ctrl+C to the focused control.
        /// </summary>
        private void btnCopy_Click(object sender, MouseButtonEventArgs e)
        {
            string sStatus = "";

            try
            {
                System.Windows.Forms.SendKeys.SendWait("^c");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), sStatus);
            }
        }

        /// <summary>
        /// Same pattern as btnCut_Click, sending Ctrl+V to the focused control.
        /// </summary>
        private void btnPaste_Click(object sender, MouseButtonEventArgs e)
        {
            string sStatus = "";

            try
            {
                System.Windows.Forms.SendKeys.SendWait("^v");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), sStatus);
            }
        }
        /// <summary>
        /// Replaces any running monitor with a fresh timer that ticks every second. The previous
        /// timer is stopped first, so two timers never tick together. Failures are captured in
        /// sStatus but not displayed.
        /// </summary>
        public void StartMonitoringHYSYSOPenModel()
        {
            string sStatus = "";

            try
            {
                if (m_TimerForMonitoringHYSYSOpenModel != null)
                {
                    m_TimerForMonitoringHYSYSOpenModel.Stop();
                    m_TimerForMonitoringHYSYSOpenModel = null;
                }
                m_TimerForMonitoringHYSYSOpenModel = new DispatcherTimer();
                m_TimerForMonitoringHYSYSOpenModel.Tick += new EventHandler(m_TimerForMonitoringHYSYSOpenModel_Tick);
                m_TimerForMonitoringHYSYSOpenModel.Interval = new TimeSpan(0, 0, 1);
                m_TimerForMonitoringHYSYSOpenModel.Start();
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }
        /// <summary>
        /// Stops and drops the timer; calling it when no timer exists does nothing.
        /// </summary>
        public void StopMonitoringHYSYSOPenModel()
        {
            string sStatus = "";

            try
            {
                if (m_TimerForMonitoringHYSYSOpenModel != null)
                {
                    m_TimerForMonitoringHYSYSOpenModel.Stop();
                    m_TimerForMonitoringHYSYSOpenModel = null;
                }
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// Runs on the UI thread every second. It resets the ribbon to the open state when no
        /// process id is recorded or when the case is no longer visible. Any exception from
        /// touching the case is treated as the case being gone.
        /// </summary>
        private void m_TimerForMonitoringHYSYSOpenModel_Tick(object sender, EventArgs e)
        {
            string sStatus = "";

            // Does nothing in the designer.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                // Guards against overlapping ticks while a previous tick is still running.
                // Returning here leaves the flag set for that earlier tick to clear.
                if (m_TimerForMonitoringHYSYSOpenModelIsBusy)
                    return;
                m_TimerForMonitoringHYSYSOpenModelIsBusy = true;

                // A zero process id is taken as no open case, so monitoring stops and only the
                // open button remains.
                if (AOLGUIUtils.m_Cxs_PID == 0)
                {
                    m_TimerForMonitoringHYSYSOpenModel.Stop();
                    igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                    igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                    igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    try
                    {
                        // A case that is no longer visible is closed through CloseHYSYSModel; the
                        // timer is not stopped on this path.
                        if (!AOLGUIUtils.m_CxsCase.Visible)
                        {
                            AOLGUIUtils.CloseHYSYSModel(GetWindow(this));
                            igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                            igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                            igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    catch
                    {
                        // Reading the case threw, so the timer is stopped, the buttons are reset
                        // and the close is still attempted. Its status is discarded, so this path
                        // shows no message.
                        try
                        {
                            m_TimerForMonitoringHYSYSOpenModel.Stop();
                        }
                        catch
                        {

                        }
                        igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                        igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                        igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                        sStatus = AOLGUIUtils.CloseHYSYSModel(GetWindow(this));
                        sStatus = "";
                    }
                }
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Cleared after the catch so an exception inside the tick still frees the next tick.
            m_TimerForMonitoringHYSYSOpenModelIsBusy = false;

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// Pending changes are committed before the window closes. If the commit reports
        /// cancellation or fails, closing is cancelled and the window stays open.
        /// </summary>
        private void CommonShellWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string sStatus = "";
            bool bCanceled = false;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                // bCanceled comes back from the commit itself, and only a true value keeps the
                // window open when there is no error.
                sStatus = AOLGUIUtils.CommitPChangesToDB(out bCanceled);
                if (sStatus.Length > 0)
                    goto StatusNotEmpty;
                if (bCanceled)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

        StatusNotEmpty:
            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), sStatus);
                // An error also cancels closing, so the user sees the message with the window
                // still open.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Suppresses tooltips on ribbon elements whose tool location is Unknown and that are plain
        /// text blocks, ribbon groups or tab headers. Marking the original event handled stops the
        /// tooltip from opening. Elements with a known location keep their tooltips.
        /// </summary>
        private void xamRibbon_ToolTipOpening(object sender, DelegateEventArgs<System.Windows.Controls.ToolTipEventArgs> e)
        {
            string status = string.Empty;

            try
            {
                DependencyObject element = e.OriginalEventArgs.OriginalSource as DependencyObject;
                if (element != null)
                {
                    ToolLocation tl = Infragistics.Windows.Ribbon.XamRibbon.GetLocation(element);

                    switch (tl)
                    {
                        case ToolLocation.Unknown:
                            if (element is TextBlock
                                || element is Infragistics.Windows.Ribbon.RibbonGroup
                                || element is Infragistics.Windows.Ribbon.RibbonTabItem)
                                e.OriginalEventArgs.Handled = true;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                status = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (status.Length > 0)
            {
                status = status + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), status);
            }
        }

        /// <summary>
        /// Checks the background service while the window initialises and shuts the application
        /// down when the check fails. A service that is turned off produces a localized message. A
        /// message returned by the query is shown with its error code. Otherwise startup continues.
        /// </summary>
        private void MainWindow_Initialized(object sender, EventArgs e)
        {
            string sStatus = "";
            bool bOK = false;
            int nErrcode = 0;
            string sMsg = "";
            bool bTurnedOff = false;
            // COM is only the starting value; GetAOLServiceStatus sets the runner through its out
            // parameter.
            AOLServiceRunnerEnum nServiceRunner = AOLServiceRunnerEnum.COM;

            try
            {
                sStatus = ServiceUtils.GetAOLServiceStatus(out bTurnedOff, out sMsg, out nErrcode, out nServiceRunner);
                // A non-empty status from the query itself is cleared and startup continues with
                // bOK set.
                if (sStatus != "")
                {
                    sStatus = "";
                    bOK = true;
                }
                else
                {
                    if (bTurnedOff)
                    {
                        // The product name is formatted into the message, which is then shown by
                        // the block at StatusNotEmpty before shutdown.
                        sStatus = string.Format(AOLLocalization.Properties.Resources.ServiceIsCurrentlyNotRunningPleaseStartThisServiceFirstIfThisServiceCannotAutomaticallyStBBB, AppUtils.ProductFullName);
                    }
                    else
                    {
                        // Jumps with sStatus still empty, so the else branch below shows sMsg
                        // together with nErrcode.
                        if (sMsg != "")
                            goto StatusNotEmpty;
                        bOK = true;
                    }
                }
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            StatusNotEmpty:
            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(this, sStatus, MessageLevelEnum.Severe, false);
                // m_ServiceCheckFailed is set before every shutdown this handler triggers.
                m_ServiceCheckFailed = true;
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                if (sMsg != "")
                {
                    // This message goes to the application's main window and passes the error code
                    // from the service query.
                    AOLMessage.Show(System.Windows.Application.Current.MainWindow, sMsg, MessageLevelEnum.Severe, true, nErrcode);
                    m_ServiceCheckFailed = true;
                    System.Windows.Application.Current.Shutdown();
                }
            }

            // bOK stays false on every failing path, so this shutdown also follows the ones above.
            if (!bOK)
            {
                m_ServiceCheckFailed = true;
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Pushes a grid view change to every open screen showing a tags config page or a variable
        /// map page so their view combos update. Returns an empty string on success, or the error
        /// text with the routine name appended.
        /// </summary>
        public string RefreshCustomizedGridViews(bool bUpdate, string sViewName)
        {
            string sStatus = "";

            try
            {
                // ToList materialises the screens before any page is updated.
                foreach (ScreenContentControl Screen in SelectScreens().ToList())
                {
                    // A screen can match at most one of the two page types, and screens of any
                    // other type are skipped.
                    if (Screen.Content is BelneLia.AlbeDex.AOLControls.Pages.pagConfig_Tags)
                    {
                        (Screen.Content as BelneLia.AlbeDex.AOLControls.Pages.pagConfig_Tags).UpdateGridViewsCombobox(bUpdate, sViewName);
                    }

                    if (Screen.Content is BelneLia.AlbeDex.AOLControls.Pages.pagVariables_MapMain)
                    {
                        (Screen.Content as BelneLia.AlbeDex.AOLControls.Pages.pagVariables_MapMain).UpdateGridViewsCombobox(bUpdate, sViewName);
                    }
                }
            }
            catch (Exception ex)
            {
                sStatus = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sStatus.Length > 0)
            {
                sStatus = sStatus + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

            // The caller decides whether to show the returned status; this method never displays
            // it.
            return (sStatus);
        }
    }
}
