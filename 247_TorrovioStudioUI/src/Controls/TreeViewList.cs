namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// The tree of an explorer's items (the object explorer's categories and components).
    /// </summary>
    public class TreeViewList : TorrovioTreeView
    {
    }
}
