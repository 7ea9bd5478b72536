/*
 * Translates Infragistics calendar combo and date-time editor controls into the virtual date-time
 * picker. Supports recognises either type by name, GetValue and SetValue read and write the
 * control's Value property through reflection, and the event methods forward the control's
 * ValueChanged event. Objects arrive as ObjectUri ids and are resolved through the broker by
 * VerifyInfragisticsUltraCalendarCombo before any property access. SubscribeToEvents must run
 * before ValueChanged is forwarded, and UnSubscribeToEvents removes the same handler.
 */
using System;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	/// <summary>
	/// UltraCalendarCombo translator
	/// </summary>
	public class UltraCalendarComboTranslator : BaseControlTranslator, IVirtualDateTimePicker
	{
		#region Events

		/// <summary>
		/// The ValueChanged event emitter
		/// </summary>
		public event VirtualEventDelegate ValueChanged;

		#endregion

		#region Fields

		/// <summary>
		/// Format that takes the method name and the item that could not be obtained, for example
		/// {0}=GetValue and {1}='Value'.
		/// </summary>
		private const string LOG_MESSAGE = "UltraCalendarComboTranslator.{0}: Failed to get {1}";
		/// <summary>
		/// Either type name qualifies, and Supports and both event paths check both, so the two
		/// controls are handled alike.
		/// </summary>
		private const string ULTRA_CALENDARCOMBO_TYPE = "Infragistics.Win.UltraWinSchedule.UltraCalendarCombo";
		private const string ULTRA_DATETIMEEDITOR_TYPE = "Infragistics.Win.UltraWinEditors.UltraDateTimeEditor";

		#endregion

		#region Overrides

		public UltraCalendarComboTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{}

		/// <summary>
		/// Returns false for a null o without throwing. It then tries the calendar combo name and
		/// the date-time editor name in turn and traces the type that matched.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraCalendarComboTranslator.Supports: o is null");
				return false;
			}

			Type type = o.GetType();
			if (Utilities.IsSubclassOf(type, ULTRA_CALENDARCOMBO_TYPE))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraCalendarComboTranslator.Supports: {0} in {1}", type, type.Module.Name);
				return true;
			}

			if (Utilities.IsSubclassOf(type, ULTRA_DATETIMEEDITOR_TYPE))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraCalendarComboTranslator.Supports: {0} in {1}", type, type.Module.Name);
				return true;
			}


			return false;
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Virtual.Interfaces.IVirtualDateTimePicker,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualDateTimePicker, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the default DateTime from new DateTime() when the property cannot be read or is
		/// null or DBNull. A Value that is none of these and not a DateTime makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public DateTime GetValue(ref ObjectUri o)
		{
			var control = VerifyInfragisticsUltraCalendarCombo(o, "GetValue");
			if (!Utilities.GetProperty(control, null, "Value", out object value, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || value == null || value is DBNull)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetValue", "'Value'");
				return new DateTime();
			}

			return (DateTime)value;
		}

		/// <summary>
		/// Throws ArgumentNullException when the id no longer resolves to an object. Otherwise a
		/// failed write is only traced, and the caller gets no error.
		/// </summary>
		public void SetValue(ref ObjectUri o, DateTime value)
		{
			var control = VerifyInfragisticsUltraCalendarCombo(o, "SetValue");
			if (!Utilities.SetProperty(control, value, null, "Value"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SetValue", "'Value'");
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Runs the base subscription first, then returns quietly for null or other control types,
		/// so only the two supported types get the ValueChanged hook.
		/// </summary>
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);
			if (o == null || (!Utilities.IsSubclassOf(o.GetType(), ULTRA_CALENDARCOMBO_TYPE) && !Utilities.IsSubclassOf(o.GetType(), ULTRA_DATETIMEEDITOR_TYPE)))
			{
				return;
			}

			var type = o.GetType();

			var eventHandler = type.GetEvent("ValueChanged");
			if (eventHandler == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SubscribeToEvents", "'ValueChanged', event will not fire");
				return;
			}

			// OnValueChanged is wrapped and rebound to the event's own handler type, because the
			// control's event delegate type is only known at run time.
			Action<object, EventArgs> del = OnValueChanged;
			var delegateHandler = Delegate.CreateDelegate(eventHandler.EventHandlerType, del.Target, del.Method);
			if (delegateHandler == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
				return;
			}

			eventHandler.AddEventHandler(o, delegateHandler);
		}

		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);
			if (o == null || (!Utilities.IsSubclassOf(o.GetType(), ULTRA_CALENDARCOMBO_TYPE) && !Utilities.IsSubclassOf(o.GetType(), ULTRA_DATETIMEEDITOR_TYPE)))
			{
				return;
			}

			var type = o.GetType();

			var eventHandler = type.GetEvent("ValueChanged");
			if (eventHandler == null)
			{
				return;
			}

			// A newly built delegate with the same target and method compares equal to the one
			// added in SubscribeToEvents, so RemoveEventHandler detaches that handler.
			Action<object, EventArgs> del = OnValueChanged;
			var delegateHandler = Delegate.CreateDelegate(eventHandler.EventHandlerType, del.Target, del.Method);
			if (delegateHandler == null)
			{
				return;
			}

			eventHandler.RemoveEventHandler(o, delegateHandler);
		}

		#region Events

		/// <summary>
		/// Exceptions are caught and traced, so a failure here never propagates back into the
		/// control that raised the event.
		/// </summary>
		private void OnValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender == null || (!Utilities.IsSubclassOf(sender.GetType(), ULTRA_CALENDARCOMBO_TYPE) && !Utilities.IsSubclassOf(sender.GetType(), ULTRA_DATETIMEEDITOR_TYPE)))
				{
					return;
				}

				// Forwards the event under the name ValueChanged with the sender's broker id.
				ThrowEvent(Broker.GetObjectId(sender), "ValueChanged");
			}
			catch (Exception ex)
			{
				ScoutInterop.TraceException(TraceSource.Framework, ex);
			}
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Only checks that the id resolves to an object; the object's type is not checked here.
		/// </summary>
		private object VerifyInfragisticsUltraCalendarCombo(ObjectUri o, string methodName)
		{
			var control = Broker.GetObjectFromId(o.Id);
			if (control == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, methodName, "UltraCalendarCombo");
				throw new ArgumentNullException(nameof(o));
			}

			return control;
		}

		#endregion
	}
}
