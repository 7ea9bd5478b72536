/*
 * Gets the model of Autopilot-enabled types as a read-only list of AutopilotEnabledTypeInfo.
 */
using System.Collections.Generic;

using Torrovio.Autopilot.Design.Models;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Allows various automations access to the capabilities that expose the Designer UI.
/// </summary>
public interface IAutopilotEnabledTypeLoaderService
{
    IReadOnlyList<AutopilotEnabledTypeInfo> GetModel();
}
