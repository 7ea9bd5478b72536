namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A check box; its checked state and events are those of <see cref="ICheckControlTarget"/>.
    /// </summary>
    [NormalizedEventsName("Check Box")]
    public interface ICheckBoxTarget : ICheckControlTarget
    {
    }
}
