using System;
using RaltaRix.Adapters.Windows;
using Win32 = RaltaRix.Adapters.Windows.Win32.NativeMethods;

namespace Torrovio.Interop
{
	/// <summary>
	/// Sends window messages that must be answered within a timeout (a broker window, say).
	/// </summary>
	public static class SendMessageService
	{
		/// <summary>
		/// Sends the message and waits up to timeout ms for the window's answer.
		/// </summary>
		/// <returns>The window's answer.</returns>
		/// <exception cref="SendMessageTimeoutException">The window did not answer in time, or is hung or gone.</exception>
		public static IntPtr SendMessage(IntPtr hwnd, int message, IntPtr wparam, IntPtr lparam, int timeout)
		{
			IntPtr result;
			if (Win32.SendMessageTimeout(hwnd, message, wparam, lparam, Win32.SMTO_ABORTIFHUNG, timeout, out result) == IntPtr.Zero)
				throw new SendMessageTimeoutException(hwnd, message, timeout);
			return result;
		}
	}
}
