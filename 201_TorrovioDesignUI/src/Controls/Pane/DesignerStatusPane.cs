namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// The status line under a design view's designer, left to right.
    /// </summary>
    public class DesignerStatusPane : DesignPane
    {
        public DesignerStatusPane() : base(AnchorType.DesignerStatus)
        {
            ItemsPanel = HorizontalPanel();
        }
    }
}
