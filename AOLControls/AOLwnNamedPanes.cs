/*
 * Opens the shell's named panes as screens and builds the plain WPF controls shown in them. For a
 * pane, ShowPane registers a factory under the pane's key in the main window's screen factory
 * catalog, if none is there yet. It then publishes ShowScreenEvent through the given aggregator.
 * Each built control fills itself from static state on AOLGUIUtils and WinAppContent whenever it
 * loads or becomes visible, so it shows that state as of that moment rather than updating live.
 * Errors are returned as strings with the routine name appended; an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Screens;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>
    /// The named panes of the shell, shown as screens: the messages, the properties of the connected
    /// project, the tool palette (the project's models and graphics) and the start page.
    /// </summary>
    public static class AOLwnNamedPanes
    {
        #region Members
        /// <summary>
        /// These keys name both the factories ShowPane registers and the screens it asks for. If
        /// another factory already holds one of these keys, ShowPane registers nothing and the
        /// shell is asked for that factory's screen.
        /// </summary>
        public const string MessagesPaneKey = "AOLMessagesPane";
        public const string PropertiesPaneKey = "AOLPropertiesPane";
        public const string ToolPalettePaneKey = "AOLToolPalettePane";
        #endregion

        /// <summary>Shows the messages pane (the data server and engine messages so far).</summary>
        public static string ShowMessagesPane(IEventAggregator xEventAggregator)
        {
            // MethodBase.GetCurrentMethod() is taken here rather than inside ShowPane, so the
            // "Routine=" suffix of an error names the public method the caller used.
            return ShowPane(xEventAggregator, MessagesPaneKey, CreateMessagesPane, MethodBase.GetCurrentMethod());
        }

        /// <summary>Shows the properties pane (the connected project and its run-time state).</summary>
        public static string ShowPropertiesPane(IEventAggregator xEventAggregator)
        {
            return ShowPane(xEventAggregator, PropertiesPaneKey, CreatePropertiesPane, MethodBase.GetCurrentMethod());
        }

        /// <summary>Shows the tool palette (the project's models and graphics; a double click opens one).</summary>
        public static string ShowToolPalettePane(IEventAggregator xEventAggregator)
        {
            return ShowPane(xEventAggregator, ToolPalettePaneKey, CreateToolPalettePane, MethodBase.GetCurrentMethod());
        }

        /// <summary>Shows the start page.</summary>
        public static string ShowStartPage(IEventAggregator xEventAggregator)
        {
            string sErr = "";
            try
            {
                // A null xEventAggregator throws inside the try and comes back as an error string
                // instead of escaping.
                xEventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
                {
                    ScreenFactoryKey = AOLStartUsingScreen.FactoryKey,
                    ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                    CreateNewTab = true
                });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                // The routine is appended only here, because sErr stays empty when the publish
                // succeeds.
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        #region Implementation
        /// <summary>Registers the pane's factory with the main window's catalog (once) and shows the pane (an open one is brought to front).</summary>
        private static string ShowPane(IEventAggregator xEventAggregator, string sKey, Func<UIElement> fnCreate, MethodBase xMethod)
        {
            string sErr = "";
            try
            {
                CommonShellWindow xWindow = AOLGUIUtils.GetMainShellWindow();
                // A missing main window and a window without a catalog end in the same error
                // message.
                IScreenFactoryCatalog xCatalog = xWindow != null ? xWindow.ScreenManager.ScreenFactoryCatalog : null;
                if (xCatalog == null)
                {
                    sErr = "The shell has no screen factory catalog.";
                    goto Done;
                }
                // Once a factory is registered for the key, later calls only publish. The lambda
                // ignores its arguments and calls fnCreate on every creation, so each new screen
                // gets a new control.
                if (xCatalog.FindScreenFactory(sKey) == null)
                    xCatalog.RegisterScreenFactory(new DelegateScreenFactory(sKey, (c, subject, state) => fnCreate()));
                xEventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
                {
                    ScreenFactoryKey = sKey,
                    ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                    CreateNewTab = true
                });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Reached both by goto and after the try/catch; the suffix names xMethod, the public
        // caller.
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
            return sErr;
        }

        private static UIElement CreateMessagesPane()
        {
            TextBox box = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, TextWrapping = TextWrapping.Wrap };
            // fill rebuilds the whole text from a ToArray snapshot of the persisted queue, so
            // later messages appear only when the pane loads again or becomes visible. A null
            // entry becomes an empty line.
            Action fill = () =>
            {
                List<string> lst = new List<string>();
                foreach (object x in AOLGUIUtils.m_PersistedMessageQueue.ToArray()) lst.Add(x == null ? "" : x.ToString());
                box.Text = string.Join("\r\n", lst);
                box.ScrollToEnd();
            };
            box.Loaded += (s, e) => fill();
            // IsVisibleChanged also fires when the control is hidden; the check refills only when
            // it becomes visible.
            box.IsVisibleChanged += (s, e) => { if (box.IsVisible) fill(); };
            return box;
        }

        private static UIElement CreatePropertiesPane()
        {
            ListView list = new ListView();
            GridView view = new GridView();
            view.Columns.Add(new GridViewColumn { Header = "Property", DisplayMemberBinding = new System.Windows.Data.Binding("Key"), Width = 200 });
            view.Columns.Add(new GridViewColumn { Header = "Value", DisplayMemberBinding = new System.Windows.Data.Binding("Value"), Width = 400 });
            list.View = view;
            Action fill = () =>
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                // A null content or a missing configuration object leaves the project rows blank.
                // The data server, engine and open-model rows still show their static values.
                // ProjectCanBeEdited is read only when connected.
                bool bConnected = x != null && x.TheConfigObj != null;
                list.ItemsSource = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Server", bConnected ? AppContentBase.m_CurrentServer : ""),
                    new KeyValuePair<string, string>("Project", bConnected ? AppContentBase.ProjectName : ""),
                    new KeyValuePair<string, string>("Project folder", bConnected ? AppContentBase.ProjectTopDir : ""),
                    new KeyValuePair<string, string>("Checked out for edit", bConnected ? x.ProjectCanBeEdited.ToString() : ""),
                    new KeyValuePair<string, string>("Data server loaded / running", WinAppContent.m_SSDLoaded + " / " + WinAppContent.m_SSDRunning),
                    new KeyValuePair<string, string>("Engine loaded / running", WinAppContent.m_EngLoaded + " / " + WinAppContent.m_EngRunning),
                    new KeyValuePair<string, string>("Model open in its simulator", AOLGUIUtils.m_OpenModelPathName)
                };
            };
            list.Loaded += (s, e) => fill();
            list.IsVisibleChanged += (s, e) => { if (list.IsVisible) fill(); };
            return list;
        }

        private static UIElement CreateToolPalettePane()
        {
            TreeView tree = new TreeView();
            Action fill = () =>
            {
                tree.Items.Clear();
                // Clearing first means a disconnected project shows an empty tree rather than the
                // previous project's lists.
                if (AOLGUIUtils.theWinAppContent == null || AOLGUIUtils.theWinAppContent.TheConfigObj == null) return;
                List<string> lstModel, lstForm;
                string sErr = AOLGUIUtils.theWinAppContent.GetModelNameList(out lstModel);
                // If reading the model names fails, lstForm is set to an empty list only so it is
                // assigned; the error is then shown and neither node is added.
                if (sErr.Length == 0) sErr = AOLGUIUtils.theWinAppContent.GetFormList(out lstForm);
                else lstForm = new List<string>();
                if (sErr.Length > 0)
                {
                    // If the tree is not inside a window, Window.GetWindow gives null and
                    // AOLMessage shows an unowned box.
                    AOLMessage.Show(Window.GetWindow(tree), sErr);
                    return;
                }
                // The second argument becomes the NodeName passed to ShowSpecificScreen when an
                // item of that node is double-clicked.
                tree.Items.Add(CreatePaletteNode("Models", "Models", lstModel));
                tree.Items.Add(CreatePaletteNode("Graphics", "Graphics", lstForm));
            };
            tree.Loaded += (s, e) => fill();
            tree.IsVisibleChanged += (s, e) => { if (tree.IsVisible) fill(); };
            return tree;
        }

        private static TreeViewItem CreatePaletteNode(string sHeader, string sNodeName, List<string> lstName)
        {
            TreeViewItem node = new TreeViewItem { Header = sHeader, IsExpanded = true };
            foreach (string sName in lstName)
            {
                TreeViewItem item = new TreeViewItem { Header = sName };
                // Each handler captures the sName of its own iteration, so the double-clicked item
                // opens its own model or graphic under the node's name, e.g. NodeName "Graphics"
                // with that graphic's name as ModelName.
                item.MouseDoubleClick += (s, e) =>
                {
                    e.Handled = true;
                    AOLGUIUtils.ShowSpecificScreen(new AOLShowSpecNode { NodeName = sNodeName, ModelName = sName });
                };
                node.Items.Add(item);
            }
            return node;
        }
        #endregion
    }
}
