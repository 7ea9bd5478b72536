using System;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
   /// <summary>
   /// See Constants.h for definitions of the data fields here
   /// </summary>
   [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
   public struct InjectionData
   {
      public UInt32 Reserved;
      public UInt32 Version;
      public UInt32 Reserved2;
      /// <summary>
      /// The critter will use this to send its Srv IPC's primary response channel,
      /// so the Control can duplicate it into the critter and tell it how to Id the response
      /// </summary>
      public IpcHandle hResponseWindow;
      public uint Reserved3;
      /// <summary>
      /// tell critter that it is running in isolation mode
      /// </summary>
      [MarshalAs( UnmanagedType.Bool )]
      public bool Isolated;
      /// <summary>
      /// The unique name of the remoting queue used to move our base shared class
      /// </summary>
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
      public string RemotingQueueName;
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
      public string KernelNameManglePrefix;
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
      public string KernelNameMangleSuffix;
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
      public string IgnoreProcessNames;
      /// <summary>
      /// Allow user to specify a DLL to use instead of the standard control
      /// </summary>
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
      public string IsolatedDllPath;

      /// <summary>
      /// Future Usage (1 KB)
      /// </summary>
      [MarshalAs( UnmanagedType.ByValArray, SizeConst = 1024 )]
      public byte[] ReservedFuture;
   }

   [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
   public struct InjectionLibrary
   {
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )]
      public string LibraryName;
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 1024 )]
      public string SearchPathW;
   }

}
