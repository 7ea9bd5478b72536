/*
 * Handler signature for breakpoint events, receiving BreakpointEventArgs whose breakpoint is never
 * null.
 */
namespace RaltaRix.Automation.Debugging
{
	public delegate void BreakpointEventHandler(object sender, BreakpointEventArgs e);
}
