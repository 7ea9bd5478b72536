/*
 * Handler signature for an edit-permission event, receiving AllowEditEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void AllowEditEventHandler(object sender, AllowEditEventArgs e);
}
