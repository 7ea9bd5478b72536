namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// The look of a message box button; when all buttons are <see cref="None"/> no style is merged.
    /// </summary>
    public enum ButtonStyle
    {
        None,
        Accent
    }
}
