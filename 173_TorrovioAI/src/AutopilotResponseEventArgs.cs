/*
 * Carries a prompt together with both its processed response and the unprocessed raw response for
 * an autopilot response event.
 */
using System;

namespace Torrovio.AI
{
	public class AutopilotResponseEventArgs: EventArgs
	{
		public string Prompt { get; }

		public string Response { get; }

		public string RawResponse { get; }

		public AutopilotResponseEventArgs(string prompt, string response, string rawResponse)
		{
			Prompt = prompt;
			Response = response;
			RawResponse = rawResponse;
		}
	}
}
