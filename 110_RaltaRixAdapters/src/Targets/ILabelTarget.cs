namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A static text label.
    /// </summary>
    [NormalizedEventsName("Label")]
    public interface ILabelTarget : IControlTarget
    {
    }
}
