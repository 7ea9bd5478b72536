/*
 * Writes caller messages to the injected ILogger under a category, with one method per severity
 * plus Log, which chooses the severity from a TraceLevel. Every method ignores a null, empty or
 * blank message without any error. A blank category is turned into an empty string before the
 * logger is called.
 */
using System.Diagnostics;
using System.Drawing;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Controls.Services
{
    [AutomationDisplayName("WriteLog")]
    [Service( typeof( ILogService ), ServiceType.Bean )]
    [ToolboxBitmap( typeof( ILogService ), "DiagnosticsLog.bmp" )]
    public class LogService : ILogService
    {
        readonly ILogger mLogger;

        public LogService(ILogger logger)
        {
            mLogger = logger;
        }

        public void Log( string message, string category, TraceLevel traceLevel )
        {
            if ( string.IsNullOrWhiteSpace( message ) )
                return;

            // A null or " " category becomes "", so the logger always receives a non-null
            // category.
            if (string.IsNullOrWhiteSpace(category))
                category = string.Empty;

            // Info maps to LogInformation and Verbose to LogDebug. TraceLevel.Off, or any value
            // outside the four cases, matches nothing, and the message is dropped.
            switch (traceLevel)
            {
                case TraceLevel.Info:
                    mLogger.LogInformation(category, message);
                    break;
                case TraceLevel.Verbose:
                    mLogger.LogDebug(category, message);
                    break;
                case TraceLevel.Error:
                    mLogger.LogError(category, message);
                    break;
                case TraceLevel.Warning:
                    mLogger.LogWarning(category, message);
                    break;
            }
        }

        /// <summary>
        /// Verbose messages go to LogDebug, the same level Log uses for TraceLevel.Verbose.
        /// </summary>
        public void LogVerbose( string message, string category )
        {
            if ( string.IsNullOrWhiteSpace( message ) )
                return;

            if ( string.IsNullOrWhiteSpace( category ) )
                category = string.Empty;

            mLogger.LogDebug( category, message );
        }

        public void LogInfo( string message, string category )
        {
            if ( string.IsNullOrWhiteSpace( message ) )
                return;

            if ( string.IsNullOrWhiteSpace( category ) )
                category = string.Empty;

            mLogger.LogInformation( category, message );
        }

        public void LogWarning( string message, string category )
        {
            if ( string.IsNullOrWhiteSpace( message ) )
                return;

            if ( string.IsNullOrWhiteSpace( category ) )
                category = string.Empty;

            mLogger.LogWarning( category, message );
        }

        public void LogError( string message, string category )
        {
            if ( string.IsNullOrWhiteSpace( message ) )
                return;

            if ( string.IsNullOrWhiteSpace( category ) )
                category = string.Empty;

            mLogger.LogError( category, message );
        }
    }
}
