using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.RemotingHelper;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>The shell's start: the program's WinAppContent, the connection to a project, the node model and the first screens.</summary>
    public static partial class AOLGUIUtils
    {
        #region Fields the shell reads
        /// <summary>The one WinAppContent of the program (an AlbeDex client), made on first use of AOLGUIUtils.</summary>
        public static WinAppContent theWinAppContent = new WinAppContent(AOLAppTypeEnum.AlbeDex);

        /// <summary>Path of the model the program has open in the simulator for variable copy/paste; "" when none.</summary>
        public static string m_OpenModelPathName = "";
        /// <summary>The simulator case of that model; null when none is open.</summary>
        public static BelneLia.AspenCxs.CxsCase m_CxsCase = null;
        /// <summary>Process id of the simulator showing the case; 0 when none.</summary>
        public static int m_Cxs_PID = 0;
        /// <summary>Set when the model selection changes by program, so the open model is not closed for it.</summary>
        public static bool m_DoNotCloseHYSYSModelOnCboModelNameSelectionChange = false;
        /// <summary>Data-server messages kept for the control panels.</summary>
        public static AOLMessageQueue m_PersistedMessageQueue = new AOLMessageQueue();

        /// <summary>The HTML help file.</summary>
        public static string Html5HelpFilePath
        {
            get { return Path.Combine(AppContentBase.AOLHtmlHelpRoot, "albedex.htm"); }
        }

        /// <summary>The project's node model (CreateNodeModel), shown by the project overview screen.</summary>
        public static ObservableCollection<AOLConfigNode> NodeModel { get; private set; } = new ObservableCollection<AOLConfigNode>();

        /// <summary>The password a connection uses when the client holds none (the projects' built-in default).</summary>
        public const string DefaultProjectPassword = "1234";

        private static CommonShellWindow m_MainWindow = null;
        private static IEventAggregator m_EventAggregator = null;
        #endregion

        #region Start
        /// <summary>
        /// Once per program, when the main window is loaded: binds the WinAppContent to the window, makes
        /// its message queues and built-in units, and rebuilds the node model when the project's objects change.
        /// </summary>
        public static string OneTimeInitialization(CommonShellWindow mainWindow)
        {
            string sErr = "";
            try
            {
                m_MainWindow = mainWindow;
                m_EventAggregator = mainWindow.EventAggregator;

                theWinAppContent.m_AOLMainWindow = mainWindow as IAOLMainWindow;
                if (theWinAppContent.m_MessageQueue == null) theWinAppContent.m_MessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_Off2OnMessageQueue == null) theWinAppContent.m_Off2OnMessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_TagValidationMessageQueue == null) theWinAppContent.m_TagValidationMessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_DCRunMessageQueue == null) theWinAppContent.m_DCRunMessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_ModelRunMessageQueue == null) theWinAppContent.m_ModelRunMessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_ExcelImportMessageQueue == null) theWinAppContent.m_ExcelImportMessageQueue = new AOLMessageQueue();
                if (theWinAppContent.m_ConsistencyCheckMessageQueue == null) theWinAppContent.m_ConsistencyCheckMessageQueue = new AOLMessageQueue();

                sErr = theWinAppContent.TheProjInfo.LoadBuildInUnits();
                if (sErr.Length > 0) goto Cleanup;

                m_EventAggregator.GetEvent<ObjectChangeEvent>().Subscribe(e => CreateNodeModel());
                m_EventAggregator.GetEvent<ObjectDeleteEvent>().Subscribe(e => CreateNodeModel());
                m_EventAggregator.GetEvent<AOLUpdateModelNodeEvent>().Subscribe(e => CreateNodeModel());
                m_EventAggregator.GetEvent<AOLUpdateUserUINodeEvent>().Subscribe(e => CreateNodeModel());
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Connects the program to a project (AppContentBase.ConnectToProject) and readies the WinAppContent
        /// for it: configuration, server, password, client folder, edit rights, GUI options and cache.
        /// bWarn is set, with "" returned, when the user has been told why the project cannot be opened
        /// (it is checked out by someone else); nothing is connected then.
        /// </summary>
        public static string ConnectToProject(Window owner, string sServerName, string sProjectName, bool bCheckOut,
            out ConnectToProjectErrorEnum iConnectError, out bool bWarn)
        {
            string sErr = "";
            IAOLDCom theDCom;
            IAOLConfig theConfig;
            string sActiveUser;
            iConnectError = ConnectToProjectErrorEnum.NoError;
            bWarn = false;
            try
            {
                if (bCheckOut)
                {
                    sErr = RemotingUtils.GetDComObjectOnServer(sServerName, out theDCom);
                    if (sErr.Length > 0) goto Cleanup;
                    sErr = theDCom.GetProjectOwner(sProjectName, out sActiveUser);
                    if (sErr.Length > 0) goto Cleanup;
                    if (!string.IsNullOrEmpty(sActiveUser))
                    {
                        AOLMessage.Show(owner, string.Format(AOLLocalization.Properties.Resources.TheProjectIsCurrentlyBeingEditedBy, sActiveUser));
                        bWarn = true;
                        goto Cleanup;
                    }
                }

                string sPw = string.IsNullOrEmpty(theWinAppContent.Pw) ? DefaultProjectPassword : theWinAppContent.Pw;
                sErr = AppContentBase.ConnectToProject(sServerName, sProjectName, sPw, bCheckOut, out theConfig);
                if (sErr.Length > 0) goto Cleanup;

                theWinAppContent.TheConfigObj = theConfig;
                theWinAppContent.AOLServerName = sServerName;
                theWinAppContent.Pw = sPw;
                theWinAppContent.m_CfgClientID = AppContentBase.CurrentMachineName + "_" + Process.GetCurrentProcess().Id.ToString();
                theWinAppContent.m_ClientFolder = Path.Combine(Path.Combine(Path.GetTempPath(), AppUtils.ProductName), theWinAppContent.m_CfgClientID);
                Directory.CreateDirectory(theWinAppContent.m_ClientFolder);
                theWinAppContent.AOLSysWorkDirTop = AppContentBase.AOLSysWorkDir;
                theWinAppContent.ProjectCanBeEdited = bCheckOut;
                theWinAppContent.AuthorizedToEditProject = bCheckOut;
                theWinAppContent.InitializationFailed = false;
                WinAppContent.m_CheckOutForEdit = bCheckOut;
                WinAppContent.m_IsDisconnectingFromProject = false;

                sErr = theWinAppContent.GetGUIOptions();
                if (sErr.Length == 0)
                    sErr = theWinAppContent.InitCache(true, bCheckOut);
                if (sErr.Length > 0)
                {
                    theWinAppContent.InitializationFailed = true;
                    goto Cleanup;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Builds the node model of the connected project: Models (one node a model), Schedule,
        /// Variable/Tag Mapping, Tags, Graphics (one node a graphic) and Run Time. Empty without a project.
        /// </summary>
        public static void CreateNodeModel()
        {
            string sErr = "";
            List<string> lstModelName;
            List<string> lstFormName;
            try
            {
                NodeModel.Clear();
                if (theWinAppContent.TheConfigObj == null) goto Cleanup;

                sErr = theWinAppContent.GetModelNameList(out lstModelName);
                if (sErr.Length > 0) goto Cleanup;
                sErr = theWinAppContent.GetFormList(out lstFormName);
                if (sErr.Length > 0) goto Cleanup;

                AOLConfigNode theModels = NewNode("Models", "Models", "");
                foreach (string sModel in lstModelName)
                    theModels.Children.Add(NewNode(sModel, "Models", sModel));
                AOLConfigNode theGraphics = NewNode("Graphics", "Graphics", "");
                foreach (string sForm in lstFormName)
                    theGraphics.Children.Add(NewNode(sForm, "Graphics", sForm));

                NodeModel.Add(theModels);
                NodeModel.Add(NewNode("Schedule", "Schedule", ""));
                NodeModel.Add(NewNode("Variable/Tag Mapping", "Variable_Tag_Mapping", ""));
                NodeModel.Add(NewNode("Tags", "Tags", ""));
                NodeModel.Add(theGraphics);
                NodeModel.Add(NewNode("Run Time", "Run_Time", ""));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(m_MainWindow, sErr, false);
            }
        }

        /// <summary>Shows the project overview screen (the node model).</summary>
        public static void ShowDefaultScreen()
        {
            ShowSpecificScreen(new AOLShowSpecNode { NodeName = "Project" });
        }

        /// <summary>Shows (or brings to the front) the configuration screen of a node.</summary>
        public static void ShowSpecificScreen(AOLShowSpecNode theNode)
        {
            string sErr = "";
            ConfigurationScreenSubject theSubject;
            try
            {
                sErr = AOLScreenTypes.GetSubject(theNode, out theSubject);
                if (sErr.Length > 0) goto Cleanup;
                if (m_EventAggregator == null)
                {
                    sErr = "The main window is not initialized yet.";
                    goto Cleanup;
                }
                m_EventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
                {
                    ScreenFactoryKey = AOLwnScreenFactoryKeys.AOLConfigurationScreenFactory,
                    ScreenSubject = theSubject,
                    ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                    CreateNewTab = true
                });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(m_MainWindow, sErr, false);
            }
        }

        private static AOLConfigNode NewNode(string sText, string sNodeName, string sModelName)
        {
            return new AOLConfigNode { Text = sText, SpecNode = new AOLShowSpecNode { NodeName = sNodeName, ModelName = sModelName } };
        }
        #endregion
    }
}
