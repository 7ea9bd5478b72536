/*
 * Byte-based remoting server built on RpcServer. Each incoming call goes to the derived
 * HandleMessage, and its return value and response bytes are sent back to the caller. An exception
 * thrown by the handler is caught and turned into a fixed error return whose response carries the
 * message text, so it never escapes into the RPC layer. Start must be called after construction.
 */
using System;
using System.Text;

namespace Torrovio.Rpc
{
	/// <summary>
	/// This is an abstract class that provides a straightforward way to implement a server for a customer
	/// defined set of remoted methods.  All the customer needs to do is derive a new class from 
	/// RemotingServer, implement the abstract method HandleMessage, and write custom code.
	/// </summary>
	public abstract class RemotingServer
	{
		/// <summary>
		/// This delegate is used for asynchronous notification of exceptions.  Note that this event
		/// can never be notified of exceptions raised from asynchronous calls on the client side.
		/// It can only be notified of local exceptions on the server.
		/// </summary>
		/// <param name="ex">The Exception that was raised</param>
		public delegate void RemotingExceptionDelegate(Exception ex);
		private Interop.RpcServer mServer;

		/// <summary>
		/// This method must be implemented by customer code.  It takes in a message id and 
		/// supporting optional data (bytes) and performs whatever custom code is necessary.  The message is generated
		/// by the client but is data bound to a list of supported messages on the server.  Note that the ordering of 
		/// optional data can only be determined by referring to the client side source code.  
		/// </summary>
		/// <param name="messageId">The message Id</param>
		/// <param name="request">The request data (from the client) for the custom function</param>
		/// <param name="response">The response data (to the client) for the custom function</param>
		/// <returns>The return value for the custom function</returns>
		protected abstract uint HandleMessage(int messageId, byte[] request, out byte[] response);

		/// <summary>
		/// Constructor for this server
		/// </summary>
		/// <param name="queueName">The queue name used to communicate between client and server</param>
		public RemotingServer(string queueName)
		{
			mServer = new Torrovio.Interop.RpcServer(queueName);
			mServer.OnRpcMessage += new Torrovio.Interop.RpcInterop.OnRpcServerMessageDelegate(MServer_OnRpcMessage);
		}

		/// <summary>
		/// The queue name is the base name plus the token, so "svc" and 7 give "svc_7".
		/// </summary>
		public RemotingServer(string queueBaseName, int token)
			: this(string.Format("{0}_{1}", queueBaseName, token))
		{
			
		}

		/// <summary>
		/// Start the server
		/// </summary>
		public void Start()
		{
			mServer.Start();
		}

		private uint MServer_OnRpcMessage(int methodId, byte[] request, out byte[] response)
		{
			try
			{
				return HandleMessage(methodId, request, out response);
			}
			catch (Exception ex)
			{
				// Encoding.ASCII replaces any non-ASCII character in the message with '?'.
				response = System.Text.Encoding.ASCII.GetBytes(ex.Message);
				// Every handler exception yields this same fixed code, so a caller can tell it
				// from a normal result only if handlers never return this value themselves.
				return 30004;
			}
		}
	}
}
