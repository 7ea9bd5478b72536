/*
 * A capability that narrows a set of fuzzy matches to those it can handle.
 */
using System.Collections.Generic;
using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface IFuzzyMatchCapability : ICapability
    {
        IEnumerable<FuzzyMatchInfo> FilterFuzzyMatches(IEnumerable<FuzzyMatchInfo> fuzzyMatches);
    }
}
