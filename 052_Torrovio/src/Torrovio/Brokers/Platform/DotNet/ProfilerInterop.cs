/*
 * Loads the native profiler library that matches the process bitness and exposes its GetMethodData
 * export through a cached delegate. Initialize must run before GetMethodData, which calls that
 * delegate directly. Shutdown disposes the library and clears the initialized flag, so a later
 * Initialize loads it again.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Torrovio.Common;
using Torrovio.Interop;
using RaltaRix.Shared.DotNetFramework;
using Translators.DotNet.Common;

namespace Torrovio.Brokers.Platform.DotNet
{
	#region ProfilerInterop 
	/// <summary>
	/// Static class for interfacing with Profiler agent environment.
	/// </summary>
	public static class ProfilerInterop
	{
		#region Public
		public const string PROFILER_MODULE_NAME32 = "Torrovio.Profiler.DotNet.x32.dll";
		public const string PROFILER_MODULE_NAME64 = "Torrovio.Profiler.DotNet.x64.dll";
		private static readonly object sSyncLock = new object();
		private static UnmanagedLibrary sNativeLibrary = null;
		private static bool sInitialized = false;
		private static bool sIs64Bit = false;
		private static GetMethodDataDelegate sGetMethodData = null;

		public static bool IsInitialized { get { return sInitialized; } }

		public static void Initialize(string searchPath)
		{
			const string methodName = "ProfilerInterop.Initialize";

			lock (sSyncLock)
			{
				if (!sInitialized)
				{
					// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, which picks the
					// x32 or x64 module name below.
					if (IntPtr.Size == 4)
					{
						sIs64Bit = false;
					}
					else
					{
						sIs64Bit = true;
					}

					// Load the Unmanaged DLL
					Assembly thisAssembly = Assembly.GetExecutingAssembly();
					UnmanagedLibrary.LoadNativeLibrary(thisAssembly, sIs64Bit?PROFILER_MODULE_NAME64:PROFILER_MODULE_NAME32, out sNativeLibrary);
					sGetMethodData = sNativeLibrary.GetUnmanagedFunction<GetMethodDataDelegate>("GetMethodData");
					sInitialized = true;
				}
			}
		}

		public static void Shutdown()
		{
			sNativeLibrary.Dispose();
			sNativeLibrary = null;
			sInitialized = false;
		}

		public static bool Is64Bit()
		{
			return sIs64Bit;
		}

		/// <summary>
		/// The enum value is converted to a 32-bit unsigned integer to fit the delegate; a negative
		/// value makes Convert.ToUInt32 throw OverflowException.
		/// </summary>
		public static ulong GetMethodData(Enum identifier)
		{			
			return sGetMethodData(Convert.ToUInt32(identifier));
		}
		#endregion

		#region Private 
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate ulong GetMethodDataDelegate(uint identifier);
		#endregion
	}
	#endregion
}
