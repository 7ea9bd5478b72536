namespace Torrovio.Studio.Workspace
{
	/// <summary>Handles a change of a workspace file.</summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">Workspace change event information.</param>
	public delegate void WorkspaceChangeEventHandler(object sender, WorkspaceChangeEventArgs e);
}
