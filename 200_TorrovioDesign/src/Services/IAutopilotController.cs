/*
 * Extends the Autopilot UI contract with lifecycle control. The controller is initialized with
 * another IAutopilotUIService and raises Opened. It pairs a cancellation request, announced by
 * CancellationRequested, with a later completion notice carried by CancellationCompleted.
 */
using System;

namespace Torrovio.Design.Services;

public interface IAutopilotController : IAutopilotUIService
{
    event EventHandler Opened;
    event EventHandler CancellationRequested;
    event EventHandler<AutopilotCancellationEventArgs> CancellationCompleted;

    /// <summary>
    /// Gets a value indicating whether the Autopilot is currently active in processing a user request.
    /// </summary>
    bool IsAutopilotActive { get; }

    void Initialize(IAutopilotUIService autopilotUIService);
    void SendCancellationRequest();
    /// <summary>
    /// isUserInitiated is the value that lets listeners of CancellationCompleted tell a user
    /// cancellation apart from other causes.
    /// </summary>
    void NotifyCancellationCompleted(bool isUserInitiated);
}
