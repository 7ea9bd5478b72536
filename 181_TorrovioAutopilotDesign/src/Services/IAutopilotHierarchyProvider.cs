using System;
using System.Collections.Concurrent;
using System.Windows;

using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.RaltaRix.Models.Application;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates the creation of controls and interrogations in a coordinated way
/// to be used to automate applications.
/// </summary>
public interface IAutopilotHierarchyProvider
{
    /// <summary>
    /// Creates any hierarchy of controls for the specified target.
    /// </summary>
    /// <param name="task">A single task needed for the future.</param>
    /// <param name="testExecutionStopTime">When required, the time to stop when looking for UI elements.</param>
    /// <returns>Information about those controls and interrogations.</returns>
    ComponentHierarchyResult GetComponentHierarchy(
        ComponentTask task,
        DateTime? testExecutionStopTime);
}
