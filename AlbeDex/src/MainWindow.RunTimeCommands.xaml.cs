/*
 * Runs the main window's run-time commands and its project startup and shutdown. Each command
 * property creates a DelegateCommand on first read, wrapping a private handler. Each handler does
 * nothing in the designer, calls a data-server or engine operation on the shared app content,
 * folds any exception into one message string, and either shows that message with the routine name
 * appended or calls StartTimerForPullingInfoFromAOLProject. MainWindow_Loaded prepares the ribbon,
 * navigator and two 2-second DispatcherTimers, then connects to the project. ShutDownApp closes
 * the window only after DisconnectFromProject has stopped those timers and reset the per-project
 * state it shares with the app content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;

using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Events;

using Infragistics.Windows.OutlookBar;
using Infragistics.Windows;
using Infragistics.Windows.Ribbon;

using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.RibbonTools;

using BelneLia.AlbeDex.AOLControls;
using AOLUtils;

using AlbeDex.WindowsClientAppContent;

using AOLLocalization.Properties;
using System.ComponentModel;
using System.Linq;

namespace AlbeDex
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Asks the shared app content to stop the data server. Any text it returns counts as an
        /// error: the error is shown with the routine name, and the polling timer is not restarted.
        /// </summary>
        private void ExecuteRunTimetoPauseCommand(object arg)
        {
            // Empty means success. Each step below fills sMsg only with error text, and its Length
            // alone decides between the message box and the timer restart.
            var sMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))  //Do not run when design in visual studio designer
            {
                return;
            }

            try
            {
                // An ordinary failure comes back as returned text. The catch below turns
                // exceptions into the same kind of string, so both end in the same handling.
                sMsg = AOLGUIUtils.theWinAppContent.StopDataServer();
            }
            catch (Exception exc)
            {
                // The stack trace is appended so the box shows where the exception arose, not only
                // its message.
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                // ReflectedType.Name gives the class and MethodInfo.ToString gives return type,
                // name and parameter types, so the text ends like Routine=MainWindow.Void
                // ExecuteRunTimetoPauseCommand(System.Object).
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                // Returning here skips the timer restart below, so polling is only restarted after
                // a successful call.
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }

        /// <summary>
        /// Built on first read and cached in the field, so every binding that reads the property
        /// gets the same command instance.
        /// </summary>
        public ICommand RunTimetoContinueCommand
        {
            get
            {
                if (_runTimetoContinueCommand == null)
                {
                    _runTimetoContinueCommand = new DelegateCommand<object>(ExecuteRunTimetoContinueCommand);
                }
                return _runTimetoContinueCommand;
            }
        }

        /// <summary>
        /// Mirror of the pause handler: starts the data server through the app content, reports any
        /// returned text or exception, and restarts polling only on success.
        /// </summary>
        private void ExecuteRunTimetoContinueCommand(object arg)
        {
            var sMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))  //Do not run when design in visual studio designer
            {
                return;
            }

            try
            {
                sMsg = AOLGUIUtils.theWinAppContent.StartDataServer();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }

        /// <summary>
        /// Lazily created and cached like the other command properties; it wraps the engine-load
        /// handler below.
        /// </summary>
        public ICommand RuntimeEngineRunCommand
        {
            get
            {
                if (_runTimeEngineRunCommand == null)
                {
                    _runTimeEngineRunCommand = new DelegateCommand<object>(ExecuteRuntimeEngineRunCommand);
                }
                return _runTimeEngineRunCommand;
            }
        }

        /// <summary>
        /// Loads the engine, then branches on LoadEngine's result. Empty: ribbon and connections
        /// are updated, then the engine is connected and the timers started. The localized
        /// unexpected-termination text: it is shown as is. Any other text: it can be replaced by
        /// the project's denial-message handling.
        /// </summary>
        private void ExecuteRuntimeEngineRunCommand(object arg)
        {
            var     sMsg = "";
            // Holds what DisplayDenialMessage returns, which decides whether a message survives.
            var     sResult = "";

            /* Do not run when design in visual studio designer */
            if (DesignerProperties.GetIsInDesignMode(this))  
            {
                return;
            }

            try
            {
                sMsg = AOLGUIUtils.theWinAppContent.LoadEngine();
                if (sMsg.Length > 0)
                {
                    // Compared ignoring case under the invariant culture against the localized
                    // resource. An exact match skips the denial check and goes straight to the
                    // message box.
                    if (sMsg.Equals(AOLLocalization.Properties.Resources.TheEngineWasUnexpectedlyTerminatedItWillBeRecoveredSoon, StringComparison.InvariantCultureIgnoreCase))
                    {
                        /* Leave sMsg there and it will show message box */
                    }
                    else
                    {
                        // DoEvents pumps the Windows Forms message queue, and the 500 ms sleep
                        // then blocks the UI thread. DenialMessage is read only after both.
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                        /* Check for denial message at this point */
                        try
                        {
                            // A non-empty denial message replaces LoadEngine's text with
                            // DisplayDenialMessage's result. An empty result clears sMsg, so no
                            // box is shown and the timer restarts. With no denial message, or when
                            // reading it throws, LoadEngine's own text stays.
                            var sDenialMessage = AppContentBase.theAOLProject.DenialMessage;
                            if (sDenialMessage.Length > 0)
                            {
                                sResult = AOLGUIUtils.DisplayDenialMessage(Window.GetWindow(this), sDenialMessage);
                                if (sResult.Length > 0)
                                {
                                    sMsg = sResult;
                                }
                                else
                                {
                                    sMsg = "";
                                }
                            }

                        }
                        catch
                        {
                            /* Explicitly let it pass through, no message here           */
                            /* because AOLProject.theDenialMessage was run from engine   */
                        }
                    }
                }
                else
                {
                    // Only reached when LoadEngine returned nothing. If
                    // UpdateRunTimeRibbon_and_Connections returns text, that text falls through to
                    // the message box and the engine is not connected.
                    sMsg = UpdateRunTimeRibbon_and_Connections();
                    if (sMsg.Length > 0)
                    {
                    }
                    else
                    {
                        // The engine is connected first. RuntimeInfo then replaces and starts both
                        // polling timers.
                        ConnectToEngineEx(false);
                        RuntimeInfo();
                    }
                }

            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }
        /// <summary>
        /// Replaces both polling timers with new, running 2-second DispatcherTimers, unless a
        /// project disconnect is under way. The catch below keeps any failure from reaching the
        /// caller.
        /// </summary>
        private void RuntimeInfo()
        {
            var sMsg = "";

            try
            {
                // DisconnectFromProject sets this flag before it stops the timers. Skipping here
                // means a run that happens during that teardown cannot create new running timers.
                if (WinAppContent.m_IsDisconnectingFromProject)
                {
                    goto WrapUp;
                }

                // Timers from an earlier start are stopped and unhooked before new ones replace
                // them in the fields, so later Stop calls through the fields reach every timer.
                if (m_TimerForPullingInfoFromAOLProject != null)
                {
                    m_TimerForPullingInfoFromAOLProject.Stop();
                    m_TimerForPullingInfoFromAOLProject.Tick -= m_TimerForPullingInfoFromAOLProject_Tick;
                }
                if (m_TimerForUpdatingRTUFormData != null)
                {
                    m_TimerForUpdatingRTUFormData.Stop();
                    m_TimerForUpdatingRTUFormData.Tick -= m_TimerForUpdatingRTUFormData_Tick;
                }
                // A DispatcherTimer raises Tick on the dispatcher thread it was created on, here
                // the window's, so the handlers run on the UI thread.
                m_TimerForPullingInfoFromAOLProject = new System.Windows.Threading.DispatcherTimer();
                m_TimerForPullingInfoFromAOLProject.Tick += new EventHandler(m_TimerForPullingInfoFromAOLProject_Tick);
                // TimeSpan(0, 0, 2) means 0 hours, 0 minutes, 2 seconds, the same interval
                // MainWindow_Loaded uses.
                m_TimerForPullingInfoFromAOLProject.Interval = new TimeSpan(0, 0, 2);
                m_TimerForPullingInfoFromAOLProject.Start();

                m_TimerForUpdatingRTUFormData = new System.Windows.Threading.DispatcherTimer();
                m_TimerForUpdatingRTUFormData.Tick += new EventHandler(m_TimerForUpdatingRTUFormData_Tick);
                m_TimerForUpdatingRTUFormData.Interval = new TimeSpan(0, 0, 2);
                m_TimerForUpdatingRTUFormData.Start();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            // The disconnect path jumps here with sMsg still empty, so it leaves without doing
            // anything.
            WrapUp:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
            }
        }

        public ICommand RuntimeEngineStopCommand
        {
            get
            {
                if (_runTimeEngineStopCommand == null)
                {
                    _runTimeEngineStopCommand = new DelegateCommand<object>(ExecuteRuntimeEngineStopCommand);
                }
                return _runTimeEngineStopCommand;
            }
        }

        /// <summary>
        /// Unloads the engine while holding the project object lock only for the check. If the
        /// project is started, the lock is released before the confirmation box, so it is never
        /// held while the box waits. UnloadEngine runs with the lock released on every path.
        /// </summary>
        private void ExecuteRuntimeEngineStopCommand(object arg)
        {
            var     sMsg = "";
            // A null command parameter keeps the default, which is to confirm.
            bool    bConfirmOverLockRequest = true;
            // Set true only after ObtainLock succeeded. Every release clears it before calling
            // UnLock, so WrapUp unlocks only when an exception left the lock held, and never
            // twice.
            var     HaveDataBaseLock = false;

            /* Do not run when design in visual studio designer */
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                if (arg != null)
                {
                    // A parameter of false skips the confirmation box. A parameter that is not a
                    // bool throws InvalidCastException here and ends up as the displayed message.
                    bConfirmOverLockRequest = (bool)arg;
                }

                // A non-empty result means the lock was not obtained. The jump leaves
                // HaveDataBaseLock false, so WrapUp does not unlock.
                sMsg = AOLProjectObjectLock.ObtainLock(true);
                if (sMsg.Length > 0)
                {
                    goto WrapUp;
                }
                HaveDataBaseLock = true;

                if (AppContentBase.theAOLProject.Started)
                {
                    if (HaveDataBaseLock)
                    {
                        HaveDataBaseLock = false;
                        AOLProjectObjectLock.UnLock();
                    }
                    if (bConfirmOverLockRequest)
                    {
                        // Only an explicit No cancels. The lock is already released, so cancelling
                        // reaches WrapUp with an empty message and still restarts the polling
                        // timer.
                        if (MessageBox.Show(AOLLocalization.Properties.Resources.ThisWillCauseRunningEngineToBeStoppedAndUnloadedAreYouSureThatYouWantToProceed, AOLConstants.MSG_TITLE, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                           goto WrapUp;
                        }
                    }
                }

                // Reached with the lock still held only when the project was not started. It is
                // released here before unloading.
                if (HaveDataBaseLock)
                {
                    HaveDataBaseLock = false;
                    AOLProjectObjectLock.UnLock();
                }
                UnloadEngine();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            WrapUp:
            if (HaveDataBaseLock)
            {
                AOLProjectObjectLock.UnLock();
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }

        public ICommand RuntimeEngineContinueCommand
        {
            get
            {
                if (_runTimeEngineContinueCommand == null)
                {
                    _runTimeEngineContinueCommand = new DelegateCommand<object>(ExecuteRuntimeEngineContinueCommand);
                }
                return _runTimeEngineContinueCommand;
            }
        }

        /// <summary>
        /// Starts the engine through the app content. Any returned text or exception is shown, and
        /// polling is restarted only on success.
        /// </summary>
        private void ExecuteRuntimeEngineContinueCommand(object arg)
        {
            var sMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))  //Do not run when design in visual studio designer
            {
                return;
            }

            try
            {
                sMsg = AOLGUIUtils.theWinAppContent.StartEngine();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }

        public ICommand RuntimeEnginePauseCommand
        {
            get
            {
                if (_runTimeEnginePauseCommand == null)
                {
                    _runTimeEnginePauseCommand = new DelegateCommand<object>(ExecuteRuntimeEnginePauseCommand);
                }
                return _runTimeEnginePauseCommand;
            }
        }

        /// <summary>
        /// Stops the engine through the app content, with the same message and timer-restart
        /// handling as the other engine commands.
        /// </summary>
        private void ExecuteRuntimeEnginePauseCommand(object arg)
        {
            var sMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))  //Do not run when design in visual studio designer
            {
                return;
            }

            try
            {
                sMsg = AOLGUIUtils.theWinAppContent.StopEngine();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
                return;
            }

            StartTimerForPullingInfoFromAOLProject();
        }


        /// <summary>
        /// Switch On/Off of Activation Bar.
        /// </summary>
        private void RemoveActBar_Click(object sender, RoutedEventArgs e)
        {
            // A null ActivationContent removes the bar from the content host.
            ContentHost.ActivationContent = null;
        }

        /// <summary>
        /// Switch On/Off of Activation Bar.
        /// </summary>
        private void AddActBar_Click(object sender, RoutedEventArgs e)
        {
            // A new ActivationBarContent is created on each click, so nothing from a previously
            // shown bar is kept.
            ContentHost.ActivationContent = new ActivationBarContent();
        }

        /// <summary>
        /// Prepares the ribbon and navigator, creates the polling timers without starting them,
        /// runs one-time initialization, and connects to the stored server and project. Any failure
        /// shows a blocking message and shuts the app down. A quiet exit from the connect step
        /// shuts down without a message.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string sMsg         = "";
            ConnectToProjectErrorEnum theConnectErrorEnum = default(ConnectToProjectErrorEnum);
            // Set by ConnectToProject. When true, the app closes without showing anything.
            var                 QuietExit   = false;

            try
            {
                InVisibleCommunityGroup();

                var     theWindow = Window.GetWindow(this);

                // Hiding navigator bar when APC Web starts since Runtime tab is selected by default
                NavigatorBar.Visibility = System.Windows.Visibility.Collapsed;

                SetIsEnabledBindingForPSVGroup();

                // DisconnectFromProject calls Stop on these fields without a null check. They are
                // therefore created here, ahead of OneTimeInitialization and the connect step,
                // whose failures lead to ShutDownApp.
                m_TimerForPullingInfoFromAOLProject = new System.Windows.Threading.DispatcherTimer();
                m_TimerForPullingInfoFromAOLProject.Tick += new EventHandler(m_TimerForPullingInfoFromAOLProject_Tick);
                m_TimerForPullingInfoFromAOLProject.Interval = new TimeSpan(0, 0, 2);

                m_TimerForUpdatingRTUFormData = new System.Windows.Threading.DispatcherTimer();
                m_TimerForUpdatingRTUFormData.Tick += new EventHandler(m_TimerForUpdatingRTUFormData_Tick);
                m_TimerForUpdatingRTUFormData.Interval = new TimeSpan(0, 0, 2);

                /* App level Initialization */
                sMsg = AOLGUIUtils.OneTimeInitialization(this);
                // Initialization failure skips the connect step. WrapUp shows the message and
                // shuts down.
                if (sMsg.Length > 0)
                {
                    goto WrapUp;
                }

                // Runs on every load, whether or not a project connection follows.
                DeleteNewWindow();

                /* Connect to Project */
                if ((AppContentBase.m_CurrentServer.Length > 0) && (AppContentBase.ProjectName.Length > 0))
                {
                    // Connect only when both the server and the project name are non-empty.
                    // Otherwise the window stays open with no project and no error.
                    sMsg = AOLGUIUtils.ConnectToProject(theWindow, AppContentBase.m_CurrentServer, AppContentBase.ProjectName, 
                                                        WinAppContent.m_CheckOutForEdit, out theConnectErrorEnum, out QuietExit);
                    if (sMsg.Length > 0 )
                    {
                        goto WrapUp;
                    }

                    // sMsg is empty here, so WrapUp skips the message box, and the QuietExit check
                    // at the end calls ShutDownApp.
                    if (QuietExit)
                    {
                        /* Exit the app */
                        goto WrapUp;
                    }

                    /* Post messages to do things after MainWindow->ShowInputView(AOLConfig) has handled the window_loaded handler */
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded
                                            , new Action(() =>
                                            {
                                                // Queued at Loaded priority, so this runs after the
                                                // current Loaded handling has finished, not inside
                                                // it. The node model is created before
                                                // OnAfterProjectInitialization runs.
                                                AOLGUIUtils.CreateNodeModel();

                                                /* Finish auto connect */
                                                OnAfterProjectInitialization(isRestore: true);
                                            }));
                }
             }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            /* Wrap up */
            WrapUp:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                // The window itself is the owner, and the Blocking level is passed.
                AOLMessage.Show(this, sMsg, MessageLevelEnum.Blocking);

                // ShutDownApp closes the window only if DisconnectFromProject succeeds. Otherwise
                // its own message is shown and the window stays.
                ShutDownApp();

                return;
            }

            // Reached with an empty message, which covers both a normal load and a quiet exit.
            if (QuietExit)
            {
                ShutDownApp();
            }
        }

        /// <summary>
        /// Collapses the ribbon group with Id RGCommunity on the tab named Resources, if both
        /// exist. Every exception is swallowed, so an unexpected ribbon layout leaves the group
        /// visible and the load continues.
        /// </summary>
        private void InVisibleCommunityGroup()
        {
            try
            {
                if (_xamRibbon != null)
                {
                    var rTab = _xamRibbon.Tabs.FirstOrDefault(tab => tab.Name == "Resources");

                    if (rTab != null && rTab.RibbonGroups != null)
                    {
                        var RibbonGroup = rTab.RibbonGroups.FirstOrDefault(p => p.Id == "RGCommunity");

                        if (RibbonGroup != null)
                        {
                            RibbonGroup.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the ButtonTool with Id Window:NewWindow from the group with Id Window on the tab
        /// named View. Only the first View tab and its first Window group are searched. An
        /// exception is shown in a message box but does not stop the load.
        /// </summary>
        private void DeleteNewWindow()
        {
            string sMsg = string.Empty;
            try
            {
                if (_xamRibbon == null)
                {
                    return;
                }

                foreach (RibbonTabItem tabItem in _xamRibbon.Tabs)
                {
                    // The tab name is compared ignoring case under the invariant culture, while
                    // the group and tool Ids below must match exactly.
                    if (string.Equals(tabItem.Name.ToString(), "View", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Find the Window group.
                        foreach (Infragistics.Windows.Ribbon.RibbonGroup ribbonGroup in tabItem.RibbonGroups)
                        {
                            if (ribbonGroup.Id.ToString() == "Window")
                            {
                                foreach (ButtonTool rGroup in ribbonGroup.Items.OfType<ButtonTool>())
                                {
                                    if (rGroup.Id.ToString() == "Window:NewWindow")
                                    {
                                        ribbonGroup.Items.Remove(rGroup);
                                        // Breaking right after Remove ends the enumeration of
                                        // Items before the changed collection is advanced again.
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
            }
        }

        /// <summary>
        /// Copies the open screens into the navigation tools. Every screen goes to the backward
        /// tool, then the active screen and every later one go to the forward tool. Example:
        /// screens A, B, C with B active give backward A, B, C and forward B, C.
        /// </summary>
        private void AddScreenItems()
        {
            string sMsg = "";
            try
            {
                List<ScreenContentControl> ScreenList = GetScreensNames();

                int ActivateScreenindex = ScreenList.IndexOf(ActiveScreen);
                // If the active screen is not in the list, IndexOf gives -1 and nothing is added
                // to either tool.
                if (ActivateScreenindex < 0)
                {
                    return;
                }

                for (int i = 0; i < ScreenList.Count; i++)
                {
                    ScreenNavigationHistoryItem item = new ScreenNavigationHistoryItem
                    {
                        Header = ScreenList[i].Header,
                        ScreenFactoryKey = ScreenList[i].ScreenFactoryKey,
                        ScreenSubject = ScreenList[i].ScreenSubject
                    };
                    // Each call searches the ribbon again for the tools, once per screen and side.
                    AddScreenItems(item, true);
                }

                for (int i = ActivateScreenindex; i < ScreenList.Count; i++)
                {
                    ScreenNavigationHistoryItem item = new ScreenNavigationHistoryItem
                    {
                        Header = ScreenList[i].Header,
                        ScreenFactoryKey = ScreenList[i].ScreenFactoryKey,
                        ScreenSubject = ScreenList[i].ScreenSubject
                    };
                    AddScreenItems(item, false);
                }
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
            }

            return;
        }

        /// <summary>
        /// Adds item to the backward tool (CommandAdd) or to the forward tool (not CommandAdd) of
        /// the View tab's Window group.
        /// </summary>
        private void AddScreenItems(ScreenNavigationHistoryItem item, bool CommandAdd)
        {
            string sMsg = "";
            try
            {
                List<ScreenContentControl> ScreenList = GetScreensNames();

                if (_xamRibbon == null)
                {
                    return;
                }

                foreach (RibbonTabItem tabItem in _xamRibbon.Tabs)
                {
                    // The tab and group are matched by their displayed Header and Caption,
                    // compared exactly, not by Name or Id as in DeleteNewWindow. The breaks stop
                    // after the first View tab and its first Window group.
                    if (tabItem.Header.ToString() == "View")
                    {
                        // Find the Window group.
                        foreach (Infragistics.Windows.Ribbon.RibbonGroup ribbonGroup in tabItem.RibbonGroups)
                        {
                            if (ribbonGroup.Caption.ToString() == "Window")
                            {
                                // The two outer foreach loops cast every element to their declared
                                // type. An element of another type throws, and the rest of the
                                // update is abandoned by the catch below. The tool loops skip
                                // elements of other types.
                                foreach (ToolHorizontalWrapPanel ribbonGroupItem in ribbonGroup.Items)
                                {
                                    foreach (ButtonGroup btnGrp in ribbonGroupItem.Children)
                                    {
                                        foreach (ScreenNavigateBackwardTool rGroup in btnGrp.Children.OfType<ScreenNavigateBackwardTool>())
                                        {
                                            // Only a tool named PART_NavigateBackwardTool receives
                                            // the item, and only when CommandAdd is true. The
                                            // forward loop mirrors this for false, so one call
                                            // feeds one side.
                                            if (rGroup.Name == "PART_NavigateBackwardTool")
                                            {
                                                if (CommandAdd)
                                                {
                                                    // Nothing here clears earlier entries or checks for
                                                    // duplicates, so each call adds one more entry.
                                                    rGroup.NavigationHistory.Add(item);
                                                }

                                            }
                                        }
                                        foreach (ScreenNavigateForwardTool rGroup in btnGrp.Children.OfType<ScreenNavigateForwardTool>())
                                        {
                                            if (rGroup.Name == "PART_NavigateForwardTool")
                                            {
                                                if (!CommandAdd)
                                                {
                                                    rGroup.NavigationHistory.Add(item);
                                                }

                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
            }

            return;
        }

        /// <summary>
        /// Finds the GroupsPresenter named PART_NavigationArea inside NavigatorBar and collapses
        /// the last OutlookBarGroup among its items. Other item types are skipped. Example: items
        /// g1, text, g2 collapse g2 only.
        /// </summary>
        private void SetIsEnabledBindingForPSVGroup()
        {
            string sMsg = string.Empty;

            try
            {
                if (NavigatorBar != null)
                {
                    // The as cast yields null when the element found is missing or not a
                    // GroupsPresenter, and that case changes nothing.
                    GroupsPresenter _groupsPresenter = Infragistics.Windows.Utilities.GetDescendantFromName(NavigatorBar, "PART_NavigationArea") as GroupsPresenter;
                    if (_groupsPresenter != null)
                    {
                        // An empty item list returns without collapsing anything.
                        if ((_groupsPresenter.Items.Count == 0))
                        {
                            return;
                        }

                        if (_groupsPresenter.Items == null)
                        {
                            return;
                        }

                        OutlookBarGroup theGroup = null;
                        foreach (object theObject in _groupsPresenter.Items)
                        {
                            // Each match overwrites theGroup, so after the loop it holds the last
                            // OutlookBarGroup found.
                            if (theObject is OutlookBarGroup outlookBarGroup)
                            {
                                theGroup = outlookBarGroup;
                            }
                        }

                        if (theGroup != null)
                        {
                            //hide for version 10.0;
                            theGroup.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
            }

        }


        /// <summary>
        /// Closes the window only when DisconnectFromProject returns no message. Otherwise that
        /// message, with this routine's name added, is shown and the window stays open.
        /// </summary>
        public void ShutDownApp()
        {
            var sMsg = "";

            try
            {                
                sMsg = DisconnectFromProject();
                if (sMsg.Length > 0)
                {
                    goto WrapUp;
                }

                this.Close();
            }
            catch (Exception exc)
            {
                sMsg = exc.Message + "\r\n" + exc.StackTrace;
            }

            WrapUp:
            if (sMsg.Length > 0)
            {
                sMsg = sMsg + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), sMsg);
            }
        }

        /// <summary>
        /// Tears down the project connection in a fixed order and returns error text, or empty on
        /// success. Failures of most steps are discarded so the teardown goes on. Only an EndConfig
        /// failure stops it early and is returned. With no configuration object it returns empty at
        /// once and resets nothing.
        /// </summary>
        private string DisconnectFromProject()
        {
            string result = "";

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    goto WrapUp;
                }

                // Set before the timers are stopped, so RuntimeInfo, if it runs during teardown,
                // does not create new running timers.
                WinAppContent.m_IsDisconnectingFromProject = true;

                // The timers are stopped again after each major step below. Each repeat turns off
                // a timer that a step in between may have restarted, and has no effect on one
                // already stopped.
                m_TimerForPullingInfoFromAOLProject.Stop();
                m_TimerForUpdatingRTUFormData.Stop();

                /* Commit last change before exiting app */
                result = AOLGUIUtils.CommitLastChange("", "", "", "");
                // A failed commit is discarded so the remaining teardown still runs.
                if (result.Length > 0)
                {
                    result = "";
                }

                /* Close HYSYS Model if Sim/Opt are running */
                AOLGUIUtils.CloseHYSYSModel(Window.GetWindow(this));

                m_TimerForPullingInfoFromAOLProject.Stop();
                m_TimerForUpdatingRTUFormData.Stop();

                // Failure to save the flags is discarded like the commit result.
                result = SaveSSDEngLoadStartFlags();

                if (result.Length > 0)
                {
                    result = "";
                }

                // The engine is disconnected only when an engine object exists, so a session that
                // never connected one skips this.
                if (AOLGUIUtils.theWinAppContent.m_TheEngine != null)
                {
                    DisconnectFromEngineEx(false);
                }

                m_TimerForPullingInfoFromAOLProject.Stop();
                m_TimerForUpdatingRTUFormData.Stop();

                SaveLastStatus();

                // An EndConfig failure is returned at once. AfterCloseConnect, the static reset
                // and the field clearing below are skipped, and ShutDownApp then keeps the window
                // open.
                result = AOLGUIUtils.EndConfig();
                if (result != "")
                {
                    goto WrapUp;
                }

                // Closes screens and resets the ribbon; its failure is discarded.
                result = AfterCloseConnect();

                if (result.Length > 0)
                {
                    result = "";
                }

                m_TimerForPullingInfoFromAOLProject.Stop();
                m_TimerForUpdatingRTUFormData.Stop();

                AOLGUIUtils.theWinAppContent.m_TheDataServer = null;

                // The batch size is set back to 500 for the next connection.
                AOLConstants.MaxNumberOfNodesPerBatch = 500;

                // The next connection will connect to the engine again.
                WinAppContent.m_ShouldConnectToEngine = true;

                AOLGUIUtils.theWinAppContent.m_TheEngine = null;
                AOLGUIUtils.theWinAppContent.m_TheDataServer = null;

                m_TimerForPullingInfoFromAOLProject.Stop();
                m_TimerForUpdatingRTUFormData.Stop();

                // Update Recent Project information

                result = AOLGUIUtils.UpdateRecentProjects();

                if (result.Length > 0)
                {
                    result = "";
                }

                // Reset all members related to project connection
                AppContentBase.ReinitializeStaticMembers();

                // Everything from here on clears per-project values on the shared app content, so
                // a later connection starts without the previous project's server, caches, rights
                // or culture.
                AOLGUIUtils.theWinAppContent.AOLServerName = "";

                AOLGUIUtils.theWinAppContent.InitializationFailed = false;
                AOLGUIUtils.theWinAppContent.ContinueAfterStartupWindow = false;
                AOLGUIUtils.m_PersistedMessageQueue.Clear();
                AOLGUIUtils.theWinAppContent.ClearCache();

                // A project info object that existed is replaced, not left null: a new ProjInfo is
                // created and its built-in units are loaded, and a failure of that load is
                // discarded.
                if (AOLGUIUtils.theWinAppContent.TheProjInfo != null)
                {
                    AOLGUIUtils.theWinAppContent.TheProjInfo = null;
                    AOLGUIUtils.theWinAppContent.TheProjInfo = new ProjInfo();
                    result = AOLGUIUtils.theWinAppContent.TheProjInfo.LoadBuildInUnits();
                    if (result.Length > 0)
                    {
                        result = "";
                    }
                }

                // The run-time project info's cache is cleared before the reference is dropped.
                if (AOLGUIUtils.theWinAppContent.RTProjInfo != null)
                {
                    AOLGUIUtils.theWinAppContent.RTProjInfo.ClearCache();
                    AOLGUIUtils.theWinAppContent.RTProjInfo = null;
                }

                AOLGUIUtils.theWinAppContent.m_CfgClientID = "";
                AOLGUIUtils.theWinAppContent.m_ClientFolder = "";
                AOLGUIUtils.theWinAppContent.AOLSysWorkDirTop = "";
                AOLGUIUtils.theWinAppContent.ProjectCanBeEdited = false;
                AOLGUIUtils.theWinAppContent.AuthorizedToEditProject = false;
                AOLGUIUtils.theWinAppContent.Pw = "";
                AOLGUIUtils.theWinAppContent.ServerCulture = null;
                AOLGUIUtils.theWinAppContent.ServerCultureName = "";
                // The list is emptied in place rather than replaced, and only when it exists.
                if (AOLGUIUtils.theWinAppContent.DataSourceNameList != null)
                {
                    AOLGUIUtils.theWinAppContent.DataSourceNameList.Clear();
                }
            }
            catch (Exception exc)
            {
                result = exc.Message + "\r\n" + exc.StackTrace;
            }

            WrapUp:
            if (result.Length > 0)
            {
                result = result + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
            }

            return result;
        }

        /// <summary>
        /// Resets the window to its no-project state: closes every screen, hides the navigator and
        /// the Home and RunTime tabs, selects the Resources tab and resets the title. Returns empty
        /// without touching the UI when there is no current Application.
        /// </summary>
        private string AfterCloseConnect()
        {
            string result = "";

            try
            {
                if (System.Windows.Application.Current == null)
                {
                    goto WrapUp;
                }

                ForceCloseAllScreens();

                NavigatorBar.Visibility = System.Windows.Visibility.Collapsed;

                rtiHome.Visibility = System.Windows.Visibility.Collapsed;
                rtiRunTime.Visibility = System.Windows.Visibility.Collapsed;

                _xamRibbon.SelectedTab = Resources;
                // The title becomes the localized no-document text, a spaced dash, then the
                // product's full name.
                this.Title = AOLLocalization.Properties.Resources.NoDocument + " - " + AppUtils.ProductFullNamePrettyEditionWithA1;

            }
            catch (Exception exc)
            {
                result = exc.Message + "\r\n" + exc.StackTrace;
            }

            WrapUp:
            if (result.Length > 0)
            {
                result = result + "\r\n" + "Routine=" + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().ToString();
            }

            return result;
        }
    }
}
