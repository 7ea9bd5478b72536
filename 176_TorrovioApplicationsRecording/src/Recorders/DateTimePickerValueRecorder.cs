/*
 * Records date picker value changes by comparing the date text cached by the recording controller
 * with the snapshot in TargetData. On GotFocus it either caches the first value seen, or re-caches
 * and asks the step creator for a set value step when the cached value differs. LostFocus makes
 * the same comparison but never caches a first value. Any other event is only logged. It relies on
 * GenericValueRecorder having been initialized, since the logger, controller, equality service and
 * step creator come from there.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;

namespace Torrovio.Applications.Recording.Recorders
{
    /// <summary>
    /// Value recorder for <see cref="IDateTimePickerTarget"/> instances, an example of a target that have some difficulties
    /// with the standard values monitoring approach implemented by the <see cref="GenericValueRecorder"/> class. 
    /// </summary>
    public class DateTimePickerValueRecorder : GenericValueRecorder
    {
        #region Class Members

        private const string CLASSNAME = nameof(DateTimePickerValueRecorder);
        #endregion

        #region Overrides of GenericValueRecorder

        /// <summary>
        /// Note that an event has occurred for a target that is currently being recorded.
        /// </summary>
        /// <param name="controlId">The recorded Id assigned to the target control.</param>
        /// <param name="targetData">The target that the event occurred on.</param>
        /// <param name="adapter">The adapter that the target is present on.</param>
        /// <param name="eventName">The name of the event (targets monitored events).</param>
        public override void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName)
        {
            const string method = $"{CLASSNAME}.{nameof(NotifyEventFired)}";
            // A TargetData without a wrapped target is treated the same as a null argument.
            if (targetData?.Target == null)
            {
                throw new ArgumentNullException(nameof(targetData));
            }

            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                throw new ArgumentNullException(nameof(controlId));
            }

            // Only date picker targets are accepted; any other target type raises an
            // ApplicationException rather than being ignored.
            if (!(targetData.Target is IDateTimePickerTarget dateTimeTarget))
            {
                throw new ApplicationException($"Invalid target type: {targetData.TargetType}" );
            }

            // Use member value target because the control value modified event can't be trusted, see PCM-6904 AND DT-17803
            if ("GotFocus".Equals(eventName))
            {
                Logger.LogDebug<DateTimePickerValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {dateTimeTarget.GetType().Name} received {eventName} event.");
                if (RecordingController.TryGetData(targetData.UniqueId, out object dataValue))
                {
                    object newValue = targetData.RecordingValue;
                    Logger.LogDebug<DateTimePickerValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - oldValue: {dataValue} newValue: {newValue}");
                    // Use DateTime parsing as direct comparison failed
                    DateTime.TryParse(newValue as string, out DateTime newDateTime);
                    DateTime.TryParse(dataValue as string, out DateTime oldDateTime);

                    // Both values are read as strings, and a value that is not a string or does
                    // not parse leaves its DateTime at DateTime.MinValue. For example, if neither
                    // value parses, both sides are MinValue, they compare equal and no step is
                    // added.
                    if (!EqualityService.CheckEquality(newDateTime, oldDateTime, false))
                    {
                        // The new value is cached before the step is added, so the next focus
                        // event compares against the date just recorded.
                        CacheCurrentValue(targetData, adapter);
                        StepCreator.AddSetValueStep(controlId, targetData);
                    }
                }
                else
                {
                    // With nothing cached yet for this UniqueId, the current date becomes the
                    // baseline that later focus events compare against.
                    Logger.LogDebug<DateTimePickerValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{nameof(DateTimePickerValueRecorder)}.{nameof(NotifyEventFired)} - no stored date values.");
                    CacheCurrentValue(targetData, adapter);
                    // No need to add a SetValue step, because the IDateTimePickerTarget contains the starting dateTime.
                }
            }
            else if ("LostFocus".Equals(eventName))
            {
                // See how the stored value compares to the current value
                if (RecordingController.TryGetData(targetData.UniqueId, out object dataValue))
                {
                    // On LostFocus a missing cached value means nothing was stored on an earlier
                    // GotFocus, so nothing is cached or recorded.
                    object newValue = targetData.RecordingValue;
                    Logger.LogDebug<DateTimePickerValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{CLASSNAME}.{nameof(NotifyEventFired)} - oldValue: {dataValue} newValue: {newValue}");
                    DateTime.TryParse(newValue as string, out DateTime newDateTime);
                    DateTime.TryParse(dataValue as string, out DateTime oldDateTime);

                    if (!EqualityService.CheckEquality(newDateTime, oldDateTime, false))
                    {
                        CacheCurrentValue(targetData, adapter);
                        StepCreator.AddSetValueStep(controlId, targetData);
                    }
                }
            }

            else
            {
                Logger.LogDebug<DateTimePickerValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{CLASSNAME}.{nameof(NotifyEventFired)} - Target {dateTimeTarget.GetType().Name} received {eventName} event.");
            }
        }
        #endregion
    }
}
