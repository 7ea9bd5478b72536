/*
 * Wraps a connected Socket with blocking and callback-based I/O. Connect resolves a host and
 * builds an instance. Read, ReadUnknown and Send loop over Socket calls on the caller's thread,
 * while AsyncRead posts BeginReceive and AsyncReadComplete reposts it until the requested byte
 * count has arrived, then calls the supplied AsyncOperationCompleteDelegate. SyncRoot guards the
 * socket, the shuttingDown flag and the async bookkeeping, and pendingComplete tells Close when no
 * async read is outstanding. Failures in the callbacks raise OnAsyncReadError or OnAsyncSendError,
 * then OnDisconnect, and close the socket.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RaltaRix.Connectors.Citrix.Tcp
{
	/// <summary>
	/// TCP socket client offering synchronous and asynchronous reads and sends.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class TcpOpClient
	{
		//-----------------------------------------------------
		// Nested classes
		//-----------------------------------------------------
		class IOStructure
		{
			public byte[]	dataBuffer;			// the buffer for send/receive - owned by the app
			public object	dataObject;			// the target object for the send/receive (if not the same as dataBuffer)
			public object	tagObject;			// opaque object passed in by caller
			public RaltaRix.Connectors.Citrix.Tcp.TcpOpClient.AsyncOperationCompleteDelegate	ioComplete;		// callback to complete operation
			public int		offset;					// offset of next byte to put into the buffer
			public int		bytesSoFar;				// bytes sent/received so far
			public int		totalBytes;				// total bytes to send/receive
			public bool     readUnknown;			// set if it is a read-unknown case
		} // IOStructure

		//-----------------------------------------------------
		// Events
		//-----------------------------------------------------
		/// <summary>
		/// Delegate for async operation completion
		/// </summary>
		public delegate void AsyncOperationCompleteDelegate(
			RaltaRix.Connectors.Citrix.Tcp.TcpOpClient			clientObject,
			object								dataObject,
			object								tag,
			int									totalBytes);

		/// <summary>
		/// Delegate for error situations 
		/// </summary>		
		public delegate void AsyncOperationErrorDelegate(
			RaltaRix.Connectors.Citrix.Tcp.TcpOpClient			clientObject,
			string								message,
			Exception							ex);

		/// <summary>
		/// Event for error situations 
		/// </summary>		
		public event RaltaRix.Connectors.Citrix.Tcp.TcpOpClient.AsyncOperationErrorDelegate OnAsyncReadError;

		/// <summary>
		/// Event for send error situations 
		/// </summary>		
		public event RaltaRix.Connectors.Citrix.Tcp.TcpOpClient.AsyncOperationErrorDelegate OnAsyncSendError;

		/// <summary>
		/// Delegate for disconnection event
		/// </summary>
		public delegate void TcpEventDelegate(
			RaltaRix.Connectors.Citrix.Tcp.TcpOpClient			clientObject);

		/// <summary>
		/// Event that tells us the connection was lost
		/// </summary>
		public event RaltaRix.Connectors.Citrix.Tcp.TcpOpClient.TcpEventDelegate	OnDisconnect;

		//-----------------------------------------------------
		// Member data section
		//-----------------------------------------------------
		private			Socket					socket; 
		/// <summary>
		/// ASCII only; GetStringAsBytes locks on this instance around each GetBytes call.
		/// </summary>
		private			ASCIIEncoding			encoder;
		/// <summary>
		/// Set by InternalClose and never cleared in this class; once set, new async reads and
		/// sends are no longer posted and most callback exceptions stop raising error events.
		/// </summary>
		private			bool					shuttingDown;		// indicates if the connection is shutting down
		/// <summary>
		/// Starts set; private AsyncRead resets it and AsyncReadComplete sets it again unless it
		/// posted a follow-up read, so Close can wait for the outstanding callback.
		/// </summary>
		private			System.Threading.ManualResetEvent pendingComplete;	// set when there are no read attempts pending
		/// <summary>
		/// Cleared by AsyncReadComplete before it acts and set again by any AsyncRead it calls,
		/// which tells the callback whether a read is still pending.
		/// </summary>
		private			bool					AsyncReadReissued;	// set if we reissued the async read request

		/// <summary>
		/// Public so callers can share the lock; read completion delegates are invoked while
		/// AsyncReadComplete holds it.
		/// </summary>
		public			object					SyncRoot;

		/// <summary>
		/// Remote details are captured once at construction and stay readable after the socket is
		/// closed.
		/// </summary>
		private string 		mRemoteAddress;
		private int 		mRemotePort;
		private string 		mRemoteAddressPort;
		/// <summary>
		/// Refreshed whenever an async read completes, including completions that end in a
		/// disconnect.
		/// </summary>
		private DateTime 	mTimeOfLastReceive;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="socket"></param>
		public TcpOpClient(
			Socket				socket)
		{
			SyncRoot = new Object();

			// setup the member parts of this object
			this.socket = socket;
			this.encoder = new ASCIIEncoding();
			this.shuttingDown = false;
			// Initially set because no async read is pending, so Close on a fresh client does not
			// block.
			this.pendingComplete = new System.Threading.ManualResetEvent(true);
			
			//Collate the remote information
			IPEndPoint ipep = (IPEndPoint)socket.RemoteEndPoint;
			// The socket must already be connected to an IP endpoint; the cast above throws
			// InvalidCastException for any other endpoint type.
			mRemoteAddressPort = socket.RemoteEndPoint.ToString();

			mRemoteAddress = ipep.Address.ToString();
			mRemotePort    = ipep.Port;
			mTimeOfLastReceive = DateTime.Now;
		}

		/// <summary>
		/// The destructor
		/// </summary>
		~TcpOpClient()
		{
			// Falls back on Close; Close calls GC.SuppressFinalize when it does its work, so this
			// runs only for clients that were never closed.
			Close();
		}


        /// <summary>
        /// Connect creates a connection to the specified host
        /// </summary>
        /// <param name="hostName">The host name</param>
        /// <param name="port">The port number on the host</param>
        public static TcpOpClient Connect(string hostName, int port)
        {
            IPAddress ipAddress = null;
            // check to see if the host name is an ip address
            if ( IsValidIPAddress(hostName))
            {
                try
                {
                    // Convert the string to an IP address
                    ipAddress = IPAddress.Parse(hostName);
                }
                catch
                {
                    // ignore it
                }
            }
            if (ipAddress == null)
            {
                // the hostname is not an ip address, so do a dns look up
                IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
				// A name that resolves to no addresses leaves ipAddress null and ends in the
				// "Unable to locate a host" exception.
				if (hostEntry.AddressList.Length > 0)
				{
					ipAddress = hostEntry.AddressList[0];
				}
            }
            if (ipAddress != null)
            {
                // create an endpoint for connection to host
                IPEndPoint ipEndPoint = null;
                try
                {
                    ipEndPoint = new IPEndPoint(ipAddress, port);
                    // create a socket, and try to connect to the endpoint
                    Socket	socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // Connect blocks until the connection succeeds or fails; the Connected check
                    // below covers a return without a connection.
                    socket.Connect(ipEndPoint); 
                    if (socket.Connected == false)
                    {
                        var errorMessage = $"Connect() completed, but socket state is not connected. Last error is {Marshal.GetLastWin32Error()}";
                        throw new TcpOpClientException(errorMessage);
                    }

                    // create a tcpopclient so we have an object to hand back
                    TcpOpClient tcpopclient = new TcpOpClient(socket);
                    return tcpopclient;
                }
                catch (Exception ex)
                {
                    // Every failure in this block, including the TcpOpClientException thrown just
                    // above, is rewrapped with host and port; a SocketException also adds its
                    // ErrorCode.
                    string exceptionMessage = $"An exception occured while connecting to {hostName}:{port} : {ex.Message}.";
                    if (ex is SocketException socketEx)
                    {
                        exceptionMessage += $" error code={socketEx.ErrorCode}";
                    }
                    throw new TcpOpClientException(exceptionMessage);
                }
            }
            else
            {
                throw new TcpOpClientException("Unable to locate a host with address "+hostName);
            }
        }

        /// <summary>
        /// Determines if a given string is a valid IP address
        /// </summary>
        /// <param name="inputText">The presumed valid IP address</param>
        /// <returns></returns>
        public static bool IsValidIPAddress(string inputText)
        {
            string patternIP = @"^(?:(?:25[0-5]|2[0-4]\d|[01]\d\d|\d?\d)(?(?=\.?\d)\.)){4}$";
            return Regex.Match(inputText, patternIP).Success;
        }

		//-----------------------------------------------------
		//-----------------------------------------------------
        /// <summary>
        /// Gets the Hashcode of the internal socket
        /// </summary>
        /// <returns>HashCode</returns>
        public override int GetHashCode()
        {
            // Hash and equality both come from the wrapped socket, so they need socket to be
            // non-null and fail once Close has nulled it.
            return socket.GetHashCode();
        }

        /// <summary>
        /// Determines if the given object equals this object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Compares hash codes only: another TcpOpClient over the same socket, or that Socket
            // object itself, counts as equal, and a null obj throws NullReferenceException.
            return this.socket.GetHashCode() == obj.GetHashCode();
        }

		//-----------------------------------------------------
		// Async operations
		//-----------------------------------------------------
		/// <summary>
		/// Performs an async read operation
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <param name="tag"></param>
		/// <param name="readComplete"></param>
		public void AsyncRead(
			byte[]								buffer, 
			int									offset,
			int									length,
			object								tag,            // opaque caller tag object
			TcpOpClient.AsyncOperationCompleteDelegate	readComplete)
		{
			// Bounds are checked against buffer.Length; a 100-byte buffer with offset 90 and
			// length 20 passes the first two checks and fails the third, since 110 > 100.
			if (length > buffer.Length)
			{
				throw new TcpOpClientException("Destination buffer too small for requested read length");
			}

			if (offset > buffer.Length)
			{
				throw new TcpOpClientException("Destination buffer too small for requested read length");
			}

			if (offset + length > buffer.Length)
			{
				throw new TcpOpClientException("Destination buffer too small for requested offset plus length");
			}
			
			// first check the socket state
			SockCheck();

			// Build an I/O structure to pass to start read
			IOStructure ios = new IOStructure();
			ios.dataBuffer		= buffer;
			ios.dataObject		= buffer;
			ios.tagObject		= tag;
			ios.ioComplete		= readComplete;
			ios.offset			= offset;
			ios.bytesSoFar		= 0;
			ios.totalBytes		= length;
			ios.readUnknown     = false;

			// The read is posted for exactly length bytes starting at offset, and readComplete
			// fires only after all of them have arrived.
			AsyncRead(ios);
		}

		/// <summary>
		/// Performs an async read
		/// </summary>
		/// <param name="dataObject"></param>
		/// <param name="tag"></param>
		/// <param name="readComplete"></param>
		public void AsyncRead(
			object dataObject,
			object tag,
			TcpOpClient.AsyncOperationCompleteDelegate readComplete)
		{
			// first check the socket state
			SockCheck();

			// Build & start an async read operation
			byte[] buffer = BinaryDataHelper.GetBufferForObject(dataObject, false);
			// The buffer from BinaryDataHelper is a separate object from dataObject, so
			// AsyncReadComplete copies the bytes into dataObject before calling readComplete; the
			// whole buffer length is read.
			IOStructure ios = new IOStructure();
			ios.dataBuffer		= buffer;
			ios.dataObject		= dataObject;
			ios.tagObject		= tag;
			ios.ioComplete		= readComplete;
			ios.offset			= 0;
			ios.bytesSoFar		= 0;
			ios.totalBytes		= buffer.Length;
			ios.readUnknown     = false;

			AsyncRead(ios);
		}

		//-----------------------------------------------------
		// Synchronous operations
		//-----------------------------------------------------
		/// <summary>
		/// Performs a synchronous read of the given length
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		public void Read (
			byte[]		buffer,
			int			offset,
			int			length)
		{
			// check the socket
			SockCheck();

			// perform the read
			int bytesLeft = length;
			// Receive may return fewer bytes than asked; length 10 may arrive as 4 then 6, with
			// offset advancing by each amount. A return of 0 means the peer closed the connection.
			while (bytesLeft > 0)
			{
				int bytesRead = socket.Receive(buffer, offset, bytesLeft, SocketFlags.None);
				if (bytesRead  <= 0)
				{
					// this shouldn't happen.....someone closed the socket while we're in here
					throw new TcpOpClientException("Socket closed during read");
				}
				offset    += bytesRead;
				bytesLeft -= bytesRead;
			}
		}

		/// <summary>
		/// Reads data into the given data object
		/// </summary>
		/// <param name="dataObject"></param>
		public void Read (
			object	dataObject)
		{
			// first check the socket state
			SockCheck();

			// Get a byte array the appropriate size for the data object and perform the read
			byte[] buffer = BinaryDataHelper.GetBufferForObject(dataObject, false);
			// Blocks until the buffer is full, then BinaryDataHelper copies it into dataObject.
			this.Read(buffer, 0, buffer.Length);

			// Copy the bytes received into the data object
			BinaryDataHelper.CopyDataToObject(dataObject, buffer);
		}

		/// <summary>
		/// Reads in any data on the socket that is available to be read,
		/// up to 'maxLength' bytes. This method is used for processes where we
		/// do not know the length of the incoming data in advance and where
		/// we just need to read whatever is available in the socket buffer. In
		/// this scenario, the app should call 'ReadUnknown' in a loop until it
		/// has consumed all the data.
		/// 
		/// This function returns the actual number of bytes read.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="maxLength"></param>
		/// <returns></returns>
		public int ReadUnknown(
			byte[] buffer,
			int    offset,
			int    maxLength)
		{
			// check the socket
			SockCheck();

			// attempt the read
			int bytesRead = 0;
			// A single Receive that blocks until at least one byte is available and returns up to
			// maxLength, so the caller must loop and track offsets itself.
			bytesRead = socket.Receive(buffer, offset, maxLength, SocketFlags.None);

			 if (bytesRead <= 0)
			{
				// this shouldn't happen.....someone closed the socket while we're in here
				throw new TcpOpClientException("Socket closed during read");
			}

			return bytesRead;
		}


		//-----------------------------------------------------
		// Sends section
		//-----------------------------------------------------
		/// <summary>
		/// Send the given buffer with specified length and offset.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		public void Send(
			byte[] buffer,
			int offset,
			int length)
		{
			// check the socket first
			this.SockCheck();

			// SyncRoot orders sends against async bookkeeping and closing; the inner lock on the
			// Socket also excludes any other code locking that same instance.
			lock (SyncRoot)
			{
				// track the total bytes to send
				int bytesToSend = length;
					
				// make sure no other socket operations are doing stuff
				lock(socket)
				{
					// keep sending until we get all of the bytes over the wire
					while(bytesToSend > 0)
					{
						// A partial send is continued from the advanced offset until length bytes
						// are written; a non-positive return aborts with an exception.
						int bytesSent = socket.Send(buffer, offset, bytesToSend, SocketFlags.None);
						if(bytesSent <= 0)
						{
							// we weren't able to send anything over...throw an exception
							throw new TcpOpClientException ($"Socket.Send returned {bytesSent} bytes");
						}
						bytesToSend -= bytesSent;
						offset += bytesSent;
					}
				}
			}
		}

		/// <summary>
		/// Send the given buffer. 
		/// </summary>
		/// <param name="buffer"></param>
		public void Send(
			byte[] buffer)
		{
			// pass it on through
			this.Send(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Ascii send
		/// </summary>
		/// <param name="text"></param>
		/// <param name="sendNullTerminator"></param>
		public void Send(
			string text,
			bool sendNullTerminator)
		{
			// get the bytes of the string and send it
			byte[] bytes = GetStringAsBytes(text, sendNullTerminator);
			// The text is ASCII-encoded, optionally followed by one zero byte, and sent
			// synchronously.
			this.Send(bytes);
		}

		//-----------------------------------------------------
		// Close section
		//-----------------------------------------------------
		protected void InternalClose(
			bool				setSocketToNull)
		{
			// Shared by Close and the async callbacks; exceptions from Shutdown and Close are
			// swallowed, so shuttingDown is always set and the field handling in finally always
			// runs.
			lock (SyncRoot)
			{
				// indicate we're shutting down
				shuttingDown = true;

				if (socket != null)
				{
                    try
                    {
                        //Close it only when it is connected.
                        if (socket.Connected)
                            // shutdown the socket
                            socket.Shutdown(SocketShutdown.Both);
                        // close it
                        socket.Close();
                    }
                    catch
                    {
                        // ignore it
                    }
                    finally
                    {
						// Callbacks pass true so the field is dropped at once; Close passes false
						// so it can still wait for a pending read before nulling the field itself.
						if (setSocketToNull)
						{
							socket = null;
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Closes the socket
		/// </summary>
		public void Close()
		{
			// If this has already been closed, don't do it again
			if (socket != null)
			{
				// Closes the socket but keeps the reference; the pending read's callback then
				// fails and sets pendingComplete in its finally block, which releases the wait
				// below.
				this.InternalClose(false);

				// Blocks with no timeout until no async read is outstanding.
				pendingComplete.WaitOne();

				// Make this look like a used up object
				socket = null;
				pendingComplete.Close();
				pendingComplete = null;

				GC.SuppressFinalize(this);
			}
		}
		//-----------------------------------------------------
		// Helper messages
		//-----------------------------------------------------
		/// <summary>
		/// Checks to see if our internal socket is null
		/// </summary>
		private void SockCheck()
		{
			// check to make sure I'm even good for the request
			lock (SyncRoot)
			{
				// Also throws for a socket that is still referenced but reports itself
				// disconnected.
				if ((socket == null) || (!socket.Connected))
				{
					throw new TcpOpClientException("Socket is closed");
				}
			}
		}

		//-----------------------------------------------------
		// Async mechanisms
		//-----------------------------------------------------
		/// <summary>
		/// Start an async read operation using the given IO structure
		/// </summary>
		/// <param name="ios"></param>
		private void AsyncRead(
			IOStructure				ios)
		{
			// Monitor locks are reentrant, so AsyncReadComplete can call this while already
			// holding SyncRoot. During shutdown nothing is posted and that request's callback
			// never fires.
			lock (SyncRoot)
			{
				if (!shuttingDown)
				{
					SockCheck();

					// indicate we're giving ourselves a new async
					pendingComplete.Reset();
					AsyncReadReissued = true;
				
					// Reads the remaining totalBytes - bytesSoFar bytes into the buffer at
					// ios.offset; with totalBytes 100 and 40 already received, 60 bytes are posted
					// at offset 40.
					socket.BeginReceive(
						ios.dataBuffer, 
						ios.offset, 
						ios.totalBytes-ios.bytesSoFar,
						SocketFlags.None,
						AsyncReadComplete,
						ios);
				}
			}
		}

		/// <summary>
		/// Start an async send operation using the given IO structure
		/// </summary>
		/// <param name="ios"></param>
		private void AsyncSend(
			IOStructure				ios)
		{
			lock (SyncRoot)
			{
				// Same pattern as AsyncRead but without pendingComplete tracking, so Close does
				// not wait for outstanding sends.
				if (!shuttingDown)
				{
					SockCheck();

					// Start an async send operation
					socket.BeginSend (
						ios.dataBuffer, 
						ios.offset, 
						ios.totalBytes-ios.bytesSoFar,
						SocketFlags.None,
						AsyncSendComplete,
						ios);
				}
			}
		}

		//-------------------------------------------------
		// Events section
		//-------------------------------------------------
		/// <summary>
		/// Do the OnDisconnect event
		/// </summary>
		/// <param name="sender"></param>
		private void DoOnDisconnect(
			object		sender)
		{
			// The sender argument is ignored; subscribers always receive this instance.
			if (this.OnDisconnect != null)
			{
				OnDisconnect(this);
			}
		}

		/// <summary>
		/// Function that actually fires the event
		/// </summary>
		private void FireOnDisconnect()
		{
			this.DoOnDisconnect(this);
		}

		/// <summary>
		/// Fires the async error event
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		private void FireOnAsyncReadError(
			string				message,
			Exception			ex)
		{
			if (OnAsyncReadError != null)
			{
				OnAsyncReadError(this, message, ex);
			}
		}

		/// <summary>
		/// Fires the send error event
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		private void FireOnAsyncSendError(
			string				message,
			Exception			ex)
		{
			if (OnAsyncSendError != null)
			{
				OnAsyncSendError(this, message, ex);
			}
		}


		//-----------------------------------------------------
		// AsyncCallbacks section
		//-----------------------------------------------------
		/// <summary>
		/// Callback for asynchronous send completion. 
		/// </summary>
		/// <param name="ar"></param>
		private void AsyncSendComplete (
			IAsyncResult		ar)
		{
			// declare and initialize our variables
			int bytesSent = 0;
	
			// EndSend runs under SyncRoot; the completion delegate runs outside it.
			try
			{
				// get the state out of the I/O structure 
				IOStructure ios = (IOStructure)ar.AsyncState;

				// finish off the send operation and get the number of bytes sent over the wire
				lock(SyncRoot)
				{		
					// check the socket
					SockCheck();

					// Complete the operation
					bytesSent = socket.EndSend(ar);
				}

				// add the bytes sent during this operation to the total sent so far
				ios.bytesSoFar += bytesSent;
				// ios.offset advances with every partial send; a 50-byte send from offset 10 ends
				// at offset 60, which is the value passed as the delegate's totalBytes argument.
				ios.offset     += bytesSent;

				// compare the bytes sent and complete if in fact they were all sent, otherwise start another send op
				if (ios.bytesSoFar == ios.totalBytes)
				{
					// Fire the operation complete delegate so the app knows the send finished
					if (ios.ioComplete != null)
					{
						ios.ioComplete(this, ios.dataObject, ios.tagObject, ios.offset);
					}
				}
				else
				{
					// Continue the send operation from where we left off
					this.AsyncSend(ios);
				}
			}
			catch (Exception ex)
			{
				// During shutdown a send failure is dropped; otherwise the send error and then
				// OnDisconnect are raised before the socket is closed and nulled.
				if (!shuttingDown)
				{
                    this.FireOnAsyncSendError("Exception occured in internal async send complete", ex);
					this.FireOnDisconnect();
					this.InternalClose(true);
				}
			}				
		}

		/// <summary>
		/// Callback for asynchronous read completion. 
		/// </summary>
		/// <param name="ar"></param>
		private void AsyncReadComplete(
			IAsyncResult		ar)
		{
			// signalPendingComplete starts true and is turned off only when this callback has
			// posted another read.
			int			bytesRecv = 0;
			bool		eventExceptionNotify = true;
			bool		disconnectFromSocket = false;
			// assume there will be no more outstanding async reads
			bool		signalPendingComplete = true;

			try
			{
				// get the state out of the I/O structure 
				IOStructure ios = (IOStructure)ar.AsyncState;
				// finish off the receive operation and get the number of bytes received
				lock (SyncRoot)
				{
					// this is our last call with the network
					mTimeOfLastReceive = DateTime.Now;

					// A null socket means another path has already closed the client, so it counts
					// as a disconnect.
					if (socket != null)
					{
						// Complete the receive
						bytesRecv = socket.EndReceive(ar);
						// If I got no bytes back or the socket is shut down, the comm
						// channel with this machine is down
						if ((bytesRecv <= 0) || (!socket.Connected))
						{
							// Zero bytes from EndReceive is the peer's orderly shutdown.
							disconnectFromSocket = true;
						}
					}
					else
					{
						disconnectFromSocket = true;
					}

					if (disconnectFromSocket)
					{
						// This is a disconnection error - fire the OnDisconnect event
						// and close the socket
						this.FireOnDisconnect();
						this.InternalClose(true);
						// Returning from inside the try still runs the finally block, so
						// pendingComplete is set.
						return;
					}
					// indicate a request for another async read has not been issued
					AsyncReadReissued = false;

					// add the bytes written this operation to the total bytes written so far
					ios.bytesSoFar += bytesRecv;

					// compare the bytes received and complete if in fact they were all received, otherwise continue the async read op
					if (ios.bytesSoFar >= ios.totalBytes || ios.readUnknown)
					{
						// if the received data went into another object, now we can copy into the target
						if (ios.dataObject != ios.dataBuffer)
						{
							// Only for reads started with a data object; reads into a caller's
							// buffer already hold the bytes in place.
							BinaryDataHelper.CopyDataToObject(ios.dataObject, ios.dataBuffer);
						}

						// Fire the operation complete delegate so the app gets the data
						if (ios.ioComplete != null)
						{
							// The delegate runs while SyncRoot is held, so it must not wait on
							// another thread that needs this lock.
							ios.ioComplete(this, ios.dataObject, ios.tagObject, ios.bytesSoFar);
						}

						// for read unknown, we need to re-post a receive. 
						// For the regular read, we know how much to read 
						// and where it ends up
						if (ios.readUnknown)
						{
							// A read-unknown request is reposted over the whole buffer from offset
							// 0, so each completion reports only the bytes of that one receive.
							ios.offset      = 0;
							ios.bytesSoFar  = 0;
							ios.totalBytes = ios.dataBuffer.Length;
							this.AsyncRead(ios);
						}
					}
					else
					{
						// Continue the read operation from where we left off
						ios.offset += bytesRecv;
						// Example: totalBytes 100 and a first receive of 40 give bytesSoFar 40 and
						// offset 40; the reposted read asks for 60 more, and a receive of 60
						// completes with 100 passed to the delegate.
						this.AsyncRead(ios);
					}

					// the AsyncReadIssued flag is only set if we have issued ANOTHER async read request
					if (AsyncReadReissued)
					{
						signalPendingComplete = false;
					}

				} // exit lock (this)
		} 
			catch (SocketException)
			{
				// this means the server disconnected on us
				// so we need to tell people we shut down the socket i nthe middle of an async read......very bad
				this.FireOnDisconnect();
				// A SocketException closes the connection even during shutdown and raises no read
				// error event.
				this.InternalClose(true);
			}
			catch (Exception ex)
			{
				// Other exceptions are reported only when not shutting down; during shutdown they
				// are absorbed and only the finally block runs.
				if (!shuttingDown)
				{
					if (eventExceptionNotify)
					{
						FireOnAsyncReadError("Exception occured in internal async read complete: " + ex.Message, ex);
					}
					// At this point, we assume we've been disconnected
					this.FireOnDisconnect();
					this.InternalClose(true);
					return;
				}
			}
			finally
			{
				if (signalPendingComplete)
				{
					// Releases Close once no read is outstanding; skipped when AsyncReadReissued
					// shows that a new read was posted.
					this.pendingComplete.Set();
				}
			}
		}
		
		/// <summary>
		/// Retreive the given string as a byte array in the current text encoding
		/// </summary>
		/// <param name="text"></param>
		/// <param name="includeNull"></param>
		/// <returns></returns>
		private byte[] GetStringAsBytes(
			string text, 
			bool includeNull)
		{
			byte[] buffer = null;
			if (includeNull)
			{
				lock (this.encoder)
				{
					buffer = this.encoder.GetBytes(text);
				}
				if (buffer != null)
				{
					// Example: "OK" encodes to two bytes and is copied into a three-byte array
					// whose last byte is 0; ASCIIEncoding replaces characters outside ASCII with
					// '?'.
					byte[] termBuffer = new byte[buffer.Length+1];
					buffer.CopyTo(termBuffer, 0);
					termBuffer[buffer.Length] = 0;
					buffer = termBuffer;
				}
			}
			else
			{
				lock (this.encoder)
				{
					buffer = this.encoder.GetBytes(text);
				}
			}
			return buffer;
		}
	}
}
