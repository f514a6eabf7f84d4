// Stand-in for the maker's HTML help library (BelneLia.HtmlHelp.*), which no registry serves: a help
// window with a web browser, the event that navigates it, and the module that registers it.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BelneLia.HtmlHelp.HelpInfrastructure;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using Unity.Lifetime;

namespace BelneLia.HtmlHelp.HelpInfrastructure
{
    /// <summary>The product's HTML help: one help window that shows the pages asked for.</summary>
    public interface IHtmlHelpHelper
    {
        /// <summary>Sets up the help of the product; sHelpFile is the help's start page. Returns "" or the error.</summary>
        string InitHtmlHelpSystem(string sProductName, string sExternalVersion, string sInternalVersion, string sHelpFile, string sHelpTitle, string sExtractorLocation, bool bExtractNow);
        /// <summary>Shows sUrl in the help window, opening the window if needed.</summary>
        void HtmlHelpDisplayF1Link(string sUrl);
        void CloseOpenedHelpWindow();
        /// <summary>Closes the help window; the helper is not used afterwards.</summary>
        void HtmlHelpDispose();
        /// <summary>bDone = the help files are in place. Returns false if the help was not set up.</summary>
        bool IsHelpExtractDone(ref bool bDone);
    }

    public class HtmlHelpHelper : IHtmlHelpHelper
    {
        private Window m_HelpWindow;
        private WebBrowser m_Browser;
        private string m_sProductName = "";
        private string m_sHelpFile;
        private bool m_bInitialized;

        public string InitHtmlHelpSystem(string sProductName, string sExternalVersion, string sInternalVersion, string sHelpFile, string sHelpTitle, string sExtractorLocation, bool bExtractNow)
        {
            m_sProductName = string.IsNullOrEmpty(sHelpTitle) ? (sProductName + " " + sExternalVersion).Trim() : sHelpTitle;
            m_sHelpFile = sHelpFile;
            m_bInitialized = true;
            return "";
        }

        public void HtmlHelpDisplayF1Link(string sUrl)
        {
            if (m_HelpWindow == null)
            {
                m_Browser = new WebBrowser();
                m_HelpWindow = new Window { Title = m_sProductName + " Help", Width = 900, Height = 700, Content = m_Browser };
                m_HelpWindow.Closed += (s, e) =>
                {
                    m_HelpWindow = null;
                    m_Browser = null;
                };
                m_HelpWindow.Show();
            }
            m_Browser.Navigate(new Uri(sUrl, UriKind.Absolute));
            m_HelpWindow.Activate();
        }

        public void CloseOpenedHelpWindow()
        {
            if (m_HelpWindow != null)
                m_HelpWindow.Close();
        }

        public void HtmlHelpDispose()
        {
            CloseOpenedHelpWindow();
            m_bInitialized = false;
        }

        /// <summary>Nothing is extracted here: the help is in place when its start page exists.</summary>
        public bool IsHelpExtractDone(ref bool bDone)
        {
            bDone = m_bInitialized && !string.IsNullOrEmpty(m_sHelpFile) && File.Exists(m_sHelpFile);
            return m_bInitialized;
        }
    }

    public class HtmlHelpViewerNavigatingEventArgs : EventArgs
    {
        public HtmlHelpViewerNavigatingEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    /// <summary>Published to show a page in the help window.</summary>
    public class HtmlHelpViewerNavigatingEvent : CompositePresentationEvent<HtmlHelpViewerNavigatingEventArgs>
    {
    }
}

namespace BelneLia.HtmlHelp.HelpIntegration
{
    /// <summary>Registers the help helper (one per container) and shows the pages HtmlHelpViewerNavigatingEvent asks for.</summary>
    public class HtmlHelpIntegrationModule : IModule
    {
        private readonly IUnityContainer m_Container;
        private readonly IEventAggregator m_EventAggregator;

        public HtmlHelpIntegrationModule(IUnityContainer container, IEventAggregator eventAggregator)
        {
            m_Container = container;
            m_EventAggregator = eventAggregator;
        }

        public void Initialize()
        {
            m_Container.RegisterType<IHtmlHelpHelper, HtmlHelpHelper>(new ContainerControlledLifetimeManager());
            m_EventAggregator.GetEvent<HtmlHelpViewerNavigatingEvent>().Subscribe(e => m_Container.Resolve<IHtmlHelpHelper>().HtmlHelpDisplayF1Link(e.Url));
        }
    }
}

// Help namespaces that the code names only in using directives.
namespace BelneLia.HtmlHelp.HelpInfrastructure.HtmlHelp { internal static class NamespaceMarker { } }
namespace HTMLHelp { internal static class NamespaceMarker { } }
namespace HtmlHelpDisplay { internal static class NamespaceMarker { } }
