/*
 * Event arguments for a window whose text changed, adding the new text to the handle kept by the
 * base class; both values are set once and are read-only afterwards.
 */
using System;

namespace RaltaRix.Services
{
	/// <summary>
	/// Provides the desktop hWnd and new string value for a window text change event.
	/// </summary>
	public class WindowTextChangedEventArgs : WindowNotificationEventArgs
	{
		private string mNewText;
		
		public WindowTextChangedEventArgs(IntPtr mWindowHandle, string newText): base(mWindowHandle)
		{
			this.mNewText = newText;
		}
		
		/// <summary>
		/// Gets the new title for this window.
		/// </summary>
		public string NewText
		{
			get
			{
				return mNewText;
			}
		}
	}
}
