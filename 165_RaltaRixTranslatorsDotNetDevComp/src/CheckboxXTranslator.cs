/*
 * Exposes a DevComponents CheckBoxX control through the virtual check box interface. The broker
 * turns an ObjectUri into the live control, and the getters and setters reach its AutoCheck,
 * Checked, CheckState and ThreeState properties by reflection through Utilities. SubscribeToEvents
 * hooks the control's CheckedChanged and CheckValueChanged events to private handlers. Those
 * handlers pass the control's broker id and a virtual event name to ThrowEvent.
 * UnSubscribeToEvents removes the same handlers, so the two calls are meant to be used as a pair
 * on the same object.
 */
using System;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class CheckboxXTranslator : RaltaRix.Translators.DotNet.WindowsForms.BaseControlTranslator, RaltaRix.Virtual.Interfaces.IVirtualCheckBox
    {
        private const string LOG_MESSAGE = "CheckboxXTranslator.{0}: Failed to get {1}";
        private const string CHECKBOXX_TYPE = "DevComponents.DotNetBar.Controls.CheckBoxX";

        #region Constructor
        public CheckboxXTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }
        #endregion

        #region IVirtuParent

        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "CheckBoxXTranslator.Supports: o is null");
                return false;
            }

            // This is an exact, case-sensitive match on the full type name, so derived classes are
            // rejected; the trace passes its format arguments to ScoutInterop.Trace rather than
            // formatting the string itself.
            if (o.GetType().ToString().Equals(CHECKBOXX_TYPE))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "CheckBoxXTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region IVirtualTypeInfo

        /// <summary>
        /// Both type-name methods call Supports first, so an unsupported or null object yields an
        /// empty string and one extra trace.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualCheckBox, RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region IVirtualCheckControl

        /// <summary>
        /// All getters follow one pattern: resolve the control, read one public property by name,
        /// and fall back to default when the read fails or yields null. A missing control throws
        /// from VerifyCheckboxX instead.
        /// </summary>
        public bool GetAutoCheck(ref ObjectUri o)
        {
            object obj = VerifyCheckboxX(o, "GetAutoCheck");

            object autoCheck;
            // A false return and a null value are treated alike: the warning names the method and
            // property, and the caller gets false, which it cannot tell apart from a real false
            // value.
            if (!Utilities.GetProperty(obj, null, "AutoCheck", out autoCheck, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || autoCheck == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetAutoCheck", "AutoCheck");
                return default(bool);
            }

            // This is an unboxing cast, so it succeeds only if the property actually holds a bool;
            // any other type throws InvalidCastException.
            return (bool)autoCheck;
        }

        public bool GetChecked(ref ObjectUri o)
        {
            object obj = VerifyCheckboxX(o, "GetChecked");

            object chkValue;
            if (!Utilities.GetProperty(obj, null, "Checked", out chkValue, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || chkValue == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetChecked", "Checked");
                return default(bool);
            }

            return (bool)chkValue;
        }

        /// <summary>
        /// On a failed read the result is default(CheckState), the enum member whose value is zero.
        /// </summary>
        public CheckState GetCheckState(ref ObjectUri o)
        {
            object obj = VerifyCheckboxX(o, "GetCheckState");

            object chkState;
            if (!Utilities.GetProperty(obj, null, "CheckState", out chkState, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || chkState == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetCheckState", "CheckState");
                return default(CheckState);
            }

            return (CheckState)chkState;
        }

        public bool GetThreeState(ref ObjectUri o)
        {
            object obj = VerifyCheckboxX(o, "GetThreeState");

            object threeState;
            if (!Utilities.GetProperty(obj, null, "ThreeState", out threeState, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || threeState == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetThreeState", "ThreeState");
                return default(bool);
            }

            return (bool)threeState;
        }

        /// <summary>
        /// The setters do not throw when the write fails; a false result from Utilities.SetProperty
        /// only produces a warning, so the caller sees no error.
        /// </summary>
        public void SetChecked(ref ObjectUri o, bool value)
        {
            object obj = VerifyCheckboxX(o, "SetChecked");

            if (!Utilities.SetProperty(obj, value, null, "Checked"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetChecked", "Checked");
            }
        }

        /// <summary>
        /// The value is passed to Utilities.SetProperty as the caller gave it, so the control
        /// receives it only if the types are compatible.
        /// </summary>
        public void SetCheckState(ref ObjectUri o, CheckState value)
        {
            object obj = VerifyCheckboxX(o, "SetCheckState");

            if (!Utilities.SetProperty(obj, value, null, "CheckState"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetCheckState", "CheckState");
            }
        }

        #endregion

        #region IVirtauEvent

        public event VirtualEventDelegate CheckedChanged;
        public event VirtualEventDelegate CheckStateChanged;

        /// <summary>
        /// The base subscription runs first, so the base class hooks its own events even when the
        /// type check below rejects the object.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            // The same exact type-name test as Supports, checked here because this method is
            // called with an object rather than an ObjectUri.
            if (o == null || !(o.GetType().ToString().Equals(CHECKBOXX_TYPE)))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CheckboxXTranslator.SubscribeToEvents: Cannot add events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            AddCheckChangedHandler(o);
            AddCheckStateChangedHandler(o);
        }

        /// <summary>
        /// Mirrors SubscribeToEvents in the same order: the base handlers are removed first, then
        /// the two CheckBoxX handlers.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !(o.GetType().ToString().Equals(CHECKBOXX_TYPE)))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CheckboxXTranslator.UnSubscribeToEvents: Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            RemoveCheckChangedHandler(o);
            RemoveCheckStateChangedHandler(o);

        }
        #endregion

        /// <summary>
        /// Resolves the broker id into the live control; it only checks for null, and any type
        /// check is left to the caller.
        /// </summary>
        private object VerifyCheckboxX(ObjectUri o, string methodName)
        {
            object obj = Broker.GetObjectFromId(o.Id);

            if (obj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, methodName, CHECKBOXX_TYPE);

                // The exception names the ObjectUri parameter "o", although the cause is that the
                // broker returned no object for o.Id.
                throw new ArgumentNullException("o");
            }

            return obj;
        }

        #region IVirtualCheckBoxControl events

        private void AddCheckChangedHandler(object o)
        {
            // The event is looked up by name on the runtime type, because the DevComponents
            // assembly is reached only through reflection here.
            EventInfo eventInfo = o.GetType().GetEvent("CheckedChanged");
            EventHandler handler = OnCheckChanged;
            // The EventHandler-shaped method is rebound to the event's own delegate type
            // (EventHandlerType), so it can be attached even when that type is not EventHandler
            // itself.
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            if (d == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE , "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(o, d);
         }

        private void RemoveCheckChangedHandler(object o)
        {
            EventInfo eventInfo = o.GetType().GetEvent("CheckedChanged");
            EventHandler handler = OnCheckChanged;
            // A freshly created delegate with the same target and method compares equal to the one
            // added, so RemoveEventHandler detaches the handler that AddCheckChangedHandler
            // attached.
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            eventInfo.RemoveEventHandler(o, d);
        }

        /// <summary>
        /// Runs on the control's own event, checks the sender's type again, and forwards the
        /// sender's broker id with the virtual name "CheckedChanged".
        /// </summary>
        private void OnCheckChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(CHECKBOXX_TYPE))
                {
                    ThrowEvent(Broker.GetObjectId(sender), "CheckedChanged");
                }
            }
            catch (Exception ex)
            {
                // Every exception is traced and swallowed, so a failure in the broker or
                // ThrowEvent never reaches the control that raised the event.
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        private void AddCheckStateChangedHandler(object o)
        {
            // The control's CheckValueChanged event is the source here, and the handler forwards
            // it under the virtual name "CheckStateChanged".
            EventInfo eventInfo = o.GetType().GetEvent("CheckValueChanged");
            EventHandler handler = OnCheckStateChanged;
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            if (d == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(o, d);
        }

        private void RemoveCheckStateChangedHandler(object o)
        {
            EventInfo eventInfo = o.GetType().GetEvent("CheckValueChanged");
            EventHandler handler = OnCheckStateChanged;
            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            // As with CheckedChanged, the rebuilt delegate matches the added one by target and
            // method, so this removes the handler added in AddCheckStateChangedHandler.
            eventInfo.RemoveEventHandler(o, d);
        }

        /// <summary>
        /// Follows the same guard as OnCheckChanged: a null or foreign sender is ignored, and
        /// exceptions are traced, not rethrown.
        /// </summary>
        private void OnCheckStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(CHECKBOXX_TYPE))
                {
                    ThrowEvent(Broker.GetObjectId(sender), "CheckStateChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #endregion
    }
}
