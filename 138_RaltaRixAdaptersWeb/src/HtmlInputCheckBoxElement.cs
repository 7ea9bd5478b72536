/*
 * Adapts an HTML checkbox input to the checkbox target contract. The boolean Checked state is
 * mapped onto a two-state CheckState, and AutoCheck and ThreeState are reported as always false.
 * CheckedChanged and CheckStateChanged are raised from the element's internal property-change
 * notifications. Subscribing to either event registers that notification, and unsubscribing
 * unregisters it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents an Input CheckBox element in an HTML document.
	/// </summary>
	public class HtmlInputCheckBoxElement : HtmlInputElement, RaltaRix.Adapters.Targets.ICheckBoxTarget
	{
        int RaltaRix.Adapters.Targets.IBasicControlTarget.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        int RaltaRix.Adapters.Targets.IBasicControlTarget.Width
        {
            get { return Width; }
            set { Width = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Checked"/> value and the element's state automatically change when the element is clicked.
        /// </summary>
        /// <value><c>true</c> if [auto check]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool AutoCheck
        {
            // Fixed at false with no setter.
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the state of the check box.
        /// </summary>
        /// <value>The state of the check.</value>
        [Browsable(false)]
        public CheckState CheckState
        {
            get
            {
                // Only two states are reported; Indeterminate is never returned.
                if (this.Checked)
                    return CheckState.Checked;
                else
                    return CheckState.Unchecked;
            }

            set
            {
                // Any value other than Checked, including Indeterminate, unchecks the box.
                this.Checked = (value == CheckState.Checked);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the check box will allow three check states rather than two.
        /// </summary>
        /// <value><c>true</c> if [three state]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool ThreeState
        {
            get { return false; }
        }

        #region Events
        /// <summary>
        /// Identity-only key under which CheckedChanged subscribers are stored.
        /// </summary>
        protected static readonly object CheckedChangedEvent = new object();
        public event EventHandler CheckedChanged
        {
            add
            {
                // Adding a handler also registers the internal property-change listener, which is
                // what lets the event fire at all.
                AddEventHandler(CheckedChangedEvent, value);
                RegisterInternalPropertyChangeEvent();
            }

            remove
            {
                // Removing a handler also unregisters the internal property-change listener.
                RemoveEventHandler(CheckedChangedEvent, value);
                UnregisterInternalPropertyChangeEvent();
            }
        }

        protected static readonly object CheckStateChangedEvent = new object();
        public event EventHandler CheckStateChanged
        {
            add
            {
                AddEventHandler(CheckStateChangedEvent, value);
                RegisterInternalPropertyChangeEvent();
            }

            remove
            {
                RemoveEventHandler(CheckStateChangedEvent, value);
                UnregisterInternalPropertyChangeEvent();
            }
        }
        #endregion

        protected override void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs args)
        {
            // The property name is compared in lower case, so "Checked" and "CHECKED" both match,
            // and a null name is skipped. Both events fire for every change of the checked
            // property.
            if (args.PropertyName != null && args.PropertyName.ToLower() == "checked")
            {
                FireEvent(CheckedChangedEvent, EventArgs.Empty);
                FireEvent(CheckStateChangedEvent, EventArgs.Empty);
            }

            // The base handler always runs after the checkbox events, whatever the property name.
            base.InternalPropertyChangeHandler(sender, args);
        }
	}
}
