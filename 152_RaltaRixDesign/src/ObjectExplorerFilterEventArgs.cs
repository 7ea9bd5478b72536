namespace RaltaRix.Design
{
	/// <summary>
	/// Event data telling whether a component was filtered out of the object explorer.
	/// </summary>
	public class ObjectExplorerFilterEventArgs : ComponentIdentityEventArgs
	{
		/// <summary>
		/// Reports the filtering outcome for one component. The flag is readonly, so handlers
		/// cannot change it.
		/// </summary>
		public ObjectExplorerFilterEventArgs(ComponentIdentity id, bool filteredOut) : base(id)
		{
			FilteredOut = filteredOut;
		}

		/// <summary>
		/// True if the component was filtered out.
		/// </summary>
		public readonly bool FilteredOut;
	}
}
