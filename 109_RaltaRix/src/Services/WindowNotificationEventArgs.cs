/*
 * Base event arguments that carry only a window handle, fixed at construction; the window-created
 * and text-changed arguments derive from it to add their own data.
 */
using System;

namespace RaltaRix.Services
{
	/// <summary>
	/// Provides the window handle for a window management event.
	/// </summary>
	public class WindowNotificationEventArgs : EventArgs
	{
		private IntPtr mWindowHandle;
		
		public WindowNotificationEventArgs(IntPtr mWindowHandle)
		{
			this.mWindowHandle = mWindowHandle;
		}
		
		/// <summary>
		/// Gets the window handle.
		/// </summary>
		public IntPtr WindowHandle
		{
			get
			{
				return mWindowHandle;
			}
		}
	}
}
