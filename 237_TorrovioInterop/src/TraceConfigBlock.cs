using System;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace Torrovio.Interop
{
   /// <summary>
   /// The lll_TraceConfigBlock in C++
   /// http://msdn2.microsoft.com/en-us/library/system.diagnostics.traceoptions.aspx
   /// </summary>
   // UInt32 is just safer with structures passed to C++
   [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
   public struct TraceConfigBlock
   {
      /// <summary>
      /// The PID of the process that wrote this configuration block
      /// </summary>
      public UInt32 RequestorPID;
      /// <summary>
      /// The bitflags of UInt32 type to specify what does and doesn't get traced at runtime 
      /// </summary>
      public UInt32 SourceFlags;
      /// <summary>
      /// The bitflags of UInt32 type to enable log targets
      /// </summary>
      public UInt32 EnableFlags;
      /// <summary>
      /// The TraceOptions, which can filter traces based on the TraceLevel
      /// </summary>
      public UInt32 TraceLevel;
      /// <summary>
      /// The number of megabytes that a log file will contain before rolling to the next file
      /// </summary>
      public UInt32 MaxFileSizeMB;
      /// <summary>
      /// Specify whether the next log should overwrite the first when logging to files
      /// </summary>
      [MarshalAs( UnmanagedType.I1 )]
      public bool RingBuffer;
      /// <summary>
      /// Did initialization successfully complete?
      /// </summary>
      [MarshalAs( UnmanagedType.I1 )]
      public bool TraceRunning;
      /// <summary>
      /// status code
      /// </summary>
      public UInt32 StatusCode;
      /// <summary>
      /// Allows us to specify the file path when we need to 
      /// </summary>
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 1024 )]
      public string TraceFile;
   }
}
