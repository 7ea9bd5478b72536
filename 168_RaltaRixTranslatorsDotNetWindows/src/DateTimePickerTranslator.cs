/*
 * Exposes a Windows Forms DateTimePicker to the virtual broker layer. Supports and the two
 * type-name methods recognise the control. GetValue and SetValue resolve an ObjectUri id through
 * Broker and read or write the control's Value. Once SubscribeToEvents has run, every
 * ValueChanged, including one caused by SetValue, is forwarded through ThrowEvent as
 * "ValueChanged".
 */
using System;
using System.Windows.Forms;

using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms {
	public class DateTimePickerTranslator : BaseControlTranslator, IVirtualDateTimePicker {
		public DateTimePickerTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

		public override bool Supports(object o) {
			if (o == null) return false;

			if (o is DateTimePicker) return true;      

			return false;
		}

		/// <summary>
		/// Both names come back only for a DateTimePicker; null or any other object yields an empty
		/// string.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o) { if (Supports(o)) return "RaltaRix.Virtual.Interfaces.IVirtualDateTimePicker,RaltaRix.Virtual.Interfaces";
		return string.Empty; }

		public override string TargetTypeName(object o) {
			if (Supports(o)) return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualDateTimePicker, RaltaRix.Adapters.Virtual";
			return string.Empty;
		}

		#region IVirtualDateTimePicker Members
		public virtual DateTime GetValue(ref ObjectUri o) {			
			DateTimePicker me = Broker.GetObjectFromId(o.Id) as DateTimePicker;
			// An id that does not resolve to a DateTimePicker is reported as an
			// ArgumentNullException on "o", whereas SetValue below simply does nothing in that
			// case.
			if (me == null) throw new ArgumentNullException("o");

			return me.Value;
		}

		public virtual void SetValue(ref ObjectUri o, DateTime value) {			
			DateTimePicker me = Broker.GetObjectFromId(o.Id) as DateTimePicker;
			if (me != null) me.Value = value;
		}

		public virtual event VirtualEventDelegate ValueChanged { add { } remove { } }
		#endregion

		public override void SubscribeToEvents(object o) {
			base.SubscribeToEvents(o);

			DateTimePicker ctrl = o as DateTimePicker;
			if (ctrl != null) {
				ctrl.ValueChanged += new EventHandler(OnValueChanged);
			}
		}

		public override void UnSubscribeToEvents(object o) {
			base.UnSubscribeToEvents(o);

			DateTimePicker ctrl = o as DateTimePicker;
			if (ctrl != null) {
				// A freshly built delegate still removes the earlier subscription, because
				// delegates compare equal by target and method.
				ctrl.ValueChanged -= new EventHandler(OnValueChanged);
			}
		}

        protected virtual void OnValueChanged(object sender, System.EventArgs e) {
            DateTimePicker c = sender as DateTimePicker;
            if (c != null) ThrowEvent(Broker.GetIdFromObject(c), "ValueChanged");
        }
	}
}
