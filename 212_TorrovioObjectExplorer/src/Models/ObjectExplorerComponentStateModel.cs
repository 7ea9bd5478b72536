/*
 * Pairs a component name with whether its tree node is expanded.
 */
namespace Torrovio.ObjectExplorer.Models;

public class ObjectExplorerComponentStateModel
{
    #region Properties

    public string Name { get; set; }

    public bool IsExpanded { get; set; }

    #endregion
}
