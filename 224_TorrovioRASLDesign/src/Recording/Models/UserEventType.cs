/*
 * Kinds of user interaction, from clicks and value changes to focus.
 */
namespace Torrovio.RASL.Design.Recording.Models;

public enum UserEventType
{
    Click,
    ValueChanged,
    Copy,
    Paste,
    SelectionChanged,
    Focused
}
