using System;

namespace RaltaRix.Security
{
	/// <summary>
	/// Based on the IExtendedPegTraceBag, but used in cases where RaltaRix logging is not available.
	/// Should be supported by the ISecureDataStoreService componnet.
	/// </summary>
	public interface ISecureDataStoreLogger
	{
		#region Trace Methods
		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity error.
		/// </summary>
		/// <param name="message">The message.</param>
		void TraceError(string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity warning.
		/// </summary>
		/// <param name="message">The message.</param>
		void TraceWarning(string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity info.
		/// </summary>
		/// <param name="message">The message.</param>
		void TraceInfo(string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity verbose.
		/// </summary>
		/// <param name="message">The message.</param>
		void TraceVerbose(string message);

		/// <summary>
		/// Writes an exception message to the trace output as a debug severity verbose.
		/// </summary>
		/// <param name="ex">The exception.</param>
		void TraceException(Exception ex);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity error.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		void TraceError(string category, string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity warning
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		void TraceWarning(string category, string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity info.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		void TraceInfo(string category, string message);

		/// <summary>
		/// Writes a trace output message to the trace output as a debug severity verbose.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		void TraceVerbose(string category, string message);

		/// <summary>
		/// Writes an exception message to the trace output as a debug severity verbose.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="ex">The exception.</param>
		void TraceException(string category, Exception ex);
		#endregion
	}
}
