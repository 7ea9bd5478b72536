namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Handles VirtualObject.ChildTargetAdded and ChildTargetRemoved: the child target that was added or removed.
	/// </summary>
	public delegate void TargetAddedRemovedDelegate(ITarget target);
}
