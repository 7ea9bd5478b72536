/*
 * Design grid styles held by IAutomator.GridStyle, each with a fixed numeric value.
 */
namespace RaltaRix.Automation
{
	public enum AutomationGridStyle
	{
		None = 0,
		Cross = 1,
		Dot = 2,
		Line = 3,
		HorizontalLine = 4,
		VerticalLine = 5,
	}
}
