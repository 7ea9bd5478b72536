/*
 * Exposes two read-only flags: one for replacing match rules when cloning, and one for removing
 * ghosts.
 */
namespace RaltaRix.Adapters.Xray
{
    /// <summary>
	/// Interface to provide functionality of Xray control
	/// </summary>
	public interface IXrayControl
	{
        bool ReplaceMatchRulesWhenCloning { get; }

        bool ShouldRemoveGhost { get; }
	}
}
