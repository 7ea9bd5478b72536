using System.Collections.Generic;

using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities.Interrogate;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates the logic for generating prompt instructions
/// that are intended to help the LLM create proper Autopilot designer
/// component step data (which attributes/methods to use).
/// </summary>
public interface IControlTypePromptService
{
    /// <summary>
    /// Converts steps to a prompt string with control type information.
    /// </summary>
    /// <param name="steps">Steps to scan for component identities.</param>
    /// <param name="ignoreExclusions">Dump all control type info, every time.</param>
    /// <returns>Prompt.</returns>
    string GetControlTypePrompt(IEnumerable<BaseAutomationStep> steps, bool ignoreExclusions = false);

    /// <summary>
    /// Converts steps to a prompt string with control type information.
    /// </summary>
    /// <param name="appIds">Application IDs to look in.</param>
    /// <param name="ignoreExclusions">Dump all control type info, every time.</param>
    /// <returns>Prompt.</returns>
    string GetControlTypePrompt(IEnumerable<ComponentIdentity> appIds, bool ignoreExclusions = false);
}
