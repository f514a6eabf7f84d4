/*
 * Exposes the main window's ribbon and menu commands as lazily created Composite DelegateCommand
 * properties, each bound to a private Execute handler. Each Execute handler returns at once in the
 * designer and runs its work inside try/catch. Errors from a precondition check, from a helper's
 * returned message (empty means success) or from a caught exception all end up in one block. That
 * block appends the routine name and shows the text in a message box owned by the hosting window.
 * Most handlers open a modal dialog; the others read or change shared state reached through
 * AOLGUIUtils.theWinAppContent and AppContentBase, such as the configuration object, the engine
 * and its client session. The run-time start and stop handlers chain status refreshes,
 * project-lock acquisition, unloads and ribbon updates in a fixed order, and on success call
 * StartTimerForPullingInfoFromAOLProject.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

using BelneLia.Visualisation.CommonShell;
using AOLControls = BelneLia.AlbeDex.AOLControls;
using UIInfra = BelneLia.AlbeDex.UI.Infrastructure;
using Composite = Microsoft.Practices.Composite;
using Interop.ASPENABOUTBOXLib;

using AOLUtils;
using AOLGUIUtils = BelneLia.AlbeDex.AOLControls.AOLGUIUtils;

namespace AlbeDex
{
    public partial class MainWindow : CommonShellWindow, AOLUtils.IAOLMainWindow, INotifyPropertyChanged
    {
		#region Export

        /// <summary>
        /// Opens the export dialog only when a project is connected (TheConfigObj is non-null) and
        /// the user may edit it. Each failed check stores its message and jumps to CleanUp, so the
        /// dialog is never created.
        /// </summary>
        private void ExecuteExportVariableCommand(object arg)
		{
			string errMsg = "";
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{
                // The connection check comes before the authorization check, so an unconnected
                // user sees the connect-first message rather than the export-not-allowed message.
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    errMsg = AOLUtils.AOLConstants.Message_MustConnectToAProjectFirst;
                    goto CleanUp;
                }

                if (!AOLGUIUtils.theWinAppContent.AuthorizedToEditProject)
                {
                    errMsg = AOLConstants.PWProtected_ExportNotAllowed;
                    goto CleanUp;
                }

                // Setting Owner to the window that contains this control keeps the dialog above
                // the main window and minimizes it with that window; the dialog opens on the
                // FoundationEngineering tab.
                Window theFormExport = new AOLControls.Dialogs.frmExport()
                {
                    InitialActiveTab = AOLExportTabEnum.FoundationEngineering,
                    Owner = Window.GetWindow(this)
                };

                // Blocks until the dialog closes; its result is not inspected here.
                theFormExport.ShowDialog();
            }

			catch (System.Exception ex)
			{
				// The stack trace is kept with the message, so the user-facing box carries enough
				// detail to locate the failure.
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

		// Both the precondition jumps and the fall-through after try/catch arrive here; an empty
		// errMsg means success and nothing is shown.
		CleanUp:
			if (errMsg.Length > 0)
			{
				// Appends the class and method signature. For example, this handler yields
				// "Routine=MainWindow.Void ExecuteExportVariableCommand(System.Object)", because
				// MethodBase.ToString includes the return type and parameter types.
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
		}

        #endregion

        #region Configuration
        
        /// <summary>
        /// Created on first read and cached in _manageProjectCommand, so every binding shares one
        /// instance. No can-execute delegate is given, so the command always reports that it can
        /// execute. The other command properties below follow the same pattern.
        /// </summary>
        public ICommand ManageProjectCommand
		{
			get
			{
				if (this._manageProjectCommand == null)
				{
					this._manageProjectCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteManageProjectCommand);
				}
				return this._manageProjectCommand;
			}
		}

		/// <summary>
		/// Opens the manage-project dialog without checking for a connected project, unlike the
		/// export handler.
		/// </summary>
		private void ExecuteManageProjectCommand(object arg)
		{
			string errMsg = "";
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{
				Window theFormManageProject = new AOLControls.Dialogs.frmManageProject();
				theFormManageProject.Owner = Window.GetWindow(this);
                theFormManageProject.ShowDialog();
			}

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

			if (errMsg.Length > 0)
			{
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
		}

        public ICommand ServiceLogCommand
        {
            get
            {
                if (this._serviceLogCommand == null)
                {
                    this._serviceLogCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteServiceLogCommand);
                }
                return this._serviceLogCommand;
            }
        }

        /// <summary>
        /// When no project is connected, the service status is checked first. If that check returns
        /// an error, the error is shown. If the service is running, the handler returns without
        /// calling OnServiceLog. The log is opened when a project is connected, or when none is
        /// connected and the service is not running.
        /// </summary>
        private void ExecuteServiceLogCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    bool bServiceIsRunning;
                    errMsg = AOLGUIUtils.CheckServiceStatus(Window.GetWindow(this), out bServiceIsRunning);
                    if (errMsg.Length > 0) goto CleanUp;
                    // A running service leaves errMsg empty, so the jump to CleanUp shows no
                    // message.
                    if (bServiceIsRunning) goto CleanUp;
                }

                // The flag passed is true exactly when no project is connected, which is the only
                // case that reaches here after the status check above.
                AOLGUIUtils.OnServiceLog(AOLGUIUtils.theWinAppContent.TheConfigObj == null);
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

        CleanUp:
            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand ConfigureCIMIOCommand
        {
            get
            {
                if (this._configureCIMIOCommand == null)
                {
                    this._configureCIMIOCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteConfigureCIMIOCommand);
                }
                return this._configureCIMIOCommand;
            }
        }

        /// <summary>
        /// Opens the CIMIO configuration dialog with no connection or authorization precondition.
        /// </summary>
        private void ExecuteConfigureCIMIOCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                Window theFormCimIO = new AOLControls.Dialogs.frmConfigCIMIO();
                theFormCimIO.Owner = Window.GetWindow(this);
                theFormCimIO.ShowDialog();
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand ViewProcessesCommand
		{
			get
			{
				if (this._viewProcessesCommand == null)
				{
					this._viewProcessesCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteViewProcessesCommand);
				}
				return this._viewProcessesCommand;
			}
		}

		/// <summary>
		/// Opens the process viewer pre-filled with the current server and project when a project
		/// is connected, and with empty names otherwise.
		/// </summary>
		private void ExecuteViewProcessesCommand(object arg)
		{
			string errMsg = "";
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{
                AOLControls.Dialogs.frmViewAOLProcesses theFormViewProcesses = new AOLControls.Dialogs.frmViewAOLProcesses();
                if (AOLControls.AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    // With no connection, both initial names are empty strings rather than null.
                    theFormViewProcesses.m_InitialServerName = "";
                    theFormViewProcesses.m_InitialProjectName = "";
                }
                else
                {
                    theFormViewProcesses.m_InitialServerName = AOLControls.AOLGUIUtils.theWinAppContent.AOLServerName;
                    // The server name comes from the window's app content, but the project name
                    // comes from the static AppContentBase.ProjectName.
                    theFormViewProcesses.m_InitialProjectName = AppContentBase.ProjectName;
                }
                theFormViewProcesses.Owner = Window.GetWindow(this);
                theFormViewProcesses.ShowDialog();
			}

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

			if (errMsg.Length > 0)
			{
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
		}
        #endregion

        #region General
        public ICommand ShowOptionsCommand
        {
            get
            {
                if (this._showOptionsCommand == null)
                {
                    this._showOptionsCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteShowOptionsCommand);
                }
                return this._showOptionsCommand;
            }
        }

        /// <summary>
        /// Opens the options dialog modally, owned by the hosting window.
        /// </summary>
        private void ExecuteShowOptionsCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                Window theShowOptions = new AOLControls.Dialogs.frmOptions();
                theShowOptions.Owner = Window.GetWindow(this);
                theShowOptions.ShowDialog();
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand ExitCommand
		{
			get
			{
				if (this._exitCommand == null)
				{
					this._exitCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteExitCommand);
				}
				return this._exitCommand;
			}
		}

		/// <summary>
		/// Runs the exit hook and then shuts down the application. If OnMainWindowExit throws,
		/// ShutDownApp is skipped and the error is shown instead.
		/// </summary>
		private void ExecuteExitCommand(object arg)
		{
			string errMsg = "";
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{
				AOLGUIUtils.OnMainWindowExit(this);

                this.ShutDownApp();
			}

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

			if (errMsg.Length > 0)
			{
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
		}

        public ICommand AboutCommand
        {
            get
            {
                if (this._aboutCommand == null)
                {
                    this._aboutCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteAboutCommand);
                }
                return this._aboutCommand;
            }
        }

        private void ExecuteAboutCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
				// A COM interop class from the about-box type library; its properties are set one
				// by one before Show.
				AspenAboutBoxClass theAboutBox = new AspenAboutBoxClass();
				theAboutBox.AppName = AOLUtils.AppUtils.ProductName;
				theAboutBox.BeginCopyDate = AOLUtils.AppUtils.CopyRightFrom.ToString();
				theAboutBox.EndCopyDate = AOLUtils.AppUtils.CopyRightTo.ToString();
                theAboutBox.ExternalVersion = AOLUtils.VersionHelper.ExternalVersion;

                if (AOLControls.AOLGUIUtils.theWinAppContent.TheConfigObj != null && AOLControls.AOLGUIUtils.theWinAppContent.m_TheEngine != null)  // m_TheEngine is load at UpdateRuntimeRibbon, we don't want AboutBox to cause engine load
				{
					// License info is read from the static project object, which the condition
					// above requires to be connected and to have an engine already loaded.
					theAboutBox.LicenseInfo = AOLUtils.AppContentBase.theAOLProject.LInfo;
				}

				theAboutBox.Show();
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand StatusCommand
        {
            get
            {
                if (this._statusCommand == null)
                {
                    this._statusCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteStatusCommand);
                }
                return this._statusCommand;
            }
        }

        /// <summary>
        /// Navigates to the Run_Time screen, then selects tab 0 of the control panel page in a
        /// queued callback.
        /// </summary>
        private void ExecuteStatusCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                AOLControls.AOLGUIUtils.ShowSpecificScreen(new UIInfra.AOLShowSpecNode() { NodeName = "Run_Time" });

                // Queuing at Input priority lets pending higher-priority dispatcher work run
                // first, such as data binding, rendering and Loaded events for the newly shown
                // page, before the tab is selected.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
                                                                                                         {
                                                                                                             // ActiveScreen is read when the callback runs, not
                                                                                                             // when it is queued, so it reflects the screen that
                                                                                                             // navigation produced.
                                                                                                             ScreenContentControl theScreenContent = ActiveScreen;
                                                                                                             if (theScreenContent != null)
                                                                                                             {
                                                                                                                 AOLControls.Pages.pagAOL_ControlPanel theView = theScreenContent.Content as AOLControls.Pages.pagAOL_ControlPanel;
                                                                                                                 // If the active content is not the control panel
                                                                                                                 // page, or that page has not finished loading, the
                                                                                                                 // tab selection is silently skipped.
                                                                                                                 if (theView != null && theView.IsLoaded) theView.ShowSelecedTab(0);
                                                                                                             }
                                                                                                         }));
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand CheckTagValuesCommand
        {
            get
            {
                if (this._checkTagValuesCommand == null)
                {
                    this._checkTagValuesCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteCheckTagValuesCommand);
                }
                return this._checkTagValuesCommand;
            }
        }

        /// <summary>
        /// Same navigation and deferred tab selection as the status command, but it selects tab 3
        /// of the control panel page.
        /// </summary>
        private void ExecuteCheckTagValuesCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                AOLControls.AOLGUIUtils.ShowSpecificScreen(new UIInfra.AOLShowSpecNode() { NodeName = "Run_Time" });

                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
                                                                                                         {
                                                                                                             ScreenContentControl theScreenContent = ActiveScreen;
                                                                                                             if (theScreenContent != null)
                                                                                                             {
                                                                                                                 AOLControls.Pages.pagAOL_ControlPanel theView = theScreenContent.Content as AOLControls.Pages.pagAOL_ControlPanel;
                                                                                                                 if (theView != null && theView.IsLoaded) theView.ShowSelecedTab(3);
                                                                                                             }
                                                                                                         }));
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand CompareXFilesCommand
        {
            get
            {
                if (this._compareXFilesCommand == null)
                {
                    this._compareXFilesCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteCompareXFilesCommand);
                }
                return this._compareXFilesCommand;
            }
        }

        /// <summary>
        /// Opens the frmDPRpt dialog modally, owned by the hosting window.
        /// </summary>
        private void ExecuteCompareXFilesCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                Window theFormDPRpt = new AOLControls.Dialogs.frmDPRpt();
                theFormDPRpt.Owner = Window.GetWindow(this);
                theFormDPRpt.ShowDialog();
            }
            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
        }

        public ICommand ScenarioCommand
        {
            get
            {
                if (this._scenarioCommand == null)
                {
                    this._scenarioCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteScenarioCommand);
                }
                return this._scenarioCommand;
            }
        }

		#region Scenario
		/// <summary>
		/// Reports whether the scenario toggle is usable and, as a side effect on each call,
		/// refreshes both ribbon buttons' tooltips and visibility. It returns false when no engine
		/// is loaded. Otherwise it returns true and shows the On button when the client session is
		/// Interactive, or the Off button when it is not.
		/// </summary>
		private bool CanExecuteScenarioCommand(object arg)
		{
			string errMsg = "";
			bool retVal = false;

			try
			{
				if (AOLControls.AOLGUIUtils.theWinAppContent.m_TheEngine == null)
				{
					string tmpMsg = AOLLocalization.Properties.Resources.AlbeDexEngineIsCurrentlyNotLoaded;
					igRibbon_btnScenario_On.ToolTip = tmpMsg;
					igRibbon_btnScenario_Off.ToolTip = tmpMsg;
					// errMsg is still empty here, so the jump returns false without showing any
					// message.
					goto CleanUp;
				}
				igRibbon_btnScenario_On.ToolTip = AOLLocalization.Properties.Resources.InWhatIfModeEndUserUIFormsWillDisplayTagValuesAssociatedWithOnDemandModelRuns;
				igRibbon_btnScenario_Off.ToolTip = AOLLocalization.Properties.Resources.InEngineWatchModeEndUserUIFormsWillDisplayTagValuesAssociatedWithScheduledModelRuns;
				// With no client session object, both buttons keep their current visibility, but
				// the method still returns true.
				if (AOLControls.AOLGUIUtils.theWinAppContent.ClientObjForEngine != null)
				{
					if (AOLControls.AOLGUIUtils.theWinAppContent.ClientObjForEngine.Interactive)
					{
						igRibbon_btnScenario_Off.Visibility = Visibility.Collapsed;
						igRibbon_btnScenario_On.Visibility = Visibility.Visible;
					}
					else
					{
						igRibbon_btnScenario_Off.Visibility = Visibility.Visible;
						igRibbon_btnScenario_On.Visibility = Visibility.Collapsed;
					}
				}
				retVal = true;
			}

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

		CleanUp:
			if (errMsg.Length > 0)
			{
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
			return retVal;
		}

		/// <summary>
		/// Toggles between the two modes by swapping which scenario button is visible. It then
		/// pushes the new mode to the engine client, calls DataReady on it and notifies the engine
		/// of the client's session ID.
		/// </summary>
		private void ExecuteScenarioCommand(object arg)
		{
			string errMsg = "";
			bool bScenario = false;
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{
				// The visible button is the source of the current mode. For example, if On is
				// visible, the swap shows Off, bScenario becomes false and Interactive is set to
				// false.
				if (igRibbon_btnScenario_On.Visibility == Visibility.Visible)
				{
					igRibbon_btnScenario_On.Visibility = Visibility.Collapsed;
					igRibbon_btnScenario_Off.Visibility = Visibility.Visible;
				}
				else
				{
					igRibbon_btnScenario_Off.Visibility = Visibility.Collapsed;
					igRibbon_btnScenario_On.Visibility = Visibility.Visible;
				}

				bScenario = (igRibbon_btnScenario_On.Visibility == Visibility.Visible);
				// ClientObjForEngine is dereferenced without a null check; if it is null, the
				// exception is caught and shown, but the button swap above has already happened.
				AOLControls.AOLGUIUtils.theWinAppContent.ClientObjForEngine.Interactive = bScenario;
				bool tmpReady = false;
				AOLControls.AOLGUIUtils.theWinAppContent.ClientObjForEngine.DataReady(out tmpReady);
				string tmpClientSessID = AOLControls.AOLGUIUtils.theWinAppContent.ClientObjForEngine.ClientID;
				// The engine is told which client session changed its options, identified by the
				// client's session ID.
				AOLControls.AOLGUIUtils.theWinAppContent.m_TheEngine.CliSessionOptChanged(tmpClientSessID);
			}

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

			if (errMsg.Length > 0)
			{
				errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
				AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
			}
		}
		#endregion

        public ICommand RunTimeMessageCommand
        {
            get
            {
                if (this._runTimeMessageCommand == null)
                {
                    this._runTimeMessageCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteRunTimeMessageCommand);
                }
                return this._runTimeMessageCommand;
            }
        }

        private void ExecuteRunTimeMessageCommand(object arg)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute
        }
        #endregion

        #region RunTime
        public ICommand RunTimetoRunCommand
        {
            get
            {
                if (this._runTimetoRunCommand == null)
                {
                    this._runTimetoRunCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteRunTimetoRunCommand);
                }
                return this._runTimetoRunCommand;
            }
        }

        /// <summary>
        /// Starts m_TimerForPullingInfoFromAOLProject only when the control-panel dictionary exists
        /// and has at least one entry, the timer exists and the timer is not already running. In
        /// every other case it returns without starting anything, so repeated calls are harmless.
        /// </summary>
        public void StartTimerForPullingInfoFromAOLProject()
        {
            string errMsg = "";

            try
            {
                if (AlbeDex.WindowsClientAppContent.WinAppContent.m_dicControlPanel == null) { goto CleanUp; }
                if (AlbeDex.WindowsClientAppContent.WinAppContent.m_dicControlPanel.Count <= 0) { goto CleanUp; }

                if (m_TimerForPullingInfoFromAOLProject == null) goto CleanUp;
                // A running timer is left untouched rather than started again.
                if (m_TimerForPullingInfoFromAOLProject.IsEnabled) goto CleanUp;

                m_TimerForPullingInfoFromAOLProject.Start();
            }
            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

        CleanUp:

            if (errMsg.Length > 0)
            {
                // Unlike the command handlers, this method only builds the error text and does not
                // display it.
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// Starts the run-time. For a local server it first checks that the main service, or its
        /// interactive substitute, is running, and asks the user before continuing when neither is.
        /// It then requires a passed consistency check and loads the data server. If no error text
        /// results, the polling timer is started.
        /// </summary>
        private void ExecuteRunTimetoRunCommand(object arg)
        {
            string errMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

            try
            {
                bool bIsLocalHost;

                // IsLocalHost reports errors through its return value; the answer itself comes
                // back through the out parameter.
                errMsg = AOLUtils.NetUtils.IsLocalHost(AOLControls.AOLGUIUtils.theWinAppContent.AOLServerName, out bIsLocalHost);
                if (errMsg.Length > 0)
                    goto CleanUp;

                if (bIsLocalHost)
                {
                    bool bAOLserviceIsrunning;
                    errMsg = AOLUtils.ServiceUtils.IsAOLServiceRunning(out bAOLserviceIsrunning);
                    if (errMsg != "")
                        goto CleanUp;

                    // The interactive substitute is checked only when the main service is not
                    // running; a running main service skips both the check and the prompt.
                    if (!bAOLserviceIsrunning)
                    {
                        bool bAOLinteractiveServiceIsrunning;
                        errMsg = AOLUtils.ServiceUtils.IsIneractiveServiceRunning(out bAOLinteractiveServiceIsrunning);
                        if (errMsg != "")
                            goto CleanUp;

                        if (bAOLinteractiveServiceIsrunning == false)
                        {
                            // Any answer other than Yes jumps to CleanUp with an empty errMsg.
                            // That path shows no message and goes on to call
                            // StartTimerForPullingInfoFromAOLProject.
                            if (MessageBox.Show(string.Format(AOLLocalization.Properties.Resources.IsCurrentlyUsedAsASubstituteForServiceWeStronglyRecommendThatYouSwitchToUseServiceForProjBBB,
                                    AOLUtils.FileNames.AOLServiceInteractiveCMDNNN_Exe,
                                    AOLUtils.AppUtils.ProductFullName,
                                    AOLUtils.AppUtils.ProductName,
                                    AOLUtils.AppUtils.ProductFullNamePrettyEdition),
                                    AOLUtils.AOLConstants.MSG_TITLE, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                goto CleanUp;
                            }
                        }

                    }
                }

                // When the consistency check is not passed, the handler returns directly,
                // bypassing CleanUp. No message is shown and the timer is not started.
                AOLControls.Dialogs.frmConsistencyCheck theFormConsChk = new AOLControls.Dialogs.frmConsistencyCheck();
                theFormConsChk.ShowDialog();
                if (theFormConsChk.m_PassedCC == false)
                    return;

                // LoadDataServer returns error text, empty on success; only success falls through
                // to the timer start below.
                errMsg = AOLControls.AOLGUIUtils.theWinAppContent.LoadDataServer();
                if (errMsg.Length > 0)
                    goto CleanUp;
            }

            catch (System.Exception ex)
            {
                errMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

        CleanUp:
            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
            else
            {
                // Reached whenever errMsg is empty, including after the user declined the service
                // prompt.
                StartTimerForPullingInfoFromAOLProject();
            }
        }

        public ICommand RunTimetoStopCommand
        {
            get
            {
                if (this._runTimetoStopCommand == null)
                {
                    this._runTimetoStopCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteRunTimetoStopCommand);
                }
                return this._runTimetoStopCommand;
            }
        }

        /// <summary>
        /// Stops the run-time in a fixed order. It refreshes status, confirms with the user if
        /// anything is running, pauses the engine and disconnects from it, then unloads the engine
        /// under the project lock. After another refresh it updates the ribbon and connections,
        /// pauses the run-time and unloads the steady-state program under the lock. A final refresh
        /// closes the sequence. Any step's error text stops the sequence at that step.
        /// </summary>
        private void ExecuteRunTimetoStopCommand(object arg)
        {
            string errMsg = "";
			if (DesignerProperties.GetIsInDesignMode(this)) return;  // When in designer, no need to execute

			try
			{

				// This call comes before the three running and loaded flags are read, so the
				// confirmation decision uses state refreshed by it.
				errMsg = AOLGUIUtils.theWinAppContent.GetProjectStatus(true);		// For Refreshing
				if (errMsg.Length > 0) goto CleanUp;

                // The confirmation is asked only if at least one of the three flags is set;
                // otherwise the stop proceeds without asking.
                if (AlbeDex.WindowsClientAppContent.WinAppContent.m_SSDRunning || AlbeDex.WindowsClientAppContent.WinAppContent.m_EngLoaded ||
                    AlbeDex.WindowsClientAppContent.WinAppContent.m_EngRunning)
                {
                    // Answering No jumps to CleanUp with an empty errMsg. That path shows no
                    // message but still calls StartTimerForPullingInfoFromAOLProject.
                    if (MessageBox.Show(AOLLocalization.Properties.Resources.ThisWillCauseRunningSteadyStateDetectionProgramAndEngineToBeStoppedAndUnloadedAreYouSureTBBB, AOLUtils.AOLConstants.MSG_TITLE, 
                            MessageBoxButton.YesNo) == MessageBoxResult.No) goto CleanUp;
                }

                // Pause and disconnect run before the engine is unloaded, while the engine is
                // still loaded.
                ExecuteRuntimeEnginePauseCommand(null);

                DisconnectFromEngine();

                // The project lock is taken only around the unload call. If UnloadEngEx throws,
                // the lock is still released before the catch below is reached.
                errMsg = AlbeDex.WindowsClientAppContent.AOLProjectObjectLock.ObtainLock(true);
				// If the lock cannot be obtained, nothing has been unloaded yet and the lock error
				// is shown.
				if (errMsg.Length > 0)
					goto CleanUp;

                try
                {
                    AOLUtils.AppContentBase.theAOLProject.UnloadEngEx("Client");
                }
                finally
                {
                    AlbeDex.WindowsClientAppContent.AOLProjectObjectLock.UnLock();
                }

                // A second refresh after the engine unload gives the ribbon update below current
                // project state.
                errMsg = AOLGUIUtils.theWinAppContent.GetProjectStatus(true);       // For Refreshing
                if (errMsg.Length > 0)
                    goto CleanUp;

                errMsg = UpdateRunTimeRibbon_and_Connections();
                if (errMsg.Length > 0)
                    goto CleanUp;

                ExecuteRunTimetoPauseCommand(null);

                // The lock is released between the two unloads and taken again here, so it is not
                // held across the ribbon update and run-time pause.
                errMsg = AlbeDex.WindowsClientAppContent.AOLProjectObjectLock.ObtainLock(true);
                if (errMsg.Length > 0)
                    goto CleanUp;

                try
                {
                    AOLUtils.AppContentBase.theAOLProject.UnLoadSSD();
                }
                finally
                {
                    AlbeDex.WindowsClientAppContent.AOLProjectObjectLock.UnLock();
                }

                // The final refresh's error text, if any, is what CleanUp reports; an empty result
                // starts the polling timer.
                errMsg = AOLControls.AOLGUIUtils.theWinAppContent.GetProjectStatus(true);		// For Refreshing
            }

			catch (System.Exception ex)
			{
				errMsg = ex.Message + "\r\n" + ex.StackTrace;
			}

		CleanUp:
            if (errMsg.Length > 0)
            {
                errMsg = errMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLControls.AOLMessage.Show(Window.GetWindow(this), errMsg, false);
            }
            else
            {
                StartTimerForPullingInfoFromAOLProject();
            }
        }

        /// <summary>
        /// Lazily created and cached like the other commands; it binds to
        /// ExecuteRunTimetoPauseCommand, which the stop handler also calls directly with a null
        /// argument.
        /// </summary>
        public ICommand RunTimetoPauseCommand
        {
            get
            {
                if (this._runTimetoPauseCommand == null)
                {
                    this._runTimetoPauseCommand = new Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteRunTimetoPauseCommand);
                }
                return this._runTimetoPauseCommand;
            }
        }
        #endregion
    }
}
