/*
 * Records list box selections as selected indices rather than as a generic member value.
 * GetMonitorMemberValue returns a List<int> of selected indices for multi-select boxes and the
 * single SelectedIndex otherwise, and that value becomes TargetData.RecordingValue.
 * NotifyEventFired picks a path from the box's MultiSelect setting. Multi-select boxes follow a
 * focus-based compare like the base class, while single-select boxes record a step on every
 * SelectedIndexChanged event. SelectedIndexChanged is added to the base GotFocus and LostFocus
 * subscriptions.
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
	/// Value recorder for <see cref="IListBoxTarget"/> instances.
	/// </summary>
	public class ListBoxValueRecorder : GenericValueRecorder
	{
		#region Overrides of GenericValueRecorder

		/// <summary>
		/// A collection of event names to monitor.
		/// </summary>
		public override IEnumerable<string> MonitoredEvents => base.MonitoredEvents.Append("SelectedIndexChanged");

		/// <summary>
		/// Note that an event has occurred for a target that is currently being recorded.
		/// </summary>
		/// <param name="controlId">The recorded Id assigned to the target control.</param>
		/// <param name="targetData">The target that the event occurred on.</param>
		/// <param name="adapter">The adapter that the target is present on.</param>
		/// <param name="eventName">The name of the event (targets monitored events).</param>
		public override void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName)
		{
			if (targetData == null)
			{
				throw new ArgumentNullException(nameof(targetData));
			}

			if (ComponentIdentity.IsNullOrEmpty(controlId))
			{
				throw new ArgumentNullException(nameof(controlId));
			}

			// Any target that is not a list box raises an ApplicationException.
			if (!(targetData.Target is IListBoxTarget listTarget))
			{
				throw new ApplicationException($"Invalid target type: {targetData.TargetType}" );
			}

			// Determine if we're using multi-select or single select
			if (listTarget.MultiSelect)
			{
				AddStepForMultiSelect(controlId, targetData, adapter, eventName);
			}
			else
			{
				AddStepForSingleSelect(controlId, targetData, adapter, eventName);
			}
		}


		/// <summary>
		/// For a target that is not a list box this returns null instead of throwing, so TargetData
		/// then holds a null value. The multi-select value is a new List&lt;int&gt; filled from
		/// SelectedIndices; for example, items 0 and 3 selected gives [0, 3].
		/// </summary>
		public override object GetMonitorMemberValue(ITarget target)
		{
            if (!(target is IListBoxTarget listBoxTarget))
			{
				return null;
			}

			object recordValue = listBoxTarget.MultiSelect
			? new List<int>(listBoxTarget.SelectedIndices)
			: (object)((IListControlTarget)listBoxTarget).SelectedIndex;

            return recordValue;
		}

		#endregion

		#region Children Methods

		private void AddStepForMultiSelect(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, String eventName)
		{
			const string method = $"{CLASSNAME}.{nameof(AddStepForMultiSelect)}";

			// GotFocus only caches the current index list as a baseline; no step is created.
			if ("GotFocus".Equals(eventName))
			{
				var indexList = targetData.RecordingValue as List<int>;
				Logger.LogDebug<ListBoxValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event. ListBox multi select Added or Updated: {string.Join(",", indexList)}");
				CacheCurrentValue(targetData, adapter);      
			}
			else if ("LostFocus".Equals(eventName))
			{
				// Get the stored multi select indices of the listbox
				if (!RecordingController.TryGetData(targetData.UniqueId, out object value))
				{
					value = null; // New listbox data, nothing cached
				}

				var recordValue = targetData.RecordingValue as List<int>;
				Logger.LogDebug<ListBoxValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event. ListBox multi select.");
				// When the equality service reports a difference, the new list is cached first so
				// it becomes the baseline, and then the set value step is added.
				if (!EqualityService.CheckEquality(value, recordValue, false))
				{
					// Selected item changed lets store it.
					CacheCurrentValue(targetData, adapter);
					Logger.LogDebug<ListBoxValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Created step with indices: {string.Join(",", recordValue)}");
								
					StepCreator.AddSetValueStep(controlId, targetData);
				}
			}
		}

		private void AddStepForSingleSelect(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, String eventName)
		{
			const string method = $"{CLASSNAME}.{nameof(AddStepForSingleSelect)}";

			Logger.LogDebug<ListBoxValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Target {targetData.TargetType.Name} received {eventName} event. ListBox single select.");

			// Single-select boxes ignore focus events here and never read the cached value. Every
			// SelectedIndexChanged records a step, even when the index goes back to an earlier
			// value.
			if ("SelectedIndexChanged".Equals(eventName))
			{
				// Selected item changed, set data and create a step if it is a valid step
				var index = (int)targetData.RecordingValue;
				CacheCurrentValue(targetData, adapter);
				Logger.LogDebug<ListBoxValueRecorder>(IntegrationLoggerConsts.RECORDING, $"{method} - Created step with index: {index}");
				StepCreator.AddSetValueStep(controlId, targetData);
			}
		}

		#endregion

		#region Class Members

		private const string CLASSNAME = nameof(ListBoxValueRecorder);

		#endregion
	}
}
