/*
 * Disposable, custom-serialized document that owns an automator and its objects, with two
 * deserialization callbacks called in a fixed order.
 */
using System;

namespace RaltaRix.Automation
{
	public interface IAutomationDocument : Serialization.ICustomSerialization, IDisposable
	{
		IAutomator Automator { get; }

		/// <summary>
		/// An untyped Array, so callers must cast its elements.
		/// </summary>
		Array Objects { get; }

		/// <summary>
		/// Called post deserialization after all cross references are set and prior
		/// to OnDeserializationComplete.
		/// </summary>
		/// <param name="sender"></param>
		void OnDeserialization(object sender);

		/// <summary>
		/// Called following OnDeserialization.
		/// </summary>
		/// <param name="sender"></param>
		void OnDeserializationComplete(object sender);
	}
}
