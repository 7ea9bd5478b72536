/*
 * Sends requests to another process over a custom IPC channel and carries each request in shared
 * memory allocated for that process. Each call builds a WindowsIpcMessage and copies it into a
 * SharedMemory block. It then passes that block's handle to
 * ScoutRemotingInterop.SendCustomIPCMessageEx, and on success it reads the block back to pick up
 * the reply. A failed send is traced as a warning and exceptions are published rather than thrown.
 * Callers therefore get a default value (an empty string, a zero pointer, or nothing) instead of
 * an error.
 */
using Torrovio.Interop;
using RaltaRix.Utils.Extensions;
using System;
using Torrovio.Memory;

using Diagnostic=RaltaRix.Diagnostics.Diagnostic;
using TraceCategory=RaltaRix.Diagnostics.TraceCategory;

namespace RaltaRix.Adapters.Windows;

public static class WindowsIpc
{
	/// <summary>
	/// Channel selectors passed as the third argument of SendCustomIPCMessageEx. The get calls use
	/// the Windows-specific channel, and SetControlType uses the general one.
	/// </summary>
	private const int WINDOWS_IPC_WINDOWS_SPECIFIC = 1;
	private const int WINDOWS_IPC_GENERAL = 2;

	/// <summary>
	/// Message IDs placed in WindowsIpcMessage.MessageId.
	/// </summary>
	private const int WINDOWS_IPC_GET_TYPE_STRING = 1;
	private const int WINDOWS_IPC_JAVA_GET_BROKER_THREAD_HWND = 10;

	private const int WINDOWS_IPC_WINDOWS_PROCESS_SET_CONTROL_TYPE = 100;

	public static string GetTypeString(int processId, IntPtr hwnd)
	{
		// Stays empty unless a reply string is actually read, so every failure path returns an
		// empty string.
		var result = string.Empty;
		try
		{
			var message = new WindowsIpcMessage
			{
				WindowHandle = new IpcHandle(hwnd),
				MessageId = WINDOWS_IPC_GET_TYPE_STRING
			};
			// FreeAllOnDispose, together with the using declaration, frees the block when the
			// method leaves this scope.
			using var inputMemory = new SharedMemory(message, processId)
			{
				FreeAllOnDispose = true
			};
			if (ScoutRemotingInterop.SendCustomIPCMessageEx((uint)processId, 1027u,
				    WINDOWS_IPC_WINDOWS_SPECIFIC, (ulong)inputMemory.Handle.ToInt64(), true))
			{
				// The block is read again because the reply is written into it. Data then refers
				// to a separate block that holds the string.
				message = (WindowsIpcMessage)inputMemory.ReadStructure(typeof(WindowsIpcMessage));
				// When Data equals INVALID_MEMORY there is no reply block, and the result stays
				// empty.
				if (message.Data.ToIntPtr() != SharedMemory.INVALID_MEMORY)
				{
					// Wraps the reply block so that it is also freed on dispose.
					using var outputMemory = new SharedMemory(message.Data.ToIntPtr())
					{
						FreeAllOnDispose = true
					};
					// A null read becomes an empty string, so callers never receive null.
					result = outputMemory.ReadStringUnicode() ?? string.Empty;
				}
			}
			else
				Diagnostic.TraceWarning(TraceCategory.WINDOWS,
					"WindowsIpc.GetTypeString: SendCustomIPCMessage returned false");
		}
		catch (Exception ex)
		{
			// Exceptions are published and swallowed, and the method falls through to return its
			// default.
			Diagnostic.PublishException(ex, null);
		}
		return result;
	}

	public static IntPtr GetJavaBrokerThreadHwnd(int processId, IntPtr hwnd)
	{
		var result = IntPtr.Zero;
		try
		{
			var message = new WindowsIpcMessage
			{
				WindowHandle = new IpcHandle(hwnd),
				MessageId = WINDOWS_IPC_JAVA_GET_BROKER_THREAD_HWND
			};
			using var inputMemory = new SharedMemory(message, processId)
			{
				FreeAllOnDispose = true
			};
			if (ScoutRemotingInterop.SendCustomIPCMessageEx((uint)processId, 1027u,
				    WINDOWS_IPC_WINDOWS_SPECIFIC, (ulong)inputMemory.Handle.ToInt64(), true))
			{
				message = (WindowsIpcMessage)inputMemory.ReadStructure(typeof(WindowsIpcMessage));
				// Here Data is used directly as a window handle, not as a memory block. If the
				// send fails, the result stays IntPtr.Zero.
				result = message.Data.ToIntPtr();
			}
			else
				Diagnostic.TraceWarning(TraceCategory.WINDOWS,
					"WindowsIpc.GetJavaBrokerThreadHwnd: SendCustomIPCMessage returned false");
		}
		catch (Exception ex)
		{
			Diagnostic.PublishException(ex, null);
		}
		return result;
	}

	public static void SetControlType(int processId, IntPtr hwnd, int controlType)
	{
		try
		{
			var message = new WindowsIpcMessage
			{
				MessageId = WINDOWS_IPC_WINDOWS_PROCESS_SET_CONTROL_TYPE
			};

			// For this request the window handle travels in a separate payload struct, and the
			// message's own WindowHandle is left at its default.
			var data = new SetControlTypeMessage
			{
				WindowHandle = new IpcHandle(hwnd),
				ControlType = controlType
			};

			using var memorySetControlTypeData = new SharedMemory(data, processId)
			{
				FreeAllOnDispose = true
			};

			// The payload block must be allocated first so that its handle can be stored in the
			// message before the message itself is copied to shared memory.
			message.Data = new IpcHandle(memorySetControlTypeData.Handle);

			using var memoryWindowsIpcMessage = new SharedMemory(message, processId)
			{
				FreeAllOnDispose = true
			};
			// No reply is read back. Success or failure is visible only through the warning trace.
			if (!ScoutRemotingInterop.SendCustomIPCMessageEx((uint)processId, 1027u,
				    WINDOWS_IPC_GENERAL, (ulong)memoryWindowsIpcMessage.Handle.ToInt64(), true))
			{
				Diagnostic.TraceWarning(TraceCategory.WINDOWS,
					"WindowsIpc.SetControlType: SendCustomIPCMessage returned false");
			}
		}
		catch (Exception ex)
		{
			Diagnostic.PublishException(ex, null);
		}
	}

	/// <summary>
	/// Payload copied into its own shared block and referenced from WindowsIpcMessage.Data.
	/// </summary>
	private struct SetControlTypeMessage
	{
		public IpcHandle WindowHandle;
		public int ControlType;
	}

	/// <summary>
	/// Request and reply record. Depending on the message, Data holds a memory block handle, a
	/// window handle or a payload block handle.
	/// </summary>
	private struct WindowsIpcMessage
	{
		public IpcHandle WindowHandle;
		public uint MessageId;
		public IpcHandle Data;
	}
}
