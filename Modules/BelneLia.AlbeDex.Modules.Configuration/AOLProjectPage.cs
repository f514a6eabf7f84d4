/*
 * Shows AOLGUIUtils.NodeModel as a tree whose items are all expanded when they are created.
 * Double-click or Enter hands the selected node's SpecNode to AOLGUIUtils.ShowSpecificScreen,
 * which opens that node's screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.UI.Infrastructure;

namespace BelneLia.AlbeDex.Modules.Configuration
{
    /// <summary>The project overview: the project's node model as a tree; double-click (or Enter) on a node opens its screen.</summary>
    public class AOLProjectPage : UserControl
    {
        private readonly TreeView m_Tree = new TreeView { BorderThickness = new Thickness(0), Margin = new Thickness(4) };

        public AOLProjectPage()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            // Each AOLConfigNode shows its Text and takes its child items from Children, so the
            // tree nests as deep as the node model does.
            m_Tree.ItemTemplate = new HierarchicalDataTemplate(typeof(AOLConfigNode)) { ItemsSource = new Binding("Children"), VisualTree = text };
            var expand = new Style(typeof(TreeViewItem));
            // Sets every item container to expanded, so the whole tree opens without clicks.
            expand.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, true));
            m_Tree.ItemContainerStyle = expand;
            m_Tree.ItemsSource = AOLGUIUtils.NodeModel;
            m_Tree.MouseDoubleClick += (s, e) => OpenSelected();
            m_Tree.KeyDown += (s, e) => { if (e.Key == Key.Enter) OpenSelected(); };
            Content = m_Tree;
        }

        private void OpenSelected()
        {
            var theNode = m_Tree.SelectedItem as AOLConfigNode;
            // No selection, or a node without a SpecNode, such as a grouping node, does nothing.
            if (theNode != null && theNode.SpecNode != null)
                AOLGUIUtils.ShowSpecificScreen(theNode.SpecNode);
        }
    }
}
