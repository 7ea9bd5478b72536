/*
 * Presents a radio input as a radio-button target. The native checked flag is mapped onto a
 * two-state CheckState, and AutoCheck and ThreeState are reported as false. Internal "checked"
 * notifications raise CheckedChanged and then CheckStateChanged, after which the base handler runs
 * and can still raise the value events. Subscribing to either event registers for those
 * notifications, and unsubscribing unregisters.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web
{
    public class HtmlInputRadioElement : HtmlInputElement, IRadioButtonTarget
    {
        #region constants

        /// <summary>
        /// A static key object used only as an identity for the handler store and FireEvent.
        /// </summary>
        protected static readonly object CheckedChangedEvent = new object();
        public event EventHandler CheckedChanged
        {
            // Adding a handler also registers for the internal property-change notifications that
            // drive this event. Removing one unregisters once.
            add { AddEventHandler(CheckedChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
            remove { RemoveEventHandler(CheckedChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
        }
        protected static readonly object CheckStateChangedEvent = new object();
        public event EventHandler CheckStateChanged
        {
            add { AddEventHandler(CheckStateChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
            remove { RemoveEventHandler(CheckStateChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
        }
        #endregion constants

        #region properties
        #region IRadioButtonTarget implementation

        /// <summary>
        /// Indicates whether a control can automatically change its appearance when it is clicked. 
        /// </summary>
        /// <remarks>
        /// Always false for this element.
        /// </remarks>
        [Browsable(false)]
        public bool AutoCheck
        {
            get { return false; }
        }
        /// <summary>
        /// Gets or sets the check state of the radio button.
        /// </summary>
        [Browsable(false)]
        public CheckState CheckState
        {
            get
            {
                // Only two states come out: a true Checked gives CheckState.Checked, and anything
                // else gives Unchecked.
                if (Checked)
                { return CheckState.Checked; }
                else
                { return CheckState.Unchecked; }
            }
            set
            {
                // Any value other than Checked, Indeterminate included, clears the native checked
                // flag.
                Checked = value == CheckState.Checked;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the control can have three check states.
        /// </summary>
        [Browsable(false)]
        public bool ThreeState
        {
            get { return false; /* Alwas defined to false */ }
        }
		#region Size
        /// <summary>
        /// Explicit size members forward to the native height and width inherited from
        /// HtmlInputElement.
        /// </summary>
        int IBasicControlTarget.Height
        {
            get { return Height; }
            set { Height = value; }
        }
        int IBasicControlTarget.Width
        {
            get { return Width; }
            set { Width = value; }
        }
        #endregion Size
        #endregion IRadioButtonTarget implementation
        #endregion properties
        #region method overrides
        /// <summary>
        /// Handles internal property change events.
        /// </summary>
        /// <param name="sender">
        /// The object raising the event.
        /// </param>
        /// <param name="args">
        /// A <see cref="T:System.EventArgs"/> containing the parameters associated with this event.
        /// </param>
        protected override void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs args)
        {
            // Radio button has an onclick event so we have a direct outlet for the CheckedChanged event - BUT we also want to approximate the behavior
            // to which users of .NET are accuscomed and so we monitor the Checked attribute, too - so no return statement here
            switch (args.PropertyName == null ? string.Empty : args.PropertyName.ToLower())
            {
                // Both events fire with empty args whenever a "checked" change is reported, in
                // either direction. The base handler then still runs, so the value-change events
                // keep working.
                case "checked":
                    {
                        FireEvent(CheckedChangedEvent, EventArgs.Empty);
                        FireEvent(CheckStateChangedEvent, EventArgs.Empty);
                        break;
                    }
            }
            base.InternalPropertyChangeHandler(sender, args);
        }
        #endregion method overrides
    }
}
