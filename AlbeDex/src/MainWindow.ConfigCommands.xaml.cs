/*
 * Ribbon and menu actions of the main window are exposed as ICommand properties, each created on
 * first read and kept in a backing field, and each backed by a private handler. Most handlers
 * return early in the designer. They then run steps that return an error string, where empty means
 * success, and jump to a shared end label on the first failure. Any exception goes into the same
 * string. The end block appends the class and method name and shows the text in a message box.
 * Several handlers share state through AOLGUIUtils.theWinAppContent, the EventAggregator and the
 * cboGraphicName combo, and where the cache is touched the order is always clear, then init, then
 * refresh pages.
 */
#region Using directives
using BelneLia.AlbeDex.AOLControls.AOLScreens;

#endregion
namespace AlbeDex
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using Xceed.Wpf.AvalonDock;
    using Xceed.Wpf.AvalonDock.Layout;
    using Infragistics.Windows.Ribbon;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Microsoft.Practices.ObjectBuilder2;
    using Unity;
    using Microsoft.Win32;
    using Microsoft.Practices.Composite.UnityExtensions;
    using BelneLia.Visualisation.CommonShell;
    using BelneLia.Visualisation.CommonShell.Commands;
    using BelneLia.Exchange.Launcher;
    using BelneLia.HtmlHelp.HelpIntegration;
    using BelneLia.AlbeDex.Infrastructure;
    using BelneLia.AlbeDex.InfrastructureInterfaces;
    using BelneLia.Logging;
    using Microsoft.Practices.Composite.Events;
    using AOLUtils;
    using BelneLia.AlbeDex.AOLControls;
    using BelneLia.AlbeDex.AOLControls.Dialogs;
    using BelneLia.HtmlHelp.HelpInfrastructure.HtmlHelp;
    using BelneLia.Visualisation.Controls.Support.Commands;
    using BelneLia.Visualisation.CommonShell.Infrastructure;
    using BelneLia.AlbeDex.AOLControls.Pages;
    using BelneLia.AlbeDex.UI.Infrastructure;
    using BelneLia.AlbeDex.AOLControls.TagScreens;
    using BelneLia.AlbeDex.AOLControls.AOLScreens;
    using ResourceStrings = AOLLocalization.Properties.Resources;
    /// <summary>Interaction logic for MainWindow.xaml</summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the Tags screen and then switches it to its grid-view tab. The tab switch cannot
        /// happen in the same call, because the screen has just been requested. It is posted to the
        /// dispatcher at Input priority, so it runs only after the work already queued ahead of it.
        /// Exceptions thrown inside that deferred action happen after this method has returned, so
        /// the try/catch below does not see them.
        /// </summary>
        private void ExecuteTagsGridViewCommand(object arg)
        {
            // Error text for the whole handler: it stays empty on success, and any non-empty value
            // is treated as a failure and shown by the end block.
            string ansExecuteCommandRoutine_ = string.Empty;
            // In the XAML designer, command code would touch application objects that are not set
            // up, so the handler returns before doing anything.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode { NodeName = "Tags" });

                // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread, which for
                // a command invoked from the UI is the window's own dispatcher.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(()=>
                {
                    // The local copy shadows the window property and is read when the queued
                    // action runs, so it sees whichever screen is active after ShowSpecificScreen
                    // has taken effect.
                    ScreenContentControl ActiveScreen = this.ActiveScreen;
                    if (ActiveScreen != null)
                    {
                        BelneLia.AlbeDex.AOLControls.Pages.pagConfig_Tags pagConfig_TagsPage = ActiveScreen.Content as BelneLia.AlbeDex.AOLControls.Pages.pagConfig_Tags;
                        // The as cast yields null when the active screen is some other page, and
                        // the IsLoaded check skips a page that has not finished loading. In either
                        // case the tab stays as it is and nothing is reported.
                        if (pagConfig_TagsPage != null)
                            if (pagConfig_TagsPage.IsLoaded)
                                pagConfig_TagsPage.ShowSelecedTab((int)AOLScreenIndex.TagsTagsGridView);
                    }
                }));

            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with CRLF, so the box shows both the
                // reason and where it happened.
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                // Adds a "Routine=" line naming where the error came from, for example
                // "MainWindow.Void ExecuteTagsGridViewCommand(System.Object)". ReflectedType gives
                // the class name and MethodBase.ToString gives the return type and signature.
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                // Window.GetWindow(this) makes the message box owned by this window, so it stays
                // on top of it and is modal to it.
                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
            }

            return;

        }

        #region  MapVariableTagCommand
        /// <summary>
        /// Created on first read and reused afterwards, so every binding and later read get the
        /// same command instance. The other command properties below follow the same pattern.
        /// </summary>
        public ICommand MapVariableTagCommand
        {
            get
            {
                if (_mapVariableTagCommand == null)
                {
                    _mapVariableTagCommand = new DelegateCommand<object>(ExecuteMapVariableTagCommand);
                }
                return _mapVariableTagCommand;
            }
        }
        /// <summary>
        /// Only navigates to the variable-to-tag mapping screen by node name. Any failure in that
        /// navigation is reported the same way as in the other handlers.
        /// </summary>
        private void ExecuteMapVariableTagCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode { NodeName = "Variable_Tag_Mapping" });
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
            }

            return;

        }
        #endregion

        #region DeleteProjectCacheCommand
        public ICommand DeleteProjectCacheCommand
        {
            get
            {
                if (_deleteProjectCacheCommand == null)
                {
                    _deleteProjectCacheCommand = new DelegateCommand<object>(ExecuteDeleteProjectCacheCommand);
                }
                return _deleteProjectCacheCommand;
            }
        }
        /// <summary>
        /// Throws away the project cache and rebuilds it, then refreshes the pages so they show the
        /// rebuilt data. The steps must run in this order: rebuilding before clearing, or
        /// refreshing before rebuilding, would leave pages on stale data. A non-empty result from
        /// either cache call stops the sequence.
        /// </summary>
        private void ExecuteDeleteProjectCacheCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                // ClearCache reports failure by returning text rather than throwing. A non-empty
                // result skips the rebuild and refresh and jumps straight to reporting.
                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.ClearCache();
                if (ansExecuteCommandRoutine_.Length > 0)
                    goto LEnd;

                // The rebuild is called with both flags false, the same as in the
                // all-models switch below.
                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.InitCache(false, false);
                if (ansExecuteCommandRoutine_.Length > 0)
                    goto LEnd;

                // The window's own RefreshPages runs only when both cache calls returned empty
                // strings.
                RefreshPages(new AOLRefreshPagesArgs());
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            // Every early exit lands here, so the failure path (routine name appended, message
            // shown) is written once per handler.
            LEnd:
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                // Returning here keeps the success message below from appearing after an error has
                // been shown.
                return;

            }
            else
            {
                // The success message appears only when the command was given a parameter.
                // Invoking it with a null argument rebuilds the cache silently.
                if (arg != null)
                    AOLMessage.Show(Window.GetWindow(this), ResourceStrings.CacheHasBeenSuccessfullyDeleted);
            }
        }
        #endregion

        #region OffToOnForAllModelsCommand
        public ICommand OffToOnForAllModelsCommand
        {
            get
            {
                if (_offToOnForAllModelsCommand == null)
                {
                    _offToOnForAllModelsCommand = new DelegateCommand<object>(ExecuteOffToOnForAllModelsCommand);
                }
                return _offToOnForAllModelsCommand;
            }
        }
        /// <summary>
        /// Runs the off-to-on dialog for all models. First it checks that the project can be edited
        /// and commits pending changes. It then reads the list of all models and, if a model is
        /// open for copy/paste, asks to close any listed model whose path matches it. Next it shows
        /// the modal dialog. After the dialog closes it clears and rebuilds the cache, refreshes
        /// the pages and announces that models changed. Any non-empty error string or a "No" from
        /// the user ends the sequence at LEnd.
        /// </summary>
        private void ExecuteOffToOnForAllModelsCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            // Set by CommitPChangesToDB. When it comes back true the command stops quietly,
            // because the error string is still empty and the end block shows nothing.
            bool bLeaveShellTagsAlone = false;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {

                // For a project that cannot be edited, CannotEdit is called and the jump leaves
                // the error string empty, so the end block adds no second message.
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto LEnd;
                }

                // Pending changes are committed before the model list is read or the dialog opens.
                // A failure here stops everything that follows.
                ansExecuteCommandRoutine_ = AOLGUIUtils.CommitPChangesToDB(out bLeaveShellTagsAlone);
                if (ansExecuteCommandRoutine_.Length > 0)
                    goto LEnd;

                if (bLeaveShellTagsAlone)
                    goto LEnd;


                string sModelNames;
                // The enum is cast to short to match the selector's parameter type. The model
                // names come back as one string, which is split on semicolons below.
                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.GetModelSelector((short)ModelTypeEnum.All, out sModelNames);
                if (ansExecuteCommandRoutine_.Length > 0)
                    goto LEnd;
                // A null or empty list is turned into a localized error text, so the user sees why
                // nothing happened.
                if (string.IsNullOrEmpty(sModelNames))
                {
                    ansExecuteCommandRoutine_ = ResourceStrings.ThereIsCurrentlyNoModelInTheProject;
                    goto LEnd;
                }
                // The per-model path check runs only while some model path is recorded as open.
                // Otherwise the dialog opens directly.
                if (AOLGUIUtils.m_OpenModelPathName.Length > 0)
                {
                    // For example, "M1;M2" becomes ["M1", "M2"]. Each name is then used as a key
                    // into the project's model group.
                    String[] arrModels = sModelNames.Split(AOLConstants.CharArraySemicolon);
                    ModelGroup Models = AOLGUIUtils.theWinAppContent.TheProjInfo.theModelGroup;
                    Model aModel;
                    string sModelPath;
                    for (int i = 0; i < arrModels.Length; i++)
                    {
                        aModel = Models.dicModel[arrModels[i]];
                        // The full path is the model's folder joined with its file name, for
                        // example Path.Combine("dir", "A") gives "dir\A" on Windows.
                        sModelPath = System.IO.Path.Combine(aModel.ModelPath.GetStringValue(), aModel.ModelName.GetStringValue());
                        // The comparison uses the invariant culture and ignores case, so "DIR\A"
                        // matches "dir\a". The loop goes on after a match, so every matching model
                        // is checked.
                        if (sModelPath.Equals(AOLGUIUtils.m_OpenModelPathName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            MessageBoxResult result = MessageBox.Show(
                                                            String.Format(ResourceStrings.ModelIsCurrentlyOpenedByAlbeDexForVariableCopyPasteAndWillBeClosedContinue, sModelPath),
                                                            AOLConstants.MSG_TITLE, MessageBoxButton.YesNo);
                            // Declining leaves the model open and cancels the whole command.
                            // Neither the dialog nor the cache rebuild runs, and no error is
                            // shown.
                            if (result == MessageBoxResult.No)
                            {
                                goto LEnd;//User did not elect to close the Model.
                            }

                            // The model is closed first and the main window is told afterwards. A
                            // failure in either step reports its text and skips the dialog.
                            ansExecuteCommandRoutine_ = AOLGUIUtils.CloseHYSYSModel(Window.GetWindow(this));
                            if (ansExecuteCommandRoutine_.Length > 0)
                                goto LEnd;

                            ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.m_AOLMainWindow.OnHYSYSModelClosed();
                            if (ansExecuteCommandRoutine_.Length > 0)
                                goto LEnd;
                        }
                    }
                }
                // ShowDialog blocks until the dialog closes, with this window as owner. Its result
                // is not looked at, so the steps below run however the dialog was closed.
                Window frmOff2OnForAll_ = new frmOffToOnForAll();
                frmOff2OnForAll_.Owner = Window.GetWindow(this);
                frmOff2OnForAll_.ShowDialog();

                // The cache is cleared and rebuilt after the dialog so that later reads reflect
                // whatever the dialog changed. Each step stops the sequence on a non-empty result.
                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.ClearCache();
                if (ansExecuteCommandRoutine_.Length > 0)
                {
                    goto LEnd;
                }

                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.InitCache(false, false);
                if (ansExecuteCommandRoutine_.Length > 0)
                {
                    goto LEnd;
                }

                // This uses the AOLGUIUtils refresh, which returns an error string, rather than
                // the window's own RefreshPages.
                ansExecuteCommandRoutine_ = AOLGUIUtils.RefreshPages(new AOLRefreshPagesArgs());
                if (ansExecuteCommandRoutine_.Length > 0)
                {
                    goto LEnd;
                }

                // Published last, so subscribers to the models-change notification run only after
                // the cache and pages are up to date.
                AOLGUIUtils.ModelsChange(EventAggregator);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            LEnd:
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;

            }
            else
            {
                // On success with a non-null argument, the same cache-deleted text as the cache
                // command is shown.
                if (arg != null)
                    AOLMessage.Show(Window.GetWindow(this), ResourceStrings.CacheHasBeenSuccessfullyDeleted);
            }
        }
        #endregion

        #region LaunchTagBrowserCommand
        public ICommand LaunchTagBrowserCommand
        {
            get
            {
                if (_launchTagBrowserCommand == null)
                {
                    _launchTagBrowserCommand = new DelegateCommand<object>(ExecuteLaunchTagBrowserCommand);
                }
                return _launchTagBrowserCommand;
            }
        }
        private void ExecuteLaunchTagBrowserCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion

        #region SetupProjectCommand
        public ICommand SetupProjectCommand
        {
            get
            {
                if (_setupProjectCommand == null)
                {
                    _setupProjectCommand = new DelegateCommand<object>(ExecuteSetupProjectCommand);
                }
                return _setupProjectCommand;
            }
        }
        private void ExecuteSetupProjectCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion

        #region ValidateConfigurationCommand
        public ICommand ValidateConfigurationCommand
        {
            get
            {
                if (_validateConfigurationCommand == null)
                {
                    _validateConfigurationCommand = new DelegateCommand<object>(ExecuteValidateConfigurationCommand);
                }
                return _validateConfigurationCommand;
            }
        }
        private void ExecuteValidateConfigurationCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }


            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion


        #region CheckConsistencyCommand
        public ICommand CheckConsistencyCommand
        {
            get
            {
                if (_checkConsistencyCommand == null)
                {
                    _checkConsistencyCommand = new DelegateCommand<object>(ExecuteCheckConsistencyCommand);
                }
                return _checkConsistencyCommand;
            }
        }
        /// <summary>
        /// Opens the consistency check dialog modally, owned by this window. Only an exception
        /// while creating or showing it produces an error message.
        /// </summary>
        private void ExecuteCheckConsistencyCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                Window frmConsistency_ = new frmCheck();
                frmConsistency_.Owner = Window.GetWindow(this);
                frmConsistency_.ShowDialog();
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
            }
        }
        #endregion

        #region ViewChangeLogCommand
        public ICommand ViewChangeLogCommand
        {
            get
            {
                if (_viewChangeLogCommand == null)
                {
                    _viewChangeLogCommand = new DelegateCommand<object>(ExecuteViewChangeLogCommand);
                }
                return _viewChangeLogCommand;
            }
        }
        /// <summary>
        /// Fetches the change log text first and displays it only if the fetch returned an empty
        /// error string, under the localized "Change Log Report" title.
        /// </summary>
        private void ExecuteViewChangeLogCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                String sNewLog;
                ansExecuteCommandRoutine_ = AOLGUIUtils.theWinAppContent.GetChangeLog(out sNewLog);
                if (ansExecuteCommandRoutine_.Length > 0)
                {
                    goto LEnd;
                }

                AOLGUIUtils.OnViewChangeLog(Window.GetWindow(this), ResourceStrings.ChangeLogReport, sNewLog);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEnd:
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
            }
        }
        #endregion


        #region ValidateTagsAsNeededCommand
        public ICommand ValidateTagsAsNeededCommand
        {
            get
            {
                if (_validateTagsAsNeededCommand == null)
                {
                    _validateTagsAsNeededCommand = new DelegateCommand<object>(ExecuteValidateTagsAsNeededCommand);
                }
                return _validateTagsAsNeededCommand;
            }
        }
        /// <summary>
        /// Calls the same tag validation as the all-tags command, but with false as the second
        /// argument. tagCount starts at 0 and is filled through the out parameter.
        /// </summary>
        private void ExecuteValidateTagsAsNeededCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            int tagCount = 0;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                ansExecuteCommandRoutine_ = AOLGUIUtils.ValidateTags(Window.GetWindow(this), false, out tagCount);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;

            }
            // Reached only when there was no error. A count of zero tells the user there was
            // nothing to validate, because otherwise the command would end with no feedback.
            if (tagCount == 0)
                AOLMessage.Show(Window.GetWindow(this), ResourceStrings.NothingToBeValidated);
        }
        #endregion

        #region ValidateAllTagsCommand
        public ICommand ValidateAllTagsCommand
        {
            get
            {
                if (_validateAllTagsCommand == null)
                {
                    _validateAllTagsCommand = new DelegateCommand<object>(ExecuteValidateAllTagsCommand);
                }
                return _validateAllTagsCommand;
            }
        }
        /// <summary>
        /// The counterpart of the as-needed command, passing true to ValidateTags. The zero-count
        /// message and error handling are the same.
        /// </summary>
        private void ExecuteValidateAllTagsCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            int tagCount = 0;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                ansExecuteCommandRoutine_ = AOLGUIUtils.ValidateTags(Window.GetWindow(this), true, out tagCount);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;

            }
            if (tagCount == 0)
                AOLMessage.Show(Window.GetWindow(this), ResourceStrings.NothingToBeValidated);
        }
        #endregion

        #region ShowStartPageCommand

        public ICommand ShowStartPageCommand
        {
            get
            {
                if (_showStartPageCommand == null)
                {
                    _showStartPageCommand = new DelegateCommand<object>(ExecuteShowStartPageCommand);
                }
                return _showStartPageCommand;
            }
        }

        /// <summary>
        /// Unlike most handlers here, this one has no designer check. It reports errors with
        /// Application.Current.MainWindow as owner rather than Window.GetWindow(this).
        /// </summary>
        private void ExecuteShowStartPageCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;

            try
            {
                // ShowStartPage reports failure through its returned string, which feeds the
                // shared error handling below.
                ansExecuteCommandRoutine_ = AOLwnNamedPanes.ShowStartPage(this.EventAggregator);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Application.Current.MainWindow, ansExecuteCommandRoutine_);
                return;
            }
        }

        #endregion

        #region CloseAllDocumentsCommand

        public ICommand CloseAllDocumentsCommand
        {
            get
            {
                if (_closeAllDocumentsCommand == null)
                {
                    _closeAllDocumentsCommand = new DelegateCommand<object>(ExecuteCloseAllDocumentsCommand);
                }
                return _closeAllDocumentsCommand;
            }
        }

        /// <summary>
        /// Closes only screens whose IsDocumentScreen is true, so screens that are not documents
        /// stay open. This handler also has no designer check.
        /// </summary>
        private void ExecuteCloseAllDocumentsCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;

            try
            {
                //Close all document screens
                CloseScreens(s => s.IsDocumentScreen == true);
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Application.Current.MainWindow, ansExecuteCommandRoutine_);
                return;
            }
        }

        #endregion

        #region OpenRtfDocumentCommand

        /// <summary>
        /// Built as an ActionCommand over a parameterless handler, so any command parameter is not
        /// passed to the handler.
        /// </summary>
        public ICommand OpenRtfDocumentCommand
        {
            get
            {
                if (_openRtfDocumentCommand == null)
                {
                    _openRtfDocumentCommand = new ActionCommand(ExecuteOpenRtfDocumentCommand);
                }
                return _openRtfDocumentCommand;
            }
        }

        private void ExecuteOpenRtfDocumentCommand()
        {
            string ansExecuteCommandRoutine_ = string.Empty;

            try
            {
                var dlg = new OpenFileDialog();
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(System.Windows.Application.Current.MainWindow, ansExecuteCommandRoutine_);
                return;
            }
        }

        #endregion

        #region NewGraphicsCommand


        public ICommand NewGraphicsCommand
        {
            get
            {
                if (_newGraphicsCommand == null)
                {
                    _newGraphicsCommand = new DelegateCommand<object>(ExecuteNewGraphicsCommand);
                }
                return _newGraphicsCommand;
            }
        }
        /// <summary>
        /// Creates a new graphic and takes the new name back through the ref argument. Only after
        /// AddNewGraphic returns an empty string does it refresh the pages and select the new name
        /// in cboGraphicName. It then announces the graphics change and opens the Graphics screen
        /// for that name.
        /// </summary>
        private void ExecuteNewGraphicsCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                string sGraphicsName = "";
                ansExecuteCommandRoutine_ = AOLGUIUtils.AddNewGraphic(this, EventAggregator, ref sGraphicsName, this);
                // The success test compares with an empty string. Any other result skips the
                // follow-up steps and is reported by the end block.
                if (ansExecuteCommandRoutine_ == "")
                {
                    RefreshPages(new AOLRefreshPagesArgs());

                    // Selecting by the name string only works if that name is one of the combo's
                    // items. Here it is set after the page refresh.
                    this.cboGraphicName.SelectedItem = sGraphicsName;
                    AOLGUIUtils.GraphicsChange(EventAggregator);

                    AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode
                    {
                        ModelName = sGraphicsName,
                        NodeName = "Graphics"
                    });
                }
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion

        #region DeleteGraphicCommand

        public ICommand DeleteGraphicCommand
        {
            get
            {
                if (_deleteGraphicCommand == null)
                {
                    _deleteGraphicCommand = new DelegateCommand<object>(ExecuteDeleteGraphicCommand);
                }
                return _deleteGraphicCommand;
            }
        }
        /// <summary>
        /// Deletes the graphic selected in cboGraphicName. A SelectedIndex of -1 means nothing is
        /// selected, and that becomes a user-facing error instead of a call with no name.
        /// </summary>
        private void ExecuteDeleteGraphicCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                if (this.cboGraphicName.SelectedIndex == -1)
                {
                    ansExecuteCommandRoutine_ = string.Format(ResourceStrings.YouMustSelectAGraphic);
                    goto LEnd;
                }

                string sFormName = cboGraphicName.SelectedItem.ToString();
                // The DeleteGraphic result is kept, and the pages are refreshed whether or not it
                // returned an error. The end block shows any error afterwards.
                ansExecuteCommandRoutine_ = AOLGUIUtils.DeleteGraphic(Window.GetWindow(this), sFormName, EventAggregator, this);

                RefreshPages(new AOLRefreshPagesArgs());
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEnd:
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion

        #region CloneGraphicCommand

        public ICommand CloneGraphicCommand
        {
            get
            {
                if (_cloneGraphicCommand == null)
                {
                    _cloneGraphicCommand = new DelegateCommand<object>(ExecuteCloneGraphicCommand);
                }
                return _cloneGraphicCommand;
            }
        }
        /// <summary>
        /// Clones the graphic named in cboGraphicName into a new file, then asks listeners to load
        /// it. It requires a selection, as the delete command does.
        /// </summary>
        private void ExecuteCloneGraphicCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                if (this.cboGraphicName.SelectedIndex == -1)
                {
                    ansExecuteCommandRoutine_ = string.Format(ResourceStrings.YouMustSelectedAGraphicToCloneFrom);
                    goto LEnd;
                }

                string sCloneFileName;
                // The source is taken from the combo's Text, and the clone's file name comes back
                // through the out parameter. A non-empty result skips publishing the event.
                ansExecuteCommandRoutine_ = AOLGUIUtils.CloneAForm(this.cboGraphicName.Text, out sCloneFileName);

                if (ansExecuteCommandRoutine_.Length > 0)
                    goto LEnd;

                //Load the Cloned Graphic.
                EventAggregator.GetEvent<AOLUpdateUserUINodeEvent>().Publish(new AOLUpdateUserUINodeEventArgs
                {
                    Type = "AddNew", // Add New User UI Node
                    SFileName = sCloneFileName
                });
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

        LEnd:
            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion

        #region DrawingPaletteCommand


        public ICommand DrawingPaletteCommand
        {
            get
            {
                if (_drawingPaletteCommand == null)
                {
                    _drawingPaletteCommand = new DelegateCommand<object>(ExecuteDrawingPaletteCommand);
                }
                return _drawingPaletteCommand;
            }
        }
        /// <summary>
        /// Only enables the DrawingPalette control. Nothing here disables it again.
        /// </summary>
        private void ExecuteDrawingPaletteCommand(object arg)
        {
            string ansExecuteCommandRoutine_ = string.Empty;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                DrawingPalette.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ansExecuteCommandRoutine_ = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (ansExecuteCommandRoutine_.Length > 0)
            {
                ansExecuteCommandRoutine_ = ansExecuteCommandRoutine_ +
                    "\r\nRoutine=" +
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().ToString();

                AOLMessage.Show(Window.GetWindow(this), ansExecuteCommandRoutine_);
                return;
            }
        }
        #endregion


        #region OpenCommand
        
        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                    _openCommand = new DelegateCommand<object>(ExecuteOpenCommand);
                return _openCommand;
            }
        }

        #endregion
    }
}
