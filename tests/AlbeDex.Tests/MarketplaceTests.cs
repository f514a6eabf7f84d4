/*
 * Checks the content-store classes of MarketplaceModule without any server or fixture.
 * ProductCommunication, resolved from a fresh Unity container, passes context changes and reloads
 * on as events. MarketplaceLauncher matches a manifest's content type to a registered handler,
 * either to list that handler's actions or to run its default action when a download completes.
 */
using System.Collections.Generic;
using BelneLia.Exchange.Launcher;
using Unity;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>The shell's side of the online content store (AlbeDex.exe's MarketplaceModule): no WPF type is loaded.</summary>
    public class MarketplaceTests
    {
        /// <summary>
        /// A minimal manifest that carries only the content type the launcher picks a handler by.
        /// </summary>
        private class Manifest : IMarketplaceManifest
        {
            public string ContentType { get; set; }
        }

        [Fact]
        public void ContextChangeReachesSubscriberAndReloadRaisesReloadData()
        {
            // as MainWindow.SetProductCommunication gets it
            var xCom = new UnityContainer().Resolve<MarketplaceModule.ProductCommunication>();
            // The handlers record each event argument, so the test can check both how many events
            // were raised and what they carried.
            var lstChange = new List<MarketplaceModule.ContextChangedExtArgs>();
            var lstReload = new List<UIRefreshEventArg>();
            xCom.OnContextChanged += (s, e) => lstChange.Add(e);
            xCom.ReloadData += (s, e) => lstReload.Add(e);

            var xOld = new StartContext { PurposeDisplayName = "Models" };
            var xNew = new StartContext { PurposeDisplayName = "Flowsheets" };
            // The new context is passed first; the raised args must hold these same instances in
            // the matching properties.
            xCom.NotifySearchContextChanged(xNew, xOld);
            Assert.Single(lstChange);
            Assert.Same(xOld, lstChange[0].OldContext);
            Assert.Same(xNew, lstChange[0].NewContext);

            // The flag set on the communicator must travel into the ReloadData args together with
            // the communicator itself.
            xCom.IsJustRefreshSearch = true;
            xCom.OnReload();
            Assert.Single(lstReload);
            Assert.Same(xCom, lstReload[0].ProductCommunicator);
            Assert.True(lstReload[0].IsJustRefreshSearch);
        }

        [Fact]
        public void LauncherPicksTheHandlerByContentTypeCaseBlind()
        {
            var lstOpened = new List<string>();
            var xLauncher = new MarketplaceModule.MarketplaceLauncher(new UnityContainer());
            xLauncher.ContentHandlers.Add(new MarketplaceModule.MarketplaceContentHandler
            {
                ContentType = "Model",
                DefaultAction = m => lstOpened.Add("model:" + m.ContentType),
                AllActions = new List<LauncherAction> { new LauncherAction { Name = "Open" }, new LauncherAction { Name = "Save as" } }
            });
            // Only two handlers are registered, so any other content type has no match.
            xLauncher.ContentHandlers.Add(new MarketplaceModule.MarketplaceContentHandler
            {
                ContentType = "Flowsheet",
                DefaultAction = null, // switched view: nothing to do on download
                AllActions = new List<LauncherAction> { new LauncherAction { Name = "Show" } }
            });

            // actions are appended to the caller's list, which comes back
            var lstGiven = new List<LauncherAction> { new LauncherAction { Name = "Cancel" } };
            // "MODEL" still finds the "Model" handler, and the result must be lstGiven itself,
            // with "Cancel" ahead of the handler's actions.
            List<LauncherAction> lst = xLauncher.GetActions(new Manifest { ContentType = "MODEL" }, lstGiven);
            Assert.Same(lstGiven, lst);
            Assert.Equal(new[] { "Cancel", "Open", "Save as" }, lst.ConvertAll(a => a.Name));
            // With a null list, the matched actions still come back; an unknown type gives an
            // empty list rather than null.
            Assert.Equal(new[] { "Show" }, xLauncher.GetActions(new Manifest { ContentType = "flowsheet" }, null).ConvertAll(a => a.Name));
            Assert.Empty(xLauncher.GetActions(new Manifest { ContentType = "Report" }, null));

            // Only the Model handler has a default action, so the three downloads add one entry.
            // That entry is "model:model", so the action receives the manifest passed in, lower
            // case and all.
            xLauncher.DownloadCompleted(new Manifest { ContentType = "model" });
            xLauncher.DownloadCompleted(new Manifest { ContentType = "Flowsheet" });
            xLauncher.DownloadCompleted(new Manifest { ContentType = "Report" });
            Assert.Equal(new[] { "model:model" }, lstOpened);
        }
    }
}
