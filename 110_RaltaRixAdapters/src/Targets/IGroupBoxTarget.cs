namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A group box: a captioned frame that holds other controls.
    /// </summary>
    [NormalizedEventsName("Group Box")]
    public interface IGroupBoxTarget : IControlTarget
    {
    }
}
