using RaltaRix.Design;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Interface for match states change service. Responsible for providing recording acceptor with a change to be recorded.
/// </summary>
public interface IMatchStateChangeService
{
    /// <summary>
    /// Marks a change of match state for recording by accepting a definition of the change.
    /// </summary>
    /// <param name="compId">An ID of the control that's undergoing the change.</param>
    /// <param name="keyId">The key ID (name) of the changed match state.</param>
    void MatchStateRenamed(ComponentIdentity compId, string keyId);

    /// <summary>
    /// Gets code statements that are using requested match state.
    /// </summary>
    /// <param name="compId"></param>
    /// <param name="keyId"></param>
    /// <returns></returns>
    IEnumerable<string> GetUsagesForMatchState(ComponentIdentity compId, string keyId);
}
