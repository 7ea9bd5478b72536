using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Interop
{
public class BrokersInterop
{
	#region Constructors

	#endregion

	#region Public Methods

	public static void Initialize(string searchPath)
	{
		SharedMemoryInterop.Initialize(searchPath);
		UtilitiesInterop.Initialize(searchPath);
	}

	#endregion

	#region Private Methods
	private static bool BrokersInteropIsReady()
	{
		lock (sSyncLock)
		{
			if (!sInteropIsReady)
			{
				IntPtr module;

				// check the pointer size to determine whether this process is 64 bit.
				if (IntPtr.Size == 4)
					sIs64Bit = false;
				else
					sIs64Bit = true;

				// load the module
				module = GetModuleHandle(sIs64Bit ? WINDOWS_BROKER_MODULE_NAME64 : WINDOWS_BROKER_MODULE_NAME32);


				IntPtr PerformClickFunc = GetProcAddress(module, "PerformClick");
				if (PerformClickFunc != IntPtr.Zero)
				{
					try
					{
						sPerformClick = (PerformClickDelegate)Marshal.GetDelegateForFunctionPointer(PerformClickFunc, typeof(PerformClickDelegate));
					}
					catch (Exception)
					{
						return false;
					}


					sInteropIsReady = true;
				}
			}
			return sInteropIsReady;
		}
	}

	public static void PerformClick(IntPtr hwnd, int x, int y, int button, int clicks, IntPtr hEvent, int keyState)
	{
		//assuming x64 process <-> managed 64-bit windows broker process here.
		if (BrokersInteropIsReady())
			sPerformClick(hwnd, x, y, button, clicks, hEvent, keyState);
		else throw new InvalidOperationException("WindowsBrokerInterop.PerformClick: Function was not called because interop is not correctly set up.");
	}
	#endregion

	#region DLL Imports

	[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
	private static extern IntPtr GetModuleHandle(string moduleName);

	[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)]string procName);



	#endregion

	#region Structs

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class EmStreamData
	{
		public IpcHandle hMemory; // handle to memory block
		public Int64 iSize; // size of memory block
		public bool bLarge; // true if the data is larger than the memory block
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class OSMSG
	{
		public IpcHandle hWnd;
		public int uMsg;
		public IpcPointer wParam;
		public IpcPointer lParam;
		public IpcPointer lResult;
		public bool bAlt, bCtrl, bShift, bCancel;
		public bool bIsInput;
	}

	#endregion

	#region Public Constants
	public const int WM_OS_MSG_RECEIVED = 0x8001;
	public const int WM_OS_WINDOW_CREATED = 0x8002;
	public const int WM_OS_PROCESS_CREATED = 0x8003;
	public const int WM_OS_SETPARENT = 0x8004;
	public const int WM_OS_LIBRARY_LOADED = 0x8005;
	public const int WM_OS_MSG_PROCESSED = 0x8006;
	public const int WM_OS_MSG_CUSTOM = 0x8007;
	public const int WM_OS_ENTERIDLE = 0x8008;
	public const int WM_OS_EXITIDLE = 0x8009;
	public const int WM_OS_RESPONSE = 0x800A;
	public const int WM_OS_CONTEXTMENU_OPENED = 0x800B;
	public const int WM_OS_CONTEXTMENU_CLOSED = 0x800C;
	public const int WM_OS_HIDEABLE_WND_CREATED = 0x800D;
	public const int WM_OS_MENU_UPDATED = 0x800E;
	public const int WM_OS_ADAPTER_REQUEST = 0x800F;

	// Standard window messages the brokers watch for.
	public const int WM_SETREDRAW = 0x000B;
	public const int WM_SETTEXT = 0x000C;
	public const int WM_SHOWWINDOW = 0x0018;

	public readonly static int WM_OS_SET_KEYBOARD_STATE = User.RegisterWindowMessage("WM_OS_SET_KEYBOARD_STATE");
	public readonly static int WM_OS_ATTACH_WINDOW = User.RegisterWindowMessage("WM_OS_ATTACH_WND");
	public readonly static int WM_OS_DETACH_WINDOW = User.RegisterWindowMessage("WM_OS_DETACH_WND");
	public readonly static int WM_OS_GET_FOCUS = User.RegisterWindowMessage("WM_OS_GET_FOCUS");
	public readonly static int WM_OS_SET_FOCUS = User.RegisterWindowMessage("WM_OS_SET_FOCUS");
	public readonly static int WM_OS_SEND_NOTIFY = User.RegisterWindowMessage("WM_OS_DO_NOTIFY");
	public readonly static int WM_OS_CAPTURE_BITMAP = User.RegisterWindowMessage("WM_OS_CAPTURE_BITMAP");
	public readonly static int WM_OS_CAPTURE_GDI_TEXT = User.RegisterWindowMessage("WM_OS_CAPTURE_GDI_TEXT");
	public readonly static int WM_OS_CAPTURE_GDI_TEXT_DIRECT = User.RegisterWindowMessage("WM_OS_CAPTURE_GDI_TEXT_DIRECT");
	public readonly static int WM_OS_GET_RTF_TEXT = User.RegisterWindowMessage("WM_OS_GET_RTF_TEXT");
	public readonly static int WM_OS_GET_RTF_LENGTH = User.RegisterWindowMessage("WM_OS_GET_RTF_LENGTH");
	public readonly static int WM_OS_SET_RTF = User.RegisterWindowMessage("WM_OS_SET_RTF");
	public readonly static int WM_OS_TEXT_GET_CURSOR_POS = User.RegisterWindowMessage("WM_OS_TEXT_GET_CURSOR_POS");
	public readonly static int WM_OS_PERFORMCLICK = User.RegisterWindowMessage("WM_OS_PERFORMCLICK");
	public readonly static int WM_OS_SHOWCONTEXTMENU = User.RegisterWindowMessage("WM_OS_SHOWCONTEXTMENU");
	public readonly static int WM_OS_HIDECONTEXTMENU = User.RegisterWindowMessage("WM_OS_HIDECONTEXTMENU");
	public readonly static int WM_OS_MENU_STATECHANGED = User.RegisterWindowMessage("WM_OS_MENU_STATECHANGED");
	public readonly static int WM_OS_SHOW_TOOLTIP = User.RegisterWindowMessage("WM_OS_SHOW_TOOLTIP");
	public readonly static int WM_OS_HIDE_TOOLTIP = User.RegisterWindowMessage("WM_OS_HIDE_TOOLTIP");
	public readonly static int WM_OS_UPDATE_TOOLTIP = User.RegisterWindowMessage("WM_OS_UPDATE_TOOLTIP");
	public readonly static int WM_OS_DESTROY_TOOLTIP = User.RegisterWindowMessage("WM_OS_DESTROY_TOOLTIP");
	public readonly static int WM_OS_DRAWITEM_GETTEXT = User.RegisterWindowMessage("WM_OS_DRAWITEM_GETTEXT");
	public readonly static int WM_OS_SIMULATE_KEYBOARD_INPUT = User.RegisterWindowMessage("WM_OS_SIMULATE_KEYBOARD_INPUT");
	public readonly static int WM_OS_GET_ORIGINAL_RECT = User.RegisterWindowMessage("WM_OS_GET_ORIGINAL_RECT");
	public readonly static int WM_OS_GET_HIDDEN_WINDOW_INFO = User.RegisterWindowMessage("WM_OS_GET_HIDDEN_WINDOW_INFO");
	public readonly static int WM_OS_GETTOOLBARBUTTON = User.RegisterWindowMessage("WM_OS_GETTOOLBARBUTTON");
	public readonly static int WM_OS_GETTOOLBARBUTTONRECT = User.RegisterWindowMessage("WM_OS_GETTOOLBARBUTTONRECT");
	public readonly static int WM_OS_GETTOOLBARBUTTONTEXT = User.RegisterWindowMessage("WM_OS_GETTOOLBARBUTTONTEXT");
	public readonly static int WM_OS_GETSTATUSBARTEXT = User.RegisterWindowMessage("WM_OS_GETSTATUSBARTEXT");
	public readonly static int WM_OS_SETSTATUSBARTEXT = User.RegisterWindowMessage("WM_OS_SETSTATUSBARTEXT");
	public readonly static int WM_OS_GETTABTEXT = User.RegisterWindowMessage("WM_OS_GETTABTEXT");
	public readonly static int WM_OS_GETUPDOWNMINMAX = User.RegisterWindowMessage("WM_OS_GETUPDOWNMINMAX");
	public readonly static int WM_OS_GETDOTNETCONTROLNAME = User.RegisterWindowMessage("WM_OS_GETDOTNETCONTROLNAME");
	public readonly static int WM_OS_GETDOTNETCONTROLTYPE = User.RegisterWindowMessage("WM_OS_GETDOTNETCONTROLTYPE");
	public readonly static int WM_OS_GETDATETIMEVALUE = User.RegisterWindowMessage("WM_OS_GETDATETIMEVALUE");
	public readonly static int WM_OS_SETDATETIMEVALUE = User.RegisterWindowMessage("WM_OS_SETDATETIMEVALUE");
	public readonly static int WM_OS_GETCALENDARDATE = User.RegisterWindowMessage("WM_OS_GETCALENDARDATE");
	public readonly static int WM_OS_SETCALENDARDATE = User.RegisterWindowMessage("WM_OS_SETCALENDARDATE");
	public readonly static int WM_OS_GETCALENDARRANGE = User.RegisterWindowMessage("WM_OS_GETCALENDARRANGE");
	public readonly static int WM_OS_SETCALENDARRANGE = User.RegisterWindowMessage("WM_OS_SETCALENDARRANGE");
	public readonly static int WM_OS_GETTVITEXT = User.RegisterWindowMessage("WM_OS_GETTVITEXT");
	public readonly static int WM_OS_GETTVIRECT = User.RegisterWindowMessage("WM_OS_GETTVIRECT");
	public readonly static int WM_OS_TVHITTEST = User.RegisterWindowMessage("WM_OS_TVHITTEST");
	public readonly static int WM_OS_GETLVCOLUMNTEXT = User.RegisterWindowMessage("WM_OS_GETLVCOLUMNTEXT");
	public readonly static int WM_OS_GETLVITEMTEXT = User.RegisterWindowMessage("WM_OS_GETLVITEMTEXT");
	public readonly static int WM_OS_LVHITTEST = User.RegisterWindowMessage("WM_OS_LVHITTEST");
	public readonly static int WM_OS_LVSETITEMSTATE = User.RegisterWindowMessage("WM_OS_LVSETITEMSTATE");
	public readonly static int WM_OS_GETLVITEMRECT = User.RegisterWindowMessage("WM_OS_GETLVITEMRECT");
	public readonly static int WM_OS_GETLVSUBITEMRECT = User.RegisterWindowMessage("WM_OS_GETLVSUBITEMRECT");
	public readonly static int WM_OS_LVACTIVATEITEM = User.RegisterWindowMessage("WM_OS_LVACTIVATEITEM");
	public readonly static int WM_OS_SENDNOTIFICATIONMESSAGE = User.RegisterWindowMessage("WM_OS_SENDNOTIFICATIONMESSAGE");
	public readonly static int WM_OS_GETBUTTONINFO = User.RegisterWindowMessage("WM_OS_GETBUTTONINFO");
	public readonly static int WM_OS_MODULE_NAME_FOR_ADDRESS = User.RegisterWindowMessage("WM_OS_MODULE_NAME_FOR_ADDRESS");
	public readonly static int WM_OS_GET_MSAAMENUNAME = User.RegisterWindowMessage("WM_OS_GET_MSAAMENUNAME");
	public readonly static int WM_OS_LBSETITEMDATA = User.RegisterWindowMessage("WM_OS_LBSETITEMDATA");


	//Text Change Info
	public const int OS_TEXT_SCREEN_CHANGED = 1;

	public const string WINDOWS_BROKER_MODULE_NAME32 = "Torrovio.Windows.Broker.x32.dll";
	public const string WINDOWS_BROKER_MODULE_NAME64 = "Torrovio.Windows.Broker.x64.dll";

	#endregion

	#region structs
	[StructLayout(LayoutKind.Explicit, Size = 68)]
	public class PerformClickData
	{
		[FieldOffset(0)]
		public int x;
		[FieldOffset(4)]
		public int y;
		[FieldOffset(8)]
		public int btn;
		[FieldOffset(12)]
		public int clicks;
		[FieldOffset(16), MarshalAs(UnmanagedType.Bool)]
		public bool sync;
		[FieldOffset(20)]
		public int keyState;
		[FieldOffset(24), MarshalAs(UnmanagedType.ByValTStr, SizeConst = 44)]
		public string lpEventName; //wstring
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class CommandResponse
	{
		public IpcHandle hwnd;
		public IpcHandle hdc;
		public int command;
		public int placeHolder; //No safe cross platform equivalent to DWORD_PTR
		public IpcPointer result; //..no safe cross platform equivalent to DWORD_PTR
		public IpcHandle hMemory;
		public int memSize;
		public RECT rect;
		public int count;
		public int clientAreaOnly;
		public int includeChildren;
		public int useMemoryDC;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class ProcessCreatedData
	{
		public int dwProcessId; // PID for that application process (NOTE: DWORD doesn't marshal as unsigned 32-bits int, must use the underlying type)
		public bool bHookChildProcesses; // Should we hook processes the captured process creates?
		public bool bHookConsole; // Hook the console to get the output?
		public bool bHideApplication; // Hides any window belonging to the application unless bHookWindows is true
		public bool bHookWindows; // Should we hook windows this process shows?
		public IpcHandle hResponseWindow; // Window to send messages back to our process if needed
		public bool bSuppressForegroundWindows; // When creating new windows while hiding the application, suppress automatically showing the application's foreground window
		public bool bReparentApplication; // This setting will reparent application windows rather than hiding them
		public IpcHandle hDeploymentDir; // Directory to deploy RaltaRix libraries to...if running in no-inject deployment mode, most binaries (not all) do not need to be deployed.

		public IpcHandle hAdapterName; // Used to uniquely identify dlls from RaltaRix (such as outlook's visualadapter.dll vs the guest's)
		public bool bSendDirectGenericEvents; // Toggles whether the hookerosgeneric.dll PostMessageHooks send their events directly or via our dispatch window's threadproc.
		public IpcHandle hCommandLine; // Command line isn't passed and waiting on the dispatch thread to get the output from GetCommandLine....this is used as an optimization
		public IpcHandle hProcessName;
		public int dwReserved; // Check that the rest of this data is not empty(total run length / 4 bytes)
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class WindowCreatedData
	{
		public IpcHandle hWnd; // Window handle....32/64 bit compatible
		public int iControlType; // Type of Window (e.g. combobox/listbox/etc.)
		public bool bIsUnicode; // True if the window is unicode
	}

	[StructLayout(LayoutKind.Sequential)]
	public class ContextMenuData
	{
		public IpcHandle hMenu;
		public int uFlags;
		public IpcHandle hWnd;
		public bool bCancel;
		public IpcPointer lResult;
		public IpcHandle hWndFromPoint;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class MenuStateData
	{
		public UInt32 uItem;
		public bool bByPosition;
		public bool bEnabledChanged;
		public bool bEnabled;
		public bool bCheckedChanged;
		public bool bChecked;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class MenuItemData
	{
		public IpcPointer hMenu;
		public UInt32 menuItemPosition;
		public UInt32 placeHolder;
	}

	public class ControlType
	{
		private ControlType() { }
		public const int WINDOW = 0;
		public const int ANIMATION = 1;
		public const int BUTTON = 2;
		public const int COMBOBOX = 3;
		public const int COMBOBOXEX = 4;
		public const int DATETIMEPICKER = 5;
		public const int DRAGLISTBOX = 6;
		public const int EDIT = 7;
		public const int FLATSCROLLBAR = 8;
		public const int HEADER = 9;
		public const int HOTKEY = 10;
		public const int IMAGELIST = 11;
		public const int IPADDRESS = 12;
		public const int LISTBOX = 13;
		public const int LISTVIEW = 14;
		public const int MONTHCALENDAR = 15;
		public const int PAGER = 16;
		public const int PROGRESSBAR = 17;
		public const int PROPERTYSHEET = 18;
		public const int REBAR = 19;
		public const int RICHEDIT = 20;
		public const int SCROLLBAR = 21;
		public const int STATIC = 22;
		public const int STATUSBAR = 23;
		public const int SYSLINK = 24;
		public const int TABCONTROL = 25;
		public const int TOOLBAR = 26;
		public const int TOOLTIP = 27;
		public const int TRACKBAR = 28;
		public const int TREEVIEW = 29;
		public const int UPDOWN = 30;
	}

	public enum ToolTipAnchorPosition
	{
		TopRight,
		BottomLeft,
		BottomRight
	};
	public enum ToolTipIcon
	{
		None,
		Info,
		Warning,
		Error
	};
	public enum RtfOption
	{
		RtfText = 0x1,
		PlainText = 0x2
	};

	/// <summary>
	/// Mouse buttons of <see cref="PerformClickData.btn"/> and <see cref="PerformClick"/>, as the MK_ key state bits.
	/// </summary>
	public static class MouseButton
	{
		public const int BtnLeft = 0x0001;
		public const int BtnRight = 0x0002;
	}

	/// <summary>
	/// Notification codes and flags of the common controls' window messages.
	/// </summary>
	public static class WindowMessages
	{
		public enum ListViewEvents
		{
			LVN_ENDLABELEDITA = -106,
			LVN_ITEMACTIVATE = -114,
			LVN_ENDLABELEDITW = -176
		}

		[Flags]
		public enum ListViewNextItemFlags
		{
			LVNI_SELECTED = 0x0002
		}
	}

	/// <summary>
	/// Window style bits of the common controls.
	/// </summary>
	public static class ControlStyles
	{
	}

	[Flags]
	public enum ListViewStyles : long
	{
		LVS_SINGLESEL = 0x0004
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class ToolTipData
	{
		public IpcHandle TextMemory = new IpcHandle(SharedMemory.INVALID_MEMORY);
		public IpcHandle TitleMemory = new IpcHandle(SharedMemory.INVALID_MEMORY);
		public int ClientRectLeft;
		public int ClientRectTop;
		public int ClientRectRight;
		public int ClientRectBottom;
		public int AnchorStyle;
		public int TextColor = ConvertToCOLORREF(SystemColors.InfoText);
		public int BackgroundColor = ConvertToCOLORREF(SystemColors.Info);
		public int MaxWidth = -1;
		public int Icon = 0;

		public static Int32 ConvertToCOLORREF(Color color)
		{
			return color.R | (color.G << 8) | (color.B << 16);
		}
	}


	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class HookResponse
	{
		public IpcHandle hwnd;
		public int message;
		public IpcPointer wParam;
		public IpcPointer lParam;
		public IpcPointer lResult;
		public IpcHandle hwndFrom;
		public IpcHandle idFrom;
		public int code;
		public bool alt;
		public bool ctrl;
		public bool shift;
		public bool cancel;
	}


	#endregion

	#region Delegates

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void PerformClickDelegate(IntPtr hWnd, int x, int y, int button, int clicks, IntPtr hEvent, int keyState);


	#endregion

	#region Public Methods

	public static IntPtr NativeGetWindowByTitle(int pid, string title)
	{
		return UtilitiesInterop.GetWindowByTitle((uint)pid, title);
	}

	public static void AttachWindow(IntPtr hwnd)
	{
		User.SendMessage(hwnd, BrokersInterop.WM_OS_ATTACH_WINDOW, 0, 0);
	}

	public static void DetachWindow(IntPtr hwnd)
	{
		User.SendMessage(hwnd, BrokersInterop.WM_OS_DETACH_WINDOW, 0, 0);
	}

	public static string GetModuleNameForAddress(IntPtr hwnd, UInt64 address)
	{
		int processId = 0;
		User.GetWindowThreadProcessId(hwnd, ref processId);

		byte[] addressBytes = BitConverter.GetBytes(address);
		using (SharedMemory addressMem = new SharedMemory(addressBytes, processId))
		{
			addressMem.FreeAllOnDispose = true;
			int moduleMem = User.SendMessage(hwnd, WM_OS_MODULE_NAME_FOR_ADDRESS, addressMem.Handle.ToInt32(), 0);
			if (moduleMem != SharedMemory.INVALID_MEMORY.ToInt32())
			{
				using (SharedMemory foundName = new SharedMemory((IntPtr)moduleMem, true))
				{
					return foundName.ReadStringUnicode();
				}
			}
		}

		throw new ApplicationException(String.Format("Unable to locate a module containing the address 0x{0:X16}", address));
	}

	public static string GetMSAAMenuNameFromAddress(IntPtr hwnd, IntPtr hMenu, uint position)
	{
		MenuItemData mItemData = new MenuItemData();
		mItemData.hMenu = new IpcPointer(hMenu);
		mItemData.menuItemPosition = position;

		using (SharedMemory mItemDataMem = new SharedMemory(mItemData))
		{
			mItemDataMem.FreeAllOnDispose = true;
			int menuNameMem = User.SendMessage(hwnd, WM_OS_GET_MSAAMENUNAME, mItemDataMem.Handle.ToInt32(), 0);
			if (menuNameMem != SharedMemory.INVALID_MEMORY.ToInt32())
			{
				using (SharedMemory foundName = new SharedMemory((IntPtr)menuNameMem, true))
				{
					return foundName.ReadStringUnicode();
				}
			}
		}

		return string.Empty;
	}
	public static void SimulateKeyboardInput(IntPtr hwnd, string keys)
	{
		SimulateKeyboardInput(hwnd, keys, false, 0);
	}

	/// <summary>
	/// Given a window handle, this method will synchronously simulate low
	/// level keyboard input into that window. In addition to the hwnd, this
	/// method takes a Url-like string identifying the keystrokes to simulate
	/// (to include alt/ctrl/shift presses and releases and the key codes for
	/// various alphanumeric and virtual key codes).
	/// </summary>
	/// <param name="hwnd"></param>
	/// <param name="keys"></param>
	/// <param name="timeout">Milliseconds to wait for the operation before giving up</param>
	public static void SimulateSynchronousKeyboardInput(IntPtr hwnd, string keys, int timeout)
	{
		SimulateKeyboardInput(hwnd, keys, true, timeout);
	}

	private static void SimulateKeyboardInput(IntPtr hwnd, string keys, bool synchronous, int timeout)
	{
        if (hwnd == IntPtr.Zero)
        {
            throw new ArgumentNullException("hwnd", "hwnd cannot be a null ptr.");
        }

        if (keys == null)
        {
            throw new ArgumentNullException("keys", "Keys cannot be null.");
        }

        int processid = 0;
        User.GetWindowThreadProcessId(hwnd, ref processid);

        SharedMemory keyStream = new SharedMemory(keys, processid);
        keyStream.FreeAllOnDispose = true;


        if (!synchronous)
        {
            User.SendMessage(hwnd, BrokersInterop.WM_OS_SIMULATE_KEYBOARD_INPUT, keyStream.Handle, IntPtr.Zero);
        }
        else
        {

            string eventName = Guid.NewGuid().ToString();

            EventWaitHandle handle = CreateWaitHandle(eventName);
            if (handle == null)
            {
                throw new ApplicationException("Unable to create EventWaitHandle.");
            }

            SharedMemory eventNameMem = new SharedMemory(eventName, processid);
            eventNameMem.FreeAllOnDispose = true;


            try
            {
                User.SendMessage(hwnd, BrokersInterop.WM_OS_SIMULATE_KEYBOARD_INPUT, keyStream.Handle, eventNameMem.Handle);
                if (!handle.WaitOne(timeout, false))
                {
                    throw new TimeoutException(String.Format("The SimulateKeyboardInput message failed to be processed within {0} milliseconds.", timeout));
                }
            }
            finally
            {
                if (handle != null)
                {
                    handle.Close();
                }
            }
        } 

	}

	private static EventWaitHandle CreateWaitHandle(string eventName)
	{
		bool wasCreated;
		System.Security.AccessControl.EventWaitHandleSecurity security = new System.Security.AccessControl.EventWaitHandleSecurity();
		bool noOwner = false;
		security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
			new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
			System.Security.AccessControl.EventWaitHandleRights.Modify,
			System.Security.AccessControl.AccessControlType.Allow));

		EventWaitHandle handle = new EventWaitHandle(noOwner, EventResetMode.ManualReset, eventName, out wasCreated, security);

		if (!wasCreated)
		{
			return null;
		}

		return handle;
	}


	private static bool sInteropIsReady = false;
	private static bool sIs64Bit = false;
	private static PerformClickDelegate sPerformClick = null;
	private readonly static object sSyncLock = new object();


	#endregion

}
}
