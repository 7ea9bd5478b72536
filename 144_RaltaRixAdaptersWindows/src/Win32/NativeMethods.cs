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
		public const int GW_HWNDNEXT = 2;
		public const int GW_HWNDPREV = 3;
		public const int GW_OWNER = 4;
		public const int GW_CHILD = 5;
		public const int GCLP_HMODULE = -16;
		public const int WM_NCHITTEST = 0x0084;

		/// <summary>GetClassLongPtr, which 32 bit Windows exports as GetClassLong.</summary>
		public static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
		{
			return IntPtr.Size == 8 ? GetClassLongPtr64(hWnd, nIndex) : new IntPtr(GetClassLong32(hWnd, nIndex));
		}

		[DllImport("user32.dll", EntryPoint = "GetClassLongPtrW")]
		private static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "GetClassLongW")]
		private static extern int GetClassLong32(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

		public delegate bool EnumChildProc(IntPtr hwnd, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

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

		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessageBuffer(IntPtr hWnd, int msg, IntPtr wParam, StringBuilder lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, int wParam, int lParam, int flags, int timeout, ref int result);

		[DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int flags, int timeout, out IntPtr result);

		[DllImport("kernel32.dll")]
		public static extern int GetCurrentThreadId();
	}
}
