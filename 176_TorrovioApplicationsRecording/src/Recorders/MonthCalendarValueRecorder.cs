/*
 * Records month calendar date changes on the calendar's DateChanged event, which it adds to the
 * base focus events. For each DateChanged it compares TargetData's snapshot with the value cached
 * by the recording controller and adds a set value step when they differ. It then caches the
 * current value in either case. When nothing is cached yet, it caches the value and always adds a
 * step. Focus events are only logged here, so the base class focus handling is not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;

namespace Torrovio.Applications.Recording.Recorders
{
    /// <summary>
    /// Value recorder for <see cref="IMonthCalendarTarget"/> instances, an example of a target that have some difficulties
    /// with the standard values monitoring approach implemented by the <see cref="GenericValueRecorder"/> class.
    /// </summary>
    public class MonthCalendarValueRecorder : GenericValueRecorder
    {
        private const string CLASSNAME = nameof(MonthCalendarValueRecorder);

        /// <summary>
        /// A collection of event names to monitor.
        /// </summary>
        public override IEnumerable<string> MonitoredEvents => base.MonitoredEvents.Append("DateChanged");

        /// <summary>
        /// Note that an event has occurred for a target that is currently being recorded.
        /// </summary>
        /// <param name="controlId">The recorded Id assigned to the target control.</param>
        /// <param name="targetData">The target that the event occurred on.</param>
        /// <param name="adapter">The adapter that the target is present on.</param>
        /// <param name="eventName">The name of the event (targets monitored events).</param>
        public override void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName)
        {
            const string method = $"{nameof(MonthCalendarValueRecorder)}.{nameof(NotifyEventFired)}";
            if (targetData == null)
            {
                throw new ArgumentNullException(nameof(targetData));
            }

            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                throw new ArgumentNullException(nameof(controlId));
            }

            // Only month calendar targets are accepted; any other target raises an
            // ApplicationException.
            if (!(targetData.Target is IMonthCalendarTarget monthCalendarTarget))
            {
                throw new ApplicationException($"Invalid target type: {targetData.TargetType}" );
            }

            if ("DateChanged".Equals(eventName))
            {
                Logger.LogDebug<MonthCalendarValueRecorder>(IntegrationLoggerConsts.RECORDING, 
                    $"{method} - Target {targetData.TargetType.Name} received {eventName} event.");
                if (RecordingController.TryGetData(targetData.UniqueId, out object storedDate))
                {
                    var currentDate = targetData.RecordingValue;
                    Logger.LogDebug<MonthCalendarValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - oldValue: {storedDate} newValue: {currentDate}");
                    // Here the step is added before the value is cached, the reverse of the base
                    // class order. Both read the same TargetData snapshot, so the step and the
                    // cache carry the same date.
                    if (!EqualityService.CheckEquality(currentDate, storedDate, false))
                    {
                        StepCreator.AddSetValueStep(controlId, targetData);
                    }
                    // Caching runs on every DateChanged that has a stored value, even an unchanged
                    // one, so the baseline stays current.
                    CacheCurrentValue(targetData, adapter);
                }
                else
                {
                    Logger.LogDebug<MonthCalendarValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - no stored date values.");
                    // No data, store current and add set step with it.
                    CacheCurrentValue(targetData, adapter);
                    // The first DateChanged seen for a calendar always records a step, since there
                    // is nothing to compare against.
                    StepCreator.AddSetValueStep(controlId, targetData);
                }
            }
            else
            {
                Logger.LogDebug<MonthCalendarValueRecorder>(IntegrationLoggerConsts.RECORDING, 
                    $"{CLASSNAME}.{nameof(NotifyEventFired)} - Target {targetData.TargetType.Name} received {eventName} event.");
            }
        }
    }
}
