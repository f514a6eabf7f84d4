/*
 * Lists the recent projects from AOLRecentProjects as one button each, rebuilding the list on
 * every Loaded. A button's click goes to OpenProject. If ProjectConnected is set and no project is
 * connected, OpenProject connects in place, builds the node model and runs the callback. Otherwise
 * it launches a new session. Errors from loading or opening are shown in a message box with the
 * routine name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using BelneLia.AlbeDex.Infrastructure;

namespace BelneLia.AlbeDex.AOLControls.Screens
{
    /// <summary>
    /// The recently opened projects, one button each. A click connects this program to the project when
    /// it holds none and someone takes it over (ProjectConnected); otherwise the project opens in a new session.
    /// </summary>
    public class AOLRecentScreen : UserControl
    {
        /// <summary>
        /// Emptied and refilled by FillList each time the screen is loaded.
        /// </summary>
        private readonly StackPanel m_List = new StackPanel();

        public AOLRecentScreen()
        {
            Content = new ScrollViewer { Content = m_List, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Loaded += (s, e) => FillList();
        }

        public static string FactoryKey
        {
            get { return AOLwnScreenFactoryKeys.AOLRecentScreenFactory; }
        }

        /// <summary>Run after this program has connected to a recent project; when null, recent projects open in a new session.</summary>
        public Action ProjectConnected { get; set; }

        private void FillList()
        {
            string sErr = "";
            List<AOLRecentProject> lstRecent;
            try
            {
                // Cleared first so that a repeated Loaded does not add a second set of buttons.
                m_List.Children.Clear();
                sErr = AOLRecentProjects.Load(out lstRecent);
                if (sErr.Length > 0) goto Cleanup;
                // The placeholder is shown only for an empty list; the loop then adds nothing.
                if (lstRecent.Count == 0)
                    m_List.Children.Add(new TextBlock { Text = "No recent projects.", Margin = new Thickness(4) });
                foreach (AOLRecentProject theRecent in lstRecent)
                {
                    // Each click handler captures its own project, so every button opens the
                    // project it shows.
                    AOLRecentProject theProject = theRecent;
                    var btn = new Button { Content = theProject.ToString(), HorizontalContentAlignment = HorizontalAlignment.Left, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
                    btn.Click += (s, e) => OpenProject(theProject);
                    m_List.Children.Add(btn);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErr, false);
            }
        }

        private void OpenProject(AOLRecentProject theProject)
        {
            string sErr = "";
            AOLUtils.ConnectToProjectErrorEnum iConnectError;
            bool bWarn;
            try
            {
                // Connecting in place needs both a callback and no connected project. Either one
                // missing sends the project to a new session.
                if (ProjectConnected != null && AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLGUIUtils.ConnectToProject(Window.GetWindow(this), theProject.ServerName, theProject.ProjectName, theProject.CheckOutForEdit, out iConnectError, out bWarn);
                    // With a warning and no error, the method stops here without a message: the
                    // node model is not built and ProjectConnected is not run.
                    if (sErr.Length > 0 || bWarn) goto Cleanup;
                    // The node model is built before ProjectConnected runs.
                    AOLGUIUtils.CreateNodeModel();
                    ProjectConnected();
                }
                else
                {
                    sErr = AOLGUIUtils.LaunchANewAlbeDexSesion(theProject.ServerName, theProject.ProjectName, theProject.CheckOutForEdit);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErr, false);
            }
        }
    }
}
