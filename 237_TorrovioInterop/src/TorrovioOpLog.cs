using System.Diagnostics;

namespace Torrovio.Interop
{
   /// <summary>
   ///  Torrovio.OperationsLog is for logging of things that can change state during an operation
   /// <para />Odds are that this is for us to use, as customers should not need to log state changes
   /// </summary>
   public class TorrovioOpLog
   {
      /// <summary>
      /// Do not allow external construction calls
      /// </summary>
      protected TorrovioOpLog()
      {
      }

      #region Public Properties
      /// <summary>
      /// Gets a static instance for calling the Trace() method on
      /// </summary>
      public static TorrovioTraceSource Instance
      {
         get { return instance; }
      }
      #endregion
      #region Instance Variables
      protected static readonly TorrovioTraceSource instance = new TorrovioTraceSource( "E92AF099-EDA8-47A2-BD27-3190DEF4B522", SourceLevels.Verbose, TorrovioTraceSource.ListenerType.Etw, TraceOptions.None );
      #endregion
   }
}
