/*
 * Event data that hands handlers every ComponentTaskOperation making up one transaction at once,
 * instead of one event per task.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a Transaction of <see cref="ComponentTask"/>s.
	/// </summary>
	public class ComponentTransactionTaskEventArgs : EventArgs
	{
		/// <summary>
		/// The collection of <see cref="ComponentTaskOperation"/>s belonging to the transaction.
		/// </summary>
		public ICollection<ComponentTaskOperation> Tasks { get; private set; }

		/// <summary>
		/// Initialize a new instance of <see cref="ComponentTransactionTaskEventArgs"/>.
		/// </summary>
		public ComponentTransactionTaskEventArgs(ICollection<ComponentTaskOperation> tasks)
		{
			// The collection is stored exactly as passed, with no null check.
			this.Tasks = tasks;
		}
	}
}
