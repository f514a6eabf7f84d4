// Stand-in for the Infragistics WPF controls (Infragistics.Windows.*, v10.3), which no registry serves:
// the ribbon, its tools, the combo editor and the outlook-bar parts, each a plain WPF control.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon.Events;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// The first element below parent (visual or logical tree, breadth first) whose Name is
        /// name; null if there is none.
        /// </summary>
        public static DependencyObject GetDescendantFromName(DependencyObject parent, string name)
        {
            if (parent == null || string.IsNullOrEmpty(name))
                return null;
            var seen = new HashSet<DependencyObject> { parent };
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                var children = new List<DependencyObject>();
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                        children.Add(VisualTreeHelper.GetChild(current, i));
                children.AddRange(LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>());
                foreach (DependencyObject child in children)
                {
                    if (!seen.Add(child))
                        continue;
                    FrameworkElement fe = child as FrameworkElement;
                    if (fe != null && fe.Name == name)
                        return fe;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>The logical parent of d, or else its visual parent.</summary>
        internal static DependencyObject GetParent(DependencyObject d)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(d);
            if (parent == null && d is Visual)
                parent = VisualTreeHelper.GetParent(d);
            return parent;
        }
    }
}

namespace Infragistics.Windows.Editors
{
    /// <summary>A combo box that also raises SelectedItemChanged with the old and the new item.</summary>
    public class XamComboEditor : ComboBox
    {
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(XamComboEditor));

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldItem, SelectedItem, SelectedItemChangedEvent));
        }
    }
}

namespace Infragistics.Windows.Ribbon.Events
{
    public class GalleryItemEventArgs : EventArgs
    {
        public GalleryItemEventArgs(GalleryItem item)
        {
            Item = item;
        }

        public GalleryItem Item { get; private set; }
    }

    public class RibbonTabItemSelectedEventArgs : EventArgs
    {
        public RibbonTabItemSelectedEventArgs(RibbonTabItem oldSelectedRibbonTabItem, RibbonTabItem newSelectedRibbonTabItem)
        {
            NewSelectedRibbonTabItem = newSelectedRibbonTabItem;
        }

        public RibbonTabItem NewSelectedRibbonTabItem { get; private set; }
    }
}

namespace Infragistics.Windows.Ribbon
{
    /// <summary>Where a ribbon tool sits.</summary>
    public enum ToolLocation
    {
        Unknown,
        Ribbon,
        ApplicationMenu
    }

    /// <summary>
    /// The ribbon: a row of tabs (Tabs, the XAML content), each holding ribbon groups of tools, with
    /// the application menu at the left of the tab row and TabItemAreaToolbar at its right.
    /// </summary>
    [ContentProperty("Tabs")]
    public class XamRibbon : ContentControl
    {
        public static readonly DependencyProperty SelectedTabProperty = DependencyProperty.Register(
            "SelectedTab", typeof(RibbonTabItem), typeof(XamRibbon), new PropertyMetadata(null, (d, e) => ((XamRibbon)d).OnSelectedTabChanged((RibbonTabItem)e.OldValue, (RibbonTabItem)e.NewValue)));

        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            "IsMinimized", typeof(bool), typeof(XamRibbon), new PropertyMetadata(false, (d, e) => ((XamRibbon)d).UpdateMinimized()));

