/*
 * Declares managed copies of a WF API's native types so that P/Invoke calls can pass and receive
 * them: sequential-layout structs, the numeric constants and flag bits those calls take, and enums
 * whose ordinal values pick query classes and report session states. Structs nest inline, such as
 * WF_CLIENT_INFO holding a WF_CLIENT_ADDRESS and WF_CLIENT_DRIVES holding WF_DRIVES entries.
 * Reordering or resizing any field therefore shifts every later offset. One Win32 import,
 * GetComputerName, sits beside them.
 */
using System;

using System.Runtime.InteropServices;


namespace RaltaRix.Connectors.Citrix.WFAPI
{
	#region WFAPIInteropBase structures
	public class WFAPIInteropBase
	{
		#region non-api
		/// <summary>
		/// CharSet.Auto marshals pCSDVersion as a 128-character inline buffer in the platform's
		/// default character width. Win32 version queries read OSVersionInfoSize to learn the
		/// struct size, so it is set to Marshal.SizeOf of this struct before a call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct OSVERSIONINFO
		{
			public int OSVersionInfoSize;
			public int MajorVersion; 
			public int MinorVersion; 
			public int BuildNumber; 
			public int PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string pCSDVersion;
		} 

		/// <summary>
		/// With CharSet.Unicode and no exact spelling, the marshaler binds the wide entry point
		/// GetComputerNameW. len goes in as the StringBuilder's capacity in characters; on success
		/// it comes back as the count of characters written.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GetComputerName", CharSet = CharSet.Unicode)]
		public static extern bool GetComputerName([MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder name, ref int len);
		#endregion 

		#region WF_CLIENT_ADDRESS 
		/// <summary>
		/// ByValTStr with SizeConst 20 keeps Address as a 20-byte inline ANSI buffer, so at most 19
		/// characters plus the terminator fit. AddressFamily holds one of the AF_ constants below.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_ADDRESS
		{
			public int AddressFamily;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
			public string Address;
		}
		#endregion
	
		#region WF_APP_INFO
		/// <summary>
		/// Each string field is marshaled as a pointer to an ANSI string, not as inline characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_APP_INFO
		{
			public string pInitialProgram;
			public string pWorkingDirectory;
			public string pApplicationName;
		}
		#endregion

		#region WF_CLIENT_CACHE
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_CACHE
		{
			public int CacheTiny;            
			public int CacheLowMem;          
			public int CacheXms;             
			public int CacheDisk;            
			public int DimCacheSize;         
			public int DimBitmapMin;         
			public int DimSignatureLevel;    
			public int DimFilesysOverhead;   
		}
		#endregion
		#region WF_CLIENT_DISPLAY
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_DISPLAY
		{
			public int HorizontalResolution; 
			public int VerticalResolution;   
			public int ColorDepth;           
		}
		#endregion

		#region WF_CLIENT_DRIVES
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_DRIVES
		{
			public int fAutoClientDrives;
			public int Count;
			/// <summary>
			/// Exactly 20 WF_DRIVES entries sit inline, and Count tells how many of them hold data.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public WF_DRIVES[] Drives;

			public void Initialize()
			{
			}
		}
		#endregion

		#region WF_CLIENT_INFO
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_INFO
		{
			public string Name;
			public string Directory;
			public int BuildNumber;
			public int ProductID;
			public int HardwareID;
			/// <summary>
			/// Embedded by value, so its 4-byte family and 20-byte buffer follow HardwareID
			/// directly inside this struct.
			/// </summary>
			public WF_CLIENT_ADDRESS Address;
		}
		#endregion 

		#region WF_CLIENT_LATENCY
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_CLIENT_LATENCY
		{
			public int Average;
			public int Last;
			public int Deviation;
		}
		#endregion

		#region WF_PROCESS_INFO
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_PROCESS_INFO
		{

			public int SessionId;

			public int ProcessId;

			public string pProcessName;
			public int pUserSid;
		}
		#endregion

		#region WF_SERVER_INFO
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_SERVER_INFO
		{

			public int pServerName;
		}
		#endregion

		#region WF_SESSION_INFO
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_SESSION_INFO
		{
			public int SessionId;
			public string pWinStationName;
			/// <summary>
			/// The enum is marshaled as its underlying int, so native state 4 reads as
			/// WFDisconnected.
			/// </summary>
			public WF_CONNECTSTATE_CLASS State;
		}
		#endregion

		#region WF_SESSION_TIME
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_SESSION_TIME
		{
			/// <summary>
			/// The five doubles are 8 bytes each, 40 bytes in all.
			/// </summary>
			public double ConnectTime; 
			public double DisconnectTime; 
			public double LastInputTime; 
			public double LogonTime; 
			public double CurrentTime; 
		}
		#endregion

		#region WF_USER_INFO
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_USER_INFO
		{

			public string pUserName;
			public string pDomainName;
			public string pConnectionName;
		}
		#endregion

		#region Parameter bases
		#region Constants
		public const System.Int16 WF_CURRENT_SERVER = (System.Int16)0;
		public const System.Int16 WF_CURRENT_SERVER_HANDLE = (System.Int16)0;
		public const System.Int16 WF_CURRENT_SERVER_NAME = (System.Int16)0;
		/// <summary>
		/// The -1 names the caller's own session, while the zero constants above name the local
		/// server.
		/// </summary>
		public const System.Int16 WF_CURRENT_SESSION = (System.Int16)(-1);
		public const System.Int16 IDTIMEOUT = 32000;
		public const System.Int16 IDASYNC = 32001;
		/// <summary>
		/// These shutdown values are single bits that combine with OR, so LOGOFF | REBOOT gives
		/// 0x0005.
		/// </summary>
		public const System.Int16 WF_WSD_LOGOFF = 0x0001;
		public const System.Int16 WF_WSD_SHUTDOWN = 0x0002;
		public const System.Int16 WF_WSD_REBOOT = 0x0004;
		public const System.Int16 WF_WSD_POWEROFF = 0x0008;
		public const System.Int16 WF_WSD_FASTREBOOT = 0x0010;
		public const System.Int16 CLIENTID_CITRIX_DOS = 1;
		public const System.Int16 CLIENTID_CITRIX_TEXT_TERM = 4;
		public const System.Int16 CLIENTID_CITRIX_DIRECTICA = 7;
		public const System.Int16 AF_INET = 2;
		public const System.Int16 AF_IPX = 6;
		public const System.Int16 AF_NETBIOS = 17;
		public const System.Int16 AF_UNKNOWN1 = 20;
		public const System.Int16 WF_DRIVE_REMOVEABLE = 0x0001;
		public const System.Int16 WF_DRIVE_FIXED = 0x0002;
		public const System.Int16 WF_DRIVE_REMOTE = 0x0004;
		public const System.Int16 WF_DRIVE_CDROM = 0x0008;
		public const System.Int16 WF_EVENT_NONE = 0x0000;
		public const System.Int16 WF_EVENT_CREATE = 0x0001;
		public const System.Int16 WF_EVENT_DELETE = 0x0002;
		public const System.Int16 WF_EVENT_RENAME = 0x0004;
		public const System.Int16 WF_EVENT_CONNECT = 0x0008;
		public const System.Int16 WF_EVENT_DISCONNECT = 0x0010;
		public const System.Int16 WF_EVENT_LOGON = 0x0020;
		public const System.Int16 WF_EVENT_LOGOFF = 0x0040;
		public const System.Int16 WF_EVENT_STATECHANGE = 0x0080;
		public const System.Int16 WF_EVENT_LICENSE = 0x0100;
		/// <summary>
		/// 0x7fffffff does not fit Int16, so this constant is Int32 and sets all 31 low event bits.
		/// </summary>
		public const System.Int32 WF_EVENT_ALL = 0x7fffffff;
		/// <summary>
		/// 0x80000000 is above Int32.MaxValue, so only UInt32 can hold this top bit.
		/// </summary>
		public const System.UInt32 WF_EVENT_FLUSH = 0x80000000;
		/// <summary>
		/// 16 equals four 4-byte fields, which is WF_PROCESS_INFO's size when pointers are 4 bytes
		/// wide.
		/// </summary>
		public const System.Int16 WF_PROCESS_INFO_SIZE = 16; 
		#endregion

		#region ENUMS WF_CONFIG_CLASS
		public enum WF_CONFIG_CLASS
		{
			WFUserConfigInitialProgram = 0
			,WFUserConfigWorkingDirectory
			,WFUserConfigfInheritInitialProgram
		} 
		#endregion

		#region ENUMS WF_CONNECTSTATE_CLASS
		public enum WF_CONNECTSTATE_CLASS
		{
			/// <summary>
			/// Values count up from 0, so WFDisconnected is 4 and WFInit is 9.
			/// </summary>
			WFActive = 0
			,WFConnected
			,WFConnectQuery
			,WFShadow
			,WFDisconnected
			,WFIdle
			,WFListen
			,WFReset
			,WFDown
			,WFInit
		} 
		#endregion
		#region WF_DRIVES
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		public struct WF_DRIVES
		{ 
			public int DriveLetter; 
			public int Flags;
		}
		#endregion
	
		#region ENUMS WF_INFO_CLASS
		public enum WF_INFO_CLASS
		{
			WFVersion,
			WFInitialProgram,
			WFWorkingDirectory,
			WFOEMId,
			WFSessionId,
			WFUserName,
			WFWinStationName,
			WFDomainName,
			WFConnectState,
			WFClientBuildNumber,
			WFClientName,
			WFClientDirectory,
			WFClientProductId,
			WFClientHardwareId,
			WFClientAddress,
			WFClientDisplay,
			WFClientCache,
			WFClientDrives,
			WFICABufferLength,
			WFLicenseEnabler,
			/// <summary>
			/// This placeholder holds slot 20, which keeps WFApplicationName at 21 and
			/// WFSessionTime at 27. Removing it would shift each later class down by one.
			/// </summary>
			RESERVED2,
			WFApplicationName,
			WFVersionEx,
			WFClientInfo,
			WFUserInfo,
			WFAppInfo,
			WFClientLatency,
			WFSessionTime
		} 
		#endregion

		#region ENUMS VIRTUAL_CLASS
		public enum WF_VIRTUAL_CLASS
		{
			WFVirtualClientData = 0
		} 
		#endregion
		#endregion
	}
	#endregion
}
