/*
 * Carries one IdleChange value to handlers of an idle-change event; the value is set in the
 * constructor and exposed read-only through Change.
 */
using System;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Adapters
{
    //-------------------------------------------------------
	/// <summary>
	/// IdleChange event arguments.
	/// </summary>
	public class IdleEventArgs : EventArgs
    {
        /// <summary>
        /// Has no setter, so the value never changes after construction.
        /// </summary>
        private IdleChange mChange;

        //-------------------------------------------------------
		/// <summary>
		/// Initializes new instance of <see cref="IdleEventArgs"/> class.
		/// </summary>
		/// <param name="change"><see cref="IdleChange"/></param>
		public IdleEventArgs(IdleChange change) 
        { 
            mChange = change; 
        }

        //-------------------------------------------------------
		/// <summary>
		/// Returns a change property.
		/// </summary>
		public IdleChange Change { get { return mChange; } }
    }
}
