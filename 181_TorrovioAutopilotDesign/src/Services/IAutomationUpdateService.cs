using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Studio.Exports;

namespace Torrovio.Autopilot.Design.Services;

public enum AutomationUpdateType
{
    Added,
    Updated,
    Replaced,
    Combined,
}

public delegate void AutomationUpdateFileInformationEventHandler(
    object sender,
    AutomationUpdateFileInformationEventArgs e);

/// <summary>
/// Manages Computer Use-related automation updates.
/// </summary>
public interface IAutomationUpdateService
{
    /// <summary>
    /// When string information about an automation is available to update, this event fires.
    /// </summary>
    event AutomationUpdateFileInformationEventHandler Updated;

    /// <summary>
    /// Updates an automation from new steps/description.
    /// </summary>
    /// <param name="automationId">Currently open automation to update.</param>
    /// <param name="automator">Automation to update.</param>
    /// <param name="oldDescription">Original automation description.</param>
    /// <param name="newDescription">Updated description.</param>
    /// <returns>The generated RASL response.</returns>
    /// <param name="newDetails">Additional details about the automation.</param>
    UpdateRaslResponse UpdateAutomation(
        ComponentIdentity? automationId,
        IAutomator automator,
        string oldDescription,
        string newDescription,
        string newDetails);

    /// <summary>
    /// Adds an automation from RASL.
    /// </summary>
    /// <param name="automationId">New name from user.</param>
    /// <param name="rasl">New steps to add.</param>
    void AddAutomation(ComponentIdentity automationId, string rasl);

    /// <summary>
    /// Replaces an automation.
    /// </summary>
    /// <param name="automationId">Current name.</param>
    /// <param name="raslResponse">Steps to replace with.</param>
    void ReplaceAutomation(
        ComponentIdentity? automationId,
        UpdateRaslResponse raslResponse);

    /// <summary>
    /// Updates an existing automation's steps/RASL relative to the current context.
    /// Slips in a modal dialog to do this process.
    /// </summary>
    /// <param name="automationId">Identifying automation to update.</param>
    /// <param name="selectedBlockPartIds">Currently selected blockparts in the Designer.</param>
    /// <param name="userRequest">What user wants.</param>
    /// <param name="cancellationToken">To abort RASL generation.</param>
    /// <returns>RASL response when changed; null when user declined or canceled.</returns>
    UpdateAutomationResponse? UpdateAutomationFromContext(
        ComponentIdentity automationId,
        IEnumerable<int> selectedBlockPartIds,
        string? userRequest,
        CancellationToken cancellationToken);

    /// <summary>
    /// Runs the Div statements into the specified automator and updates variables.
    /// </summary>
    /// <param name="response">Contains variables and rasl to apply to automator.</param>
    /// <param name="automator">Target automator.</param>
    void ApplyRaslToAutomator(
        UpdateRaslResponse response,
        IAutomator automator);

    /// <summary>
    /// Combines two automations into a single automation.
    /// </summary>
    /// <param name="firstAutomationId">First automation to combine.</param>
    /// <param name="secondAutomationId">Second automation to combine.</param>
    /// <param name="newName">New name for the combined automation.</param>
    void CombineAutomations(
        ComponentIdentity firstAutomationId,
        ComponentIdentity secondAutomationId,
        string newName);
}
