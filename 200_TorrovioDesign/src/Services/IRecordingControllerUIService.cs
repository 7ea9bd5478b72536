/*
 * Declares starting recording for an automation, an IsRecording flag and a StateChanged event.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IRecordingControllerUIService
{
    bool IsRecording { get; }
    void StartRecording(ComponentIdentity automationId);

    event EventHandler StateChanged;
}
