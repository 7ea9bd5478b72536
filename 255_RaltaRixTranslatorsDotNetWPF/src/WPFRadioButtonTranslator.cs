/*
 * Exposes a WPF RadioButton through the virtual radio-button interfaces. Each accessor resolves
 * its ObjectUri with GetUIElement and maps the nullable IsChecked onto a boolean or a CheckState.
 * SubscribeToEvents forwards the Checked and Unchecked routed events to the broker as
 * "CheckedChanged" and "CheckStateChanged". The interface events themselves ignore subscribers, so
 * ThrowEvent is the only path for notifications.
 */
using System;
using System.Windows;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RadioButton = System.Windows.Controls.RadioButton;

namespace RaltaRix.Translators.DotNet.WPF
{
	/// <summary>
	/// Implements a translator for objects implementing IWPFRadioButton.
	/// </summary>
	public class WPFRadioButtonTranslator : WPFFrameworkElementTranslator, IWPFRadioButton, IVirtualRadioButton
	{
		public WPFRadioButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }
		/// <summary>
		/// Accepts only RadioButton instances; null is rejected.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) return false;
			if (o is RadioButton)
				return true;
			return false;
		}
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFRadioButton, RaltaRix.Adapters.DotNet.Interfaces";
			else
				return string.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.RadioButton, RaltaRix.Adapters.DotNet";
			else
				return string.Empty;
		}

		#region IWPFRadioButton Interface
		/// <summary>
		/// Reads the caption through TextHelper.GetContentControlText rather than through Content
		/// directly, so non-string content is handled there.
		/// </summary>
		public override string GetText(ref ObjectUri o)
		{
			RadioButton rb = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
			if (rb == null) throw new ArgumentNullException("o");
			return TextHelper.GetContentControlText(rb);
		}
        #endregion
        #region IVirtualRadioButton Interface
        /// <summary>
        /// Subscribers attached here are ignored; changes arrive only through ThrowEvent in
        /// OnCheckedChanged.
        /// </summary>
        public event VirtualEventDelegate CheckedChanged
        {
            add { }
            remove { }
        }
        public event VirtualEventDelegate CheckStateChanged
        {
            add { }
            remove { }
        }

        public bool GetAutoCheck(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps an indeterminate (null) IsChecked to false, so only an explicit true returns true.
        /// </summary>
        public bool GetChecked(ref ObjectUri o)
        {
            RadioButton radio = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
            if (radio == null) throw new ArgumentNullException("o");
            return radio.IsChecked == true;
        }

        /// <summary>
        /// null maps to Indeterminate, false to Unchecked and true to Checked.
        /// </summary>
        public CheckState GetCheckState(ref ObjectUri o)
        {
            RadioButton radio = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
            if (radio == null) throw new ArgumentNullException("o");

            if (radio.IsChecked == null)
                return CheckState.Indeterminate;
            else if (radio.IsChecked == false)
                return CheckState.Unchecked;
            else
                return CheckState.Checked;
        }

        /// <summary>
        /// Reports whether the button allows the third, indeterminate state.
        /// </summary>
        public bool GetThreeState(ref ObjectUri o)
        {
            RadioButton radio = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
            if (radio == null) throw new ArgumentNullException("o");
            return radio.IsThreeState;
        }

        /// <summary>
        /// Setting true on one button lets WPF uncheck the others in the same group, which raises
        /// their Unchecked events as well.
        /// </summary>
        public void SetChecked(ref ObjectUri o, bool value)
        {
            RadioButton radio = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
            if (radio == null) throw new ArgumentNullException("o");
            radio.IsChecked = value;
        }


        /// <summary>
        /// Inverse of GetCheckState; any value outside the three known states leaves IsChecked
        /// unchanged.
        /// </summary>
        public void SetCheckState(ref ObjectUri o, CheckState value)
        {            
            RadioButton radio = this.GetUIElement<System.Windows.Controls.RadioButton>(o);
            if (radio == null) throw new ArgumentNullException("o");

            if (value == CheckState.Indeterminate)
                radio.IsChecked = null;
            else
                if (value == CheckState.Checked)
                    radio.IsChecked = true;
                else
                    if (value == CheckState.Unchecked)
                        radio.IsChecked = false;           
        }
        #endregion
        #region eventing

        /// <summary>
        /// Both the Checked and the Unchecked event are routed to one handler, so every transition
        /// is reported.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            RadioButton item = o as System.Windows.Controls.RadioButton;
            if (item == null)
                throw new ArgumentNullException("o");

            item.Checked += new RoutedEventHandler(OnCheckedChanged);
            item.Unchecked += new RoutedEventHandler(OnCheckedChanged);
        }

        /// <summary>
        /// Removing newly built delegates works because delegates compare equal by target and
        /// method.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            RadioButton item = o as System.Windows.Controls.RadioButton;
            if (item == null)
                throw new ArgumentNullException("o");

            item.Checked -= new RoutedEventHandler(OnCheckedChanged);
            item.Unchecked -= new RoutedEventHandler(OnCheckedChanged);
        }

        /// <summary>
        /// One transition raises both named events, in this order, for the same control id.
        /// </summary>
        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "CheckedChanged");
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "CheckStateChanged");
        }
        #endregion
    }
}
