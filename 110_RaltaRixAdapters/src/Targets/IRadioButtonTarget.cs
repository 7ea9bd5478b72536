namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A radio button; its checked state and events are those of <see cref="ICheckControlTarget"/>.
    /// </summary>
    [NormalizedEventsName("Radio Button")]
    public interface IRadioButtonTarget : ICheckControlTarget
    {
    }
}
