using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Torrovio.Studio.Services
{
	/// <summary>Provides window related interop services. Should only be used for internal windows.</summary>
	[Registration(RegistrationType.Auto, typeof(IWindowInteropService))]
	[ExcludeFromCodeCoverage]
	public class WindowInteropService : IWindowInteropService
	{
		/// <summary>
		/// Callback for EnumThreadWindows; it is called once per window, and returning false would
		/// stop the enumeration early.
		/// </summary>
		private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

		/// <summary>
		/// WM_CLOSE asks a window to close. The window may still refuse, for example after showing
		/// its own prompt.
		/// </summary>
		private const uint WM_CLOSE = 0x0010;

		/// <summary>
		/// EnumThreadWindows lists only the non-child windows created by the given thread.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		[DllImport("user32")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		/// <summary>Closes all windows owned by the specified process.</summary>
		/// <param name="processId">The process id.</param>
		/// <param name="mainWindow">The main window.</param>
		public void CloseChildWindows(int processId, Window mainWindow)
		{
			// Process id not valid
			if (processId <= 0)
			{
				return;
			}

			// Parameter validation
			if (mainWindow == null)
			{
				return;
			}

			// Close
			CloseChildWindows(processId, new WindowInteropHelper(mainWindow).Handle);
		}
		/// <summary>Closes all windows owned by the specified process.</summary>
		/// <param name="processId">The process id.</param>
		/// <param name="mainWindowHandle">The main window handle.</param>
		public void CloseChildWindows(int processId, IntPtr mainWindowHandle)
		{
			// Process id not valid
			if (processId <= 0)
			{
				return;
			}

			// Main window handle not valid
			if (mainWindowHandle.ToInt32() == 0)
			{
				// A WPF window that has not been shown yet has a zero handle. In that case nothing
				// is closed.
				return;
			}

			// Get all windows
			var windowHandles = GetAllWindows(processId, mainWindowHandle);

			// Send close request
			windowHandles.ForEach(SendClose);

			return;

			// Send close request
			void SendClose(IntPtr handle)
			{
				// SendMessage blocks until the target window has handled WM_CLOSE, so a window
				// that opens a confirmation prompt stalls the remaining closes. The result is
				// ignored.
				SendMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Get all windows handles that are valid which are not the main window and has a visible
		/// window title
		/// </summary>
		/// <param name="processId">The process id.</param>
		/// <param name="mainWindowHandle">The main window handle.</param>
		/// <returns>Collection of handles.</returns>
		private IEnumerable<IntPtr> GetAllWindows(int processId, IntPtr mainWindowHandle)
		{
			// Get window handles
			var windows = GetProcessWindowHandles(processId);

			// Filtered collection
			var filtered = windows.Where(handle => (handle != mainWindowHandle) && IsWindowVisible(handle) && (GetWindowTextLength(handle) != 0));

			// Return collection
			return filtered;
		}
		/// <summary>Gets the window handles associated for a specified process.</summary>
		/// <param name="processId">The process id.</param>
		/// <returns>Collection of handles.</returns>
		private IEnumerable<IntPtr> GetProcessWindowHandles(int processId)
		{
			// Handles
			var handles = new List<IntPtr>();

			// Get process
			var process = Process.GetProcessById(processId);

			// Threads
			var threads = process.Threads;

			// Loop through all threads in order to enumerate windows
			foreach (ProcessThread thread in threads)
			{
				// Callback function
				bool Callback(IntPtr hWnd, IntPtr lParam)
				{
					// Every window of every thread is collected here, hidden and untitled ones
					// included. GetAllWindows then drops the main window and any window that is
					// invisible or has no title.
					handles.Add(hWnd);
					// Returning true keeps the enumeration going, so all windows of the thread are
					// collected.
					return true;
				}

				// Enumerate windows
				EnumThreadWindows(thread.Id, Callback, IntPtr.Zero);
			}

			// Return handles
			return handles;
		}
	}
}
