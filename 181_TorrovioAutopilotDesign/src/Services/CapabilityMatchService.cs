/*
 * Decides whether a prompt matches one of a capability profile's commands or example phrases. Each
 * phrase is turned into a case-insensitive anchored regex in which every <name> placeholder
 * becomes a lazy capture group. A second regex built from the same phrase recovers the
 * placeholder's own name, so IsMatch can return both the argument name and the text the prompt
 * supplied for it. Generated pattern pairs are cached per phrase string in an instance dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
///     Provides matching of prompts to capability prompt-example regex.
/// </summary>
[Service(typeof(ICapabilityMatchService), ServiceType = ServiceType.Transient,
    Containers = SupportedContainers.DOT_NET)]
public partial class CapabilityMatchService : ICapabilityMatchService
{
    /// <summary>
    /// Matches trailing special characters in a regex pattern that appear before the end anchor ($).
    /// </summary>
    private const string TRAILING_SPECIAL_CHAR_PATTERN = @"((\\[?.!]|[?.!])+)(?=\$)";

    /// <summary>
    /// Regex replacement pattern for making trailing special characters optional (zero or more).
    /// </summary>
    private const string TRAILING_SPECIAL_CHAR_REPLACEMENT = "[?.!]*";

    /// <summary>
    ///     Initializes a new instance of the <see cref="CapabilityMatchService" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="capabilityProfileService">The capability profile service.</param>
    public CapabilityMatchService(Shared.ILogger logger, ICapabilityProfileService capabilityProfileService)
    {
        mLogger = logger;
        mCapabilityProfileService = capabilityProfileService;
        mRegexCache = [];
    }

    /// <summary>
    ///     Determines whether the specified prompt matches any defined command or example phrase
    ///     on a capability and extracts any argument name and value if present.
    /// </summary>
    /// <param name="prompt">The user prompt.</param>
    /// <param name="capabilityName">The name of the capability.</param>
    /// <param name="argumentName">When this method returns, contains the argument name if matched; otherwise, null.</param>
    /// <param name="argumentValue">When this method returns, contains the argument value if matched; otherwise, null.</param>
    /// <returns>True if a matching command or example phrase was found; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">
    ///     <paramref name="prompt" /> or <paramref name="capabilityName" /> is null or empty.
    /// </exception>
    public bool IsMatch(string prompt, string capabilityName, out string argumentName, out string argumentValue)
    {
        // Null or empty arguments throw, but a whitespace-only prompt is accepted and simply fails
        // to match most patterns.
        if (string.IsNullOrEmpty(prompt))
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        if (string.IsNullOrEmpty(capabilityName))
        {
            throw new ArgumentNullException(nameof(capabilityName));
        }

        CapabilityProfile capabilityProfile = mCapabilityProfileService.GetCapabilityProfile(capabilityName);
        // A capability name with no profile is not an error; it just reports no match with both
        // outputs null.
        if (capabilityProfile == null)
        {
            argumentName = null;
            argumentValue = null;
            return false;
        }

        // Combine capability commands and capability prompt examples
        IEnumerable<string> phrases = capabilityProfile.Commands.Concat(capabilityProfile.ExamplePhrases);
        // Commands are tried before example phrases, and the first phrase whose pattern matches
        // the prompt wins.
        foreach (string example in phrases)
        {
            GetCapabilityRegex(example, out string promptPattern, out string examplePattern);
            Match promptMatch = Regex.Match(prompt, promptPattern);
            if (!promptMatch.Success)
            {
                continue;
            }

            mLogger.LogDebug<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
                $"Found regex match in capability: {capabilityName} for prompt: {prompt} using pattern: {example}.");

            // The example pattern is matched against the phrase itself to recover the first
            // placeholder's name, and Groups[1] is empty when the phrase has no placeholder.
            Match valueMatch = Regex.Match(example, examplePattern);
            // With several placeholders, only the first name and the first captured value are
            // reported.
            argumentName = valueMatch.Groups[1].Value;

            if (!string.IsNullOrEmpty(argumentName))
            {
                // The captured text is trimmed, so "open  report " against "open <File>" yields
                // "report".
                argumentValue = promptMatch.Groups[1].Value.Trim();
            }
            else
            {
                // Empty placeholder names are normalized to null so callers can test for a missing
                // argument with a null check.
                argumentName = null;
                argumentValue = null;
            }

            return true;
        }

        argumentName = null;
        argumentValue = null;
        return false;
    }

    /// <summary>
    /// Gets the prompt pattern and value pattern for a specified example.
    /// </summary>
    /// <param name="example">The example string.</param>
    /// <param name="promptPattern">The prompt pattern.</param>
    /// <param name="examplePattern">The argument pattern.</param>
    private void GetCapabilityRegex(string example, out string promptPattern, out string examplePattern)
    {
        // Patterns depend only on the phrase text, so a cached pair is reused for any prompt or
        // capability that shares the phrase.
        if (mRegexCache.TryGetValue(example, out (string promptPattern, string examplePattern) cachedPattern))
        {
            promptPattern = cachedPattern.promptPattern;
            examplePattern = cachedPattern.examplePattern;
            return;
        }

        // Every <...> placeholder becomes a lazy (.*?) group; "open <File>" becomes "open (.*?)".
        promptPattern = ArgumentRegex().Replace(example, "(.*?)");

        // Single special character (like "?") as an alias - match exactly with nothing before or after
        if (example.Length == 1 && Regex.IsMatch(example, @"[?.!]"))
        {
            // Escape the special character and match it exactly at the start with no trailing content
            promptPattern = "(?i)^" + Regex.Escape(example) + "$";
        }
        else
        {
            // Multi-character patterns
            promptPattern = "(?i)^" + promptPattern + "$";

            // If pattern ends with special characters, make them optional so the capability matches with or without them
            if (Regex.IsMatch(example, @"[?.!]$") && example.Length > 1)
            {
                // For example, "what is <topic>?" first becomes "(?i)^what is (.*?)?$", and the
                // trailing "?" before "$" is then replaced, giving "(?i)^what is (.*?)[?.!]*$".
                // Both "what is rain" and "what is rain?" then capture "rain".
                promptPattern = Regex.Replace(promptPattern, TRAILING_SPECIAL_CHAR_PATTERN,
                    TRAILING_SPECIAL_CHAR_REPLACEMENT);
            }
        }

        // Placeholders become groups capturing their own names, so "open <File>" yields "(?i)^open
        // <([^>]+)>" and matching it against the phrase captures "File".
        examplePattern = ArgumentRegex().Replace(example, "<([^>]+)>");
        // Only the start is anchored, because this pattern is matched against the phrase that
        // produced it and needs only the first placeholder.
        examplePattern = "(?i)^" + examplePattern;
        mRegexCache[example] = (promptPattern, examplePattern);
    }

    /// <summary>
    /// Shared by all instances; it finds placeholders as angle-bracketed text with at least one
    /// character inside.
    /// </summary>
    private static readonly Regex sArgumentRegex = new("<[^>]+>", RegexOptions.IgnoreCase);
    private static Regex ArgumentRegex() => sArgumentRegex;

    #region Private Members

    private readonly Shared.ILogger mLogger;
    private readonly ICapabilityProfileService mCapabilityProfileService;

    /// <summary>
    /// Keyed by the exact phrase string and never cleared, so it grows with each distinct phrase
    /// seen for the life of the instance.
    /// </summary>
    private readonly Dictionary<string, (string promptPattern, string examplePattern)> mRegexCache;

    #endregion
}
