/*
 * Lets callers switch logging on and off, either globally or per named log, and read the current
 * state, by forwarding to the injected ILoggerService. The named calls first reject a null, empty
 * or blank name by returning false without calling the inner service. Otherwise the inner
 * service's bool comes back unchanged, while the global calls return nothing.
 */
using System.Drawing;
using System.Linq;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Controls.Services
{
    [Service( typeof( ILogControllerService ), ServiceType.Bean )]
    [ToolboxBitmap( typeof( ILogControllerService ), "DiagnosticsLog.bmp" )]
    public class LogControllerService : ILogControllerService
    {
        readonly ILoggerService mLoggerService;

        public LogControllerService(ILoggerService loggerService)
        {
            mLoggerService = loggerService;
        }

        /// <summary>
        /// Whether logging is enabled.
        /// </summary>
        public bool Enabled
        { 
            // Read from the inner service on every access and never cached here.
            get { return mLoggerService.IsEnabled; }
        }

        /// <summary>
        /// Turn all logs on.
        /// </summary>
        public void TurnLoggingOn()
        {
            mLoggerService.LoggingOn();
        }

        /// <summary>
        /// Turn all logs on and set the level for all logs.
        /// </summary>
        public void TurnLoggingOn(LogLevel level)
        {
            mLoggerService.LoggingOn(level);
        }

        /// <summary>
        /// Turn a log on and set its level.
        /// </summary>
        public bool TurnLoggingOn(string name, LogLevel level)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            return mLoggerService.LoggingOn(name, level);
        }

        /// <summary>
        /// Turn all logs off.
        /// </summary>
        public void TurnLoggingOff()
        {
            mLoggerService.LoggingOff();
        }        

        /// <summary>
        /// Turn off logging by log name.
        /// </summary>
        public bool TurnLoggingOff( string name )
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            return mLoggerService.LoggingOff(name);
        }

        /// <summary>
        /// Return to each log their saved state.
        /// </summary>
        public void RestoreLogging()
        {
            mLoggerService.RestoreLogging();
        }

        /// <summary>
        /// The names of all the logs.
        /// </summary>
        public string[] GetLogNames()
        {
            // ToArray copies the inner sequence, so each call returns a new array that the caller
            // may change without affecting the logger service.
            return mLoggerService.GetLogNames().ToArray();
        }
    }
}
