using System;
using System.Runtime.InteropServices;
using System.Text;

using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Win32
{
	/// <summary>
	/// The user32 and kernel32 functions and structures the window targets use beyond those of
	/// <see cref="User"/>.
	/// </summary>
	public static class NativeMethods
	{
		public const int SMTO_ABORTIFHUNG = 0x0002;

		[StructLayout(LayoutKind.Sequential)]
		public struct GUITHREADINFO
		{
			public int cbSize;
			public int flags;
			public IntPtr hwndActive;
			public IntPtr hwndFocus;
			public IntPtr hwndCapture;
			public IntPtr hwndMenuOwner;
			public IntPtr hwndMoveSize;
			public IntPtr hwndCaret;
			public RECT rcCaret;
		}

		[DllImport("user32.dll")]
		public static extern bool GetGUIThreadInfo(int idThread, ref GUITHREADINFO lpgui);

		[DllImport("user32.dll")]
		public static extern bool IsWindowUnicode(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int RealGetWindowClass(IntPtr hwnd, StringBuilder pszType, int cchType);

		[DllImport("user32.dll")]
		public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll", EntryPoint = "PostMessageW")]
		public static extern bool PostMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessageW")]
		public static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessageString(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int flags, int timeout, out IntPtr result);

		[DllImport("kernel32.dll")]
		public static extern int GetCurrentThreadId();
	}
}
