/*
 * Contract for running the applications being recorded: start, pause, restart and stop them, look
 * one up by id, and report lifecycle changes through CurrentState and StateChanged.
 */
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using System;
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Lifecycle values reported by CurrentState.
    /// </summary>
    public enum ApplicationManagerState
    {
        Stopped,

        Starting,

        Started,

        Restarting,

        Stopping,

        Paused
    }

    public interface IApplicationManager
    {
        event EventHandler StateChanged;
        event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;
        ApplicationManagerState CurrentState { get; }

        /// <summary>
        /// Both start methods take a sequence of application ids; ChangePauseState covers both
        /// pausing and resuming with a single flag.
        /// </summary>
        void StartApplications(IEnumerable<ComponentIdentity> applicationIds);
        void StartNewApplications(IEnumerable<ComponentIdentity> applicationIds);
        void ChangePauseState(bool isPaused);
        void StopApplications();
        void RestartApplications();
        IRecordableApplication GetApplication(ComponentIdentity applicationId);
    }
}
