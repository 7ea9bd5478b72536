/*
 * Declares expanding a category by type name, optionally to a level, plus a SelectionChanged
 * event.
 */
namespace Torrovio.Design.Services;

public interface IObjectExplorerUIService
{
    event ObjectExplorerEventHandler SelectionChanged;

    void ExpandCategory(string type);
    void ExpandCategory(string type, int level);
}
