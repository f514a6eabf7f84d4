/*
 * Implements the main window's ribbon commands for working with models and tools: adding,
 * deleting, opening or closing a model, importing AI block configuration, scheduling, defining
 * variables, and several tag and raw-data tools. Each command property creates a DelegateCommand
 * on first read and caches it in a backing field. The execute handlers share one error pattern.
 * They collect a message string, turn any exception into message plus stack trace, append the
 * routine name, and show the text in a message box when it is non-empty. Most handlers read the
 * model selected in cboModelName, pass the real work to AOLGUIUtils, then navigate with
 * ShowSpecificScreen and call RefreshPages. The visibility of the ribbon buttons holds the open or
 * closed state of a model, and the SelectedVariable flag carries pending work from the variables
 * command to OnActiveScreenChanged.
 */
using System;
using System.Runtime.Remoting.Channels;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Unity;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using System.ComponentModel;

using Microsoft.Practices.Composite.Presentation.Commands;

using System.Collections.Generic;

using AOLUtils;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Dialogs;
using BelneLia.AlbeDex.AOLControls.Controls;
using AOLLocalization;
using System.Reflection;
using BelneLia.AlbeDex.AOLControls.Activation;
using BelneLia.AlbeDex.AOLControls.Pages;

using BelneLia.Visualisation.CommonShell;

using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.UI.Infrastructure;

using Infragistics.Windows.Helpers;

