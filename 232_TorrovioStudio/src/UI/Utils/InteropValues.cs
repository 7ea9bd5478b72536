/*
 * Defines interop values for window handling: MINMAXINFO with five POINT fields in sequential
 * layout so field order matches the native structure, monitor lookup options, and window dock
 * positions.
 */
using System.Runtime.InteropServices;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Studio.UI.Utils
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MINMAXINFO
	{
		public POINT ptReserved;
		public POINT ptMaxSize;
		public POINT ptMaxPosition;
		public POINT ptMinTrackSize;
		public POINT ptMaxTrackSize;
	};

    internal enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTONULL = 0x00000000,
        MONITOR_DEFAULTTOPRIMARY = 0x00000001,
        MONITOR_DEFAULTTONEAREST = 0x00000002
    }

    public enum WindowDockPosition
    {
        Undocked = 0,
        Left = 1,
        Right = 2
    }
}
