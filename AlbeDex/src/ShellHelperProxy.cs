/*
 * Exposes the shell helper operations through one static class. Every member except
 * HtmlHelpDisplayTargetUrl passes its arguments unchanged to the static ShellHelper member of the
 * same name and returns its result, so behaviour and argument rules are those of ShellHelper.
 * HtmlHelpDisplayTargetUrl instead publishes a navigation event for the HTML Help viewer through
 * the container's event aggregator.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

using BelneLia.Visualisation.CommonShell;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.Exchange.Launcher;
using BelneLia.AlbeDex.RemotingHelper;
using BelneLia.AlbeDex.Infrastructure.ComExtensions;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using BelneLia.HtmlHelp.HelpInfrastructure;

namespace AlbeDex
{
    public static class ShellHelperProxy
    {
        /// <summary>
        /// Read on each access from ShellHelper, so callers always see its current value.
        /// </summary>
        public static string MarketplaceScreenFactoryKey
        {
            get { return ShellHelper.MarketplaceScreenFactoryKey; }
        }
        public static void BindScreenZoomToScaleTransform(ScreenContentControl screen)
        {
            ShellHelper.BindScreenZoomToScaleTransform(screen);
        }

        public static void CloseStartUsingDialog(ScreenManager screenManager)
        {
            ShellHelper.CloseStartUsingDialog(screenManager);
        }

        public static ISelectedContentItem GetContentSelectionUI(IUnityContainer container, IScreenFactoryCatalog catalog)
        {
            return ShellHelper.GetContentSelectionUI(container, catalog);
        }

        public static IExchangeFrontPage GetExchangeFrontPageUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            return ShellHelper.GetExchangeFrontPageUI(container, catalog, launcher, productCom);
        }

        public static ScreenContentControl GetExchangeSearchBoxUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            return ShellHelper.GetExchangeSearchBoxUI(container, catalog, launcher, productCom);
        }

        public static IRecentList GetRecentListUI(IUnityContainer container, IScreenFactoryCatalog catalog, ILauncher launcher, IProductCommunication productCom)
        {
            return ShellHelper.GetRecentListUI(container, catalog, launcher, productCom);
        }

        /// <summary>
        /// This overload takes no cached control; the next one also passes a previously built
        /// ScrollViewer.
        /// </summary>
        public static MarketplaceScreenSubject ShowMarketplaceControl(IEventAggregator eventAggregator, IUnityContainer container, ILauncher launcher, IProductCommunication productCom, string tabHeaderName, ScreenState savedScreenState)
        {
            return ShellHelper.ShowMarketplaceControl(eventAggregator, container, launcher, productCom, tabHeaderName, savedScreenState);
        }

        /// <summary>
        /// Same as the overload above, plus a ScrollViewer holding an earlier marketplace control.
        /// </summary>
        public static MarketplaceScreenSubject ShowMarketplaceControl(IEventAggregator eventAggregator, IUnityContainer container, ILauncher launcher, IProductCommunication productCom, string tabHeaderName, ScrollViewer marketplaceCtlCached, ScreenState savedScreenState)
        {
            return ShellHelper.ShowMarketplaceControl(eventAggregator, container, launcher, productCom, tabHeaderName, marketplaceCtlCached, savedScreenState);
        }

        public static void ShowNewsScreen(IEventAggregator eventAggregator, IUnityContainer container)
        {
            ShellHelper.ShowNewsScreen(eventAggregator, container);
        }

        /// <summary>
        /// This overload passes no header brush; the next one adds a header background.
        /// </summary>
        public static IStartUsing ShowStartUsingDialog(IUnityContainer container, ScreenManager manager, NavigatorBar navigateBar, IProductCommunication productCom)
        {
            return ShellHelper.ShowStartUsingDialog(container, manager, navigateBar, productCom);
        }

        public static IStartUsing ShowStartUsingDialog(IUnityContainer container, ScreenManager manager, NavigatorBar navigateBar, IProductCommunication productCom, Brush headerBackground)
        {
            return ShellHelper.ShowStartUsingDialog(container, manager, navigateBar, productCom, headerBackground);
        }

        /// <summary>
        /// Resolves the event aggregator on every call, so the container must already hold one; the
        /// url reaches whatever subscribes to HtmlHelpViewerNavigatingEvent.
        /// </summary>
        public static void HtmlHelpDisplayTargetUrl(IUnityContainer container, string url)
        {
            container.Resolve<IEventAggregator>().GetEvent<HtmlHelpViewerNavigatingEvent>().Publish(new HtmlHelpViewerNavigatingEventArgs(url));
        }
    }
}
