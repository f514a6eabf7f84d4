// Stand-in for the maker's common shell (BelneLia.Visualisation.CommonShell), which no registry serves:
// the shell window (ribbon, navigator bar, screens), the shell application, the bootstrapper and the navigator views.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using BelneLia.Visualisation.CommonShell.RibbonTools;
using BelneLia.Visualisation.Infrastructure.Wpf;
using Infragistics.Windows.OutlookBar;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace BelneLia.Visualisation.CommonShell
{
    /// <summary>How ShowScreenEvent is shared between several main windows.</summary>
    public enum ShellNavigationMode
    {
        Exclusive,
        NavigateAllWindows,
        NavigateVisibleWindows
    }

    /// <summary>Shell-wide options, set from the command line at start-up.</summary>
    public static class CommonShellPreferences
    {
        static CommonShellPreferences()
        {
            NavigationMode = ShellNavigationMode.Exclusive;
            MultipleMainWindowsEnabled = true;
            ShowCloseButtonInsideTabs = true;
        }

        public static ShellNavigationMode NavigationMode { get; set; }
        /// <summary>Whether View / New Window may open another main window.</summary>
        public static bool MultipleMainWindowsEnabled { get; set; }
        /// <summary>Whether screen tabs get a close button.</summary>
        public static bool ShowCloseButtonInsideTabs { get; set; }
    }

    /// <summary>Content that keeps its state in the saved workspace layout.</summary>
    public interface IWorkspacePersist
    {
        /// <summary>The state to keep (an XML-serializable value).</summary>
        object Save();
        void Restore(object state);
    }

    /// <summary>The shell application, as the windows and modules see it.</summary>
    public interface IShellApplication
    {
        /// <summary>The layout of the open main windows (position, screens, activation bar) as text.</summary>
        string SaveShellSettings();
        /// <summary>Re-applies a layout made by SaveShellSettings.</summary>
        void RestoreShellSettings(string settings);
    }

    /// <summary>
    /// The shell application: makes the main windows (ShellMainWindowType, through the container) and
    /// saves and restores their layout.
    /// </summary>
    public class CommonShellApplication : IShellApplication
    {
        private readonly List<CommonShellWindow> m_lstWindows = new List<CommonShellWindow>();

        public CommonShellApplication(IUnityContainer container)
        {
            Container = container;
            FirstWindowPos = new Point(double.NaN, double.NaN);
            FirstWindowSize = new Size(1000, 600);
            FirstWindowState = WindowState.Normal;
            RibbonQATCustomization = "";
            Current = this;
        }

        /// <summary>The application made last; the shell windows take their services from it.</summary>
        public static CommonShellApplication Current { get; private set; }

        public IUnityContainer Container { get; private set; }

        /// <summary>The type of the main windows (a CommonShellWindow).</summary>
        protected virtual Type ShellMainWindowType
        {
            get { return typeof(CommonShellWindow); }
        }

        /// <summary>Position, size and state of the first main window.</summary>
        public Point FirstWindowPos { get; set; }
        public Size FirstWindowSize { get; set; }
        public WindowState FirstWindowState { get; set; }

        /// <summary>The user's quick-access-toolbar customization, kept between sessions by the application.</summary>
        public string RibbonQATCustomization { get; set; }

        public IEnumerable<CommonShellWindow> Windows
        {
            get { return m_lstWindows.ToList(); }
        }

        /// <summary>Makes a main window; the first one gets FirstWindowPos/Size/State, later ones are offset from the last.</summary>
        public CommonShellWindow CreateMainWindow()
        {
            CommonShellWindow last = m_lstWindows.LastOrDefault();
            var window = (CommonShellWindow)Container.Resolve(ShellMainWindowType);
            if (last == null)
            {
                if (!double.IsNaN(FirstWindowPos.X) && !double.IsNaN(FirstWindowPos.Y))
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = FirstWindowPos.X;
                    window.Top = FirstWindowPos.Y;
                }
                window.Width = FirstWindowSize.Width;
                window.Height = FirstWindowSize.Height;
                window.WindowState = FirstWindowState;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = last.Left + 30;
                window.Top = last.Top + 30;
                window.Width = last.ActualWidth > 0 ? last.ActualWidth : FirstWindowSize.Width;
                window.Height = last.ActualHeight > 0 ? last.ActualHeight : FirstWindowSize.Height;
            }
            return window;
        }

        internal void Register(CommonShellWindow window)
        {
            m_lstWindows.Add(window);
        }

        internal void Unregister(CommonShellWindow window)
        {
            m_lstWindows.Remove(window);
        }

        public string SaveShellSettings()
        {
            return new XElement("ShellSettings", m_lstWindows.Select(w => w.SaveLayout())).ToString();
        }

        public void RestoreShellSettings(string settings)
        {
            List<XElement> windows = XElement.Parse(settings).Elements("Window").ToList();
            for (int i = 0; i < windows.Count && i < m_lstWindows.Count; i++)
                m_lstWindows[i].RestoreLayout(windows[i]);
        }
    }

    /// <summary>
    /// Builds the container, loads the catalog's modules and shows the main window. Derived
    /// bootstrappers add registrations in ConfigureContainer and give their catalog in GetModuleCatalog.
    /// </summary>
    public class CommonShellBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            IModuleCatalog catalog = GetModuleCatalog();
            Container.RegisterInstance<IModuleCatalog>(catalog);
            catalog.Initialize();
            foreach (ModuleInfo info in catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
            {
                var module = (IModule)Container.Resolve(GetModuleType(info));
                module.Initialize();
            }
            if (!Container.IsRegistered<IShellApplication>())
                Container.RegisterType<IShellApplication, CommonShellApplication>(new ContainerControlledLifetimeManager());
        }

        /// <summary>Registers the shell's services: the event aggregator and the screen factory catalog.</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IScreenFactoryCatalog, ScreenFactoryCatalog>(new ContainerControlledLifetimeManager());
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>Makes the main window of the shell application and shows it.</summary>
        public void ShowMainWindow()
        {
            var application = Container.Resolve<IShellApplication>() as CommonShellApplication;
            if (application == null)
                throw new InvalidOperationException("The registered IShellApplication is not a CommonShellApplication.");
            application.CreateMainWindow().Show();
        }

        /// <summary>The module's type, from the file in Ref when there is one.</summary>
        private static Type GetModuleType(ModuleInfo info)
        {
            Type type = null;
            if (!string.IsNullOrEmpty(info.Ref))
            {
                Assembly assembly = Assembly.LoadFile(new Uri(info.Ref, UriKind.Absolute).LocalPath);
                type = assembly.GetType(info.ModuleType.Split(',')[0].Trim(), false);
            }
            if (type == null)
                type = Type.GetType(info.ModuleType, false);
            if (type == null)
                throw new InvalidOperationException("Module " + info.ModuleName + ": type " + info.ModuleType + " not found.");
            return type;
        }
    }

    /// <summary>The main area of a shell window: the activation bar (ActivationContent) above the navigator and the screens.</summary>
    public class ShellContentHost : ContentControl
    {
        public static readonly DependencyProperty ActivationContentProperty = DependencyProperty.Register(
            "ActivationContent", typeof(object), typeof(ShellContentHost), new PropertyMetadata(null, (d, e) => ((ShellContentHost)d).m_Activation.Content = e.NewValue));

        private readonly ContentControl m_Activation = new ContentControl();
        private readonly DockPanel m_Root = new DockPanel();

        public ShellContentHost()
        {
            DockPanel.SetDock(m_Activation, Dock.Top);
            m_Root.Children.Add(m_Activation);
            Content = m_Root;
        }

        public object ActivationContent
        {
            get { return GetValue(ActivationContentProperty); }
            set { SetValue(ActivationContentProperty, value); }
        }

        internal void SetMainArea(UIElement main)
        {
            m_Root.Children.Add(main);
        }
    }

    /// <summary>The navigator bar: an outlook bar with one group per navigator view.</summary>
    public class NavigatorBar : ContentControl
    {
        private readonly GroupsPresenter m_Groups = new GroupsPresenter { Name = "PART_NavigationArea" };
        private readonly GroupOverflowArea m_Overflow = new GroupOverflowArea { Name = "PART_OverflowArea" };

        public NavigatorBar()
        {
            var root = new DockPanel();
            DockPanel.SetDock(m_Overflow, Dock.Bottom);
            root.Children.Add(m_Overflow);
            root.Children.Add(new ScrollViewer { Content = m_Groups, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;
        }

        /// <summary>Adds the view as a group, with a button below the groups that opens it.</summary>
        public void AddNavigatorView(TreeNavigatorView view)
        {
            var group = new OutlookBarGroup { Header = view.Header, Content = view };
            m_Groups.Items.Add(group);
            var button = new Button { Content = view.Header, Margin = new Thickness(1) };
            button.Click += (s, e) =>
            {
                group.IsExpanded = true;
                group.BringIntoView();
            };
            m_Overflow.Items.Add(button);
        }
    }

    /// <summary>A node of a SimpleTreeNavigatorViewModel: selecting it shows ScreenFactoryKey's screen for ScreenSubject.</summary>
    public class SimpleTreeNavigatorItem
    {
        public SimpleTreeNavigatorItem()
        {
            Children = new ObservableCollection<SimpleTreeNavigatorItem>();
        }

        public string Header { get; set; }
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
        public ObservableCollection<SimpleTreeNavigatorItem> Children { get; private set; }
    }

    /// <summary>The tree of a navigator view; Navigate publishes ShowScreenEvent for a node.</summary>
    public class SimpleTreeNavigatorViewModel
    {
        private readonly IEventAggregator m_EventAggregator;

        public SimpleTreeNavigatorViewModel(IEventAggregator eventAggregator)
        {
            m_EventAggregator = eventAggregator;
            Items = new ObservableCollection<SimpleTreeNavigatorItem>();
        }

        public ObservableCollection<SimpleTreeNavigatorItem> Items { get; private set; }

        public void Navigate(SimpleTreeNavigatorItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.ScreenFactoryKey))
                return;
            m_EventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs
            {
                ScreenFactoryKey = item.ScreenFactoryKey,
                ScreenSubject = item.ScreenSubject,
                ReuseExisting = ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName,
                CreateNewTab = true
            });
        }
    }

    /// <summary>
    /// A navigator view: a tree of its ViewModel's Items (a SimpleTreeNavigatorViewModel); selecting a
    /// node navigates to it. The shell window shows every view registered in the container (by name).
    /// </summary>
    public class TreeNavigatorView : UserControl
    {
        public TreeNavigatorView()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Header"));
            var tree = new TreeView
            {
                BorderThickness = new Thickness(0),
                ItemTemplate = new HierarchicalDataTemplate(typeof(SimpleTreeNavigatorItem)) { ItemsSource = new Binding("Children"), VisualTree = text }
            };
            tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            tree.SelectedItemChanged += (s, e) =>
            {
                var viewModel = ViewModel as SimpleTreeNavigatorViewModel;
                if (viewModel != null)
                    viewModel.Navigate(e.NewValue as SimpleTreeNavigatorItem);
            };
            Content = tree;
        }

        /// <summary>The view model (the view's DataContext).</summary>
        public object ViewModel
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public string Header { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// The shell's main window: the ribbon (Ribbon, the XAML content; the shell adds its View tab), the
    /// navigator bar and the screens in tabs, shown through the screen factories of ScreenManager.
    /// </summary>
    [ContentProperty("Ribbon")]
    public class CommonShellWindow : Window
    {
        public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register(
            "Ribbon", typeof(XamRibbon), typeof(CommonShellWindow), new PropertyMetadata(null, (d, e) => ((CommonShellWindow)d).OnRibbonChanged((XamRibbon)e.OldValue, (XamRibbon)e.NewValue)));

        public static readonly DependencyProperty CloseDocumentButtonVisibilityProperty = DependencyProperty.Register(
            "CloseDocumentButtonVisibility", typeof(Visibility), typeof(CommonShellWindow), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CloseDocumentCommandProperty = DependencyProperty.Register(
            "CloseDocumentCommand", typeof(ICommand), typeof(CommonShellWindow), new PropertyMetadata(null));

        /// <summary>The shell window that handles ShowScreenEvent: the one activated last.</summary>
        private static CommonShellWindow s_ActiveShell;

        private readonly IUnityContainer m_Container;
        private readonly CommonShellApplication m_Application;
        private readonly ContentControl m_RibbonHost = new ContentControl();
        private readonly StackPanel m_PostTabPanel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly RibbonTabItem m_ViewTab;
        private readonly ScreenNavigateBackwardTool m_BackwardTool = new ScreenNavigateBackwardTool { Name = "PART_NavigateBackwardTool" };
        private readonly ScreenNavigateForwardTool m_ForwardTool = new ScreenNavigateForwardTool { Name = "PART_NavigateForwardTool" };
        private readonly ButtonTool m_NewWindowTool = new ButtonTool { Id = "Window:NewWindow", Caption = "New Window" };
        private ScreenContentControl m_ActiveScreen;
        private bool m_bLoaded;

        static CommonShellWindow()
        {
            EventManager.RegisterClassHandler(typeof(FrameworkElement), ToolTipService.ToolTipOpeningEvent, new ToolTipEventHandler(OnAnyToolTipOpening));
        }

        public CommonShellWindow()
        {
            m_Application = CommonShellApplication.Current;
            m_Container = m_Application != null ? m_Application.Container : null;
            EventAggregator = m_Container != null ? m_Container.Resolve<IEventAggregator>() : new EventAggregator();

            ScreenManager = new ScreenManager();
            if (m_Container != null)
                ScreenManager.ScreenFactoryCatalog = m_Container.Resolve<IScreenFactoryCatalog>();
            ScreenManager.CloseRequested += CloseScreen;
            ScreenManager.SelectionChanged += (s, e) =>
            {
                // Selection changes of controls inside the screens bubble up to here as well.
                if (e.OriginalSource == ScreenManager)
                    UpdateActiveScreen();
            };
            NavigatorBar = new NavigatorBar { Width = 220 };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(ScreenManager, 1);
            grid.Children.Add(NavigatorBar);
            grid.Children.Add(ScreenManager);
            ContentHost = new ShellContentHost();
            ContentHost.SetMainArea(grid);
            var root = new DockPanel();
            DockPanel.SetDock(m_RibbonHost, Dock.Top);
            root.Children.Add(m_RibbonHost);
            root.Children.Add(ContentHost);
            Content = root;

            // The View tab: new window, and back / forward in the active screen's history.
            var closeDocument = new Button { Content = "\u00D7", ToolTip = "Close", Padding = new Thickness(6, 0, 6, 0) };
            closeDocument.SetBinding(VisibilityProperty, new Binding("CloseDocumentButtonVisibility") { Source = this });
            closeDocument.SetBinding(Button.CommandProperty, new Binding("CloseDocumentCommand") { Source = this });
            m_PostTabPanel.Children.Add(closeDocument);
            m_NewWindowTool.Click += (s, e) =>
            {
                if (CommonShellPreferences.MultipleMainWindowsEnabled && m_Application != null)
                    m_Application.CreateMainWindow().Show();
            };
            var navigation = new ButtonGroup();
            navigation.Children.Add(m_BackwardTool);
            navigation.Children.Add(m_ForwardTool);
            var wrap = new ToolHorizontalWrapPanel();
            wrap.Children.Add(navigation);
            var windowGroup = new RibbonGroup { Id = "Window", Caption = "Window" };
            windowGroup.Items.Add(m_NewWindowTool);
            windowGroup.Items.Add(wrap);
            m_ViewTab = new RibbonTabItem { Name = "View", Header = "View" };
            m_ViewTab.RibbonGroups.Add(windowGroup);
            Ribbon = new XamRibbon();

            EventAggregator.GetEvent<ShowScreenEvent>().Subscribe(OnShowScreenEvent);
            if (s_ActiveShell == null)
                s_ActiveShell = this;
            if (m_Application != null)
                m_Application.Register(this);
            Activated += (s, e) => s_ActiveShell = this;
            Loaded += OnShellLoaded;
            Closed += OnShellClosed;
        }

        #region Properties

        /// <summary>The ribbon; set by the window's XAML content, the shell adds its View tab to it.</summary>
        public XamRibbon Ribbon
        {
            get { return (XamRibbon)GetValue(RibbonProperty); }
            set { SetValue(RibbonProperty, value); }
        }

        public IShellApplication Application
        {
            get { return m_Application; }
        }

        public IEventAggregator EventAggregator { get; private set; }
        public ScreenManager ScreenManager { get; private set; }
        public NavigatorBar NavigatorBar { get; private set; }
        public ShellContentHost ContentHost { get; private set; }

        public ScreenContentControl ActiveScreen
        {
            get { return ScreenManager.ActiveScreen; }
        }

        /// <summary>The active screen's backward history, latest first.</summary>
        public IEnumerable<ScreenNavigationHistoryItem> ActiveBackwardNavigationHistory
        {
            get { return ActiveScreen != null ? ActiveScreen.BackwardHistory.AsEnumerable().Reverse().ToList() : new List<ScreenNavigationHistoryItem>(); }
        }

        /// <summary>The active screen's forward history, next first.</summary>
        public IEnumerable<ScreenNavigationHistoryItem> ActiveForwardNavigationHistory
        {
            get { return ActiveScreen != null ? ActiveScreen.ForwardHistory.AsEnumerable().Reverse().ToList() : new List<ScreenNavigationHistoryItem>(); }
        }

        /// <summary>Run once when the window is first loaded with no screen open.</summary>
        public Action InitialScreenDisplayAction { get; set; }

        /// <summary>Visibility of the close button at the right of the ribbon's tab row.</summary>
        public Visibility CloseDocumentButtonVisibility
        {
            get { return (Visibility)GetValue(CloseDocumentButtonVisibilityProperty); }
            set { SetValue(CloseDocumentButtonVisibilityProperty, value); }
        }

        /// <summary>The command of the close button at the right of the ribbon's tab row.</summary>
        public ICommand CloseDocumentCommand
        {
            get { return (ICommand)GetValue(CloseDocumentCommandProperty); }
            set { SetValue(CloseDocumentCommandProperty, value); }
        }

        /// <summary>Relays ToolTipOpening of the elements inside the ribbon (sender: the ribbon).</summary>
        public event EventHandler<DelegateEventArgs<ToolTipEventArgs>> RibbonToolTipOpening;

        #endregion

        #region Screens

        /// <summary>The open screens (all of them when predicate is null), in tab order.</summary>
        public IEnumerable<ScreenContentControl> SelectScreens(Func<ScreenContentControl, bool> predicate = null)
        {
            return ScreenManager.Screens.Where(s => predicate == null || predicate(s)).ToList();
        }

        /// <summary>The first open screen that matches, or null.</summary>
        public ScreenContentControl FindScreen(Func<ScreenContentControl, bool> predicate)
        {
            return ScreenManager.Screens.FirstOrDefault(predicate);
        }

        /// <summary>Closes the screen unless OnScreenClosing cancels it.</summary>
        public void CloseScreen(ScreenContentControl screen)
        {
            CloseScreenCore(screen, false);
        }

        public void CloseScreens(Func<ScreenContentControl, bool> predicate)
        {
            foreach (ScreenContentControl screen in SelectScreens(predicate))
                CloseScreenCore(screen, false);
        }

        public void CloseAllScreens()
        {
            CloseScreens(null);
        }

        /// <summary>Closes every screen; a cancel in OnScreenClosing is ignored.</summary>
        public void ForceCloseAllScreens()
        {
            foreach (ScreenContentControl screen in SelectScreens())
                CloseScreenCore(screen, true);
        }

        /// <summary>
        /// Shows the screen that args names: an open one when ReuseExisting finds it, else a new one made
        /// by the factory, in a new tab or in place of the active screen (see CreateNewTab).
        /// </summary>
        public void ShowScreen(ShowScreenEventArgs args)
        {
            ShowScreenCore(args, null);
        }

        #endregion

        #region Overridables

        protected virtual void OnActiveScreenChanged(ScreenContentControl oldScreen, ScreenContentControl newScreen)
        {
        }

        protected virtual void OnScreenClosing(ScreenContentControl screen, CancelEventArgs args)
        {
        }

        protected virtual void OnScreenClosed(ScreenContentControl screen)
        {
        }

        /// <summary>Called once, when the window is first loaded.</summary>
        protected virtual void OnFirstLoad()
        {
        }

        /// <summary>Lets the window add content at the right end of the ribbon's tab row.</summary>
        protected virtual void CustomizeRibbonPostTabContent(StackPanel panel)
        {
        }

        #endregion

        #region Navigation history

        internal void NavigateBackward()
        {
            Navigate(true);
        }

        internal void NavigateForward()
        {
            Navigate(false);
        }

        private void Navigate(bool bBackward)
        {
            ScreenContentControl active = ActiveScreen;
            if (active == null)
                return;
            List<ScreenNavigationHistoryItem> from = bBackward ? active.BackwardHistory : active.ForwardHistory;
            List<ScreenNavigationHistoryItem> to = bBackward ? active.ForwardHistory : active.BackwardHistory;
            if (from.Count == 0)
                return;
            ScreenNavigationHistoryItem item = from[from.Count - 1];
            ScreenContentControl screen = CreateScreen(item.ScreenFactoryKey, item.ScreenSubject, null);
            if (!string.IsNullOrEmpty(item.Header))
                screen.Header = item.Header;
            List<ScreenNavigationHistoryItem> newFrom = bBackward ? screen.BackwardHistory : screen.ForwardHistory;
            List<ScreenNavigationHistoryItem> newTo = bBackward ? screen.ForwardHistory : screen.BackwardHistory;
            newFrom.AddRange(from.Take(from.Count - 1));
            newTo.AddRange(to);
            newTo.Add(active.ToHistoryItem());
            ReplaceScreen(active, screen);
        }

        #endregion

        #region Layout

        /// <summary>This window's layout: placement, ribbon, screens and activation bar.</summary>
        internal XElement SaveLayout()
        {
            var layout = new XElement("Window",
                new XAttribute("Left", Left.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Top", Top.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Width", ActualWidth.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Height", ActualHeight.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("State", WindowState.ToString()));
            if (Ribbon != null)
            {
                layout.Add(new XAttribute("RibbonMinimized", Ribbon.IsMinimized));
                if (Ribbon.SelectedTab != null)
                    layout.Add(new XAttribute("SelectedTab", Ribbon.SelectedTab.Name));
            }
            foreach (ScreenContentControl screen in SelectScreens())
            {
                ScreenState state = screen.SaveState();
                var element = new XElement("Screen",
                    new XAttribute("Key", state.ScreenFactoryKey ?? ""),
                    new XAttribute("Header", state.Header ?? ""),
                    new XAttribute("IsDocument", state.IsDocumentScreen),
                    new XAttribute("Active", screen == ActiveScreen));
                // A screen whose subject or state cannot be written is not kept.
                if (AddValue(element, "Subject", state.ScreenSubject) && AddValue(element, "State", state.PersistedContent))
                    layout.Add(element);
            }
            object activation = ContentHost.ActivationContent;
            if (activation != null)
            {
                var element = new XElement("Activation", new XAttribute("Type", activation.GetType().AssemblyQualifiedName));
                var persist = activation as IWorkspacePersist;
                if (persist == null || AddValue(element, "State", persist.Save()))
                    layout.Add(element);
            }
            return layout;
        }

        /// <summary>Re-applies a layout made by SaveLayout: screens are opened again through their factories.</summary>
        internal void RestoreLayout(XElement layout)
        {
            double d;
            if (double.TryParse((string)layout.Attribute("Left"), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                Left = d;
            if (double.TryParse((string)layout.Attribute("Top"), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                Top = d;
            if (double.TryParse((string)layout.Attribute("Width"), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d > 0)
                Width = d;
            if (double.TryParse((string)layout.Attribute("Height"), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d > 0)
                Height = d;
            WindowState state;
            if (Enum.TryParse((string)layout.Attribute("State"), out state))
                WindowState = state;
            if (Ribbon != null)
            {
                Ribbon.IsMinimized = (bool?)layout.Attribute("RibbonMinimized") ?? false;
                RibbonTabItem tab = Ribbon.Tabs.FirstOrDefault(t => t.Name == (string)layout.Attribute("SelectedTab"));
                if (tab != null && tab.Visibility == Visibility.Visible)
                    Ribbon.SelectedTab = tab;
            }

            ScreenContentControl active = null;
            foreach (XElement element in layout.Elements("Screen"))
            {
                string sKey = (string)element.Attribute("Key");
                object subject, persisted;
                if (ScreenManager.ScreenFactoryCatalog.FindScreenFactory(sKey) == null || !ReadValue(element, "Subject", out subject) || !ReadValue(element, "State", out persisted))
                    continue;
                var saved = new ScreenState
                {
                    ScreenFactoryKey = sKey,
                    ScreenSubject = subject,
                    Header = (string)element.Attribute("Header"),
                    IsDocumentScreen = (bool?)element.Attribute("IsDocument") ?? false,
                    PersistedContent = persisted
                };
                ScreenContentControl screen = ShowScreenCore(new ShowScreenEventArgs { ScreenFactoryKey = sKey, ScreenSubject = subject, CreateNewTab = true }, saved);
                if ((bool?)element.Attribute("Active") == true)
                    active = screen;
            }
            if (active != null)
                ScreenManager.Activate(active);

            XElement activation = layout.Element("Activation");
            Type type = activation != null ? Type.GetType((string)activation.Attribute("Type"), false) : null;
            if (type != null)
            {
                if (ContentHost.ActivationContent == null || ContentHost.ActivationContent.GetType() != type)
                    ContentHost.ActivationContent = m_Container != null ? m_Container.Resolve(type) : Activator.CreateInstance(type);
                object value;
                var persist = ContentHost.ActivationContent as IWorkspacePersist;
                if (persist != null && ReadValue(activation, "State", out value) && value != null)
                    persist.Restore(value);
            }
        }

        /// <summary>Adds value, XML-serialized, as the child name of parent; false if it cannot be serialized.</summary>
        private static bool AddValue(XElement parent, string name, object value)
        {
            if (value == null)
                return true;
            try
            {
                var writer = new StringWriter(CultureInfo.InvariantCulture);
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                parent.Add(new XElement(name, new XAttribute("Type", value.GetType().AssemblyQualifiedName), new XCData(writer.ToString())));
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Reads a value written by AddValue (null when absent); false if its type is not found.</summary>
        private static bool ReadValue(XElement parent, string name, out object value)
        {
            value = null;
            XElement element = parent.Element(name);
            if (element == null)
                return true;
            Type type = Type.GetType((string)element.Attribute("Type"), false);
            if (type == null)
                return false;
            value = new XmlSerializer(type).Deserialize(new StringReader(element.Value));
            return true;
        }

        #endregion

        #region Implementation

        private void OnRibbonChanged(XamRibbon oldRibbon, XamRibbon newRibbon)
        {
            if (oldRibbon != null)
            {
                oldRibbon.Tabs.Remove(m_ViewTab);
                oldRibbon.TabItemAreaToolbar = null;
            }
            m_RibbonHost.Content = newRibbon;
            if (newRibbon != null)
            {
                // The View tab goes after the window's own tabs: it is added once the window is loaded.
                if (m_bLoaded)
                    newRibbon.Tabs.Add(m_ViewTab);
                newRibbon.TabItemAreaToolbar = m_PostTabPanel;
            }
        }

        private void OnShellLoaded(object sender, RoutedEventArgs e)
        {
            if (m_bLoaded)
                return;
            m_bLoaded = true;
            if (Ribbon != null && !Ribbon.Tabs.Contains(m_ViewTab))
                Ribbon.Tabs.Add(m_ViewTab);
            m_NewWindowTool.IsEnabled = CommonShellPreferences.MultipleMainWindowsEnabled && m_Application != null;
            CustomizeRibbonPostTabContent(m_PostTabPanel);
            if (m_Container != null)
                foreach (TreeNavigatorView view in m_Container.ResolveAll<TreeNavigatorView>())
                    NavigatorBar.AddNavigatorView(view);
            OnFirstLoad();
            if (InitialScreenDisplayAction != null && !SelectScreens().Any())
                InitialScreenDisplayAction();
        }

        private void OnShellClosed(object sender, EventArgs e)
        {
            EventAggregator.GetEvent<ShowScreenEvent>().Unsubscribe(OnShowScreenEvent);
            if (m_Application != null)
                m_Application.Unregister(this);
            if (s_ActiveShell == this)
                s_ActiveShell = m_Application != null ? m_Application.Windows.FirstOrDefault() : null;
        }

        private void OnShowScreenEvent(ShowScreenEventArgs args)
        {
            if (s_ActiveShell == this)
                ShowScreen(args);
        }

        private ScreenContentControl ShowScreenCore(ShowScreenEventArgs args, ScreenState saved)
        {
            if (args.ReuseExisting == ShowScreenReuseOptions.ReuseIfEqualOrGreaterKeyAndName)
            {
                ScreenContentControl existing = FindScreen(s => string.Equals(s.ScreenFactoryKey, args.ScreenFactoryKey, StringComparison.OrdinalIgnoreCase)
                    && (Equals(s.ScreenSubject, args.ScreenSubject) || (HasOwnName(s.ScreenSubject) && HasOwnName(args.ScreenSubject) && s.ScreenSubject.ToString() == args.ScreenSubject.ToString())));
                if (existing != null)
                {
                    ScreenManager.Activate(existing);
                    return existing;
                }
            }
            ScreenContentControl screen = CreateScreen(args.ScreenFactoryKey, args.ScreenSubject, saved);
            ScreenContentControl active = ActiveScreen;
            if (!args.CreateNewTab && active != null)
            {
                screen.BackwardHistory.AddRange(active.BackwardHistory);
                screen.BackwardHistory.Add(active.ToHistoryItem());
                if (!ReplaceScreen(active, screen))
                    return null;
            }
            else
                ScreenManager.Add(screen);
            return screen;
        }

        /// <summary>The screen made by the factory of sKey, restored from saved when given.</summary>
        private ScreenContentControl CreateScreen(string sKey, object subject, ScreenState saved)
        {
            IScreenFactory factory = ScreenManager.ScreenFactoryCatalog.FindScreenFactory(sKey);
            if (factory == null)
                throw new InvalidOperationException("No screen factory is registered for \"" + sKey + "\".");
            object content = factory.CreateScreen(m_Container, subject, saved);
            ScreenContentControl screen = content as ScreenContentControl;
            if (screen == null)
            {
                // A subject class that has its own ToString names the tab; otherwise the factory key does.
                screen = new ScreenContentControl { Content = content, Header = HasOwnName(subject) ? subject.ToString() : sKey };
            }
            if (screen.ScreenFactoryKey == null)
                screen.ScreenFactoryKey = sKey;
            if (screen.ScreenSubject == null)
                screen.ScreenSubject = subject;
            if (saved != null)
            {
                if (!string.IsNullOrEmpty(saved.Header))
                    screen.Header = saved.Header;
                screen.IsDocumentScreen = saved.IsDocumentScreen;
                var persist = screen.Content as IWorkspacePersist;
                if (persist != null && saved.PersistedContent != null)
                    persist.Restore(saved.PersistedContent);
            }
            return screen;
        }

        /// <summary>Puts newScreen in the place of oldScreen unless OnScreenClosing cancels.</summary>
        private bool ReplaceScreen(ScreenContentControl oldScreen, ScreenContentControl newScreen)
        {
            var closing = new CancelEventArgs();
            OnScreenClosing(oldScreen, closing);
            if (closing.Cancel)
                return false;
            ScreenManager.Replace(oldScreen, newScreen);
            OnScreenClosed(oldScreen);
            UpdateActiveScreen();
            return true;
        }

        private bool CloseScreenCore(ScreenContentControl screen, bool bForce)
        {
            if (screen == null || screen.Manager != ScreenManager)
                return false;
            var closing = new CancelEventArgs();
            OnScreenClosing(screen, closing);
            if (closing.Cancel && !bForce)
                return false;
            ScreenManager.Remove(screen);
            OnScreenClosed(screen);
            UpdateActiveScreen();
            return true;
        }

        private void UpdateActiveScreen()
        {
            ScreenContentControl newScreen = ActiveScreen;
            if (newScreen != m_ActiveScreen)
            {
                ScreenContentControl oldScreen = m_ActiveScreen;
                m_ActiveScreen = newScreen;
                OnActiveScreenChanged(oldScreen, newScreen);
            }
            m_BackwardTool.NavigationHistory.Clear();
            foreach (ScreenNavigationHistoryItem item in ActiveBackwardNavigationHistory)
                m_BackwardTool.NavigationHistory.Add(item);
            m_ForwardTool.NavigationHistory.Clear();
            foreach (ScreenNavigationHistoryItem item in ActiveForwardNavigationHistory)
                m_ForwardTool.NavigationHistory.Add(item);
        }

        /// <summary>Whether subject's class gives it a name of its own (overrides ToString).</summary>
        private static bool HasOwnName(object subject)
        {
            return subject != null && subject.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object);
        }

        private static void OnAnyToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var element = sender as Visual;
            var window = element != null ? GetWindow(element) as CommonShellWindow : null;
            if (window == null || window.Ribbon == null || !window.Ribbon.IsAncestorOf(element))
                return;
            EventHandler<DelegateEventArgs<ToolTipEventArgs>> handler = window.RibbonToolTipOpening;
            if (handler != null)
                handler(window.Ribbon, new DelegateEventArgs<ToolTipEventArgs>(e));
        }

        #endregion
    }
}
