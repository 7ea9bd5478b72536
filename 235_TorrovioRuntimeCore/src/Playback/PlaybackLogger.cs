/*
 * Records playback activity in two places. Session boundaries and steps go to an optional replay
 * service, and most kinds are also serialized and written to the playback log channel behind a tag
 * prefix. Initialize resolves the replay and matching-status services from the DI provider. Both
 * are optional, and every method tolerates their absence. Match and unmatch events from the
 * matching-status service become steps tagged with the session id last passed to StartSession.
 * Dispose unhooks those events and drops both references, after which steps reach only the log.
 */
using Torrovio.RaltaRix;
using Torrovio.Core;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Runtime.Core.Services;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using OS = RaltaRix;

namespace Torrovio.Runtime.Core.Playback
{
    /// <summary>
    /// Registered as a singleton, so one instance, and one mSessionId, serves every session and
    /// thread that logs playback.
    /// </summary>
    [Service(typeof(OS.Automation.IPlaybackLogger), ServiceType.Singleton)]
    public class PlaybackLogger : OS.Automation.IPlaybackLogger, IStartupInitialization, IDisposable
    {
        #region Constants
        /// <summary>
        /// Stored in Data in place of the real value when a data step is marked sensitive, so the
        /// value reaches neither the replay service nor the log.
        /// </summary>
        private const string SENSITIVE_DATA_TEXT = "[Sensitive]";
        private const string START_SESSION_JSON = @"{{StartTime:""{0}"",AutomationId:""{1}"",SessionId:""{2}""}}";
        private const string STOP_SESSION_JSON = @"{{StopTime:""{0}"",AutomationId:""{1}"",SessionId:""{2}""}}";
        private const string EXECUTION_STEP_JSON = @"{{ExecutionTime:""{0}"",AutomationId:""{1}"",PartId:{2},Description:""{3}"",ThreadId:{4},SessionId:""{5}"",ExecutionArgsHashCode:{6}}}";
        private const string DATA_STEP_JSON = @"{{ExecutionTime:""{0}"",AutomationId:""{1}"",PartId:{2},StepType:""Data"",Description:""{3}"",ThreadId:{4},SessionId:""{5}"",ExecutionArgsHashCode:{6},Data:""{7}""}}";
        #endregion

        #region Fields
        private readonly ILogger mLogger;
        private readonly ISerializerService mSerializerService;
        private readonly IDIProvider mDIProvider;
        /// <summary>
        /// Optional sink for typed steps. It is null before Initialize, after Dispose, or when the
        /// DI lookup finds none. Every use goes through ?., so in those cases steps are only
        /// logged.
        /// </summary>
        private IReplayService mReplayService;
        private IMatchingStatusService mMatchingStatusService;
        /// <summary>
        /// Session id from the latest StartSession. Match and unmatch steps take it because their
        /// events carry no session. It stays null until the first start, and StopSession leaves it
        /// unchanged.
        /// </summary>
        private string mSessionId;
        #endregion

