using System.Collections.Generic;

using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Represents possibility that a source string matches a target string.
/// </summary>
public enum FuzzyMatchConfidence
{
    /// <summary>
    /// There is no confidence.
    /// </summary>
    None,
    /// <summary>
    /// A small level of confidence exists.
    /// </summary>
    Low,
    /// <summary>
    /// A moderate level of confidence exists.
    /// </summary>
    Medium,
    /// <summary>
    /// A large level of confidence exists.
    /// </summary>
    High,
    /// <summary>
    /// The source string and target string match exactly.
    /// </summary>
    Exact
}

/// <summary>
/// Manage fuzzy matching of design components.
/// </summary>
public interface IFuzzyMatchService
{
    /// <summary>
    /// Fuzzy matches a source string to a target string.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <param name="target">Target string.</param>
    /// <returns>The confidence level that source matches target.</returns>
    FuzzyMatchConfidence GetFuzzyMatchConfidence(
        string source,
        string target);

    /// <summary>
    /// Gets a value indicating whether the source and target match.
    /// </summary>
    /// <param name="matchRatio">FuzzySharp match ratio.</param>
    /// <returns><see langword="true"/> if exact; <see langword="false"/> otherwise.</returns>
    bool IsExactMatch(int matchRatio);

    /// <summary>
    /// Fuzzy matches a source string to a target string.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <param name="target">Target string.</param>
    /// <param name="matchRatio">Match ratio.</param>
    /// <returns>The confidence level that source matches target.</returns>
    FuzzyMatchConfidence GetFuzzyMatchConfidence(string source, string target, out int matchRatio);

    /// <summary>
    /// Fuzzy matches a source string to a target list of strings.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <param name="targetList">List to check.</param>
    /// <param name="confidence">Confidence level returned.</param>
    /// <returns>Best target string (when there is one).</returns>
    string GetBestFuzzyMatch(
        string source,
        IEnumerable<string> targetList,
        out FuzzyMatchConfidence confidence);

    /// <summary>
    /// Fuzzy matches a source string against a collection of target strings,
    /// selecting the highest-confidence matches.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <param name="targetList">Target strings to compare.</param>
    /// <param name="confidence">The highest confidence level returned.</param>
    /// <param name="matchIndexes">Indexes of the matching target strings.</param>
    /// <returns>The matching target strings at the best confidence level.</returns>
    IEnumerable<string> GetBestFuzzyMatches(string source, IEnumerable<string> targetList,
            out FuzzyMatchConfidence confidence, out int[] matchIndexes);

    /// <summary>
    /// Determines if a source string matches another string...
    /// </summary>
    /// <param name="source">What looking for.</param>
    /// <param name="target">Compare to this.</param>
    /// <returns>True if "close enough"; false otherwise.</returns>
    bool IsFuzzyMatch(string source, string target);

    /// <summary>
    /// Determines if a source string matches another string...
    /// </summary>
    /// <param name="source">What looking for.</param>
    /// <param name="target">Compare to this.</param>
    /// <param name="confidence">How close.</param>
    /// <returns>True if "close enough"; false otherwise.</returns>
    bool IsFuzzyMatch(string source, string target, out FuzzyMatchConfidence confidence);

    /// <summary>
    /// Determines if any portion of a source string matches the beginning of another string...
    /// so that partial names work.
    /// </summary>
    /// <param name="source">What looking for.</param>
    /// <param name="target">Compare to this.</param>
    /// <returns>True if "close enough"; false otherwise.</returns>
    bool IsFirstWordFuzzyMatch(string source, string target);

    /// <summary>
    /// Fuzzy matches a design component name to the specific design components.
    /// </summary>
    /// <param name="nameToMatch">Name to match.</param>
    /// <param name="designComponentKind">Kind of design component to look in.</param>
    /// <returns>Fuzzy matched component name.</returns>
    FuzzyMatchInfo FuzzyMatchDesignComponent(
            string nameToMatch,
            DesignComponentKind designComponentKind);

    /// <summary>
    /// Fuzzy matches a design component name to the specific design components.
    /// </summary>
    /// <param name="nameToMatch">Name to match.</param>
    /// <param name="designComponentKind">Kind of design component to look in.</param>
    /// <returns>Fuzzy matched component name.</returns>
    IEnumerable<FuzzyMatchInfo> FuzzyMatchDesignCompList(
            string nameToMatch,
            DesignComponentKind designComponentKind);

    /// <summary>
    /// Fuzzy matches a scope-qualified name against a list of possible components.
    /// </summary>
    /// <param name="nameToMatch">Scope-qualified name to match.</param>
    /// <param name="componentFiles">Possible component files.</param>
    /// <returns>List of matching component files.</returns>
    IEnumerable<FuzzyMatchInfo> FuzzyMatchScopeQualifiedComponents(
            string nameToMatch,
            IEnumerable<FileInformation> componentFiles);
}
