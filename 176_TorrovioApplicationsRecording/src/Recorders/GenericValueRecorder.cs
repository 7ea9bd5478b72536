/*
 * A base value recorder that watches a target's focus events and keeps the last seen value of a
 * configured member in the recording controller. It asks the step creator for a set value step
 * when that value has changed between focus gain and focus loss. Initialize must be called first;
 * it supplies the member name and the services that every other member and derived recorder uses
 * through the protected fields. GotFocus caches the current value as a baseline. Events in
 * CheckValueEvents, LostFocus by default, compare the cached value with TargetData's snapshot and
 * record a step when they differ. Derived recorders override MonitoredEvents, NotifyEventFired or
 * GetMonitorMemberValue and reuse CacheCurrentValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Services;
using Torrovio.Core.Services;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Drawing = System.Drawing;

namespace Torrovio.Applications.Recording.Recorders;

public class GenericValueRecorder: IValueRecorder
{
   #region Overrides of TargetRecorderBase

   /// <summary>
   /// The value events that if unaccounted for by step creation may impact test
   /// stability, chief amongst them is mouse clicks not being sent to the control.
   /// </summary>
   public virtual IEnumerable<string> CheckValueEvents => mCheckValueEvents;

   #endregion

   #region Value Recorder Members

   /// <summary>
   /// The member to examine for value changes.
   /// </summary>
   protected virtual string MonitorMember { get; private set; }

   /// <summary>
   /// Get the value of the monitored member.
   /// </summary>
   /// <param name="target">The target from which to obtain the value.</param>
   /// <returns>The value or null if it cannot be found.</returns>
   public virtual object GetMonitorMemberValue(ITarget target)
   {
      // The lookup is handed to the value finder by member name, so the member may be a method or
      // a property of the target's runtime type. TargetData calls this once when it is built.
      return ValueFinder.FindValue(target, MonitorMember);
   }

   /// <summary>
   /// Initialize this value recorder.
   /// </summary>
   /// <param name="monitorMember">The member (property or method) to invoke when a value needs to be interrogated.</param>
   /// <param name="stepCreator">The step creator to use when the value has changed.</param>
   /// <param name="valueFinder">The ability to discover and invoke methods or properties in a given target.</param>
   /// <param name="recordingController">The ability to register changes on controls to record actions or values as part of the recording service.</param>
   /// <param name="equalityService">Basic tests for statements of equality unique to recording service.</param>
   /// <param name="logger">The logger.</param>
   public virtual void Initialize(string monitorMember, IStepCreator stepCreator, ITargetValueFinder valueFinder, IRecordingController recordingController,
      IEqualityService equalityService, ILogger logger)
   {
      // Each argument is required and a null one throws. MonitorMember has a private setter, so
      // this is the only place it is assigned.
      MonitorMember = monitorMember ?? throw new ArgumentNullException(nameof(monitorMember));
      StepCreator = stepCreator ?? throw new ArgumentNullException(nameof(stepCreator));
      ValueFinder = valueFinder ?? throw new ArgumentNullException(nameof(valueFinder));
      RecordingController = recordingController ?? throw new ArgumentNullException(nameof(recordingController));
      EqualityService = equalityService ?? throw new ArgumentNullException(nameof(equalityService));
      Logger = logger ?? throw new ArgumentNullException(nameof(logger));
   }
   #endregion

   #region Overrides of NotifyTarget

   /// <summary>
   /// A collection of event names from the target (usually controls) to monitor.
   /// </summary>
   public virtual IEnumerable<string> MonitoredEvents => mMonitoredEvents;

   #endregion

   #region Overrides of NotifyTarget

   /// <summary>
   /// Note that an event has occurred for a target that is currently being recorded.
   /// </summary>
   /// <param name="controlId">The recorded Id assigned to the target control.</param>
   /// <param name="targetData">The target that the event occurred on.</param>
   /// <param name="adapter">The adapter that the target is present on.</param>
   /// <param name="eventName">The name of the event (targets monitored events).</param>
   public virtual void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName)
   {
      const string method = $"{CLASSNAME}.{nameof(NotifyEventFired)}";

      if (targetData == null)
      {
         throw new ArgumentNullException(nameof(targetData));
      }

      if (ComponentIdentity.IsNullOrEmpty(controlId))
      {
         throw new ArgumentNullException(nameof(controlId));
      }
      Logger.LogDebug<GenericValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name}/{controlId} received {eventName} event.");
      // GotFocus never records a step; it only stores the current value so the matching LostFocus
      // has something to compare with.
      if ("GotFocus".Equals(eventName))
      {
         object recorderValue = targetData.RecordingValue;
         Logger.LogDebug<GenericValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event. Storing or updating {MonitorMember} value: {recorderValue}");
         CacheCurrentValue(targetData, adapter);
      }
      else if (CheckValueEvents.Contains(eventName))
      {
         // Wait until any mouse moves associated with an action have been completed.
         if (Monitor.TryEnter(targetData.Target))
         {
            // Get the stored value to compare it to the current value.
            if (!RecordingController.TryGetData(targetData.UniqueId, out object storedValue))
            {
               // With no cached entry, the comparison runs against null rather than being skipped.
               storedValue = null;
            }

            // The current value is TargetData's snapshot, taken when that object was built, not a
            // fresh read of the control.
            object currentValue = targetData.RecordingValue;
            if (!EqualityService.CheckEquality(storedValue, currentValue, true))
            {
               // Caching before adding the step makes the recorded value the new baseline for the
               // next check event.
               CacheCurrentValue(targetData, adapter);
               Logger.LogDebug<GenericValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event. Adding step with {MonitorMember} value: {currentValue}");
               // Add a step for the changed value.
               StepCreator.AddSetValueStep(controlId, targetData);
            }

            // Releases the lock that TryEnter took on the target object. When TryEnter fails, the
            // whole comparison is skipped for this event.
            Monitor.Exit(targetData.Target);
         }
      }
      else
      {
         Logger.LogDebug<GenericValueRecorder>(IntegrationLoggerConsts.RECORDING, 
            $"{method} - Target {targetData.TargetType.Name} received {eventName} event.");
      }
   }

   /// <summary>
   /// Perform any clean up tasks.
   /// </summary>
   public virtual void Dispose()
   {
   }

   #endregion

   #region Class Members

   /// <summary>
   /// GotFocus and LostFocus are the events subscribed to by default; derived recorders add to them
   /// by overriding MonitoredEvents.
   /// </summary>
   private readonly List<string> mMonitoredEvents = new()
   {
      "LostFocus",
      "GotFocus",
   };

   /// <summary>
   /// Only these events lead to the compare-and-record path in NotifyEventFired.
   /// </summary>
   private readonly List<string> mCheckValueEvents = new()
   {
      "LostFocus",
   };

   private const string CLASSNAME = nameof(GenericValueRecorder);
   /// <summary>
   /// These services are set by Initialize and shared with derived recorders; they are null until
   /// then.
   /// </summary>
   protected IStepCreator StepCreator;
   protected ITargetValueFinder ValueFinder;
   protected IRecordingController RecordingController;
   protected IEqualityService EqualityService;
   protected ILogger Logger;
   #endregion

   #region Helper method to broadcast the current control value and serialize state information if it has been changed.

   /// <summary>
   /// Broadcast the current control value and cache it, serializing state information if it has been changed.
   /// </summary>
   /// <param name="targetData">The target that is having its value for the event recorded. ie ComboBox.SelectedItem.</param>
   /// <param name="adapter">The location of the target that has its value recorded.</param>
   protected void CacheCurrentValue(TargetData targetData, IWindowsAdapter adapter)
   {
      // A null value is never cached, so the controller keeps whatever it held before and a later
      // comparison still sees that older value.
      if (targetData.RecordingValue == null)
      {
         return;
      }

      Type valueType = targetData.RecordingValue.GetType();
      // The adapter is cast to IDesignComponent to read its UniqueId, so an adapter that does not
      // implement that interface makes the cast throw InvalidCastException.
      TargetInfo targetInfo = new TargetInfo(targetData.UniqueId, ((IDesignComponent)adapter).UniqueId, valueType, targetData.TargetType, targetData.Target);
      RecordingController.NotifyControlAccessed(targetInfo, targetData.RecordingValue);
   }
   #endregion
}
