using System.Windows.Controls;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// One explorer of the workspace view: its place in the order, its name, its content and its properties control.
    /// </summary>
    public class ExplorerInfo
    {
        public ExplorerInfo(int displayOrder, KnownExplorerType explorerType, string displayName, bool addItemToProject)
        {
            DisplayOrder = displayOrder;
            ExplorerType = explorerType;
            DisplayName = displayName;
            AddItemToProject = addItemToProject;
        }

        public int DisplayOrder { get; }

        public KnownExplorerType ExplorerType { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Whether items added while this explorer is selected go to the project.
        /// </summary>
        public bool AddItemToProject { get; }

        public ContentControl Content { get; set; }

        public ContentControl PropertiesControl { get; set; }

        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// The explorers the workspace view knows.
    /// </summary>
    public enum KnownExplorerType
    {
        None
    }
}
