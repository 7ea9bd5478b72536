/*
 * Carries one duration value to handlers of an adapter lost-focus event; it is fixed at
 * construction and read back through Duration.
 */
using System;

namespace RaltaRix.Adapters
{
	//-------------------------------------------------------
	/// <summary>
	/// Arguments for adapter lost focus event.
	/// </summary>
	public class AdapterLostFocusEventArgs : EventArgs
	{
		//-------------------------------------------------------
		/// <summary>
		/// Initializes new instance of <see cref="AdapterLostFocusEventArgs"/> class.
		/// </summary>
		/// <param name="duration">A duration.</param>
		public AdapterLostFocusEventArgs(long duration)
		{
			mDuration = duration;
		}

		//-------------------------------------------------------
		/// <summary>
		/// Returns a duration.
		/// </summary>
		public long Duration { get { return mDuration; } }

		#region Data members
		/// <summary>
		/// Readonly, so Duration always returns the value given to the constructor.
		/// </summary>
		readonly long mDuration;
		#endregion
	}

}
