/*
 * Exposes an Infragistics XamColorPicker through the text-box virtual interface, so its selected
 * color is read and written as text. Supports recognises the control by its exact runtime type
 * name, and the two type-name methods report the interface and adapter names only for such
 * objects. GetText and SetText first resolve the ObjectUri to the live control through the broker,
 * then read or write SelectedColor by reflection, converting between Color and its string form.
 * Event subscription attaches a reflected handler to SelectedColorChanged, which reports each
 * change through ThrowEvent under that event name.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using global::Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
    public class XamColorPickerTranslator : WPFFrameworkElementTranslator, IWPFTextBox
    {
        #region Members

        /// <summary>
        /// A format with three slots: method name, verb and subject, for example GetText, get,
        /// 'Color'.
        /// </summary>
        private readonly string LOG_MESSAGE = "Infragistics XamColorPickerTranslator.{0}: Failed to {1} {2}";
        /// <summary>
        /// Compared against Type.ToString(), which yields the namespace-qualified name without the
        /// assembly. Only this exact class matches; subclasses report a different name and are
        /// rejected.
        /// </summary>
        private readonly string XAM_COLOR_PICKER_TYPE_NAME = "Infragistics.Controls.Editors.XamColorPicker";

        #endregion

        #region Constructor
        public XamColorPickerTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion

        /// <summary>
        /// This method returns true if the object can be translated with this translator
        /// </summary>
        /// <param name="o">.NET target object</param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "XamColorPickerTranslator.Supports: object is null");
                return false;
            }

            Type type = o.GetType();
            if (type.ToString().Equals(XAM_COLOR_PICKER_TYPE_NAME))
            {
                // The verbose trace records the module name, which shows which assembly supplied
                // the matched type.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "XamColorPickerTranslator.Supports: {0} in {1}", type, type.Module.Name);
                return true;
            }
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // An empty string, not null, is the rejection value for any object that Supports
            // refuses, null included.
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTextBox, RaltaRix.Adapters.DotNet.Interfaces";
            }
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.TextBox, RaltaRix.Adapters.DotNet";
            }
            return string.Empty;
        }

        /// <summary>
        /// This method returns the text of the target object
        /// </summary>
        /// <param name="o"> the Object's text to retrieve</param>
        /// <returns>string</returns>
        public override string GetText(ref ObjectUri o)
        {
            // Throws ArgumentNullException when the id no longer resolves, so a lookup failure is
            // never reported as empty text.
            object xamColorPicker = VerifyXamColorPicker(o, "GetText");
            object retVal;
            if (!Utilities.GetProperty(xamColorPicker, null, "SelectedColor", out retVal))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetText", "get", "'Color'");
                return string.Empty;
            }
            // A Color converts to its #AARRGGBB form, for example opaque red gives "#FFFF0000",
            // which SetText can parse back. A null value converts to an empty string.
            return Convert.ToString(retVal); 
        }

        /// <summary>
        /// SetText will set the Text property of the target object to a predetermined value.
        /// This value can either be an actual value or a Richness key which is resolved
        /// in the SetTextBroker method
        /// </summary>
        /// <param name="o">the Object to set the text to</param>
        /// <param name="value">the value to set the text to</param>
        public override void SetText(ref ObjectUri o, string value)
        {
            object xamColorPicker = VerifyXamColorPicker(o, "SetText");
            try
            {
                // ColorConverter accepts known names and hex forms, for example "Red" or
                // "#FFFF0000". An unparseable value throws before anything is set, so it lands in
                // the catch below and the current color stays unchanged.
                Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(value);
                if (!Utilities.SetProperty(xamColorPicker, color, null, "SelectedColor"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning,LOG_MESSAGE, "SetText", "set", "'Color'to {0}. Please confirm this is a valid value: A Known Color Name or #hhhhhhhh (ARGB) format.", value);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed, so a bad value never reaches the caller as
                // an error.
                ScoutInterop.TraceException(TraceSource.Framework, ex);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetText", "set", "'Color'to {0}. Please confirm this is a valid value: A Known Color Name or #hhhhhhhh (ARGB) format.", value);
            }
        }

        /// <summary>
        /// This method subscribes to any events that this translator supports.
        /// </summary>
        /// <param name="o">Object to scrape events from</param>
        public override void SubscribeToEvents(object o)
        {
            // Base subscriptions are attached before the control-specific event, and
            // UnSubscribeToEvents keeps the same order.
            base.SubscribeToEvents(o);
            if (o != null)
            {
                // The event is looked up by name through reflection. A type without
                // SelectedColorChanged is only traced and skipped.
                EventInfo pi = o.GetType().GetEvent("SelectedColorChanged");
                if (pi != null)
                {
                    Action<object, EventArgs> handler = onSelectedColorChanged;

                    // AddEventHandler needs a delegate of the event's own handler type, so the
                    // handler is rebuilt as one. Its object/EventArgs signature lets it bind to
                    // any handler type whose arguments derive from those.
                    Delegate del = Delegate.CreateDelegate
                    (
                        pi.EventHandlerType,
                        handler.Target,
                        handler.Method
                    );

                    if (del == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                        return;
                    }

                    pi.AddEventHandler(o, del);
                    return;
                }
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'SelectedColorChanged', event will not fire");
            }
        }

        /// <summary>
        /// This method unsubscribes to any events that this translator supports.
        /// </summary>
        /// <param name="o">Object that events are being scraped from</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o != null)
            {
                EventInfo pi = o.GetType().GetEvent("SelectedColorChanged");
                if (pi != null)
                {
                    Action<object, EventArgs> handler = onSelectedColorChanged;

                    // A fresh delegate with the same target and method compares equal to the one
                    // added in SubscribeToEvents, so RemoveEventHandler detaches that earlier
                    // subscription.
                    Delegate del = Delegate.CreateDelegate
                    (
                        pi.EventHandlerType,
                        handler.Target,
                        handler.Method
                    );

                    if (del != null)
                    {
                        pi.RemoveEventHandler(o, del);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the control raises the event. The type check keeps other senders out, and
        /// every exception is traced here so none propagates back into the control raising the
        /// event.
        /// </summary>
        private void onSelectedColorChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(XAM_COLOR_PICKER_TYPE_NAME))
                {
                    ThrowEvent(Broker.GetObjectId(sender), "SelectedColorChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        private object VerifyXamColorPicker(ObjectUri o, string methodName)
        {
            // Shared by GetText and SetText. A missing object is logged at error level and raised
            // as ArgumentNullException before any property is accessed.
            object xamColorPicker = Broker.GetObjectFromId(o.Id);
            if (xamColorPicker == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "XamColorPicker", string.Empty);
                throw new ArgumentNullException("o");
            }
            return xamColorPicker;
        }
    }
}
