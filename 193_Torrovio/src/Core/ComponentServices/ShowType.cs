namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// The view that asks <see cref="IHierarchyHelperService.CanShow"/> whether a component is shown in it.
    /// </summary>
    public enum ShowType
    {
        ObjectExplorer,
        PropertyViewer
    }
}
