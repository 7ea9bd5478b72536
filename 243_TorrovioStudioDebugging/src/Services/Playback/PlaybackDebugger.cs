/*
 * Replays a recorded execution session through the studio's debugger interfaces. Once attached,
 * this instance is registered with the debugger mux. Run, step and jump requests then move a
 * cursor through the session's recorded steps, pushing each step onto a call stack. Playback
 * pauses where a breakpoint, a target step, a target block or the step mode says. Match and
 * unmatch steps are never paused on; they are forwarded to the matching service as they are
 * passed, and fitting evaluation shows recorded step data instead of computing it. SetSession must
 * come before Start, and reaching the last step stops playback and drops the session.
 */
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Playback;
using Torrovio.Shared;
using Torrovio.Studio.Debugging.Models.Playback;
using Torrovio.Studio.Debugging.Services.Evaluation;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Studio.Debugging.Services.Playback
{
	/// <summary>
	/// Registered as a singleton in the shell container under both the debugger and the
	/// playback-status interfaces.
	/// </summary>
	[Service(typeof(IPlaybackDebugger), ServiceType.Singleton, SupportedContainers.Shell)]
	[Service(typeof(IPlaybackStatusService), ServiceType.Singleton, SupportedContainers.Shell)]
	public class PlaybackDebugger : IPlaybackDebugger, IAutomationDebuggerService, IFittingEvaluator, IPlaybackStatusService
	{
		private readonly IAutomationDebuggerMux mDebuggerMux;
		private readonly IBreakpointService mBreakpointService;
		private readonly IEvaluationService mEvaluationService;
		private readonly IAutomationDesignerResolver mAutomationDesignerResolver;
		private readonly IPlaybackMatchingService mPlaybackMatchingService;
		private readonly ILogger mLogger;
		private readonly IComponentIndexService mComponentIndexService;
		/// <summary>
		/// Index of the last step consumed from the session's Steps; -1 means none, so the next Run
		/// starts at index 0. Start, Detach and RunToStep reset it.
		/// </summary>
		private int mStepIndex = -1;
		private ExecutionSessionModel mExecutionSession = null;
		/// <summary>
		/// Every step Run has passed, newest first because each one is inserted at index 0,
		/// including match steps and steps passed without pausing.
		/// </summary>
		private readonly List<PlaybackStepModel> mCallStack = new List<PlaybackStepModel>();
		/// <summary>
		/// Last status reported, kept so StatusChanged can carry both the old and the new value.
		/// </summary>
		private DebugStatus mCurrentDebugStatus = DebugStatus.Stopped;

		public PlaybackDebugger(
			IAutomationDebuggerMux debuggerMux, 
			IBreakpointService breakpointService, 
			IEvaluationService evaluationService,
			IAutomationDesignerResolver automationDesignerResolver,
			IComponentIndexService componentIndexService,
			IPlaybackMatchingService playbackMatchingService,
			ILogger logger)
		{
			mDebuggerMux = debuggerMux;
			mBreakpointService = breakpointService;
			mEvaluationService = evaluationService;
			mAutomationDesignerResolver = automationDesignerResolver;
			mComponentIndexService = componentIndexService;
			mPlaybackMatchingService = playbackMatchingService;
			mLogger = logger;
		}

		#region IAutomationDebugger members

		public event EventHandler<DebugLinkEventArgs> LinkStopped;
		public event EventHandler<DebugLinkEventArgs> LinkContinued;
		public event EventHandler<DebugStatusEventArgs> StatusChanged;
		public event EventHandler Paused;
		public event EventHandler Resumed;
		public event EventHandler Attached;
		public event EventHandler Detached;

		public string CurrentSessionId { get => mExecutionSession?.SessionId; }
		public PlaybackStepModel PausedStep { get; private set; } = null;
		public bool StepBackSupported => true;
		public bool IsAttached { get; private set; } = false;
		/// <summary>
		/// Paused needs both an attachment and a held step; a step left over after detaching does
		/// not count.
		/// </summary>
		public bool IsPaused { get => IsAttached && PausedStep != null; }
		public int PausedThreadId { get => PausedStep == null ? -1 : PausedStep.ThreadId; }
		public int PausedArgsHashCode { get => PausedStep == null ? -1 : PausedStep.ExecutionArgsHashCode; }
		public LinkInfo PausedLink { get => PausedStep == null ? null : CreateLinkInfo(PausedStep); }
		/// <summary>
		/// Worked out from IsAttached and IsPaused on each read, not from mCurrentDebugStatus.
		/// </summary>
		public DebugStatus Status
		{
			get
			{
				if (!IsAttached) {
					return DebugStatus.Stopped;
				}
				if (!IsPaused) {
					return DebugStatus.Running;
				}
				return DebugStatus.Paused;
			}
		}

		/// <summary>
		/// The thread id is not consulted; the whole stack is returned, newest step first.
		/// </summary>
		public LinkInfo[] GetCallStack(int threadId)
		{
			return mCallStack.Select(step => CreateLinkInfo(step)).ToArray();
		}

		/// <summary>
		/// StepMode.None has no case in Run's switch, so resuming stops only at a breakpoint or at
		/// the end of the session.
		/// </summary>
		public void Resume()
		{
			Run(StepMode.None, false);
		}

		public void Step()
		{
			Run(StepMode.Step, false);
		}

		public void StepInto()
		{
			Run(StepMode.StepInto, false);
		}

		public void StepOut()
		{
			Run(StepMode.StepOut, false);
		}

		/// <summary>
		/// Playback cannot run backwards, so this replays from the start up to the nearest earlier
		/// replayable step. For example, if the paused step is at index 5, steps 3 and 4 are not
		/// replayable and step 2 is, it jumps to step 2. Nothing happens when the paused step is
		/// the first step or is not in the session.
		/// </summary>
		public void StepBack()
		{
			ValidateSession();
			int index = mExecutionSession.Steps.IndexOf(PausedStep);
			if(index <= 0) {
				return;
			}

			var step = mExecutionSession.Steps.Take(index).LastOrDefault(step => step.IsReplayable);
			if (step == null) {
				return;
			}
			JumpToStep(step);
		}

		public void Pause()
		{
			// Not supported. All execution needs to have been recorded ahead of time.
		}

		public void Attach()
		{
			if (IsAttached) {
				return;
			}

			// The mux is pointed at this instance before IsAttached is set and before any event is
			// raised.
			mDebuggerMux.SetAlternateDebugger(this);
			IsAttached = true;
			OnStatusChanged();
			Attached?.Invoke(this, EventArgs.Empty);
		}

		public void Detach()
		{
			if (!IsAttached) {
				return;
			}

			// Resetting the cursor makes a later Start replay from the first step. StatusChanged
			// is raised after IsAttached is cleared, so it reports Stopped. ClearMatchStatus reads
			// the session, so the session must still be set when this runs.
			mStepIndex = -1;
			PausedStep = null;
			mCallStack.Clear();
			IsAttached = false;
			Detached?.Invoke(this, EventArgs.Empty);
			OnStatusChanged();
			mDebuggerMux.ClearAlternateDebugger();
			ClearMatchStatus();
		}

		/// <summary>
		/// Throws if no session has been set. StepInto then pauses on the first recorded step that
		/// is not a match or unmatch step.
		/// </summary>
		public void Start(bool attach)
		{
			if (mExecutionSession == null) {
				throw new ApplicationException("No session active.");
			}

			mStepIndex = -1;
			Attach();
			PlaybackStarted?.Invoke(this, EventArgs.Empty);
			StepInto();
		}

		public void Stop()
		{
			// Detach must run before the session is cleared because its ClearMatchStatus reads
			// mExecutionSession.Steps. PlaybackStopped is raised only when the debugger was
			// attached. Exceptions are logged, not rethrown.
			try {
        if (IsAttached) {
          Detach();
          PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }
        mExecutionSession = null;
      }
      catch(Exception e) {
				mLogger.LogError<PlaybackDebugger>(StudioLoggerConsts.PLAYBACK, e.Message);
			}
		}

		public void TestAutomation(string id, bool attach)
		{
			// Forwards to the full overload, which always throws.
			TestAutomation(id, attach, null, true);
		}

		public void TestAutomation(string id, bool attach, object[] paramValues, bool startApplications)
		{
			throw new NotImplementedException("Testing automations is not supported by the playback debugger.");
		}

		public void Stop(TestResult result)
		{
			throw new NotImplementedException("Stopping is not supported by the playback debugger.");
		}

		#endregion

		#region IAutomationDebuggerService members

		/// <summary>
		/// Fitting evaluations are served by this instance, from recorded step data.
		/// </summary>
		public IFittingEvaluator GetFittingEvaluator()
		{
			return this;
		}

		#endregion

		#region IPlaybackDebugger & IPlaybackStatusService members

		/// <summary>
		/// Accepted only while detached; a null session throws.
		/// </summary>
		public void SetSession(ExecutionSessionModel executionSession)
		{
			if (IsAttached) {
				throw new ApplicationException("Cannot set session while debugger is attached.");
			}
			mExecutionSession = executionSession ?? throw new ArgumentNullException(nameof(executionSession));
		}

		/// <summary>
		/// The step must be in the session. All match highlights are cleared first because
		/// RunToStep replays from index 0 and re-applies each match step as it passes it.
		/// </summary>
		public void JumpToStep(PlaybackStepModel step)
		{
			if (step == null) {
				throw new ArgumentNullException(nameof(step));
			}

			ValidateSession();
			if (!mExecutionSession.Steps.Contains(step)) {
				throw new ApplicationException("Step not in session");
			}

			ClearMatchStatus();
			RunToStep(step);
		}

		public void RunToLink(string automationId, int linkPartId)
		{
			if (string.IsNullOrEmpty(automationId)) {
				throw new ArgumentNullException(nameof(automationId));
			}

			ValidateSession();
			// FirstOrDefault picks the earliest occurrence of the link when it occurs more than
			// once in the session.
			var step = mExecutionSession.Steps.FirstOrDefault(s => $"{s.AutomationId}" == automationId && s.PartId == linkPartId);
			if(step == null) {
				throw new ApplicationException("Link is not in current session");
			}

			RunToStep(step);
		}

		/// <summary>
		/// Cancels pending evaluations, rewinds the cursor and call stack, then replays with
		/// breakpoints ignored until the target step is reached.
		/// </summary>
		private void RunToStep(PlaybackStepModel step)
		{
			mEvaluationService.CancelActiveEvaluations(false);
			mStepIndex = -1;
			mCallStack.Clear();
			Run(StepMode.None, true, step);
		}

		/// <summary>
		/// Unlike RunToStep, this does not rewind. It pauses at the first later step whose link
		/// leads into the block with the host's id.
		/// </summary>
		public void RunToBlock(string automationId, string hostId)
		{
			if (string.IsNullOrEmpty(automationId)) {
				throw new ArgumentNullException(nameof(automationId));
			}
			if (string.IsNullOrEmpty(hostId)) {
				throw new ArgumentNullException(nameof(hostId));
			}

			Run(StepMode.None, true, null, new ComponentIdentity(hostId));
		}

		#endregion

		#region IFittingEvaluator methods

		public event FittingEvaluationEventHandler FittingEvaluationStarted;

		public event FittingEvaluationEventHandler FittingEvaluationEnded;

		/// <summary>
		/// Takes the call-stack entries for the task's automation and keeps the first, which is the
		/// newest, for each automation and part key. Execution steps are skipped. Fittings with an
		/// output link on a step's part show its recorded data. From the second entry on, fittings
		/// with an input link on that part show it too. For example, with data steps for parts 7
		/// then 4, part 7 shows only fittings writing to it, and part 4 also shows fittings reading
		/// from it.
		/// </summary>
		public void EvaluateFittings(IEvaluationTaskInfo taskInfo)
		{
			var unprocessedSteps = mCallStack.Where(s => s.AutomationId == taskInfo.AutomationId)
				.GroupBy(s =>  $"{s.AutomationId}" + s.PartId).Select(g => g.First());
			for(int i=0; i < unprocessedSteps.Count(); i++) {
				PlaybackStepModel step = unprocessedSteps.ElementAt(i);
				if(step.StepType == PlaybackStepType.Execution) {
					continue;
				}
				var evaluatedFittings = new List<IEvaluationFitting>(taskInfo.Fittings.Where(
					f => f.OutputLinks.Select(l => l.LinkPartId).Contains(step.PartId)));

				if (i > 0) {
					evaluatedFittings.AddRange(taskInfo.Fittings.Where(
						f => f.InputLinks.Select(l => l.LinkPartId).Contains(step.PartId)));
				}

				var distinctEvaluatedFittings = evaluatedFittings.Distinct();

				foreach (var fitting in distinctEvaluatedFittings) {
					FittingEvaluationStarted?.Invoke(fitting);

					// Value, description and details all carry the same recorded data, marked as
					// already evaluated.
					EvaluationResult result = new EvaluationResult {
            DataType = fitting.EvaluationDataType,
						Value = step.Data,
						ValueDescription = step.Data,
						State = EvaluationState.Evaluated,
						Fitting = fitting,
						Details=step.Data
					};

					fitting.DisplayEvaluation(result);
					FittingEvaluationEnded?.Invoke(fitting);
				}
			}
		}

		/// <summary>
		/// Recorded values can be neither read back nor changed, so each of these accessors throws.
		/// </summary>
		public object GetFittingDataValue(IEvaluationFitting fitting)
		{
			throw new NotSupportedException();
		}

		public object GetInputParamDataValue(IEntryPoint entryPoint, string parameterName)
		{
			throw new NotSupportedException();
		}

		public void SetFittingDataValue(IEvaluationFitting fitting, object value)
		{
			throw new NotSupportedException();
		}

		public void SetInputParamDataValue(IEntryPoint entryPoint, string parameterName, object value)
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// Raised by Start, and by Stop only when it detaches.
		/// </summary>
		public event EventHandler PlaybackStarted;
		public event EventHandler PlaybackStopped;

		/// <summary>
		/// Preconditions for every navigation: a session, an attachment and at least one step.
		/// </summary>
		private void ValidateSession()
		{
			if (mExecutionSession == null) {
				throw new ApplicationException("No session active.");
			}

			if (!IsAttached) {
				throw new ApplicationException("Must attach debugger before jumping to a step.");
			}

			if (mExecutionSession.Steps.Count == 0) {
				throw new ApplicationException("Session has no steps.");
			}
		}

		/// <summary>
		/// Fires on every call, even if the status is unchanged.
		/// </summary>
		private void OnStatusChanged()
		{
			var oldStatus = mCurrentDebugStatus;
			mCurrentDebugStatus = Status;
			StatusChanged?.Invoke(this, new DebugStatusEventArgs(oldStatus, Status));
		}

		/// <summary>
		/// PausedStep is set before the events so handlers already see IsPaused and a Paused
		/// status. LinkStopped always reports StepMode.Step, whatever mode led here.
		/// </summary>
		private void OnPaused(PlaybackStepModel pausedStep)
		{
			PausedStep = pausedStep;
			LinkStopped?.Invoke(this,
				new DebugLinkEventArgs(pausedStep.AutomationId, pausedStep.PartId, pausedStep.ThreadId, StepMode.Step, mBreakpointService.GetBreakpoint(pausedStep.AutomationId, pausedStep.PartId)));
			Paused?.Invoke(this, EventArgs.Empty);
			OnStatusChanged();
			UpdateCurrentMatchStatus();
		}

		/// <summary>
		/// The second argument is true only for execution steps.
		/// </summary>
		private LinkInfo CreateLinkInfo(PlaybackStep step)
		{
			return new LinkInfo(step.AutomationId, step.StepType == PlaybackStepType.Execution, step.PartId, step.ExecutionArgsHashCode);
		}

		/// <summary>
		/// The paused step is captured up front because StepOut compares each later step against
		/// it. LinkContinued and Resumed fire only when the step being left is replayable.
		/// </summary>
		private void Run(StepMode stepMode, bool skipBreakpoints, PlaybackStepModel runToStep = null, ComponentIdentity runToConnectableId = null)
		{
			ValidateSession();
			PlaybackStepModel stepPaused = null;
			if (stepMode == StepMode.StepOut) {
				stepPaused = PausedStep ??
					throw new ApplicationException("Stepping out but no step was paused when Step Out executed.");
			}

			if (PausedStep != null && PausedStep.IsReplayable) {
				LinkContinued?.Invoke(this,
					new DebugLinkEventArgs(PausedStep.AutomationId, PausedStep.PartId, PausedStep.ThreadId, stepMode, mBreakpointService.GetBreakpoint(PausedStep.AutomationId, PausedStep.PartId)));
				Resumed?.Invoke(this, EventArgs.Empty);
			}

			// Each step is pushed onto the call stack before any check, so skipped steps still
			// appear there. The checks run in priority order: breakpoints, then the target step,
			// then the target block, then the step mode.
			while (mStepIndex < mExecutionSession.Steps.Count - 1) {
				mStepIndex++;
				var nextStep = mExecutionSession.Steps.ElementAt(mStepIndex);
				mCallStack.Insert(0, nextStep);

				if (nextStep.StepType == PlaybackStepType.Match || nextStep.StepType == PlaybackStepType.Unmatch) {
					SetMatchStatus(nextStep);
					continue;
				}

				if (!skipBreakpoints) {
					var breakpoint = mBreakpointService.GetBreakpoint(nextStep.AutomationId, nextStep.PartId);
					if (breakpoint != null) {
						OnPaused(nextStep);
						return;
					}
				}

				// A target step overrides the step mode: every other step is passed without
				// pausing.
				if (runToStep != null) {
					if (nextStep == runToStep) {
						OnPaused(nextStep);
						return;
					}
					continue;
				}

				if (ComponentIdentity.IsNullOrEmpty(runToConnectableId) == false) {
					var connectableId = GetConnectableId(nextStep);
					if (connectableId == runToConnectableId) {
						OnPaused(nextStep);
						return;
					}
					continue;
				}

				// StepOut pauses on moving from a data step to an execution step, or on entering
				// another automation. StepInto pauses on the next step. Step pauses only on
				// execution steps. None keeps running.
				switch (stepMode) {
					case StepMode.StepOut:
						if ((stepPaused.StepType == PlaybackStepType.Data && nextStep.StepType == PlaybackStepType.Execution)
							|| stepPaused.AutomationId != nextStep.AutomationId) {
							OnPaused(nextStep);
							return;
						}
						break;
					case StepMode.StepInto:
						OnPaused(nextStep);
						return;
					case StepMode.Step:
						if (nextStep.StepType == PlaybackStepType.Execution) {
							OnPaused(nextStep);
							return;
						}
						break;

				}
			}

			// Reaching the last step stops playback and drops the session, so SetSession is needed
			// again before another Start.
			Stop();
		}

		/// <summary>
		/// Looks up the step's link in its automation designer and returns the id of the block the
		/// link leads into. Returns null when the designer or the link is not found.
		/// </summary>
		private ComponentIdentity GetConnectableId(PlaybackStepModel step)
		{
			var automationDesigner = mAutomationDesignerResolver.GetAutomationDesigner(step.AutomationId);
			if (automationDesigner == null) {
				return null;
			}

			var link = automationDesigner.GetLink(step.PartId);
			if (link == null) {
				return null;
			}

			return link.ToBlock.ConnectableUniqueId;
		}

		/// <summary>
		/// Unmatches the component of every Match step in the whole session, whether or not the
		/// cursor has passed it.
		/// </summary>
		private void ClearMatchStatus()
		{
			var foundStepModels = mExecutionSession.Steps.Where(x => x.StepType == PlaybackStepType.Match);
			foreach (var foundStepModel in foundStepModels) {
				mPlaybackMatchingService.UnMatched(mComponentIndexService.GetInstance(foundStepModel.ComponentId));
			}
		}

		/// <summary>
		/// After a pause, applies the match and unmatch steps between the cursor and the next
		/// replayable step, so the highlights show the state just before that step. If none is
		/// left, all remaining steps are applied. For example, paused at index 3 with Match steps
		/// at 4 and 5 and a replayable step at 6, it applies 4 and 5. Step 6 is a no-op. Run
		/// applies these steps again when it reaches them, since the cursor is not moved here.
		/// </summary>
		private void UpdateCurrentMatchStatus()
		{
			var nextReplayableStep = mExecutionSession.Steps
				.GetRange(mStepIndex + 1, mExecutionSession.Steps.Count - mStepIndex - 1)
				.Find(x => x.IsReplayable);
			var currentIndex = mStepIndex;
			if (nextReplayableStep == null && currentIndex < mExecutionSession.Steps.Count - 1) {
				while (currentIndex < mExecutionSession.Steps.Count - 1) {
					// we have reached the end of the step list
					currentIndex++;
					SetMatchStatus(mExecutionSession.Steps[currentIndex]);
				}
			} else {
				// we have reached either a data link or data portal step
				while (currentIndex < mExecutionSession.Steps.IndexOf(nextReplayableStep)) {
					currentIndex++;
					SetMatchStatus(mExecutionSession.Steps[currentIndex]);
				}
			}
		}

		/// <summary>
		/// Only Match and Unmatch steps have any effect. The component is looked up by the step's
		/// ComponentId.
		/// </summary>
		private void SetMatchStatus(PlaybackStepModel step)
		{
			switch (step.StepType) {
				case PlaybackStepType.Match:
					mPlaybackMatchingService.Matched(mComponentIndexService.GetInstance(step.ComponentId));
					break;
				case PlaybackStepType.Unmatch:
					mPlaybackMatchingService.UnMatched(mComponentIndexService.GetInstance(step.ComponentId));
					break;
			}
		}
	}
}
