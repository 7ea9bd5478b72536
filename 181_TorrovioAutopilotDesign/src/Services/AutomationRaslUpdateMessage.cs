using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Sent by <see cref="AutomationSplitViewService"/> to start the split-view review of the RASL update
/// the autopilot made for an automation.
/// </summary>
public class AutomationRaslUpdateMessage(string automationId, UpdateAutomationResponse response)
{
	public string AutomationId { get; } = automationId;
	public UpdateAutomationResponse Response { get; } = response;
}
