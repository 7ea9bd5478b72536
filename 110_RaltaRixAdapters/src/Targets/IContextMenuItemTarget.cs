namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// An item of a context (shortcut) menu; it is a menu item.
    /// </summary>
    [NormalizedEventsName("Context Menu Item")]
    public interface IContextMenuItemTarget : IMenuItemTarget
    {
    }
}
