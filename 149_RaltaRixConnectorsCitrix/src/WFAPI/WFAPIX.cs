/*
 * Wraps Citrix WFAPI calls to open servers, query session details and exchange OPSPMSG structures
 * over a virtual channel. A write fills a message struct, pads the payload arrays to their
 * marshalled sizes, stamps it with the next id from a shared wrapping chunk counter, copies it
 * into unmanaged memory and writes it in a single call. A read passes through a static gate, so
 * only one runs at a time; it reads raw bytes into an unmanaged buffer and converts them back into
 * the caller's struct. Buffers and handles are released in finally blocks or before early returns.
 * Caught exceptions are published and turned into null, default or Error results.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using RaltaRix.Connectors.Citrix.Threading;
using RaltaRix.Connectors.Citrix.Tcp;
using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
	/// <summary>
	/// Wrapper around WFAPIX.dll API utilities
	/// </summary>
	public class WFAPIX
	{
		private const string CLASS_NAME = "WFAPIX";
		/// <summary>
		/// Starts signalled, so the first reader passes at once; ReadDataChannel resets it on entry
		/// and sets it again in its outer finally.
		/// </summary>
		private static System.Threading.ManualResetEvent mReadDataChannelGate =
			new System.Threading.ManualResetEvent(true);

        private const int CHUNK_COUNT_MAX = 65534;
        /// <summary>
        /// Shared by all writes through ChunkCounter; it starts at the low end of the 32767 to
        /// 65534 range that the setter cycles through.
        /// </summary>
        private static ushort mChunkCount = 32767;
        public static bool RunLocal { get; set; }

		#region CTXOpenServer Method
		/// <summary>
		/// Same functionality as in CTXClasses.dll
		/// </summary>
		public static bool CTXOpenServer(ref ulong svrHandle, ref string svrName)
		{
			// A zero handle means the open failed; svrName is passed by ref but is never changed
			// here.
			svrHandle = WFAPI.WFOpenServerA(svrName);
			if (svrHandle != 0)
				return true;
			else
				return false;
		}

		#endregion

		#region CTXQuerySessionString
		/// <summary>
		/// Same functionality as in CTXClasses.dll
		/// </summary>
		public static object CTXQuerySessionString(ulong svrHandle, int sessionId,
			WFAPIInteropBase.WF_INFO_CLASS infoType)
		{
			// Stays IntPtr.Zero if the query fails, and is still handed to WFFreeMemory in the
			// finally.
			IntPtr infoBuffer = IntPtr.Zero;
			ulong uBytesReturned = 0;
			object res = null;

			try
			{
				// The buffer is read only when the call succeeds and returns at least one byte.
				if (WFAPI.WFQuerySessionInformationA(svrHandle, (ulong)sessionId,
					infoType, ref infoBuffer, ref uBytesReturned)
					&& uBytesReturned > 0)
				{
					// The boxed result depends on infoType: Int32 for the session id, an ANSI
					// string for the user or application name, and null for any other class.
					switch (infoType)
					{
						case WFAPIInteropBase.WF_INFO_CLASS.WFSessionId:
							res = Marshal.ReadInt32(infoBuffer);
							break;
						case WFAPIInteropBase.WF_INFO_CLASS.WFUserName:
						case WFAPIInteropBase.WF_INFO_CLASS.WFApplicationName:
							res = Marshal.PtrToStringAnsi(infoBuffer);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
			finally
			{
				WFAPI.WFFreeMemory(infoBuffer);
			}
			return res;
		}
		#endregion
		
		#region ResizeArray
		/// <summary>
		/// Copies the leading elements into a new array of the same element type: a 5-element array
		/// resized to 3 keeps items 0 to 2, and resized to 8 keeps all 5 followed by three default
		/// values. oldArray must not be null.
		/// </summary>
		public static Array ResizeArray(Array oldArray, int newSize)
		{
			int oldSize = oldArray.Length; 
			Type elementType = oldArray.GetType().GetElementType();
			Array newArray = Array.CreateInstance(elementType, newSize);
			int preserveLength = Math.Min(oldSize, newSize);
			if (preserveLength > 0) 
				Array.Copy(oldArray, newArray, preserveLength);
			return newArray;
		}
		#endregion

        #region Sender Methods
        /// <summary>
        /// Writes a Virtual Channel Data message
        /// </summary>
        /// <param name="contextName">Name of the calling context, used in
        /// trace messages</param>
        /// <param name="sessionId">Session Id of session to write to</param>
        /// <param name="channelName">Name of virtual channel to write
        /// to</param>
        /// <param name="expectReturnMsg">Indicates whether the sender is
        /// expecting a return message</param>
        /// <param name="data">Byte array containing message</param>
        /// <returns>The message structure that was built for
        /// sending</returns>
        public static VDAPI.OPSPMSG WriteDataChannel(
			string contextName, int sessionId, string channelName,
			bool expectReturnMsg, byte[] data, byte[] uniqueId,
			VDAPI.INTERNALMSGTYPE messageType, VDAPI.OPSPMSGTYPE opspMsgType,
			int serverTransactionId, int transactionAck,
			Torrovio.RaltaRix.Citrix.CitrixMessageData citrixMessageData)
		{
			string context = contextName + ": " + CLASS_NAME + "." + nameof(WriteDataChannel);
			// Never opened in this method, so the channel is opened and the server closed with a
			// zero handle.
			ulong serverHandle = 0;
			VDAPI.OPSPMSG msg = new();
			ulong bytesWritten = 0;
			IntPtr ptr = IntPtr.Zero;

			try
			{
				ulong virtualChannelHandle = WFAPI.WFVirtualChannelOpen(
					serverHandle, (ulong)(sessionId), channelName);

				if (virtualChannelHandle > 0)
				{
                    msg.uTransactionId = serverTransactionId;
                    msg.uAcknowledgedTransaction = transactionAck;
                    msg.uType = (UInt16)opspMsgType;
                    msg.uSign = 18768;
                    msg.fRetReq = expectReturnMsg ? 1 : 0;
                    msg.uMType = (int)messageType;
                    // Records the caller's payload length, while Message below is padded with
                    // zeros or cut to the fixed field size that the struct marshals.
                    msg.uMessageLen = data.Length;
                    msg.Message = (byte[])ResizeArray(data, 
						VDAPI.GetArraySize(typeof(VDAPI.OPSPMSG), "Message"));
                    // A null uniqueId throws here; the catch below publishes it and the partly
                    // filled msg is still returned.
                    msg.UniqueId = (byte[])ResizeArray(uniqueId, 
						VDAPI.GetArraySize(typeof(VDAPI.OPSPMSG), "UniqueId"));
					// The postfix increment stores the counter's current value and then advances
					// it through the wrapping setter.
					msg.uChunkId = (ushort)ChunkCounter++;
                    // Taken after the arrays are sized, so uLen and the unmanaged allocation match
                    // the full marshalled struct, not the payload length.
                    int structSize = Marshal.SizeOf(msg);

                    // Update the object with the overall length
                    msg.uLen = structSize;

                    // Allocate some HGlobal memory for the size of the
                    // structure
                    ptr = Marshal.AllocHGlobal(structSize);

                    // Copy the compression flag into the control
					msg.IsCompressed = citrixMessageData.IsCompressed;

                    // Copy the data from the struct to the global heap so it
                    // can be used for sending
                    Marshal.StructureToPtr(msg, ptr, true);

                    // On success the channel is closed in the inner finally; on failure the error
                    // is traced and the channel is closed in the same way.
                    if (WFAPI.WFVirtualChannelWrite(
                        virtualChannelHandle, ptr, (uint)structSize,
                        out bytesWritten))
                    {
                        try
                        {
                            // Left blank
                        }
                        finally
                        {
                            WFAPI.WFVirtualChannelClose(virtualChannelHandle);
                        }
                    }
                    else
                    {
                        Diagnostic.TraceError(
                            TraceCategory.CITRIX_CONNECTOR,
                            context + ": WFVirtualChannelWrite failed." +
                            "  Last error=" + RaltaRix.Interop.External.Windows.Kernel.GetLastError());
                        WFAPI.WFVirtualChannelClose(virtualChannelHandle);
                    }
				}
				else
				{
					Diagnostic.TraceError(
						TraceCategory.CITRIX_CONNECTOR,
						context + ": WFVirtualChannelOpen failed." +
						"  Last error=" + RaltaRix.Interop.External.Windows.Kernel.GetLastError());
				}
			}
			catch(Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
			finally
			{
				if (ptr != IntPtr.Zero)
					Marshal.FreeHGlobal(ptr);

				WFAPI.WFCloseServer(serverHandle);
			}

			// Returned whether or not the write succeeded, so callers get back the struct that was
			// built.
			return msg;
		}
        #endregion 

        #region DataChannelRead (Client side)
		public static VDAPI.MessageReturnType ReadDataChannel(
			string contextName, string svrName, int sessionId, string channelName,
			int timeout, ref VDAPI.OPSPMSG msg)
		{

			// Used only in the open-failure trace; the other messages use contextName directly.
			var context = $"{CLASS_NAME}.{nameof(ReadDataChannel)} [{contextName}]";
			// WaitOne with no timeout blocks until the previous reader sets the gate again.
			if(!mReadDataChannelGate.WaitOne())
				return VDAPI.MessageReturnType.Running;

			// Closes the gate so concurrent readers wait until the outer finally sets it.
			mReadDataChannelGate.Reset();
			try
			{
				ulong serverHandle = 0;

				msg = new VDAPI.OPSPMSG();

				// Needed to avoid array index exceptions when Marshalling
				msg.Message = Encoding.ASCII.GetBytes(new string(' ', 2000));
				// Taken once the padded Message array is in place, so the unmanaged buffer is
				// large enough for a full OPSPMSG.
				int structureSize = Marshal.SizeOf(msg);

				IntPtr pMsg = Marshal.AllocHGlobal(structureSize);

				ulong bytesRead = 0;

				// With an empty name, serverHandle stays zero and is passed to the channel open as
				// is; a named server that fails to open ends the read with Error.
				if (svrName != string.Empty)
				{
					if (CTXOpenServer(ref serverHandle, ref svrName) == false)
					{
						Diagnostic.TraceWarning(TraceCategory.CITRIX_CONNECTOR,
							$"{contextName}: ReadDataChannel: CTXOpenServer returned false.  Skipping Read");
						Marshal.FreeHGlobal(pMsg);
						return VDAPI.MessageReturnType.Error;
					}
				}

				try
				{
					ulong hVirtualChannel = WFAPI.WFVirtualChannelOpen(
						serverHandle, (ulong)sessionId, channelName);

					if (hVirtualChannel > 0)
					{
						// The timeout is passed straight to the read; a false result is treated as
						// no message arriving in time.
						if (WFAPI.WFVirtualChannelRead(
							hVirtualChannel, (ulong)timeout, pMsg,
							(uint)structureSize, out bytesRead))
						{
							try
							{
								int structSize = Marshal.SizeOf(msg);
								try
								{
                                    // Replaces the caller's msg only on success; a conversion
                                    // failure returns Error, and the finally still frees the
                                    // buffer and closes the channel.
                                    msg = (VDAPI.OPSPMSG)Marshal.PtrToStructure(pMsg,
                                        typeof(VDAPI.OPSPMSG));
								}
								catch(Exception ex)
								{
									Diagnostic.PublishException(ex);
									return VDAPI.MessageReturnType.Error;
								}
                            }
                            finally
							{
								Marshal.FreeHGlobal(pMsg);
								WFAPI.WFVirtualChannelClose(hVirtualChannel);
							}
							// Runs after the finally has freed the buffer and closed the channel.
							return VDAPI.MessageReturnType.Success;
						}
						else
						{
							//No messages were waiting to be read, timeout exceeded
							Marshal.FreeHGlobal(pMsg);
							WFAPI.WFVirtualChannelClose(hVirtualChannel);
							return VDAPI.MessageReturnType.NoMessage;
						}
					}
					else
					{
						Marshal.FreeHGlobal(pMsg);
						Diagnostic.TraceError(
							TraceCategory.CITRIX_CONNECTOR,
							$"{context}: VirtualChannelOpen failed: Last error=" +
						RaltaRix.Interop.External.Windows.Kernel.GetLastError());
						return VDAPI.MessageReturnType.Error;
					}
				}
				catch(Exception ex)
				{
					Diagnostic.PublishException(ex);
					return VDAPI.MessageReturnType.Error;
				}
				finally
				{
					WFAPI.WFCloseServer(serverHandle);
				}
			}
			finally
			{
				// Runs on every return from the outer try, including the early Error returns, so
				// the gate is reopened.
				mReadDataChannelGate.Set();
			}

		}

		public static VDAPI.MessageReturnType ReadDataChannel(
			string contextName, int sessionId, string channelName,
			int timeout, ref VDAPI.OPSPMSG msg)
		{
			// An empty server name makes the main overload skip the server open.
			return ReadDataChannel(contextName, string.Empty, sessionId, channelName, timeout, ref msg);
		}

		/// <summary>
		/// Defaults session to -1 which will default to the local session
		/// </summary>
		public static VDAPI.MessageReturnType ReadDataChannel(
			string contextName, string channelName, int timeout,
			ref VDAPI.OPSPMSG msg)
		{
			return ReadDataChannel(contextName, -1, channelName, timeout, ref msg);
		}

        #endregion

        #region IsInSession
		public static bool IsInSession()
		{
			bool returnValue = false;
			int buffLen			= 100;
			ulong serverHandle = 0;
			StringBuilder nameBuffer = new StringBuilder(buffLen);

			try
			{
				// On return buffLen holds the number of characters written, which sizes the
				// substring below.
				WFAPIInteropBase.GetComputerName(nameBuffer, ref buffLen);
			
				if (buffLen > 0)
				{
					// The local computer name is used as the server name for the open test.
					string svrName = nameBuffer.ToString(0, buffLen);
					if (CTXOpenServer(ref serverHandle, ref svrName))
						returnValue = true;
					else
						Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR,
										  "IsInSession: Cannot open default server handle " + 
											svrName);
				}
			}
			catch(Exception ex)
			{
				Diagnostic.PublishException(ex);
				returnValue = false;
			}
			finally
			{
				// The handle is closed even when the open succeeded, so the result only reports
				// whether the local machine could be opened as a server.
				WFAPI.WFCloseServer(serverHandle);
			}

			return returnValue;
		}

        #endregion

        #region GetLoginUserName
		public static string GetLoginUserName()
		{
			string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

			if (userName.IndexOf(@"\") > -1)
			{
				userName = userName.Substring(userName.IndexOf(@"\") + 1);
			}
			return userName;
		}

        #endregion

        #region ChunkCounter property
        /// <summary>
        /// Property used to increment/return a ushort value starting @ 32,767
        /// all the way up to 65,534.
        /// After 65,534 it will wrap back around to 32,767 and start all over
        /// again
        /// </summary>
        private static ushort ChunkCounter
        {
            get
            {
                return mChunkCount;
            }
            set
            {
                ushort newChunkValue;

                // Only the stored value is checked: while it is 65534 that value is handed out
                // once and the next write stores 32767, so ids run 32767, 32768 … 65534, 32767
                // again.
                if (mChunkCount == CHUNK_COUNT_MAX)
                {
                    newChunkValue = 32767;
                }
                else
                {
                    // For any other stored value the incremented value is kept, which stays within
                    // the ushort range because the stored value never passes 65534.
                    newChunkValue = (ushort)value;
                }
                mChunkCount = newChunkValue;
            }
        }
        #endregion ChunkCounter property
    }
}
