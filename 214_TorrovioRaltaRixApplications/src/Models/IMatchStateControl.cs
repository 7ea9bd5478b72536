/*
 * A component that exposes its match-state collection, adds root states and removes entries by
 * component id.
 */
using System.ComponentModel;

namespace Torrovio.RaltaRix.Applications.Models
{
    public interface IMatchStateControl : IComponent
    {
        MatchStateDictionary GetMatchStates();
        void AddMatchState(RootMatchState state);
        void RemoveMatchState(string compId);
    }
}
