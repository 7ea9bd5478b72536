/*
 * Closes the visible, titled top-level windows of a process, other than its main window, by
 * sending WM_CLOSE to each. The Window overload resolves the WPF window's handle and defers to the
 * handle overload. That overload gathers handles from every thread of the process through
 * EnumThreadWindows, filters them and sends the message to each.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Transient, typeof(IWindowInteropService))]
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public class WindowInteropService : IWindowInteropService
  {
    // P/Invoke constants

    private const uint WM_CLOSE = 0x10;

    #region External

    private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn,
        IntPtr lParam);

    [DllImport("user32")]
    static extern int GetWindowTextLength(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool IsWindowVisible(IntPtr hWnd);

    #endregion

    public void CloseChildWindows(int processId, Window mainWindow)
    {
      if (processId <= 0) return;
      if (mainWindow == null) return;
      CloseChildWindows(processId, new WindowInteropHelper(mainWindow).Handle);
    }

    public void CloseChildWindows(int processId, IntPtr mainWindowHandle)
    {
      if (processId <= 0) return;
      // A WPF window whose handle has not been created yet gives zero here, so nothing is closed.
      if (mainWindowHandle.ToInt32() == 0) return;

      // SendMessage waits until each window has handled WM_CLOSE, so windows close one after
      // another.
      GetAllWindows(processId, mainWindowHandle).ForEach(handle =>
      {
        SendMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
      });
    }

    private IEnumerable<IntPtr> GetAllWindows(int processId, IntPtr mainWindowHandle)
    {
      // The filter is lazy: visibility and title length are checked while the caller enumerates,
      // not when this returns.
      return GetProcessWindowHandles(processId).Where(handle =>
                                                        (handle != mainWindowHandle) &&
                                                       IsWindowVisible(handle) &&
                                                       GetWindowTextLength(handle) != 0
                                     );
    }

    private IEnumerable<IntPtr> GetProcessWindowHandles(int processId)
    {
      var handles = new List<IntPtr>();

      // Throws ArgumentException when no running process has this id.
      var process = Process.GetProcessById(processId);

      foreach (ProcessThread pt in process.Threads)
      {
        // The callback returns true so enumeration continues through all of the thread's windows.
        EnumThreadWindows(pt.Id,
            (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);
      }

      return handles;
    }
  }
}
