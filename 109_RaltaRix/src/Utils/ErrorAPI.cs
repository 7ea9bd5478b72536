/*
 * Static helpers for logging, user-facing error display and precondition checks, built on the Str
 * formatting methods inherited from StringAPI. LogLine is the common sink, writing to both
 * System.Diagnostics.Trace and Diagnostic.TraceInfo. LogMethod feeds LogLine, and LogError
 * publishes an exception through Diagnostic before feeding it. The Raise family builds a
 * BaseApplicationException, logs it through LogError and throws it; Require and Verify call Raise
 * when a check fails. When both RaltaRixServerHelper flags are set, the message-box methods are
 * replaced by an event-log trace.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;

using System.Runtime.InteropServices;

using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using System.Windows.Forms;
using RaltaRix.Server;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Utility class facilitates publication of exceptions and general logging.
    /// </summary>
    public class ErrorAPI : StringAPI
    {
        /// <summary>
        /// The format has a single placeholder, so of the arguments passed with it only the
        /// exception message appears in the trace, and string.Format ignores the stack trace
        /// argument.
        /// </summary>
        private static readonly string LOGGING_RPAMODE_ON = "Suppressing Dialogs. Message:- {0}";

        /// <summary>
        /// This is evaluated once at type initialization, so a later change in
        /// RaltaRixServerHelper's flags is not seen by this class.
        /// </summary>
        private static bool mRPAIsEnabled = RaltaRixServerHelper.IsRpaEnabled && RaltaRixServerHelper.IsRpaNotificationsSuppressed;

        #region Logging
        /// <summary>
        /// Write a single line of text to the logging sinks associated with Diagnostic;
        /// see the RaltaRix.Diagnostics.Diagnostic class for more details
        /// </summary>
        /// <param name="src">
        /// Source of the log entry. The entry prefix includes the name of the runtime type
        /// of this object; if this is null, the prefix simply won't present.</param>
        /// <param name="msg">The text to write to the log. </param>
        public static void LogLine(object src, string msg)
        {
            if (src != null)
            {
                // For example, a src of runtime type OrderForm with msg "saved" gives "***
                // OrderForm: saved"; only the type's short Name is used, without its namespace.
                string prefixedMsg = string.Format("*** {0}: {1}", src.GetType().Name, msg);
                Trace.WriteLine(prefixedMsg);
                Diagnostic.TraceInfo(prefixedMsg);
            }
            else
            {
                Trace.WriteLine(msg);
                Diagnostic.TraceInfo(msg);
            }
        }

        /// <summary>Uses Str; see LogText </summary>
        public static void LogLine(object src, string msg, params object[] args)
        {
            // Formats with Str first, so the two-argument overload receives finished text.
            LogLine(src, Str(msg, args));
        }

        /// <summary>
        /// Write an appropriately formatted log entry to the logging sinks associated with Diagnostic.
        /// This method is useful at the beginning of a method to log method entry.
        /// </summary>
        /// <param name="src">Source of the log message; see LogText</param>
        /// <param name="method">Method name. This method will prefix "Entering method " to the text; do not include that part</param>
        public static void LogMethod(object src, string method)
        {
            // Uses the formatting overload, so the logged line reads "Entering method " followed
            // by the given name.
            LogLine(src, "Entering method {0}", method);
        }

        /// <summary> Uses Str; see also LogMethod </summary>
        public static void LogMethod(object src, string method, params object[] args)
        {
            // The method text is formatted with its own args first, and the result is then placed
            // into the "Entering method" template.
            LogMethod(src, Str(method, args));
        }

        /// <summary>
        /// Publish the exception and write an error message to the logging sinks for Diagnostic
        /// </summary>
        /// <param name="x">The exception</param>
        /// <param name="msg">The message for the exception report; see Str method</param>
        /// <param name="args">Format arguments</param>
        /// <returns>String representation of exception</returns>
        public static string LogError(Exception x, string msg, params object[] args)
        {
            // The formatted text decides whether the published exception carries an extra
            // "Application Message" pair; an empty result publishes it with no pairs.
            string application = Str(msg, args);

            if (application.Length > 0)
            {
                NameValueCollection pairs = new NameValueCollection();
                pairs["Application Message"] = application;

                Diagnostic.PublishException(x, pairs);
            }
            else
            {
                Diagnostic.PublishException(x, null);
            }

            // After publication, the exception-aware Str overload builds the report, which is
            // logged without a source prefix and returned to the caller.
            string ret = Str(x, msg, args);
            LogLine(null, ret);
            return ret;
        }

        /// <summary>
        /// Write an error message, generated from the exception, to the logging sinks for Diagnostic
        /// </summary>
        /// <param name="x">The exception</param>
        public static void LogError(Exception x)
        {
            // Passes msg as null with no format arguments, so the resulting report text depends on
            // how Str handles a null message.
            LogError(x, null);
        }

        /// <summary>
        /// Write an error message to a message box and logging sinks for Diagnostic
        /// </summary>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="x">The exception</param>
        /// <param name="msg">The message for the exception report; see Str method</param>
        /// <param name="args">Format arguments</param>
        public static void ErrorBox(string caption, Exception x, string msg, params object[] args)
        {
            // In suppressed mode only the exception message is traced to the event-log category,
            // and msg and args are unused. Otherwise only the message box is shown, and nothing is
            // written to Diagnostic.
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, x.Message, x.StackTrace));
            }
            else
            {
                MessageBox.Show(Str(x, msg, args), Convert.ToString(caption), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Write an error message, implied from the exception, to a message box and logging sinks for Diagnostic
        /// </summary>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="x">The exception</param>
        public static void ErrorBox(string caption, Exception x)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, x.Message, x.StackTrace));
            }
            else
            {
                MessageBox.Show(Str(x), Convert.ToString(caption), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Write an error message to a message box and logging sinks for Diagnostic and logging sinks;
        /// </summary>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="x">The exception</param>
        /// <param name="msg">The message for the exception report; see Str method</param>
        /// <param name="args">Format arguments</param>
        public static void LogErrorBox(string caption, Exception x, string msg, params object[] args)
        {
            // In suppressed mode the exception is only traced. LogError is not called, so nothing
            // is published through Diagnostic.PublishException.
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, x.Message, x.StackTrace));
            }
            else
            {
                // Publishing and logging happen first, and the box then shows the same text
                // LogError returned, so dialog and log match.
                string e = LogError(x, msg, args);
                MessageBox.Show(e, Convert.ToString(caption), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Write an error message, generated from the exception, to a message box and logging sinks for Diagnostic
        /// </summary>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="x">The exception</param>
        public static void LogErrorBox(string caption, Exception x)
        {
            // Passes a null msg with no arguments, exactly as LogError(x) does.
            LogErrorBox(caption, x, null);
        }
        #endregion Logging

        #region Raise
        /// <summary>
        /// Instantiate a BaseApplicationException, log it, then throw it.
        /// </summary>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Raise(string msg, params object[] args)
        {
            Raise(null, msg, args);
        }

        /// <summary>
        /// Same as ErrorAPI.Raise(msg, args) but wraps the given inner exception.
        /// </summary>
        /// <param name="inner">The inner exception to use</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Raise(Exception inner, string msg, params object[] args)
        {
            // The variable is typed ApplicationException but always holds a
            // BaseApplicationException; the inner exception is attached only when one is given.
            ApplicationException x = null;
            if (inner != null)
            {
                x = new BaseApplicationException(Str(msg, args), inner);
            }
            else
            {
                x = new BaseApplicationException(Str(msg, args));
            }

            // Publishing and logging happen before the throw, so the failure is recorded even if a
            // caller catches and swallows the exception.
            LogError(x);
            throw x;
        }

        /// <summary>
        /// Pre-condition testing.
        /// If condition is false call ErrorAPI.Raise.
        /// </summary>
        /// <param name="condition">The condition to test</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Require(bool condition, string msg, params object[] args)
        {
            if (!condition)
            {
                // The caller's message is formatted by Str first and then becomes the single
                // argument of the "Pre-condition failure: {0}" template.
                Raise("Pre-condition failure: {0}", Str(msg, args));
            }
        }

        /// <summary>
        /// Pre-condition testing. If notNull is null call Raise.
        /// </summary>
        /// <param name="notNull">The not null</param>
        /// <param name="argName">Argument name</param>
        public static void Require(object notNull, string argName)
        {
            // This is only a null check. A string argument binds to the string overload below
            // instead, which also rejects "".
            Require(notNull != null, "Argument '{0}' should not be null.", argName);
        }

        /// <summary>
        /// Pre-condition testing. If notEmpty is null or length zero call Raise.
        /// </summary>
        /// <param name="notEmpty">The string to check</param>
        /// <param name="argName">Argument name</param>
        public static void Require(string notEmpty, string argName)
        {
            // Both null and "" fail here, while whitespace-only text such as " " passes.
            Require(notEmpty != null && notEmpty.Length > 0, "String argument '{0}' should not be empty.", argName);
        }
        #endregion

        #region Verify
        /// <summary>
        /// Check a condition; otherwise report error via Raise; same signature as ASSERT
        /// </summary>
        /// <param name="condition">The condition</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Verify(bool condition, string msg, params object[] args)
        {
            if (!condition)
            {
                // Unlike Require, no precondition prefix is added, so the caller's own message
                // becomes the exception message.
                Raise(msg, args);
            }
        }

        /// <summary>
        /// Check if an object or string is null; otherwise report error via Raise.
        /// If notNull is null call Raise.
        /// </summary>
        /// <param name="notNull">The object to check</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Verify(object notNull, string msg, params object[] args)
        {
            // A string argument binds to the string overload below, which also treats "" as a
            // failure.
            Verify(notNull != null, msg, args);
        }

        /// <summary>
        /// Check if an object or string is null or empty; otherwise report error via Raise.
        /// If notEmpty is null or has zero length call Raise.
        /// </summary>
        /// <param name="notEmpty">The text</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void Verify(string notEmpty, string msg, params object[] args)
        {
            // Null and "" raise, while whitespace-only text passes.
            Verify(notEmpty != null && notEmpty.Length > 0, msg, args);
        }

        /// <summary>
        /// Check an HR; if failure detected call Raise.
        /// </summary>
        /// <param name="hr">HRESULT to check</param>
        /// <param name="msg">Format string</param>
        /// <param name="args">Format arguments</param>
        public static void VerifyHR(int hr, string msg, params object[] args)
        {
            // check the severity portion of the HRESULT
            if ((hr & 0xC0000000) != 0)
            {
                // hr is an int and 0xC0000000 a uint, so both widen to long, and the test is true
                // when bit 31 or bit 30 of hr is set. A negative HRESULT such as 0x80004005
                // raises, while 0 and 1 do not. The COMException carries hr as its ErrorCode and
                // becomes the inner exception of the raised one.
                Raise(new COMException("", hr), msg, args);
            }
        }
        #endregion
    }
}
