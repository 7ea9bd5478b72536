/*
 * Contract for one recording session. It collects steps as controls are used, exposes them
 * read-only through Steps, and changes RecordingState through Start, Pause, Resume, Finish or
 * Abandon. It also replays steps, generates automations from them, and raises events for state
 * changes, ready targets, detected logins, test completion and session end. Because the exposed
 * collection is read-only, steps are added, inserted, removed and cleared only through the
 * session's methods.
 */
using Torrovio.Design.Models;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RaltaRix.Automation.Design;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Handler signature for TestCompleted, carrying TestCompletedEventArgs.
    /// </summary>
    public delegate void TestCompletedEventHandler(object sender, TestCompletedEventArgs e);
    public interface IRecordingSession
    {
        event EventHandler Ended;
        event EventHandler StateChanged;
        event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;
        event EventHandler<LoginStepsDetectedEventArgs> LoginStepsDetected;
        event TestCompletedEventHandler TestCompleted;

        RecordingState CurrentState { get; }
        ReadOnlyObservableCollection<Step> Steps { get; }
        int RecordingHoverDelay { get; set; }
        int RecordingActionHoverDelay { get; set; }
        bool FlashHighlightDuringTest { get; set; }
        ComponentIdentity AutomationId { get; }
        RecordingMode RecordingMode { get; set; }
        Step StepInEditMode { get; set; }
        IEnumerable<Step> LoginDetectedSteps { get; set; }

        /// <summary>
        /// Takes both input and output values for one control access; targetElementId is optional
        /// and defaults to null.
        /// </summary>
        void AddStep(ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue, object outputValue, string targetElementId = null);

        void AddManualStep(MemberData memberData, object inputValue, object outputValue);

        void NotifyControlAccessed(TargetInfo targetInfo, object value);

        bool TryGetData(object targetId, out object value);

        /// <summary>
        /// Start takes the automation id and the container used for the session.
        /// </summary>
        void Start(ComponentIdentity automationId, IDIContainer recordingContainer);

        void Pause();

        void Resume();

        void Finish();

        void Abandon();

        void RestartApplications();

        void RemoveStep(int id);

        /// <summary>
        /// Removes a step by instance; the ignoreLogin flag defaults to false, and the overload
        /// above removes by Id.
        /// </summary>
        void RemoveStep(Step step, bool ignoreLogin = false);

        void InsertStep(int index, Step step);
        IEnumerable<Step> GetSteps();

        void ClearSteps();

        void Play();

        void Play(IEnumerable<Step> steps);

        void Generate(ICollection<Step> steps, ComponentIdentity automationId, AutomationGeneration automationGeneration);

        void BringAdapterToFront(Step step);

        void CloseTesting();
        IEnumerable<IConnectionBlock> MoveSelectedStepsToAutomation(ComponentIdentity automationId);

        IEnumerable<ComponentIdentity> GetSelectedStepsControlIds();

        void RemoveSelectedSteps();
    }
}
