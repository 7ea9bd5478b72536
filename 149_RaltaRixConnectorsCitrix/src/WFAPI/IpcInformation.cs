/*
 * Defines a fixed-size block that carries two strings to native code: a process-based identifier
 * and the IPC server name. Sequential layout with CharSet.Unicode lays out each field as an inline
 * buffer of 128 two-byte characters, so the struct marshals to 512 bytes with no pointers and can
 * be copied as one flat block. Field order and sizes form the binary contract with the native
 * side, so changing either shifts every offset the reader expects.
 */
using System.Runtime.InteropServices;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
    /// <summary>
    /// Structure to hold IPC "connection string" and identifier of memory map.
    /// Instances of this structure will be stored in the virtual channel driver
    /// context bag. And the sending of contextual data using the virtual channel
    /// will NOT be going across the IPC at all. But rather, contextual data is 
    /// going across via a virtual channel, which will hold a context instance.
    ///
    /// Contextual data will have an IPC "connection string" identifying the named pipe
    /// server instance that is running in the api host side process.
    ///
    /// Contextual data will also have a unique process identifier used to establish
    /// the new memory map files for that particular instance, in order to store data
    /// that is relevant to that instance.
    ///
    /// So, communication is established with contextual data using the virtual channel.
    /// Then the process to setup is started by sending a IpcInformation structure over
    /// the virtual channel to the contextual code. Then the contextual code uses the
    /// IpcInformation instance to establish both a memory map and a named pipe client
    /// to the named pipe server that was running in the API host instance of process.
    ///
    /// Specifically here is how it goes:
    /// 1. API host calls vc_InitializeIPCStructure to create a named pipe server instance
    /// 2. API host duplicates the IpcInformation structure over the virtual channel to
    ///    the contextual code
    /// 3. Contextual code received virtual channel message, recognizes and VC_INJECT_DUPLAICTE
    ///    message, and then calls vc_HandlDuplicatedIPCStructure method, which will setup
    ///    memory map stuff and then call vc_InitializeIPCStructure to create a clien to
    ///    the named pipe server instance created inn step #1
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    public struct IpcInformation
    {
        /// <summary>
        /// ByValTStr embeds the string inline rather than as a pointer. With SizeConst 128 and
        /// Unicode that is 256 bytes at offset 0, and a longer string is cut to fit the buffer when
        /// marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Identifier; // Process id that is how identifier is known

        /// <summary>
        /// Follows Identifier directly and starts at byte offset 256, with the same 128-character
        /// inline limit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string IpcServerName;
    }
}
