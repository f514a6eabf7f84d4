/*
 * Keeps the main window in step with model, graphic and configuration changes that arrive as
 * event-aggregator payloads: it switches ribbon buttons, rebuilds the ribbon combo lists, and
 * renames or closes screen tabs whose headers are built from object names. RefreshPages walks
 * every open screen after a data change and decides, per page type and source page, whether to
 * refresh it. The string field Xflag holds the active design palette tool and is shared by the
 * reset-cursor, cursor and palette query handlers. Help is bound at class level to every Window
 * and opens a local HTML help file through the helper held in _htmlHelpHelper, which is disposed
 * when the window closes. Most handlers follow one error pattern: helper results and caught
 * exceptions are gathered into a string, the routine name is appended, and the text is shown
 * through AOLMessage or returned to the caller.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.IO;

using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;

using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Ribbon.Events;

using BelneLia.Visualisation.CommonShell;

using AOLUtils;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.Infrastructure.Exceptions;
using BelneLia.AlbeDex.UI.Infrastructure;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Interfaces;

using HtmlHelpDisplay;

namespace AlbeDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {

        #region Functions

        #region Event Handilners

        /// <summary>
        /// Acts only when the ribbon model combo has a non-empty selection, the open model's path
        /// splits without error, and the selected model's type is 1, 2 or 9. The event's Type
        /// string then picks one of two branches, and any other Type does nothing. Each helper
        /// returns an empty string on success, so every later step is gated on errorMsg still being
        /// empty.
        /// </summary>
        private void UpdateUIForEOModels(AOLUpdateModelNodeEventArgs obj)
        {
            string errorMsg = string.Empty;
            string changedModelName = string.Empty;
            string sOpenedModelName = string.Empty;
            string sOpenedModelPath = string.Empty;
            string sType = string.Empty;

            try
            {
                if (this.cboModelName.SelectedItem != null)
                {
                    changedModelName = this.cboModelName.SelectedItem.ToString();
                    if (changedModelName != string.Empty)
                    {
                        // Splits the currently open model's full path into a folder part and a
                        // name part. A non-empty return is an error, which skips every step below
                        // and is reported at the end.
                        errorMsg = FileFolderUtils.DividePath(AOLGUIUtils.m_OpenModelPathName, out sOpenedModelPath, out sOpenedModelName);
                        if (errorMsg == string.Empty)
                        {
                            short modelType = TypeUtils.GetModelType(changedModelName);
                            if (modelType == 1 || modelType == 2 || modelType == 9)
                            {
                                // "AddEOSubNode" resolves the selected model's ID and then its run
                                // type. Only the HYSYSCopy run type changes the ribbon; any other
                                // run type leaves it as it is.
                                if (obj.Type == "AddEOSubNode")
                                {
                                    APlusRunType runType;
                                    ModelTypeEnum modelTypeEnum;
                                    int modelID;

                                    errorMsg = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(changedModelName, out modelID);
                                    if (errorMsg == string.Empty)
                                    {
                                        string sEOCommand;
                                        errorMsg = AOLGUIUtils.theWinAppContent.GetModelInfoByMID(modelID, changedModelName, out modelTypeEnum, out runType, out sEOCommand);
                                        if (errorMsg == string.Empty)
                                        {
                                            if (runType == APlusRunType.HYSYSCopy)
                                            {
                                                // When the path part of the open model equals the
                                                // selected model name, the user is warned first and
                                                // the model is then closed. OnHYSYSModelClosed runs
                                                // only if the close returned no error text.
                                                if (sOpenedModelPath.Equals(changedModelName, StringComparison.InvariantCulture))
                                                {
                                                    //close it
                                                    MessageBox.Show(
                                                        string.Format(AOLLocalization.Properties.Resources.ModelIsCurrentlyOpenedByAlbeDexForVariableCopyPasteAndWillBeClosed, AOLGUIUtils.m_OpenModelPathName), 
                                                        AOLConstants.MSG_TITLE, MessageBoxButton.OK);
                                                    errorMsg = AOLGUIUtils.CloseHYSYSModel(GetWindow(this));
                                                    if (errorMsg.Length == 0)
                                                    {
                                                        errorMsg = OnHYSYSModelClosed();
                                                    }
                                                }
                                                // This is reached both when nothing had to be closed
                                                // and after a successful close. If the close fails,
                                                // the Open, Close and AI import buttons keep their
                                                // state and the error is shown below.
                                                if (errorMsg.Length == 0)
                                                {
                                                    //never enable open command for HYSYSCopy model
                                                    this.igRibbon_btnOpenModel.Visibility = Visibility.Collapsed;
                                                    this.igRibbon_btnCloseModel.Visibility = Visibility.Collapsed;
                                                    this.igRibbon_btnAIModelImport.Visibility = Visibility.Collapsed;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (obj.Type == "DeleteSubEOModel")
                                {
                                    // "DeleteSubEOModel" offers Open again and hides Close and AI
                                    // import, but only when the selected model is not the one
                                    // matched as open.
                                    if (!sOpenedModelPath.Equals(changedModelName, StringComparison.InvariantCulture))
                                    {
                                        this.igRibbon_btnCloseModel.Visibility = Visibility.Collapsed;
                                        this.igRibbon_btnOpenModel.Visibility = Visibility.Visible;
                                        this.igRibbon_btnAIModelImport.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message and stack trace are both kept so the dialog below can show where the
                // failure happened.
                errorMsg = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                // Appends "Routine=", the reflected type name, a dot and the method's signature
                // text, so every dialog names the handler it came from.
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }
        }
        /// <summary>
        /// Dispatches on ObjectType. "ChangeModels" rebuilds only the model list, "ChangeGraphics"
        /// rebuilds only the form list, and "Changes" rebuilds both. Any other value is ignored.
        /// </summary>
        private void OnObjectChangeEvent(ObjectChangeEventArgs obj)
        {
            if (obj.ObjectType == "ChangeModels")
            {
                UpdateRibbonModelsNames();
            }
            else if (obj.ObjectType == "ChangeGraphics")
            {
                UpdateRibbonFormNames();
                // The named graphic is selected after the list is rebuilt, so the new name is
                // already among the items. A null name leaves the selection to whatever the
                // rebuild set.
                if (obj.Name != null)
                {
                    cboGraphicName.SelectedItem = obj.Name;
                }
            }
            else if (obj.ObjectType == "Changes")
            {
                UpdateRibbonFormNames();
                UpdateRibbonModelsNames();
            }
        }

        /// <summary>
        /// Closes the screen tabs that belong to a deleted object. Tab headers are the object's
        /// name without its last extension, a space and a localized suffix, or " [Design]" / "
        /// [RunTime]" for graphics.
        /// </summary>
        private void OnObjectDeleteEvent(ObjectDeleteEventArgs obj)
        {
            string errorMsg = string.Empty;
            string objName = obj.Name.ToString();

            try
            {
                // Cuts at the last dot. For example, "Plant.a.b" becomes "Plant.a", and a name
                // with no dot is kept whole.
                if (objName.IndexOf(".") > -1)
                {
                    objName = objName.Remove(objName.LastIndexOf("."));
                }

                // The loop runs over a list copy, so closing screens inside it does not enumerate
                // the live screen collection.
                foreach (var scr in this.SelectScreens().ToList())
                {
                    // A deleted model closes up to three tabs: Overview, Specifications and EO
                    // options.
                    if (obj.ObjectType == "DeleteModel")
                    {
                        if (scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.Overview, StringComparison.CurrentCultureIgnoreCase) ||
                            scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.Specifications, StringComparison.CurrentCulture) ||
                            scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.EOOptions, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Each matching screen is flagged IsClosed before it is handed to
                            // CloseScreen.
                            scr.IsClosed = true;
                            this.CloseScreen(scr);
                        }
                    }
                    else if (obj.ObjectType == "DeleteEOModel")
                    {
                        // A deleted EO model closes only its EO options tab; its Overview and
                        // Specifications tabs stay open.
                        if (scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.EOOptions, StringComparison.CurrentCultureIgnoreCase))
                        {
                            scr.IsClosed = true;
                            this.CloseScreen(scr);
                        }
                    }
                    else if (obj.ObjectType == "DeleteGraphic")
                    {
                        // Graphic tabs are matched with plain equality, so a different letter case
                        // does not match.
                        if (scr.Header == objName + " [Design]" || scr.Header == objName + " [RunTime]")
                        {
                            scr.IsClosed = true;
                            this.CloseScreen(scr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorMsg = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }
        }

        /// <summary>
        /// Only "ConfigurationNode" renames are handled. Headers that start with the old name take
        /// the new name and keep their suffix.
        /// </summary>
        private void OnObjectRenameEvent(ObjectRenameEventArgs obj)
        {
            string errorMsg = string.Empty;
            string objName, newObjName;

            try
            {
                if (obj.ObjectType == "ConfigurationNode")
                {
                    objName = obj.OldName.ToString();
                    newObjName = obj.NewName.ToString();
                    // Both names lose their last extension so that they match the header form. For
                    // example, "Old.cfg" to "New.cfg" turns "Old Overview" into "New Overview".
                    if (objName.LastIndexOf(".") > -1)
                    {
                        objName = objName.Remove(objName.LastIndexOf("."));
                    }
                    if (newObjName.LastIndexOf(".") > -1)
                    {
                        newObjName = newObjName.Remove(newObjName.LastIndexOf("."));
                    }

                    // Every header is tested against all four patterns. Only the " [Design]"
                    // graphic tab is renamed here, so a " [RunTime]" tab keeps its old header.
                    foreach (var scr in this.SelectScreens().ToList())
                    {
                        if (scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.Overview))
                        {
                            scr.Header = newObjName + " " + AOLLocalization.Properties.Resources.Overview;
                        }
                        if (scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.Specifications, StringComparison.CurrentCultureIgnoreCase))
                        {
                            scr.Header = newObjName + " " + AOLLocalization.Properties.Resources.Specifications;
                        }
                        if (scr.Header.Equals(objName + " " + AOLLocalization.Properties.Resources.EOOptions, StringComparison.CurrentCultureIgnoreCase))
                        {
                            scr.Header = newObjName + " " + AOLLocalization.Properties.Resources.EOOptions;
                        }
                        if (scr.Header == objName + " [Design]")
                        {
                            scr.Header = newObjName + " [Design]";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorMsg = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the open pages after a data change and returns the error text, which is "" on
        /// success and on every early exit. Errors are also shown in a dialog before they are
        /// returned.
        /// </summary>
        public string RefreshPages(AOLRefreshPagesArgs args)
        {
            string errorMsg = "";

            try
            {
                // Nothing refreshes while a unit type change is in progress or while the shared
                // page-refresh flag is off.
                if (WindowsClientAppContent.WinAppContent.m_UnitTypeChangeInProgress
                 || !WindowsClientAppContent.WinAppContent.m_RefrshPages)
                {
                    return errorMsg;
                }

                if (args == null)
                {
                    return errorMsg;
                }

                if (this.SelectScreens().ToList() == null)
                {
                    return errorMsg;
                }

                // When both the old and the new values are non-empty, a MODELNAME or FORMNAME
                // change on tab 0 is republished as a "Rename" node event before any page
                // refreshes. This lets the model and form trees follow the new name.
                if (args.OldParemeter != null && args.OldParemeter.ToString() != ""
                    && args.NewParameter != null && args.NewParameter.ToString() != "")
                {
                    
                    // Here the table name is compared as passed, while the field name is
                    // uppercased first. In the FORMS check below, both are uppercased.
                    if (args.iTabIndex == 0 && args.sTableNameU == "MODELS".ToUpper() && args.sFieldNameU.ToUpper() == "MODELNAME")
                    {
                        AOLUpdateModelNodeEvent thisEvent = this.EventAggregator.GetEvent<AOLUpdateModelNodeEvent>();
                        AOLUpdateModelNodeEventArgs param = new AOLUpdateModelNodeEventArgs()
                        {
                            Type = "Rename",
                            SFileName = args.OldParemeter.ToString(),
                            SNewFileName = args.NewParameter.ToString()
                        };
                        thisEvent.Publish(param);
                    }
                    if (args.iTabIndex == 0 && args.sTableNameU.ToUpper() == "FORMS" && args.sFieldNameU.ToUpper() == "FORMNAME")
                    {
                        AOLUpdateUserUINodeEvent thisEvent1 = this.EventAggregator.GetEvent<AOLUpdateUserUINodeEvent>();
                        AOLUpdateUserUINodeEventArgs param1 = new AOLUpdateUserUINodeEventArgs()
                        {
                            Type = "Rename",
                            SFileName = args.OldParemeter.ToString(),
                            SNewFileName = (args.NewParameter == null) ? "" : args.NewParameter.ToString(),
                        };
                        thisEvent1.Publish(param1);
                    }

                }

                // Each open screen is visited once, and the checks below decide whether its page
                // refreshes, refreshes partly or is skipped.
                foreach (ScreenContentControl scr in this.SelectScreens().ToList())
                {
                    IAOLPage page = scr.Content as IAOLPage;
                    // Content that is not an IAOLPage is refreshed only when it is an AOLTabPage,
                    // through UpdateForm(true). The source tab page is skipped on a
                    // full-refresh-only update when RefreshSelf is false. Any other content is
                    // skipped.
                    if (page == null)
                    {
                        //special case, not derived from IAOLPage, TabbedView.xaml.cs for Data Logging Templates...
                        AOLTabPage aolTabPage = scr.Content as AOLTabPage;
                        if (aolTabPage != null)
                        {
                            if ((args != null && args.UpdateType == UpdateTypeEnum.Refresh_FULLREFRESH_ONLY
                                && aolTabPage != null && !args.RefreshSelf && aolTabPage.ID == args.SourceId))
                            {
                                continue;
                            }
                            else
                            {
                                aolTabPage.UpdateForm(true);
                            }
                        }
                        continue;
                    }

                    // The page that raised the change is not fully refreshed on a
                    // full-refresh-only update without RefreshSelf. It refreshes only for MODELS
                    // changes, and a RUNMODELINRTOMODE change also updates the VARIABLES detail
                    // forms first.
                    if ((args != null && args.UpdateType == UpdateTypeEnum.Refresh_FULLREFRESH_ONLY
                        && page != null && !args.RefreshSelf && page.AOLPage == args.SourceId))
                    {
                        if(args.sTableNameU == "MODELS" && args.sFieldNameU == "RUNMODELINRTOMODE")
                        {
                            AOLGUIUtils.UpdateDetailsFroms("VARIABLES");
                        }

                        if (args.sTableNameU == "MODELS")
                        {
                            page.RefreshPage();
                        }
                        continue;
                    }

                    // refresh screen fuctions
                    if ((args != null && ((!string.IsNullOrEmpty(args.PageType)))))
                    {
                        ConfigurationScreenSubject screenSubject = scr.ScreenSubject as ConfigurationScreenSubject;
                        if (screenSubject == null || screenSubject.ShowFormArgs == null
                            || screenSubject.ShowFormArgs.ScreenType != args.PageType)
                        {
                            continue;
                        } 

                        page.RefreshPage();
                    }
                    else
                    {
                        page.RefreshPage();
                    }
                }

            }
            catch (Exception e)
            {
                errorMsg = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }

            return errorMsg;
        }

        /// <summary>
        /// Answers a reset-cursor request. If none of the eleven palette toggles is checked, it
        /// only clears Xflag and reports false. Otherwise it unchecks all of them, clears Xflag and
        /// reports true, which tells the sender that a palette tool was active.
        /// </summary>
        private void OnResetXflag(ResetCursorEventArgs e)
        {
            string errorMsg = string.Empty;

            try
            {
                if (this.cutPalette.IsChecked == false && this.pastePalette.IsChecked == false && this.copyPalette.IsChecked == false && this.deletePalette.IsChecked == false &&
                    this.newFormPalette.IsChecked == false && this.newTagPalette.IsChecked == false && this.newImagePalette.IsChecked == false && this.newLabelPalette.IsChecked == false &&
                    this.newLinePalette.IsChecked == false && this.newButtonPalette.IsChecked == false && this.newGridPalette.IsChecked == false)
                {
                    Xflag = "";
                    e.Result = false;
                }
                else
                {
                    this.cutPalette.IsChecked = false;
                    this.pastePalette.IsChecked = false;
                    this.copyPalette.IsChecked = false;
                    this.deletePalette.IsChecked = false;
                    this.newFormPalette.IsChecked = false;
                    this.newTagPalette.IsChecked = false;
                    this.newImagePalette.IsChecked = false;
                    this.newLabelPalette.IsChecked = false;
                    this.newLinePalette.IsChecked = false;
                    this.newButtonPalette.IsChecked = false;
                    this.newGridPalette.IsChecked = false;
                    Xflag = "";
                    e.Result = true;
                }
            }
            catch (Exception e1)
            {
                errorMsg = e1.Message + "\r\n" + e1.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }
        }

        /// <summary>
        /// Shows a cross cursor while Xflag names a palette tool and an arrow otherwise.
        /// </summary>
        private void OnQueryCusor(RetrieveCursorEventArgs e)
        {
            if ((!string.IsNullOrEmpty(Xflag)) && Xflag != null)
            {
                e.Cursor = Cursors.Cross;
            }
            else
            {
                e.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Maps the Xflag text to the matching PaletteFlag name. For example, "Tag" gives
        /// PaletteFlag.Tag.ToString(). An unknown text sets Flag to null, and an empty Xflag leaves
        /// Flag untouched.
        /// </summary>
        private void OnQueryPalette(QueryPaletteEventArgs e)
        {
            string errorMsg = string.Empty;

            try
            {
                if ((!string.IsNullOrEmpty(Xflag)) && Xflag != null)
                {
                    switch (Xflag)
                    {
                        case "Form":
                            e.Flag = PaletteFlag.Form.ToString();
                            break;
                        case "Tag":
                            e.Flag = PaletteFlag.Tag.ToString();
                            break;
                        case "Image":
                            e.Flag = PaletteFlag.Image.ToString();
                            break;
                        case "Line":
                            e.Flag = PaletteFlag.Line.ToString();
                            break;
                        case "Label":
                            e.Flag = PaletteFlag.Label.ToString();
                            break;
                        case "Button":
                            e.Flag = PaletteFlag.Button.ToString();
                            break;
                        case "Grid":
                            e.Flag = PaletteFlag.Grid.ToString();
                            break;
                        case "Save":
                            e.Flag = PaletteFlag.Save.ToString();
                            break;
                        case "Cut":
                            e.Flag = PaletteFlag.Cut.ToString();
                            break;
                        case "Copy":
                            e.Flag = PaletteFlag.Copy.ToString();
                            break;
                        case "Paste":
                            e.Flag = PaletteFlag.Paste.ToString();
                            break;
                        case "Delete":
                            e.Flag = PaletteFlag.Delete.ToString();
                            break;
                        default:
                            e.Flag = null;
                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                errorMsg = e1.Message + "\r\n" + e1.StackTrace;
            }

            if (errorMsg.Length > 0)
            {
                errorMsg = errorMsg + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMsg, false);
            }
            return;
        }
        #endregion

        #region HelpCommand

        /// <summary>
        /// A static constructor runs once per type, so this binding is registered a single time. It
        /// then applies to every Window, not only to this one.
        /// </summary>
        static MainWindow()
        {
            // Register a CommandBinding for the Ctrl-F1 help command on Window.
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                new CommandBinding(
                    ApplicationCommands.Help,
                    OnHelpExecuted,
                    OnHelpCanExecute));
        }

        // Definition of the Executed event handler for the CommandBinding on Window.
        private static void OnHelpExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Finds a help context ID for the focused element. It tries an IAOLPage first, then an
            // IAOLHelpForm, directly or through the AOLGUIUtils lookups, and keeps 0 when neither
            // is found.
            string error = "";
            IAOLPage helpForm;
            IAOLHelpForm helpProviderForm;
            int iHelpContextID = 0;

            try
            {
                // If the focused element is not a UIElement, the cast gives null, and that null
                // goes to the lookups.
                FrameworkElement element = (FrameworkElement)(Keyboard.FocusedElement as UIElement);
 
                if (element is IAOLPage)
                {
                    helpForm = element as IAOLPage;
                }
                else
                {
                    error = AOLGUIUtils.GetIAOLPage(element, out helpForm);
                }
                // Lookup errors are dropped on purpose. A failed search only means that no
                // provider was found, and the context ID stays 0.
                if (error.Length > 0)
                {
                    error = "";
                }

                if (helpForm != null)
                {
                    iHelpContextID = helpForm.GetHelpContextID();
                }
                else
                {
                    if (element is IAOLHelpForm)
                    {
                        helpProviderForm = element as IAOLHelpForm;
                    }
                    else
                    {
                        error = AOLGUIUtils.GetIAOLHelpForm(element, out helpProviderForm);
                    }
                    if (error.Length > 0)
                    {
                        error = "";
                    }
                    if (helpProviderForm != null)
                    {
                        iHelpContextID = helpProviderForm.GetHelpContextID();
                    }
                }
                // Any help window opened earlier is closed before the new link is shown.
                _htmlHelpHelper.CloseOpenedHelpWindow();

                // The link points at the local help file with the context id as an anchor. For
                // example, id 42 gives ".../HtmlHelp/albedex.htm#cshid=42".
                _htmlHelpHelper.HtmlHelpDisplayF1Link ("file:///" + Path.Combine(AppContentBase.AOLSysWorkDirUnderProgramData, "HtmlHelp", "albedex.htm#cshid=" + iHelpContextID));
            }

            catch (Exception e)
            {
                error = e.Message + "\r\n" + e.StackTrace;
            }

            if (error.Length > 0)
            {
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // The handler is static and has no window instance, so the application's main
                // window owns the error dialog.
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, error, false);
            }
        }

        // Definition of the QueryEnabled event handler for the CommandBinding on Window.
        private static void OnHelpCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // The command is always enabled, and routing stops here, so this Window-level binding
            // answers every Help query that reaches it.
            args.CanExecute = true;
            args.ContinueRouting = false;
        }

        /// <summary>
        /// Opens the same help file and anchor as F1 for a given context ID. Errors are returned
        /// instead of shown, and nothing happens once the helper is null.
        /// </summary>
        public string DisplayHelp(int iHelpContextID)
        {
            string error = "";
            try
            {
                if (_htmlHelpHelper != null)
                {
                    _htmlHelpHelper.HtmlHelpDisplayF1Link("file:///" + Path.Combine(AppContentBase.AOLSysWorkDirUnderProgramData, "HtmlHelp", "albedex.htm#cshid=" + iHelpContextID));
                }
            }
            catch (Exception ex)
            {
                error = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (error != "")
            {
                error = error + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return error;
        }
        /// <summary>
        /// Disposes the help helper and clears the reference, so a second call does nothing.
        /// </summary>
        private void htmlHelpHelper_Closing()
        {
            if (_htmlHelpHelper != null)
            {
                _htmlHelpHelper.HtmlHelpDispose();
                _htmlHelpHelper = null;
            }
        }
        #endregion
        protected override void CustomizeRibbonPostTabContent(StackPanel panel)
        {
            base.CustomizeRibbonPostTabContent(panel);
        }

        /// <summary>
        /// Puts the shell into the no-document state. It hides the close-document button, the
        /// navigator and the Home, Graphics and RunTime tabs, selects the Resources tab, and sets
        /// the title to the localized no-document text, " - " and the product name. It then
        /// force-closes every screen.
        /// </summary>
        private void ExecuteCloseDocumentCommand()
        {
            string errorMessage = string.Empty;
            try
            {
                base.CloseDocumentButtonVisibility = Visibility.Collapsed;
                _xamRibbon.SelectedTab = Resources;
                this.NavigatorBar.Visibility = Visibility.Collapsed;
                this.rtiHome.Visibility = Visibility.Collapsed;
                this.rtiGraphics.Visibility = Visibility.Collapsed;
                this.rtiRunTime.Visibility = Visibility.Collapsed;

                this.Title = AOLLocalization.Properties.Resources.NoDocument + " - " + AppUtils.ProductFullNamePrettyEditionWithA1;
                this.ForceCloseAllScreens();

            }
            catch (Exception e)
            {
                errorMessage = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMessage.Length > 0)
            {
                errorMessage = errorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, errorMessage, false);
            }
        }

        /// <summary>
        /// Shows the start page through its command, except inside the designer, where nothing
        /// runs.
        /// </summary>
        public void OnInitialScreenDisplay()
        {
            string errorMessage =  "";
           
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {
                this.ShowStartPageCommand.Execute(null);
            }

            catch (Exception e)
            {
                errorMessage = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMessage.Length > 0)
            {
                errorMessage = errorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(GetWindow(this), errorMessage, false);
            }
        }

        /// <summary>
        /// Null whenever the shell's Application is not an AOLwnApplication.
        /// </summary>
        public AOLwnApplication AOLwnApplication
        {
            get
            {
                return this.Application as AOLwnApplication;
            }
        }

        #region Window event handlers
        /// <summary>
        /// Main-window exit handling runs first, then the base close. Placement is saved as
        /// invariant-culture strings so that it reads back the same under any locale; for example,
        /// a width of 1024.5 is stored as "1024.5", not "1024,5". The help helper is disposed last,
        /// and any exception there is swallowed so that closing completes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            AOLGUIUtils.OnMainWindowExit(this);

            base.OnClosed(e);

            Properties.Settings.Default.LastWindowTop = this.Top.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Properties.Settings.Default.LastWindowLeft = this.Left.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Properties.Settings.Default.LastWindowWidth = this.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Properties.Settings.Default.LastWindowHeight = this.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Properties.Settings.Default.LastWindowState = this.WindowState.ToString();
            Properties.Settings.Default.RibbonQATCusomization = this.AOLwnApplication.RibbonQATCustomization;
            Properties.Settings.Default.Save();

            try
            {
                htmlHelpHelper_Closing();
            }
            catch (Exception)
            {
               
            }
        }
        #endregion

        #region New Commands
        #region Messages Show Command
        /// <summary>
        /// The command is created on the first get, and the same instance is returned on every
        /// later get.
        /// </summary>
        public ICommand ShowMessagesCommand
        {
            get
            {
                if (_showMessagesCommand == null)
                    _showMessagesCommand = new DelegateCommand<object>(ExecuteShowMessagesCommand);

                return _showMessagesCommand;
            }
        }

        /// <summary>
        /// Opens the messages pane. Error text returned by the pane helper and caught exceptions
        /// are both shown over the main window.
        /// </summary>
        private void ExecuteShowMessagesCommand(object arg)
        {
            string errorMessage = string.Empty;

            try
            {
                errorMessage = AOLwnNamedPanes.ShowMessagesPane(this.EventAggregator);
            }

            catch (Exception e)
            {
                errorMessage = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMessage.Length > 0)
            {
                errorMessage = errorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, errorMessage, false);
            }
        }
        #endregion

        #region Properties Show Command
        public ICommand ShowPropertiesCommand
        {
            get
            {
                if (_showPropertiesCommand == null)
                    _showPropertiesCommand = new DelegateCommand<object>(ExecuteShowPropertiesCommand);

                return _showPropertiesCommand;
            }
        }

        /// <summary>
        /// Opens the properties pane, with the same error handling as the messages pane command.
        /// </summary>
        private void ExecuteShowPropertiesCommand(object arg)
        {
            string errorMessage = string.Empty;

            try
            {
                errorMessage = AOLwnNamedPanes.ShowPropertiesPane(this.EventAggregator);
            }

            catch (Exception e)
            {
                errorMessage = e.Message + "\r\n" + e.StackTrace;
            }

            if (errorMessage.Length > 0)
            {
                errorMessage = errorMessage + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Application.Current.MainWindow, errorMessage, false);
            }
        }
        #endregion

        #endregion

    }
}
