/*
 * Summarizes an item's match state as computed by ObjectExplorerItemModel.Match.
 */
namespace Torrovio.ObjectExplorer.Models;

public enum MatchStatus
{
    None = 0,

    // Match found is one
    Matched = 1,

    // Match found is more than one
    MatchedMultiple = 2,

    // Match found with keys option
    MatchedClone = 3
}
