/*
 * Declares match tracking for components, with events for matched and unmatched components and a
 * match count looked up by component id.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Torrovio.RaltaRix.Services
{
    public interface IMatchingStatusService
    {
        event ComponentEventHandler ComponentMatched;
        event ComponentEventHandler ComponentUnmatched;
        /// <summary>
        /// The number argument defaults to 1 when it is omitted.
        /// </summary>
        void Matched(IComponent component, int number = 1);
        void UnMatched(IComponent component);
        void UnMatched(IComponent component, bool forceUnmatch);
        int GetMatchCount(string compId);
    }
}
