namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// The property grid beside a design view's designer.
    /// </summary>
    public class PropertyGridPane : DesignPane
    {
        public PropertyGridPane() : base(AnchorType.PropertyGrid)
        {
        }
    }
}
