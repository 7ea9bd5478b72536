/*
 * Adapts a radio button control, matched by its full type name, to the virtual radio button
 * interface. Getters and setters resolve the ObjectUri through the broker, then read or write
 * Checked, CheckState and ThreeState by reflection. A failed read returns a fixed fallback, and a
 * failed write only leaves a trace. SubscribeToEvents attaches handlers to the control's
 * CheckedChanged and CheckStateChanged events, and each handler re-raises its event to the broker
 * under the same name. UnSubscribeToEvents detaches both by building equal delegates, so it must
 * receive the same object that was subscribed.
 */
using System;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class UltraRadioButtonTranslator : BaseControlTranslator, IVirtualRadioButton
    {

        #region Constructors
        
        public UltraRadioButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService):base(virtualBroker, invokeManagementService){}

        #endregion

        #region Public Fields

        public event VirtualEventDelegate CheckedChanged;
        public event VirtualEventDelegate CheckStateChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Format with two slots: the calling method's name and the property that could not be read
        /// or written.
        /// </summary>
        private const string LOG_MESSAGE = "UltraRadioButtonTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Full type name checked in Supports, in both event subscriptions and in both handlers.
        /// </summary>
        private const string ULTRA_RADIOBUTTON_TYPE = "Infragistics.Win.UltraWinEditors.UltraRadioButton";
        #endregion

        #region Overridden Properties

        /// <summary>
        /// Null is rejected with a verbose trace before any type check; each match is traced with
        /// its type and module.
        /// </summary>
        public override bool Supports(object o)
        {
            if(o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraRadioButtonTranslator.Supports: o is null");
                return false;
            }

            if(!Utilities.IsSubclassOf(o.GetType(), ULTRA_RADIOBUTTON_TYPE))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraRadioButtonTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Both type names are returned only for supported objects, and an empty string
            // otherwise.
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualRadioButton,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualRadioButton, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualRadioButton Implementation

        /// <summary>
        /// AutoCheck is never read from the control; this always throws NotSupportedException.
        /// </summary>
        public bool GetAutoCheck(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports false when Checked can't be read or is null, which is the same answer as an
        /// unchecked button.
        /// </summary>
        public bool GetChecked(ref ObjectUri o)
        {
            var ultraradioButton = VerifyInfragisticsUltraRadioButton(o, "GetChecked");
            object checkedAsObject;
            if (!Utilities.GetProperty(ultraradioButton, null, "Checked", out checkedAsObject) || checkedAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetChecked", "'Checked'");
                return false;
            }
            return (bool)checkedAsObject;
        }

        /// <summary>
        /// A failed write is only traced, and the caller is not told.
        /// </summary>
        public void SetChecked(ref ObjectUri o, bool value)
        {
            var ultraradioButton = VerifyInfragisticsUltraRadioButton(o, "SetChecked");
            if (!Utilities.SetProperty(ultraradioButton, value, null, "Checked"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SetChecked", "'Checked'");
            }
        }

        /// <summary>
        /// An unreadable or null CheckState is reported as Indeterminate rather than thrown, so
        /// callers can't tell a failed read from a genuinely indeterminate button.
        /// </summary>
        public CheckState GetCheckState(ref ObjectUri o)
        {
            var ultraradioButton = VerifyInfragisticsUltraRadioButton(o, "GetCheckState");
            object valueAsObject;
            if (!Utilities.GetProperty(ultraradioButton, null, "CheckState", out valueAsObject) || valueAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetCheckState", "'CheckState'");
                return CheckState.Indeterminate;
            }
            return (CheckState)valueAsObject;
        }

        /// <summary>
        /// Like SetChecked, a rejected CheckState is only traced.
        /// </summary>
        public void SetCheckState(ref ObjectUri o, CheckState value)
        {
            var ultraradioButton = VerifyInfragisticsUltraRadioButton(o, "SetCheckState");
            if (!Utilities.SetProperty(ultraradioButton, value, null, "CheckState"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SetCheckState", "'CheckState'");
            }
        }

        /// <summary>
        /// Returns false when ThreeState can't be read or is null, matching a two-state button.
        /// </summary>
        public bool GetThreeState(ref ObjectUri o)
        {
            var ultradRadioButton = VerifyInfragisticsUltraRadioButton(o, "GetThreeState");
            object valueAsObject;
            if (!Utilities.GetProperty(ultradRadioButton, null, "ThreeState", out valueAsObject) || valueAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetThreeState", "'ThreeState'");
                return false;
            }
            return (bool)valueAsObject;
        }
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Base subscriptions run even for null or unmatched objects. Only the two check events
        /// below depend on the type check, and a mismatch is traced at error level.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_RADIOBUTTON_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraRadioButtonTranslator.SubscribeToEvents: Cannot add events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            AddCheckedChangedEvent(o);
            AddCheckStateChangedEvent(o);

        }

        /// <summary>
        /// Mirrors SubscribeToEvents: base handlers are detached first, then the two check-event
        /// handlers for a matching object.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_RADIOBUTTON_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "UltraRadioButtonTranslator.UnSubscribeToEvents: Cannot remove events for {0}", o == null ? "<null>" : o.ToString());
                return;
            }

            RemoveCheckedChangedEvent(o);
            RemoveCheckStateChangedEvent(o);
        }



        /// <summary>
        /// Builds a delegate of the event's declared handler type around OnCheckedChanged, bound to
        /// this translator, because the event may use a type other than Action&lt;object,
        /// EventArgs&gt;.
        /// </summary>
        private void AddCheckedChangedEvent(object obj)
        {
            var eventInfo = obj.GetType().GetEvent("CheckedChanged");
            Action<object, EventArgs> hook = OnCheckedChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            if (eventDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(obj, eventDelegate);
        }

        /// <summary>
        /// Rebuilds a delegate from the same target and method. Delegates compare equal on those,
        /// so RemoveEventHandler detaches the one added earlier.
        /// </summary>
        private void RemoveCheckedChangedEvent(object obj)
        {
            var eventInfo = obj.GetType().GetEvent("CheckedChanged");
            Action<object, EventArgs> hook = OnCheckedChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            eventInfo.RemoveEventHandler(obj, eventDelegate);
        }

        /// <summary>
        /// Forwards the control's change to the broker as CheckedChanged, keyed by the sender's
        /// object id. Exceptions are traced instead of passing back into the control raising the
        /// event.
        /// </summary>
        void OnCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_RADIOBUTTON_TYPE))
                {
                    return;
                }
                ThrowEvent(Broker.GetObjectId(sender), "CheckedChanged");
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }


        /// <summary>
        /// Same pattern as AddCheckedChangedEvent, applied to CheckStateChanged and routed to
        /// OnCheckStateChanged.
        /// </summary>
        private void AddCheckStateChangedEvent(object obj)
        {
            var eventInfo = obj.GetType().GetEvent("CheckStateChanged");
            Action<object, EventArgs> hook = OnCheckStateChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            if (eventDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(obj, eventDelegate);
        }

        /// <summary>
        /// Mirrors RemoveCheckedChangedEvent for the CheckStateChanged handler.
        /// </summary>
        private void RemoveCheckStateChangedEvent(object obj)
        {
            var eventInfo = obj.GetType().GetEvent("CheckStateChanged");
            Action<object, EventArgs> hook = OnCheckStateChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            eventInfo.RemoveEventHandler(obj, eventDelegate);
        }

        /// <summary>
        /// Ignores senders that are null or not of the radio button type, so only matching controls
        /// produce a CheckStateChanged for the broker.
        /// </summary>
        void OnCheckStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_RADIOBUTTON_TYPE))
                {
                    return;
                }
                ThrowEvent(Broker.GetObjectId(sender), "CheckStateChanged");
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only checks that the id resolves to an object, not its type. A null result is traced at
        /// error level and thrown as ArgumentNullException naming o, which ends the calling getter
        /// or setter.
        /// </summary>
        object VerifyInfragisticsUltraRadioButton(ObjectUri o, string methodName)
        {
            var ultradRadioButton = Broker.GetObjectFromId(o.Id);
            if (ultradRadioButton == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraRadioButton");
                throw new ArgumentNullException("o");
            }
            return ultradRadioButton;
        }
        
        #endregion
    }
}
