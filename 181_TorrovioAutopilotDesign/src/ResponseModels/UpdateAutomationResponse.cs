/*
 * Update response adding a summary and maps of new and removed parameters, both starting empty so
 * entries can be added without null checks.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels;

public class UpdateAutomationResponse : UpdateRaslResponse
{
    public string AutomationSummary { get; set; }

    public Dictionary<string, string> NewParameters { get; set; } = new();

    public Dictionary<string, string> RemovedParameters { get; set; } = new();
}
