namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A panel whose content scrolls.
    /// </summary>
    public interface IScrollablePanelTarget : IPanelTarget, IScrollableControlTarget
    {
    }
}
