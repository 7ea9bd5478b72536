/*
 * Thin wrappers over the RaltaRix diagnostic trace calls that first escape format braces in the
 * message; Critical reuses the error level and Event reuses the verbose level.
 */
using System;

namespace Torrovio.Xray
{
	internal static class Log
	{
		public static void Verbose(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceVerbose(msg);
		}

		public static void Info(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceInfo(msg);
		}

		public static void Warning(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceWarning(msg);
		}

		public static void Error(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceError(msg);
		}

		public static void Critical(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceError(msg);
		}

		public static void Event(string msg)
		{
			msg = SafeFormatString(msg);
			RaltaRix.Diagnostics.Diagnostic.TraceVerbose(msg);
		}

		// these strings, usually from the environment like ProcessName, could possibly contain format
		// characters in the folder path or DLL filename, or environment variable, etc.
		private static string SafeFormatString(string unsafeString)
		{
			// Doubles every brace so a later formatting pass prints it literally: "a{0}" becomes
			// "a{{0}}". Null and empty strings pass through unchanged.
			return string.IsNullOrEmpty(unsafeString)
			? unsafeString
			: (unsafeString.Replace("{", "{{").Replace("}", "}}"));
		}
	}
}
