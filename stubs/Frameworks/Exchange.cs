// Stand-in for the maker's online content store (BelneLia.Exchange.*, the MarketplaceModule.* namespaces
// and the shell's ShellHelper for it), which no registry serves: the same interfaces, and pages that offer nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BelneLia.Exchange.Launcher;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.Exchange.Launcher
{
    /// <summary>Where a search of the store starts.</summary>
    public class StartContext
    {
        public string PurposeDisplayName { get; set; }
    }

    public delegate void MarketplaceUIRefreshHander(object sender, UIRefreshEventArg e);

    public class UIRefreshEventArg : EventArgs
    {
        public IProductCommunication ProductCommunicator { get; set; }
        /// <summary>True when only the search parameters changed.</summary>
        public bool IsJustRefreshSearch { get; set; }
    }

    /// <summary>What the product tells the store about itself (implemented by the product).</summary>
    public interface IProductCommunication
    {
        string ProductDisplayVersion { get; set; }
        string ProductInternalVersion { get; set; }
        string ProductName { get; set; }
        StartContext SearchStartingContext { get; set; }
        string UICulture { get; set; }
        string HelpFilePath { get; set; }
        void NotifySearchContextChanged(StartContext newContext, StartContext oldContext);
        /// <summary>Raised by the product to make the store's pages load again.</summary>
        event MarketplaceUIRefreshHander ReloadData;
    }

    /// <summary>The manifest of a piece of store content.</summary>
    public interface IMarketplaceManifest
    {
        string ContentType { get; }
    }

    /// <summary>Something the product can do with downloaded content.</summary>
    public class LauncherAction
    {
        public string Name { get; set; }
    }

    /// <summary>How the product handles downloaded content (implemented by the product).</summary>
    public interface ILauncher
    {
        void DownloadCompleted(IMarketplaceManifest manifest);
        List<LauncherAction> GetActions(IMarketplaceManifest manifest, List<LauncherAction> launchActionsList);
    }

    public enum ExchangeFrontPageState
    {
        NotLoaded,
        Loaded
    }

    /// <summary>The store's front page.</summary>
    public interface IExchangeFrontPage
    {
    }

    /// <summary>The list of recently downloaded content.</summary>
    public interface IRecentList
    {
    }

    /// <summary>The start page shown in place of the screens.</summary>
    public interface IStartUsing
    {
    }

    /// <summary>The view of the selected piece of content.</summary>
    public interface ISelectedContentItem
    {
    }

    /// <summary>The subject of the marketplace screen.</summary>
    public class MarketplaceScreenSubject
    {
        public string Header { get; set; }
        public ILauncher Launcher { get; set; }
        public IProductCommunication ProductCommunication { get; set; }
        /// <summary>The page of an earlier marketplace screen, shown again.</summary>
        public ScrollViewer CachedControl { get; set; }

        public override string ToString()
        {
            return Header;
        }
    }

    /// <summary>A page of the store that has nothing to offer: a title and a line of text.</summary>
    internal class EmptyStorePage : UserControl, IExchangeFrontPage, ISelectedContentItem
    {
        public EmptyStorePage(string sTitle, string sText)
        {
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = sTitle, FontSize = 20, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new TextBlock { Text = sText, TextWrapping = TextWrapping.Wrap });
            Content = panel;
        }
    }

    /// <summary>The (empty) list of downloaded content.</summary>
    internal class RecentList : ListBox, IRecentList
    {
    }

    /// <summary>The start page: the product's name and a close button.</summary>
    internal class StartUsingPage : UserControl, IStartUsing
    {
        internal NavigatorBarState Saved;

        public StartUsingPage(IProductCommunication productCom, Brush headerBackground, Action close)
        {
            string sProduct = productCom != null ? (productCom.ProductName + " " + productCom.ProductDisplayVersion).Trim() : "";
            var header = new Border { Background = headerBackground ?? SystemColors.ActiveCaptionBrush, Padding = new Thickness(16), Child = new TextBlock { Text = sProduct, FontSize = 24 } };
            var body = new StackPanel { Margin = new Thickness(16) };
            body.Children.Add(new TextBlock { Text = "No online content is offered here.", Margin = new Thickness(0, 0, 0, 12) });
            var closeButton = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(12, 2, 12, 2) };
            closeButton.Click += (s, e) => close();
            body.Children.Add(closeButton);
            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(body);
            Content = root;
        }
    }

    /// <summary>What the start page hid, to show it again.</summary>
    internal class NavigatorBarState
    {
        public UIElement NavigatorBar;
        public Visibility NavigatorBarVisibility;
    }
}

