/*
 * Event data linking two components by their ComponentIdentity values: the IConnectable that
 * provides services and the IConnectableInstance that uses them. Both ids are set once in the
 * constructor and exposed read-only, so handlers see the pair as it was when the event was raised.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about <see cref="IConnectable"/> component activities.
	/// </summary>
	public class ConnectableEventArgs : EventArgs
	{
		/// <summary>
		/// The <see cref="ComponentIdentity"/> of the <see cref="IConnectable"/> that can provide services to 
		/// the instance.
		/// </summary>
		public ComponentIdentity ConnectableUniqueId { get; private set; }
		/// <summary>
		/// The <see cref="ComponentIdentity"/> of the <see cref="IConnectableInstance"/> that 
		/// can use the services offered by another <see cref="IConnectable"/> service.
		/// </summary>
		public ComponentIdentity InstanceUniqueId { get; private set; }

		/// <summary>
		/// Initialize a new instance of <see cref="ConnectableEventArgs"/>.
		/// </summary>
		/// <param name="connectableUniqueId">The <see cref="ComponentIdentity"/> of the <see cref="IConnectable"/> that can provide 
		/// services to the instance.</param>
		/// <param name="instanceUniqueId">The <see cref="ComponentIdentity"/> of the <see cref="IConnectableInstance"/> that can 
		/// use the services offered by another <see cref="IConnectable"/> service.</param>
		public ConnectableEventArgs(ComponentIdentity connectableUniqueId, ComponentIdentity instanceUniqueId)
		{
			// Order matters: the provider id comes first and the instance id second; both share a
			// type, so swapping them still compiles but reverses the relationship.
			this.ConnectableUniqueId = connectableUniqueId;
			this.InstanceUniqueId = instanceUniqueId;
		}
	}
}
