/*
 * Declares a service that reports how many query conditions a MatchControl has.
 */
using RaltaRix.Adapters;

namespace Torrovio.Applications.Services
{
    public interface IRuntimeQueryModelLoaderService
    {
        int GetConditionCount(MatchControl control);
    }
}
