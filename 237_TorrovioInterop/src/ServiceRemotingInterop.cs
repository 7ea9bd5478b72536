namespace Torrovio.Interop
{
   /// <summary>
   /// Stands in for the native remoting library of the service side; it only learns where the native modules are.
   /// </summary>
   public static class ServiceRemotingInterop
   {
      private static string sSearchPath;

      /// <param name="searchPath">The folder of the native modules.</param>
      public static void Initialize( string searchPath )
      {
         sSearchPath = searchPath;
      }
   }
}
