namespace Torrovio.Interop
{
   /// <summary>
   /// The trace sources the product's components trace under.
   /// </summary>
   public static class ScoutTraceCategory
   {
      /// <summary>
      /// The browser extension and its messaging host.
      /// </summary>
      public const TraceSource TORROVIO_EXTENSION = TraceSource.Web;
   }
}