        private readonly TabControl m_TabControl = new TabControl { Padding = new Thickness(2) };
        private readonly ContentControl m_MenuHost = new ContentControl { VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(2, 2, 4, 0) };
        private readonly ContentControl m_TabAreaHost = new ContentControl { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private ApplicationMenu2010 m_ApplicationMenu;
        private object m_TabItemAreaToolbar;

        public XamRibbon()
        {
            Tabs = new ObservableCollection<RibbonTabItem>();
            Tabs.CollectionChanged += Tabs_CollectionChanged;
            m_TabControl.SelectionChanged += TabControl_SelectionChanged;
            var tabArea = new Grid();
            tabArea.Children.Add(m_TabControl);
            tabArea.Children.Add(m_TabAreaHost);
            var root = new DockPanel();
            DockPanel.SetDock(m_MenuHost, Dock.Left);
            root.Children.Add(m_MenuHost);
            root.Children.Add(tabArea);
            Content = root;
        }

        /// <summary>The tabs, in display order.</summary>
        public ObservableCollection<RibbonTabItem> Tabs { get; private set; }

        public RibbonTabItem SelectedTab
        {
            get { return (RibbonTabItem)GetValue(SelectedTabProperty); }
            set { SetValue(SelectedTabProperty, value); }
        }

        /// <summary>True shows only the tab row, without the tabs' groups.</summary>
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        /// <summary>The application (File) menu shown at the left of the tabs.</summary>
        public ApplicationMenu2010 ApplicationMenu2010
        {
            get { return m_ApplicationMenu; }
            set { m_ApplicationMenu = value; m_MenuHost.Content = value; }
        }

        /// <summary>Content shown at the right end of the tab row.</summary>
        public object TabItemAreaToolbar
        {
            get { return m_TabItemAreaToolbar; }
            set { m_TabItemAreaToolbar = value; m_TabAreaHost.Content = value; }
        }

        /// <summary>Raised when another tab becomes the selected one.</summary>
        public event EventHandler<RibbonTabItemSelectedEventArgs> RibbonTabItemSelected;

        /// <summary>Where the tool d sits: in a ribbon group, in the application menu, or Unknown for anything that is not a tool.</summary>
        public static ToolLocation GetLocation(DependencyObject d)
        {
            if (!(d is ButtonTool || d is ToggleButtonTool || d is CheckBoxTool || d is ComboEditorTool || d is GalleryTool))
                return ToolLocation.Unknown;
            for (DependencyObject p = Utilities.GetParent(d); p != null; p = Utilities.GetParent(p))
            {
                if (p is ApplicationMenu2010)
                    return ToolLocation.ApplicationMenu;
                if (p is RibbonGroup || p is XamRibbon)
                    return ToolLocation.Ribbon;
            }
            return ToolLocation.Unknown;
        }

        private void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                        m_TabControl.Items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object tab in e.OldItems)
                        m_TabControl.Items.Remove(tab);
                    break;
                default:
                    m_TabControl.Items.Clear();
                    foreach (RibbonTabItem tab in Tabs)
                        m_TabControl.Items.Add(tab);
                    break;
            }
            UpdateMinimized();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of combo boxes inside the tabs bubble up to here as well.
            if (e.OriginalSource == m_TabControl)
                SelectedTab = m_TabControl.SelectedItem as RibbonTabItem;
        }

        private void OnSelectedTabChanged(RibbonTabItem oldTab, RibbonTabItem newTab)
        {
            if (m_TabControl.SelectedItem != newTab)
                m_TabControl.SelectedItem = newTab;
            EventHandler<RibbonTabItemSelectedEventArgs> handler = RibbonTabItemSelected;
            if (handler != null)
                handler(this, new RibbonTabItemSelectedEventArgs(oldTab, newTab));
        }

        private void UpdateMinimized()
        {
            foreach (RibbonTabItem tab in Tabs)
                tab.GroupsPanel.Visibility = IsMinimized ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>A ribbon tab: its groups (the XAML content) side by side.</summary>
    [ContentProperty("RibbonGroups")]
    public class RibbonTabItem : TabItem
    {
        internal readonly StackPanel GroupsPanel = new StackPanel { Orientation = Orientation.Horizontal, MinHeight = 70 };

        public RibbonTabItem()
        {
            RibbonGroups = new ObservableCollection<RibbonGroup>();
            RibbonGroups.CollectionChanged += (s, e) =>
            {
                GroupsPanel.Children.Clear();
                foreach (RibbonGroup group in RibbonGroups)
                    GroupsPanel.Children.Add(group);
            };
            Content = GroupsPanel;
        }

        public ObservableCollection<RibbonGroup> RibbonGroups { get; private set; }
    }

    /// <summary>A group of tools (its Items) with its caption below them.</summary>
    public class RibbonGroup : ItemsControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            "Caption", typeof(string), typeof(RibbonGroup), new PropertyMetadata(""));

        public RibbonGroup()
        {
            var caption = new FrameworkElementFactory(typeof(TextBlock));
            caption.SetValue(DockPanel.DockProperty, Dock.Bottom);
            caption.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            caption.SetValue(TextBlock.ForegroundProperty, Brushes.DimGray);
            caption.SetBinding(TextBlock.TextProperty, new Binding("Caption") { RelativeSource = RelativeSource.TemplatedParent });
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(caption);
            dock.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(4, 2, 4, 2));
            border.AppendChild(dock);
            Template = new ControlTemplate(typeof(RibbonGroup)) { VisualTree = border };
            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Vertical);
            panel.SetValue(FrameworkElement.MaxHeightProperty, 66.0);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }

        public string Id { get; set; }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }

    /// <summary>A ribbon button; Caption is its text. Like every ribbon tool it takes no keyboard focus.</summary>
    public class ButtonTool : Button
    {
        public ButtonTool()
        {
            Focusable = false;
        }

        public string Id { get; set; }

        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>A ribbon toggle button; Caption is its text. Like every ribbon tool it takes no keyboard focus.</summary>
    public class ToggleButtonTool : ToggleButton
    {
        public ToggleButtonTool()
        {
            Focusable = false;
        }

        public string Id { get; set; }

        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>A ribbon check box; Caption is its text. Like every ribbon tool it takes no keyboard focus.</summary>
    public class CheckBoxTool : CheckBox
    {
        public CheckBoxTool()
        {
            Focusable = false;
        }

        public string Id { get; set; }

        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>A combo box on the ribbon.</summary>
    public class ComboEditorTool : XamComboEditor
    {
        public string Id { get; set; }
    }

    /// <summary>Tools side by side, as one block.</summary>
    public class ButtonGroup : StackPanel
    {
        public ButtonGroup()
        {
            Orientation = Orientation.Horizontal;
        }
    }

    /// <summary>Tools laid out left to right, wrapping.</summary>
    public class ToolHorizontalWrapPanel : WrapPanel
    {
    }

    /// <summary>An entry of a gallery; Key tells the entries apart, Text is shown.</summary>
    public class GalleryItem
    {
        public string Key { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Text) ? Key : Text;
        }
    }

    /// <summary>A gallery: its GalleryItems (Items) as buttons; clicking one raises ItemClicked.</summary>
    public class GalleryTool : ItemsControl
    {
        public GalleryTool()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        public string Id { get; set; }

        public event EventHandler<GalleryItemEventArgs> ItemClicked;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Button { Margin = new Thickness(1), HorizontalContentAlignment = HorizontalAlignment.Left, Focusable = false };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is Button;
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            var item = ItemContainerGenerator.ItemFromContainer((DependencyObject)e.OriginalSource) as GalleryItem;
            EventHandler<GalleryItemEventArgs> handler = ItemClicked;
            if (item != null && handler != null)
                handler(this, new GalleryItemEventArgs(item));
        }
    }

    /// <summary>
    /// The application (File) menu: a button that opens a panel listing the Items (tools, separators
    /// and ApplicationMenu2010Items); a selected ApplicationMenu2010Item shows its content beside the list.
    /// </summary>
    [ContentProperty("Items")]
    public class ApplicationMenu2010 : ContentControl
    {
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ApplicationMenu2010));
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ApplicationMenu2010));

        private readonly ToggleButton m_Button = new ToggleButton { Content = "File", Padding = new Thickness(10, 2, 10, 2) };
        private readonly Popup m_Popup = new Popup { Placement = PlacementMode.Bottom, StaysOpen = false };
        private readonly StackPanel m_List = new StackPanel { Width = 180 };
        private readonly ContentControl m_Page = new ContentControl { Margin = new Thickness(8) };

        public ApplicationMenu2010()
        {
            Items = new ObservableCollection<FrameworkElement>();
            Items.CollectionChanged += (s, e) => BuildList();
            var panel = new DockPanel { Background = SystemColors.WindowBrush, MinWidth = 600, MinHeight = 400 };
            DockPanel.SetDock(m_List, Dock.Left);
            panel.Children.Add(m_List);
            panel.Children.Add(m_Page);
            m_Popup.Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
            m_Popup.PlacementTarget = m_Button;
            AddLogicalChild(m_Popup);
            m_Button.Checked += (s, e) => m_Popup.IsOpen = true;
            m_Button.Unchecked += (s, e) => m_Popup.IsOpen = false;
            // While the menu is open the button ignores the mouse, so the click that closes the menu does not reopen it.
            m_Popup.Opened += (s, e) =>
            {
                m_Button.IsHitTestVisible = false;
                RaiseEvent(new RoutedEventArgs(OpenedEvent, this));
            };
            m_Popup.Closed += (s, e) =>
            {
                m_Button.IsHitTestVisible = true;
                m_Button.IsChecked = false;
                RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
            };
            // A tool of the menu that is clicked closes the menu.
            m_List.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (!(e.OriginalSource is ToggleButton))
                    m_Popup.IsOpen = false;
            }));
            Content = m_Button;
        }

        public ObservableCollection<FrameworkElement> Items { get; private set; }

        public string Caption
        {
            get { return m_Button.Content as string; }
            set { m_Button.Content = value; }
        }


        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return new object[] { m_Button, m_Popup }.GetEnumerator(); }
        }

        private void BuildList()
        {
            m_List.Children.Clear();
            m_Page.Content = null;
            foreach (FrameworkElement element in Items)
            {
                var page = element as ApplicationMenu2010Item;
                if (page == null)
                {
                    m_List.Children.Add(element);
                    continue;
                }
                var selector = new ToggleButton { Content = page.Header, Margin = new Thickness(0, 1, 0, 1), HorizontalContentAlignment = HorizontalAlignment.Left };
                selector.Checked += (s, e) =>
                {
                    foreach (ToggleButton other in m_List.Children.OfType<ToggleButton>().Where(b => b != selector))
                        other.IsChecked = false;
                    m_Page.Content = page;
                };
                m_List.Children.Add(selector);
            }
        }
    }

    /// <summary>A page of the application menu: Header in the menu's list, Content beside it when selected.</summary>
    public class ApplicationMenu2010Item : HeaderedContentControl
    {
        public ApplicationMenu2010Item()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 8));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(header);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ApplicationMenu2010Item)) { VisualTree = dock };
        }
    }

    /// <summary>A line between entries of the application menu.</summary>
    public class ApplicationMenu2010Separator : Separator
    {
    }
}

namespace Infragistics.Windows.OutlookBar
{
    /// <summary>The area of an outlook bar that lists its groups (OutlookBarGroup items).</summary>
    public class GroupsPresenter : ItemsControl
    {
    }

    /// <summary>The area of an outlook bar that holds the groups' buttons below the groups.</summary>
    public class GroupOverflowArea : ItemsControl
    {
        public GroupOverflowArea()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A group of an outlook bar: a header that expands or collapses its content.</summary>
    public class OutlookBarGroup : Expander
    {
        public OutlookBarGroup()
        {
            IsExpanded = true;
        }
    }
}
