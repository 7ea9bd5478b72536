namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// The toolbar of a design view: its elements left to right; an element without an anchor is the designer's own.
    /// </summary>
    public class ToolbarPane : DesignPane
    {
        public ToolbarPane() : base(AnchorType.ToolbarCustom)
        {
            ItemsPanel = HorizontalPanel();
        }
    }
}
