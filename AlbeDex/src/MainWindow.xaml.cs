/*
 * MainWindow is the application's main shell window. Its constructor sets up the help system when
 * a registry read succeeds, builds the XAML components, sets the title and close-document command,
 * binds the Help command and subscribes handlers to event-aggregator events. Throughout the class,
 * errors are gathered into a message string instead of being rethrown. That string is shown once,
 * with the routine name added, through AOLMessage. The Open and Close Model tooltip properties
 * start from default resource text and put the simulator name into it when a model is selected in
 * cboModelName.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Packaging;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Practices.Composite.Events;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.HtmlHelp.HelpIntegration;
using BelneLia.HtmlHelp.HelpInfrastructure;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.Controls.Support;
using BelneLia.Visualisation.Controls.Support.Commands;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Presentation.Commands;
using MarketplaceModule;
using Unity;
using BelneLia.Exchange.Launcher;
using AOLControls = BelneLia.AlbeDex.AOLControls;


namespace AlbeDex
{
    public partial class MainWindow : CommonShellWindow, AOLUtils.IAOLMainWindow, INotifyPropertyChanged
    {

        #region fields

        /// <summary>
        /// Three-state flags that start as null, so a state that was never set can be told apart
        /// from an explicit false.
        /// </summary>
        private System.Nullable<bool> m_AutoSSDLoad = null;
        private System.Nullable<bool> m_AutoSSD = null;
        private System.Nullable<bool> m_AutoEngLoad = null;
        private System.Nullable<bool> m_AutoEng = null;
        private bool m_ServiceCheckFailed;
        /// <summary>
        /// Static, so it is shared by every MainWindow instance. The constructor assigns it only
        /// when the registry read returns no error text. It stays null until some instance gets
        /// past that read.
        /// </summary>
        private static IHtmlHelpHelper _htmlHelpHelper;

        /// <summary>
        /// Backing fields for the window's commands. Each DelegateCommand&lt;object&gt; takes an
        /// untyped command parameter.
        /// </summary>
        private DelegateCommand<object> _showMessagesCommand;
        private DelegateCommand<object> _showPropertiesCommand;
        private DelegateCommand<object> _showToolPaletteCommand;
        private DelegateCommand<object> _addModelCommand;
        private DelegateCommand<object> _deleteModelCommand;
        private DelegateCommand<object> _openModelCommand;
        private DelegateCommand<object> _AIModelImportCommand;
        private DelegateCommand<object> _scheduleRunsCommand;
        private DelegateCommand<object> _defineVariablesCommand;
        /// <summary>
        /// Starts false.
        /// </summary>
        private bool SelectedVariable = false;
        private DelegateCommand<object> _viewRawDataCommand;
        private DelegateCommand<object> _importTagsCommand;
        private DelegateCommand<object> _importFromHistorianCommand;
        private DelegateCommand<object> _mapTagUOMCommand;
        private DelegateCommand<object> _conditionTagsCommand;
        private DelegateCommand<object> _tagsGridViewCommand;
        private DelegateCommand<object> _mapVariableTagCommand;
        private DelegateCommand<object> _deleteProjectCacheCommand;
        private DelegateCommand<object> _offToOnForAllModelsCommand;
        private DelegateCommand<object> _launchTagBrowserCommand;
        private DelegateCommand<object> _setupProjectCommand;
        private DelegateCommand<object> _validateConfigurationCommand;
        private DelegateCommand<object> _checkConsistencyCommand;
        private DelegateCommand<object> _viewChangeLogCommand;
        private DelegateCommand<object> _validateTagsAsNeededCommand;
        private DelegateCommand<object> _validateAllTagsCommand;
        private DelegateCommand<object> _showStartPageCommand;
        private DelegateCommand<object> _closeAllDocumentsCommand;
        /// <summary>
        /// Same ActionCommand type that the constructor uses for CloseDocumentCommand, unlike the
        /// DelegateCommand&lt;object&gt; fields around it.
        /// </summary>
        private ActionCommand _openRtfDocumentCommand;
        private DelegateCommand<object> _newGraphicsCommand;
        private DelegateCommand<object> _deleteGraphicCommand;
        private DelegateCommand<object> _cloneGraphicCommand;
        private DelegateCommand<object> _drawingPaletteCommand;
        private DelegateCommand<object> _openCommand;
        private DelegateCommand<object> _saveCommand;
        private DelegateCommand<object> _closeCommand;
        private DelegateCommand<object> _recentCommand;
        private DelegateCommand<object> _newCommand;
        private DelegateCommand<object> _importProectCommand;
        private DelegateCommand<object> _importVariableCommand;
        private DelegateCommand<object> _importASWFileCommand;
        private DelegateCommand<object> _importAODFileCommand;
        private DelegateCommand<object> _exportProjectCommand;
        private DelegateCommand<object> _exportTagsCommand;
        private DelegateCommand<object> _exportVariableCommand;
        private DelegateCommand<object> _manageProjectCommand;
        private DelegateCommand<object> _serviceLogCommand;
        private DelegateCommand<object> _configureCIMIOCommand;
        private DelegateCommand<object> _viewProcessesCommand;
        private DelegateCommand<object> _showOptionsCommand;
        private DelegateCommand<object> _exitCommand;
        private DelegateCommand<object> _aboutCommand;
        private DelegateCommand<object> _statusCommand;
        private DelegateCommand<object> _compareXFilesCommand;
        private DelegateCommand<object> _checkTagValuesCommand;
        private DelegateCommand<object> _scenarioCommand;
        private DelegateCommand<object> _runTimeMessageCommand;
        private DelegateCommand<object> _runTimetoRunCommand;
        private DelegateCommand<object> _runTimetoStopCommand;
        private DelegateCommand<object> _runTimetoPauseCommand;
        private DelegateCommand<object> _runTimetoContinueCommand;
        private DelegateCommand<object> _runTimeEngineRunCommand;
        private DelegateCommand<object> _runTimeEngineStopCommand;
        private DelegateCommand<object> _runTimeEngineContinueCommand;
        private DelegateCommand<object> _runTimeEnginePauseCommand;
        private DelegateCommand<object> _ShowWhatsNewCommand;
        private static string _sHtmlRoot;
        /// <summary>
        /// A second static help helper, separate from _htmlHelpHelper. The constructor assigns only
        /// _htmlHelpHelper.
        /// </summary>
        private static IHtmlHelpHelper htmlHelpHelper;
        private DelegateCommand<object> _ShowExamplesCommand;
        private DelegateCommand<object> _showExchangeCommand;

        private MarketplaceModule.ProductCommunication _productCommunication;
        private MarketplaceModule.MarketplaceLauncher _launcher;
        /// <summary>
        /// Declared as plain ICommand, so any ICommand implementation can be stored here.
        /// </summary>
        private ICommand _showLinkedInPageCommand;
        private ICommand _showSupportCenterCommand;
        private DelegateCommand<object> _ViewUpdateReadmeCommand;
        private ICommand _showLiveChatPageCommand;
        private ICommand _showSupportPageCommand;
        /// <summary>
        /// Starts null, meaning no marketplace screen state has been saved.
        /// </summary>
        private ScreenState _savedMarketPlaceScreen = null;
        private Grid managerHost;
        private Grid startUsingHost;
        /// <summary>
        /// The constructor subscribes OnResetXflag to ResetCursorEvent.
        /// </summary>
        private string Xflag;
        private RibbonTabItem m_ContextualRibbonTabItem;
        /// <summary>
        /// DispatcherTimer ticks run on the window's dispatcher thread, so their handlers can touch
        /// controls directly.
        /// </summary>
        private DispatcherTimer m_TimerForPullingInfoFromAOLProject;
        private DispatcherTimer m_TimerForUpdatingRTUFormData;
        private DispatcherTimer m_TimerForMonitoringHYSYSOpenModel;
        private bool m_TimerForMonitoringHYSYSOpenModelIsBusy;
        
        #endregion

        /// <summary>
        /// The setter is private, so only this class can replace the container. The constructor
        /// assigns it before anything else, so it is set even if a later step throws.
        /// </summary>
        public IUnityContainer UnityContainer { get; private set; }

        #region Constructor

        /// <summary>
        /// Setup happens inside one try block. Whatever goes wrong, whether a registry error text
        /// or an exception, ends up in szMessage, and a single message box is shown at the end. The
        /// window is then left with whatever steps finished before the failure.
        /// </summary>
        public MainWindow(IUnityContainer container)
        {
            // An empty string means no error so far. Both the registry read and the catch block
            // write into this variable.
            string szMessage = "";
            try
            {
                UnityContainer = container;

                // Initialize htmlHelpHelper for using help
                string htmlExtractorLocation;
                // GetRegValue returns an error text rather than throwing; an empty result means
                // the help extractor location was read, and only then is the help system set up.
                szMessage = AOLUtils.RegUtils.GetRegValue(AOLUtils.RegUtils.GetKeyPathAlbeDexInternalVersion(), "HtmlHelpExtractor", out htmlExtractorLocation);
                // When the registry read fails, the window is set up without help, and the
                // message below tells why.
                if (!(szMessage.Length > 0))
                {
                    // Resolved from the container passed in, not from the UnityContainer property,
                    // although the two refer to the same object at this point.
                    _htmlHelpHelper = container.Resolve<IHtmlHelpHelper>();
                    // Called with the product name, the pretty edition version, the internal
                    // version, the HTML5 help file path, an empty string, the extractor folder
                    // just read from the registry, and false.
                    _htmlHelpHelper.InitHtmlHelpSystem
                        (
                        AOLUtils.AppUtils.ProductName,
                        AOLUtils.VersionHelper.ExternalVersionPrettyEdition,
                        AOLUtils.VersionHelper.InternalVersion,
                        AOLControls.AOLGUIUtils.Html5HelpFilePath,
                        String.Empty,
                        htmlExtractorLocation,
                        false
                        );
                }
                // Builds the named XAML elements. Anything that reads controls such as
                // cboModelName depends on this having run, and the tooltip properties below do
                // exactly that.
                InitializeComponent();

                // if there is only one window initially, simulate the case where
                // the initial empty screen is closed by the user at startup 
                if (System.Windows.Application.Current.Windows.Count == 1)
                {
                    // With two or more windows already open, InitialScreenDisplayAction keeps
                    // whatever value the base window gave it.
                    this.InitialScreenDisplayAction = OnInitialScreenDisplay;
                }

                this.Title = AOLUtils.AppUtils.ProductFullNamePrettyEditionWithA1;
                // The close-document button is hidden, but the command is still wired, so the
                // close action can still be invoked through the command.
                this.CloseDocumentButtonVisibility = Visibility.Collapsed;
                // Routes the shell's close-document action to ExecuteCloseDocumentCommand.
                this.CloseDocumentCommand = new ActionCommand(ExecuteCloseDocumentCommand);

                // ApplicationCommands.Help, which includes its default F1 gesture, is handled by
                // OnHelpExecuted whenever OnHelpCanExecute allows it.
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnHelpExecuted, OnHelpCanExecute));
            
                // Subscribe to events
                container.Resolve<IEventAggregator>().GetEvent<QueryCursorEvent>().Subscribe(OnQueryCusor);

                // Each subscription resolves IEventAggregator again. With these single-argument
                // Subscribe calls, the composite event aggregator by default keeps only a weak
                // reference to each handler and calls it on the publisher's thread.
                container.Resolve<IEventAggregator>().GetEvent<QueryPaletteEvent>().Subscribe(OnQueryPalette);

                container.Resolve<IEventAggregator>().GetEvent<ResetCursorEvent>().Subscribe(OnResetXflag);

                container.Resolve<IEventAggregator>().GetEvent<ObjectRenameEvent>().Subscribe(OnObjectRenameEvent);

                container.Resolve<IEventAggregator>().GetEvent<ObjectDeleteEvent>().Subscribe(OnObjectDeleteEvent);

                container.Resolve<IEventAggregator>().GetEvent<ObjectChangeEvent>().Subscribe(OnObjectChangeEvent);

                // Model-node updates published by other modules are handed to UpdateUIForEOModels.
                container.Resolve<IEventAggregator>().GetEvent<AOLUpdateModelNodeEvent>().Subscribe(UpdateUIForEOModels);
            }
            catch (Exception ex)
            {
                // An exception replaces any registry error text already in szMessage. For example,
                // if the registry read failed and InitializeComponent then threw, only the
                // exception is reported.
                szMessage = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (szMessage.Length > 0)
            {
                // Adds the reflected type name and the method signature, giving something like
                // "Routine=MainWindow.Void .ctor(...)", so the report shows which routine failed.
                szMessage = szMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // The window itself is the owner of the message box, even though it may be only
                // partly initialised at this point.
                AOLControls.AOLMessage.Show(this, szMessage, false);
            }
        }
        #endregion

        #region "AOL Main Menus"

        #region "Open Model"

        /// <summary>
        /// The Open Model button caption. It defaults to the OpenModel resource. When a model is
        /// selected, its type is taken from the selected item's text and the simulator name is
        /// looked up. If the lookup reports no error, the name fills the OpenModelIn format, so
        /// with a simulator named "S" the caption becomes that resource with "S" in place of {0}.
        /// Because this is a getter, every binding read that hits an error shows a message box.
        /// </summary>
        public string OpenModelBtnTooltipCaption
        {
            get
            {
                string szMessage = "";
                string sz = AOLLocalization.Properties.Resources.OpenModel;
                string szSIName = "";
                try
                {
                    // With nothing selected, the default caption is returned and no lookup is
                    // made.
                    if (cboModelName.SelectedItem != null)
                    {
                        szMessage = AOLUtils.AppUtils.GetSimulatorName(AOLUtils.TypeUtils.GetModelType(cboModelName.SelectedItem.ToString()), out szSIName);
                        // GetSimulatorName reports failure as a non-empty string. In that case sz
                        // keeps the default text and the error is shown below.
                        if (szMessage.Length == 0)
                        {
                            sz = string.Format(AOLLocalization.Properties.Resources.OpenModelIn, szSIName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    szMessage = ex.Message + "\r\n" + ex.StackTrace;
                }
                // if an error is detected, notify the user
                if (szMessage.Length > 0)
                {
                    szMessage = szMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    AOLControls.AOLMessage.Show(this, szMessage, false);
                }
                // A caption is always returned, either the default or the formatted one. The
                // getter never lets an exception escape.
                return (sz);
            }
        }

        /// <summary>
        /// The Open Model tooltip body. It works like OpenModelBtnTooltipCaption: the default text
        /// asks the user to open the selected model, and when the simulator name is found the
        /// formatted version names the simulator.
        /// </summary>
        public string OpenModelBtnTooltipContent
        {
            get
            {
                string szMessage = "";
                string sz = AOLLocalization.Properties.Resources.OpenTheSelectedModelToCopyVariablesFromItsUIAndPasteThemOntoVariableTagMappingGeneralForm;
                string szSIName = "";
                try
                {
                    if (cboModelName.SelectedItem != null)
                    {
                        szMessage = AOLUtils.AppUtils.GetSimulatorName(AOLUtils.TypeUtils.GetModelType(cboModelName.SelectedItem.ToString()), out szSIName);
                        if (szMessage.Length == 0)
                        {
                            sz = string.Format(AOLLocalization.Properties.Resources.OpenTheSelectedModelInToCopyVariablesFromUIAndPasteThemOntoVariableTagMappingGeneralForm, szSIName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    szMessage = ex.Message + "\r\n" + ex.StackTrace;
                }
                // if an error is detected, notify the user
                if (szMessage.Length > 0)
                {
                    szMessage = szMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    AOLControls.AOLMessage.Show(this, szMessage, false);
                }
                return (sz );
            }
        }
        #endregion //Open Model

        #region "Close Model"

        /// <summary>
        /// The Close Model caption. It defaults to CloseModel and switches to
        /// CloseModelForASimulatorName only when a model is selected and the simulator name lookup
        /// returns no error text.
        /// </summary>
        public string CloseModelBtnTooltipCaption
        {
            get
            {
                string szMessage = "";
                string sz = AOLLocalization.Properties.Resources.CloseModel;
                String szSIName = "";
                try
                {
                    if (cboModelName.SelectedItem != null)
                    {
                        szMessage = AOLUtils.AppUtils.GetSimulatorName(AOLUtils.TypeUtils.GetModelType(cboModelName.SelectedItem.ToString()), out szSIName);
                        if (szMessage.Length == 0)
                        {
                            sz = string.Format(AOLLocalization.Properties.Resources.CloseModelForASimulatorName, szSIName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    szMessage = ex.Message + "\r\n" + ex.StackTrace;
                }
                // if an error is detected, notify the user
                if (szMessage.Length > 0)
                {
                    szMessage = szMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    AOLControls.AOLMessage.Show(this, szMessage, false);
                }
                return ( sz);
            }
        }

        /// <summary>
        /// The Close Model tooltip body. It defaults to CloseTheModel and becomes the formatted
        /// CloseTheModelWithoutSaving text once the simulator name is known. Any error is shown
        /// from inside the getter, as in the other tooltip properties.
        /// </summary>
        public string CloseModelBtnTooltipContent
        {
            get
            {
                string szMessage = "";
               string sz = AOLLocalization.Properties.Resources.CloseTheModel;
                String szSIName = "";
                try
                {
                    if (cboModelName.SelectedItem != null)
                    {
                        szMessage = AOLUtils.AppUtils.GetSimulatorName(AOLUtils.TypeUtils.GetModelType(cboModelName.SelectedItem.ToString()), out szSIName);
                        if (szMessage.Length == 0)
                        {
                            sz = string.Format(AOLLocalization.Properties.Resources.CloseTheModelWithoutSaving, szSIName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    szMessage = ex.Message + "\r\n" + ex.StackTrace;
                }
                // if an error is detected, notify the user
                if (szMessage.Length > 0)
                {
                    szMessage = szMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                    AOLControls.AOLMessage.Show(this, szMessage, false);
                }
                return (sz );
            }
        }
        #endregion //Close model

        #region "Rtime"

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool m_UseNewStartup = true;

        #endregion

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised through OnPropertyChanged so that WPF bindings to this window can refresh
        /// computed properties such as the tooltip texts.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with no subscribers
        /// the call does nothing. It is virtual, so a derived window can add behaviour around the
        /// notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool _shouldCloseMarketplace = true;
        /// <summary>
        /// Starts as an empty list rather than null, so code can enumerate or add to it without a
        /// null check.
        /// </summary>
        private List<AOLControls.ModelsVM> listModels = new List<AOLControls.ModelsVM>();
    }

}
