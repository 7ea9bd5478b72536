/*
 * Thin tracing wrappers that route messages to the Diagnostic trace levels after doubling every
 * brace. Critical shares TraceError and Event shares TraceVerbose.
 */
using System;

using RaltaRix.Diagnostics;

namespace Torrovio.Xray
{
  static class Log
  {
    public static void Verbose(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceVerbose(msg);
    }

    public static void Info(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceInfo(msg);
    }

    public static void Warning(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceWarning(msg);
    }

    public static void Error(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceError(msg);
    }

    public static void Critical(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceError(msg);
    }

    public static void Event(string msg)
    {
      msg = SafeFormatString(msg);
      Diagnostic.TraceVerbose(msg);
    }

    /// <summary>
    /// Doubles each brace, so "a{b}" becomes "a{{b}}"; null and empty strings are returned
    /// unchanged.
    /// </summary>
    private static string SafeFormatString(string unsafeString)
    {
      return string.IsNullOrEmpty(unsafeString) ? unsafeString : unsafeString.Replace("{", "{{").Replace("}", "}}");
    }
  }
}
