/*
 * Defines the two flows in which best practices are applied, and a helper that takes a step
 * sequence plus the mode and returns the resulting sequence.
 */
using System.Collections.Generic;

using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Describes the flow in which best practices are applied.
/// </summary>
public enum BestPracticesMode
{
    /// <summary>
    /// Recording is the value 0, so it is the mode of any unassigned BestPracticesMode variable.
    /// </summary>
    Recording,
    Autopilot,
}

/// <summary>
/// Walks through a procedure block, looking for certain steps.
/// Ensures that a "focus" step is added that has a certain value.
/// </summary>
public interface IBestPracticesHelper
{
    /// <summary>
    /// Applies best practices to a list of proposed automation steps.
    /// </summary>
    /// <param name="steps">To inspect and potentially modify.</param>
    /// <param name="mode">Current state of automation flow.</param>
    IEnumerable<BaseAutomationStep> ApplyBestPractices(IEnumerable<BaseAutomationStep> steps, BestPracticesMode mode);
}
