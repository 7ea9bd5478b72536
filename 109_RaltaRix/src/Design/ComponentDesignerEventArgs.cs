/*
 * Event data for a design component's designer, identified by its ComponentIdentity; Id is fixed
 * at construction while the writable Cancel flag lets a handler answer back to the raiser.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a component's Designer events.
	/// </summary>
	public class ComponentDesignerEventArgs : EventArgs
	{
		/// <summary>
		/// The ComponentIdentity of the IDesignComponent whose designer was shown.
		/// </summary>
		public ComponentIdentity Id { get; private set; }
		/// <summary>
		/// Flag indicating whether the designer is pending show.
		/// </summary>
		public bool Cancel { get; set; }
		/// <summary>
		/// Initialize a new instance of <see cref="ComponentDesignerEventArgs"/>.
		/// </summary>
		public ComponentDesignerEventArgs(ComponentIdentity dcId)
		{
			this.Id = dcId;
		}
	}
}
