/*
 * Selects whether all automations or only the parent automation are available.
 */
namespace RaltaRix.Automation
{
	public enum AutomationAvailability
	{
		AllAutomations = 0,
		ParentAutomationOnly = 1,
	}
}
