/*
 * Handler signature for events about a fitting, receiving FittingEventArgs data.
 */
namespace RaltaRix.Automation
{
	public delegate void FittingEventHandler(object sender, FittingEventArgs e);
}
