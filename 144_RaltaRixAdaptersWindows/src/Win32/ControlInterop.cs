using System;
using System.Runtime.InteropServices;

using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Status bar messages (commctrl.h).
	/// </summary>
	public static class ControlMessagesWin32
	{
		public const int SB_GETTEXTA = 0x0402;
		public const int SB_GETTEXTLENGTH = 0x0403;
		public const int SB_GETPARTS = 0x0406;
		public const int SB_GETTEXTW = 0x040D;
		public const int SB_GETTEXTLENGTHW = 0x040C;
		public const int SB_ISSIMPLE = 0x040E;
		public const int SB_GETICON = 0x0414;
	}

	/// <summary>
	/// Combo box messages (winuser.h CB_*).
	/// </summary>
	public enum CBM
	{
		GETCOUNT = 0x0146,
		GETCURSEL = 0x0147,
		GETLBTEXT = 0x0148,
		GETLBTEXTLEN = 0x0149,
		SETCURSEL = 0x014E
	}

	/// <summary>
	/// Tool bar button styles (commctrl.h TBSTYLE_*).
	/// </summary>
	[Flags]
	public enum TBSTYLE
	{
		BUTTON = 0x00,
		SEP = 0x01,
		CHECK = 0x02,
		GROUP = 0x04,
		DROPDOWN = 0x08
	}

	/// <summary>
	/// Notification codes that controls send their parent with WM_COMMAND.
	/// </summary>
	public static class IpcSupport
	{
		public const int CBN_SELCHANGE = 1;
	}

	/// <summary>
	/// The messages the injected broker answers for common controls.
	/// </summary>
	public static class ComponentInteropMessages
	{
		public static readonly int WM_OS_GETTOOLBARBUTTON = BrokersInterop.WM_OS_GETTOOLBARBUTTON;
		public static readonly int WM_OS_GETTOOLBARBUTTONRECT = BrokersInterop.WM_OS_GETTOOLBARBUTTONRECT;
		public static readonly int WM_OS_GETTOOLBARBUTTONTEXT = BrokersInterop.WM_OS_GETTOOLBARBUTTONTEXT;
	}

	/// <summary>The header of a WM_NOTIFY message.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR
	{
		public IntPtr hwndFrom;
		public int idFrom;
		public int code;
	}

	/// <summary>DTN_DATETIMECHANGE notification.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NMDATETIMECHANGE
	{
		public NMHDR nmhdr;
		public int dwFlags;
		public SYSTEMTIME st;
	}

	/// <summary>LVM_HITTEST information.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct LVHITTESTINFO
	{
		public POINT pt;
		public int flags;
		public int iItem;
		public int iSubItem;
		public int iGroup;
	}

	/// <summary>A tool bar button as TB_GETBUTTON reports it (the layout the broker writes).</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TBBUTTON
	{
		public int iBitmap;
		public int idCommand;
		public byte fsState;
		public byte fsStyle;
		public short bReserved;
		public IpcPointer dwData;
		public IpcPointer iString;
	}
}
