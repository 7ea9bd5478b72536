/*
 * Picks the capability that should handle a user prompt and prepares it for use. GetCapability
 * strips leading symbols, then tries a local phrase match through the match service. If that
 * fails, it asks the prompt engine with a DetectIntent prompt when connected, or fuzzy-matches
 * profile names when offline. Any name that does not resolve falls back to the default capability.
 * The chosen instance receives the original prompt as InitialPrompt, and InitializeCapability
 * copies string inputs onto its public properties by reflection after type conversion. The default
 * capability name comes from the first profile flagged Default, or else the first profile at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Torrovio.AI.Models;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
///     Represents a manager for capability related objects.
/// </summary>
[Service(typeof(ICapabilityManager), ServiceType = ServiceType.Singleton, Containers = SupportedContainers.DOT_NET)]
public class CapabilityManager : ICapabilityManager
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CapabilityManager" /> class.
    /// </summary>
    /// <param name="autopilotPromptEngine">The autopilot prompt engine.</param>
    /// <param name="capabilityProvider">The capability provider.</param>
    /// <param name="conversionService">The conversion service.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="capabilityMatchService">The capability match service.</param>
    /// <param name="capabilityProfileService">The capability profile store.</param>
    /// <param name="autopilotConnectionService">The autopilot connection service.</param>
    /// <param name="fuzzyMatchService">The fuzzy match service.</param>
    public CapabilityManager(
        IAutopilotPromptEngine autopilotPromptEngine, ICapabilityProvider capabilityProvider,
        ITypeConversionService conversionService, Shared.ILogger logger, ICapabilityMatchService capabilityMatchService,
        ICapabilityProfileService capabilityProfileService, IAutopilotConnectionService autopilotConnectionService,
        IFuzzyMatchService fuzzyMatchService)
    {
        mAutopilotPromptEngine = autopilotPromptEngine;
        mCapabilityProvider = capabilityProvider;
        mConversionService = conversionService;
        mLogger = logger;
        mCapabilityMatchService = capabilityMatchService;
        mCapabilityProfileService = capabilityProfileService;
        mAutopilotConnectionService = autopilotConnectionService;
        mFuzzyMatchService = fuzzyMatchService;
    }

    /// <summary>
    ///     Gets the capability that matches the prompt.
    /// </summary>
    /// <param name="prompt">The prompt.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The capability that matched the prompt, or null if the prompt could not be evaluated.</returns>
    public ICapability GetCapability(string prompt, CancellationToken cancellationToken)
    {
        // A whitespace-only prompt is rejected with ArgumentNullException even though it is not
        // null, so callers must pre-check blank input.
        if (string.IsNullOrWhiteSpace(prompt))
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        // Remove leading non-alphanumeric characters
        string sanitizedPrompt = Regex.Replace(prompt, @"^[^a-zA-Z0-9]+", string.Empty);
        // For example, "?? list files" becomes "list files", while a prompt made only of symbols
        // such as "?!" becomes empty and goes straight to the default capability, skipping local,
        // AI and fuzzy matching.
        if (string.IsNullOrWhiteSpace(sanitizedPrompt))
        {
            // The original prompt, not the sanitized one, is passed on so that InitialPrompt keeps
            // exactly what the user typed.
            return GetDefaultCapability(prompt);
        }

        // Try to find a local capability match
        if (TryGetCapabilityLocal(sanitizedPrompt, prompt, out ICapability localMatch))
        {
            // A local phrase match wins outright, so no prompt-engine call or fuzzy match happens
            // for prompts covered by a profile's commands or example phrases.
            return localMatch;
        }

        bool isConnected = mAutopilotConnectionService.IsConnected;
        CapabilityResponse capabilityResponse;
        // Computed before the branch because both paths use it: as a placeholder in the AI prompt
        // and as the offline fallback. It is an empty string when the library has no profiles.
        string defaultCapabilityName = GetDefaultCapabilityName();

        if (isConnected)
        {
            // The whole serialized capability library is sent as the capabilities placeholder, so
            // the engine chooses among exactly the profiles known to the profile service.
            string capabilitiesJson = mCapabilityProfileService.GetCapabilitiesJson();
            PromptData capabilityPrompt = new()
            {
                Area = "Autopilot",
                PromptKey = "DetectIntent",
                Placeholders = new Dictionary<string, string>
                {
                    { "capabilities", capabilitiesJson },
                    { "request", prompt },
                    { "defaultCapability", defaultCapabilityName }
                }
            };
            capabilityResponse =
                mAutopilotPromptEngine.ExecutePrompt<CapabilityResponse>(
                    capabilityPrompt, cancellationToken);
            // Unlike the other failure paths, an empty engine response yields null rather than the
            // default capability, so callers must handle a null result.
            if (capabilityResponse == null)
            {
                return null;
            }
        }
        else
        {
            // Get all capability names
            IEnumerable<string> capabilityNames = mCapabilityProfileService.GetCapabilityProfileNames();
            // Offline matching uses the sanitized prompt against profile names only, not the
            // phrases or the library JSON.
            string bestMatch = mFuzzyMatchService.GetBestFuzzyMatch(sanitizedPrompt, capabilityNames, out FuzzyMatchConfidence confidence);

            // Only use the match if confidence is not None (meaning some match was found)
            bool hasValidMatch = !string.IsNullOrWhiteSpace(bestMatch) && confidence >= FuzzyMatchConfidence.Low;
            // A match at Low confidence or above is used as is; anything weaker, or an empty best
            // match, falls back to the default name.
            string capabilityToUse = hasValidMatch ? bestMatch : defaultCapabilityName;

            // Offline responses always carry an empty input dictionary, so InitializeCapability
            // runs but sets no properties.
            capabilityResponse = new CapabilityResponse
            {
                CapabilityName = capabilityToUse,
                Inputs = []
            };
        }

        // The provider throws ArgumentNullException on a null or empty name, which includes the
        // empty default name produced when no profiles exist.
        ICapability capability =
            mCapabilityProvider.GetCapability(capabilityResponse.CapabilityName);
        if (capability == null)
        {
            // An unknown name from either path falls back to the default capability, which can
            // itself be null if the default cannot be resolved.
            return GetDefaultCapability(prompt);
        }

        // Set the detected capability's initial prompt
        capability.InitialPrompt = prompt;

        // An engine response without inputs returns the capability immediately, without the debug
        // log written below.
        if (capabilityResponse.Inputs == null)
        {
            return capability;
        }

        // Input keys are treated as property names on the capability instance, and unknown keys
        // are logged and skipped rather than failing detection.
        InitializeCapability(capability, capabilityResponse.CapabilityName, capabilityResponse.Inputs);
        mLogger.LogDebug<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
            $"Detected capability to be: {capabilityResponse.CapabilityName} for prompt: {prompt}.");
        return capability;
    }

    /// <summary>
    /// Gets the default capability.
    /// </summary>
    /// <param name="prompt">The prompt.</param>
    /// <returns>The default capability.</returns>
    public ICapability GetDefaultCapability(string prompt)
    {
        // Only null or empty is rejected here, so a whitespace prompt passed directly to this
        // method is accepted.
        if (string.IsNullOrEmpty(prompt))
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        string defaultCapabilityName = GetDefaultCapabilityName();
        ICapability capability = mCapabilityProvider.GetCapability(defaultCapabilityName);
        // Returns null without setting InitialPrompt or logging when the default capability cannot
        // be resolved.
        if (capability == null)
        {
            return capability;
        }
        // Set the default capability's initial prompt
        capability.InitialPrompt = prompt;

        mLogger.LogDebug<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
            $"Default capability to be: {capability.GetType()} for prompt: {prompt}.");

        return capability;
    }

    /// <summary>
    ///     Initializes the capability.
    /// </summary>
    /// <param name="capability">The capability.</param>
    /// <param name="capabilityName">Name of the capability.</param>
    /// <param name="inputs">The property inputs.</param>
    private void InitializeCapability(ICapability capability, string capabilityName, Dictionary<string, string> inputs)
    {
        foreach (KeyValuePair<string, string> input in inputs)
        {
            // The lookup is case-sensitive on the concrete runtime type, so an input key must
            // match a public instance property name exactly.
            PropertyInfo propertyInfo = capability.GetType()
                .GetProperty(input.Key, BindingFlags.Public | BindingFlags.Instance);

            // Confirm the property exist on the capability
            if (propertyInfo == null)
            {
                // A missing property is logged at information level and skipped, so the remaining
                // inputs are still applied.
                mLogger.LogInformation<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
                    $"Could not find input property: '{input.Key}' on '{capabilityName}'");
                continue;
            }

            // Convert the string value to the property type
            object convertedValue = mConversionService.ConvertTo(input.Value, propertyInfo.PropertyType);
            // The property needs a public setter for SetValue to succeed, and the value assigned
            // is whatever the conversion service produced from the string.
            propertyInfo.SetValue(capability, convertedValue);
        }
    }

    /// <summary>
    /// Attempts to find a capability match using only local regex and heuristics.
    /// </summary>
    /// <param name="prompt">The sanitized prompt text.</param>
    /// <param name="originalPrompt">The original prompt text (before sanitization).</param>
    /// <param name="localMatch">The matched capability, if found.</param>
    /// <returns>True if a local match was found; otherwise, false.</returns>
    private bool TryGetCapabilityLocal(string prompt, string originalPrompt, out ICapability localMatch)
    {
        localMatch = null;
        // Profiles are tried in the order the profile service enumerates its names, and the first
        // profile with a matching phrase wins.
        IEnumerable<string> capabilityNames = mCapabilityProfileService.GetCapabilityProfileNames();

        foreach (string capabilityName in capabilityNames)
        {
            // The match service receives the sanitized prompt, so leading symbols never affect
            // phrase matching.
            if (!mCapabilityMatchService.IsMatch(prompt, capabilityName, out string argumentName, out string argumentValue))
            {
                continue;
            }

            localMatch = mCapabilityProvider.GetCapability(capabilityName);
            if (localMatch == null)
            {
                // A profile that matched but whose instance cannot be created stops the scan,
                // leaving later profiles untried and sending the caller to the AI or fuzzy path.
                mLogger.LogError<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
                    $"Locally matched capability '{capabilityName}' for prompt: '{originalPrompt}', but provider failed to load instance. Falling back to AI.");
                return false;
            }

            localMatch.InitialPrompt = originalPrompt;

            // Only set when the matched phrase had a placeholder. For example, the phrase "open
            // <File>" with the prompt "open report" gives argumentName "File" and argumentValue
            // "report", so the File property is set to "report".
            if (!string.IsNullOrWhiteSpace(argumentName))
            {
                InitializeCapability(localMatch, capabilityName, new Dictionary<string, string>
                {
                    { argumentName, argumentValue }
                });
            }

            mLogger.LogDebug<CapabilityManager>(StudioLoggerConsts.AUTOPILOT,
                $"Locally matched capability '{capabilityName}' for prompt: '{originalPrompt}'.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the name of the default capability profile.
    /// </summary>
    /// <returns>The name of the default capability, or empty string if none available.</returns>
    private string GetDefaultCapabilityName()
    {
        // Use the first default capability
        CapabilityProfile defaultProfile = mCapabilityProfileService.GetCapabilityProfiles().FirstOrDefault(p => p.Default);
        // When no profile is flagged Default, the first profile in enumeration order serves as the
        // default.
        if (defaultProfile == null)
        {
            defaultProfile = mCapabilityProfileService.GetCapabilityProfiles().FirstOrDefault();
        }

        if (defaultProfile == null)
        {
            return string.Empty;
        }

        // The name is resolved back from the profile through the library's dictionary keys.
        return mCapabilityProfileService.GetCapabilityProfileName(defaultProfile);
    }

    #region Private Members

    private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
    private readonly ICapabilityProvider mCapabilityProvider;
    private readonly ITypeConversionService mConversionService;
    private readonly Shared.ILogger mLogger;
    private readonly ICapabilityMatchService mCapabilityMatchService;
    private readonly ICapabilityProfileService mCapabilityProfileService;
    private readonly IAutopilotConnectionService mAutopilotConnectionService;
    private readonly IFuzzyMatchService mFuzzyMatchService;

    #endregion
}
