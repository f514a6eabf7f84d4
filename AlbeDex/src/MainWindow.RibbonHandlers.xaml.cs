/*
 * Ribbon palette buttons, application-menu events, window closing and the set-up that runs once a
 * project is loaded are handled here for the main shell window. The palette handlers share the
 * Xflag field, a string naming the current tool mode or null for none. Clicking the active tool
 * clears Xflag; clicking another sets Xflag to that tool and unchecks the rest, so the toggle
 * handlers leave at most one palette button checked. When the start page closes,
 * OnAfterProjectInitialization shows the navigation bar and ribbon tabs, closes open screens,
 * refreshes ribbon names and then calls RestoreLastStatus, which reads this machine's layout file.
 * Most methods catch their own exceptions, append the routine name to the message and show it in a
 * dialog; GetClientLayoutFilePathName throws instead, and its caller catches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.ComponentModel;
using Infragistics.Windows;
using Infragistics.Windows.OutlookBar;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Ribbon.Events;

using BelneLia.Visualisation.CommonShell;

using AOLUtils;

using AlbeDex.WindowsClientAppContent;

using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.AlbeDex.AOLControls.Screens;
using System.Windows.Threading;
using BelneLia.AlbeDex.RemotingHelper;
using BelneLia.Exchange.Launcher;

namespace AlbeDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : CommonShellWindow, IAOLMainWindow, INotifyPropertyChanged
    {
        #region MainWindow Overrides

        /// <summary>
        /// Wires the start page to the rest of the shell by giving newScreen a CloseAction; nothing
        /// is attached if either argument is null. The try block only covers assigning the
        /// delegate, because the delegate body runs later when the screen closes, outside this try.
        /// </summary>
        private void CloseStartPage(ScreenManager manager, AOLStartUsingScreen newScreen)
        {
            string sError = string.Empty;
            try
            {
                if (manager != null && newScreen != null)
                {
                    // On close, the order is: show the screen manager, remove the start-page host
                    // from managerHost, then run project initialization with isRestore at its
                    // default of true, so the last saved layout is restored.
                    newScreen.CloseAction = delegate
                    {
                        manager.Visibility = System.Windows.Visibility.Visible;
                        managerHost.Children.Remove(startUsingHost);
                        OnAfterProjectInitialization();
                        return;
                    };
                }
            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError.Length > 0)
            {
                // The routine tag is the reflected type name plus the method signature text, for
                // example "MainWindow.Void CloseStartPage(...)" with the parameter types filled
                // in. This lets the dialog show which handler failed.
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name +
                         "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }
        }
        #endregion

        #region  Ribbon Handlers

        /// <summary>
        /// Toggles the "Form" creation tool. The same toggle-or-select pattern is used by the other
        /// palette handlers below, but only this one wraps it in a try/catch.
        /// </summary>
        private void NewForm_Click(object sender, RoutedEventArgs e)
        {
            string sError = string.Empty;
            try
            {
                if (sender == null) return;
                // A second click on the tool that is already active turns it off. Only this button
                // is unchecked, and Xflag returns to null, meaning no tool is active.
                if (Xflag != null && Xflag.Equals("Form"))
                {
                    this.newFormPalette.IsChecked = false;
                    Xflag = null;
                }
                else
                {
                    // Selecting Form sets the mode and then explicitly sets every one of the
                    // eleven palette buttons. This clears whichever tool was checked before. For
                    // example, with Xflag "Tag", a click here gives Xflag "Form", unchecks
                    // newTagPalette and checks newFormPalette.
                    Xflag = "Form";
                    this.cutPalette.IsChecked = false;
                    this.pastePalette.IsChecked = false;
                    this.copyPalette.IsChecked = false;
                    this.deletePalette.IsChecked = false;

                    this.newFormPalette.IsChecked = true;
                    this.newTagPalette.IsChecked = false;
                    this.newImagePalette.IsChecked = false;
                    this.newLabelPalette.IsChecked = false;
                    this.newLinePalette.IsChecked = false;
                    this.newButtonPalette.IsChecked = false;
                    this.newGridPalette.IsChecked = false;

                }
            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;

            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name +
                         "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }
        }
        /// <summary>
        /// Tag version of the palette toggle. There is no try/catch here, so an exception thrown
        /// while setting the buttons leaves the handler instead of being shown in AOLMessage.
        /// </summary>
        private void newTag_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Tag"))
            {
                this.newTagPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                // Switching to Tag unchecks the four edit tools (cut, paste, copy, delete) as well
                // as the other creation tools, because edit and creation modes share the single
                // Xflag value.
                Xflag = "Tag";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newTagPalette.IsChecked = true;
                this.newFormPalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }

        }
        /// <summary>
        /// Image version of the palette toggle. It clears Xflag when "Image" is already active and
        /// otherwise makes Image the only checked palette button.
        /// </summary>
        private void NewImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Image"))
            {
                this.newImagePalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Image";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newImagePalette.IsChecked = true;
                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }

        }

        /// <summary>
        /// Line version of the palette toggle. It uses the same rules as the other creation tools,
        /// with "Line" as the Xflag value.
        /// </summary>
        private void NewLine_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Line"))
            {
                this.newLinePalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Line";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newLinePalette.IsChecked = true;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }

        }

        /// <summary>
        /// Label version of the palette toggle. A click while Xflag is "Label" turns the mode off;
        /// any other state, including null, selects Label.
        /// </summary>
        private void newLabel_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Label"))
            {
                this.newLabelPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Label";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = true;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }

        }

        /// <summary>
        /// Button version of the palette toggle. Its Xflag value is "Button", which is compared
        /// case-sensitively by string.Equals.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Button"))
            {
                this.newButtonPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Button";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = true;
                this.newGridPalette.IsChecked = false;

            }

        }

        /// <summary>
        /// Grid version of the palette toggle. It unchecks all other creation and edit buttons when
        /// Grid is selected.
        /// </summary>
        private void newGrid_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Grid"))
            {
                this.newGridPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Grid";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = true;

            }

        }

        /// <summary>
        /// Hides the screen manager while the application menu is open. Hidden keeps the manager's
        /// layout space, unlike Collapsed, so the screen area does not reflow when the menu closes.
        /// </summary>
        private void ApplicationMenu2010_Opened(object sender, RoutedEventArgs e)
        {
            if (ScreenManager != null)
                ScreenManager.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Reverses the Opened handler by showing the screen manager again. It then reselects the
        /// stored contextual ribbon tab, if one is set, so the user returns to the tab they had
        /// before opening the menu.
        /// </summary>
        private void ApplicationMenu2010_Closed(object sender, RoutedEventArgs e)
        {
            string sError = string.Empty;
            try
            {
                if (ScreenManager != null)
                    ScreenManager.Visibility = System.Windows.Visibility.Visible;
                if (this.m_ContextualRibbonTabItem != null)
                    this.m_ContextualRibbonTabItem.IsSelected = true;

            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name +
                         "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }
        }

        /// <summary>
        /// Recent-file list exposed to other code, settable only from inside this class. The
        /// DefaultValue attribute is metadata only and does not assign null.
        /// </summary>
        [DefaultValue(null)]
        public IRecentList m_IRecentList { get; private set; }

        private void ApplicationMenu2010_Loaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Delete version of the palette toggle. It treats delete as a mode held in Xflag, not as
        /// an immediate action.
        /// </summary>
        private void deletePalette_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Delete"))
            {
                this.deletePalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Delete";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = true;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }
        }

        /// <summary>
        /// Paste version of the palette toggle. Selecting paste makes it the only checked button
        /// among the eleven palettes.
        /// </summary>
        private void pastePalette_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Paste"))
            {
                this.pastePalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Paste";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = true;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }
        }
        /// <summary>
        /// Unlike the other palette handlers, this one does not toggle or touch any button's
        /// checked state. Xflag becomes "Save" on every click, and whichever palette button was
        /// checked stays checked.
        /// </summary>
        private void savePalette_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            Xflag = "Save";

        }
        /// <summary>
        /// Cut version of the palette toggle. It follows the same turn-off-if-active,
        /// otherwise-select-exclusively rule.
        /// </summary>
        private void cutPalette_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (Xflag != null && Xflag.Equals("Cut"))
            {
                this.cutPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Cut";
                this.cutPalette.IsChecked = true;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = false;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }

        }

        /// <summary>
        /// Copy is the only palette handler that acts straight away as well as setting the mode.
        /// </summary>
        private void copyPalette_Click(object sender, RoutedEventArgs e)
        {

            // Looks up the screen built by the configuration screen factory. The "as" cast gives
            // null when that screen's content is not a pagChild, and then Copy is skipped. This
            // step runs before the sender check, so it also runs when the click turns copy mode
            // off.
            pagChild activeScreen = FindScreen(p => p.ScreenFactoryKey == WinAppContent.AOLConfigurationScreenFactory).Content as pagChild;
            if (activeScreen != null)
                activeScreen.Copy();

            if (sender == null) return;
            // After the copy, the same toggle logic as the other palettes runs with "Copy" as the
            // Xflag value.
            if (Xflag != null && Xflag.Equals("Copy"))
            {
                this.copyPalette.IsChecked = false;
                Xflag = null;
            }
            else
            {
                Xflag = "Copy";
                this.cutPalette.IsChecked = false;
                this.pastePalette.IsChecked = false;
                this.copyPalette.IsChecked = true;
                this.deletePalette.IsChecked = false;

                this.newFormPalette.IsChecked = false;
                this.newTagPalette.IsChecked = false;
                this.newLinePalette.IsChecked = false;
                this.newImagePalette.IsChecked = false;
                this.newLabelPalette.IsChecked = false;
                this.newButtonPalette.IsChecked = false;
                this.newGridPalette.IsChecked = false;

            }
        }
        #endregion  Ribbon Handlers

        #region //Shell Event Handlers


        /// <summary>
        /// Shuts the application down when the shell window closes. The design-mode check stops
        /// ShutDownApp from running inside the XAML designer.
        /// </summary>
        private void CommonShellWindow_Closed(object sender, EventArgs e)
        {
            // ReSharper disable RedundantAssignment
            string sError = "";
            // ReSharper restore RedundantAssignment

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            try
            {
                ShutDownApp();

            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                         MethodBase.GetCurrentMethod().ToString();
                // A plain MessageBox is used here, with no owner window, unlike the AOLMessage
                // dialogs in the other handlers, which are parented to this window.
                System.Windows.MessageBox.Show(sError);
            }
        }

        #endregion  Shell Event Handlers

        #region Implementation

        /// <summary>
        /// Returns the open screens except the start page, for example [StartPage, A, B] gives [A,
        /// B]. If an exception occurs, the error is shown and the screens collected so far are
        /// returned.
        /// </summary>
        public List<ScreenContentControl> GetScreensNames()
        {
            string sError = "";

            List<ScreenContentControl> list = new List<ScreenContentControl>();
            try
            {
                if (this.SelectScreens().ToList() == null)
                {
                    return list;
                }


                // SelectScreens().ToList() is rebuilt on each loop test and each index access.
                // Every pass therefore enumerates the screens again instead of reusing one list.
                for (int i = 0; i < this.SelectScreens().ToList().Count; i++)
                {
                    // The start page is identified by its factory key string and is left out of
                    // the result.
                    if (this.SelectScreens().ToList()[i].ScreenFactoryKey == "StartPageScreenFactory")
                    {
                        continue;
                    }

                    list.Add(this.SelectScreens().ToList()[i]);
                }

            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }
            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name +
                         "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }

            return list;
        }
        #endregion Implementation



        /// <summary>
        /// Hides the navigation bar's group buttons and overflow strip by finding their template
        /// parts by name and collapsing them. Each lookup result is null-checked, so a part that is
        /// not found is skipped.
        /// </summary>
        private void DisableOutlookBarItems()
        {
            if (NavigatorBar != null)
            {
                var navigationArea = Infragistics.Windows.Utilities.GetDescendantFromName(NavigatorBar, "PART_NavigationArea") as GroupsPresenter;
                if (navigationArea != null)
                    navigationArea.Visibility = System.Windows.Visibility.Collapsed;

                var overflowArea = Infragistics.Windows.Utilities.GetDescendantFromName(NavigatorBar, "PART_OverflowArea") as GroupOverflowArea;
                if (overflowArea != null)
                    overflowArea.Visibility = System.Windows.Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Runs after a project loads, and is called from the start page's CloseAction. If
        /// initialization failed, the application shuts down. If a configuration object exists, the
        /// full project UI is set up. Otherwise local mode is used, where screens are closed and
        /// the recent item is cleared.
        /// </summary>
        public void OnAfterProjectInitialization(bool isRestore = true)
        {
            string sError = "";
            try
            {
                if (!AOLGUIUtils.theWinAppContent.InitializationFailed)
                {
                    if (AOLGUIUtils.theWinAppContent.TheConfigObj != null)
                    {
                        NavigatorBar.Visibility = System.Windows.Visibility.Visible;
                        rtiHome.Visibility = System.Windows.Visibility.Visible;
                        rtiRunTime.Visibility = System.Windows.Visibility.Visible;

                        // Open screens are closed before the title and ribbon names are refreshed,
                        // so no screen from an earlier project remains. The Home tab is then
                        // selected.
                        ForceCloseAllScreens();
                        Title = AppUtils.GetAOlClientTitle(AppContentBase.ProjectName,
                                AOLGUIUtils.theWinAppContent.AOLServerName);

                        UpdateRibbonModelsNames();
                        UpdateRibbonFormNames();

                        DisableOutlookBarItems();

                        this._xamRibbon.SelectedTab = rtiHome;

                        // isNew starts true, and RestoreLastStatus sets it to false only when the
                        // layout file is found. Error: all screens are closed. No file: screens
                        // are closed and the default screen is shown. File found: the restored
                        // layout is kept.
                        if (isRestore)
                        {

                            bool isNew = true;
                            // The restore error text is stored in this method's sError.
                            // RestoreLastStatus has already shown it, so the final block shows it
                            // a second time with this routine's name appended.
                            sError = RestoreLastStatus(ref isNew);
                            if (!string.IsNullOrEmpty(sError))
                            {
                                ForceCloseAllScreens();
                            }
                            else if (isNew)
                            {
                                ForceCloseAllScreens();
                                AOLGUIUtils.ShowDefaultScreen();
                            }
                        }


                    }
                    else//Local mode
                    {
                        ForceCloseAllScreens();
                        // In local mode the recent-item text is blanked, since there is no project
                        // configuration to list.
                        RecentMenuItem.Content = "";

                    }

                }
                else
                {
                    ShutDownApp();

                }
            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }

        }
        /// <summary>
        /// Reads this machine's saved shell layout and applies it. It returns the error text, or an
        /// empty string on success, and reports through isNew whether a layout file existed.
        /// </summary>
        private string RestoreLastStatus(ref bool isNew)
        {
            string sError = string.Empty;
            string file = "";
            string sSetting = null;
            try
            {
                // GetClientLayoutFilePathName throws on failure. That exception is caught below,
                // so the message carries both routine names.
                file = GetClientLayoutFilePathName();

                if (!string.IsNullOrEmpty(file))
                {
                    bool bFileFound;
                    // GetAppSettings returns error text and passes back the file contents and a
                    // found flag. The layout is applied only when there is no error and the file
                    // was found.
                    sError = AOLGUIUtils.theWinAppContent.TheConfigObj.GetAppSettings(file, out sSetting, out bFileFound);
                    if (sError == "" && bFileFound)
                    {
                        // isNew is cleared as soon as the file is found, even if its contents are
                        // empty. An empty layout file therefore stops the caller from showing the
                        // default screen while restoring nothing.
                        isNew = false;
                        if (!string.IsNullOrEmpty(sSetting))
                        {
                            ((IShellApplication)AOLwnApplication).RestoreShellSettings(sSetting);
                        }

                    }

                }//if (!string.IsNullOrEmpty(file))
            }

            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError.Length > 0)
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                         MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(System.Windows.Window.GetWindow(this), sError, false);
            }
            return sError;

        }
        /// <summary>
        /// Builds the per-machine layout path from the project's top directory. For example,
        /// machine "PC1" and directory "D:\Proj" give "D:\Proj\PC1_AOLClient_Layout.txt". It
        /// returns an empty string when the configuration object or the project is null, and the
        /// caller then skips the restore.
        /// </summary>
        private string GetClientLayoutFilePathName()
        {
            string sError = "";

            string file = string.Empty;
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj != null)
                {
                    if (AppContentBase.theAOLProject != null)
                    {

                        string iFileName = AppContentBase.CurrentMachineName + "_AOLClient_Layout.txt";
                        file = Path.Combine(AppContentBase.ProjectTopDir, iFileName);


                    }

                }

            }
            catch (Exception eX)
            {
                sError = eX.Message + "\r\n" + eX.StackTrace;
            }

            if (sError != "")
            {
                sError = sError + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                         MethodBase.GetCurrentMethod().ToString();
                // Unlike the other routines, this one throws instead of showing a dialog. The
                // caller, RestoreLastStatus, catches it and shows the message once.
                throw new Exception(sError);
            }
            return file;
        }
        /// <summary>
        /// Deletes the given settings file if it exists; File.Exists returns false for a null or
        /// invalid path, so nothing is deleted then. Errors, such as a locked file, are only
        /// written to the console and are not shown to the user.
        /// </summary>
        public void DeleteShellSettingsFile(string settingFile)
        {
            try
            {
                if (File.Exists(settingFile))
                {
                    File.Delete(settingFile);
                }
            }
            catch (Exception except)
            {
                Console.Write(except.Message);
            }
        }
    }
}// namespace AlbeDex
