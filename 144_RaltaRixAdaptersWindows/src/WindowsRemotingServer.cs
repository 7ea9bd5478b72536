/*
 * Listens for RPC calls on a queue named after a window handle and relays one supported call to
 * that window. Start creates an RpcServer for the queue, subscribes the handler and starts the
 * server. Stop reverses these steps and does nothing if the server was never started. The handler
 * accepts only WM_APP_SYSCOMMAND: it reads two 32-bit integers from the request and sends them to
 * the window as wParam and lParam. It then returns the bytes of the send result.
 */
using Torrovio.Interop;
using Torrovio.Shared;
using System;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// Remoting client that hosts a server which is serviced by the Torrovio.Robot.ashx resource.
/// </summary>
internal class WindowsRemotingServer
{
	/// <summary>
	/// The name prefix used to create new IPC queue names (suffix is the hwnd of the window for uniqueness)
	/// </summary>
	private const string QUEUE_NAME_PREFIX = "TorrovioRobotRPC-";

	/// <summary>
	/// The message id used both as the RPC method id and as the window message forwarded to the window.
	/// </summary>
	private const int WM_APP_SYSCOMMAND = 0x8005;

	/// <summary>
	/// The RPC server used to listen for calls from the Torrovio.Robot.Client's handler.
	/// </summary>
	private RpcServer? mRpcServer;
	/// <summary>
	/// Fixed at construction. It names the queue and is also the window that receives the forwarded
	/// message.
	/// </summary>
	private nint mHandle;

	/// <summary>
	/// Create a new instance.
	/// </summary>
	/// <param name="handle">The hwnd of the window to use over IPC.</param>
	public WindowsRemotingServer(nint handle)
	{
		mHandle = handle;
	}

	/// <summary>
	/// Start the remoting server, listening for requests.
	/// </summary>
	/// <returns>True on successful start.</returns>
	public bool Start()
	{
		// The queue name is derived from the handle so that each window gets its own queue.
		mRpcServer = new RpcServer(QueueNameFromHwnd(mHandle));
		mRpcServer.OnRpcMessage += RpcServer_OnRpcMessage;
		// Returns the server's own start result.
		return mRpcServer.Start();
	}

	/// <summary>
	/// Stop the remoting server.
	/// </summary>
	public void Stop()
	{
		if (mRpcServer == null)
			return;

		mRpcServer.Stop();
		// The handler is removed after stopping, and the reference is cleared so that a repeated
		// Stop returns early.
		mRpcServer.OnRpcMessage -= RpcServer_OnRpcMessage;
		mRpcServer = null;
	}

	private uint RpcServer_OnRpcMessage(int methodId, byte[]? request, out byte[]? response)
	{
		if (methodId == WM_APP_SYSCOMMAND)
		{
			// The request must contain at least 8 bytes, otherwise BitConverter throws. On a
			// little-endian machine, the bytes 01 00 00 00 02 00 00 00 give wparam 1 and lparam 2.
			var wparam = BitConverter.ToInt32(request!, 0);
			var lparam = BitConverter.ToInt32(request!, 4);
			var result = User.SendMessage(mHandle, WM_APP_SYSCOMMAND, wparam, lparam);
			response = BitConverter.GetBytes(result);
			// Zero is returned for a handled call.
			return 0;
		}
		response = null;
		// Any other method ID gets no response and the code 30001.
		return 30001;
	}

	/// <summary>
	/// Generate the remoting queue name for a window based on the hwnd of the window.
	/// </summary>
	/// <param name="handle">The hwnd of the window</param>
	/// <returns>The queue name to use for IPC</returns>
	private static string QueueNameFromHwnd(nint handle)
	{
		// The handle is formatted in decimal, so handle 4660 gives the queue name
		// "TorrovioRobotRPC-4660".
		return QUEUE_NAME_PREFIX + handle.ToString();
	}
}
