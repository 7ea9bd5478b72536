namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// The kind of a message box message.
    /// </summary>
    public enum MessageType
    {
        Information,
        Warning,
        Error,
        Question
    }
}
