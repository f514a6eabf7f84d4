using System.Windows.Controls;

namespace BelneLia.AlbeDex.AOLControls.Interfaces
{
    /// <summary>Gives the help context id of a page or form (F1 opens the help at that id).</summary>
    public interface IAOLHelpProvider
    {
        int GetHelpContextID();
    }

    /// <summary>A page shown in a screen: its id (AOLRefreshPagesArgs.SourceId) and its refresh after a data change.</summary>
    public interface IAOLPage : IAOLHelpProvider
    {
        /// <summary>The page's id, compared with AOLRefreshPagesArgs.SourceId.</summary>
        int AOLPage { get; }

        /// <summary>Reads the page's data again and shows it.</summary>
        void RefreshPage();
    }

    /// <summary>A form (dialog or pane) that has help of its own.</summary>
    public interface IAOLHelpForm : IAOLHelpProvider
    {
    }

    /// <summary>A tabbed page that is not an IAOLPage: refreshed as a whole through UpdateForm.</summary>
    public abstract class AOLTabPage : UserControl
    {
        /// <summary>The page's id, compared with AOLRefreshPagesArgs.SourceId.</summary>
        public abstract int ID { get; }

        /// <summary>Reads the data of the page again (bRefresh: also the data of the tab not shown).</summary>
        public abstract string UpdateForm(bool bRefresh);
    }
}

namespace BelneLia.AlbeDex.AOLControls.TagScreens
{
    /// <summary>The tabs of the tags screen (pagConfig_Tags.ShowSelecedTab).</summary>
    public enum AOLScreenIndex
    {
        TagsDefinition = 0,
        TagsCIMIO = 1,
        TagsFormula = 2,
        TagsConditioning = 3,
        TagsTagsGridView = 4
    }
}
