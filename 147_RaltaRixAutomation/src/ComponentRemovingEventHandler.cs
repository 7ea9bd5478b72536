/*
 * Handler signature for IConnectableIndexService.ComponentRemoving, carrying
 * ComponentRemovingEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void ComponentRemovingEventHandler(object sender, ComponentRemovingEventArgs e);
}
