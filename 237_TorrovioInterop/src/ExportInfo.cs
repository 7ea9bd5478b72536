using System;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
   public struct ExportInfo
   {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string Name;
      public UInt32 Rva;
      public int EstimatedArgCount;
   }
}
