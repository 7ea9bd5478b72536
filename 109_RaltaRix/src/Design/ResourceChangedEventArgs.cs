/*
 * Event data naming a changed resource in a readonly field; the name is stored as passed, with no
 * check for null or empty.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a changed resource.
	/// </summary>
	public class ResourceChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The name of the resource that has changed.
		/// </summary>
		public readonly string ResourceName;

		/// <summary>
		/// Initialize a new instance of <see cref="ResourceChangedEventArgs"/>.
		/// </summary>
		/// <param name="resourceName">The name of the resource that has changed.</param>
		public ResourceChangedEventArgs (string resourceName)
		{
			ResourceName = resourceName;
		}
	}
}
