using System.Collections.Generic;
using System.Diagnostics;
using Torrovio.Shared;

namespace RaltaRix.Diagnostics
{
	// The logger that Diagnostic messages go to once a host has handed one over.
	public static partial class Diagnostic
	{
		private static readonly IReadOnlyDictionary<string, TraceLevel> mNoLogLevels = new Dictionary<string, TraceLevel>();

		/// <summary>
		/// The logger every traced message is written to; while it is null, messages go to the trace log.
		/// </summary>
		public static ILogger Logger { get; set; }

		/// <summary>
		/// The trace level configured for each category in <see cref="Logger"/>; empty without a logger.
		/// </summary>
		public static IReadOnlyDictionary<string, TraceLevel> LogLevels
		{
			get
			{
				ILogger logger = Logger;
				if (logger == null || logger.LogLevels == null)
					return mNoLogLevels;

				Dictionary<string, TraceLevel> levels = new Dictionary<string, TraceLevel>();
				foreach (KeyValuePair<string, LogLevel> pair in logger.LogLevels)
					levels[pair.Key] = ToTraceLevel(pair.Value);
				return levels;
			}
		}

		/// <summary>
		/// Hands the host's logger to Diagnostic, then initializes it.
		/// </summary>
		public static void Initialize(ILogger logger)
		{
			Logger = logger;
			Initialize();
		}

		private static TraceLevel ToTraceLevel(LogLevel level)
		{
			switch (level)
			{
				case LogLevel.Off:
					return TraceLevel.Off;
				case LogLevel.Error:
					return TraceLevel.Error;
				case LogLevel.Warn:
					return TraceLevel.Warning;
				case LogLevel.Info:
					return TraceLevel.Info;
				default:
					return TraceLevel.Verbose;
			}
		}

		// Writes the message to the logger; false when there is none.
		private static bool PublishToLogger(TraceLevel msgType, string category, string message)
		{
			ILogger logger = Logger;
			if (logger == null)
				return false;

			switch (msgType)
			{
				case TraceLevel.Error:
					logger.LogError(category, message);
					break;
				case TraceLevel.Warning:
					logger.LogWarning(category, message);
					break;
				case TraceLevel.Info:
					logger.LogInformation(category, message);
					break;
				case TraceLevel.Verbose:
					logger.LogDebug(category, message);
					break;
			}
			return true;
		}
	}
}
