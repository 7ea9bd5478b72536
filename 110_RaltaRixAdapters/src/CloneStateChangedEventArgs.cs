/*
 * Event data for CloneStateChanged that carries one immutable flag, ForwardEvent, which tells
 * handlers whether to pass the event on to the parent control; it defaults to true.
 */
using System;
using RaltaRix.Design;
using RaltaRix.Services;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// A subscribing component can listen for a CloneStateChanged event that is published whenever a clonable UI object is resolved or cloned.
	/// </summary>
	public class CloneStateChangedEventArgs : System.EventArgs
	{
		private readonly bool mForwardEvent;

		public CloneStateChangedEventArgs (bool forwardEvent)
		{
			mForwardEvent = forwardEvent;
		}
		
		public CloneStateChangedEventArgs () : this (true)
		{}

		/// <summary>
		/// Gets a value indicating if the event needs to be forwarded to the
		/// parent control's CloneStateChanged event.
		/// </summary>
		public bool ForwardEvent
		{
			get { return mForwardEvent; }
		}

		/// <summary>
		/// Initializes a new instance of the CloneStateChangedEventArgs class without referencing the underlying controls.
		/// </summary>
		public static CloneStateChangedEventArgs Empty
		{
			// Each access builds a fresh instance with ForwardEvent true, so no instance is
			// shared.
			get{ return new CloneStateChangedEventArgs(); }
		}
	}
}
