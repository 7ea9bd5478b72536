using System;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Carries the Destroyed event of a control.
	/// </summary>
	public class ControlDestroyedEventArgs : EventArgs
	{
		public ControlDestroyedEventArgs(bool targetIsCreated)
		{
			TargetIsCreated = targetIsCreated;
		}

		/// <summary>
		/// True if the target the control was detached from still exists (the control was detached,
		/// not destroyed with its target); the Destroyed event is then raised asynchronously.
		/// </summary>
		public bool TargetIsCreated { get; }
	}
}
