using System;
using System.Diagnostics;

namespace Torrovio.Interop
{
   /// <summary>
   /// The Trace source, must be created at initialization
   /// Uses the EventProviderTraceListener and the Unified ETW View, or MMC with the custom tracing snapins.
   /// </summary>
   public class TorrovioTraceSource : System.Diagnostics.TraceSource
   {
      public enum ListenerType : int
      {
         Etw = 0x1,
         Console = 0x2,
         OutputDebugString = 0x4,
         File = 0x8,        // reserved, not implemented
         EventLog = 0x10
      }

      protected string controlGuid;


      /// <summary>
      /// Our way of abstracting tracing from the .NET framework; in preparation of .NET client profile support
      /// </summary>
      public TorrovioTraceSource( string controlGuid, SourceLevels sourceLevels, ListenerType listenerType, TraceOptions traceOptions )
         : base( controlGuid, sourceLevels )
      {
         this.controlGuid = controlGuid;

         // this wipes out the Default source
         this.Listeners.Clear();

         if( listenerType.HasFlag( ListenerType.Console ) )
         {
            int idx = this.Listeners.Add( new ConsoleTraceListener() );
            this.Listeners[idx].Name = GetConsoleListenerName();
            this.Listeners[idx].TraceOutputOptions |= traceOptions;
         }

         if( listenerType.HasFlag( ListenerType.OutputDebugString ) )
         {
            int idx = this.Listeners.Add( new DefaultTraceListener() );
            this.Listeners[idx].Name = GetOutputDebugStringListenerName();
            this.Listeners[idx].TraceOutputOptions |= traceOptions;
         }

         // ETW and EventLog listeners are only available in the .NET framework runtime
         if (NetVersionHelper.IsFramework())
         {
            CtorCoreIncompatible(controlGuid, sourceLevels, listenerType, traceOptions);
         }
         else
         {
            if( listenerType.HasFlag(  ListenerType.Etw ) || listenerType.HasFlag( ListenerType.EventLog ) )
               System.Diagnostics.Trace.WriteLine( "Warning: Specified ListenerType is not supported in this runtime" );
         }
                  
      }

      /// <summary>
      /// Alternate version of the constructor that will only work in the .NET framework
      /// - doesn't work in the client profile due to incompatabilties
      /// </summary>
      private void CtorCoreIncompatible( string controlGuid, SourceLevels sourceLevels, ListenerType listenerType, TraceOptions traceOptions )
      {
         if( listenerType.HasFlag( ListenerType.Etw ) )
         {
            int idx = this.Listeners.Add( new System.Diagnostics.Eventing.EventProviderTraceListener( controlGuid, GetEtwListenerName() ) );
            this.Listeners[idx].Name = GetEtwListenerName();
            this.Listeners[idx].TraceOutputOptions |= traceOptions;
         }

         if( listenerType.HasFlag( ListenerType.EventLog ) )
         {
            int idx = this.Listeners.Add( new EventLogTraceListener( "Torrovio Robotics" ) );
            this.Listeners[idx].Name = GetEventLogListenerName();
            this.Listeners[idx].TraceOutputOptions |= traceOptions;
         }
      }

      private string GetEtwListenerName()
      {
         return "EtwListener-" + controlGuid;
      }

      private string GetConsoleListenerName()
      {
         return "ConsoleListener-" + controlGuid;
      }

      private string GetOutputDebugStringListenerName()
      {
         return "OutputDebugListener-" + controlGuid;
      }

      private string GetEventLogListenerName()
      {
         return "EventLogListener-" + controlGuid;
      }

      protected virtual TraceListener GetTraceListener( ListenerType listenerType )
      {
         string name;
         switch( listenerType )
         {
            case ListenerType.Etw:
               name = GetEtwListenerName();
               break;
            case ListenerType.Console:
               name = GetConsoleListenerName();
               break;
            case ListenerType.OutputDebugString:
               name = GetOutputDebugStringListenerName();
               break;
            default:
               throw new Exception( "Unknown listener type " + listenerType );
         }

         return this.Listeners[name];
      }

      /// <summary>
      /// Writes a trace event of the given type through the listeners of this source
      /// </summary>
      /// <param name="keywords">The source of the trace call</param>
      /// <param name="eventType">The type of the event</param>
      /// <param name="format">The message format</param>
      /// <param name="args">The format arguments</param>
      public void Trace( TraceSource keywords,
                         TraceEventType eventType,
                         string format,
                         params object[] args )
      {
         // The ID column is fixed for all trace calls
         this.TraceEvent( eventType, // TraceEventType eventType
                          1, // int id
                          format, // string format
                          args ); // params object[] args
      }

      /// <summary>
      /// Write a Verbose trace message to any EventLogs and ETW consumers of the Torrovio.External SourceName
      /// </summary>
      /// <param name="msg">Message to write. Note that calls with invalid String.Format arguments shouldn't throw exceptions, but the AV may not like printing them.  Place any Info passed from the user into one '{0}' tag only until we can find an automated way to sanitize the message.</param>
      public static void Verbose( string msg )
      {
         msg = SafeFormatString( msg );
         TorrovioDebugTrace.Instance.Trace( TraceSource.External, TraceEventType.Verbose, msg );
      }

      /// <summary>
      /// Write an Informational trace message to any EventLogs and ETW consumers of the Torrovio.External SourceName
      /// </summary>
      public static void Info( string msg )
      {
         msg = SafeFormatString( msg );
         TorrovioDebugTrace.Instance.Trace( TraceSource.External, TraceEventType.Information, msg );
      }

      /// <summary>
      /// Write a Warning trace message to any EventLogs and ETW consumers of the Torrovio.External SourceName
      /// </summary>
      public static void Warning( string msg )
      {
         msg = SafeFormatString( msg );
         TorrovioDebugTrace.Instance.Trace( TraceSource.External, TraceEventType.Warning, msg );
      }

      /// <summary>
      /// Write an Error trace message to any EventLogs and ETW consumers of the Torrovio.External SourceName
      /// </summary>
      public static void Error( string msg )
      {
         msg = SafeFormatString( msg );
         TorrovioDebugTrace.Instance.Trace( TraceSource.External, TraceEventType.Error, msg );
      }

      /// <summary>
      /// Write a Critical trace message to any EventLogs and ETW consumers of the Torrovio.External SourceName
      /// </summary>
      public static void Critical( string msg )
      {
         msg = SafeFormatString( msg );
         TorrovioDebugTrace.Instance.Trace( TraceSource.External, TraceEventType.Critical, msg );
      }

      // private so people don't need to worry about this
      private static string SafeFormatString( string unsafeString )
      {
         if( !string.IsNullOrEmpty( unsafeString ) )
            return unsafeString.Replace( "{", "{{" ).Replace( "}", "}}" );

         return unsafeString;
      }
   }
}
