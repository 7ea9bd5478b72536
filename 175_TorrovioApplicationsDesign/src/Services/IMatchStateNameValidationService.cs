namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Interface responsible for validating MatchStates name
/// </summary>
public interface IMatchStateNameValidationService
{
    /// <summary>
    /// Validates if the MatchState name is ok
    /// </summary>
    /// <param name="proposedName"></param>
    /// <param name="matchStates"></param>
    /// <param name="errorMessage"></param>
    /// <returns>True if MatchState name is valid</returns>
    public bool Validate(string proposedName, IEnumerable<string> matchStates, out string errorMessage);
}
