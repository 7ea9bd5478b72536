using System;

namespace Torrovio.Interop
{
   /// <summary>
   /// Stands in for the native remoting library that sends custom IPC messages to the broker injected into another
   /// process. No broker is injected on this machine, so no message is delivered and every send reports failure,
   /// which its callers trace as a warning.
   /// </summary>
   public static class ScoutRemotingInterop
   {
      private static string sSearchPath;

      /// <param name="searchPath">The folder of the native modules.</param>
      public static void Initialize( string searchPath )
      {
         sSearchPath = searchPath;
      }

      /// <summary>
      /// Sends message <paramref name="messageId"/> of application <paramref name="applicationId"/>, whose data is the
      /// shared memory handle <paramref name="data"/>, to the broker of process <paramref name="processId"/>.
      /// </summary>
      /// <returns>True when the broker received (and, with <paramref name="wait"/>, handled) the message.</returns>
      public static bool SendCustomIPCMessageEx( uint processId, uint applicationId, uint messageId, ulong data, bool wait )
      {
         ScoutInterop.Trace( TraceSource.Interop, TraceLevel.Warning, "SendCustomIPCMessageEx: no broker in process {0} ({1})",
            processId, sSearchPath );
         return false;
      }
   }
}
