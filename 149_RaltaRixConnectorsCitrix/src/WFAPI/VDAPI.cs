/*
 * Defines the wire structures and constants shared with the virtual channel driver, plus helpers
 * that convert them. Three window message ids are registered by name on first use and cached in
 * static fields. OPSPMSG is the fixed 2080-byte chunk of header and payload that
 * ContextMessageHandler fills and reads. CONTEXTMSG carries a window message's type and raw wParam
 * and lParam bytes. ConvertToMessage rebuilds a Windows Forms Message from a CONTEXTMSG, and the
 * string helpers use UTF-16.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Torrovio.Memory;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
    /// <summary>
    /// Represents an object that may be passed to functions in a virtual channel DLL.
    /// Methods to extract the data are also provided.
    /// </summary>
    public class VDAPI
    {
        #region wmVCDriverConnect
        /// <summary>
        /// Zero means the id is not registered yet; the getter retries on each access until
        /// registration returns a non-zero id.
        /// </summary>
        private static uint _wmVCDriverConnect = 0;
        /// <summary>
        /// Gets the wmVCDriverConnect.
        /// </summary>
        public static uint wmVCDriverConnect
        {
            get 
            {
                // RegisterWindowMessage returns the same id system-wide for the same string, which
                // lets separate processes agree on the message. On failure the error is traced and
                // 0 is returned instead of an exception being thrown.
                if(_wmVCDriverConnect == 0)
                {
                    try
                    {
                        _wmVCDriverConnect = (uint)User.RegisterWindowMessage("WM_VC_DRIVER_CONNECT_MESSAGE");
                    }
                    catch(Exception ex)
                    {
                        string exMessage = ex.Message;
                        if(ex.InnerException != null)
                            exMessage = ex.InnerException.Message;

                        Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, "RegisterWindowMessage failed for WM_VC_DRIVER_CONNECT_MESSAGE: " + exMessage);
                    }
                }
                return _wmVCDriverConnect; 
            }
        }
        #endregion

        #region wmVCServerReady
        private static uint _wmVCServerReady = 0;
        public static uint wmVCServerReady
        {
            get 
            {
                // Uses the same lazy, retrying registration as wmVCDriverConnect.
                if(_wmVCServerReady == 0)
                {
                    try
                    {
                        _wmVCServerReady = (uint)User.RegisterWindowMessage("WM_SERVER_READY_MESSAGE");
                    }
                    catch(Exception ex)
                    {
                        string exMessage = ex.Message;
                        if(ex.InnerException != null)
                            exMessage = ex.InnerException.Message;

                        Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, "RegisterWindowMessage failed for WM_SERVER_READY_MESSAGE: " + exMessage);
                    }
                }
                return _wmVCServerReady; 
            }
        }
        #endregion

        #region wmVCResync
        private static uint _wmVCResync = 0;
        public static uint wmVCResync
        {
            get
            {
				// Uses the same lazy, retrying registration as wmVCDriverConnect.
				if (_wmVCResync == 0)
				{
					try
					{
						_wmVCResync = (uint)User.RegisterWindowMessage("WM_VC_DRIVER_RESYNC_MESSAGE");
					}
					catch (Exception ex)
					{
						string exMessage = ex.Message;
						if (ex.InnerException != null)
							exMessage = ex.InnerException.Message;
						Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, "RegisterWindowMessage failed for WM_VC_DRIVER_RESYNC_MESSAGE: " + exMessage);
					}
				}
				return _wmVCResync;
            }
        }
        #endregion

        public static readonly uint wmVCPingRequest			= 12;
        public static readonly uint wmVCPingResponse		= 13;
        /// <summary>
        /// Equals the marshalled size of OPSPMSG: 80 header bytes plus the 2000-byte Message array.
        /// </summary>
        public static readonly uint MAXDATALEN				= 2048 + 32; //=2080
        /// <summary>
        /// Largest payload per chunk, matching the SizeConst of 2000 on OPSPMSG.Message. It is a
        /// writable static field that ChunkMessage reads on every call, while the marshalled array
        /// size stays fixed at 2000.
        /// </summary>
        public static int MAX_SEND_BYTES                    = 2000;

        public enum MessageReturnType {Success, NoMessage, Error, Running};
        public enum INTERNALMSGTYPE
        {
			TEXTMSG = 1,
			CONTEXTMSG = 3,
			ACK_ONLY_MSG = 4,
			SERVER_READY_MSG = 5,
			RESYNC_MSG = 6
        } ;
		public const ushort VC_OPSP_SIGNATURE = 0x4950;

        /// <summary>
        /// The running totals in the comments track the marshalled offsets, which end at 2080
        /// bytes. Reordering fields or changing a SizeConst changes this layout and size.
        /// </summary>
        public struct OPSPMSG
        {
            public int uSign;                                               // 4 bytes            =   4
            public int uType;                                               // 4 bytes            =   8
            public int uLen;                                                // 4 bytes            =  12
            public int fRetReq;                                             // 4 bytes            =  16
            public int uTransactionId;                                      // 4 bytes            =  20
            public int uAcknowledgedTransaction;                            // 4 bytes            =  24
            public int ulServerMS;                                          // 4 bytes            =  28
            public int uMessageLen;                                         // 4 bytes            =  32
            public int uMType;                                              // 4 bytes            =  36
            public ushort uChunkId;                                         // 2 bytes            =  38
            [MarshalAs(UnmanagedType.I1)]
            public bool IsCompressed;                                       // 1 bytes            =  39
            [MarshalAs(UnmanagedType.I1)]
            public bool padding;                                            // 1 bytes            =  40
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] UniqueId;                                         //40 bytes            =  80
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2000)] 
            public byte[] Message;                                          // 2000               = 2080
        };

        public const int NO_ACK = 65535;  
	    /// <summary>
	    /// Each param array has a SizeConst of 1000, which governs only how the struct is
	    /// marshalled.
	    /// </summary>
	    [Serializable]
        public struct CONTEXTMSG
        {
            public ulong uType;           // message type (WM_...)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=1000)]
            public byte[] wParam;         // W param data
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=1000)]
            public byte[] lParam;         // L param data
        };    

        /// <summary>
        /// BEGIN starts a multi-chunk message, SEQ continues it, and END completes any message,
        /// including a single-chunk one.
        /// </summary>
        public enum OPSPMSGTYPE
        {
            OPSP_TYPE_BEGIN		= 1,
            OPSP_TYPE_SEQ		= 3,
            OPSP_TYPE_END		= 4
        }


        /// <summary>
        /// Registers the windows messages.
        /// </summary>
        public static void RegisterWindowsMessages()
		{
			// Registers all three ids eagerly; unlike the property getters, this method does not
			// catch failures, so they reach the caller.
			_wmVCDriverConnect  = (uint)User.RegisterWindowMessage("WM_VC_DRIVER_CONNECT_MESSAGE");
			_wmVCServerReady    = (uint)User.RegisterWindowMessage("WM_SERVER_READY_MESSAGE");
            _wmVCResync         = (uint)User.RegisterWindowMessage("WM_VC_DRIVER_RESYNC_MESSAGE");
		}
		
        /// <summary>
        /// Converts a serialized <see cref="VDAPI.CONTEXTMSG"/> struct to its equivalent <see cref="System.Windows.Forms.Message"/> class.
        /// </summary>
        /// <param name="contextMessage">The serialized object to convert.</param>
        /// <returns></returns>
		public static System.Windows.Forms.Message ConvertToMessage(CONTEXTMSG contextMessage)
		{
            // Message.Create is given a zero window handle, so the result carries only the message
            // id and its parameters.
            System.Windows.Forms.Message result = System.Windows.Forms.Message.Create(IntPtr.Zero, (int)contextMessage.uType, IntPtr.Zero, IntPtr.Zero);
            try
            {
                // wParam is converted from an instance of CopyDataStruct in the agent server driver
                if(contextMessage.wParam != null)
                {
                    // Reads the first 8 bytes as an Int64 in machine byte order. An array shorter
                    // than 8 bytes throws, and the catch below leaves WParam at zero.
                    long wParam = BitConverter.ToInt64(contextMessage.wParam, 0);
                    result.WParam = new IntPtr(wParam);
                }
                
                if(contextMessage.lParam != null)
                {
                    // Copies the lParam bytes into newly allocated unmanaged memory; the caller
                    // owns that block and frees it with Marshal.FreeHGlobal.
                    result.LParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(contextMessage.lParam.Length);
                    System.Runtime.InteropServices.Marshal.Copy(contextMessage.lParam, 0, result.LParam, contextMessage.lParam.Length);
                }
                else
                {
                    // A null lParam gives SharedMemory.INVALID_MEMORY rather than zero.
                    result.LParam = SharedMemory.INVALID_MEMORY;
                }
			}
            catch(Exception ex)
            {
				// The exception is published and the partly filled message is still returned.
				Diagnostic.PublishException(ex, null);
            }
			return result;
		}

        /// <summary>
        /// Converts a string to a byte array.
        /// </summary>
        /// <param name="data">String to convert.</param>
        /// <returns></returns>
        /// <remarks><para>Returns a UnicodeEncoding of the string if the data is not null.</para></remarks>
		public static byte[] StringToArray(string data)
		{
			// UnicodeEncoding.GetBytes writes UTF-16 little-endian without a byte order mark, so
			// for example "AB" becomes 4 bytes.
			if(data != null)
			{
                // Using Unicode because ANSI messages are not converted properly. Need to match what the driver
                // does.
                UnicodeEncoding e = new UnicodeEncoding(); 
				return e.GetBytes(data);
			}
			else
				return null;
		}

        /// <summary>
        /// Converts a byte array to a string.
        /// </summary>
        /// <param name="data">Byte array to convert.</param>
        /// <returns></returns>
        /// <remarks><para>Returns a unicode string if data is not null.</para></remarks>
		public static string ArrayToString(byte[] data)
		{
			// Null input gives null output; otherwise each pair of bytes decodes as one UTF-16
			// unit.
			if(data != null)
			{
                // Using Unicode because ANSI messages are not converted properly. Need to match what the driver
                // does.
                UnicodeEncoding e = new UnicodeEncoding();
				return e.GetString(data);
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the SizeConst of the MarshalAs attribute on a public field. For example,
		/// "Message" on OPSPMSG gives 2000 and "lParam" on CONTEXTMSG gives 1000. A missing field,
		/// a missing attribute or any exception gives 0.
		/// </summary>
		public static int GetArraySize(Type type, string name)
		{
			int res = 0;

			try
			{
				FieldInfo fi = type.GetField(name);
                if(fi != null)
                {
					object[] attrs = fi.GetCustomAttributes(typeof(MarshalAsAttribute), false);
					if(attrs != null && attrs.Length > 0)
					{
                        MarshalAsAttribute mas = attrs[0] as MarshalAsAttribute;
                        if(mas != null)
                            res = mas.SizeConst;
					}
                }
            }
            catch(Exception)
            {
            }
            return res;
        }
    }
}
