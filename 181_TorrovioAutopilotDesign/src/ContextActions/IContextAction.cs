using System;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.ContextActions;

/// <summary>
/// Represents a single action that can be performed for a test asset.
/// </summary>
public interface IContextAction
{
    /// <summary>
    /// Gets the capability backing this action, if any.
    /// </summary>
    string? CapabilityName { get; }

    /// <summary>
    /// Gets the text to display for this action.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Gets the action to execute when this action is selected.
    /// </summary>
    Action Action { get; }

    /// <summary>
    /// Gets or sets the model containing information for this action.
    /// </summary>
    ContextActionModel Model { get; set; }
}
