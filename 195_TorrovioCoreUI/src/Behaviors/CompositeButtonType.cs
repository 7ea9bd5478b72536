namespace Torrovio.Core.UI.Behaviors
{
    /// <summary>
    /// Which parts a composite (button with drop down) button shows.
    /// </summary>
    public enum CompositeButtonType
    {
        ButtonOnly
    }
}
