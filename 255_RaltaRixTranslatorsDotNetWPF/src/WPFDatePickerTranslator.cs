/*
 * Lets a remote caller read and set the selected date of a WPF DatePicker identified by an
 * ObjectUri, and forwards the control's SelectedDateChanged as a ValueChanged notification. Each
 * accessor resolves the control, throws ArgumentNullException when it is absent, and works only on
 * SelectedDate. Notifications flow only between SubscribeToEvents and UnSubscribeToEvents.
 */
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

using System;

using System.Windows.Controls;

using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFDatePickerTranslator : WPFFrameworkElementTranslator, IWPFDatePicker
	{
        #region Initialization
        public WPFDatePickerTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{}
		#endregion
		#region VirtualTranslator Interface
		public override bool Supports(object o)
		{
			if (o == null)
				return false;
			if (o is DatePicker)
				return true;
			return false;
    }
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFDatePicker, RaltaRix.Adapters.DotNet.Interfaces";
			return String.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.DatePicker, RaltaRix.Adapters.DotNet";
			return String.Empty;
		}
		#endregion
		#region IWPFDatePicker Interface
		public event VirtualEventDelegate ValueChanged;
		public DateTime GetValue(ref ObjectUri o)
		{
			DatePicker datePicker = GetUIElement<DatePicker>(o);
			if (datePicker == null)
				throw new ArgumentNullException("o");
			// An empty picker is reported as default(DateTime), so it reads the same as a picker
			// set to DateTime.MinValue.
			if (datePicker.SelectedDate == null)
				return default(DateTime);
			return datePicker.SelectedDate.Value;
		}
		public void SetValue(ref ObjectUri o, DateTime value)
		{
			DatePicker datePicker = GetUIElement<DatePicker>(o);
			if (datePicker == null)
				throw new ArgumentNullException("o");
			// The value always becomes the selected date; this method gives no way to clear the
			// picker.
			datePicker.SelectedDate = value;
		}
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);
			DatePicker datePicker = o as DatePicker;
			if (datePicker == null)
				throw new ArgumentNullException("o");
			// UnSubscribeToEvents removes this same handler, so the pair must be called on the
			// same control.
			datePicker.SelectedDateChanged += OnSelectedDateChanged;
		}
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);
			DatePicker datePicker = o as DatePicker;
			if (datePicker == null)
				throw new ArgumentNullException("o");
			datePicker.SelectedDateChanged -= OnSelectedDateChanged;
		}
		#endregion
		#region Callbacks
		/// <summary>
		/// Only the control's id and the event name are sent; no date is passed, so the new value
		/// has to be fetched with GetValue.
		/// </summary>
		void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			ThrowEvent(Broker.GetIdFromObject(sender), "ValueChanged");
		}
		#endregion
	}
}
