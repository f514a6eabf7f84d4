// Stand-in for the screens of the maker's common shell (BelneLia.Visualisation.CommonShell), which no
// registry serves: screens, the tabbed screen manager, screen factories, ShowScreenEvent and the navigation tools.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace BelneLia.Visualisation.CommonShell
{
    /// <summary>
    /// A screen of the shell: its content with a tab header, the factory key and subject it was made
    /// from, and its own navigation history.
    /// </summary>
    public class ScreenContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(ScreenContentControl), new PropertyMetadata(""));

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(ScreenContentControl), new PropertyMetadata(1.0));

        internal readonly List<ScreenNavigationHistoryItem> BackwardHistory = new List<ScreenNavigationHistoryItem>();
        internal readonly List<ScreenNavigationHistoryItem> ForwardHistory = new List<ScreenNavigationHistoryItem>();
        internal ScreenManager Manager;
        private bool m_bIsClosed;

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>Scale of the screen's content once ShellHelper.BindScreenZoomToScaleTransform has bound it (1 = 100 %).</summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }

        /// <summary>True for screens that show a document (closed by "close all documents").</summary>
        public bool IsDocumentScreen { get; set; }

        /// <summary>Setting true closes the screen in its window (the window's closing checks still apply).</summary>
        public bool IsClosed
        {
            get { return m_bIsClosed; }
            set
            {
                if (value && !m_bIsClosed && Manager != null)
                    Manager.RequestClose(this);
                else if (Manager == null)
                    m_bIsClosed = value;
            }
        }

        internal void MarkClosed()
        {
            m_bIsClosed = true;
            Manager = null;
        }

        /// <summary>What is needed to show this screen again: factory key, subject, header and persisted content.</summary>
        public ScreenState SaveState()
        {
            var persist = Content as IWorkspacePersist;
            return new ScreenState
            {
                ScreenFactoryKey = ScreenFactoryKey,
                ScreenSubject = ScreenSubject,
                Header = Header,
                IsDocumentScreen = IsDocumentScreen,
                PersistedContent = persist != null ? persist.Save() : null
            };
        }

        internal ScreenNavigationHistoryItem ToHistoryItem()
        {
            return new ScreenNavigationHistoryItem { Header = Header, ScreenFactoryKey = ScreenFactoryKey, ScreenSubject = ScreenSubject };
        }
    }

    /// <summary>The saved state of a screen (ScreenContentControl.SaveState).</summary>
    public class ScreenState
    {
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
        public string Header { get; set; }
        public bool IsDocumentScreen { get; set; }
        /// <summary>What the content (an IWorkspacePersist) saved; null otherwise.</summary>
        public object PersistedContent { get; set; }
    }

    /// <summary>One entry of a screen's navigation history.</summary>
    public class ScreenNavigationHistoryItem
    {
        public string Header { get; set; }
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }

        public override string ToString()
        {
            return Header;
        }
    }

    /// <summary>The screens of a window, one tab each, and the screen factories they are made with.</summary>
    public class ScreenManager : TabControl
    {
        public ScreenManager()
        {
            ScreenFactoryCatalog = new ScreenFactoryCatalog();
        }

        public IScreenFactoryCatalog ScreenFactoryCatalog { get; set; }

        /// <summary>Raised when a screen asks to be closed (IsClosed = true or its tab's close button).</summary>
        internal event Action<ScreenContentControl> CloseRequested;

        internal IEnumerable<ScreenContentControl> Screens
        {
            get { return Items.OfType<TabItem>().Select(t => (ScreenContentControl)t.Content).ToList(); }
        }

        internal ScreenContentControl ActiveScreen
        {
            get
            {
                var tab = SelectedItem as TabItem;
                return tab != null ? (ScreenContentControl)tab.Content : null;
            }
        }

        internal void Add(ScreenContentControl screen)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding("Header") { Source = screen });
            header.Children.Add(text);
            if (CommonShellPreferences.ShowCloseButtonInsideTabs)
            {
                var close = new Button { Content = "\u00D7", Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(6, 0, 0, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
                close.Click += (s, e) => RequestClose(screen);
                header.Children.Add(close);
            }
            screen.Manager = this;
            var tab = new TabItem { Header = header, Content = screen };
            Items.Add(tab);
            SelectedItem = tab;
        }

        internal void Activate(ScreenContentControl screen)
        {
            SelectedItem = FindTab(screen);
        }

        /// <summary>Puts newScreen in the tab of oldScreen.</summary>
        internal void Replace(ScreenContentControl oldScreen, ScreenContentControl newScreen)
        {
            TabItem tab = FindTab(oldScreen);
            var text = (TextBlock)((StackPanel)tab.Header).Children[0];
            text.SetBinding(TextBlock.TextProperty, new Binding("Header") { Source = newScreen });
            oldScreen.MarkClosed();
            newScreen.Manager = this;
            tab.Content = newScreen;
        }

        internal void Remove(ScreenContentControl screen)
        {
            TabItem tab = FindTab(screen);
            if (tab != null)
            {
                tab.Content = null;
                Items.Remove(tab);
            }
            screen.MarkClosed();
        }

        internal void RequestClose(ScreenContentControl screen)
        {
            Action<ScreenContentControl> handler = CloseRequested;
            if (handler != null)
                handler(screen);
            else
                Remove(screen);
        }

        private TabItem FindTab(ScreenContentControl screen)
        {
            return Items.OfType<TabItem>().FirstOrDefault(t => t.Content == screen);
        }
    }

    /// <summary>Makes the content of one kind of screen.</summary>
    public interface IScreenFactory
    {
        string Key { get; }

        /// <summary>
        /// The screen's content for the subject (or for savedState when a layout is restored); a
        /// ScreenContentControl is shown as it is, anything else inside a new one.
        /// </summary>
        object CreateScreen(IUnityContainer container, object screenSubject, ScreenState savedState);
    }

    /// <summary>The screen factories by key.</summary>
    public interface IScreenFactoryCatalog
    {
        /// <summary>Registers a factory that resolves screenType from the container.</summary>
        void RegisterScreenFactory(string key, Type screenType);
        void RegisterScreenFactory(IScreenFactory factory);
        /// <summary>The factory of key, or null.</summary>
        IScreenFactory FindScreenFactory(string key);
    }

    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, IScreenFactory> m_dicFactories = new Dictionary<string, IScreenFactory>(StringComparer.OrdinalIgnoreCase);

        public void RegisterScreenFactory(string key, Type screenType)
        {
            RegisterScreenFactory(new DelegateScreenFactory(key, (container, subject, state) =>
                container != null ? container.Resolve(screenType) : Activator.CreateInstance(screenType)));
        }

        public void RegisterScreenFactory(IScreenFactory factory)
        {
            m_dicFactories[factory.Key] = factory;
        }

        public IScreenFactory FindScreenFactory(string key)
        {
            IScreenFactory factory;
            return key != null && m_dicFactories.TryGetValue(key, out factory) ? factory : null;
        }
    }

    /// <summary>A screen factory that calls a method (container, subject, saved state) → content.</summary>
    public class DelegateScreenFactory : IScreenFactory
    {
        private readonly Func<IUnityContainer, object, ScreenState, object> m_CreateScreen;

        public DelegateScreenFactory(string key, Func<IUnityContainer, object, ScreenState, object> createScreen)
        {
            if (createScreen == null)
                throw new ArgumentNullException("createScreen");
            Key = key;
            m_CreateScreen = createScreen;
        }

        public string Key { get; private set; }

        public object CreateScreen(IUnityContainer container, object screenSubject, ScreenState savedState)
        {
            return m_CreateScreen(container, screenSubject, savedState);
        }
    }

    /// <summary>Whether ShowScreen brings an open screen to the front instead of making a new one.</summary>
    public enum ShowScreenReuseOptions
    {
        /// <summary>Always make a new screen.</summary>
        None,
        /// <summary>
        /// Reuse an open screen of the same factory key whose subject is equal: Equals, or the same
        /// ToString() when the subject's class overrides ToString.
        /// </summary>
        ReuseIfEqualOrGreaterKeyAndName
    }

    /// <summary>What screen to show: ScreenFactoryKey makes it from ScreenSubject.</summary>
    public class ShowScreenEventArgs : EventArgs
    {
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
        public ShowScreenReuseOptions ReuseExisting { get; set; }
        /// <summary>True: a tab of its own; false: in place of the active screen, which goes to the backward history.</summary>
        public bool CreateNewTab { get; set; }
    }

    /// <summary>Published to make the active shell window show a screen.</summary>
    public class ShowScreenEvent : CompositePresentationEvent<ShowScreenEventArgs>
    {
    }
}

