namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A panel: a control that holds other controls in the control tree.
    /// </summary>
    [NormalizedEventsName("Panel")]
    public interface IPanelTarget : IControlTarget
    {
    }
}
