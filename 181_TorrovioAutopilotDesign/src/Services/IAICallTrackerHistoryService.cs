/*
 * Exposes the tracked AI call messages and the available AI models as read-only sequences, plus a
 * Changed event that carries AutopilotHistoryChangedEventArgs.
 */
using System;
using System.Collections.Generic;

using Torrovio.AI.Design;
using Torrovio.AI.Design.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.AI;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Tracks the history of AI calls made by Autopilot.
/// </summary>
public interface IAICallTrackerHistoryService
{
    event EventHandler<AutopilotHistoryChangedEventArgs> Changed;
    IEnumerable<AICallTrackerMessageModel> AICallsTrackerHistory { get; }
    IEnumerable<AIModel> AIModels { get; }
}
