using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Event data about a dependency of a design component.
	/// </summary>
	public class DependencyEventArgs : EventArgs
	{
		public DependencyEventArgs(ComponentIdentity designComponentId)
		{
			DesignComponentId = designComponentId;
		}

		/// <summary>
		/// The design component whose dependency changed.
		/// </summary>
		public ComponentIdentity DesignComponentId { get; }
	}
}
