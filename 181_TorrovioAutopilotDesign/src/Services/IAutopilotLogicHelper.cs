using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Newtonsoft.Json;

using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates logic for translating between application components,
/// automation components, and interrogations.
/// </summary>
public interface IAutopilotLogicHelper
{
    /// <summary>
    /// Adds "candidate" step data to a candidate Designer component.
    /// </summary>
    /// <param name="candidateElement">Model for Designer component.</param>
    /// <param name="appModel">Application model from interrogation file.</param>
    /// <param name="adapterComponent">For fuzzy matching.</param>
    void FixupCandidateElementModel(
        CandidateElementModel candidateElement,
        Torrovio.RaltaRix.Models.Application.ApplicationModel appModel,
        global::RaltaRix.Design.IDesignComponent adapterComponent);

    /// <summary>
    /// Walks automation steps and fixes up interrogation data.
    /// </summary>
    /// <param name="steps">Steps from LLM with possibly invalid interrogations.</param>
    /// <param name="applicationModel">Updated interrogation information.</param>
    void FixupAutomationSteps(
        IEnumerable<BaseAutomationStep> steps,
        Torrovio.RaltaRix.Models.Application.ApplicationModel applicationModel);
}
