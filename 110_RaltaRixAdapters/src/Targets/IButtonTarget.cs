namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A push button; its click and text are those of <see cref="IControlTarget"/>.
    /// </summary>
    [NormalizedEventsName("Button")]
    public interface IButtonTarget : IControlTarget
    {
    }
}
