/*
 * Presents an Infragistics XamDateTimeEditor as the WPF date picker, reading and writing its Value
 * property by name through reflection helpers. Text calls pass through the date value: SetText
 * parses the string and hands it to SetValue, and GetText returns Value's string form. Change
 * notifications are forwarded by hooking the control's ValueChanged event with a delegate
 * converted to that event's handler type. OnValueChanged then raises a "ValueChanged" virtual
 * event for the control's broker id. Subscribe and unsubscribe build the delegate the same way, so
 * the one removed has the same target and method as the one added.
 */
using System;

using Translators.DotNet.Common;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces;

using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using System.Reflection;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
    public class XamDateTimeEditorTranslator : WPFFrameworkElementTranslator, IWPFDatePicker
    {
        private static readonly string TRANSLATOR_NAME = "XamDateTimeEditorTranslator";
        private static readonly string TYPE_NAME = "Infragistics.Windows.Editors.XamDateTimeEditor";

        /// <summary>
        /// The format is built once, when the type is initialized. The translator name is filled in
        /// and the doubled braces become placeholders, giving "XamDateTimeEditorTranslator.{0}:
        /// Failed to get {1}" for later calls to fill with a method name and an item.
        /// </summary>
        private static readonly string LOG_MESSAGE = string.Format("{0}.{{0}}: Failed to get {{1}}", TRANSLATOR_NAME);
        private static readonly string ERROR_LOG_MESSAGE = string.Format("{0}.{{0}}: {{1}}", TRANSLATOR_NAME);

        public XamDateTimeEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        { }

        // Check for right type
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o.GetType().ToString() == TYPE_NAME)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, TRANSLATOR_NAME + " supports " + TYPE_NAME);
                return true;
            }
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o)) return @"RaltaRix.Adapters.DotNet.Interfaces.IWPFDatePicker, RaltaRix.Adapters.DotNet.Interfaces";
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o)) return @"RaltaRix.Adapters.DotNet.WPF.DatePicker, RaltaRix.Adapters.DotNet";
            return string.Empty;
        }

        // Get the text value of the control
        public override string GetText(ref ObjectUri o)
        {
            object obj = VerifyXamDateTimeEditor(o, "GetText");
            // If Value can be read, a null value gives an empty string. Only a failed read falls
            // back to GetValue, which traces an error and yields DateTime.MinValue's text.
            if (Utilities.GetProperty(obj, null, "Value", out object result)) return result?.ToString() ?? string.Empty;
            return GetValue(ref o).ToString();
        }

        // Set the value of the control
        public override void SetText(ref ObjectUri o, string value)
        {
            // Strings that TryParse rejects under the current culture are ignored without a trace.
            if (!DateTime.TryParse(value, out DateTime result)) return;
            SetValue(ref o, result);
        }

        public DateTime GetValue(ref ObjectUri o)
        {
            object obj = VerifyXamDateTimeEditor(o, "GetValue");
            // Both an unreadable and a null Value give DateTime.MinValue with an Error trace.
            // Otherwise the result is unboxed as a DateTime.
            if (!Utilities.GetProperty(obj, null, "Value", out object result) || result == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "GetValue", "'Value'");
                return DateTime.MinValue;
            }
            return (DateTime)result;
        }

        public void SetValue(ref ObjectUri o, DateTime value)
        {
            object obj = VerifyXamDateTimeEditor(o, "SetValue");
            if (!Utilities.SetProperty(obj, value, null, "Value"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, "SetValue", "'Value'");
            }
        }

        /// <summary>
        /// The add and remove accessors are empty, so handlers attached here are never stored.
        /// Notifications reach the broker only through ThrowEvent in OnValueChanged.
        /// </summary>
        public event VirtualEventDelegate ValueChanged
        {
            add {}
            remove {}
        }

        public override void SubscribeToEvents(object o)
        {
            // The base subscriptions run before the type check, so they apply even to objects this
            // translator does not support.
            base.SubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(TYPE_NAME))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, ERROR_LOG_MESSAGE, "SubscribeToEvents", $"Cannot add events for {o?.ToString() ?? "<null>"}");
                return;
            }

            EventInfo evt = o.GetType().GetEvent("ValueChanged");
            Action<object, System.EventArgs> handler = OnValueChanged;
            // handler.Target is this translator, so the converted delegate calls OnValueChanged on
            // this instance under the event's own delegate type.
            Delegate converted = Delegate.CreateDelegate(evt.EventHandlerType, handler.Target, handler.Method);

            if (converted == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }

            evt.AddEventHandler(o, converted);
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            // This mirrors SubscribeToEvents, except that it skips the removal when the type has
            // no ValueChanged event.
            if (o != null && o.GetType().ToString().Equals(TYPE_NAME))
            {
                EventInfo evt = o.GetType().GetEvent("ValueChanged");
                if (evt != null)
                {
                    Action<object, System.EventArgs> handler = OnValueChanged;
                    Delegate converted = Delegate.CreateDelegate(evt.EventHandlerType, handler.Target, handler.Method);
                    if (converted != null) evt.RemoveEventHandler(o, converted);
                }
            }
        }
        /// <summary>
        /// Any exception from the id lookup or ThrowEvent is traced and swallowed, so it never
        /// propagates into the control's own event raising.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(TYPE_NAME))
                {
                    ulong objectId = Broker.GetObjectId(sender);
                    ThrowEvent(objectId, "ValueChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        /// <summary>
        /// An unknown id writes an Error trace naming the calling method and the editor type, then
        /// throws ArgumentNullException for "o".
        /// </summary>
        private object VerifyXamDateTimeEditor(ObjectUri o, string methodName)
        {
            object objWC = Broker.GetObjectFromId(o.Id);
            if (objWC == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, TYPE_NAME);
                throw new ArgumentNullException("o");
            }
            return objWC;
        }
    }
}
