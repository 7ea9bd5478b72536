/*
 * Exposes WinForms TrackBar controls to remote clients through the broker. Calls resolve the
 * control by the object id in the URI, then read its minimum, maximum and current value or set
 * that value. Subscribing attaches a handler to the control's ValueChanged event, which raises a
 * "ValueChanged" notification through ThrowEvent keyed by the control's broker id; unsubscribing
 * detaches it.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Provides translated services around the .Net Track Bar (Slider) Control.
    /// </summary>
    /// <remarks>
    /// Clients wishing to register a translation for this control should implement a translator
    /// class as follows:
    /// <code>
    /// public class TrackBarTranslator : BaseControlTranslator, IVirtualTrackBar
    /// {
    ///		public TrackBarTranslator(CVirtualBroker virtualBroker,IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
    ///		{
    ///     }
    ///     
    ///     #region IVirtualTrackBar Members
    ///		...methods here....
    ///     #endregion
    /// }
    /// </code>
    /// </remarks>
    public class TrackBarTranslator : BaseControlTranslator, IVirtualTrackBar
    {
        public TrackBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }


        #region ICPPControlTranslator Members

        /// <summary>
        /// Only TrackBar instances, including subclasses, are accepted; null and every other type
        /// give false.
        /// </summary>
        public override bool Supports(Object o)
        {
            if (o == null) return false;
            if (o is TrackBar) return true;
            return false;
        }

        public override String VirtualInterfaceTypeName(object o)
        {
            if (!Supports(o)) return String.Empty;
            // Gives the interface's full type name followed by its assembly's simple name;
            // unsupported objects get an empty string.
            return (String.Format("{0},{1}", typeof(IVirtualTrackBar), typeof(IVirtualTrackBar).Assembly.GetName().Name));
        }

        public override String TargetTypeName(object o)
        {
            if (!Supports(o)) return String.Empty;
            return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTrackBar, RaltaRix.Adapters.Virtual";
        }

        #endregion

        #region IVirtualTrackBar members
        /// <summary>
        /// Gets the Minimum value of the track bar
        /// </summary>
        /// <param name="o">The uri of the Control</param>
        /// <returns>The minimum value</returns>
        public virtual int GetMinimum(ref ObjectUri o)
        {
            // An id that does not resolve to a TrackBar throws ArgumentNullException naming o; the
            // other accessors check the same way.
            TrackBar cb = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (cb == null) throw new ArgumentNullException("o");
            return cb.Minimum;
        }

        /// <summary>
        /// Gets the Maximum value of the track bar
        /// </summary>
        /// <param name="o">The uri of the Control</param>
        /// <returns>The maximum value</returns>
        public virtual int GetMaximum(ref ObjectUri o)
        {
            TrackBar cb = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (cb == null) throw new ArgumentNullException("o");
            return cb.Maximum;
        }

        /// <summary>
        /// Gets the current value of the track bar
        /// </summary>
        /// <param name="o">The uri of the Control</param>
        /// <returns>The current value</returns>
        public virtual int GetValue(ref ObjectUri o)
        {
            TrackBar cb = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (cb == null) throw new ArgumentNullException("o");
            return cb.Value;
        }

        /// <summary>
        /// Sets the current value of the track bar
        /// </summary>
        /// <param name="o">The uri of the Control</param>
        /// <param name="value">The value to set</param>
        public virtual void SetValue(ref ObjectUri o, int value)
        {
            TrackBar cb = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (cb == null) throw new ArgumentNullException("o");
            // The TrackBar setter rejects values outside Minimum to Maximum: with a range of 0 to
            // 10, setting 11 throws ArgumentOutOfRangeException and the value stays as it was.
            cb.Value = value;
        }
        #endregion

        #region Events

        /// <summary>
        /// The accessors keep no handlers; clients receive the change notification through
        /// ThrowEvent in OnValueChanged.
        /// </summary>
        public virtual event VirtualEventDelegate ValueChanged
        {
            add { } remove { }
        }

        public virtual event VirtualEventDelegate SliderReleased
        {
            add { } remove { }
        }

        /// <summary>
        /// Base handling runs first, then the value handler is attached only when the object is a
        /// TrackBar.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            TrackBar bar = o as TrackBar;
            if (bar != null)
            {
                bar.ValueChanged += OnValueChanged;
            }
        }

        /// <summary>
        /// Detaches the same handler that SubscribeToEvents attached, so a later subscription does
        /// not cause double notifications.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            TrackBar bar = o as TrackBar;
            if (bar != null)
            {
                bar.ValueChanged -= OnValueChanged;
            }
        }

        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            TrackBar bar = sender as TrackBar;
            if (bar != null)
            {
                // The event name passed must match the interface event name "ValueChanged" for
                // clients to receive it.
                this.ThrowEvent(Broker.GetIdFromObject(bar), "ValueChanged");
            }
        }

        #endregion

    }
}
