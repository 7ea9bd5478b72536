using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Interop.External.Windows
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public POINT pt;
    }

    public enum SystemMetric
    {
        SM_CYCAPTION = 4,
        SM_CXVIRTUALSCREEN = 78,
        SM_CYVIRTUALSCREEN = 79,
    }

    public enum SetWindowLongValues
    {
        GWL_EXSTYLE = -20,
        GWL_STYLE = -16,
    }

    public enum ShowWindowCommand
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_MINIMIZE = 6,
        SW_RESTORE = 9,
    }

    [Flags]
    public enum RedrawWindowFlags : uint
    {
        RDW_INVALIDATE = 0x0001,
        RDW_ALLCHILDREN = 0x0080,
    }

    [Flags]
    public enum WindowStyles : uint
    {
        WS_THICKFRAME = 0x00040000,
        WS_SYSMENU = 0x00080000,
        WS_DLGFRAME = 0x00400000,
        WS_VISIBLE = 0x10000000,
    }

    [Flags]
    public enum WindowsExStyles : uint
    {
        WS_EX_TOOLWINDOW = 0x00000080,
    }

    public enum WindowMessages
    {
        WM_SETFOCUS = 0x0007,
        WM_NOTIFY = 0x004E,
        WM_LBUTTONUP = 0x0202,
        WM_LBUTTONDBLCLK = 0x0203,
        WM_RBUTTONDOWN = 0x0204,
        WM_RBUTTONUP = 0x0205,
        WM_RBUTTONDBLCLK = 0x0206,
        WM_MBUTTONDOWN = 0x0207,
        WM_MBUTTONUP = 0x0208,
        WM_MBUTTONDBLCLK = 0x0209,
        WM_CUT = 0x0300,
        WM_COPY = 0x0301,
        WM_PASTE = 0x0302,
    }

    public enum WM
    {
        SETREDRAW = 0x000B,
        TB_ENABLEBUTTON = 0x0401,
        TB_PRESSBUTTON = 0x0403,
        TB_HIDEBUTTON = 0x0404,
        TB_ISBUTTONENABLED = 0x0409,
        TB_ISBUTTONPRESSED = 0x040B,
        TB_ISBUTTONHIDDEN = 0x040C,
        TB_GETBUTTONTEXTA = 0x042D,
        TB_GETBUTTONTEXTW = 0x044B,
    }

    public enum ListViewMessages
    {
        LVM_GETITEMCOUNT = 0x1004,
        LVM_SETITEMA = 0x1006,
        LVM_INSERTITEMA = 0x1007,
        LVM_DELETEITEM = 0x1008,
        LVM_DELETEALLITEMS = 0x1009,
        LVM_GETNEXTITEM = 0x100C,
        LVM_INSERTCOLUMNA = 0x101B,
        LVM_DELETECOLUMN = 0x101C,
        LVM_SETITEMTEXTA = 0x102E,
        LVM_SORTITEMS = 0x1030,
        LVM_GETSELECTEDCOUNT = 0x1032,
        LVM_SETITEMW = 0x104C,
        LVM_INSERTITEMW = 0x104D,
        LVM_SORTITEMSEX = 0x1051,
        LVM_INSERTCOLUMNW = 0x1061,
        LVM_SETITEMTEXTW = 0x1074,
        LVM_SETVIEW = 0x108E,
        LVM_GETVIEW = 0x108F,
    }
}
