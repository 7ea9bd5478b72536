namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// An image or picture element.
    /// </summary>
    [NormalizedEventsName("Image")]
    public interface IImageTarget : IControlTarget
    {
    }
}
