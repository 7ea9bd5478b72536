namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// Shared by the items of a tree: the item the left mouse button is pressed on, until it is released.
    /// </summary>
    public class TorrovioTreeViewMousePreviewBehavior
    {
        public object PreviewedItem { get; set; }
    }
}
