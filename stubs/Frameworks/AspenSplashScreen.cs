// Stand-in for the splash screen of the maker's common shell (BelneLia.Visualisation.CommonShell),
// which no registry serves: a plain WPF window with the product's name, version and copyright.
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.Visualisation.CommonShell
{
    public static class AspenSplashScreen
    {
        /// <summary>
        /// Shows the splash window of the application sAppName (product sProductName, version
        /// sVersion, copyright sFrom-sTo, sExtra below them).
        /// </summary>
        public static void ShowSplashScreen(string sAppName, string sProductName, string sVersion, string sFrom, string sTo, string sExtra)
        {
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock { Text = sAppName, FontSize = 24 });
            panel.Children.Add(new TextBlock { Text = sProductName + " " + sVersion });
            panel.Children.Add(new TextBlock { Text = "Copyright " + sFrom + "-" + sTo });
            panel.Children.Add(new TextBlock { Text = sExtra });
            var window = new Window
            {
                Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true, ShowInTaskbar = false
            };
            window.MouseDown += (s, e) => window.Close();
            window.Show();
        }
    }
}
