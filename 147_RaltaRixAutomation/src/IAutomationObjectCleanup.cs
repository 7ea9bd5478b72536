namespace RaltaRix.Automation
{
	/// <summary>
	/// Defines an interface enabling an object to perform cleanup upon invocation in the
	/// context of an automation's execution.
	/// </summary>
	/// <remarks>
	/// This interface is suitable for any object that either consumes or implements
	/// <see cref="IConnectableEvent"/> or <see cref="IConnectableHost"/> and holds
	/// resources and/or data that are specific to the automation's execution context
	/// and so should not persist beyond that context.
	/// </remarks>
	public interface IAutomationObjectCleanup
	{
		/// <summary>
		/// Defines tasks that, depending on the object, may be performed by the implementor
		/// to cleanup resources and/or data that are specific to a completed execution context.
		/// </summary>
		void DoCleanup();
	}
}