namespace AlbeDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        #region ShowToolPaletteCommand
        /// <summary>
        /// Created on first read and then cached, so every binding that reads the property gets the
        /// same command instance; the other command properties below follow the same lazy pattern.
        /// </summary>
        public ICommand ShowToolPaletteCommand
        {
            get
            {
                if (_showToolPaletteCommand == null)
                {
                    _showToolPaletteCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteShowToolPaletteCommand));
                }
                return _showToolPaletteCommand;
            }
        }

        /// <summary>
        /// Asks AOLwnNamedPanes to show the tool palette pane through the event aggregator, and
        /// treats a non-empty returned string as an error. Unlike most handlers here it has no
        /// design-mode check, and it parents its message box to the application's main window.
        /// </summary>
        private void ExecuteShowToolPaletteCommand(object arg)
        {
            string sErrMsg = string.Empty;
            try
            {
                sErrMsg = AOLwnNamedPanes.ShowToolPalettePane(EventAggregator);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                // With ex.Message "x", the text shown is the message, the stack trace, then a line
                // such as "Routine=MainWindow.Void ExecuteShowToolPaletteCommand(System.Object)".
                // ReflectedType.Name gives the class name, and MethodBase.ToString gives the
                // return type, method name and parameter types.
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, sErrMsg);
            }
        }
        #endregion
        #region AddModelCommand
        public ICommand AddModelCommand
        {
            get
            {
                if (_addModelCommand == null)
                {
                    _addModelCommand = new DelegateCommand<object>(new Action<object>(ExecuteAddModelCommand));
                }
                return _addModelCommand;
            }
        }

        /// <summary>
        /// Runs the add-model flow through AOLGUIUtils.AddModel. Only when that reports success
        /// through bOK does the handler announce the model change, refresh the pages and open the
        /// Models node on the new model. If bOK is false and no error text came back, nothing
        /// further happens and no message is shown.
        /// </summary>
        private void ExecuteAddModelCommand(object arg)
        {
            string sErrMsg = "";
            string sNewModelName = "";
            bool bOK = false;
            bool bCancelled = false;

            // Skips all work when the window is hosted by a designer, so design-time rendering
            // never opens dialogs or touches project data.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                sErrMsg = AOLGUIUtils.AddModel(out sNewModelName, out bOK, out bCancelled);
                // An error from AddModel stays in sErrMsg and falls through to the message box
                // after the try block.
                if (sErrMsg.Length > 0)
                {
                }
                else
                {
                    if (bOK)
                    {
                        // Publishes the model change before the refresh so views listening on the
                        // event aggregator pick up the new model.
                        AOLGUIUtils.ModelsChange(EventAggregator);// in case model is added from multi-tool palette
                        RefreshPages(new AOLRefreshPagesArgs());

                        // Setting ModelName makes the navigation select the newly added model
                        // under the Models node.
                        AOLShowSpecNode ssNode = new AOLShowSpecNode();
                        ssNode.ModelName = sNewModelName;
                        ssNode.NodeName = "Models";
                        AOLGUIUtils.ShowSpecificScreen(ssNode);
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region DeleteModelCommand
        public ICommand DeleteModelCommand
        {
            get
            {
                if (_deleteModelCommand == null)
                {
                    _deleteModelCommand = new DelegateCommand<object>(new Action<object>(ExecuteDeleteModelCommand));
                }
                return _deleteModelCommand;
            }
        }

        /// <summary>
        /// Deletes the model selected in cboModelName in a fixed order: resolve its MID, close the
        /// model, then delete it. A cancel at either the close step or the delete step ends the
        /// command silently. Any step that returns error text stops the chain, and that text is
        /// shown.
        /// </summary>
        private void ExecuteDeleteModelCommand(object arg)
        {
            string sErrMsg = "";
            // iMID is filled by GetMIDbyModelName and later passed to OnDeleteModel together with
            // the model name.
            int iMID;
            string sModelName;
            bool bCancelled = false;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                // No selection is reported as a localized prompt rather than raised as an
                // exception.
                if (cboModelName.SelectedItem == null)
                {
                    sErrMsg = AOLLocalization.Properties.Resources.PleaseSelectAModel;
                }
                else
                {
                    sModelName = cboModelName.SelectedItem.ToString();

                    // get MID by model name
                    sErrMsg = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(sModelName, out iMID);
                    if (sErrMsg.Length == 0)
                    {
                        // close model before deleting
                        sErrMsg = AOLGUIUtils.CloseModelBeforeDeleting(this, sModelName, out bCancelled);
                        // Deletion is attempted only if the close step returned no error and the
                        // user did not cancel it.
                        if (sErrMsg.Length == 0 && !bCancelled)
                        {
                            bool bDeleted;
                            sErrMsg = AOLGUIUtils.OnDeleteModel(this, iMID, sModelName, out bCancelled, out bDeleted);
                            if (sErrMsg.Length == 0 && !bCancelled)
                            {
                                // bDeleted false with no error and no cancel means the deletion
                                // was not confirmed in time, which is reported with the localized
                                // message below.
                                if (bDeleted)
                                {
                                    // Notifies subscribers that the model node for sModelName
                                    // changed; the Type value "Delete" marks the kind of change.
                                    AOLUpdateModelNodeEventArgs e1 = new AOLUpdateModelNodeEventArgs();
                                    e1.Type = "Delete";
                                    e1.SFileName = sModelName;
                                    EventAggregator.GetEvent<AOLUpdateModelNodeEvent>().Publish(e1);

                                    AOLShowSpecNode ssNode = new AOLShowSpecNode();
                                    // An empty ModelName navigates to the Models node without
                                    // selecting a model, since the deleted one is gone.
                                    ssNode.ModelName = "";
                                    ssNode.NodeName = "Models";
                                    AOLGUIUtils.ShowSpecificScreen(ssNode);

                                    RefreshPages(new AOLRefreshPagesArgs());
                                }
                                else
                                {
                                    sErrMsg = AOLLocalization.Properties.Resources.CannotComfirmModelDeletionWithinTheMaximumWaitingTime;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region OpenModelCommand
        public ICommand OpenModelCommand
        {
            get
            {
                if (_openModelCommand == null)
                {
                    _openModelCommand = new DelegateCommand<object>(new Action<object>(ExecuteOpenModelCommand));
                }
                return _openModelCommand;
            }
        }

        /// <summary>
        /// Toggles the selected model between open and closed, using the Open button's visibility
        /// as the state. Visible means ready to open; any other value means a model is open and the
        /// click closes it. If the project cannot be edited, the user gets the CannotEdit notice.
        /// With no selection, the open, close and AI import buttons are all collapsed.
        /// </summary>
        private void ExecuteOpenModelCommand(object arg)
        {
            string sErrMsg = "";
            string sModelName;
            // Holds the enum's default value until it is overwritten from TypeUtils.GetModelType
            // below.
            ModelTypeEnum eModelType = new ModelTypeEnum();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                }
                else if (cboModelName.SelectedItem == null)
                {
                    igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Collapsed;
                    igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                    igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    sModelName = cboModelName.SelectedItem.ToString();

                    int iModelType;
                    iModelType = TypeUtils.GetModelType(sModelName);
                    // The int from GetModelType is cast without a range check, so a value matching
                    // neither tested type takes the else branches below.
                    eModelType = (ModelTypeEnum)iModelType;

                    if (igRibbon_btnOpenModel.Visibility == System.Windows.Visibility.Visible)   // Ready to Open
                    {
                        sErrMsg = AOLGUIUtils.OpenAPlusHYSYSModelInGUI(Window.GetWindow(this), sModelName);
                        if (sErrMsg.Length == 0)
                        {
                            // The buttons are swapped before the AI block XML lookup. An error in
                            // that lookup therefore leaves the model shown as open while still
                            // reporting the error.
                            igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Collapsed;
                            igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Visible;
                            // Called only after a successful open; OnHYSYSModelClosed below
                            // restores the same button state as the manual close branch.
                            StartMonitoringHYSYSOPenModel();
                            AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode { NodeName = "Variable_Tag_Mapping" });

                            // looking for file name of AI block configuration XML
                            List<string> lsPathToFileNames_AIBlockCfgXml;
                            // ACCEnhanced and HYSYS_IO models read their AI block XML paths
                            // through HYSYSModelUtils; every other type goes through
                            // APlusModelUtils.
                            if (eModelType == ModelTypeEnum.ACCEnhanced || eModelType == ModelTypeEnum.HYSYS_IO)
                            {
                                sErrMsg = HYSYSModelUtils.CollectPathToAIBlockCfgXML(AOLGUIUtils.m_CxsCase, out lsPathToFileNames_AIBlockCfgXml);
                            }
                            else
                            {
                                sErrMsg = APlusModelUtils.CollectPathToAIBlockCfgXML(AOLGUIUtils.m_CxsCase, out lsPathToFileNames_AIBlockCfgXml);
                            }

                            if (sErrMsg == "")
                            {
                                sErrMsg = AOLGUIUtils.theWinAppContent.TheConfigObj.UpdatePathToAIBlockCfgXMLInModelsTable(sModelName, eModelType, lsPathToFileNames_AIBlockCfgXml);
                                // The AI import button appears only if the paths were stored
                                // without error and at least one XML file was found; with zero
                                // paths its visibility is left unchanged.
                                if (sErrMsg == "" && lsPathToFileNames_AIBlockCfgXml.Count > 0)
                                {
                                    igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        // All three buttons are reset to the ready-to-open state only if
                        // CloseHYSYSModel returns no error; otherwise the current state stays and
                        // the error is shown.
                        sErrMsg = AOLGUIUtils.CloseHYSYSModel(Window.GetWindow(this));
                        if (sErrMsg.Length == 0)
                        {
                            igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                            igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                            igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        /// <summary>
        /// Restores the ribbon to the ready-to-open state, matching the manual close branch above.
        /// Unlike the execute handlers, it returns the error text, with the routine name appended,
        /// instead of showing it, so display is up to the caller.
        /// </summary>
        public string OnHYSYSModelClosed()
        {
            string sErrMsg = "";

            try
            {
                igRibbon_btnCloseModel.Visibility = System.Windows.Visibility.Collapsed;
                igRibbon_btnOpenModel.Visibility = System.Windows.Visibility.Visible;
                igRibbon_btnAIModelImport.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
            }

            return sErrMsg;
        }
        #endregion
        #region AIModelImportCommand
        public ICommand AIModelImportCommand
        {
            get
            {
                if (_AIModelImportCommand == null)
                {
                    _AIModelImportCommand = new DelegateCommand<object>(new Action<object>(ExecuteAIModelImportCommand));
                }
                return _AIModelImportCommand;
            }
        }

        /// <summary>
        /// Collects the AI block XML paths for the selected model again and stores them in the
        /// models table. It then fetches the files and hands both paths and files to
        /// ProcessPathToAIBlockCfgXML. It stops at the first non-empty error string. When no paths
        /// are found it ends quietly with no message.
        /// </summary>
        private void ExecuteAIModelImportCommand(object arg)
        {
            string sErrMsg = "";
            string sModelName;
            ModelTypeEnum eModelType = new ModelTypeEnum();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                sModelName = cboModelName.SelectedItem.ToString();

                // looking for file name of AI block configuration XML
                int iModelType;
                iModelType = TypeUtils.GetModelType(sModelName);
                eModelType = (ModelTypeEnum)iModelType;

                List<string> lsPathToFileNames_AIBlockCfgXml;
                if (eModelType == ModelTypeEnum.ACCEnhanced || eModelType == ModelTypeEnum.HYSYS_IO)
                {
                    sErrMsg = HYSYSModelUtils.CollectPathToAIBlockCfgXML(AOLGUIUtils.m_CxsCase, out lsPathToFileNames_AIBlockCfgXml);
                }
                else
                {
                    sErrMsg = APlusModelUtils.CollectPathToAIBlockCfgXML(AOLGUIUtils.m_CxsCase, out lsPathToFileNames_AIBlockCfgXml);
                }

                if (sErrMsg == "")
                {
                    sErrMsg = AOLGUIUtils.theWinAppContent.TheConfigObj.UpdatePathToAIBlockCfgXMLInModelsTable(sModelName, eModelType, lsPathToFileNames_AIBlockCfgXml);

                    if (sErrMsg == "" && lsPathToFileNames_AIBlockCfgXml.Count > 0)
                    {
                        List<string> lSFiles;
                        // The file fetch uses the same model-type split as the path lookup, so
                        // both steps go through the same helper class.
                        if (eModelType == ModelTypeEnum.ACCEnhanced || eModelType == ModelTypeEnum.HYSYS_IO)
                        {
                            sErrMsg = HYSYSModelUtils.GetAIBlockCfgXML(AOLGUIUtils.m_CxsCase, lsPathToFileNames_AIBlockCfgXml, out lSFiles);
                        }
                        else
                        {
                            sErrMsg = APlusModelUtils.GetAIBlockCfgXML(AOLGUIUtils.m_CxsCase, lsPathToFileNames_AIBlockCfgXml, out lSFiles);
                        }

                        if (sErrMsg == "")
                        {
                            sErrMsg = AOLGUIUtils.ProcessPathToAIBlockCfgXML(this, sModelName, eModelType, lsPathToFileNames_AIBlockCfgXml, lSFiles);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region ScheduleRunsCommand
        public ICommand ScheduleRunsCommand
        {
            get
            {
                if (_scheduleRunsCommand == null)
                {
                    _scheduleRunsCommand = new DelegateCommand<object>(new Action<object>(ExecuteScheduleRunsCommand));
                }
                return _scheduleRunsCommand;
            }
        }

        /// <summary>
        /// Only navigates to the Schedule node; it checks neither the model selection nor edit
        /// permission.
        /// </summary>
        private void ExecuteScheduleRunsCommand(object arg)
        {
            string sErrMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                AOLShowSpecNode ssNode = new AOLShowSpecNode();
                ssNode.NodeName = "Schedule";
                AOLGUIUtils.ShowSpecificScreen(ssNode);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region DefineVariablesCommand
        public ICommand DefineVariablesCommand
        {
            get
            {
                if (_defineVariablesCommand == null)
                {
                    _defineVariablesCommand = new DelegateCommand<object>(new Action<object>(ExecuteDefineVariablesCommand));
                }
                return _defineVariablesCommand;
            }
        }

        /// <summary>
        /// Resolves the selected model's MID and model info, then opens frmVariableNavigator for
        /// it. When the dialog returns true, it switches to the Variable_Tag_Mapping screen with
        /// that page filtered to the model. It checks edit permission first and a selected model
        /// second.
        /// </summary>
        private void ExecuteDefineVariablesCommand(object arg)
        {
            string sErrMsg = "";
            int iMID;
            string sModelName;

            ModelTypeEnum eModelType;
            APlusRunType eAPRunType;
            string sObjectList;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                }
                else if (cboModelName.SelectedItem == null)
                {
                    sErrMsg = AOLLocalization.Properties.Resources.PleaseSelectAModel;
                }
                else
                {
                    sModelName = cboModelName.SelectedItem.ToString();
                    // get MID by model name
                    sErrMsg = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(sModelName, out iMID);
                    if (sErrMsg.Length == 0)
                    {
                        // get model informations
                        sErrMsg = AOLGUIUtils.theWinAppContent.GetModelInfoByMID(iMID, sModelName, out eModelType, out eAPRunType, out sObjectList);
                        if (sErrMsg.Length == 0)
                        {
                            // Show the frmVariableNavigator modal form
                            frmVariableNavigator fVariableNavigator = new frmVariableNavigator();
                            fVariableNavigator.ModelType = eModelType;
                            fVariableNavigator.APRunType = eAPRunType;
                            fVariableNavigator.MIDB = iMID;
                            fVariableNavigator.ModelName = sModelName;
                            fVariableNavigator.ObjectList = sObjectList;
                            fVariableNavigator.Owner = Window.GetWindow(this);
                            // ShowDialog blocks until the navigator closes, so DialogResult is
                            // read only after the user has finished with it.
                            fVariableNavigator.ShowDialog();

                            if (fVariableNavigator.DialogResult == true)
                            {
                                AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode { NodeName = "Variable_Tag_Mapping" });
                                // SelectedVariable hands the refresh to OnActiveScreenChanged. If
                                // the active screen already holds the mapping page, the page is
                                // refreshed here and the flag cleared. Otherwise the as cast
                                // yields null, the flag stays true, and the next change to that
                                // page applies the filter.
                                SelectedVariable = true;
                                pagVariables_MapMain pVar = this.ActiveScreen.Content as pagVariables_MapMain;
                                if (pVar != null)
                                {
                                    pVar.RefreshModelFilter(sModelName);
                                    RefreshPages(new AOLRefreshPagesArgs());
                                    SelectedVariable = false;
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }

        /// <summary>
        /// Runs the base handling first, then selects the ribbon tab named after the new screen
        /// when its subject is a configuration screen. When SelectedVariable is set and the new
        /// screen holds the variable mapping page, it filters the page to the selected model,
        /// updates the form, refreshes the pages and clears the flag. A screen of another type
        /// leaves the flag set for a later change.
        /// </summary>
        protected override void OnActiveScreenChanged(ScreenContentControl oldScreen, ScreenContentControl newScreen)
        {
            string sErrMsg = string.Empty;
            try
            {
                base.OnActiveScreenChanged(oldScreen, newScreen);
                if (newScreen != null && newScreen.ScreenSubject is ConfigurationScreenSubject) SelectRibbonTab(newScreen.Name);

                if (newScreen != null && SelectedVariable)
                {
                    if (newScreen.Content is pagVariables_MapMain)
                    {
                        pagVariables_MapMain pVar = newScreen.Content as pagVariables_MapMain;

                        if (cboModelName.SelectedItem != null)
                        {
                            pVar.RefreshModelFilter(cboModelName.SelectedItem.ToString());
                            pVar.UpdateForm(true);
                            RefreshPages(new AOLRefreshPagesArgs());
                        }

                        // The flag is cleared even when no model is selected, so a pending filter
                        // is applied at most once.
                        SelectedVariable = false;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, sErrMsg);
            }
        }
        #endregion
        #region Tools
        #region ViewRawDataCommand
        public ICommand ViewRawDataCommand
        {
            get
            {
                if (_viewRawDataCommand == null)
                {
                    _viewRawDataCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteViewRawDataCommand));
                }
                return _viewRawDataCommand;
            }
        }

        /// <summary>
        /// Shows the raw data viewer modally, owned by this window, with no design-mode or project
        /// checks.
        /// </summary>
        private void ExecuteViewRawDataCommand(object arg)
        {
            string sErrMsg = string.Empty;
            try
            {
                Window frmViewRawData = new frmViewRawData();
                frmViewRawData.Owner = this;
                frmViewRawData.ShowDialog();
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, sErrMsg);
            }
        }
        #endregion
        #region ImportTagsCommand
        public ICommand ImportTagsCommand
        {
            get
            {
                if (_importTagsCommand == null)
                {
                    _importTagsCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteImportTagsCommand));
                }
                return _importTagsCommand;
            }
        }

        /// <summary>
        /// Opens the import dialog on the HYSTs tab. It requires a connected project first and edit
        /// permission second. When the dialog reports that a whole project was imported, all
        /// screens are closed and the model node and default screen are rebuilt. The pages are
        /// refreshed after the dialog closes whether or not anything was imported.
        /// </summary>
        private void ExecuteImportTagsCommand(object arg)
        {
            string sErrMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErrMsg = AOLUtils.AOLConstants.Message_MustConnectToAProjectOrCreateANewOne;
                }
                else if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                }
                else
                {
                    frmImport m_frmImport = new frmImport(EventAggregator, UnityContainer);
                    m_frmImport.Owner = Window.GetWindow(this);
                    m_frmImport.InitialActiveTab = AOLImportTabEnum.HYSTs;
                    m_frmImport.ShowDialog();

                    if (m_frmImport.m_ImportedProject == true)
                    {
                        CloseAllScreens();
                        AOLGUIUtils.CreateNodeModel();
                        AOLGUIUtils.ShowDefaultScreen();
                    }
                    RefreshPages(new AOLRefreshPagesArgs());
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region ImportFromHistorianCommand
        public ICommand ImportFromHistorianCommand
        {
            get
            {
                if (_importFromHistorianCommand == null)
                {
                    _importFromHistorianCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteImportFromHistorian));
                }
                return _importFromHistorianCommand;
            }
        }
        /// <summary>
        /// Public, unlike the other handlers here. The import and its UI are handled by
        /// AOLSimulatorAddIn.ShowImportFromHistorian, whose returned string is taken as the error
        /// text.
        /// </summary>
        public void ExecuteImportFromHistorian(object arg)
        {
            string sErrMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                sErrMsg = AOLSimulatorAddIn.ShowImportFromHistorian(false);
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion
        #region MapTagUOM
        public ICommand MapTagUOMCommand
        {
            get
            {
                if (_mapTagUOMCommand == null)
                {
                    _mapTagUOMCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteMapTagUOMCommand));
                }
                return _mapTagUOMCommand;
            }
        }

        /// <summary>
        /// Opens the tag unit-of-measure mapping dialog when the project can be edited. The pages
        /// are refreshed only if the dialog was not cancelled, and RefreshPages' returned string
        /// becomes the error text shown.
        /// </summary>
        private void ExecuteMapTagUOMCommand(object arg)
        {
            string sErrMsg = "";
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                }
                else
                {
                    frmMapTagUOM m_frmMapTagUOM = new frmMapTagUOM();

                    m_frmMapTagUOM.Owner = Window.GetWindow(this);
                    m_frmMapTagUOM.ShowDialog();

                    if (m_frmMapTagUOM.m_OperationCanceled == false)
                    {
                        sErrMsg = RefreshPages(new AOLRefreshPagesArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion  
        #region ConditionTagsCommand
        public ICommand ConditionTagsCommand
        {
            get
            {
                if (_conditionTagsCommand == null)
                {
                    _conditionTagsCommand = new DelegateCommand<object>(
                        new Action<object>(ExecuteConditionTagsCommand));
                }
                return _conditionTagsCommand;
            }
        }

        /// <summary>
        /// Navigates to the Tags node, then queues the tab switch on the dispatcher at Input
        /// priority. The switch therefore runs after the navigation has been processed, not during
        /// it.
        /// </summary>
        private void ExecuteConditionTagsCommand(object arg)
        {
            string sErrMsg = "";

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            try
            {
                AOLShowSpecNode ssNode = new AOLShowSpecNode();
                ssNode.NodeName = "Tags";
                AOLGUIUtils.ShowSpecificScreen(ssNode);

                // CurrentDispatcher is the dispatcher of the calling thread, which for a command
                // invoked from the UI is the thread that owns ActiveScreen.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    // Needs to do this on UI thread.
                    ScreenContentControl scnMain = this.ActiveScreen as ScreenContentControl;
                    if (scnMain != null)
                    {
                        pagConfig_Tags pagConfig_Tags = scnMain.Content as pagConfig_Tags;
                        if (pagConfig_Tags != null)
                        {
                            // A page that is not yet loaded is left on whatever tab it shows; when
                            // loaded, index 3 is passed to ShowSelecedTab.
                            if (pagConfig_Tags.IsLoaded)
                            {
                                pagConfig_Tags.ShowSelecedTab(3);
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrMsg.Length > 0)
            {
                sErrMsg = sErrMsg + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErrMsg);
            }
        }
        #endregion    

        #region TagsGridViewCommand
        /// <summary>
        /// Created once and cached like the other command properties, and bound to
        /// ExecuteTagsGridViewCommand.
        /// </summary>
        public ICommand TagsGridViewCommand
        {
            get
            {
                if (_tagsGridViewCommand == null)
                {
                    _tagsGridViewCommand = new DelegateCommand<object>(new Action<object>(ExecuteTagsGridViewCommand));
                }
                return _tagsGridViewCommand;
            }
        }
        #endregion
        #endregion
    }
}
