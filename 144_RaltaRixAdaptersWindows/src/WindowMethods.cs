using System;
using System.Runtime.InteropServices;

using RaltaRix.Adapters.Windows.Win32;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Helpers on native windows that the window targets share.
	/// </summary>
	public static class WindowMethods
	{
		/// <summary>
		/// Packs two 16 bit values into an LPARAM as MAKELPARAM does.
		/// </summary>
		public static int MakeLParam(int low, int high)
		{
			return (high << 16) | (low & 0xFFFF);
		}

		/// <summary>
		/// The window with the keyboard focus in the foreground thread.
		/// </summary>
		public static IntPtr GetFocusedWindow()
		{
			NativeMethods.GUITHREADINFO info = new NativeMethods.GUITHREADINFO();
			info.cbSize = Marshal.SizeOf(typeof(NativeMethods.GUITHREADINFO));
			return NativeMethods.GetGUIThreadInfo(0, ref info) ? info.hwndFocus : IntPtr.Zero;
		}

	}
}
