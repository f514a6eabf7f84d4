using System.Collections.ObjectModel;

namespace BelneLia.AlbeDex.UI.Infrastructure
{
    /// <summary>A node of the project's node model (AOLGUIUtils.CreateNodeModel): its text, the screen it opens and its children.</summary>
    public class AOLConfigNode
    {
        public AOLConfigNode()
        {
            Children = new ObservableCollection<AOLConfigNode>();
        }

        public string Text { get; set; } = "";
        /// <summary>The screen the node opens (AOLGUIUtils.ShowSpecificScreen); null for a node that only groups others.</summary>
        public AOLShowSpecNode SpecNode { get; set; }
        public ObservableCollection<AOLConfigNode> Children { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
