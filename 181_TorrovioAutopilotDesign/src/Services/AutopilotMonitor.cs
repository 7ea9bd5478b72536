/*
 * Relays Autopilot prompts and responses to subscribers as events, raised synchronously on the
 * caller's thread; both notify methods reject a null or empty prompt with ArgumentNullException
 * before raising anything.
 */
using Torrovio.AI;
using Torrovio.AI.Services;
using System;

namespace Torrovio.Autopilot.Design.Services;

[Torrovio.RaltaRix.Service(typeof(IAutopilotMonitor), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
public class AutopilotMonitor : IAutopilotMonitor
{
    public event EventHandler<AutopilotPromptEventArgs>? Prompted;

    public event EventHandler<AutopilotResponseEventArgs>? Responded;

    public void NotifyPrompt(string prompt)
    {
        if (string.IsNullOrEmpty(prompt))
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        Prompted?.Invoke(this, new AutopilotPromptEventArgs(prompt));
    }

    public void NotifyResponse(string prompt, string response, string rawResponse)
    {
        if (string.IsNullOrEmpty(prompt))
        {
            throw new ArgumentNullException(nameof(prompt));
        }

        // response and rawResponse are passed through without checks and may be null or empty.
        Responded?.Invoke(this, new AutopilotResponseEventArgs(prompt, response, rawResponse));
    }
}
