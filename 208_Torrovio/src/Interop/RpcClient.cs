/*
 * Wraps calls into RpcInterop for one named IPC queue. Send either makes a blocking call that
 * fills an answer buffer or, when there is no answer buffer, posts a one-way message, and it turns
 * any nonzero status into an ApplicationException. An optional named manual-reset event, attached
 * only through CreateWithWaitOnIpcEvent, must be signalled before each send goes out. The static
 * helpers move structures between managed objects and byte buffers through Marshal and pinned
 * GCHandles. Callers can therefore build a request with GetBufferForObject or SendObject and
 * decode the reply with CopyDataToObject or CopyDataToArray. The file also declares the transport
 * enum, the callback delegate and a message layout used alongside this interop.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
namespace Torrovio.Interop
{
    /// <summary>
    /// Implements a thin wrapper around the RPC / IPC interop class.
    /// </summary>
    /// <seealso cref="RpcInterop"/>
    public class RpcClient
    {
        /// <summary>
        /// Queue name passed unchanged to every RpcInterop call; a status of 2 is reported as this
        /// queue not existing.
        /// </summary>
        private string mIpcName;
        /// <summary>
        /// Stays null unless CreateWithWaitOnIpcEvent sets it, and while it is null Send does not
        /// wait at all.
        /// </summary>
        private EventWaitHandle mIpcEvent = null;

        /// <summary> 
        /// Timeout value (milliseconds) to wait for a answer from the RPC server.
        /// </summary>
        /// <remarks>
        /// NOTE: This value must be less then the value set for IPC_SEND_TIMEOUT
        /// in ipcapi.h or the value set for AnswerTimeout in the rpcserver.xml
        /// to avoid the server potentially timing out when trying to send the result of a request
        /// </remarks>
        private int mAnswerTimeout = 5000;

        /// <remarks> Default timeout value to wait for a server answer (milliseconds)</remarks>
        /// <param name="IpcName">Name of LPC port to connect</param>
        /// <param name="answerTimeout">Timeout value to wait for a server answer (milliseconds)</param>
        public RpcClient(string IpcName, int answerTimeout)
        {
            this.mIpcName = IpcName;
            // Replaces the field initializer, so the single-argument constructor ends up with 5000
            // here as well; only the answer-returning path passes this value on, since one-way
            // posts take no timeout.
            this.mAnswerTimeout = answerTimeout;
        }

        /// <remarks> Shortcut to default timeout value to wait for a response.  The default is 5000 milliseconds </remarks>
        /// <param name="IpcName">Name of LPC port to connect</param>
        public RpcClient(string IpcName)
            : this(IpcName, 5000)
        {
        }

        ///<summary>
        /// Creates an object of the RpcClient class with an IPC Event that must be signaled
        /// before sending messages to the IPC Server. Please note that the client raising
        /// the event is responsible for resetting the event.
        ///</summary>
        ///<param name="IpcName">The name of the queue to post the message to.</param>
        ///<param name="IpcEventName">The name of the event to wait on before posting.</param>
        ///<param name="timeout">Timeout value to wait for a server answer (milliseconds)</param>
        ///<returns>An RpcClient object</returns>
        public static RpcClient CreateWithWaitOnIpcEvent(string IpcName, string IpcEventName, int timeout)
        {
            // The timeout given here governs answers only, because the event wait in Send uses its
            // own fixed limit.
            RpcClient _client = new RpcClient(IpcName, timeout);
            // Created non-signalled with manual reset, and because it is named it refers to the
            // system-wide event of that name, opening it if it already exists. With manual reset,
            // one signal lets every later Send through until another party resets it, which this
            // class never does.
            _client.mIpcEvent = new EventWaitHandle(false, EventResetMode.ManualReset, IpcEventName);
            return _client;
        }

        /// <summary>
        /// Post message to the specified queue
        /// </summary>
        /// <param name="methodId">Identifier of method to call</param>
        /// <param name="message">Buffer of data of type lpcMessage, padding is appended if not multiple of 4 or optionally destination buffer</param>
        /// <param name="answer">Buffer that receives result</param>
        /// <returns>Length of the received answer</returns>
        public uint Send(uint methodId, byte[] message, byte[] answer)
        {
            if (answer != null)
            {
                // Lengths come from the arrays themselves, so a 12-byte message and a 256-byte
                // answer give Send(methodId, message, 12, answer, 256); a null message counts as
                // length 0.
                return Send(methodId, message, message != null ? message.Length : 0, answer, answer.Length);
            }
            else
            {
                // A null answer selects the one-way post path in the overload below, which then
                // always returns 0.
                return Send(methodId, message, message != null ? message.Length : 0, null, 0);
            }
        }


        /// <summary>
        /// Post message to the specified queue
        /// </summary>
        /// <param name="methodId">Identifier of method to call</param>
        /// <param name="messageLen">Message length</param>
        /// <param name="message">Buffer of data of type lpcMessage, padding is appended if not multiple of 4 or optionally destination buffer</param>
        /// <param name="answerLen">Answer length</param>
        /// <param name="answer">Buffer that receives result</param>
        /// <returns>Length of the received answer</returns>
        protected uint Send(uint methodId, byte[] message, int messageLen, byte[] answer, int answerLen)
        {
            uint status;
            if (mIpcEvent != null)
            {
                // The wait is fixed at 5000 ms and does not depend on mAnswerTimeout; if no signal
                // is seen, the method throws before anything is sent.
                bool signalled = mIpcEvent.WaitOne(5000);
                if (!signalled)
                {
                    throw new ApplicationException("IPC Event has not received a signal in 5000 milliseconds.");
                }
            }
            // Stays 0 on the post path, because only the call path writes it.
            uint answerReceivedLen = 0;
            if (answer != null)
            {
                // Blocking request: the answer buffer receives the result, its received length
                // comes back through the out parameter, and mAnswerTimeout is passed as the wait
                // limit.
                status = RpcInterop.TorrovioRpcEzCall(
                        mIpcName, methodId,
                        message,
                        answer, out answerReceivedLen,
                        (uint)mAnswerTimeout);
            }
            else
            {
                // One-way post, with no answer buffer and no timeout involved.
                status = RpcInterop.TorrovioRpcEzPostMessage(mIpcName, methodId, message);
            }
            // Zero is the only success value, and every nonzero status leads to an exception.
            if (status != 0)
            {
                int error = (int)status;
                // Status 2 gets its own message naming the queue; every other status is shown in
                // hex, so 26 appears as 0x1A.
                if (error == 2)
                {
                    throw new ApplicationException(String.Format("Queue '{0}' does not exist", mIpcName));
                }
                else
                {
                    // The message names the operation that failed, so it repeats the same
                    // answer-null test that chose between call and post.
                    if (answer != null)
                        throw new ApplicationException(String.Format("SendIpcMessage failed.  Last error was 0x{0:X}", error));
                    else
                        throw new ApplicationException(String.Format("PostIpcMessage failed.  Last error was 0x{0:X}", error));
                }
            }
            // Callers should treat only this many bytes of answer as the result.
            return answerReceivedLen;
        }


        #region Helper Methods

        /// <summary>
        /// Converts an object to a byte[]
        /// Then sends the request.
        /// </summary>
        /// <param name="method">Identifier of method to call</param>
        /// <param name="o">Source object</param>
        /// <param name="answer">Buffer that receives result</param>
        /// <returns>Answer length size</returns>
        public uint SendObject(uint method, object o, byte[] answer)
        {
            byte[] message = null;
            // A null object sends a null message, which Send treats as length 0.
            if (o != null)
            {
                // Serialization here goes through TorrovioHelpers, not through the Marshal-based
                // helpers below.
                message = TorrovioHelpers.ObjectToByteArray(o);
            }

            return Send(method, message, answer);
        }


        /// <summary>Allocates buffer or fills existing buffer with object contents if user requests the copy</summary>
        /// <remarks> The destination must be large enough to hold the marshalled object, or this procedure crashes.</remarks>
        /// <param name="obj">object that is to be copied into the buffer</param>
        /// <param name="bCopy">true if memory needs to be copied from source to destination</param>
        /// <returns>byte array containing buffer</returns>
        public static byte[] GetBufferForObject(object obj, bool bCopy)
        {
            // Sized to the unmanaged marshalled size of the object, which can differ from its
            // managed size; with bCopy false the buffer is returned all zero.
            byte[] buf = new byte[Marshal.SizeOf(obj)];
            if (bCopy)
            {
                // Pinning stops the garbage collector from moving the array while StructureToPtr
                // writes through its raw address.
                GCHandle pinnedPacket = GCHandle.Alloc(buf, GCHandleType.Pinned);
                IntPtr packet = pinnedPacket.AddrOfPinnedObject();
                // Passing false means nothing already at that address is freed first, which suits
                // a freshly allocated byte buffer.
                System.Runtime.InteropServices.Marshal.StructureToPtr(obj, packet, false);
                // Freeing the handle unpins the array, and an unfreed handle would keep it pinned.
                pinnedPacket.Free();
            }
            return buf;
        }


        /// <summary>Allocates buffer or fills existing buffer with object contents if user requests the copy</summary>
        /// <param name="obj">object that is to be copied into the buffer</param>
        /// <remarks> The destination must be large enough to hold the marshalled object, or this procedure crashes with 
        /// System.AccessViolationException. </remarks>
        /// <param name="destination">byte array of destination buffer</param>
        public static void GetBufferForObject(object obj, byte[] destination)
        {
            if (destination == null)
                throw new ArgumentNullException("destination");
            // Both arguments are checked before Marshal.SizeOf, so a null obj is reported as
            // ArgumentNullException rather than failing inside SizeOf.
            if (obj == null)
                throw new ArgumentNullException("obj");

            int objSize = Marshal.SizeOf(obj);
            // Checked before pinning, so a short buffer fails with ArgumentException instead of
            // being written past its end; a longer buffer is allowed and its trailing bytes are
            // left as they were.
            if (destination.Length < objSize)
                throw new ArgumentException(String.Format("Destination buffer too small.  Size={0}, should be {1}", destination.Length, objSize));

            GCHandle pinnedPacket = GCHandle.Alloc(destination, GCHandleType.Pinned);
            IntPtr packet = pinnedPacket.AddrOfPinnedObject();
            System.Runtime.InteropServices.Marshal.StructureToPtr(obj, packet, false);
            pinnedPacket.Free();
        }

        /// <summary>
        ///     Helper to copy a set of structures to a managed Array
        /// </summary>
        /// <param name="elementType">Marshaled data type</param>
        /// <param name="buf">Buffer</param>
        /// <returns>Array of the requested type</returns>
        public static Array CopyDataToArray(Type elementType, byte[] buf)
        {
            // The buffer stays pinned for the whole loop so every computed address remains valid.
            GCHandle pinnedBuffer = GCHandle.Alloc(buf, GCHandleType.Pinned);
            IntPtr source = pinnedBuffer.AddrOfPinnedObject();

            ArrayList aList = new ArrayList();
            // Reads whole elements only. With 8-byte elements and a 20-byte buffer, offsets 0 and
            // 8 are read; at 16, 16+8 exceeds 20, so the loop stops and the last 4 bytes are
            // ignored. A buffer shorter than one element yields an empty array.
            for (int count = 0; count + Marshal.SizeOf(elementType) <= buf.Length; count += Marshal.SizeOf(elementType))
            {
                // The offset is added to a 64-bit address so the arithmetic does not truncate in
                // 64-bit processes.
                IntPtr currentPos = new IntPtr(source.ToInt64() + count);
                aList.Add(Marshal.PtrToStructure(currentPos, elementType));
            }

            pinnedBuffer.Free();
            // ToArray with the element type returns a strongly typed array, which callers can cast
            // to an array of that struct.
            return aList.ToArray(elementType);
        }

        /// <summary>
        ///     Helper to copy a single structure to a managed Object
        /// </summary>
        /// <param name="objectType">Marshaled data type</param>
        /// <param name="buf">Buffer</param>
        /// <returns>Answer of the requested type</returns>
        /// <remarks>
        ///     (from docs) 
        ///     You can also use this function to convert any object with fixed size values only. 
        ///     Fixed size values are single bytes, two-byte integers, four-byte integers, eight-byte integers, 
        ///     4-byte floating point numbers, 8-byte floating point numbers, character types, all enum types, 
        ///     and structures composed of fixed-size values. 
        ///     All arrays except for string arrays are also fixed-size types. 
        ///     When IntPtr is used within a structure, it is defined as a fixed-size value, 
        ///     so it is also allowed. In the .NET Framework version 2.0, Boolean and floating point types 
        ///     are fixed-sized structures. For more information about fixed-size types, see Binary Reserialization.
        ///     http://msdn.microsoft.com/library/en-us/cpguide/html/cpconbinaryreserialization.asp
        ///     http://msdn.microsoft.com/library/en-us/cpguide/html/cpconbinaryreserialization.asp?frame=true#cpconbinaryreserialization_binaryser_tvalues_deser
        ///     Typically this would be a struct of some sort.
        /// </remarks>
        public static object CopyDataToObject(Type objectType, byte[] buf)
        {
            GCHandle pinnedBuffer = GCHandle.Alloc(buf, GCHandleType.Pinned);
            IntPtr source = pinnedBuffer.AddrOfPinnedObject();

            // Reads from offset 0 only, so the buffer must hold at least the marshalled size of
            // objectType; any extra bytes are ignored.
            object structure = Marshal.PtrToStructure(source, objectType);

            // Safe to unpin here because PtrToStructure returns a new managed object that no
            // longer depends on the buffer.
            pinnedBuffer.Free();
            return structure;
        }


        #endregion

    }
    #region "IPC Type Definitions"

    /// <summary>
    /// P/Invoke compatible IPC Transport
    /// </summary>
    public enum IpcTransport : int
    {
        /// <summary>
        /// IPC_TRANSPORT_LPC
        /// </summary>
        Lpc = 0,
        /// <summary>
        /// IPC_TRANSPORT_PIPE
        /// </summary>
        Pipes = 1
    }

    /// <summary>
    /// IPC Callback Function Pointer CommandHandlerPtr
    /// </summary>
    public delegate void IpcCallbackDelegate(string name, byte[] messageBuffer, uint messageLength, byte[] answerBuffer, uint answerLength);

    /// <summary>
    /// Message type for opaque deserialization and passing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet = CharSet.Auto)]
    public struct IpcMessageArgs
    {
        /// <remarks> Unused. </remarks>
        public UInt64 Unused;
        /// <remarks> Target/originating process id. </remarks>
        public UInt64 TargetProcessId;
    }
    #endregion
}
