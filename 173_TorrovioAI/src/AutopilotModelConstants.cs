/*
 * Pairs each autopilot model identifier with a display label, and exposes the identifiers as one
 * sequence to enumerate.
 */
using System.Collections.Generic;

namespace Torrovio.AI
{
	public static class AutopilotModelConstants
	{
		// The value is the actual model name used by autopilot
		public const string MODEL_4O = "gpt-4o";
		public const string MODEL_4O_NAME = "4o";

		public const string MODEL_4O_MINI = "gpt-4o-mini";
		public const string MODEL_4O_MINI_NAME = "4o Mini";

		public const string MODEL_CLAUDE = "claude";
		public const string MODEL_CLAUDE_NAME = "Claude";

		public const string MODEL_GEMINI = "gemini";
		public const string MODEL_GEMINI_NAME = "Gemini";

		/// <summary>
		/// A new array is built on every read, so no caller can alter a shared list; the
		/// display-name constants are left out.
		/// </summary>
		public static IEnumerable<string> Models => new string[] { MODEL_4O, MODEL_4O_MINI, MODEL_CLAUDE, MODEL_GEMINI };
	}
}