namespace BelneLia.Visualisation.CommonShell
{
    /// <summary>The shell's entry points to the store and the start page.</summary>
    public static class ShellHelper
    {
        private const string NewsScreenFactoryKey = "NewsScreenFactory";

        public static string MarketplaceScreenFactoryKey
        {
            get { return "MarketplaceScreenFactory"; }
        }

        /// <summary>Scales the screen by its Zoom.</summary>
        public static void BindScreenZoomToScaleTransform(ScreenContentControl screen)
        {
            var scale = new ScaleTransform();
            BindingOperations.SetBinding(scale, ScaleTransform.ScaleXProperty, new Binding("Zoom") { Source = screen });
            BindingOperations.SetBinding(scale, ScaleTransform.ScaleYProperty, new Binding("Zoom") { Source = screen });
            screen.LayoutTransform = scale;
        }

        public static ISelectedContentItem GetContentSelectionUI(IUnityContainer container, IScreenFactoryCatalog catalog)
        {
            return new EmptyStorePage("Content", "No content is selected.");
        }

        public static IExchangeFrontPage GetExchangeFrontPageUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            string sProduct = productCom != null ? productCom.ProductName : "";
            return new EmptyStorePage((sProduct + " Exchange").Trim(), "No content is offered here.");
        }

        /// <summary>A search screen; every search finds nothing, since the store offers nothing.</summary>
        public static ScreenContentControl GetExchangeSearchBoxUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            var box = new TextBox { MinWidth = 200, Margin = new Thickness(0, 0, 4, 0) };
            var result = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };
            var search = new Button { Content = "Search", IsDefault = true, Padding = new Thickness(8, 0, 8, 0) };
            search.Click += (s, e) => result.Text = "No content matches \"" + box.Text + "\".";
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(box);
            row.Children.Add(search);
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(row);
            panel.Children.Add(result);
            return new ScreenContentControl { Header = "Search", Content = panel };
        }

        public static IRecentList GetRecentListUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            return new RecentList();
        }

        public static MarketplaceScreenSubject ShowMarketplaceControl(IEventAggregator eventAggregator, IUnityContainer container, ILauncher launcher, IProductCommunication productCom, string tabHeaderName, ScreenState savedScreenState)
        {
            return ShowMarketplaceControl(eventAggregator, container, launcher, productCom, tabHeaderName, null, savedScreenState);
        }

        /// <summary>Shows the marketplace screen (reusing an open one of the same header) with the store's front page.</summary>
        public static MarketplaceScreenSubject ShowMarketplaceControl(IEventAggregator eventAggregator, IUnityContainer container, ILauncher launcher, IProductCommunication productCom, string tabHeaderName, ScrollViewer marketplaceCtlCached, ScreenState savedScreenState)
        {
            IScreenFactoryCatalog catalog = container.Resolve<IScreenFactoryCatalog>();
            if (catalog.FindScreenFactory(MarketplaceScreenFactoryKey) == null)
                catalog.RegisterScreenFactory(new DelegateScreenFactory(MarketplaceScreenFactoryKey, (c, subject, state) =>
                {
                    var screenSubject = (MarketplaceScreenSubject)subject;
                    ScrollViewer viewer = screenSubject.CachedControl ?? new ScrollViewer();
                    if (viewer.Content == null)
                        viewer.Content = GetExchangeFrontPageUI(c, catalog, screenSubject.Launcher, screenSubject.ProductCommunication);
                    screenSubject.CachedControl = viewer;
                    return new ScreenContentControl { Header = screenSubject.Header, Content = viewer };
                }));
            var marketplaceSubject = new MarketplaceScreenSubject
            {
                Header = !string.IsNullOrEmpty(tabHeaderName) ? tabHeaderName : savedScreenState != null && !string.IsNullOrEmpty(savedScreenState.Header) ? savedScreenState.Header : "Exchange",
                Launcher = launcher,
                ProductCommunication = productCom,
                CachedControl = marketplaceCtlCached
            };
            eventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
            {
                ScreenFactoryKey = MarketplaceScreenFactoryKey,
                ScreenSubject = marketplaceSubject,
                ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                CreateNewTab = true
            });
            return marketplaceSubject;
        }

        /// <summary>Shows the news screen; there is no news feed here.</summary>
        public static void ShowNewsScreen(IEventAggregator eventAggregator, IUnityContainer container)
        {
            IScreenFactoryCatalog catalog = container.Resolve<IScreenFactoryCatalog>();
            if (catalog.FindScreenFactory(NewsScreenFactoryKey) == null)
                catalog.RegisterScreenFactory(new DelegateScreenFactory(NewsScreenFactoryKey, (c, subject, state) =>
                    new ScreenContentControl { Header = "News", Content = new EmptyStorePage("News", "No news is available.") }));
            eventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
            {
                ScreenFactoryKey = NewsScreenFactoryKey,
                ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                CreateNewTab = true
            });
        }

        public static IStartUsing ShowStartUsingDialog(IUnityContainer container, ScreenManager manager, NavigatorBar navigateBar, IProductCommunication productCom)
        {
            return ShowStartUsingDialog(container, manager, navigateBar, productCom, null);
        }

        /// <summary>
        /// Shows the start page in place of the screen manager (in the manager's Grid cell) and hides
        /// the navigator bar, until CloseStartUsingDialog or the page's Close button.
        /// </summary>
        public static IStartUsing ShowStartUsingDialog(IUnityContainer container, ScreenManager manager, NavigatorBar navigateBar, IProductCommunication productCom, Brush headerBackground)
        {
            var grid = manager.Parent as Grid;
            if (grid == null)
                throw new InvalidOperationException("The screen manager is not inside a Grid.");
            CloseStartUsingDialog(manager);
            var page = new StartUsingPage(productCom, headerBackground, () => CloseStartUsingDialog(manager));
            if (navigateBar != null)
            {
                page.Saved = new NavigatorBarState { NavigatorBar = navigateBar, NavigatorBarVisibility = navigateBar.Visibility };
                navigateBar.Visibility = Visibility.Collapsed;
            }
            Grid.SetColumn(page, Grid.GetColumn(manager));
            Grid.SetRow(page, Grid.GetRow(manager));
            grid.Children.Add(page);
            manager.Visibility = Visibility.Hidden;
            return page;
        }

        /// <summary>Removes the start page shown for manager and shows the manager (and the navigator bar) again.</summary>
        public static void CloseStartUsingDialog(ScreenManager manager)
        {
            var grid = manager.Parent as Grid;
            if (grid == null)
                return;
            foreach (StartUsingPage page in new List<UIElement>(grid.Children.Cast<UIElement>()).OfType<StartUsingPage>())
            {
                grid.Children.Remove(page);
                if (page.Saved != null)
                    page.Saved.NavigatorBar.Visibility = page.Saved.NavigatorBarVisibility;
            }
            manager.Visibility = Visibility.Visible;
        }
    }
}

// Namespaces of the store module that the code names only in using directives.
namespace MarketplaceModule { internal static class NamespaceMarker { } }
namespace MarketplaceModule.Screens { internal static class NamespaceMarker { } }
namespace MarketplaceModule.ViewService { internal static class NamespaceMarker { } }
namespace MarketplaceModule.ViewModels { internal static class NamespaceMarker { } }
