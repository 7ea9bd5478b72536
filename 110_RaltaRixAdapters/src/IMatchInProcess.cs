/*
 * A match control that, given a target provider, can both test for a match and find its matching
 * target in process.
 */
namespace RaltaRix.Adapters
{
    public interface IMatchInProcess : IMatchControl
    {
        ITarget FindMatchingTargetInProcess(ITargetProvider provider);
        bool MatchInProcess(ITargetProvider provider);
    }
}
