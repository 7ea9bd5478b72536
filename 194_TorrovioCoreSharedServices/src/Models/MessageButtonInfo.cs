namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// A button of a message box: its text, its style and whether it is the default button.
    /// </summary>
    public class MessageButtonInfo
    {
        public string Content { get; set; }

        public ButtonStyle Style { get; set; }

        public bool IsDefault { get; set; }
    }
}
