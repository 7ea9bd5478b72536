/*
 * Minimal automation target contract: a read-only unique id string.
 */
namespace RaltaRix.Adapters;

public interface ITargetBase
{
    string UniqueId
    {
        get;
    }
}
