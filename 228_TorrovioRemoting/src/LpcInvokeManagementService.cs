/*
 * Carries invoke containers between this process and an unmanaged peer over two LPC queues: an
 * IpcClient sends to the remote endpoint, and an IpcServer's DataReceived callback passes incoming
 * containers to the base class. Before the first call, SetupTransport sends the local endpoint
 * name once as a return address, so the peer has a queue to answer on. Every send path serialises
 * the container with IpcClient.GetBufferForObject. The synchronous path supplies an answer buffer
 * and waits; the asynchronous one passes null and returns at once.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.Remoting;
using System.Threading;
using Torrovio.Interop;
using Torrovio.Remoting.InvokeStructs;
using Marshaler = Torrovio.Remoting.InvokeStructs.Marshaler;

namespace Torrovio.Remoting
{
//--------------------------------------------------------------------------------------------
	public class LpcInvokeManagementService : InvokeManagementServiceBase, IDisposable
	{
		private IpcServer   mLocalServerEndpoint;
		private IpcClient   mRemoteServerEndpoint;
		private String	  mLocalServerEndpointName;
		private String	  mRemoteServerEndpointName;
		/// <summary>
		/// Set only after the return address has gone out, so a send that throws leaves it false
		/// and the next SetupTransport tries again.
		/// </summary>
		private bool		mReturnAddressSent;

		//------------------------------------------------------------------------
		public LpcInvokeManagementService(ITypeResolutionService typeResolutionService, String localServerEndpointName, String remoteServerEndpointName, string searchPath) : base(null, typeResolutionService)
		{
			// Both names are required: each becomes an IpcClient or IpcServer endpoint name, and
			// the local one is also sent as the return address.
			if(String.IsNullOrEmpty(localServerEndpointName))
			{
				throw new ArgumentException("Parameter must contain a value", "localServerEndpointName");
			}
			if(String.IsNullOrEmpty(remoteServerEndpointName))
			{
				throw new ArgumentException("Parameter must contain a value", "remoteServerEndpointName");
			}

			mRemoteServerEndpointName   = remoteServerEndpointName;
			mRemoteServerEndpoint	   = new IpcClient(remoteServerEndpointName, IpcTransport.Lpc, searchPath);


			mLocalServerEndpointName	= localServerEndpointName;
			mLocalServerEndpoint		= new IpcServer(localServerEndpointName, IpcTransport.Lpc, searchPath);
			// The callback is attached before CreateQueue, so the handler is already in place when
			// the queue comes into being.
			mLocalServerEndpoint.DataReceived += new IpcCallbackDelegate(OnDataReceived);
			mLocalServerEndpoint.CreateQueue();		 
		}
		//------------------------------------------------------------------------
		public void Dispose()
		{
			// Only the local server is disposed, and clearing the field makes a second Dispose
			// call do nothing.
			if(mLocalServerEndpoint != null)
			{
				mLocalServerEndpoint.Dispose();
				mLocalServerEndpoint = null;
			}
		}
		//------------------------------------------------------------------------
		protected override void SetupTransport()
		{
			if(!mReturnAddressSent)
			{
				SendReturnAddress();
				Thread.Sleep(50);	// Give some time for the unmanaged side to respond
				mReturnAddressSent = true;
			}
		}
		//------------------------------------------------------------------------
		protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer)
		{
			byte[] sendBuffer = IpcClient.GetBufferForObject(invokeContainer, true);
			mRemoteServerEndpoint.Send(sendBuffer, null);

			return true;
		}
		//------------------------------------------------------------------------
		protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer, IInvokeWait invokeWait)
		{
			return SendAsynchronous(invokeContainer);
		}
		//------------------------------------------------------------------------
		protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer)
		{
			return SendSynchronous(invokeContainer, 0);
		}
		//------------------------------------------------------------------------
		// The queue answers once the other side has handled the call; the result stands in the call's shared memory.
		protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer, int timeout)
		{
			byte[] sendBuffer = IpcClient.GetBufferForObject(invokeContainer, true);
			try
			{
				// An answer buffer the size of the request makes this a send that waits for a
				// reply. An ApplicationException from the client is reported as NotHandled, while
				// any other exception reaches the caller.
				mRemoteServerEndpoint.Send(sendBuffer, new byte[sendBuffer.Length]);
			}
			catch(ApplicationException)
			{
				return SynchronousSendResult.NotHandled;
			}
			return SynchronousSendResult.HandledCorrectly;
		}
		//------------------------------------------------------------------------
		protected override SynchronousSendResult SendEvent(InvokeTransportContainer invokeContainer, nint hwnd)
		{
			// Events take the plain synchronous path with a timeout of zero, and the window handle
			// plays no part.
			return SendSynchronous(invokeContainer);
		}
		//------------------------------------------------------------------------
		protected override String GetEndpointDescription()
		{
			return mRemoteServerEndpointName;
		}
		//------------------------------------------------------------------------
		private void SendReturnAddress()
		{
			// The local endpoint name and a fresh sequence number are marshalled into an unmanaged
			// block, wrapped in a container and sent without an answer buffer, the same way
			// SendAsynchronous sends.
			IntPtr returnAddressMarshaled   = Marshaler.MarshalReturnAddress(mLocalServerEndpointName, GetNextSequenceNumber());
			InvokeTransportContainer returnAddressContainer = new InvokeTransportContainer(returnAddressMarshaled);
			byte[] returnAddressBuffer = IpcClient.GetBufferForObject(returnAddressContainer, true);
			mRemoteServerEndpoint.Send(returnAddressBuffer, null);
		}
		//------------------------------------------------------------------------
		private void OnDataReceived(String name, byte[] messageBuffer, uint messageLength, byte[] answerBuffer, uint answerLength)	
		{

			// Every exception is caught and written to the console, so none escapes into the
			// IpcServer callback; only the message buffer is read.
			try
			{
				// Unmarshal the incoming container
				InvokeTransportContainer invokeContainer = (InvokeTransportContainer)IpcClient.CopyDataToObject(typeof(InvokeTransportContainer), messageBuffer);

				// Handle the message within the common base
				HandleMessageReceivedAsynchronous(invokeContainer);
			}
			catch(Exception e)
			{
				Console.WriteLine("An exception occured in the OnDataReceived callback: {0}\nStack trace:\n{1}",
									e.Message, 
									e.StackTrace);
			}
		}
	}
}
