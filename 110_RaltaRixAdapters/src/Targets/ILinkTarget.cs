namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A link (hyperlink) element.
    /// </summary>
    [NormalizedEventsName("Link")]
    public interface ILinkTarget : IControlTarget
    {
    }
}
