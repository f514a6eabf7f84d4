// Stand-in for the maker's COM libraries reached through interop assemblies (Interop.ASPENABOUTBOXLib,
// Interop.AspenHYSYSCASELib), which no registry serves: the about box is a plain WPF window.
using System.Windows;
using System.Windows.Controls;

namespace Interop.ASPENABOUTBOXLib
{
    /// <summary>The product's about box: name, version, copyright years and licence information.</summary>
    public class AspenAboutBoxClass
    {
        public string AppName { get; set; }
        public string BeginCopyDate { get; set; }
        public string EndCopyDate { get; set; }
        public string ExternalVersion { get; set; }
        /// <summary>Licence information, shown as text; none when null.</summary>
        public object LicenseInfo { get; set; }

        /// <summary>Shows the about box, modeless.</summary>
        public void Show()
        {
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = AppName, FontSize = 22 });
            panel.Children.Add(new TextBlock { Text = "Version " + ExternalVersion, Margin = new Thickness(0, 6, 0, 0) });
            panel.Children.Add(new TextBlock { Text = "Copyright \u00A9 " + BeginCopyDate + "-" + EndCopyDate, Margin = new Thickness(0, 6, 0, 0) });
            if (LicenseInfo != null)
                panel.Children.Add(new TextBlock { Text = LicenseInfo.ToString(), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) });
            var window = new Window
            {
                Title = "About " + AppName,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current != null ? Application.Current.MainWindow : null
            };
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(16, 2, 16, 2), Margin = new Thickness(0, 16, 0, 0) };
            ok.Click += (s, e) => window.Close();
            panel.Children.Add(ok);
            window.Content = panel;
            window.Show();
        }
    }
}

// The simulator case library's interop namespace, named only in a using directive (the case object
// itself is BelneLia.AspenCxs.CxsCase).
namespace Interop.AspenHYSYSCASELib { internal static class NamespaceMarker { } }
