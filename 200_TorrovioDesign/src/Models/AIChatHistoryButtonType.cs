/*
 * Kinds of chat history button; Dynamic is the zero default.
 */
namespace Torrovio.Design.Models
{
    public enum AIChatHistoryButtonType
    {
        Dynamic = 0,
        Tile,
        More
    }
}
