using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Event data naming one component by its <see cref="ComponentIdentity"/>.
	/// </summary>
	public class ComponentIdentityEventArgs : EventArgs
	{
		public ComponentIdentityEventArgs(ComponentIdentity id)
		{
			Id = id;
		}

		/// <summary>
		/// The identity of the component the event is about.
		/// </summary>
		public ComponentIdentity Id { get; private set; }
	}
}
