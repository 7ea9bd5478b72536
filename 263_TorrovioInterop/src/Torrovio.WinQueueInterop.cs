/*
 * Loads a native queue library that matches the process bitness and exposes its exports as static
 * methods. Initialize runs under a lock. It picks the 32-bit or 64-bit module from IntPtr.Size,
 * finds it in a semicolon-separated search path or beside the executing assembly, and binds each
 * export to a Cdecl delegate held in a static field. Each public queue method forwards straight to
 * its delegate, so Initialize must have run first or the call hits a null delegate. Shutdown
 * disposes the loaded library and clears the initialized flag. Two window message ids are
 * registered when the type is first used.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using RaltaRix.Interop.External.Windows;

namespace Torrovio.Interop
{
   public class WinQueueInterop
   {
      #region Constants
      public static readonly string WM_OS_CONNECT = "WM_OS_CONNECT";
      public static readonly string WM_OS_START   = "WM_OS_START";
      /// <summary>
      /// Registered during static initialization, the first time the class is touched. Win32
      /// RegisterWindowMessage returns the same id for the same string in every process of the
      /// session, so separate processes agree on these values.
      /// </summary>
      public static readonly uint wmOSConnect = (uint)User.RegisterWindowMessage(WM_OS_CONNECT);
      public static readonly uint wmOSStart = (uint)User.RegisterWindowMessage(WM_OS_START);

      public const int INVALID_QUEUE = -1;
      public const string WINQUEUE_MODULE_NAME32 = @"Torrovio.WinQueue.x32.dll";
      public const string WINQUEUE_MODULE_NAME64 = @"Torrovio.WinQueue.x64.dll";

      /// <summary>
      /// Serializes Initialize so two threads cannot both load the library and bind the delegates.
      /// </summary>
      private static readonly object sSyncLock = new object();
      private static bool sInitialized;
      private static bool sIs64Bit;
      /// <summary>
      /// Handle to the loaded native module, set by Initialize and disposed by Shutdown.
      /// </summary>
      private static UnmanagedLibrary sWinQueueLibrary = null;

      #endregion Constants

      #region Private Delegates
      /// <summary>
      /// Each delegate's signature and Cdecl convention must match its native export exactly,
      /// because a mismatch corrupts arguments or the stack without any managed error. Strings are
      /// passed as UTF-16 pointers.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate int CreateQueueDelegate([MarshalAs(UnmanagedType.LPWStr)] string name);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate int RegisterQueueDelegate([MarshalAs(UnmanagedType.LPWStr)] string name);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate int RegisterWindowsQueueDelegate([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr hwnd);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate bool CloseQueueDelegate(int hQueue);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate int OpenQueueDelegate([MarshalAs(UnmanagedType.LPWStr)] string name);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate bool EnqueueItemDelegate(int hQueue, uint msg, IntPtr wParam, IntPtr lParam);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate bool DequeueItemDelegate(int hQueue, ref MSG pMsg);
      #endregion Private Delegates

      #region Private Data Members
      /// <summary>
      /// Bound once in Initialize and null until then.
      /// </summary>
      private static CreateQueueDelegate sCreateQueue;
      private static RegisterQueueDelegate sRegisterQueue;
      private static RegisterWindowsQueueDelegate sRegisterWindowsQueue;
      private static CloseQueueDelegate sCloseQueue;
      private static OpenQueueDelegate sOpenQueue;
      private static EnqueueItemDelegate sEnqueueItem;
      private static DequeueItemDelegate sDequeueItem;
      #endregion Private Data Members

      #region Constructors
      /// <summary>
      ///  This class can't be created using the new keyword. 
      ///  This is ensured by making the default constructor private.
      /// </summary>
      private WinQueueInterop()
      {
      }
      #endregion Constructors

      #region Public Properties
      public static bool IsInitialized
      {
         get { return sInitialized; }
      }
      #endregion Public Properties

      #region Public Methods
      public static void Initialize(string searchPath)
      {
         lock (sSyncLock)
         {
            // A second call after a successful one does nothing, even if it passes a different
            // search path.
            if (!sInitialized)
            {
               // An empty string is also rejected, with the same ArgumentNullException.
               if (string.IsNullOrEmpty(searchPath))
                  throw new ArgumentNullException("searchPath");

               // determine if the process is running 32 or 64-bit
               if (IntPtr.Size == 4)
               {
                  sIs64Bit = false;
               }
               else
               {
                  sIs64Bit = true;
               }

               string moduleName = sIs64Bit ? WINQUEUE_MODULE_NAME64 : WINQUEUE_MODULE_NAME32;
               // Returns the first listed folder that holds the module, or null. For example, with
               // "C:\a;C:\b" and the DLL only in C:\b, folder becomes "C:\b".
               string folder = Array.Find(searchPath.Split(';'), f => File.Exists(Path.Combine(f, moduleName)));
               // When no listed folder matches, falls back to the folder of this assembly.
               UnmanagedLibrary.LoadNativeLibrary(folder ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), moduleName, out sWinQueueLibrary);

               // Binding happens before sInitialized is set, so if a lookup throws, the flag stays
               // false and a later Initialize call tries again.
               sCreateQueue = sWinQueueLibrary.GetUnmanagedFunction<CreateQueueDelegate>("CreateQueue");
               sRegisterQueue = sWinQueueLibrary.GetUnmanagedFunction<RegisterQueueDelegate>("RegisterQueue");
               sRegisterWindowsQueue = sWinQueueLibrary.GetUnmanagedFunction<RegisterWindowsQueueDelegate>("RegisterWindowsQueue");
               sCloseQueue = sWinQueueLibrary.GetUnmanagedFunction<CloseQueueDelegate>("CloseQueue");
               sOpenQueue = sWinQueueLibrary.GetUnmanagedFunction<OpenQueueDelegate>("OpenQueue");
               sEnqueueItem = sWinQueueLibrary.GetUnmanagedFunction<EnqueueItemDelegate>("EnqueueItem");
               sDequeueItem = sWinQueueLibrary.GetUnmanagedFunction<DequeueItemDelegate>("DequeueItem");

               sInitialized = true;
            }
         }
      }

      /// <summary>
      /// Resetting the flag lets a later Initialize call load the library again.
      /// </summary>
      public static void Shutdown()
      {
         sWinQueueLibrary.Dispose();
         sWinQueueLibrary = null;
         sInitialized = false;
      }

      /// <summary>
      /// Returns the native int result unchanged.
      /// </summary>
      public static int CreateQueue([MarshalAs(UnmanagedType.LPWStr)] string name)
      {
         return sCreateQueue(name);
      }

      public static int RegisterQueue([MarshalAs(UnmanagedType.LPWStr)] string name)
      {
         return sRegisterQueue(name);
      }

      public static int RegisterWindowsQueue([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr hwnd)
      {
         return sRegisterWindowsQueue(name, hwnd);
      }

      public static bool CloseQueue(int hQueue)
      {
         return sCloseQueue(hQueue);
      }

      public static int OpenQueue([MarshalAs(UnmanagedType.LPWStr)] string name)
      {
         return sOpenQueue(name);
      }

      public static bool Enqueue(int hQueue, uint msg, IntPtr wParam, IntPtr lParam)
      {
         return sEnqueueItem(hQueue, msg, wParam, lParam);
      }

      /// <summary>
      /// The native side fills pMsg in place, and its bool result is returned as is.
      /// </summary>
      public static bool DequeueItem(int hQueue, ref MSG pMsg)
      {
         return sDequeueItem(hQueue, ref pMsg);
      }
      #endregion Public Methods
   }
}
