/*
 * Carries the prompt text for an autopilot prompt event.
 */
using System;

namespace Torrovio.AI
{
	public class AutopilotPromptEventArgs: EventArgs
	{
		public string Prompt { get; }

		public AutopilotPromptEventArgs(string prompt)
		{
			Prompt = prompt;
		}
	}
}
