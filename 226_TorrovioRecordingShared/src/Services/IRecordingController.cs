/*
 * Contract for the service that owns recording state. It exposes the current RecordingState and
 * mode, the hover delays and the automation being recorded, and accepts recorded steps and notices
 * that a control was accessed. StateChanged carries no data, so listeners must read CurrentState
 * again.
 */
using RaltaRix.Design;
using Torrovio.Design.Models;
using Torrovio.Recording.Shared.Models;
using System;

namespace Torrovio.Recording.Shared.Services
{
    /// <summary>
    /// Defines a service that tracks recording state.
    /// </summary>
    public interface IRecordingController
    {
        event EventHandler StateChanged;

        RecordingState CurrentState { get; }

        RecordingMode RecordingMode { get; }

        int RecordingHoverDelay { get; }

        int RecordingActionHoverDelay { get; }

        bool StepInEditMode { get; }

        ComponentIdentity AutomationId { get; }

        void StartRecording(ComponentIdentity automationId);

        /// <summary>
        /// AddStep takes MemberData, whose constructor has already checked that the member and its
        /// usage match.
        /// </summary>
        void AddStep(ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue, string targetElementId);

        void NotifyControlAccessed(TargetInfo targetInfo, object value);

        bool TryGetData(object targetId, out object value);
    }

    public enum RecordingState
    {
        NoActiveSession,
        Starting,
        Recording,
        Paused,
        Stopping,
        Generating,
        Testing
    }
}
