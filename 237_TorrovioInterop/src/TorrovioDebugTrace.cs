using System.Diagnostics;

namespace Torrovio.Interop
{
   /// <summary>
   /// A TorrovioTraceSource that defaults to ETW exclusively for Instance.
   /// It allows you to subscribe to its singleton Instance property for trace calls, rather than making one yourself.
   /// </summary>
   public class TorrovioDebugTrace
   {


      protected TorrovioDebugTrace()
      {
      }

      #region Public Properties
      public static TorrovioTraceSource Instance
      {
         get { return instance; }
      }
      #endregion
      #region Instance Variables
      protected static readonly TorrovioTraceSource instance = new TorrovioTraceSource( "239247BF-8821-44ED-8387-AE9A6BC96E23", SourceLevels.Verbose, TorrovioTraceSource.ListenerType.Etw, TraceOptions.None );

      #endregion
   }
}
