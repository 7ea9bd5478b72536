/*
 * Names the features that IObjectExplorerCapabilitiesService.SupportsFeature is asked about.
 */
namespace Torrovio.RaltaRix.Design;

public enum ObjectExplorerFeature
{
    FindUsages,
    CreateTypeExtension,
    CreateComponentExtension,
    HideShow,
    DragDrop,
    MatchStatus,
    HideOnSingleChild,
    PropertyGridEditor
}
