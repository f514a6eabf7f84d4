using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AOLUtils;
using BelneLia.AlbeDex.Infrastructure;

namespace BelneLia.AlbeDex.AOLControls.Screens
{
    /// <summary>
    /// The start page, shown while no project is open: open or create a project (the main window's
    /// OpenCommand and NewCommand, reached through the inherited DataContext) or open a recent one,
    /// after which CloseAction (when set) hands the window back to its screens.
    /// </summary>
    public class AOLStartUsingScreen : UserControl
    {
        private readonly AOLRecentScreen m_Recent = new AOLRecentScreen();
        private Action m_CloseAction;

        public AOLStartUsingScreen()
        {
            var panel = new StackPanel { Margin = new Thickness(24), MaxWidth = 600, HorizontalAlignment = HorizontalAlignment.Left };
            panel.Children.Add(new TextBlock { Text = AppUtils.ProductFullNamePrettyEditionWithA1, FontSize = 20, Margin = new Thickness(0, 0, 0, 16) });

            var btnOpen = new Button { Content = "Open Project...", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2), HorizontalAlignment = HorizontalAlignment.Left };
            btnOpen.SetBinding(Button.CommandProperty, new Binding("OpenCommand"));
            panel.Children.Add(btnOpen);
            var btnNew = new Button { Content = "New Project...", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2), HorizontalAlignment = HorizontalAlignment.Left };
            btnNew.SetBinding(Button.CommandProperty, new Binding("NewCommand"));
            panel.Children.Add(btnNew);

            panel.Children.Add(new TextBlock { Text = "Recent Projects", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 16, 0, 4) });
            panel.Children.Add(m_Recent);
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Background = SystemColors.WindowBrush };
        }

        public static string FactoryKey
        {
            get { return AOLwnScreenFactoryKeys.AOLStartUsingScreenFactory; }
        }

        /// <summary>
        /// Set by the main window: puts its screens back in place of this page and finishes opening the
        /// project. Without it (the page shown as a tab) a recent project opens in a new session.
        /// </summary>
        public Action CloseAction
        {
            get { return m_CloseAction; }
            set
            {
                m_CloseAction = value;
                m_Recent.ProjectConnected = value;
            }
        }
    }
}
