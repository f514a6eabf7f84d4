/*
 * Drives the runtime half of the main window's ribbon. It reads the static loaded and running
 * flags on WinAppContent for the data server (SSD) and the engine, and turns them into button
 * visibility, enabled checkboxes and the m_Auto fields. UpdateRunTimeRibbon_and_Connections first
 * redraws the ribbon, then connects or tears down the runtime links. Load_RunTimeInfo fills the
 * runtime graphic list and the last-run dictionary from the engine. The checkbox handlers send 0
 * or 1 signals to the data server, pausing the project polling timer around each write. Every
 * method catches exceptions itself and reports them as a text string, where an empty string means
 * success.
 */
using AOLLocalization;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AspenCxs.Script.Engine;
using BelneLia.AspenCxs.Shell;
using BelneLia.AlbeDex.AOL_ConfigurationInfo.PageClass.AppVersion;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using BelneLia.Visualisation.CommonShell.Infrastructure.Wpf;
using BelneLia.Visualisation.CommonShell.MenuItems;
using BelneLia.Visualisation.CommonShell.Wpf;
using BelneLia.Visualisation.CommonShell.Wpf.Notifications;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
namespace AlbeDex
{
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        #region "Private Routine Section"

        #region "Update Ribbon Routine"
        /// <summary>
        /// Each server has three pause buttons, and each branch below leaves exactly one of them
        /// visible: Disable when the server is not loaded, InActive when it is running, and Active
        /// when it is loaded but not running. Engine flags are only read inside the data server
        /// branch. If the data server is not loaded, the engine group is shown as not loaded even
        /// when m_EngLoaded is true. Returns an empty string on success.
        /// </summary>
        private string UpdateRunTimeRibbon()
        {
            // Every method here uses the same error convention: an empty string means success, and
            // a caught exception becomes its message plus stack trace, with the routine name
            // appended at the end.
            string sError = string.Empty;

            try
            {
                //////////////////SSD
                bool bLoadedSSD = WinAppContent.m_SSDLoaded;
                // Worked case: data server loaded but not running, engine not loaded. This gives
                // DataServerStop and DataServerPauseActive visible, AolEngineRun and
                // AolEnginePauseDisable visible, m_AutoSSDLoad true, and m_AutoSSD, m_AutoEngLoad
                // and m_AutoEng false.
                if (bLoadedSSD == true)
                {
                    igRibbon_btnDataServerRun.Visibility = Visibility.Collapsed;
                    igRibbon_btnDataServerStop.Visibility = Visibility.Visible;

                    // The m_Auto fields are set in every branch so they always match the state the
                    // buttons now show.
                    m_AutoSSDLoad = true;

                    bool bRunningSSD = WinAppContent.m_SSDRunning;
                    if (bRunningSSD == true)
                    {
                        igRibbon_btnDataServerPauseDisable.Visibility = Visibility.Collapsed;
                        igRibbon_btnDataServerPauseInActive.Visibility = Visibility.Visible;
                        igRibbon_btnDataServerPauseActive.Visibility = Visibility.Collapsed;

                        m_AutoSSD = true;
                    }
                    else
                    {
                        igRibbon_btnDataServerPauseDisable.Visibility = Visibility.Collapsed;
                        igRibbon_btnDataServerPauseInActive.Visibility = Visibility.Collapsed;
                        igRibbon_btnDataServerPauseActive.Visibility = Visibility.Visible;

                        m_AutoSSD = false;
                    }

                    //////////////////Engine
                    bool bLoadedEng = WinAppContent.m_EngLoaded;
                    // Engine state only matters once the data server is loaded, so this check sits
                    // inside the data server branch.
                    if (bLoadedEng == true)
                    {
                        igRibbon_btnAolEngineRun.Visibility = Visibility.Collapsed;
                        igRibbon_btnAolEngineStop.Visibility = Visibility.Visible;

                        m_AutoEngLoad = true;

                        bool bRunningEng = WinAppContent.m_EngRunning;
                        if (bRunningEng == true)
                        {
                            igRibbon_btnAolEnginePauseDisable.Visibility = Visibility.Collapsed;
                            igRibbon_btnAolEnginePauseInActive.Visibility = Visibility.Visible;
                            igRibbon_btnAolEnginePauseActive.Visibility = Visibility.Collapsed;

                            m_AutoEng = true;
                        }
                        else
                        {
                            igRibbon_btnAolEnginePauseDisable.Visibility = Visibility.Collapsed;
                            igRibbon_btnAolEnginePauseInActive.Visibility = Visibility.Collapsed;
                            igRibbon_btnAolEnginePauseActive.Visibility = Visibility.Visible;

                            m_AutoEng = false;
                        }
                    }
                    else
                    {
                        // Engine not loaded: Run is offered, Pause is shown disabled, and both
                        // engine m_Auto flags are cleared.
                        igRibbon_btnAolEngineRun.Visibility = Visibility.Visible;
                        igRibbon_btnAolEngineStop.Visibility = Visibility.Collapsed;

                        igRibbon_btnAolEnginePauseDisable.Visibility = Visibility.Visible;
                        igRibbon_btnAolEnginePauseInActive.Visibility = Visibility.Collapsed;
                        igRibbon_btnAolEnginePauseActive.Visibility = Visibility.Collapsed;

                        m_AutoEngLoad = false;
                        m_AutoEng = false;
                    }
                }
                else
                {
                    // Data server not loaded: both groups go back to the stopped layout, and all
                    // four m_Auto flags are cleared whatever the engine flags say.
                    igRibbon_btnDataServerRun.Visibility = Visibility.Visible;
                    igRibbon_btnDataServerStop.Visibility = Visibility.Collapsed;

                    igRibbon_btnDataServerPauseDisable.Visibility = Visibility.Visible;
                    igRibbon_btnDataServerPauseInActive.Visibility = Visibility.Collapsed;
                    igRibbon_btnDataServerPauseActive.Visibility = Visibility.Collapsed;


                    igRibbon_btnAolEngineRun.Visibility = Visibility.Visible;
                    igRibbon_btnAolEngineStop.Visibility = Visibility.Collapsed;

                    igRibbon_btnAolEnginePauseDisable.Visibility = Visibility.Visible;
                    igRibbon_btnAolEnginePauseInActive.Visibility = Visibility.Collapsed;
                    igRibbon_btnAolEnginePauseActive.Visibility = Visibility.Collapsed;

                    m_AutoSSDLoad = false;
                    m_AutoSSD = false;
                    m_AutoEngLoad = false;
                    m_AutoEng = false;
                }
                // The flag is read again here. These checkboxes are the ones whose click handlers
                // write to the data server, so they are only usable while it is loaded.
                bLoadedSSD = WinAppContent.m_SSDLoaded;
                chkSSDPrint.IsEnabled = bLoadedSSD;
                chkResolveSS.IsEnabled = bLoadedSSD;
                chkForceSteady.IsEnabled = bLoadedSSD;
                chkEndLineout.IsEnabled = bLoadedSSD;
                chkReadSup.IsEnabled = bLoadedSSD;
                chkWriteSup.IsEnabled = bLoadedSSD;
                chkDoXMLForAW.IsEnabled = bLoadedSSD;

                // The runtime graphics group needs both servers loaded to be enabled. Its
                // visibility is set separately, by UpdateRunTimeConnections and Load_RunTimeInfo.
                bool bRunTimeLoaded = WinAppContent.m_SSDLoaded && WinAppContent.m_EngLoaded;
                rgpRunTimeGraphics.IsEnabled = bRunTimeLoaded;
                // Called with null to refresh the scenario command state after the flags above
                // have been applied.
                CanExecuteScenarioCommand(null);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                // Appends the class name and method signature through reflection. Here the result
                // reads "Routine=MainWindow.System.String UpdateRunTimeRibbon()".
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// Asks each open screen that hosts a pagAOL_ControlPanel to refresh its runtime tab
        /// through UpdateRTUGUI. The error text built here is neither returned nor shown.
        /// </summary>
        private void UpdateControlPanelRunTimeGUITabVisibility()
        {
            string sError = string.Empty;
            try
            {
                if (this.SelectScreens().ToList() == null) return;
                foreach (ScreenContentControl screen in this.SelectScreens())
                {
                    // The as-cast gives null for screens holding any other content, so those
                    // screens are skipped.
                    pagAOL_ControlPanel ucResult = screen.Content as pagAOL_ControlPanel;
                    if (ucResult != null)
                    {
                        ucResult.UpdateRTUGUI();
                    }
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }

        }

        #endregion

        #region "Connect/Disconnect RunTime routines"

        /// <summary>
        /// When the data server is loaded, ConnectToSSD is tried first, and nothing else happens if
        /// it returns an error. After it succeeds, a loaded engine is connected only when
        /// m_ShouldConnectToEngine is set; otherwise nothing changes. When the engine is not
        /// loaded, the runtime state is torn down instead. The same teardown runs when the data
        /// server itself is not loaded.
        /// </summary>
        private string UpdateRunTimeConnections()
        {
            string sError = string.Empty;
            try
            {
                if (WinAppContent.m_SSDLoaded == true)
                {
                    sError = AOLGUIUtils.theWinAppContent.ConnectToSSD();
                    if (sError.Length == 0)
                    {
                        if (WinAppContent.m_EngLoaded == true)
                        {
                            if (WinAppContent.m_ShouldConnectToEngine == true)
                            {
                                // Connects to the engine with false as its argument, then
                                // refreshes the control panel runtime tabs so they reflect the new
                                // connection.
                                ConnectToEngineEx(false);
                                UpdateControlPanelRunTimeGUITabVisibility();
                            }
                        }
                        else
                        {
                            // Teardown: empties and hides the runtime graphic picker, refreshes
                            // the control panels, then drops the engine and client references and
                            // ends the runtime project info that Load_RunTimeInfo filled.
                            this.cboRunTimeGraphicName.ItemsSource = null;
                            this.cboRunTimeGraphicName.Text = "";
                            this.rgpRunTimeGraphics.Visibility = Visibility.Collapsed;
                            UpdateControlPanelRunTimeGUITabVisibility();
                            AOLGUIUtils.theWinAppContent.m_TheEngine = null;
                            AOLGUIUtils.theWinAppContent.ClientObjForEngine = null;
                            AOLGUIUtils.theWinAppContent.TerminateRTProjInfo();
                        }
                    }
                }
                else
                {
                    // Same teardown as the engine-not-loaded case, used when no data server is
                    // loaded.
                    this.cboRunTimeGraphicName.ItemsSource = null;
                    this.cboRunTimeGraphicName.Text = "";
                    this.rgpRunTimeGraphics.Visibility = Visibility.Collapsed;
                    UpdateControlPanelRunTimeGUITabVisibility();
                    AOLGUIUtils.theWinAppContent.m_TheEngine = null;
                    AOLGUIUtils.theWinAppContent.ClientObjForEngine = null;
                    AOLGUIUtils.theWinAppContent.TerminateRTProjInfo();
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sError;
        }

        /// <summary>
        /// The ribbon is redrawn first, and connections are attempted only if that succeeded. An
        /// error from either call already carries its own Routine line, so this method adds a
        /// second one. Example result: "...Routine=MainWindow.System.String
        /// UpdateRunTimeRibbon()\r\nRoutine=MainWindow.System.String
        /// UpdateRunTimeRibbon_and_Connections()".
        /// </summary>
        private string UpdateRunTimeRibbon_and_Connections()
        {
            string sError = string.Empty;
            try
            {
                sError = UpdateRunTimeRibbon();
                if (sError.Length == 0)
                {
                    sError = UpdateRunTimeConnections();
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sError;
        }

        #endregion

        #region "IAOLMainWindow Methods and Load Runtime Info Routine"

        /// <summary>
        /// Rebuilds the runtime project info from the engine. It dereferences m_TheEngine, so it
        /// needs a connected engine. The steps are: load the form list, fill the graphic picker,
        /// rebuild the control panel tabs, then rebuild the last-run dictionary from the model
        /// names. bCalledFromEng is passed to the message calls and skips loading local values when
        /// true. Any error left at the end is also shown, with bCalledFromEng false.
        /// </summary>
        public string Load_RunTimeInfo(bool bCalledFromEng)
        {

            string sError = string.Empty;
            try
            {
                // Runtime project info is initialized before use; RTProjInfo.theFormGroup is read
                // below.
                AOLGUIUtils.theWinAppContent.InitializeRTProjInfo();

                string sResult = string.Empty;
                string strModelNames = string.Empty;
                // Reads the FormName column of the Forms table into sResult. SetTextForms then
                // parses that text into theFormGroup.dicForm.
                sError = AOLGUIUtils.theWinAppContent.m_TheEngine.GetTableContent(29, "Forms", "FormName", out sResult);
                if (sError.Length == 0)
                {
                    sError = AOLGUIUtils.theWinAppContent.RTProjInfo.theFormGroup.SetTextForms(sResult);
                }

                if (sError.Length == 0)
                {
                    // ItemsSource is cleared before the new collection is built. Each item pairs a
                    // form's name with its FID.
                    this.cboRunTimeGraphicName.ItemsSource = null;

                    ObservableCollection<StringIntegerPair> ocForms = new ObservableCollection<StringIntegerPair>();
                    foreach (FormB theForm in AOLGUIUtils.theWinAppContent.RTProjInfo.theFormGroup.dicForm.Values)
                    {
                        ocForms.Add(new StringIntegerPair(theForm.FormName.GetStringValue(), theForm.FID));
                    }
                    this.cboRunTimeGraphicName.ItemsSource = ocForms;

                    // The group is only made visible when at least one form exists. With zero
                    // forms it is left in whatever state it had.
                    if (AOLGUIUtils.theWinAppContent.RTProjInfo.theFormGroup.dicForm.Count > 0)
                    {
                        this.rgpRunTimeGraphics.Visibility = Visibility.Visible;
                    }

                    // Every registered control panel rebuilds its tab from the newly loaded forms.
                    foreach (IAOLControlPanel oneControlPanel in WinAppContent.m_dicControlPanel.Values)
                    {
                        oneControlPanel.BuildTabUGUI();
                    }

                    // Cleared before the model names are requested, so old entries are gone even
                    // when GetModelNames fails or returns an empty string.
                    WinAppContent.m_dicLastRunInfo.Clear();

                    sError = AOLGUIUtils.theWinAppContent.m_TheEngine.GetModelNames(out strModelNames);
                }

                if (sError.Length == 0 && strModelNames.Length > 0)
                {
                    // Example: "Alpha;beta" gives the keys "ALPHA" and "BETA", while each
                    // ModelName keeps its original casing. Dictionary.Add throws on a repeated
                    // key, so "a;A" ends in the catch block below.
                    string[] arrayofnames = strModelNames.Split(AOLConstants.CharArraySemicolon);
                    for (int i = 0; i < arrayofnames.Length; i++)
                    {
                        LastRunInfo theData = new LastRunInfo();
                        theData.ModelName = arrayofnames[i];
                        WinAppContent.m_dicLastRunInfo.Add(arrayofnames[i].ToUpper(), theData);
                    }

                    // Local values are loaded only when the engine did not trigger this call. A
                    // failure there is shown and then cleared, so last-run info still loads.
                    if (bCalledFromEng == false)
                    {
                        sError = AOLGUIUtils.theWinAppContent.LoadLocalValue();
                        if (sError.Length > 0)
                        {
                            AOLGUIUtils.IssueMessage(bCalledFromEng, sError);
                            sError = string.Empty;
                        }
                    }

                    // A LoadLastRunInfo error is shown here and also kept. It therefore also
                    // reaches the final block, where the routine name is added and it is shown
                    // again.
                    sError = AOLGUIUtils.theWinAppContent.LoadLastRunInfo(bCalledFromEng);
                    if (sError.Length > 0)
                    {
                        AOLGUIUtils.IssueMessage(bCalledFromEng, sError);
                    }
                }

            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLGUIUtils.IssueMessage(false, sError);
            }

            return sError;
        }

        #endregion
        #endregion

        #region ribbon controls event housing
        /// <summary>
        /// Sends the SigSSPrint signal. The handler does nothing in design mode or before the
        /// window is loaded. A checked box sends 1; unchecked or indeterminate (IsChecked null)
        /// sends 0. Errors go to a message box owned by this window.
        /// </summary>
        private void chkSSDPrint_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkSSDPrint.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigSSPrint", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Same pattern as chkSSDPrint_Click, sending SigResolveSS with 1 when checked and 0
        /// otherwise.
        /// </summary>
        private void chkResolveSS_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkResolveSS.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigResolveSS", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Same pattern, sending SigForceSS with 1 when checked and 0 otherwise.
        /// </summary>
        private void chkForceSteady_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkForceSteady.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigForceSS", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Same pattern, sending SigApoWakeUp with 1 when checked and 0 otherwise.
        /// </summary>
        private void chkEndLineout_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkEndLineout.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigApoWakeUp", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Same pattern, sending SigReadSup with 1 when checked and 0 otherwise.
        /// </summary>
        private void chkReadSup_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkReadSup.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigReadSup", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Same pattern, sending SigWriteSup with 1 when checked and 0 otherwise.
        /// </summary>
        private void chkWriteSup_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                float fValue = 0f;
                if (chkWriteSup.IsChecked == true)
                {
                    fValue = 1f;
                }

                sError = SendSignalValueToDataServer("SigWriteSup", fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Unlike the other checkboxes, this one sets PerformXMLDumpForAW on the data server object
        /// directly. No signal is sent and the polling timer is not paused.
        /// </summary>
        private void chkDoXMLForAW_Click(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            string sError = string.Empty;
            try
            {
                if (this.IsLoaded == false) return;
                AOLGUIUtils.theWinAppContent.m_TheDataServer.PerformXMLDumpForAW = chkDoXMLForAW.IsChecked == true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }
        #endregion

        #region "SendSignalValueToDataServer"
        /// <summary>
        /// Writes one named signal value to the data server. The polling timer is stopped before
        /// the write, and its restart sits outside the first try, so it also runs when SetSigVal
        /// throws.
        /// </summary>
        private string SendSignalValueToDataServer(string sSigName, float fValue)
        {
            string sError = string.Empty;

            try
            {
                m_TimerForPullingInfoFromAOLProject.Stop();
                AOLGUIUtils.theWinAppContent.m_TheDataServer.SetSigVal(sSigName, fValue);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            try
            {
                // The timer is not restarted while a project disconnect is in progress, so polling
                // does not resume during it.
                if (WinAppContent.m_IsDisconnectingFromProject == false)
                {
                    m_TimerForPullingInfoFromAOLProject.Start();
                }
            }
            catch
            {
            }
            return sError;
        }


        #endregion

        #region "OpenGraphic_Click Run Time Browsing Tab "
        /// <summary>
        /// Opens the selected runtime graphic as a configuration screen with key "Status". With no
        /// selection, the localized message is shown through the same error path.
        /// </summary>
        private void OpenGraphic_Click(object sender, RoutedEventArgs e)
        {
            string sError = string.Empty;

            try
            {
                if (this.cboRunTimeGraphicName.SelectedIndex == -1)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.YouMustSelectAGraphic);
                }
                else
                {
                    // The picker's Text is used as both Name and NodeText. An existing screen is
                    // reused according to ReuseIfEqualOrGreaterKeyAndName, and otherwise a new tab
                    // is created.
                    this.ShowScreen(new ShowScreenEventArgs()
                    {
                        ScreenFactoryKey = AOLwnScreenFactoryKeys.AOLConfigurationScreenFactory,
                        ScreenSubject = new ConfigurationScreenSubject() { Key = "Status", ShowFormArgs = new BelneLia.AlbeDex.Infrastructure.ShowFormArgs() { Name = this.cboRunTimeGraphicName.Text, NodeText = this.cboRunTimeGraphicName.Text, ScreenType = AOLConstants.UserGUIRTChild } },
                        ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                        CreateNewTab = true
                    });
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Uses cboGraphicName, not the runtime picker. The selected item's ToString becomes the
        /// model name of a Graphics node passed to ShowSpecificScreen.
        /// </summary>
        private void btnOpenSelectedGraphic_Click(object sender, RoutedEventArgs e)
        {
            string sError = string.Empty;

            try
            {
                if (this.cboGraphicName.SelectedIndex == -1)
                {
                    sError = string.Format(AOLLocalization.Properties.Resources.YouMustSelectAGraphic);
                }
                else
                {
                    AOLShowSpecNode theNode = new AOLShowSpecNode();
                    theNode.NodeName = "Graphics";
                    theNode.ModelName = this.cboGraphicName.SelectedItem.ToString();
                    AOLGUIUtils.ShowSpecificScreen(theNode);
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sError, false);
            }
        }
        #endregion

        #region "StopEngine"
        /// <summary>
        /// Public entry that stops the engine through ExecuteRuntimeEngineStopCommand(false).
        /// Exceptions are returned as error text instead of being shown here.
        /// </summary>
        public string StopEngine()
        {
            string sError = string.Empty;
            try
            {
                ExecuteRuntimeEngineStopCommand(false);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sError;
        }
        #endregion
    }
}
