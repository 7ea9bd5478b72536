/*
 * Declares interrogation control across adapters. It starts or confirms interrogation per adapter
 * id, stops one or all, creates or finds controls and flashes them. Starts and stops are reported
 * through Notify methods and events.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IGlobalInterrogationController
{
    /// <summary>
    /// Returns an InterrogationStartType and hands back the adapter design component through an out
    /// parameter.
    /// </summary>
    InterrogationStartType EnsureInterrogating(ComponentIdentity adapterId, bool showInterrogationForm, out IDesignComponent adapter);
    void StopInterrogation(ComponentIdentity adapterId);
    bool IsAnyRunning { get; }
    /// <summary>
    /// Unlike StopInterrogation, stopping all returns a bool.
    /// </summary>
    bool StopAllInterrogation();
    bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated);
    void FlashHighlightControl(ComponentIdentity compId);
    void NotifyInterrogationStarted(ComponentIdentity designComponentId);
    void NotifyInterrogationStopped(ComponentIdentity designComponentId);

    event EventHandler<InterrogationEventArgs> InterrogationStarted;
    event EventHandler<InterrogationEventArgs> InterrogationStopped;
}
