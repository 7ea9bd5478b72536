/*
 * Bridges a Windows Forms DateTimePicker to the IVirtualDateTimePicker interface. The broker
 * resolves an ObjectUri id to the live control, and GetValue and SetValue then read and write its
 * Value. The two type-name methods report the virtual interface and target type to pair with it,
 * but only for supported objects. Change notification runs the other way: SubscribeToEvents hooks
 * the control's ValueChanged, and OnValueChanged raises a named ValueChanged event for the
 * control's broker id, so no change is relayed until SubscribeToEvents has run.
 */
using System;
using Torrovio.Remoting;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Translator for the Windows Forms DateTimePicker
    /// </summary>
    public class DateTimePickerTranslator : BaseControlTranslator, IVirtualDateTimePicker
    {
        #region constructor
        public DateTimePickerTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }
        #endregion //constructor

        #region ITranslator overrides

        /// <summary>
        /// Uses a type test, so classes derived from DateTimePicker are accepted too; null gives
        /// false.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is DateTimePicker)
            {
                return true;
            }
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualDateTimePicker,RaltaRix.Virtual.Interfaces";
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return @"RaltaRix.Adapters.Virtual.VirtualTargets.VirtualDateTimePicker, RaltaRix.Adapters.Virtual";
            return string.Empty;

        }

        #endregion // ITranslator overrides

        #region IVirtualDateTimePicker interface implementation

        #region IVirtualDateTimePicker methods

        /// <summary>
        /// An id that does not resolve to a DateTimePicker, whether absent or of another type,
        /// raises ArgumentNullException naming o rather than returning a default date.
        /// </summary>
        public virtual DateTime GetValue(ref ObjectUri o)
        {
            DateTimePicker p = Broker.GetObjectFromId(o.Id) as DateTimePicker;
            if (p == null)
            {
                throw new ArgumentNullException("o");
            }
            return p.Value;
        }

        /// <summary>
        /// Unlike GetValue, an id that does not resolve is ignored silently and nothing is written.
        /// </summary>
        public virtual void SetValue(ref ObjectUri o, DateTime value)
        {
            DateTimePicker p = Broker.GetObjectFromId(o.Id) as DateTimePicker;
            if (p != null)
            {
                p.Value = value;
            }
        }
        #endregion // IVirtualDateTimePicker methods

        #region IVirtualDateTimePicker events

        /// <summary>
        /// Both accessors are empty, so handlers attached through this event are dropped;
        /// notifications come only from OnValueChanged through ThrowEvent.
        /// </summary>
        public virtual event VirtualEventDelegate ValueChanged
        {
            add { }
            remove { }
        }

        #endregion //IVirtualDateTimePicker events

        #endregion // IVirtualDateTimePicker interface implementation

        #region event subscription

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            DateTimePicker dtpic = o as DateTimePicker;
            if(dtpic != null)
            {
                dtpic.ValueChanged += new EventHandler(OnValueChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            DateTimePicker dtpic = o as DateTimePicker;
            if(dtpic != null)
            {
                // Removing a newly built delegate works because delegates compare equal when their
                // target and method match.
                dtpic.ValueChanged -= new EventHandler(OnValueChanged);
            }

        }

        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            DateTimePicker dtpic = sender as DateTimePicker;
            if(dtpic != null)
            {
                // Tell clients that this ValueChanged event was fired
                ThrowEvent(Broker.GetIdFromObject(dtpic), "ValueChanged");
            }
        }

        #endregion //event subscription
    }
}
