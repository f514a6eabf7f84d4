/*
 * Connects this shell window to the engine and the project, and keeps its ribbon, runtime forms
 * and control panels updated from them. ConnectToEngine registers one client object with the
 * engine and stores it, along with the engine, in AOLGUIUtils.theWinAppContent.
 * DisconnectFromEngine removes that client and clears both references, so the next connect
 * registers a new client. Two timers drive the runtime refresh: one polls project status and the
 * data server, the other reloads runtime form data. Each tick guards against re-entry with a
 * WinAppContent flag. Nearly every method collects errors in one string, adds the routine name,
 * and then either shows it or returns it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using Unity;
using Microsoft.Practices.Composite.Events;
using BelneLia.Visualisation.CommonShell;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.AOLControls;
using System.Windows.Input;
using System.Collections.Generic;
using BelneLia.AlbeDex.AOLControls.Pages;

using System.Windows.Controls;
using System.Diagnostics;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using System.Reflection;
using BelneLia.HtmlHelp;
using BelneLia.AlbeDex.RemotingHelper;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace AlbeDex
{
    public partial class MainWindow : BelneLia.Visualisation.CommonShell.CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the current shell layout to the client layout file, replacing any copy from an
        /// earlier run. The old file is deleted first, so if AOLwnApplication is null or the save
        /// fails, no layout file is left at all. Errors are not thrown; they are shown in a message
        /// box with the routine name added.
        /// </summary>
        private void SaveLastStatus()
        {
            bool bSuccessful;
            string strErr = "";

            try
            {
                string strPathName = GetClientLayoutFilePathName();
                if (!string.IsNullOrEmpty(strPathName))
                {
                    //Delete the last file
                    if (!string.IsNullOrEmpty(strPathName) && File.Exists(strPathName))
                    {
                        // The success flag from the delete is not checked; the save below runs
                        // whether or not the old file went away.
                        WinAppContent.DeleteFile(strPathName, out bSuccessful);
                    }

                    //Then save
                    if (this.AOLwnApplication != null)
                    {
                        string strContents = this.AOLwnApplication.SaveShellSettings();

                        // SaveAppSettings returns an error string, not a bool; an empty string
                        // means the settings were written.
                        strErr = AOLGUIUtils.theWinAppContent.TheConfigObj.SaveAppSettings(strPathName, strContents);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception becomes the same kind of error text as a returned error, so both
                // reach the single reporting block below.
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (strErr.Length > 0)
            {
                // The routine suffix has the form "MainWindow.Void SaveLastStatus()": the
                // reflected type name, then MethodBase.ToString(), which gives the return type and
                // signature.
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Saves the layout before the base closing logic runs, so the layout is stored while the
        /// window and its content still exist.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            string strErr = string.Empty;

            try
            {
                // SaveLastStatus catches and shows its own errors, so this catch mostly handles
                // exceptions thrown from base.OnClosing.
                SaveLastStatus();
                base.OnClosing(e);
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                            System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                            System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Refills the model name combo box from the application's model list and keeps the
        /// previous selection where possible. If a model is open whose folder is not in the new
        /// list, the user is warned and that model is closed. Every failure jumps to L0, skips the
        /// combo box update, and is shown once with the routine name.
        /// </summary>
        public void UpdateRibbonModelsNames()
        {
            string strErr = "";

            try
            {
                List<string> lstModelNames;

                // A non-empty return means the list could not be read; lstModelNames is then not
                // used.
                strErr = AOLGUIUtils.theWinAppContent.GetModelNameList(out lstModelNames);
                if (strErr != "")
                {
                    goto L0;
                }

                string strPreviousModelNameSelected = "";
                // The selected name is captured as a string before ItemsSource is replaced,
                // because the rebinding below clears the selection.
                if (cboModelName.SelectedItem != null)
                {
                    strPreviousModelNameSelected = cboModelName.SelectedItem.ToString();
                }

                string strCurrMdlFolderName;
                string strCurrMdlFileName;
                bool bFoundModelOpened = false;

                if (AOLGUIUtils.m_OpenModelPathName != "")
                {
                    // DividePath splits the open model's path into a folder part and a file part.
                    // Only the folder part is compared with the model names below.
                    strErr = AOLUtils.FileFolderUtils.DividePath(AOLGUIUtils.m_OpenModelPathName, out strCurrMdlFolderName, out strCurrMdlFileName);
                    if (strErr.Length > 0)
                    {
                        goto L0;
                    }

                    foreach (string StrModelName in lstModelNames)
                    {
                        // The match ignores case and uses the invariant culture, so a folder named
                        // "PLANT1" matches a list entry "plant1".
                        if (strCurrMdlFolderName.Equals(StrModelName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bFoundModelOpened = true;
                            break;
                        }
                    }

                    // The open model has no entry in the refreshed list, so it is closed instead
                    // of being left attached to a model the combo box can no longer show.
                    if (bFoundModelOpened == false)
                    {
                        System.Windows.MessageBox.Show(string.Format(AOLLocalization.Properties.Resources.ModelIsCurrentlyOpenedByAlbeDexForVariableCopyPasteAndWillBeClosed,
                            AOLGUIUtils.m_OpenModelPathName),
                            AOLConstants.MSG_TITLE, System.Windows.MessageBoxButton.OK);

                        // If closing fails, OnHYSYSModelClosed is skipped and the combo box is not
                        // refreshed, so the window still reflects the model as open.
                        strErr = AOLGUIUtils.CloseHYSYSModel(System.Windows.Window.GetWindow(this));
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }

                        strErr = OnHYSYSModelClosed();
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                    }
                    else
                    {
                        // Set only when the open model is still listed, and before the selection
                        // is cleared and reassigned below, so the flag is already in place for any
                        // handler those changes raise.
                        AOLGUIUtils.m_DoNotCloseHYSYSModelOnCboModelNameSelectionChange = true;
                    }
                }
                else
                {
                    strCurrMdlFolderName = "";
                }

                // The selection is cleared before ItemsSource is swapped, so the old item is not
                // kept selected against the new list.
                cboModelName.SelectedItem = null;
                cboModelName.ItemsSource = lstModelNames;
                // Restores the earlier name. If that name is not in the new list, or nothing was
                // selected before, the combo box is left with no selection.
                cboModelName.SelectedItem = strPreviousModelNameSelected;
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Refills the graphic name combo box from the form list and leaves nothing selected. A
        /// list error skips the rebinding and is shown with the routine name.
        /// </summary>
        public void UpdateRibbonFormNames()
        {
            string strErr = "";

            try
            {
                List<string> lstFormNames;

                strErr = AOLGUIUtils.theWinAppContent.GetFormList(out lstFormNames);
                if (strErr != "")
                {
                    goto L0;
                }

                // The selection is cleared first so that no item from the previous list stays
                // selected once the new source is bound.
                cboGraphicName.SelectedItem = null;
                cboGraphicName.ItemsSource = lstFormNames;
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Runs the database report chosen in the tags gallery. The item's Key is mapped to a
        /// DBReportValues member and passed to GenDBReport as a short. A wait cursor is shown while
        /// the report runs.
        /// </summary>
        private void TagsGalleryTools_ItemClicked(object sender, Infragistics.Windows.Ribbon.Events.GalleryItemEventArgs e)
        {
            string strErr = "";
            // The handler does nothing in the designer, where the application's main window and
            // its data are not available.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // The cursor is saved before the try block so that L0 can restore it on every path:
            // success, a report error, an unknown key, or an exception.
            Cursor SavedCursor = System.Windows.Application.Current.MainWindow.Cursor;

            string strReportName = "";

            try
            {
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                // The gallery item's Key, not its caption, chooses the report, so keys must match
                // these case labels exactly, including case.
                strReportName = e.Item.Key;
                switch (strReportName)
                {
                    //Tags and Plant Variables Reports
                    case "AllUnlinkedTags":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.AllUnlinkedTags);
                        if(strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "AllUnlinkedPlantVariables":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.AllUnlinkedPlantVariables);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "EOVTLinks":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.EOVTLinks);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "AllTagEOScriptLinks":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.AllTagEOScriptLinks);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;

                    //Model Variables Reports
                    case "AverageSSOutputTags":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.SSPVAvgPVs);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "EOVariablePairing":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.EOVariablesPairings);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    //Tags and Plant Variables Reports
                    case "VariableIOLinks":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.VariableIOLinks);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "EOVariableBounds":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.EOVariableBounds);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "RampConfig":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.SolutionImplementation);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    case "SolutionImplementation":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.SolutionImplementation);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;

                    //Tags and Plant Variables Reports
                    case "AllOutTags":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.AllOutTags);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;

                    //Other
                    case "CompareXFiles":
                        strErr = AOLGUIUtils.GenDBReport((short)DBReportValues.SandStone);
                        if (strErr.Length > 0)
                        {
                            goto L0;
                        }
                        break;
                    // An unknown key produces no error and no report; control goes straight to L0,
                    // where the cursor is restored.
                    default:
                        goto L0;
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Every path through the handler passes this label, so the wait cursor never outlives
            // the click.
            L0:
            System.Windows.Application.Current.MainWindow.Cursor = SavedCursor;

            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Starts the runtime form refresh timer. Its tick handler stops the timer at once, so each
        /// Start produces at most one refresh.
        /// </summary>
        public void StartTimerForUpdatingRTUFormData()
        {
            string strErr = "";

            try
            {
                // An exception from Start is caught and formatted with the routine name, but it is
                // neither displayed nor returned.
                m_TimerForUpdatingRTUFormData.Start();
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
        }

        /// <summary>
        /// Closes the runtime forms through AOLGUIUtils. bClearList is passed straight through. Any
        /// error is returned with the routine name added, so the caller decides whether to show it.
        /// </summary>
        public string CloseRTForms(bool bClearList)
        {
            string strErr = "";

            try
            {
                strErr = AOLGUIUtils.CloseRTForms(bClearList, this);
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return strErr;
        }

        /// <summary>
        /// Reloads runtime tag values and pushes them into every open runtime child page. It does
        /// this only while an engine is connected; otherwise it returns an empty string without
        /// doing anything.
        /// </summary>
        public string UpdateAllFormsData()
        {
            string strErr = "";

            try
            {
                if (AOLGUIUtils.theWinAppContent.m_TheEngine != null)
                {
                    // RunTimeTIDs holds the tag IDs the runtime project wants. They are fetched
                    // together in one call before any page is touched.
                    string strTIDsToRetrieveFromRTProj = AOLGUIUtils.theWinAppContent.RTProjInfo.RunTimeTIDs;

                    // If the fetch fails, no page is updated, so pages never show a mix of new and
                    // old values from a partial fetch.
                    strErr = AOLGUIUtils.theWinAppContent.GetRunTimeTagInfo(strTIDsToRetrieveFromRTProj);
                    if (strErr.Length > 0)
                    {
                        goto L0;
                    }

                    //Get all the content in MDI
                    List<ScreenContentControl> lstContent = base.SelectScreens(null).ToList();

                    // SelectScreens(null) returns every screen in the shell. Only those named
                    // "UserGUIRTChild" hold runtime pages, and each is cast to pagRTChild to
                    // redraw its tag values.
                    foreach (BelneLia.Visualisation.CommonShell.ScreenContentControl wd in lstContent)
                    {
                        if (wd.Name != "UserGUIRTChild")
                        {
                            continue;
                        }
                        (wd.Content as BelneLia.AlbeDex.AOLControls.Pages.pagRTChild).UpdateTagValueDisplay();
                    }
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return strErr;
        }

        /// <summary>
        /// When the runtime ribbon tab is selected, refreshes the project status and the runtime
        /// ribbon and connections, then starts the polling timer. Other tabs, a null selection, and
        /// a project disconnect in progress are ignored.
        /// </summary>
        private void _xamRibbon_RibbonTabItemSelected(object sender, Infragistics.Windows.Ribbon.Events.RibbonTabItemSelectedEventArgs e)
        {
            string strErr = "";
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            try
            {
                // A null new tab can occur when the selection is cleared; it jumps to L0 with no
                // error.
                if (e.NewSelectedRibbonTabItem == null)
                {
                    goto L0;
                }

                // While the project is disconnecting, nothing is refreshed, so the tab change does
                // not reopen connections that are being torn down.
                if(WinAppContent.m_IsDisconnectingFromProject)
                {
                    goto L0;
                }

                // The tab is recognised by its element Name "rtiRunTime", compared without regard
                // to case.
                if (((FrameworkElement)e.NewSelectedRibbonTabItem).Name.Equals("rtiRunTime", StringComparison.InvariantCultureIgnoreCase))
                {
                    // true is passed here, while the polling tick passes false to the same call.
                    strErr = AOLGUIUtils.theWinAppContent.GetProjectStatus(true);
                    if (strErr.Length > 0)
                    {
                        goto L0;
                    }

                    strErr = UpdateRunTimeRibbon_and_Connections();
                    if (strErr.Length > 0)
                    {
                        goto L0;
                    }

                    // The disconnecting flag is read again because the two calls above run between
                    // the first check and here. The timer is started only if no disconnect began
                    // in the meantime.
                    if (!WinAppContent.m_IsDisconnectingFromProject)
                    {
                        m_TimerForPullingInfoFromAOLProject.Start();
                    }
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Attaches this client to the project's engine if it is not attached yet. It returns an
        /// error string and reports success through bSuccessful. If an engine is already attached,
        /// it returns an empty string and bSuccessful stays false.
        /// </summary>
        public string ConnectToEngine(out bool bSuccessful)
        {
            string strErr = "";

            // bSuccessful is cleared first, so every early exit and every exception reports
            // failure.
            bSuccessful = false;

            try
            {
                if (AOLGUIUtils.theWinAppContent.m_TheEngine == null)
                {
                    //Ensure both SD and SS Model Adaptor are working 
                    bool bMissProgram = false;
                    string strMisProgramMsg = AOLLocalization.Properties.Resources.BothSteadyStateProgramAndEngineProgramMustBeLoadedBeforeTheClientCanConnectToTheEngine;
                    // The message is the base text plus one suffix naming what is missing. For
                    // example, with steady-state detection loaded but the engine not loaded, the
                    // third branch adds the "load engine program" text.
                    if (!AppContentBase.theAOLProject.SSDLoaded && !AppContentBase.theAOLProject.EngLoaded)
                    {
                        bMissProgram = true;
                        strMisProgramMsg = strMisProgramMsg + AOLLocalization.Properties.Resources.PleaseLoadBothPrograms;
                    }
                    else if (!AppContentBase.theAOLProject.SSDLoaded)
                    {
                        bMissProgram = true;
                        strMisProgramMsg = strMisProgramMsg + AOLLocalization.Properties.Resources.PleaseLoadSteadyStateDetectionProgram;
                    }
                    else if (!AppContentBase.theAOLProject.EngLoaded)
                    {
                        bMissProgram = true;
                        strMisProgramMsg = strMisProgramMsg + AOLLocalization.Properties.Resources.PleaseLoadEngineProgram;
                    }

                    // A missing program is returned as an error. No client is created and the
                    // engine reference stays null.
                    if (bMissProgram)
                    {
                        strErr = strMisProgramMsg;
                        goto L0;
                    }

                    // The engine is attached and bSuccessful is set only after the client is
                    // registered.
                    // The client object is created and registered with the engine only once. A
                    // later connect reuses the existing ClientObjForEngine, so the engine is not
                    // given a duplicate client.
                    if (AOLGUIUtils.theWinAppContent.ClientObjForEngine == null)
                    {
                        IAOLClientForEngine aolClientForEngine = new AOLClientForEngine() { ClientName = AppContentBase.CurrentMachineName };

                        //Add client in engine program
                        AppContentBase.theAOLProject.Engine.AddClient(ref aolClientForEngine);
                        AOLGUIUtils.theWinAppContent.ClientObjForEngine = aolClientForEngine;
                    }

                    // The engine is stored only after the client exists. From this point, other
                    // code that checks m_TheEngine for null sees the client as connected.
                    AOLGUIUtils.theWinAppContent.m_TheEngine = AppContentBase.theAOLProject.Engine;
                    bSuccessful = true;
                    // The scenario buttons show the stored client object's Interactive state:
                    // exactly one of the On and Off buttons is visible.
                    if (AOLGUIUtils.theWinAppContent.ClientObjForEngine.Interactive)
                    {
                        this.igRibbon_btnScenario_Off.Visibility = Visibility.Collapsed;
                        this.igRibbon_btnScenario_On.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.igRibbon_btnScenario_Off.Visibility = Visibility.Visible;
                        this.igRibbon_btnScenario_On.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return strErr;
        }

        /// <summary>
        /// Connects to the engine and, if this call attached it, refreshes the scenario command
        /// state and loads runtime info. All errors go through IssueMessage, which receives
        /// bCalledFromEng so the message can be routed for the caller.
        /// </summary>
        public void ConnectToEngineEx(bool bCalledFromEng)
        {
            string strErr = "";

            try
            {
                // During a project disconnect, no connection is attempted.
                if (WinAppContent.m_IsDisconnectingFromProject)
                {
                    goto L0;
                }

                bool bSuccessful;
                strErr = ConnectToEngine(out bSuccessful);
                // The connect error is issued at once and cleared, so the bSuccessful check below
                // alone decides whether to continue, and the message is not shown a second time at
                // L0.
                if (strErr.Length > 0)
                {
                    AOLGUIUtils.IssueMessage(bCalledFromEng, strErr);
                    strErr = "";
                }
                // bSuccessful is false both after a failure and when an engine was already
                // attached. In both cases the runtime info is not reloaded.
                if (!bSuccessful)
                {
                    goto L0;
                }

                // Re-evaluates the scenario command now that the engine reference is set, so its
                // enabled state follows the new connection.
                CanExecuteScenarioCommand(null);

                //
                // Load status info
                //
                Load_RunTimeInfo(bCalledFromEng);
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLGUIUtils.IssueMessage(bCalledFromEng, strErr);
            }
        }

        /// <summary>
        /// Detaches this client from the engine: closes runtime forms, saves runtime info, then
        /// unregisters the client. Both references are cleared even if unregistering throws, so the
        /// next ConnectToEngine creates and registers a new client.
        /// </summary>
        public void DisconnectFromEngine()
        {
            string strErr = "";

            try
            {
                // If no engine is attached, nothing is closed or saved and no error is raised.
                if (AOLGUIUtils.theWinAppContent.m_TheEngine == null)
                {
                    goto L0;
                }

                // The forms are closed with their list cleared before the engine reference goes
                // away. The returned error string is not used here.
                CloseRTForms(true);

                //Save run state
                AOLGUIUtils.Save_RunTimeInfo(false);

                //Disconnect from engine
                try
                {
                    // Any failure while removing the client is ignored, so a lost engine
                    // connection cannot stop the local references from being cleared below.
                    AOLGUIUtils.theWinAppContent.m_TheEngine.RemoveClient(AOLGUIUtils.theWinAppContent.ClientObjForEngine.ClientID);
                }
                catch
                {

                }
                // Clearing both fields together keeps the rule that an attached engine always has
                // a registered client object.
                AOLGUIUtils.theWinAppContent.m_TheEngine = null;
                AOLGUIUtils.theWinAppContent.ClientObjForEngine = null;
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Disconnects if an engine is attached and, when WinAppContent.m_ReconnectToEngine is set,
        /// connects again straight away. Calling it while not connected produces an error that
        /// includes the current call stack.
        /// </summary>
        public void DisconnectFromEngineEx(bool bCalledFromEng)
        {
            string strErr = "";

            try
            {
                if (AOLGUIUtils.theWinAppContent.m_TheEngine != null)
                {
                    DisconnectFromEngine();
                    // The reconnect flag is cleared only after the reconnect attempt, so it
                    // applies to a single disconnect.
                    if (WinAppContent.m_ReconnectToEngine)
                    {
                        ConnectToEngineEx(bCalledFromEng);
                        WinAppContent.m_ReconnectToEngine = false;
                    }
                }
                else
                {
                    // If the call stack cannot be obtained, that error is reported instead of the
                    // not-connected message.
                    strErr = AOLUtils.AppUtils.GetCallStack(out string strCallStack);
                    if (strErr != "")
                    {
                        goto L0;
                    }

                    // The call stack is added so the message shows which path asked to disconnect
                    // a client that was not connected.
                    strErr = AOLLocalization.Properties.Resources.ThisClientCurrentlyIsNotConnectedToTheEngine + "\r\n" + strCallStack;
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLGUIUtils.IssueMessage(bCalledFromEng, strErr);
            }
        }

        /// <summary>
        /// Stops the engine, detaches this client, and then unloads the engine from the project
        /// while holding the project object lock. It ends by refreshing the project status. Each
        /// failing step jumps to L0, so a failed stop or a failed lock leaves the engine loaded.
        /// </summary>
        public void UnloadEngine()
        {
            string strErr = "";

            try
            {
                // If stopping fails, the method returns before disconnecting, so the client stays
                // attached to an engine that is still running.
                strErr = AOLGUIUtils.theWinAppContent.StopEngine();
                if (strErr.Length > 0)
                {
                    goto L0;
                }

                // Passing false sends any disconnect error through IssueMessage as a call that did
                // not come from the engine.
                DisconnectFromEngineEx(false);

                //Obtain ownership of the AOL project object
                strErr = AOLProjectObjectLock.ObtainLock(true);
                // Without the lock the unload is skipped, so the project object is never changed
                // by two holders at once.
                if (strErr.Length > 0)
                {
                    goto L0;
                }

                // The flag makes the finally block release the lock exactly once, after the
                // unload, whether or not the unload succeeds.
                bool AOLProjectNeedUnLock = true;
                try
                {
                    //Unload the engine 
                    AppContentBase.theAOLProject.UnloadEngEx("Client");
                }
                catch
                {
                }
                finally
                {
                    // Errors from UnloadEngEx are swallowed, but the lock is still released here.
                    if (AOLProjectNeedUnLock)
                    {
                        AOLProjectNeedUnLock = false;
                        AOLProjectObjectLock.UnLock();
                    }
                }

                // Status is refreshed even after a swallowed unload failure, and its error string
                // becomes the method's result.
                strErr = AOLGUIUtils.theWinAppContent.GetProjectStatus(true);
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            L0:
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// Polling tick for the project. It refreshes the project status and the runtime ribbon,
        /// pulls signals, flags and messages from the data server, mirrors them into the ribbon
        /// check boxes and control panels, and forwards messages to the persisted queue and every
        /// control panel. A shared flag stops a tick from starting while another is still running.
        /// </summary>
        private void m_TimerForPullingInfoFromAOLProject_Tick(object sender, EventArgs e)
        {
            string strErr = "";
            string[] arrPersistMessages = null;

            try
            {
                //Use flag to stop re-entrance
                if (WinAppContent.m_TimerForPullingInfoFromAOLProjectInUse)
                {
                    // Returning here skips L0, so the running tick still owns the in-use flag and
                    // clears it when it finishes.
                    return;
                }

                // Set before any work, and cleared at L0 on every path that gets past this point,
                // including errors and exceptions.
                WinAppContent.m_TimerForPullingInfoFromAOLProjectInUse = true;

                // false is passed here, while the tab-selection handler passes true to the same
                // call.
                strErr = AOLGUIUtils.theWinAppContent.GetProjectStatus(false);
                if (strErr.Length > 0)
                {
                    goto L0;
                }

                strErr = UpdateRunTimeRibbon_and_Connections();
                if (strErr.Length > 0)
                {
                    goto L0;
                }

                //Pull all info beint saved by Engine
                if (AOLGUIUtils.theWinAppContent.m_TheDataServer != null)
                {
                    // The flag and signal arrays are passed by ref into WinAppContent fields, so
                    // the data server updates the shared copies that the code below reads.
                    strErr = AOLGUIUtils.theWinAppContent.m_TheDataServer.PullInfoFromDataServer(
                        ref WinAppContent.m_arrDataServerFlag,
                        ref WinAppContent.m_arrSignalValue,
                        out WinAppContent.m_SecondsSinceLastResolve,
                        out string[] arrDataServerMessageForTimerThread,
                        out short modelType, out short solMode1, out short solMode2, out string solModeFromHEO1, out string solModeFromHEO2);
                    if (strErr.Length > 0)
                    {
                        goto L0;
                    }

                    //
                    //Added SolutionMode item in PullInfoFromDataServer method
                    //
                    AppUtils.m_EOModelType = modelType;
                    // The model type and both solution modes are copied into static AppUtils
                    // fields on every pull, before the flag check below, so they update even when
                    // the rest of the display is skipped.
                    AppUtils.m_Case1_Solution_Mode = solMode1;
                    AppUtils.m_Case2_Solution_Mode = solMode2;
                    AppUtils.m_HEOCase1_Solution_Mode = solModeFromHEO1;
                    AppUtils.m_HEOCase2_Solution_Mode = solModeFromHEO2;

                    // The check boxes, control panels and messages are refreshed only when the
                    // first data server flag is false. When it is true, this tick stores the
                    // pulled values and does nothing more.
                    if (!WinAppContent.m_arrDataServerFlag[0])
                    {
                        //
                        //To mimic the information from "arrDataServerFlag" in RunTimeTag Property page.
                        //
                        chkSSDPrint.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigSSPrint] != 0);
                        // Each value is cast to int before it is compared with zero, so for a
                        // fractional element only its integer part decides whether the box is
                        // checked.
                        chkResolveSS.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigResolveSS] != 0);
                        chkForceSteady.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigForceSS] != 0);
                        chkEndLineout.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigApoWakeUp] != 0);
                        chkReadSup.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigReadSup] != 0);
                        chkWriteSup.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_SigWriteSup] != 0);
                        chkDoXMLForAW.IsChecked = ((int)WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_DoXMLForAW] != 0);

                        //
                        //To mimic the label for background download status.
                        //
                        PDUtils.m_PDBackupInUseForReading = WinAppContent.m_arrSignalValue[AOLConstants.Index_DS_Data_PDBackInUseForReading];

                        //
                        //Control panel 
                        //
                        foreach (IAOLControlPanel aolControlPanel in WinAppContent.m_dicControlPanel.Values)
                        {
                            // Each control panel is reinitialised before it is redrawn, on every
                            // tick where the first flag is false.
                            aolControlPanel.InitializeControlPanel();
                            aolControlPanel.UpdateDisplay();
                        }

                        //
                        //display any new message from DataServer
                        //
                        if (arrDataServerMessageForTimerThread != null)
                        {
                            if (arrDataServerMessageForTimerThread.Length > 0)
                            {
                                for (int iCntr = 0; iCntr < arrDataServerMessageForTimerThread.Length; iCntr = iCntr + 1)
                                {
                                    // New data server messages go through m_MessageQueue first, so
                                    // they are read back together with anything already waiting
                                    // there.
                                    AOLGUIUtils.theWinAppContent.m_MessageQueue.Enqueue(arrDataServerMessageForTimerThread[iCntr]);
                                }
                            }
                        }

                        // GetAllElements returns everything queued. iMessageWasCut is produced but
                        // not used here.
                        strErr = AOLGUIUtils.theWinAppContent.m_MessageQueue.GetAllElements(out arrPersistMessages, out int iMessageWasCut);
                        if (strErr.Length > 0)
                        {
                            // A queue read error is issued at once and cleared, so it does not
                            // also reach the message box at L0.
                            AOLGUIUtils.IssueMessage(true, strErr);
                            strErr = "";
                        }
                        else if (arrPersistMessages != null)
                        {
                            if (arrPersistMessages.Length > 0)
                            {
                                for (int iCntr = 0; iCntr < arrPersistMessages.Length; iCntr = iCntr + 1)
                                {
                                    //Save to the persist queue
                                    AOLGUIUtils.m_PersistedMessageQueue.Enqueue(arrPersistMessages[iCntr]);
                                    // A single-space entry follows every message, so n messages
                                    // add 2n entries to the persisted queue.
                                    AOLGUIUtils.m_PersistedMessageQueue.Enqueue(" ");
                                }
                            }

                            //Bubble down to all window forms in the Control Panel
                            try
                            {
                                // Control panel errors are swallowed so that a failing panel does
                                // not turn the whole tick into an error. A panel that throws also
                                // stops the panels after it from receiving these messages.
                                foreach (IAOLControlPanel aolControlPanel in WinAppContent.m_dicControlPanel.Values)
                                {
                                    for (int iCntr = 0; iCntr < arrPersistMessages.Length; iCntr = iCntr + 1)
                                    {
                                        aolControlPanel.AddLines(arrPersistMessages[iCntr], true);
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                                //Don't treat it as an overall error.
                            }
                        }
                    }
                }
                else
                {
                    // With no data server, only the control panel displays are redrawn; nothing is
                    // pulled and no messages are moved.
                    foreach (IAOLControlPanel aolControlPanel in WinAppContent.m_dicControlPanel.Values)
                    {
                        aolControlPanel.UpdateDisplay();
                    }
                }
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            // The in-use flag is released before any error is shown. A modal message box therefore
            // does not block later ticks through this flag.
            L0:
            WinAppContent.m_TimerForPullingInfoFromAOLProjectInUse = false;
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }

        /// <summary>
        /// One-shot tick that reloads the runtime GUI config and then refreshes all runtime forms.
        /// It is started again only through StartTimerForUpdatingRTUFormData.
        /// </summary>
        private void m_TimerForUpdatingRTUFormData_Tick(object sender, EventArgs e)
        {
            string strErr = "";

            // The timer is stopped as the first step, so it fires once per Start, even when this
            // tick returns early or fails.
            try
            {
                //Stop the timer first
                m_TimerForUpdatingRTUFormData.Stop();

                //Use flag to stop re-entrance
                if (WinAppContent.m_TimerForUpdatingRTUFormDataInUse)
                { 
                    // A tick that finds the flag set returns without clearing it, because the
                    // running tick clears it at L0.
                    return;
                }

                WinAppContent.m_TimerForUpdatingRTUFormDataInUse = true;

                // If the config cannot be read, the forms are not refreshed from stale
                // configuration.
                strErr = AOLGUIUtils.theWinAppContent.GetRTGuiConfigInfo(); 
                if (strErr.Length > 0)
                {
                    goto L0;
                }

                // The error string returned by UpdateAllFormsData is not checked, so a form
                // refresh failure does not reach the message box below.
                UpdateAllFormsData();
            }
            catch (System.Exception ex)
            {
                strErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            // The in-use flag is cleared here on every path that set it, so the next Start can
            // refresh again.
            L0:
            WinAppContent.m_TimerForUpdatingRTUFormDataInUse = false;
            if (strErr.Length > 0)
            {
                strErr = strErr + "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Window.GetWindow(this), strErr, false);
            }
        }
    }
}
