/*
 * Exposes Windows Forms TrackBar controls to the virtual broker as IVirtualTrackBar objects. Each
 * interface call resolves the control from the URI's id and reads or writes Minimum, Maximum or
 * Value directly on it. SubscribeToEvents hooks the control's ValueChanged, so every value change
 * is forwarded through ThrowEvent as a "ValueChanged" event carrying the control's broker id, and
 * UnSubscribeToEvents detaches the handler again.
 */
#region Using Directives


using System;
using RaltaRix.Virtual.Interfaces;
using System.Windows.Forms;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

#endregion

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class TrackBarTranslator : BaseControlTranslator, IVirtualTrackBar
    {
        #region Construction and Destruction

        public TrackBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }
        #endregion
        /// <summary>
        /// Accepts TrackBar and any subclass of it. Null and all other objects give false.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o is TrackBar)
                return true;

            return false;
        }

        /// <summary>
        /// The type names are returned only for supported objects, and an empty string otherwise.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualTrackBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;

        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTrackBar, RaltaRix.Adapters.Virtual";

            return string.Empty;

        }

        /// <summary>
        /// Like the other accessors, this throws when the id does not resolve to a TrackBar.
        /// </summary>
        public virtual int GetMinimum(ref ObjectUri o)
        {
            TrackBar c = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (c == null)
                throw new ArgumentNullException("o");

            return c.Minimum;
        }

        public virtual int GetMaximum(ref ObjectUri o)
        {

            TrackBar c = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (c == null)
                throw new ArgumentNullException("o");

            return c.Maximum;
        }

        public virtual int GetValue(ref ObjectUri o)
        {
            TrackBar c = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (c == null)
                throw new ArgumentNullException("o");

            return c.Value;
        }

        public virtual void SetValue(ref ObjectUri o, int value)
        {
            TrackBar c = Broker.GetObjectFromId(o.Id) as TrackBar;
            if (c == null)
                throw new ArgumentNullException("o");
            // The TrackBar setter checks Minimum..Maximum itself. A value outside that range
            // throws ArgumentOutOfRangeException instead of being clamped.
            c.Value = value;
        }

        public virtual event VirtualEventDelegate ValueChanged
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate SliderReleased
        {
            add { }
            remove { }
        }
        #region IVirtualControl Members
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            TrackBar c = o as TrackBar;
            if (c != null)
            {
                // Adding this handler a second time for the same control would forward each change
                // twice.
                c.ValueChanged += new EventHandler(this.OnValueChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            TrackBar c = o as TrackBar;
            if (c != null)
            {
                c.ValueChanged -= new EventHandler(this.OnValueChanged);
            }
        }

        /// <summary>
        /// Forwards the change using the control's broker id. Senders that are not TrackBars are
        /// ignored.
        /// </summary>
        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            TrackBar tb = sender as TrackBar;
            if (tb != null)
                ThrowEvent(Broker.GetIdFromObject(tb), "ValueChanged");
        }

        #endregion

    }
}
