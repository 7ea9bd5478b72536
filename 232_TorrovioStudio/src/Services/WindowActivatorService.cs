/*
 * Provides native window handles for the main window and for child windows that register
 * themselves. The main handle is read once from the window management service and cached. Child
 * windows are kept in a dictionary that registration and removal change under a lock.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton)]
	public class WindowActivatorService : IWindowActivatorService
	{
		private readonly IWindowManagementService mWindowManagementService;

		private IntPtr? mMainWindowHandle;

		private Dictionary<Window, IntPtr> mWindows = new Dictionary<Window, IntPtr>();

		public WindowActivatorService(IWindowManagementService windowManagementService)
		{
			mWindowManagementService = windowManagementService;
		}

		public IntPtr MainWindowHandle
		{
			get
			{
				if (!mMainWindowHandle.HasValue)
				{
					// Computed on first access only; later calls return the cached value.
					mMainWindowHandle = new WindowInteropHelper(mWindowManagementService.GetMainWindow()).Handle;
				}
				return mMainWindowHandle.Value;
			}
		}

		public IDictionary<Window, IntPtr> Windows
		{
			get
			{
				// Returns a copy, so callers cannot change the registry through it.
				return mWindows.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			}
		}

		public void RegisterChildWindow(Window window)
		{
			if(window == null)
				throw new System.ArgumentNullException(nameof(window));

			lock(mWindows)
			{
				if(mWindows.ContainsKey(window) == false)
				{
					// The handle is captured at registration time; registering the same window
					// again is ignored.
					var handle = new WindowInteropHelper(window).Handle;
					mWindows.Add(window, handle);
				}
			}
		}

		public void UnregisterChildWindow(Window window)
		{
			if(window == null)
				throw new System.ArgumentNullException(nameof(window));

			lock(mWindows)
			{
				// Unknown windows are ignored.
				if(mWindows.ContainsKey(window))
				{
					mWindows.Remove(window);
				}
			}
		}
	}
}
