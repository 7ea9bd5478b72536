namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// The explorer beside a design view's designer (its preview, palette and toolbox are anchored parts of it).
    /// </summary>
    public class ExplorerPane : DesignPane
    {
        public ExplorerPane() : base(AnchorType.Explorer)
        {
        }
    }
}
