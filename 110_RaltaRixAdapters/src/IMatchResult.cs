/*
 * Mutable result of a match attempt: whether it matched, which rule was involved and which target.
 */
namespace RaltaRix.Adapters
{
    public interface IMatchResult
    {
        bool IsMatch { get; set; }
        IMatchRule MatchRule { get; set; }
        ITarget Target { get; set; }
    }
}
