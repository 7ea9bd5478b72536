using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Models;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Helps find and create interrogated controls for adapters.
/// </summary>
public interface IAutopilotInterrogationHelper
{
    /// <summary>
    /// Gets candidate Designer components for a given input.
    /// </summary>
    /// <param name="adapterId">Identifies parent adapter/connector.</param>
    /// <param name="userInput">Target user input.</param>
    /// <returns>Candidate components as models.</returns>
    IEnumerable<CandidateElementModel> GetCandidateElements(ComponentIdentity adapterId, string userInput);

    /// <summary>
    /// Gets an existing control or creates one for the given element.
    /// </summary>
    /// <param name="adapterId">Identifies parent adapter/connector.</param>
    /// <param name="element">Element to get or create a control for.</param>
    /// <param name="result">Result of the operation.</param>
    /// <returns>True on success; false otherwise.</returns>
    bool GetOrCreateControl(ComponentIdentity adapterId, ControlModel element, out CreateControlResult result);
}
