/*
 * Translates WPF CheckBox instances for the virtual broker. It recognises them, reports adapter
 * type names, reads content text and reads and writes the checked state through an ObjectUri. It
 * also reports Checked and Unchecked transitions as two virtual events. Every accessor resolves
 * the control with GetUIElement and throws ArgumentNullException when the URI does not resolve to
 * a CheckBox. The nullable IsChecked value is mapped onto the three-valued CheckState, with null
 * meaning indeterminate. SubscribeToEvents and UnSubscribeToEvents must be paired on the same
 * instance.
 */
using System;
using System.Windows;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFCheckBoxTranslator : WPFFrameworkElementTranslator, Adapters.DotNet.Interfaces.IWPFCheckBox
    {
        #region Constructor
        public WPFCheckBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {

        }
        #endregion Constructor

        #region Overrides
        /// <summary>
        /// Only a CheckBox or a subclass of it passes; null returns false before the cast, and
        /// other toggle buttons such as RadioButton are rejected.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            System.Windows.Controls.CheckBox checkBox = o as System.Windows.Controls.CheckBox;
            if (checkBox != null)
                return true;
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFCheckBox, RaltaRix.Adapters.DotNet.Interfaces";
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.CheckBox, RaltaRix.Adapters.DotNet";
            return string.Empty;
        }

        public override string GetText(ref ObjectUri o)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // Content can be any object, so non-string content yields whatever its ToString
            // returns; null content gives an empty string.
            if (checkBox.Content != null)
            {
                return checkBox.Content.ToString();
            }

            return string.Empty;
        }
        /// <summary>
        /// Occurs when the value of the <see cref="System.Windows.Controls.Primitives.ToggleButton.IsChecked"/> property changes.
        /// </summary>
        public event VirtualEventDelegate CheckedChanged { add { } remove { } }
        /// <summary>
        /// Occurs when the check state of the check box changes.
        /// </summary>

        public event VirtualEventDelegate CheckStateChanged { add { } remove { } }
        /// <summary>
        /// Returns false without resolving the URI, so it never throws, even for an invalid o. The
        /// CheckedChanged and CheckStateChanged accessors above discard subscriptions; those
        /// notifications reach clients only through ThrowEvent in OnCheckedChanged.
        /// </summary>
        public bool GetAutoCheck(ref ObjectUri o)
        {
            return false;
        }
        /// <summary>
        /// Gets a value indicating whether the check box is in the checked state.
        /// </summary>
        /// <returns>True if the check box is checked; otherwise, false.</returns>
        public bool GetChecked(ref ObjectUri o)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);

            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // Comparing the nullable value with true makes the indeterminate state (null) read as
            // false, the same as unchecked.
            return checkBox.IsChecked == true;
        }
        /// <summary>
        /// Gets a value indicating whether the <see cref="System.Windows.Controls.CheckBox" /> is checked, unchecked, or, in the case of a <see cref="System.Windows.Controls.CheckBox" />, indeterminate.
        /// </summary>
        /// <returns>One of the <see cref="RaltaRix.Virtual.Interfaces.CheckState" /> values.</returns>

        public CheckState GetCheckState(ref ObjectUri o)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);

            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // Mapping: null gives Indeterminate, true gives Checked and false gives Unchecked.
            if (checkBox.IsChecked == null)
            {
                return CheckState.Indeterminate;
            }

            // if not null then it is either true or false
            if (checkBox.IsChecked == true)
            {
                return CheckState.Checked;
            }
            return CheckState.Unchecked;
        }
        /// <summary>
        /// Gets a value indicating whether the check box is able to cycle through two or three states.
        /// </summary>
        /// <returns>True if the check box is able to cycle through three states; false if the check box is able to cycle through two states.</returns>
        public bool GetThreeState(ref ObjectUri o)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // IsThreeState only governs whether user clicks cycle through the indeterminate state;
            // a null IsChecked set from code is still reported as Indeterminate by GetCheckState
            // when this is false.
            return checkBox.IsThreeState;
        }
        /// <summary>
        /// Sets a value indicating whether the check box is checked.
        /// </summary>
        /// <param name="value">True if the check box is checked; otherwise, false.</param>
        public void SetChecked(ref ObjectUri o, bool value)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // A bool can never produce null, so this only chooses checked or unchecked. When the
            // value changes, WPF raises Checked or Unchecked, which reaches OnCheckedChanged if
            // events are subscribed.
            checkBox.IsChecked = value;
        }

        public void SetCheckState(ref ObjectUri o, CheckState value)
        {
            System.Windows.Controls.CheckBox checkBox = GetUIElement<System.Windows.Controls.CheckBox>(o);
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // Indeterminate sets null regardless of IsThreeState, and any value outside the three
            // named states leaves IsChecked as it was.
            if (value == CheckState.Indeterminate)
            {
                checkBox.IsChecked = null;
            }
            else if (value == CheckState.Checked)
            {
                checkBox.IsChecked = true;

            }
            else if (value == CheckState.Unchecked)
            {
                checkBox.IsChecked = false;
            }
        }

        #endregion Overrides

        #region Virtual Events

        /// <param name="o">The <see cref="System.Windows.Controls.CheckBox"/> instance.</param>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            System.Windows.Controls.CheckBox checkBox = o as System.Windows.Controls.CheckBox;
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // Wire up the event handlers
            checkBox.Checked += OnCheckedChanged;
            // Both routed events share one handler, which does not tell them apart and reports the
            // same pair of virtual events either way.
            checkBox.Unchecked += OnCheckedChanged;

        }
        /// <param name="o">The <see cref="System.Windows.Controls.CheckBox"/> instance.</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            System.Windows.Controls.CheckBox checkBox = o as System.Windows.Controls.CheckBox;
            if (checkBox == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // Unsubscribe the event handlers
            checkBox.Checked -= OnCheckedChanged;
            checkBox.Unchecked -= OnCheckedChanged;

        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Each transition throws CheckedChanged and then CheckStateChanged, in that order, for
            // the same broker id.
            base.ThrowEvent(base.Broker.GetIdFromObject(sender),
               "CheckedChanged");

            base.ThrowEvent(base.Broker.GetIdFromObject(sender),
               "CheckStateChanged");



        }
        #endregion Virtual Events
    }
}
