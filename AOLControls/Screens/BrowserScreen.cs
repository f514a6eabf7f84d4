using System;
using System.Windows.Controls;
using BelneLia.Visualisation.CommonShell;
using Unity;

namespace BelneLia.AlbeDex.AOLControls.Screens
{
    /// <summary>The subject of a browser screen: the page to show and the tab's title.</summary>
    public class AOLBrowserScreenSubject
    {
        public string Title { get; set; }
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return Uri == null ? (Title ?? "") : Uri.AbsoluteUri;
        }
    }

    /// <summary>A screen that shows a web page (help, support and community links).</summary>
    public class BrowserScreen : ScreenContentControl
    {
        private readonly WebBrowser m_Browser = new WebBrowser();

        public BrowserScreen(AOLBrowserScreenSubject theSubject)
        {
            ScreenSubject = theSubject;
            Header = string.IsNullOrEmpty(theSubject.Title) ? theSubject.Uri.Host : theSubject.Title;
            Content = m_Browser;
            m_Browser.Navigate(theSubject.Uri);
        }

        /// <summary>The screen factory's method: a browser screen for an AOLBrowserScreenSubject.</summary>
        public static object CreateScreen(IUnityContainer container, object screenSubject, ScreenState savedState)
        {
            var theSubject = screenSubject as AOLBrowserScreenSubject;
            if (theSubject == null || theSubject.Uri == null)
                throw new ArgumentException("A browser screen needs an AOLBrowserScreenSubject with a Uri.", "screenSubject");
            return new BrowserScreen(theSubject);
        }
    }
}
