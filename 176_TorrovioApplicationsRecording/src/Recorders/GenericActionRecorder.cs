/*
 * Turns one configured control event into action steps. Initialize stores the event name and
 * helpers, MonitoredEvents tells the caller which events to subscribe to, and NotifyEventFired
 * forwards a matching event to the step creator. Initialize must run before the other members,
 * because MonitoredEvents and NotifyEventFired both read the stored event name and
 * NotifyEventFired also uses the logger. Dispose clears and drops the cached event list, so a
 * later read of MonitoredEvents builds a new one.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Recorders
{
	/// <summary>
	/// A recorder whose purpose is to allow recording actions.
	/// </summary>
	public class GenericActionRecorder : IActionRecorder
	{
		#region Overrides of TargetRecorderBase

		/// <summary>
		/// Note that an event has occurred for a target that is currently being recorded.
		/// </summary>
		/// <param name="controlId">The recorded Id assigned to the target control.</param>
		/// <param name="targetData">The target that the event occurred on.</param>
		/// <param name="adapter">The adapter that the target is present on.</param>
		/// <param name="eventName">The name of the event (targets monitored events).</param>
		public void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName)
		{
            const string method = $"{CLASSNAME}.{nameof(NotifyEventFired)}";
            // We only record if the event is the control and the actionEvent are the same.
            mLogger.LogDebug<GenericActionRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event.");
			// Events other than the configured action event are only logged and produce no step.
			// This includes GotFocus, even though it is monitored as well.
			if (mActionEvent.Equals(eventName))
			{
                mLogger.LogDebug<GenericActionRecorder>(IntegrationLoggerConsts.RECORDING, $"{CLASSNAME}.{nameof(NotifyEventFired)} - Target {targetData.TargetType.Name}. Sending action step to step creator. ");
                // No input value is passed; the step creator gets only the control id and the
                // target data.
                mStepCreator.AddActionStep(controlId, targetData, null);
			}
		}

		/// <summary>
		/// Perform any clean up tasks.
		/// </summary>
		public void Dispose()
		{
			mMonitoredEvents?.Clear();
			mMonitoredEvents = null;
		}

		#endregion

		#region Implementation of IActionRecorder

		#region Overrides of NotifyTarget

		/// <summary>
		/// An event name that must be monitored by this action recorder.
		/// </summary>
		public IEnumerable<string> MonitoredEvents
        {
            get
            {
                // The list is built on first read and then reused. It holds the action event
                // followed by GotFocus, so a configured event of GotFocus appears twice.
                mMonitoredEvents ??= new List<string>
                {
	                mActionEvent,
	                "GotFocus"
                };
                return mMonitoredEvents;
            }
        }

		#endregion

		#region Overrides of NotifyTarget

		/// <summary>
		/// Initialize the target.
		/// </summary>
		/// <param name="actionEvent">The event to monitor which will cause an action step to be recorded.</param>
		/// <param name="stepCreator">A helper class to add steps to a test.</param>
		/// <param name="valueFinder">A helper class to find value members on a target.</param>
		/// <param name="logger">A logger to record information messages to.</param>
		/// <param name="targetType">The type of target. Only targets of the specified type will be recorded.</param>
		/// <exception cref="ArgumentNullException">
		/// If any of the parameters are null.
		/// </exception>
		public void Initialize(string actionEvent, IStepCreator stepCreator, ITargetValueFinder valueFinder, ILogger logger, Type targetType)
		{
			// Each argument is checked for null and stored in order; a null one throws, and the
			// fields assigned before it keep their new values.
			mActionEvent = actionEvent ?? throw new ArgumentNullException(nameof(actionEvent));
			mStepCreator = stepCreator ?? throw new ArgumentNullException(nameof(stepCreator));
			ValueFinder = valueFinder ?? throw new ArgumentNullException(nameof(valueFinder));
			mTargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
            mLogger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		#endregion

		#endregion

		#region Class Members

		private const string CLASSNAME = nameof(GenericActionRecorder);
		private IStepCreator mStepCreator;
		protected ITargetValueFinder ValueFinder;

		private ILogger mLogger;
        private Type mTargetType;
        private List<string> mMonitoredEvents;
		private string mActionEvent;
		#endregion
	}
}
