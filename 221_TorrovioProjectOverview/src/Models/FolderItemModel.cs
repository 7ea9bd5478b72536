/*
 * Represents a folder node in the event explorer, with a bindable path and the two flags that the
 * base class's CompareTo uses to order folders.
 */
namespace Torrovio.ProjectOverview.Models
{
    public class FolderItemModel : EventExplorerItemModel
    {
        private string mPath;

        public FolderItemModel() => this.ItemType = EventExplorerItemType.Folder;

        /// <summary>
        /// Never assigned, so it always reports false.
        /// </summary>
        public override bool IsAutoExpandable { get; }

        public string Path
        {
            get => this.mPath;
            set
            {
                this.mPath = value;
                this.RaisePropertyChanged(nameof (Path));
            }
        }

        public bool IsSpecialFolder { get; set; }

        public bool IsFileContainer { get; set; }
    }
}
