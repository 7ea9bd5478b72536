namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// A menu item of a virtual menu bar or of another virtual menu item.
    /// </summary>
    public interface IVirtualMenuItemTarget : ITarget
    {
        /// <summary>
        /// The menu items directly below this one.
        /// </summary>
        IVirtualMenuItemTarget[] Items { get; }
    }
}
