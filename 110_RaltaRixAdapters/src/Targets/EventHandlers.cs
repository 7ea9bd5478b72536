/*
 * Declares delegate signatures for list view, panel text and tree view events; each receives the
 * sender plus an argument object specific to that control.
 */
namespace RaltaRix.Adapters.Targets
{
	public delegate void ListViewTargetEventHandler(object sender, ListViewTargetEventArgs args);

	/// <summary>
	/// Represents the method that handles a panel text event.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">A <see cref="PanelTextEventArgs"/> that contains the event data.</param>
	public delegate void PanelTextEventHandler(object sender, PanelTextEventArgs e);

	public delegate void TreeViewTargetEventHandler(object sender, TreeViewTargetEventArgs e);
}
