/*
 * Bridges a check-editor control to the virtual check-box interface. Supports accepts only objects
 * whose runtime type matches the name in ULTRA_CHECKEDITOR_TYPE, and the two type-name methods use
 * it to report which virtual interface and target type pair with such an object. Each getter or
 * setter first resolves the ObjectUri to the live control through
 * VerifyInfragisticsUltraCheckEditor, then reads or writes a property by name through Utilities.
 * SubscribeToEvents hooks the control's CheckedChanged and CheckStateChanged events by reflection,
 * and the handlers forward each change to ThrowEvent with the sender's broker id.
 * UnSubscribeToEvents removes those same handlers.
 */
using System;
using System.Reflection;

using Torrovio.Remoting;
using Torrovio.Interop;

using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class UltraCheckEditorTranslator : BaseControlTranslator, IVirtualCheckBox, IVirtualCheckControl, IVirtualControl
	{
		/// <summary>
		/// Format arguments are the calling method's name ({0}) and the item that could not be read
		/// ({1}).
		/// </summary>
		const string LOG_MESSAGE = "UltraCheckEditorTranslator.{0}: Failed to get {1}";
		/// <summary>
		/// Full type name compared with Utilities.IsSubclassOf in Supports, in both subscription
		/// methods and in both event handlers.
		/// </summary>
		const string ULTRA_CHECKEDITOR_TYPE = "Infragistics.Win.UltraWinEditors.UltraCheckEditor";

		public event VirtualEventDelegate CheckedChanged;
		public event VirtualEventDelegate CheckStateChanged;

		public UltraCheckEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) {}

		/// <summary>
		/// A null object is logged and rejected, a match is logged at Info with its type and
		/// module, and any other type returns false without logging.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraCheckEditorTranslator.Supports: o is null");
				return false;
			}

			Type t = o.GetType();
			if (Utilities.IsSubclassOf(t, ULTRA_CHECKEDITOR_TYPE))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraCheckEditorTranslator.Supports: {0} in {1}", t, t.Module.Name);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an assembly-qualified "Type,Assembly" name for a supported object; the empty
		/// string tells the caller the object is not handled here.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualCheckBox,RaltaRix.Virtual.Interfaces";

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, RaltaRix.Adapters.Virtual";

			return string.Empty;
		}

		/// <summary>
		/// AutoCheck is not exposed for this control, so this always throws NotSupportedException.
		/// </summary>
		public bool GetAutoCheck(ref ObjectUri o)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A failed or null read is logged and reported as false, so a false result does not
		/// distinguish an unchecked box from one that could not be read.
		/// </summary>
		public bool GetChecked(ref ObjectUri o)
		{
			// Throws ArgumentNullException if the broker no longer holds an object for this id.
			object ultraCheckState = VerifyInfragisticsUltraCheckEditor(o, "GetChecked");

			object oChecked;
			if (!Utilities.GetProperty(ultraCheckState, null, "Checked", out oChecked) || oChecked == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetChecked", "'Checked'");
				return false;
			}

			return (bool)oChecked;
		}

		public void SetChecked(ref ObjectUri o, bool value)
		{
			object ultraCheckState = VerifyInfragisticsUltraCheckEditor(o, "SetChecked");

			// A failed write is only logged; the caller gets no error.
			if (!Utilities.SetProperty(ultraCheckState, value, null, "Checked"))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, "UltraCheckEditorTranslator.{0}: Failed to set {1}", "SetChecked", "'Checked'");
			}
		}

		public CheckState GetCheckState(ref ObjectUri o)
		{
			object ultraCheckState = VerifyInfragisticsUltraCheckEditor(o, "GetCheckState");

			object oChecked;
			// The boxed value is unboxed to CheckState below, so the control's property must box
			// to that exact enum type for the cast to succeed.
			if (!Utilities.GetProperty(ultraCheckState, null, "CheckState", out oChecked) || oChecked == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetCheckState", "'CheckState'");
			}

            return (CheckState)oChecked;
		}

        public void SetCheckState(ref ObjectUri o, CheckState value)
		{
			object ultraCheckState = VerifyInfragisticsUltraCheckEditor(o, "SetCheckState");

			if (!Utilities.SetProperty(ultraCheckState, value, null, "CheckState"))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, "UltraCheckEditorTranslator.{0}: Failed to set {1}", "SetCheckState", "'CheckState'");
			}
		}


		/// <summary>
		/// Read-only here: ThreeState has no setter, and a failed or null read returns false.
		/// </summary>
		public bool GetThreeState(ref ObjectUri o)
		{
			object ultraCheckState = VerifyInfragisticsUltraCheckEditor(o, "GetThreeState");

			object oThreeState;
			if (!Utilities.GetProperty(ultraCheckState, null, "ThreeState", out oThreeState) || oThreeState == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetThreeState", "'ThreeState'");
				return false;
			}

			return (bool)oThreeState;
		}

		/// <summary>
		/// The base subscription always runs first, even for null or unsupported objects; only
		/// matching control types then get the two event hooks, and others are logged at Error.
		/// </summary>
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);

			if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_CHECKEDITOR_TYPE))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "UltraCheckEditorTranslator.SubscribeToEvents: Cannot add events for {0}", (o == null) ? "<null>" : o.ToString());
				return;
			}

			AddCheckedChangedEvent(o);
			AddCheckStateChangedEvent(o);
		}

		/// <summary>
		/// Mirrors SubscribeToEvents so that the handlers added there are removed for the same
		/// objects.
		/// </summary>
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);

			if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_CHECKEDITOR_TYPE))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "UltraCheckEditorTranslator.UnSubscribeToEvents: Cannot remove events for {0}", (o == null) ? "<null>" : o.ToString());
				return;
			}

			RemoveCheckedChangedEvent(o);
			RemoveCheckStateChangedEvent(o);
		}

		/// <summary>
		/// Shared resolver used first by every accessor: a missing broker object is logged with the
		/// caller's name and raised as ArgumentNullException("o"), so later steps never see a null
		/// control.
		/// </summary>
		object VerifyInfragisticsUltraCheckEditor(ObjectUri o, string methodName)
		{
			object ultraCheckEditor = this.Broker.GetObjectFromId(o.Id);
			if (ultraCheckEditor == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraCheckEditor");
				throw new System.ArgumentNullException("o");
			}

			return ultraCheckEditor;
		}

		void AddCheckedChangedEvent(object obj)
		{
			EventInfo eventInfo = obj.GetType().GetEvent("CheckedChanged");
			Action<object, EventArgs> adapter = this.OnCheckedChanged;
			// Binding OnCheckedChanged to the event's own EventHandlerType lets one (object,
			// EventArgs) method serve whatever compatible delegate type the control declares.
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			if (handler == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
				return;
			}

			eventInfo.AddEventHandler(obj, handler);
		}

		void RemoveCheckedChangedEvent(object obj)
		{
			EventInfo eventInfo = obj.GetType().GetEvent("CheckedChanged");
			Action<object, EventArgs> adapter = this.OnCheckedChanged;
			// A freshly created delegate with the same target and method compares equal to the one
			// added earlier, which is why RemoveEventHandler can detach it.
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			eventInfo.RemoveEventHandler(obj, handler);
		}

		/// <summary>
		/// All exceptions are caught and traced, so a failure while forwarding never propagates
		/// back into the control's event raising.
		/// </summary>
		void OnCheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender != null && Utilities.IsSubclassOf(sender.GetType(), ULTRA_CHECKEDITOR_TYPE))
				{
					// Forwards the change under the broker's id for the sender, with the virtual
					// event name as a string.
					ThrowEvent(this.Broker.GetObjectId(sender), "CheckedChanged");
				}
			}
			catch (Exception exc) { ScoutInterop.TraceException(TraceSource.All, exc); }
		}

		/// <summary>
		/// Same reflection binding as AddCheckedChangedEvent, applied to CheckStateChanged and
		/// OnCheckStateChanged.
		/// </summary>
		void AddCheckStateChangedEvent(object obj)
		{
			EventInfo eventInfo = obj.GetType().GetEvent("CheckStateChanged");
			Action<object, EventArgs> adapter = this.OnCheckStateChanged;
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			if (handler == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
				return;
			}

			eventInfo.AddEventHandler(obj, handler);
		}
		/// <summary>
		/// Rebuilds an equal delegate so the handler added by AddCheckStateChangedEvent is removed.
		/// </summary>
		void RemoveCheckStateChangedEvent(object obj)
		{
			EventInfo eventInfo = obj.GetType().GetEvent("CheckStateChanged");
			Action<object, EventArgs> adapter = this.OnCheckStateChanged;
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, adapter.Target, adapter.Method);
			eventInfo.RemoveEventHandler(obj, handler);
		}
		/// <summary>
		/// Forwards CheckStateChanged the same way OnCheckedChanged forwards CheckedChanged,
		/// swallowing and tracing any exception.
		/// </summary>
		void OnCheckStateChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender != null && Utilities.IsSubclassOf(sender.GetType(), ULTRA_CHECKEDITOR_TYPE))
				{
					ThrowEvent(this.Broker.GetObjectId(sender), "CheckStateChanged");
				}
			}
			catch (Exception exc) { ScoutInterop.TraceException(TraceSource.All, exc); }
		}
	}
}
