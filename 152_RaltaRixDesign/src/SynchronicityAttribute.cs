using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells how a member of an adapter control is raised or carried out: synchronously, asynchronously,
	/// on the UI thread, and so on.
	/// </summary>
	public class SynchronicityAttribute : Attribute
	{
		public SynchronicityAttribute(Synchronicity synchronicity)
		{
			Synchronicity = synchronicity;
		}

		public Synchronicity Synchronicity { get; }
	}
}
