using System;

namespace Torrovio.Interop
{
   /// <summary>
   /// Helps developers write version independent code for usage with the .NET runtimes as well as with the .NET client runtime
   /// </summary>
   public class NetVersionHelper
   {
      /// <summary>
      /// Tells the caller if the running .NET runtime is a .NET framework runtime
      /// </summary>
      public static bool IsFramework()
      {
         return Environment.Version.Major < 5;
      }
   }
}
