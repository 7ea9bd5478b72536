/*
 * Event data that hands a single ComponentTask, fixed at construction, to handlers of task events.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a <see cref="ComponentTask"/>.
	/// </summary>
	public class ComponentTaskEventArgs : EventArgs
	{
		/// <summary>
		/// The <see cref="ComponentTask"/> to which these args belong.
		/// </summary>
		public ComponentTask Task { get; private set; }
		/// <summary>
		/// Initialize a new instance of <see cref="ComponentTaskEventArgs"/>.
		/// </summary>
		/// <param name="task">The <see cref="ComponentTask"/> to which these args belong.</param>
		public ComponentTaskEventArgs(ComponentTask task)
		{
			// No null check is made, so a null task is stored as passed.
			this.Task = task;
		}
	}
}
