/*
 * Carries the cursor position before and after a move to handlers of the cursor-position change
 * event, and inherits a settable Cancel flag from CancelEventArgs.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Utilities
{
	/// <summary>
	/// Defines the <see cref="EventArgs"/> for the CursorPositionChanged event.
	/// </summary>
	/// <remarks>
	/// Use this class to determine the position of cursor.
	/// </remarks>
	public class CursorPositionChangedEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Both positions are set once in the constructor and never changed; EmptyArgs builds a
		/// fresh instance with both at 0 on every access, so setting Cancel on one does not affect
		/// another.
		/// </summary>
		private int mOldCursorPosition;
		private int mNewCursorPosition;

		/// <summary>
		/// Initializes a new instance of the <see cref="CursorPositionChangedEventArgs"/> class.
		/// </summary>
		/// <param name="oldCursorPosition">Old position of cursor.</param>
		/// <param name="newCursorPosition">New position of cursor.</param>
		public CursorPositionChangedEventArgs( int oldCursorPosition, int newCursorPosition )
		{
			mOldCursorPosition = oldCursorPosition;
			mNewCursorPosition = newCursorPosition;
		}

		/// <summary>
		/// Gets the old position of the cursor.
		/// </summary>
		public int OldCursorPosition { get { return mOldCursorPosition; } }
		/// <summary>
		/// Gets the new position of the cursor.
		/// </summary>
		public int NewCursorPosition { get { return mNewCursorPosition; } }
		/// <summary>
		/// Gets the empty arguments defintion.
		/// </summary>
		public static CursorPositionChangedEventArgs EmptyArgs { get { return new CursorPositionChangedEventArgs( 0, 0 ); } }
	}
}