        #region Initialization & Disposal
        public PlaybackLogger(ILogger logger, ISerializerService serializerService, IDIProvider diProvider)
        {
            mLogger = logger;
            mSerializerService = serializerService;
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Initializes the logger
        /// </summary>
        public void Initialize()
        {
            // Each call resolves the services again and, when the matching service exists, adds
            // the handlers again. A second call without Dispose therefore records every match
            // twice.
            mReplayService = mDIProvider.TryGetInstance<IReplayService>();
            mMatchingStatusService = mDIProvider.TryGetInstance<IMatchingStatusService>();
            if (mMatchingStatusService != null)
            {
                mMatchingStatusService.ComponentMatched += MatchingStatusService_ComponentMatched;
                mMatchingStatusService.ComponentUnmatched += MatchingStatusService_ComponentUnmatched;
            }
        }

        /// <summary>
        /// Disposes all the objects.
        /// </summary>
        public void Dispose()
        {
            // Removing the handlers drops the matching service's reference to this logger. The
            // null check and reset make a second Dispose do nothing.
            if (mMatchingStatusService != null)
            {
                mMatchingStatusService.ComponentMatched -= MatchingStatusService_ComponentMatched;
                mMatchingStatusService.ComponentUnmatched -= MatchingStatusService_ComponentUnmatched;
                mMatchingStatusService = null;
            }
            mReplayService = null;
        }
        #endregion

        #region IPlaybackLogger Members
        /// <summary>
        /// Logs start session. Indicated chain of executions cleanup
        /// </summary>
        /// <param name="automationId">Uint id of the automation which launched the execution</param>
        /// <param name="sessionId">Guid of current execution context</param>
        public void StartSession(OS.Design.ComponentIdentity automationId, string sessionId)
        {
            // Both arguments are checked before any state changes, so a rejected call keeps the
            // previous mSessionId.
            if (OS.Design.ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");
            if (string.IsNullOrEmpty(sessionId))
                throw new ArgumentNullException("sessionId");

            SessionStartInfo sessionInfo = new SessionStartInfo
            {
                AutomationId = automationId,
                SessionId = sessionId,
                StartTime = DateTime.Now
            };
            // Set before the replay service is told, so match events from this point on are tagged
            // with this session.
            mSessionId = sessionInfo.SessionId;

            // This timestamp and those of every step come from DateTime.Now, which is local time.
            mReplayService?.StartSession(sessionInfo);

            // Serializing start session info to be compatible with old logging versions
            string serializedStep = mSerializerService.Serialize(sessionInfo, SerializationType.None);
            // The log line is START_SESSION_LOG_TAG, then LOG_SEPARATOR, then the serialized
            // SessionStartInfo, written at information level on the playback channel.
            mLogger.LogInformation<PlaybackLogger>(RuntimeLoggerConsts.PLAYBACK, PlaybackConsts.START_SESSION_LOG_TAG +
                                                                                PlaybackConsts.LOG_SEPARATOR +
                                                                                serializedStep);
        }

        /// <summary>
        /// Logs stop session. Indicated chain of executions cleanup
        /// </summary>
        /// <param name="automationId">Uint id of the automation which launched the execution</param>
        /// <param name="sessionId">Guid of current playback session</param>
        public void StopSession(OS.Design.ComponentIdentity automationId, string sessionId)
        {
            // Same checks as StartSession. mSessionId is not cleared, so match steps raised after
            // a stop still carry the stopped session's id.
            if (OS.Design.ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");
            if (string.IsNullOrEmpty(sessionId))
                throw new ArgumentNullException("sessionId");

            SessionStopInfo sessionInfo = new SessionStopInfo
            {
                AutomationId = automationId,
                SessionId = sessionId,
                StopTime = DateTime.Now
            };

            mReplayService?.StopSession(sessionInfo);

            // Serializing stop session info to be compatible with old logging versions
            string serializedStep = mSerializerService.Serialize(sessionInfo, SerializationType.None);
            mLogger.LogInformation<PlaybackLogger>(RuntimeLoggerConsts.PLAYBACK, PlaybackConsts.STOP_SESSION_LOG_TAG +
                                                                                 PlaybackConsts.LOG_SEPARATOR +
                                                                                 serializedStep);
        }

        /// <summary>
        /// Logs execution step information
        /// </summary>
        /// <param name="stepInfo">PlaybackStep which has information needed to log the steps</param>    
        public void AddExecutionStep(OS.Automation.PlaybackStepInfo stepInfo)
        {
            // Every field except the time and the thread id is copied from stepInfo. ThreadId is
            // the managed id of whichever thread calls this method.
            if (stepInfo == null)
                throw new ArgumentNullException("stepInfo");

            PlaybackStep executionStep = new PlaybackStep
            {
                AutomationId = stepInfo.AutomationId,
                PartId = stepInfo.PartId,
                StepType = PlaybackStepType.Execution,
                ExecutionTime = DateTime.Now,
                Description = stepInfo.Description,
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                SessionId = stepInfo.SessionId,
                ExecutionArgsHashCode = stepInfo.ExecutionArgsHashCode
            };

            mReplayService?.AddStep(executionStep);

            // Serializing playback step to be compatible with old logging versions
            string serializedStep = mSerializerService.Serialize(executionStep, SerializationType.None);
            // Execution and data steps share STEP_LOG_TAG; only the StepType property in the
            // serialized step tells them apart.
            mLogger.LogInformation<PlaybackLogger>(RuntimeLoggerConsts.PLAYBACK, PlaybackConsts.STEP_LOG_TAG +
                                                                                 PlaybackConsts.LOG_SEPARATOR +
                                                                                 serializedStep);
        }

        /// <summary>
        /// Logs data step information
        /// </summary>
        /// <param name="stepInfo">PlaybackStep which has information needed to log the steps</param>  
        /// <param name="data">Data to log</param>  
        /// <param name="isSensitive">Whether data is sensitive or not</param>  
        public void AddDataStep(OS.Automation.PlaybackStepInfo stepInfo, object data, bool isSensitive)
        {
            // Only stepInfo is required; data may be null.
            if (stepInfo == null)
                throw new ArgumentNullException("stepInfo");

            // Null data stays null. Otherwise ToString runs even when the data is sensitive,
            // though its result is then replaced by the placeholder. For example, data 42 stores
            // "42" when isSensitive is false and SENSITIVE_DATA_TEXT when it is true.
            string sdata = data != null ? data.ToString() : null;

            PlaybackStep dataStep = new PlaybackStep
            {
                AutomationId = stepInfo.AutomationId,
                PartId = stepInfo.PartId,
                StepType = PlaybackStepType.Data,
                ExecutionTime = DateTime.Now,
                Data = isSensitive ? SENSITIVE_DATA_TEXT : sdata,
                Description = stepInfo.Description,
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                SessionId = stepInfo.SessionId,
                ExecutionArgsHashCode = stepInfo.ExecutionArgsHashCode,
            };

            // The replay service and the log receive the same object, so both see the masked Data.
            mReplayService?.AddStep(dataStep);

            // Serializing playback step to be compatible with old logging versions
            string serializedStep = mSerializerService.Serialize(dataStep, SerializationType.None);
            mLogger.LogInformation<PlaybackLogger>(RuntimeLoggerConsts.PLAYBACK, PlaybackConsts.STEP_LOG_TAG +
                                                                                 PlaybackConsts.LOG_SEPARATOR +
                                                                                 serializedStep);
        }

        /// <summary>
        /// Logs exception step information
        /// </summary>
        /// <param name="stepInfo">PlaybackStepInfo which has information needed to log the steps</param>
        /// <param name="exception">Exception to log</param>
        public void AddExceptionStep(OS.Automation.PlaybackStepInfo stepInfo, Exception exception)
        {
            if (stepInfo == null)
                throw new ArgumentNullException("stepInfo");
            if (exception == null)
                throw new ArgumentNullException("exception");

            // Data holds only the inner exception's message with Environment.NewLine removed. An
            // exception without an inner exception leaves Data null. An inner message of "a" +
            // NewLine + "b" gives "ab". The full exception travels on the Exception property.
            PlaybackExceptionStep exceptionStep = new PlaybackExceptionStep
            {
                AutomationId = stepInfo.AutomationId,
                PartId = stepInfo.PartId,
                ExecutionTime = DateTime.Now,
                Data = exception.InnerException?.Message.Replace(Environment.NewLine, string.Empty),
                Description = stepInfo.Description,
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                SessionId = stepInfo.SessionId,
                ExecutionArgsHashCode = stepInfo.ExecutionArgsHashCode,
                Exception = exception 
            };

            // Exception steps reach only the replay service, and nothing is written to the
            // playback log. Without a replay service this call records nothing.
            mReplayService?.AddStep(exceptionStep);
        }
        #endregion

        #region Private Members
        private void MatchingStatusService_ComponentMatched(object sender, ComponentEventArgs e)
        {
            // Events without a component are dropped, since the step needs the component's unique
            // id.
            if (e.Component == null)
                return;

            AddMatchStatusStep(e.Component, PlaybackStepType.Match);
        }

        private void MatchingStatusService_ComponentUnmatched(object sender, ComponentEventArgs e)
        {
            if (e.Component == null)
                return;

            AddMatchStatusStep(e.Component, PlaybackStepType.Unmatch);
        }

        /// <summary>
        /// Called only by the two event handlers, so stepType is always Match or Unmatch, and
        /// description is always one of the two tag constants.
        /// </summary>
        private void AddMatchStatusStep(IComponent component, PlaybackStepType stepType)
        {
            string description = null;
            switch (stepType)
            {
                case PlaybackStepType.Match:
                    description = PlaybackConsts.MATCHED_STATUS_LOG_TAG;
                    break;

                case PlaybackStepType.Unmatch:
                    description = PlaybackConsts.DETACHED_STATUS_LOG_TAG;
                    break;
            }

            // Match steps carry the component's unique id instead of AutomationId, PartId and
            // ExecutionArgsHashCode. They link to a session only through mSessionId and are
            // flagged as not replayable.
            PlaybackStep step = new PlaybackStep
            {
                ComponentId = component.GetUniqueId(),
                SessionId = mSessionId,
                StepType = stepType,
                Description = description,
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                ExecutionTime = DateTime.Now,
                IsReplayable = false
            };

            mReplayService?.AddStep(step);

            // Serializing playback step to be compatible with old logging versions
            string serializedStep = mSerializerService.Serialize(step, SerializationType.None);
            // The log prefix here is the description tag itself, not STEP_LOG_TAG, so matched and
            // detached entries get their own prefixes.
            mLogger.LogInformation<PlaybackLogger>(RuntimeLoggerConsts.PLAYBACK, description +
                                                                                 PlaybackConsts.LOG_SEPARATOR +
                                                                                 serializedStep);
        }
        #endregion
    }
}
