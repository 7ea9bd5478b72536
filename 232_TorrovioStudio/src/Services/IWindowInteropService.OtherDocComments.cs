using System;
using System.Windows;

namespace Torrovio.Studio.Services
{
	/// <summary>Represents window interop services.</summary>
	public interface IWindowInteropService
	{
		/// <summary>Closes all windows owned by the specified process.</summary>
		/// <param name="processId">The process id.</param>
		/// <param name="mainWindow">The main window.</param>
		void CloseChildWindows(int processId, Window mainWindow);

		/// <summary>Closes all windows owned by the specified process.</summary>
		/// <param name="processId">The process id.</param>
		/// <param name="mainWindowHandle">The main window handle.</param>
		void CloseChildWindows(int processId, IntPtr mainWindowHandle);
	}
}
