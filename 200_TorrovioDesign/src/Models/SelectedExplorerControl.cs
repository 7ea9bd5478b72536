/*
 * Which explorer pane is selected; ObjectExplorer is 0, the default.
 */
namespace Torrovio.Design.Models
{
    public enum SelectedExplorerControl
    {
        ObjectExplorer,
        Toolbox
    }
}
