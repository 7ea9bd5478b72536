/*
 * Collects playback sessions and steps as they are published at runtime and hands them out as a
 * replay. One instance is registered for three interfaces, so producers and event subscribers
 * share the same mSessions dictionary. The expected order per session is StartSession, then
 * AddStep calls, then StopSession, which computes the summary figures. LoadReplay packs all known
 * sessions, ordered by start time, into a PlaybackLogModel. It then raises NewReplayAvailable, and
 * ClearReplay empties the store.
 */
namespace Torrovio.Studio.Debugging.Services.Playback
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Torrovio.Core.ComponentServices;
    using Torrovio.RaltaRix;
    using Torrovio.Runtime.Core.Playback;
    using Torrovio.Runtime.Core.Services;
    using Torrovio.Studio.Debugging.Models.Playback;
    using Torrovio.Studio.Runtime.Services;

    public class PlaybackStepEventArgs : EventArgs
    {
        public PlaybackStepModel Step { get; }

        public PlaybackStepEventArgs(PlaybackStepModel step)
        {
            // A null step is rejected here, so handlers can rely on Step being set.
            Step = step ?? throw new ArgumentNullException(nameof(step));
        }
    }

    /// <summary>
    /// Startup service availablility implementation service that manages recieving and replaying playback steps.
    /// The service runtime service delegate will invoke these methods to publish playback information.
    /// </summary>
    [Service(typeof(IReplayService), ServiceType.Singleton)] 
    [Service(typeof(IReplayManager), ServiceType.Singleton)]
    [Service(typeof(IReplayEvents), ServiceType.Singleton)]
    public class ReplayService : IReplayService, IReplayManager, IReplayEvents
    {
        /// <summary>
        /// All sessions that have steps added to it...used for replay.
        /// </summary>
        private readonly ConcurrentDictionary<string, ExecutionSessionModel> mSessions = new ConcurrentDictionary<string, ExecutionSessionModel>();

        /// <summary>
        /// Service used to resolve automation names for session titles.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;

       /// <summary>
       /// A new replay available event will signal that the current replay is completed and can be played back.
       /// For instance, a new session was started and the user expected the current replay to be viewable at that point.
       /// </summary>
        public event EventHandler<ReplayEventArgs> NewReplayAvailable;

        public ReplayService(IComponentInfoService componentInfoService)
        {
            mComponentInfoService = componentInfoService;
        }

        public void StartSession(SessionStartInfo sessionStartInfo)
        {
            if (sessionStartInfo == null)
            {
                throw new ArgumentNullException(nameof(sessionStartInfo));
            }

            var sessionModel = new ExecutionSessionModel
            {
                StartTime = sessionStartInfo.StartTime,
                SessionId = sessionStartInfo.SessionId
            };

            // TryAdd leaves an existing entry in place, so a repeated start for the same id keeps
            // the first session and its start time.
            mSessions.TryAdd(sessionStartInfo.SessionId, sessionModel);
        }

        /// <summary>
        /// Invoked when a session has completed 
        /// </summary>
        public void StopSession(SessionStopInfo sessionStopInfo)
        {
            if (sessionStopInfo == null)
            {
                throw new ArgumentNullException(nameof(sessionStopInfo));
            }

            if (mSessions.TryGetValue(sessionStopInfo.SessionId, out var session))
            {
                // Locking on the session's Steps list serializes this summary with concurrent
                // AddStep calls for the same session.
                lock (session.Steps)
                {
                    // Duration is only set while the session is not yet Completed. A second stop
                    // recomputes the title and counts but keeps the first duration.
                    if (!session.Completed)
                    {
                        var last = session.Steps.LastOrDefault();
                        if (last != null)
                        {
                            session.Duration = last.ExecutionTime - session.StartTime;
                        }
                    }

                    // Unlike the log parser, this uses the first step of any type for the title,
                    // including status or exception steps.
                    var firstProcessingStep = session.Steps.FirstOrDefault();
                    if (firstProcessingStep != null)
                    {
                        var automation = mComponentInfoService.GetName(firstProcessingStep.AutomationId);
                        session.Title = automation + "." + firstProcessingStep.Description;
                    }
                    else
                    {
                        session.Title = "No Steps";
                    }

                    session.Completed = true;

                    session.DataLinkCount = session.Steps.Count(s => s.StepType == PlaybackStepType.Data);
                    session.EventLinkCount = session.Steps.Count(s => s.StepType == PlaybackStepType.Execution);
                    session.AutomationCount = session.Steps.Select(s => s.AutomationId).Distinct().Count();
                    session.ThreadCount = session.Steps.Select(s => s.ThreadId).Distinct().Count();

                    // Total steps per PartId. The zero check avoids Max throwing on an empty
                    // sequence.
                    session.LongestLoop = session.Steps.Count == 0 ? 0 : session.Steps.GroupBy(s => s.PartId).Max(g => g.Count());
                }
            }
        }

        /// <summary>
        /// Add a playback step to a session that is not completed.
        /// </summary>
        public void AddStep(PlaybackStep step)
        {
            if(step == null)
            {
                throw new ArgumentNullException(nameof(step));
            }

            // Steps with a blank session id, or with an id that was never started, are silently
            // dropped. The Completed flag is not checked here.
            if (string.IsNullOrWhiteSpace(step.SessionId))
            {
                return;
            }

            if (mSessions.TryGetValue(step.SessionId, out var session))
            {
                lock (session.Steps)
                {
                    // Exception steps are wrapped as PlaybackExceptionStepModel through an 'as'
                    // cast to PlaybackExceptionStep.
                    var stepModel = step.StepType == PlaybackStepType.Exception ? new PlaybackExceptionStepModel(step as PlaybackExceptionStep) : new PlaybackStepModel(step);
                    session.Steps.Add(stepModel);
                }
            }
        }

        /// <summary>
        /// Invoked by startup service when this startup service is activated.
        /// </summary>
        public void ClearReplay()
        {
            mSessions.Clear();
        }

        /// <summary>
        /// Raise new replay available passing the current replay for viewing.  Only called when the service when the replay window is not activated at the moment.
        /// </summary>
        public void LoadReplay(bool playbackLastSession)
        {
            // With no sessions, no event is raised.
            if (!mSessions.Any())
            {
                return;
            }

            // Sessions are ordered by StartTime because the dictionary has no order.
            var sessions = mSessions.Values.OrderBy(s => s.StartTime).ToArray();

            var log = new PlaybackLogModel();
            log.Sessions.AddRange(sessions);

            // playbackLastSession is passed through unchanged to the subscribers.
            NewReplayAvailable?.Invoke(this, new ReplayEventArgs(log, playbackLastSession));
        }

        protected internal IEnumerable<ExecutionSessionModel> GetSessions()
        {
            return mSessions.Values;
        }
    }
}
