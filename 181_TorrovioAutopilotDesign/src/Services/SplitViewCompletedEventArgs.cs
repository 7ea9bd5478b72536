/*
 * Event data carrying an automation id and whether the split view was accepted.
 */
using System;

namespace Torrovio.Autopilot.Design.Services;

public class SplitViewCompletedEventArgs(string automationId, bool accepted) : EventArgs
{
	public string AutomationId { get; } = automationId;
	public bool Accepted { get; } = accepted;
}
