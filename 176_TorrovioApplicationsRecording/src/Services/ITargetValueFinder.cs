/*
 * Declares a contract for reading a named value member from a recording target.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;

namespace Torrovio.Applications.Recording.Services
{
    public interface ITargetValueFinder
    {
        // Finds a value field of the provided target and returns the value
        object FindValue(ITarget target, string valueMember);
    }
}
