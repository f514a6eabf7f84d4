/*
 * Implements the main window's project menu commands: open, new, save, close, recent, import and
 * export. Each public ICommand property lazily wraps a private Execute method in a
 * DelegateCommand. Each Execute method follows the same shape. It returns at once in the designer,
 * checks the shared AOLGUIUtils.theWinAppContent state (a null TheConfigObj means no project is
 * connected), and runs its steps until one returns a non-empty string. It then jumps to an OnError
 * label that shows that text with the routine name appended. An empty error string is the success
 * signal throughout, so a jump with no text ends the command silently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO.Ports;



using Aspen.Shared;

using BelneLia;
using BelneLia.Exchange;

using BelneLia.Visualisation.CommonShell;

using AlbeDex.Infrastructure;

using AOLUtils;
using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Commands;


using Microsoft.Practices.Composite.Events;
using Unity;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Composite.Presentation.Regions;

using BelneLia.AlbeDex.UI.Regions;
using BelneLia.AlbeDex.Services.Infrastructure;

using BelneLia.AlbeDex.Infrastructure;

using BelneLia.AlbeDex.RemotingHelper;

using BelneLia.AlbeDex.AOLControls;

using AlbeDex.Displays.AOLAppContent;
using BelneLia.AlbeDex.AOLControls.Dialogs;
using BelneLia.AlbeDex.Display.Base;
using BelneLia.Visualisation.CommonShell.Infragistics.Ribbon;
using BelneLia.ScreenBuilder.Messaging;
using System.Reflection;

using AlbeDex.Utilities;
using System.Runtime.CompilerServices;
using BelneLia.AlbeDex.AOLControls.Screens;
using AlbeDex.WindowsClientAppContent;
using Microsoft.Win32;
using BelneLia.AlbeDex.AOLControls.Graphics;
using BelneLia.Exchange.Launcher;
using BelneLia.AlbeDex.ProjectDatabase;
using BelneLia.AlbeDex.AOLControls.DOTMLGraphics;
using AOLLocalization;
using System.Windows.Media.Media3D;
using BelneLia.HtmlHelp;
using BelneLia.Visualisation.CommonShell.Wpf.Regions;
using System.Xml.Serialization;
using BelneLia.AlbeDex.AOLControls.Helpers;

namespace AlbeDex
{
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the project manager dialog in load mode and connects to the chosen project on its
        /// server. iCheckPoint records the last step reached and is appended as "EI=" to any error.
        /// A failing CheckProjectReference reports EI=60, and so does a failing GetProjectOwner
        /// call, because 80 is only set after the owner check passes.
        /// </summary>
        private void ExecuteOpenCommand(object arg)
        {
            String strError = "";

            String strServerMachine, strProjectName;
            bool blCheckOutForEdit;

            frmProjectManage projMgrForm = null;

            ConnectToProjectErrorEnum ConnectToPrjError = ConnectToProjectErrorEnum.NoError;

            IAOLDCom tmpIAOLDCom;

            string strActiveUser;
            bool blWarn = false;
            Window ownerWindow = null;

            bool blClientOnTheList;

            int iCheckPoint = 0;

            try
            {
                iCheckPoint = 10;

                // Returns before any dialog is created when the XAML designer hosts the window.
                if (DesignerProperties.GetIsInDesignMode(this))
                    return;

                ownerWindow = Window.GetWindow(this);

                iCheckPoint = 20;

                // The dialog is modal; its public fields are read only after ShowDialog returns.
                projMgrForm = new frmProjectManage();
                projMgrForm.m_Action = AOLUtils.AOLPMFunctionEnum.DlgFunctionLoadProject;
                projMgrForm.Owner = ownerWindow;
                projMgrForm.ShowDialog();

                iCheckPoint = 30;

                strServerMachine = projMgrForm.m_ServerName;
                strProjectName = projMgrForm.m_ProjectName;
                blCheckOutForEdit = projMgrForm.m_CheckOutForEdit;

                iCheckPoint = 40;

                // Only when m_ConnectToProject is true does the method go on to connect; otherwise
                // the try block ends with an empty strError and nothing else runs.
                if (projMgrForm.m_ConnectToProject)
                {
                    iCheckPoint = 50;

                    // Resolves the remote object for the chosen server; every later project check
                    // in this method goes through tmpIAOLDCom.
                    strError = RemotingUtils.GetDComObjectOnServer(strServerMachine, out tmpIAOLDCom);
                    if (strError.Length > 0) goto OnError;

                    iCheckPoint = 60;
                    
                    // Any text from the reference check ends the command before the ownership and
                    // client checks run.
                    strError = AOLGUIUtils.CheckProjectReference(tmpIAOLDCom, strProjectName);
                    if (strError != "") goto OnError;
                    
                    // Ownership is checked only when checking out for edit; a read-only open goes
                    // straight to the client list check.
                    if (blCheckOutForEdit)
                    {
                        strError = tmpIAOLDCom.GetProjectOwner(strProjectName, out strActiveUser);
                        if (strError.Length > 0) goto OnError;
                        // A non-empty owner name blocks the edit, and that name is formatted into
                        // the message shown to the user.
                        if (strActiveUser.Length > 0)
                        {
                            strError = string.Format(AOLLocalization.Properties.Resources.TheProjectIsCurrentlyBeingEditedBy, strActiveUser);
                            goto OnError;
                        }

                        iCheckPoint = 80;
                    }

                    // IsClientOnTheList is asked with AppContentBase.CurrentMachineName, and a
                    // true result ends the command with a message, so this machine cannot connect
                    // to the same project twice.
                    strError = AOLGUIUtils.IsClientOnTheList(AppContentBase.CurrentMachineName, tmpIAOLDCom, strProjectName, out blClientOnTheList);
                    if (strError.Length > 0) goto OnError;

                    iCheckPoint = 90;
                    if (blClientOnTheList)
                    {
                        strError = AOLLocalization.Properties.Resources.AnAlbeDexUISessionOnTheCurrentMachineHasAlreadyConnectedToThisProject;
                        goto OnError;
                    }

                    iCheckPoint = 100;

                    // A null TheConfigObj means this window has no project yet, so it connects in
                    // place; otherwise the current project stays loaded and the choice is passed
                    // to LaunchANewAlbeDexSesion.
                    if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                    {
                        iCheckPoint = 110;

                        strError = AOLGUIUtils.ConnectToProject(ownerWindow, strServerMachine, strProjectName,
                            blCheckOutForEdit, out ConnectToPrjError, out blWarn);

                        if (strError.Length > 0) goto OnError;
                        // A warning also jumps with an empty strError; because blWarn is true, the
                        // OnError block then does nothing, so no message and no initialisation
                        // come from this method.
                        if (blWarn) goto OnError;

                        iCheckPoint = 120;

                        // Builds the node model right after connecting. If the start-using swap
                        // below does not happen, the success branch builds it again before
                        // initialising.
                        AOLGUIUtils.CreateNodeModel();

                        if (managerHost != null && startUsingHost != null)
                        {
                            iCheckPoint = 130;

                            // Only when the start-using host is still a child of managerHost are
                            // the screen manager shown, the host removed and the project
                            // initialised. m_ConnectToProject is then cleared so the success
                            // branch does not initialise a second time.
                            if (managerHost.Children.Contains(startUsingHost))
                            {
                                iCheckPoint = 140;

                                this.ScreenManager.Visibility = System.Windows.Visibility.Visible;
                                managerHost.Children.Remove(startUsingHost);
                                OnAfterProjectInitialization(true);
                                projMgrForm.m_ConnectToProject = false;

                                iCheckPoint = 150;
                            }
                        }

                        // Jumps with strError empty. This reaches the success branch below, which
                        // runs only while m_ConnectToProject is still true.
                        goto OnError;
                    }
                    else
                    {
                        iCheckPoint = 160;

                        strError = AOLGUIUtils.LaunchANewAlbeDexSesion(strServerMachine, strProjectName, blCheckOutForEdit);
                        if (strError.Length > 0) goto OnError;
                        // Clearing the flag keeps the success branch from rebuilding this window,
                        // which still shows its own project.
                        projMgrForm.m_ConnectToProject = false;

                        iCheckPoint = 170;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become error text with a stack trace and fall through to OnError,
                // where the last iCheckPoint shows how far the method got.
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }

        // Reached by every goto and also by falling out of the try or catch, so this block is the
        // single exit for both errors and success.
        OnError:

            if (strError.Length > 0)
            {
                // Appends the reflected type and method signature, for example "MainWindow.Void
                // ExecuteOpenCommand(System.Object)", so the message names the routine.
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this),
                    strError + "  EI=" + iCheckPoint.ToString(), false);
            }
            else
            {
                if (!blWarn)
                {

                    // projMgrForm can be null here only if something threw before the dialog was
                    // created, and then strError is already set and this branch is not reached.
                    if (projMgrForm != null)
                    {
                        try
                        {
                            iCheckPoint = 190;

                            // Still true only when this window connected to the project itself and
                            // the start screen swap above did not already initialise it.
                            // Both the cancel path and the new-session path leave it false.
                            if (projMgrForm.m_ConnectToProject)
                            {
                                managerHost.Children.Remove(startUsingHost);
                                AOLGUIUtils.CreateNodeModel();
                                OnAfterProjectInitialization(true);

                                iCheckPoint = 200;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in this late step use a plain MessageBox without the
                            // routine suffix, unlike the OnError path.
                            strError = ex.Message + "\r\n" + ex.StackTrace;
                            MessageBox.Show(strError + "  EI=" + iCheckPoint.ToString());
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Created on first read and cached in _saveCommand, so every binding gets the same
        /// DelegateCommand instance.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new DelegateCommand<object>(ExecuteSaveCommand);
                return _saveCommand;
            }
        }

        /// <summary>
        /// Commits pending project changes to the database and reports the outcome; nothing is
        /// committed when no project is connected or nothing is pending.
        /// </summary>
        private void ExecuteSaveCommand(object arg)
        {
            String strError = "";
            int pclnt, num; // pclnt is dict.Count, we need variable pclnt here as pclnt is being passed as reference                          
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {

                    strError = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto OnError;
                }

                // Pending changes live in dicPChange, and its count decides whether there is
                // anything to commit.
                pclnt = AOLGUIUtils.theWinAppContent.TheProjInfo.thePChangeGroup.dicPChange.Count;
                num = pclnt;
                if (pclnt > 0)
                {
                    // CommitChangesToDB overwrites pclnt through its out parameter, while num
                    // keeps the count taken before the commit.
                    strError = AOLGUIUtils.theWinAppContent.CommitChangesToDB(out pclnt);
                    if (strError.Length > 0)
                    {
                        goto OnError;
                    }
                   
                }
                else
                {
                    // With nothing pending, the CFGDBUPDATE client option picks the notice. When
                    // it converts to true, a message says the save command does not apply;
                    // otherwise the "no pending change" text is used.
                    if (Convert.ToBoolean(AOLGUIUtils.theWinAppContent.dicClintGUIOption["CFGDBUPDATE"]))
                    {
                        strError = AOLLocalization.Properties.Resources.SaveCommandIsNotApplicableWhenCommitChangesToConfigurationDatabaseIsSetToAsSoonAsTheUserLBBB;
                    }
                    else
                    {
                        if (num == 0)
                            strError = AOLLocalization.Properties.Resources.ThereIsNoPendingChange;
                    }
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }

        // Both notices above travel this error path, so they get the routine suffix too; only an
        // empty strError, which follows a successful commit, shows the saved message.
        OnError:

            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
            else
                AOLMessage.Show(Window.GetWindow(this), AOLLocalization.Properties.Resources.PendingChangeSHaveBeenSuccessfullySaved, false);

        }

        /// <summary>
        /// Lazily created and cached in _closeCommand, like SaveCommand.
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new DelegateCommand<object>(ExecuteCloseCommand);
                return _closeCommand;
            }
        }

        /// <summary>
        /// Disconnects the current project under a wait cursor; with no project connected, it does
        /// nothing and shows nothing.
        /// </summary>
        private void ExecuteCloseCommand(object arg)
        {
            String strError = "";

            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // The cursor is captured before the try so OnError can restore it on every path,
            // including after an exception.
            Cursor oldCursor = System.Windows.Application.Current.MainWindow.Cursor;
            try
            {
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {

                    // Jumps with an empty strError: there is no project to close, so no message
                    // appears.
                    goto OnError;
                }

                // DisconnectFromProject reports failure as text like the other steps; an empty
                // result means the project was closed.
                strError = DisconnectFromProject();
                if (strError.Length > 0)
                    goto OnError;
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }




        OnError:


            System.Windows.Application.Current.MainWindow.Cursor = oldCursor;

            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
        }

        /// <summary>
        /// Lazily created and cached in _recentCommand.
        /// </summary>
        public System.Windows.Input.ICommand RecentCommand
        {
            get
            {
                if (_recentCommand == null)
                    _recentCommand = new DelegateCommand<object>(ExecuteRecentCommand);
                return _recentCommand;
            }
        }

        /// <summary>
        /// Builds a fresh start-using screen from the screen factory catalogue and places it as the
        /// content of RecentMenuItem.
        /// </summary>
        private void ExecuteRecentCommand(object arg)
        {
            String strError = "";

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                ScreenManager screenmanager = ScreenManager;

                var status = screenmanager.ScreenFactoryCatalog.FindScreenFactory(AOLwnScreenFactoryKeys.AOLStartUsingScreenFactory);
                // The as cast yields null for any other screen type; the CloseAction assignment
                // then throws, and the catch reports it.
                AOLStartUsingScreen nextMode = status.CreateScreen(UnityContainer, null, null) as AOLStartUsingScreen;
                RecentMenuItem.Content = nextMode;
                // Runs later, when the start-using screen closes. It does the same swap as the
                // open command: it shows the screen manager, removes startUsingHost from
                // managerHost and initialises the project, using the captured screenmanager.
                nextMode.CloseAction = delegate ()
                {
                    screenmanager.Visibility = Visibility.Visible;
                    managerHost.Children.Remove(startUsingHost);
                    OnAfterProjectInitialization(true);
                };



            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }


            // There is no goto label here; every path falls through to this check.
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
        }

        /// <summary>
        /// Lazily created and cached in _newCommand.
        /// </summary>
        public System.Windows.Input.ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                    _newCommand = new DelegateCommand<object>(ExecuteNewCommand);
                return _newCommand;
            }
        }

        /// <summary>
        /// Shows the project manager dialog in create mode. If a project was created, it connects
        /// to it in this window, or launches a separate session when a project is already loaded.
        /// </summary>
        private void ExecuteNewCommand(object arg)
        {

            String strError = "";

            String strServerMachine, strProjectName;
            bool blCheckOutForEdit;

            frmProjectManage projMgrForm = null;

            ConnectToProjectErrorEnum ConnectToPrjError = ConnectToProjectErrorEnum.NoError;

            Window ownerWindow;

            bool blWarn = false;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                ownerWindow = Window.GetWindow(this);

                projMgrForm = new frmProjectManage();
                projMgrForm.m_Action = AOLUtils.AOLPMFunctionEnum.DlgFunctionCreateProject;
                projMgrForm.Owner = ownerWindow;
                projMgrForm.ShowDialog();

                strServerMachine = projMgrForm.m_ServerName;
                strProjectName = projMgrForm.m_ProjectName;
                blCheckOutForEdit = projMgrForm.m_CheckOutForEdit;

                // When m_ProjectCreated is false, everything is skipped, leaving strError empty
                // and the success branch inactive.
                if (projMgrForm.m_ProjectCreated)
                {
                    if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                    {
                        strError = AOLGUIUtils.ConnectToProject(ownerWindow, strServerMachine, strProjectName, 
                            blCheckOutForEdit, out ConnectToPrjError, out blWarn);
                        if (strError.Length > 0) goto OnError;

                        if (blWarn) goto OnError;

                    

                        if (managerHost != null && startUsingHost != null)
                        {
                            if (managerHost.Children.Contains(startUsingHost))
                            {
                                this.ScreenManager.Visibility = System.Windows.Visibility.Visible;
                                managerHost.Children.Remove(startUsingHost);
                                // Initialises with false at this point. Because m_ProjectCreated
                                // stays true, the success branch below initialises again with true
                                // after building the node model and showing the default screen.
                                OnAfterProjectInitialization(false);
                            }
                        }
                    }
                    else
                    {
                        strError = AOLGUIUtils.LaunchANewAlbeDexSesion(strServerMachine, strProjectName, blCheckOutForEdit);
                        if (strError.Length > 0) goto OnError;
                        // Cleared so the success branch does not build a node model for a project
                        // this window never connected to.
                        projMgrForm.m_ProjectCreated = false;
                    }
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }

        OnError:

            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
            else
            {
                // A warning from ConnectToProject suppresses initialisation without this method
                // showing anything.
                if (!blWarn)
                {

                    // Reached for a created project connected in this window, whether or not the
                    // start-using host was swapped above.
                    if (projMgrForm != null && projMgrForm.m_ProjectCreated)
                    {
                        AOLGUIUtils.CreateNodeModel();
                        AOLGUIUtils.ShowDefaultScreen();
                        OnAfterProjectInitialization(true);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily created and cached in _importProectCommand.
        /// </summary>
        public System.Windows.Input.ICommand ImportProectCommand
        {
            get
            {
                if (_importProectCommand == null)
                    _importProectCommand = new DelegateCommand<object>(ExecuteImportProectCommand);
                return _importProectCommand;
            }
        }

        /// <summary>
        /// Opens the import dialog on its connectivity tab for a connected, editable project and
        /// rebuilds the screens when an import took place.
        /// </summary>
        private void ExecuteImportProectCommand(object arg)
        {
            String strError = "";
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            Cursor oldCursor = System.Windows.Application.Current.MainWindow.Cursor;
            try
            {
                // Without a project, this command tells the user to create one, unlike the
                // variable import, which asks for a connection.
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLConstants.Message_ShouldCreateANewProject;
                    goto OnError;
                }

                // CannotEdit handles the refusal; the jump carries an empty strError, so OnError
                // adds no second message.
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto OnError;
                }
                // The import dialog receives the event aggregator resolved from UnityContainer and
                // the container itself.
                IEventAggregator tmpEventAggregator = UnityContainer.Resolve<IEventAggregator>();

                // The wait cursor is set only after the checks, so an early refusal never changes
                // it; OnError restores the captured cursor either way.
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                frmImport projImportForm = new frmImport(tmpEventAggregator, UnityContainer);
                projImportForm.InitialActiveTab = AOLImportTabEnum.AOLImportTabConnectivity;
                projImportForm.Owner = Window.GetWindow(this);
                projImportForm.ShowDialog();
                // A completed import closes all open screens, then the node model is rebuilt and
                // the default screen shown.
                if (projImportForm.m_ImportedProject)
                {
                    base.CloseAllScreens();
                    AOLGUIUtils.CreateNodeModel();
                    AOLGUIUtils.ShowDefaultScreen();
                }

                // Pages are refreshed even when the dialog closed without importing.
                RefreshPages(new AOLUtils.AOLRefreshPagesArgs());
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:

            System.Windows.Application.Current.MainWindow.Cursor = oldCursor;
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
        }

        /// <summary>
        /// Lazily created and cached in _importVariableCommand.
        /// </summary>
        public System.Windows.Input.ICommand ImportVariableCommand
        {
            get
            {
                if (_importVariableCommand == null)
                    _importVariableCommand = new DelegateCommand<object>(ExecuteImportVariableCommand);
                return _importVariableCommand;
            }
        }

        /// <summary>
        /// Same flow as the project import, but the dialog opens on the variable tab, and models as
        /// well as pages are refreshed afterwards.
        /// </summary>
        private void ExecuteImportVariableCommand(object arg)
        {
            String strError = "";
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            Cursor oldCursor = System.Windows.Application.Current.MainWindow.Cursor;
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto OnError;
                }

                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto OnError;
                }
                IEventAggregator tmpEventAggregator = UnityContainer.Resolve<IEventAggregator>();

                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                frmImport projImportForm = new frmImport(tmpEventAggregator, UnityContainer);
                projImportForm.InitialActiveTab = AOLImportTabEnum.AOLImportTabVariable;
                projImportForm.Owner = Window.GetWindow(this);
                projImportForm.ShowDialog();
                if (projImportForm.m_ImportedProject)
                {
                    base.CloseAllScreens();
                    AOLGUIUtils.CreateNodeModel();
                    AOLGUIUtils.ShowDefaultScreen();
                }

                // RefreshModels runs before RefreshPages on every path that gets past the checks.
                AOLGUIUtils.RefreshModels(this);
                RefreshPages(new AOLUtils.AOLRefreshPagesArgs());
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:



            System.Windows.Application.Current.MainWindow.Cursor = oldCursor;
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }

        }

        /// <summary>
        /// Lazily created and cached in _importASWFileCommand.
        /// </summary>
        public System.Windows.Input.ICommand ImportASWFileCommand
        {
            get
            {
                if (_importASWFileCommand == null)
                    _importASWFileCommand = new DelegateCommand<object>(ExecuteImportASWFileCommand);
                return _importASWFileCommand;
            }
        }

        /// <summary>
        /// Imports a user-chosen .atmvo file into the connected project, then rebuilds the cache
        /// and stamps the configuration change time; the steps stop at the first non-empty error.
        /// </summary>
        private void ExecuteImportASWFileCommand(object arg)
        {
            String strError = "";
            String strUserFName = "";
            OpenFileDialog dlg = null;
            bool blFatalError = false;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLLocalization.Properties.Resources.ASWFileImportIsAllowedOnlyAfterTheProgramHasConnectedToAProject;
                    goto OnError;
                }

                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto OnError;
                }

                dlg = new OpenFileDialog();
                dlg.Filter = "ASW files (*.atmvo)|*.atmvo";
                // ShowDialog returns a nullable bool; only an explicit false ends the command, and
                // it does so silently because strError is still empty.
                if (dlg.ShowDialog() == false)
                    goto OnError;

                strUserFName = dlg.FileName;

                // The import sets blFatalError, which decides on failure whether the project cache
                // is deleted after the message.
                strError = AOLGUIUtils.ImportASWFile(Window.GetWindow(this), strUserFName, out blFatalError, EventAggregator);
                if (strError.Length > 0) goto OnError;

                // Here the cache is cleared and rebuilt before the change time stamp is set; the
                // AOD import sets the stamp first.
                strError = AOLGUIUtils.theWinAppContent.ClearCache();
                if (strError.Length > 0) goto OnError;

                strError = AOLGUIUtils.theWinAppContent.InitCache(false, false);
                if (strError.Length > 0) goto OnError;

                strError = AOLGUIUtils.theWinAppContent.TheConfigObj.SetConfigDBChangeTimeStamp();
                if (strError.Length > 0) goto OnError;

                RefreshPages(new AOLUtils.AOLRefreshPagesArgs());
                AOLGUIUtils.ModelsChange(EventAggregator);
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
                // Cache deletion runs after the error message has been shown, and any exception it
                // throws is swallowed, so the command still ends normally.
                if (blFatalError)
                {
                    try
                    {
                        this.ExecuteDeleteProjectCacheCommand(null);
                    }
                    catch
                    {

                    }
                }
            }
            else if (blFatalError)
                AOLMessage.Show(Window.GetWindow(this), String.Format(AOLLocalization.Properties.Resources.ASWFileHasBeenSuccessfullyImported, strUserFName), false);
        }

        /// <summary>
        /// Lazily created and cached in _importAODFileCommand.
        /// </summary>
        public System.Windows.Input.ICommand ImportAODFileCommand
        {
            get
            {
                if (_importAODFileCommand == null)
                    _importAODFileCommand = new DelegateCommand<object>(ExecuteImportAODFileCommand);
                return _importAODFileCommand;
            }
        }

        /// <summary>
        /// Imports a .aodtags.csv file with the same shape as the ASW import, but it sets the
        /// change time stamp before rebuilding the cache and also raises a graphics change.
        /// </summary>
        private void ExecuteImportAODFileCommand(object arg)
        {
            String strError = "";
            String strUserFName = "";
            OpenFileDialog dlg = null;

            bool blFatalError = false;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLLocalization.Properties.Resources.AODFileImportIsAllowedOnlyAfterTheProgramHasConnectedToAProject;
                    goto OnError;
                }

                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto OnError;
                }

                dlg = new OpenFileDialog();
                dlg.Filter = "AOD files (*.aodtags.csv)|*.aodtags.csv";
                if (dlg.ShowDialog() == false)
                    goto OnError;

                strUserFName = dlg.FileName;

                strError = AOLGUIUtils.ImportAODFile(Window.GetWindow(this), strUserFName, out blFatalError, EventAggregator);
                if (strError.Length > 0) goto OnError;

                strError = AOLGUIUtils.theWinAppContent.TheConfigObj.SetConfigDBChangeTimeStamp();
                if (strError.Length > 0) goto OnError;

                strError = AOLGUIUtils.theWinAppContent.ClearCache();
                if (strError.Length > 0) goto OnError;

                strError = AOLGUIUtils.theWinAppContent.InitCache(false, false);
                if (strError.Length > 0) goto OnError;

                RefreshPages(new AOLUtils.AOLRefreshPagesArgs());

                //Refresh dot graph
                AOLGUIUtils.GraphicsChange(EventAggregator);
                // The graphics change is raised first, then the models change, only after every
                // earlier step returned no error.
                AOLGUIUtils.ModelsChange(EventAggregator);
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);

                // As in the ASW import, the cache is deleted only after the message, and failures
                // of that deletion are swallowed.
                if (blFatalError)
                {
                    try
                    {
                        this.ExecuteDeleteProjectCacheCommand(null);
                    }
                    catch
                    {

                    }
                }
            }
            else if (blFatalError)
                AOLMessage.Show(Window.GetWindow(this), String.Format(AOLLocalization.Properties.Resources.AODFileHasBeenSuccessfullyImported, strUserFName), false);
        }

        /// <summary>
        /// Lazily created and cached in _exportProjectCommand.
        /// </summary>
        public System.Windows.Input.ICommand ExportProjectCommand
        {
            get
            {
                if (_exportProjectCommand == null)
                    _exportProjectCommand = new DelegateCommand<object>(ExecuteExportProjectCommand);
                return _exportProjectCommand;
            }
        }

        /// <summary>
        /// Opens the export dialog on its connectivity tab. Export needs a connected project and
        /// AuthorizedToEditProject, a different check from the ProjectCanBeEdited test used by the
        /// imports.
        /// </summary>
        private void ExecuteExportProjectCommand(object arg)
        {
            String strError = "";

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto OnError;
                }

                // When not authorised, the command stops with the password protection message and
                // no dialog opens.
                if (!AOLGUIUtils.theWinAppContent.AuthorizedToEditProject)
                {
                    strError = AOLConstants.PWProtected_ExportNotAllowed;
                    goto OnError;
                }

                frmExport projExportForm = new frmExport();
                projExportForm.InitialActiveTab = AOLExportTabEnum.AOLExportTabConnectivity;
                projExportForm.Owner = Window.GetWindow(this);
                projExportForm.ShowDialog();
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
        }


        /// <summary>
        /// Lazily created and cached in _exportTagsCommand.
        /// </summary>
        public System.Windows.Input.ICommand ExportTagsCommand
        {
            get
            {
                if (_exportTagsCommand == null)
                    _exportTagsCommand = new DelegateCommand<object>(ExecuteExportTagsCommand);
                return _exportTagsCommand;
            }
        }

        /// <summary>
        /// Same checks as the project export, but the dialog opens on the variable tab.
        /// </summary>
        private void ExecuteExportTagsCommand(object arg)
        {
            String strError = "";
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    strError = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto OnError;
                }

                if (!AOLGUIUtils.theWinAppContent.AuthorizedToEditProject)
                {
                    strError = AOLConstants.PWProtected_ExportNotAllowed;
                    goto OnError;
                }

                frmExport projExportForm = new frmExport();
                projExportForm.InitialActiveTab = AOLExportTabEnum.AOLExportTabVariable;
                projExportForm.Owner = Window.GetWindow(this);
                projExportForm.ShowDialog();
            }
            catch (Exception ex)
            {
                strError = ex.Message + "\r\n" + ex.StackTrace;
            }
        OnError:
            if (strError.Length > 0)
            {
                strError = strError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), strError, false);
            }
        }

        /// <summary>
        /// Lazily created and cached in _exportVariableCommand, like the other commands.
        /// </summary>
        public System.Windows.Input.ICommand ExportVariableCommand
        {
            get
            {
                if (_exportVariableCommand == null)
                    _exportVariableCommand = new DelegateCommand<object>(ExecuteExportVariableCommand);
                return _exportVariableCommand;
            }
        }
    }
}
