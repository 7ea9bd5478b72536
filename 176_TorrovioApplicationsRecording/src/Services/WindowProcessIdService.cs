/*
 * Maps windows to process ids through Win32 user window calls, to tell whether a given process
 * owns the foreground window or the window under a point. The id of the running process is
 * captured once at construction. IsProcessInForeground uses it to treat that process as foreground
 * when asked to. Each lookup starts processId at 0 and lets the call fill it from the window
 * handle.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Recording.Services;

[ExcludeFromCodeCoverage]
[Service(typeof(IWindowProcessIdService), Containers = SupportedContainers.All)]
public class WindowProcessIdService: IWindowProcessIdService
{
   private readonly int mStudioPid;
   
   /// <summary>
   /// Constructor for the <see cref="WindowProcessIdService"/> class.  This class is NOT thread safe.
   /// </summary>
   public WindowProcessIdService()
   {
      mStudioPid = Process.GetCurrentProcess().Id;
   }
   
   /// <summary>
   /// Get the process id of the foreground window.
   /// </summary>
   /// <returns>The process id.</returns>
   public int GetForegroundWindowProcessId()
   {
      nint hwnd = User.GetForegroundWindow();
      int processId = 0;
      User.GetWindowThreadProcessId(hwnd, ref processId);
      return processId;
   }

   /// <summary>
   /// Get the process id of the window at the specified point.
   /// </summary>
   /// <param name="point">The point to check for a window.</param>
   /// <returns>The process id.</returns>
   public int GetWindowAtPointProcessId(System.Drawing.Point point)
   {
      nint hwnd = UserEx.WindowFromPoint(point.ToPOINT());
      int processId = 0;
      User.GetWindowThreadProcessId(hwnd, ref processId); 
      return processId;
   }
   
   /// <summary>
   /// Get the window handle at the specified point.
   /// </summary>
   /// <param name="point">The point to check for a window.</param>
   /// <returns>The window handle.</returns>
   public nint GetWindowAtPoint(System.Drawing.Point point)
   {
      return UserEx.WindowFromPoint(point.ToPOINT());  
   }

   /// <summary>
   /// Does the specified process appear to be in the foreground (active window).
   /// </summary>
   /// <param name="processId">The process to check.</param>
   /// <param name="allowStudio">On true, if the studio process is in the foreground, it will be treated as in the foreground.</param>
   /// <returns>True, if in the foreground.  False otherwise.</returns>
   public bool IsProcessInForeground(int processId, bool allowStudio)
   {
      bool foreground;
      int formPid = GetForegroundWindowProcessId();
      // With allowStudio set, the current process owning the foreground window counts as
      // foreground, whatever processId was asked for.
      if (allowStudio && formPid == mStudioPid)
      {
         // Studio is handled as a special case, we don't know which pane to focus
         foreground = true;
      }
      else
      {
         // Otherwise a direct id match decides first; the name checks below run only when the ids
         // differ.
         foreground = (processId == formPid);
         // Specialize checks for certain browser types.
         if (!foreground)
         {
            try
            {
               Process process = Process.GetProcessById(processId);
               Process foregroundProcess = Process.GetProcessById(formPid);
               bool bDifferentBrowsers = process.ProcessName == "iexplore" && foregroundProcess.ProcessName == "msedge";
               // Processes with the same name count as one; for example, two instances of one
               // executable with ids 1200 and 3400 give true. One fixed pair of differing names is
               // also accepted, in that direction only.
               if (process.ProcessName == foregroundProcess.ProcessName || bDifferentBrowsers)
               {
                  foreground = true;
               }
            }
            catch (Exception e)
            {
               // If either process cannot be opened by id, the exception is only traced and the
               // result stays false.
               Trace.WriteLine($"Exception getting process info in {nameof(IsProcessInForeground)}: {e}");
            }   
         }
      }

      return foreground;
   }
}