namespace BelneLia.Visualisation.CommonShell.RibbonTools
{
    /// <summary>Ribbon button that goes back in the active screen's history (NavigationHistory, latest first).</summary>
    public class ScreenNavigateBackwardTool : ButtonTool
    {
        public ScreenNavigateBackwardTool()
        {
            Caption = "\u2190 Back";
            NavigationHistory = new ObservableCollection<ScreenNavigationHistoryItem>();
            NavigationHistory.CollectionChanged += (s, e) => IsEnabled = NavigationHistory.Count > 0;
            IsEnabled = false;
            Click += (s, e) =>
            {
                var window = Window.GetWindow(this) as CommonShellWindow;
                if (window != null)
                    window.NavigateBackward();
            };
        }

        public ObservableCollection<ScreenNavigationHistoryItem> NavigationHistory { get; private set; }
    }

    /// <summary>Ribbon button that goes forward in the active screen's history (NavigationHistory, next first).</summary>
    public class ScreenNavigateForwardTool : ButtonTool
    {
        public ScreenNavigateForwardTool()
        {
            Caption = "Forward \u2192";
            NavigationHistory = new ObservableCollection<ScreenNavigationHistoryItem>();
            NavigationHistory.CollectionChanged += (s, e) => IsEnabled = NavigationHistory.Count > 0;
            IsEnabled = false;
            Click += (s, e) =>
            {
                var window = Window.GetWindow(this) as CommonShellWindow;
                if (window != null)
                    window.NavigateForward();
            };
        }

        public ObservableCollection<ScreenNavigationHistoryItem> NavigationHistory { get; private set; }
    }
}
